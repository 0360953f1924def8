/*
 * Loads and saves one expense route and the staff member's saved locations through a stored
 * procedure, and calls a maps web service for directions, address autocomplete and geocoding. An
 * instance loads a route in its constructor, exposes its fields as properties and writes them back
 * with SaveRoute. The same instance caches saved locations and serves filtered slices of them
 * through FilterLocationData, LocationCount and GetLocationColumn. CalculateDistance builds a
 * directions request and parses the JSON reply into a polyline, map bounds, markers and a metre
 * total. Static members share one configuration DataSet, loaded by the first MapAPIKey call, plus
 * autocomplete and geocode replies that every search overwrites for all callers.
 */
using System;
using System.Data;
using System.Net.Http;
using GarraLix.Services;
using static GarraLix.Services.Timesheets;


namespace GarraLix.ViewModels
{
	/// <summary>
	/// Map Details Class
	/// </summary>
	public class MapDetailsView
	{
        #region APIConfiguration

        /// <summary>
        /// Cached reply of the "Config" call: table 0 is read as a single row with APIKey,
        /// APIBaseURL, LocationCount, AutocompleteCount and Metric columns, and table 1 as country
        /// codes. It is loaded once by MapAPIKey; if the call returns null it stays null and the
        /// next accessor tries again.
        /// </summary>
        private static DataSet MapAPIConfigDs = null;
        /// <summary>
        /// Pipe-separated country filter built from table 1, e.g. codes GB and IE give
        /// "country:GB|country:IE"; it is empty when no two-letter code exists and null until
        /// MapAPIKey has loaded the config.
        /// </summary>
        private static string componentCountryString = null;

        /// <summary>
        /// Raw JSON of the latest autocomplete request, shared by every caller; AutocompleteCount
        /// and AutocompleteResult parse it again on each read.
        /// </summary>
        private static string autocompleteResult = null;

        /// <summary>
        /// Raw JSON of the latest geocode request; reading GeocodeFormattedAddress parses it and
        /// fills the latitude, longitude and place id fields below.
        /// </summary>
        private static string geocodeResult = null;
        private static double geocodeLat = 0;
        private static double geocodeLng = 0;
        private static string geocodePlaceID = "";
        #endregion

        #region PropertyVariable
        /// <summary>
        /// Zero or negative means the route has not been saved yet; SaveRoute replaces it with the
        /// id the server returns.
        /// </summary>
        private int routeID;
        /// <summary>
        /// Route ID
        /// </summary>
        public int RouteID
		{
            get => routeID;
		}
        /// <summary>
        /// routeDS table 0 holds the route header row and table 1 one row per route address;
        /// locationDS keeps the last GetStaffLocation reply.
        /// </summary>
        private DataSet routeDS, locationDS;

		private string routeDescription = "";
		private string locationAddress = "";
		private string locationDescription = "";
		private bool roundTrip;
		private int distanceInMetres;
		private bool homeLocation;
		private bool officeLocation;
		private bool defaultLocation;
		private bool favouriteLocation;

		/// <summary>
		/// Cache of all saved locations; setting it to null makes the next FilterLocationData call
		/// reload it from the server.
		/// </summary>
		DataTable locationData;
		/// <summary>
		/// Rows chosen by the last FilterLocationData call; null when that call failed, which makes
		/// LocationCount return 0.
		/// </summary>
		DataRow[] filteredLocationData;
		/// <summary>
		/// Last category expression, such as "Home=1", kept so that "q" searches can narrow within
		/// it.
		/// </summary>
		string currentFilter = "";

        /// <summary>
        /// Raw directions JSON; set to null whenever the request is refused, fails or cannot be
        /// parsed.
        /// </summary>
        string directionsResult;
        string overviewPolyline;
        double boundsNELat;
        double boundsNELng;
        double boundsSWLat;
        double boundsSWLng;
        /// <summary>
        /// Addresses sent in the last directions request, in route order, read back through
        /// MarkerLocations.
        /// </summary>
        System.Collections.Generic.List<string> markerLocations = new System.Collections.Generic.List<string>();

        string distanceText = "";
        #endregion

