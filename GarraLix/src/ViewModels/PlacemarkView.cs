namespace GarraLix.ViewModels
{
    /// <summary>
    /// The place found by a geocode call. MapDetailsView.GeocodeDetailsByAddress returns the
    /// formatted address, or "" when nothing was found; that text converts to a placemark, or to
    /// null when it is empty, so a placemark only tells that the place was found. The coordinates
    /// stay in MapDetailsView.GeocodeLat and GeocodeLng.
    /// </summary>
    public class PlacemarkView
    {
        public static implicit operator PlacemarkView(string formattedAddress)
        {
            if (string.IsNullOrEmpty(formattedAddress))
            {
                return null;
            }
            return new PlacemarkView();
        }
    }
}