        #region ClassMethods
		/// <summary>
		/// Route Details Constructor
		/// </summary>
		/// <param name="RouteID">Route ID</param>
		public MapDetailsView(int RouteID)
		{
            routeID = RouteID;
            // A positive id loads the route; columns missing from the reply leave the defaults, so
            // a reply without RoundTrip leaves roundTrip false.
            if (RouteID > 0)
            {
                routeDS = PELNELINServerSQL.SelectDataSet("tsp_PELNELINMobileMap ?@option@?@LoginStaffID@?@RouteID@", new object[] { "GetRoute", CurrentUser.LoginStaffID, routeID });
                if (routeDS != null && routeDS.Tables.Count > 0 && routeDS.Tables[0].Rows.Count > 0)
                {
                    if (routeDS.Tables[0].Columns.Contains("DistanceInMetres")) distanceInMetres = Convert.ToInt32(routeDS.Tables[0].Rows[0]["DistanceInMetres"]);
                    // RoundTrip is stored as an integer flag and only the value 1 counts as true.
                    if (routeDS.Tables[0].Columns.Contains("RoundTrip")) roundTrip = Convert.ToInt32(routeDS.Tables[0].Rows[0]["RoundTrip"]) == 1;
                    if (routeDS.Tables[0].Columns.Contains("Description")) routeDescription = routeDS.Tables[0].Rows[0]["Description"].ToString();
                }
            }
            else
			{
				routeDescription = "New Expense Route";
			}
        }

        /// <summary>
        /// Route Description
        /// </summary>
        public string RouteDescription
		{
            get => routeDescription;
            set => routeDescription = value;
		}
        /// <summary>
        /// Round Trip
        /// </summary>
        public bool RoundTrip
		{
            get => roundTrip;
            set => roundTrip = value;
		}
        /// <summary>
        /// Distance In Metres
        /// </summary>
        public int DistanceInMetres
		{
            get => distanceInMetres;
            set => distanceInMetres = value;
		}
        /// <summary>
        /// Route Address Count
        /// </summary>
        public int RouteAddressCount
		{
            get
            {
                int returnValue = 0;
                // Table 1 carries the route's addresses, so the count is 0 for a new route or for
                // a reply that holds only the header table.
                if (routeDS != null && routeDS.Tables.Count > 1) returnValue = routeDS.Tables[1].Rows.Count;
                return returnValue;
            }
        }
        /// <summary>
        /// Return Route Address Value
        /// </summary>
        /// <param name="rowIndex">rowIndex</param>
        /// <returns>Route Address</returns>
        public string RouteAddress(int rowIndex)
		{
            string returnValue = "";
            // An index at or past the row count, or a reply without an Address column, yields an
            // empty string rather than an exception.
            if (routeDS != null && routeDS.Tables.Count > 1 && routeDS.Tables[1].Rows.Count > rowIndex && routeDS.Tables[1].Columns.Contains("Address"))
                returnValue = routeDS.Tables[1].Rows[rowIndex]["Address"].ToString();
            return returnValue;
        }

        /// <summary>
        /// Save Route - return routeID
        /// </summary>
        /// <param name="addresses">Route Addresses</param>
        /// <returns>Route ID</returns>
        public int SaveRoute(string addresses)
		{
            // Sends the current property values and the caller's address string in one call and
            // reads the scalar reply as the route id.
            int returnValue = Convert.ToInt32(PELNELINServerSQL.SelectScalar("tsp_PELNELINMobileMap ?@option@?@LoginStaffID@?@RouteID@?@Description@?@DistanceInMetres@?@RoundTrip@?@CallerID@?@StringParameter@", 
                new object[] { "SaveRoute", CurrentUser.LoginStaffID, routeID, RouteDescription, DistanceInMetres, RoundTrip, Settings.ApplicationID, addresses }));
            if (returnValue != routeID)
            {
                // Keeping the returned id means a later save from this instance sends that id
                // instead of the original zero.
                routeID = returnValue;
            }

            return returnValue;            
        }

		/// <summary>
		/// Location Address
		/// </summary>
		public string LocationAddress 
		{
			get => locationAddress;
		}
        /// <summary>
        /// Location Description
        /// </summary>
        public string LocationDescription 
		{
			get => locationDescription;
            set => locationDescription = value;
		}
        /// <summary>
        /// Home Location
        /// </summary>
        public bool HomeLocation 
		{
			get => homeLocation;
            set => homeLocation = value;
		}
        /// <summary>
        /// Office Location
        /// </summary>
        public bool OfficeLocation 
		{
			get => officeLocation;
            set => officeLocation = value;
		}
        /// <summary>
        /// Default Location
        /// </summary>
        public bool DefaultLocation
		{
			get => defaultLocation;
            set => defaultLocation = value;
		}
        /// <summary>
        /// Favourite Location
        /// </summary>
        public bool FavouriteLocation 
		{
			get => favouriteLocation;
            set => favouriteLocation = value;
		}
		/// <summary>
		/// Get Staff Location Information
		/// </summary>
		/// <param name="address">Location Address</param>
		/// <returns>LocationID</returns>
		public int GetStaffLocation(string address)
        {
            // -1 tells the caller that no saved location matched the address.
            int returnValue = -1;

			// All fields are reset before the query, so a miss leaves the address set with a blank
			// description and every flag false, ready for SaveStaffLocation.
			locationAddress = address;
			locationDescription = "";
			homeLocation = false;
			defaultLocation = false;
			officeLocation = false;
			favouriteLocation = false;

			// Sends the address with a Default argument of 0, whereas GetDefaultLocation sends an
			// empty address with 1.
			locationDS = PELNELINServerSQL.SelectDataSet("tsp_PELNELINMobileMap ?@option@?@LoginStaffID@?@StringParameter@?@Default@", 
													new object[] { "GetLocation", CurrentUser.LoginStaffID, address, 0 });
			if (locationDS != null && locationDS.Tables.Count > 0 && locationDS.Tables[0].Rows.Count > 0)
			{
                if (locationDS.Tables[0].Columns.Contains("LocationID")) returnValue = Convert.ToInt32(locationDS.Tables[0].Rows[0]["LocationID"]);
                if (locationDS.Tables[0].Columns.Contains("Description")) locationDescription = Convert.ToString(locationDS.Tables[0].Rows[0]["Description"]);
                if (locationDS.Tables[0].Columns.Contains("Home")) homeLocation = Convert.ToInt32(locationDS.Tables[0].Rows[0]["Home"]) == 1;
                if (locationDS.Tables[0].Columns.Contains("Default")) defaultLocation = Convert.ToInt32(locationDS.Tables[0].Rows[0]["Default"]) == 1;
                if (locationDS.Tables[0].Columns.Contains("Office")) officeLocation = Convert.ToInt32(locationDS.Tables[0].Rows[0]["Office"]) == 1;
                if (locationDS.Tables[0].Columns.Contains("Favourite")) favouriteLocation = Convert.ToInt32(locationDS.Tables[0].Rows[0]["Favourite"]) == 1;
            }

            return returnValue;
        }
		/// <summary>
		/// Save Staff Location
		/// </summary>
        /// <returns>LocationID</returns>
		public int SaveStaffLocation()
		{
			// Flags are sent as 0 or 1 integers, the same form GetStaffLocation reads back with
			// "== 1".
			int returnValue = Convert.ToInt32(PELNELINServerSQL.SelectScalar("tsp_PELNELINMobileMap ?@option@?@LoginStaffID@?@StringParameter@?@Description@?@Home@?@Office@?@Default@?@Favourite@",
																		new object[] { "SaveLocation", CurrentUser.LoginStaffID, LocationAddress, LocationDescription,
																						Convert.ToInt32(HomeLocation), Convert.ToInt32(OfficeLocation), Convert.ToInt32(DefaultLocation), Convert.ToInt32(FavouriteLocation) }));
			// refresh location data
			locationData = null;
			return returnValue;
        }

        /// <summary>
        /// Get default location
        /// </summary>
        /// <returns></returns>
        public string GetDefaultLocation()
        {
            string returnValue = "";
            // Returns the Address of the first row of the reply, or an empty string when there is
            // none.
            DataSet ds = PELNELINServerSQL.SelectDataSet("tsp_PELNELINMobileMap ?@option@?@LoginStaffID@?@StringParameter@?@Default@",
                                                                        new object[] { "GetLocation", CurrentUser.LoginStaffID, "", 1 });
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && ds.Tables[0].Columns.Contains("Address")) 
                returnValue = Convert.ToString(ds.Tables[0].Rows[0]["Address"]);
            return returnValue;
        }
        /// <summary>
        /// Filter Location Data
        /// </summary>
        /// <param name="filter">Filter</param>
        public void FilterLocationData(string filter)
		{
			// "default", "home", "office", "favourite" and "all" set and remember a category;
			// "refresh" reloads and shows every row without changing the remembered category; "q"
			// reapplies it; "q" followed by text searches Description and Address within it. Any
			// other value selects with an empty expression, so every row. Any failure leaves
			// filteredLocationData null.
			try
			{
                string dataView = "";
				if (filter == "refresh") locationData = null;
				if (locationData == null) 
				{
					DataSet ds = PELNELINServerSQL.SelectDataSet("tsp_PELNELINMobileMap ?@option@?@LoginStaffID@?@StringParameter@?@Default@",
                                                                new object[] { "GetLocation", CurrentUser.LoginStaffID, "", 0 });
					// When the reply has no rows, locationData stays null, the Select below throws
					// and the catch sets filteredLocationData to null.
					if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
					{
						locationData = ds.Tables[0];
					}
				}
				switch (filter.ToLower())
				{
					case "default": 
						dataView = "Default=1";
						currentFilter = dataView;
						break;
					case "home":
						dataView = "Home=1";
						currentFilter = dataView;
						break;
					case "office":
						dataView = "Office=1";
						currentFilter = dataView;
						break;
					case "favourite":
						dataView = "Favourite=1";
						currentFilter = dataView;
						break;
					case "all":
						dataView = "";
						currentFilter = dataView;
						break;
					case "refresh":
						dataView = "";
						break;
					case "q":
                        dataView = currentFilter;
                        break;
					default:
						if (filter.Length > 1 && (filter.Substring(0,1).ToLower() == "q"))
						{
							// Doubling single quotes keeps the text inside the quoted LIKE literal
							// of the DataTable expression, e.g. "qO'Neil" searches for O''Neil.
							string search = filter.Substring(1).Replace("'", "''");
							// A length over 5 means a category such as "Home=1" is active, and the
							// search is ANDed with it in brackets. After "home", "qpark" gives
							// Home=1 and (Description like '%park%' or Address like '%park%'),
							// while after "all" it gives the plain search.
							if (currentFilter.Length > 5) dataView = currentFilter + " and (Description like '%" +  search + "%' or Address like '%" +  search + "%')";
							else dataView = "Description like '%" + search + "%' or Address like '%" + search + "%'";							
						}
						break;
				}
				// Rows come back sorted by Description, then Address; an empty expression returns
				// every row.
				filteredLocationData = locationData.Select(dataView, "Description ASC, Address ASC");
			}
			catch
			{
				filteredLocationData = null;
			}
        }
		/// <summary>
		/// Location Count
		/// </summary>
		public int LocationCount
		{
			get
			{
				int returnValue = 0;

				if (filteredLocationData != null) returnValue = filteredLocationData.Length;

				return returnValue;
			}
		}
		/// <summary>
		/// Get Location Column
		/// </summary>
		/// <param name="Index">Indexed Location</param>
		/// <param name="Name">Location Column Name</param>
		/// <returns>Location Address or Description</returns>
		public object GetLocationColumn(int Index, string Name)
		{
			// Returns null when there is no filter result, the index is past the end or the column
			// is unknown; otherwise the raw cell value, which may be DBNull.
			object returnValue = null;

			// The column is checked against the table the filtered rows came from, so it still
			// works after the cached table is cleared.
			if (filteredLocationData != null && Index < filteredLocationData.Length && filteredLocationData[Index].Table.Columns.Contains(Name)) 
				returnValue = filteredLocationData[Index][Name];

			return returnValue;
		}
        #endregion

        #region Maps&Locations API
        // Google Maps API Key
        /// <summary>
        /// Get Google Map API Key
        /// </summary>
        /// <returns>API Key</returns>
        public static string MapAPIKey()
        {
            // "none" comes back when the config lacks a single row with an APIKey column.
            string returnValue = "none";
            if (MapAPIConfigDs == null)
            {
                MapAPIConfigDs = PELNELINServerSQL.SelectDataSet("tsp_PELNELINMobileMap ?@Option@", new object[] { "Config" });
                // The country string is reset to empty before it is built, even when the config
                // call fails, so AutocompleteSearch can read its Length once MapAPIKey has run.
                componentCountryString = "";
                if (MapAPIConfigDs != null && MapAPIConfigDs.Tables.Count > 1 && MapAPIConfigDs.Tables[1].Rows.Count > 0 && MapAPIConfigDs.Tables[1].Columns.Contains("CountryCode"))
                {
                    foreach (DataRow c in MapAPIConfigDs.Tables[1].Rows)
                    {
                        string country = c["CountryCode"].ToString();
                        // Only two-character codes are used; a pipe is added before each code
                        // after the first.
                        if (country != null && country.Length == 2)
                        {
                            if (componentCountryString.Length > 1) componentCountryString = componentCountryString + "|";
                            componentCountryString = componentCountryString + "country:" + country;
                        }
                    }
                }
            }
            if (MapAPIConfigDs != null && MapAPIConfigDs.Tables.Count > 0 && MapAPIConfigDs.Tables[0].Rows.Count == 1 && MapAPIConfigDs.Tables[0].Columns.Contains("APIKey"))
            {
                returnValue = MapAPIConfigDs.Tables[0].Rows[0]["APIKey"].ToString();
            }
            return returnValue;
        }
        /// <summary>
        /// Base address of the maps web service, carried by the map Config reply
        /// </summary>
        /// <returns>Base address</returns>
        public static string MapAPIBaseURL()
        {
            // Ensures the config is loaded; an empty base address makes the request strings
            // relative, so the Uri constructor in each caller throws and that caller's catch
            // handles it.
            if (MapAPIConfigDs == null) MapAPIKey();
            if (MapAPIConfigDs != null && MapAPIConfigDs.Tables.Count > 0 && MapAPIConfigDs.Tables[0].Rows.Count == 1 && MapAPIConfigDs.Tables[0].Columns.Contains("APIBaseURL"))
                return MapAPIConfigDs.Tables[0].Rows[0]["APIBaseURL"].ToString();
            return "";
        }
        /// <summary>
        /// Maximum Location Count
        /// </summary>
        /// <returns>Count</returns>
        public static int MapAPILocationCount()
        {
            // Defaults to 8 addresses; a configured value above 30 is capped at 30.
            int iLocationCount = 8;
            if (MapAPIConfigDs == null)
            {
                MapAPIKey();
            }
            if (MapAPIConfigDs != null && MapAPIConfigDs.Tables.Count > 0 && MapAPIConfigDs.Tables[0].Rows.Count == 1 && MapAPIConfigDs.Tables[0].Columns.Contains("LocationCount"))
            {
               iLocationCount = Convert.ToInt32(MapAPIConfigDs.Tables[0].Rows[0]["LocationCount"]);
                if (iLocationCount > 30) iLocationCount = 30;
            }
            return iLocationCount;
        }
        /// <summary>
        /// API Autocomplete Count
        /// </summary>
        /// <returns>Count</returns>
        public static int MapAPIAutocompleteCount()
        {
            // Defaults to 5; a configured value below 1 is raised to 1, and one that cannot be
            // converted falls back to 5.
            int icount = 5;
            if (MapAPIConfigDs == null)
            {
                MapAPIKey();
            }
            if (MapAPIConfigDs != null && MapAPIConfigDs.Tables.Count > 0 && MapAPIConfigDs.Tables[0].Rows.Count == 1 && MapAPIConfigDs.Tables[0].Columns.Contains("AutocompleteCount"))
            {
                try
                {
                    icount = Convert.ToInt32(MapAPIConfigDs.Tables[0].Rows[0]["AutocompleteCount"]);
                    if (icount < 1) icount = 1;
                }
                catch
                {
                    icount = 5;
                }
            }
            return icount;
        }
        /// <summary>
        /// Get Units required for Map
        /// </summary>
        /// <returns></returns>
        public static string MapAPIUnits()
        {
            // Imperial unless the Metric column equals 1; the result is sent as the units
            // parameter and also picks km or mi in ShowDistanceValue and DecimalMiles.
            string units = "imperial";
            if (MapAPIConfigDs == null)
            {
                MapAPIKey();
            }
            if (MapAPIConfigDs != null && MapAPIConfigDs.Tables.Count > 0 && MapAPIConfigDs.Tables[0].Rows.Count == 1 && MapAPIConfigDs.Tables[0].Columns.Contains("Metric"))
            {
                if (Convert.ToInt32(MapAPIConfigDs.Tables[0].Rows[0]["Metric"]) == 1)
                    units = "metric";
            }
            return units;
        }
        /// <summary>
        /// BoundsNE Latitude
        /// </summary>
        public double BoundsNELat { get => boundsNELat; }
        /// <summary>
        /// BoundsNE Longitude
        /// </summary>
        public double BoundsNELng { get => boundsNELng; }
        /// <summary>
        /// BoundsSW Latitude
        /// </summary>
        public double BoundsSWLat { get => boundsSWLat; }
        /// <summary>
        /// BoundsSW Longitude
        /// </summary>
        public double BoundsSWLng { get => boundsSWLng; }
        /// <summary>
        /// Route OverviewPoly
        /// </summary>
        public string OverviewPolyline { get => overviewPolyline; }
        /// <summary>
        /// Marker Locations
        /// </summary>
        public string[] MarkerLocations { get => markerLocations.ToArray(); }
        /// <summary>
        /// Directions Result
        /// </summary>
        public string DirectionsResult { get => directionsResult; }
        /// <summary>
        /// Distance
        /// </summary>
        public string DistanceText { get { ShowDistanceValue(); return distanceText; } }
        /// <summary>
        /// Get/Set DistanceInMetres
        /// </summary>
        public decimal DistanceValue
        {
            // Decimal view of distanceInMetres; the setter converts with Convert.ToInt32, which
            // rounds to the nearest integer and halves to even, so 2.5 becomes 2.
            get => distanceInMetres;
            set => distanceInMetres = Convert.ToInt32(value);
        }
        /// <summary>
        /// Show Distance Value in Screen
        /// </summary>
        void ShowDistanceValue()
        {
            // Zero shows "Distance: 0" with no unit. Otherwise, 16093 metres imperial gives 9.9997
            // rounded to 10.00 miles, which a round trip doubles to "Distance: 20.00 mi".
            if (DistanceValue == 0)
            {
                distanceText = "Distance: 0";
                return;
            }
            string units = "mi";
            if (MapAPIUnits() == "metric") units = "km";
             distanceText = string.Format("Distance: {0} {1}", DecimalMiles(RoundTrip), units);
        }
        /// <summary>
        /// List of location addresses to API for map polyline and distance calculation
        /// </summary>
        /// <param name="Locations">Array of locations</param>
        public void CalculateDistance(string[] Locations)
        {
            // Remove blanks in Location list (blank not allow in middle of list)
            int nonBlankCount = 0;
            // Moves non-blank entries to the front, e.g. ["A","","B"] becomes ["A","B",""], so the
            // first blank marks the end. The bound is read from MapAPILocationCount on every pass,
            // and Locations must have at least that many entries.
            for (int c = 0; c < MapAPILocationCount(); c++)
            {
                if (!string.IsNullOrEmpty(Locations[c]))
                {
                    if (c != nonBlankCount)
                    {
                        Locations[nonBlankCount] = Locations[c];
                        Locations[c] = "";
                    }
                    nonBlankCount++;
                }
            }
            distanceText = "";
            string uri = MapAPIBaseURL() + "directions/json";
            // last counts entries up to the first blank and is then decremented to the index of
            // the final address, so three addresses give 2.
            int last = 0;
            try
            {
                markerLocations.Clear();
                for (; last < MapAPILocationCount(); last++)
                {
                    if (string.IsNullOrEmpty(Locations[last]))
                        break;
                    markerLocations.Add(Locations[last]);
                }
                --last;
                // Fewer than two addresses leaves last at 0 or -1 and stops with a message.
                if (last < 1)
                {
                    PELNELINGlobal.InfoMessage("You must enter a minimum of 2 locations");
                    directionsResult = null;
                    return;
                }
                // Two identical addresses are rejected; the comparison is exact and
                // case-sensitive.
                if (last == 1 && Locations[0] == Locations[1])
                {
                    PELNELINGlobal.InfoMessage("If you only enter 2 locations they may not be the same");
                    directionsResult = null;
                    return;
                }
                // The key is added first with "?" and every later parameter with "&". Origin is
                // the first address and destination the last, and the middle ones go into
                // waypoints joined by "|": A, B, C, D gives waypoints "B|C", escaped as B%7CC.
                uri += QFormatParameter("key", MapAPIKey());
                uri += FormatParameter("origin", Locations[0]);
                uri += FormatParameter("destination", Locations[last]);
                uri += FormatParameter("units", MapAPIUnits());
                if (last > 1)
                {
                    string waypoints = "";
                    for (int i = 1; i < last; i++)
                    {
                        if (waypoints.Length > 0) waypoints += "|";
                        waypoints += Locations[i];
                    }
                    uri += FormatParameter("waypoints", waypoints);
                }
                var uriBuilder = new Uri(uri);
                // A non-success status returns an empty string rather than null, so the parsing
                // below still runs and its catch clears the result.
                directionsResult = HTTPClientCall(uriBuilder.ToString());

            }
            catch (Exception e)
            {
                directionsResult = null;
            }

            if (directionsResult != null)
            {
                var resultJObject = (Newtonsoft.Json.Linq.JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(directionsResult);
                try
                {
                    // Only the first route is read: its encoded overview path and the northeast
                    // and southwest corners of the area that fits it.
                    overviewPolyline = resultJObject["routes"][0]["overview_polyline"]["points"].ToString();
                    var bounds = resultJObject["routes"][0]["bounds"];
                    boundsNELat = Convert.ToDouble(resultJObject["routes"][0]["bounds"]["northeast"]["lat"]);
                    boundsNELng = Convert.ToDouble(resultJObject["routes"][0]["bounds"]["northeast"]["lng"]);
                    boundsSWLat = Convert.ToDouble(resultJObject["routes"][0]["bounds"]["southwest"]["lat"]);
                    boundsSWLng = Convert.ToDouble(resultJObject["routes"][0]["bounds"]["southwest"]["lng"]);
                    // Metres are summed over every leg, e.g. legs of 1200 and 3400 give 4600; each
                    // addition goes through the DistanceValue setter, so the total stays whole
                    // metres.
                    DistanceValue = 0;
                    var legs = (Newtonsoft.Json.Linq.JArray)resultJObject["routes"][0]["legs"];
                    for (int i = 0; i < legs.Count; i++)
                    {
                        DistanceValue = DistanceValue + Convert.ToDecimal(legs[i]["distance"]["value"].ToString());
                    }
                    ShowDistanceValue();
                }
                catch
                {
                    // Any missing field lands here; the reply's status is shown with the request
                    // string, and an error here is swallowed so the result and distance are still
                    // cleared.
                    try
                    {
                        if (resultJObject["status"].ToString() == "ZERO_RESULTS")
                            PELNELINGlobal.InfoMessage("Directions request:- " + uri + "\n\nNo route could be found between the origin and destination");
                        else
                            PELNELINGlobal.InfoMessage("Directions request:- " + uri + "\n\nResult Status:- " + resultJObject["status"].ToString());
                    }
                    catch
                    { }
                    distanceText = "";
                    DistanceValue = 0;
                    directionsResult = null;
                }
            }
        }
        /// <summary>
        /// Miles Distance for Roundtrip
        /// </summary>
        /// <param name="roundTrip">RoundTrip Button Value</param>
        /// <returns>Miles Distance for Roundtrip</returns>
        public decimal DecimalMiles(bool roundTrip)
        {
            // Converts metres to miles at 0.000621371 per metre, or to km at 0.001 when metric,
            // rounding to two places before doubling; 4600 m metric gives 4.60, or 9.20 for a
            // round trip.
            decimal ret = decimal.Round(Convert.ToDecimal(0.000621371) * DistanceValue, 2);
            if (MapAPIUnits() == "metric") ret = decimal.Round(Convert.ToDecimal(0.001) * DistanceValue, 2);
            if (roundTrip) ret *= 2;
            return ret;
        }
        /// <summary>
        /// Format Parameter
        /// </summary>
        /// <param name="name">Parameter</param>
        /// <param name="value">Value</param>
        /// <returns>Formatted parameter</returns>
        static string FormatParameter(string name, string value)
        {
            // Both name and value are escaped, so spaces, commas and "|" in an address stay inside
            // one parameter.
            return "&" + Uri.EscapeDataString(name) + "=" +
                        Uri.EscapeDataString(value);
        }
        /// <summary>
        /// Format Parameter Q?
        /// </summary>
        /// <param name="name">Parameter</param>
        /// <param name="value">Value</param>
        /// <returns>Formatted parameter</returns>
        static string QFormatParameter(string name, string value)
        {
            return "?" + Uri.EscapeDataString(name) + "=" +
                        Uri.EscapeDataString(value);
        }
        /// <summary>
        /// Http Client Call
        /// </summary>
        /// <param name="uriQueryString">uriQueryString</param>
        /// <returns>Http Client</returns>
        private static string HTTPClientCall(string uriQueryString)
        {
            // Blocks the calling thread on .Result; a network exception reaches the caller's
            // catch, while a non-success status returns an empty string.
            using (var httpClient = new HttpClient())
            {
                HttpResponseMessage response = httpClient.GetAsync(uriQueryString).Result;
                string responseString = "";

                if (response.IsSuccessStatusCode)
                {
                    responseString = response.Content.ReadAsStringAsync().Result;
                }
                return responseString;
            }
        }
        // Locations API
        /// <summary>
        /// Search for autocomplete addresses
        /// </summary>
        /// <param name="searchString">Search for Autocomplete Addresses</param>
        public static void AutocompleteSearch(string searchString)
        {
            // An empty search does nothing and leaves the previous result in place; calling
            // MapAPIKey first also ensures the country string is not null.
            if (searchString.Length > 0)
            {
                string Apikey = MapAPIKey();
                string uri = MapAPIBaseURL() + "place/autocomplete/json";
                try
                {
                    uri += QFormatParameter("input", searchString);
                    // The offset sent is the full length of the input text.
                    uri += FormatParameter("offset", searchString.Length.ToString());
                    // More than 5 characters means at least one "country:XX" entry, which alone is
                    // 10 characters long.
                    if (componentCountryString.Length > 5) uri += FormatParameter("components", componentCountryString);
                    uri += FormatParameter("key", Apikey);
                    var uriBuilder = new Uri(uri);
                    autocompleteResult = HTTPClientCall(uriBuilder.ToString());
                }
                catch (Exception e)
                {
                    autocompleteResult = null;
                }
            }
        }
        /// <summary>
        /// Autocomplete Address Count
        /// </summary>
        public static int AutocompleteCount
        {
            get
            {
                // Parses the stored reply on every read; a null reply or a missing predictions
                // array gives 0.
                int ret = 0;
                try
                {
                    var resultJObject = (Newtonsoft.Json.Linq.JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(autocompleteResult);
                    var predictions = (Newtonsoft.Json.Linq.JArray)resultJObject["predictions"];
                    ret = predictions.Count;
                }
                catch
                {
                    ret = 0;
                }
                return ret;
            }
            set
            {
                // A value below 1 clears the stored reply; any other value is ignored.
                if (value < 1) autocompleteResult = null;
            }
        }
        /// <summary>
        /// Autocomplete Results
        /// </summary>
        /// <param name="index">Results Index</param>
        /// <returns>Autocomplete Results</returns>
        public static string AutocompleteResult(int index)
        {
            // An index out of range, a missing reply or a missing description gives an empty
            // string.
            string ret = "";
            try
            {
                var resultJObject = (Newtonsoft.Json.Linq.JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(autocompleteResult);
                var predictions = (Newtonsoft.Json.Linq.JArray)resultJObject["predictions"];
                ret = predictions[index]["description"].ToString();
            }
            catch
            {
                ret = "";
            }
            return ret;
        }
        /// <summary>
        /// Address Geocode
        /// </summary>
        /// <param name="address">Address</param>
        /// <returns>Formatted Address</returns>
        public static string GeocodeDetailsByAddress(string address)
        {
            // Returns the formatted address of the first result, or an empty string, and through
            // GeocodeFormattedAddress also updates the stored place id, latitude and longitude.
            string Apikey = MapAPIKey();
            string ret = "";
            string uri = MapAPIBaseURL() + "geocode/json";
            try
            {
                uri += QFormatParameter("address", address);
                uri += FormatParameter("key", Apikey);
                var uriBuilder = new Uri(uri);
                geocodeResult = HTTPClientCall(uriBuilder.ToString());
                ret = GeocodeFormattedAddress;
            }
            catch (Exception e)
            {
                autocompleteResult = null;
            }
            return ret;
        }
        /// <summary>
        /// Address Geocode
        /// </summary>
        /// <param name="placeID">Place ID</param>
        /// <returns>Formatted Address</returns>
        public static string GeocodeDetailsByPlaceid(string placeID)
        {
            // Same request as GeocodeDetailsByAddress, but looked up by place id instead of
            // address text.
            string Apikey = MapAPIKey();
            string ret = "";
            string uri = MapAPIBaseURL() + "geocode/json";
            try
            {
                uri += QFormatParameter("place_id", placeID);
                uri += FormatParameter("key", Apikey);
                var uriBuilder = new Uri(uri);
                geocodeResult = HTTPClientCall(uriBuilder.ToString());
                ret = GeocodeFormattedAddress;
            }
            catch (Exception e)
            {
                autocompleteResult = null;
            }
            return ret;
        }
        /// <summary>
        /// Get Formatted Address
        /// </summary>
        public static string GeocodeFormattedAddress
        {
            get
            {
                // Each read parses geocodeResult again and overwrites the place id, latitude and
                // longitude; if parsing fails before they are set, the earlier values remain.
                string ret = "";
                try
                {
                    var resultJObject = (Newtonsoft.Json.Linq.JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(geocodeResult);
                    var locations = (Newtonsoft.Json.Linq.JArray)resultJObject["results"];
                    geocodePlaceID = locations[0]["place_id"].ToString();
                    geocodeLat = Convert.ToDouble(locations[0]["geometry"]["location"]["lat"].ToString());
                    geocodeLng = Convert.ToDouble(locations[0]["geometry"]["location"]["lng"].ToString());
                    ret = locations[0]["formatted_address"].ToString();
                }
                catch
                {
                    ret = "";
                }
                return ret;
            }
        }
        /// <summary>
        /// Get Geocode Latitiude
        /// </summary>
        public static double GeocodeLat
        {
            get
            {
                // Holds the value from the last parse that reached it, or 0 before any successful
                // geocode.
                return geocodeLat;
            }
        }
        /// <summary>
        /// Get Geocode Longitude
        /// </summary>
        public static double GeocodeLng
        {
            get
            {
                return geocodeLng;
            }
        }
        #endregion
    }
}
