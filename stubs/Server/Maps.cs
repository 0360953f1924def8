// Stand-in for the maps web service (directions, place autocomplete, geocode) the core calls: answers from
// the places table with great-circle distances, in the reply shapes MapDetailsView reads.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace Server
{
    public static class Maps
    {
        private const double EarthRadiusInMetres = 6371008.8;

        private static DataRow Find(ServerDatabase db, string address, string placeID)
        {
            // Unlike the real maps service, which can geocode any address, this stub finds places
            // only in tblMapPlaces: first by exact place id or case-insensitive address, then by
            // the shortest address containing the text. An unknown stop gives NOT_FOUND or
            // ZERO_RESULTS.
            DataTable places = db.Query("select PlaceID, Address, Latitude, Longitude, CountryCode from tblMapPlaces where PlaceID = ? or Address = ? collate nocase", placeID ?? "", address ?? "");
            if (places.Rows.Count == 0 && !string.IsNullOrWhiteSpace(address))
                places = db.Query("select PlaceID, Address, Latitude, Longitude, CountryCode from tblMapPlaces where Address like ? order by length(Address)", "%" + address.Trim() + "%");
            return places.Rows.Count > 0 ? places.Rows[0] : null;
        }

        private static double Lat(DataRow place) => Convert.ToDouble(place["Latitude"], CultureInfo.InvariantCulture);
        private static double Lng(DataRow place) => Convert.ToDouble(place["Longitude"], CultureInfo.InvariantCulture);

        /// <summary>Great-circle distance in metres (haversine).</summary>
        public static double Distance(double lat1, double lng1, double lat2, double lng2)
        {
            double dLat = (lat2 - lat1) * Math.PI / 180, dLng = (lng2 - lng1) * Math.PI / 180;
            double a = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(lat1 * Math.PI / 180) * Math.Cos(lat2 * Math.PI / 180) * Math.Pow(Math.Sin(dLng / 2), 2);
            return 2 * EarthRadiusInMetres * Math.Asin(Math.Min(1, Math.Sqrt(a)));
        }

        private static object Location(DataRow place) => new Dictionary<string, object> { { "lat", Lat(place) }, { "lng", Lng(place) } };

        /// <summary>
        /// Unlike the maps service, which follows roads and returns turn-by-turn steps, this stub
        /// joins the stops with straight great-circle legs and leaves steps empty. It times each
        /// leg at a fixed 60 km/h, so 10,000 m gives 600 s, shown as "10 mins".
        /// </summary>
        public static string Directions(ServerDatabase db, string origin, string destination, string waypoints, string units)
        {
            var names = new List<string> { origin };
            if (!string.IsNullOrEmpty(waypoints)) names.AddRange(waypoints.Split('|'));
            names.Add(destination);
            var places = names.Select(n => Find(db, n, null)).ToList();
            if (places.Any(p => p == null))
                return JsonSerializer.Serialize(new Dictionary<string, object> { { "status", "NOT_FOUND" }, { "routes", new object[0] } });

            bool metric = units == "metric";
            var legs = new List<object>();
            for (int i = 0; i + 1 < places.Count; i++)
            {
                int metres = (int)Math.Round(Distance(Lat(places[i]), Lng(places[i]), Lat(places[i + 1]), Lng(places[i + 1])));
                int seconds = (int)Math.Round(metres / (60000.0 / 3600));
                string text = metric ? (metres / 1000.0).ToString("0.0", CultureInfo.InvariantCulture) + " km"
                                     : (metres / 1609.344).ToString("0.0", CultureInfo.InvariantCulture) + " mi";
                legs.Add(new Dictionary<string, object>
                {
                    { "distance", new Dictionary<string, object> { { "text", text }, { "value", metres } } },
                    { "duration", new Dictionary<string, object> { { "text", (seconds / 60) + " mins" }, { "value", seconds } } },
                    { "start_address", places[i]["Address"] }, { "end_address", places[i + 1]["Address"] },
                    { "start_location", Location(places[i]) }, { "end_location", Location(places[i + 1]) },
                    { "steps", new object[0] }
                });
            }
            var route = new Dictionary<string, object>
            {
                { "summary", "Great-circle route" },
                { "bounds", new Dictionary<string, object> {
                    { "northeast", new Dictionary<string, object> { { "lat", places.Max(Lat) }, { "lng", places.Max(Lng) } } },
                    { "southwest", new Dictionary<string, object> { { "lat", places.Min(Lat) }, { "lng", places.Min(Lng) } } } } },
                { "legs", legs },
                { "overview_polyline", new Dictionary<string, object> { { "points", Polyline(places.Select(p => (Lat(p), Lng(p)))) } } },
                { "waypoint_order", Enumerable.Range(0, Math.Max(0, places.Count - 2)).ToArray() }
            };
            var geocoded = places.Select(p => new Dictionary<string, object> { { "geocoder_status", "OK" }, { "place_id", p["PlaceID"] }, { "types", new[] { "street_address" } } });
            return JsonSerializer.Serialize(new Dictionary<string, object> { { "geocoded_waypoints", geocoded }, { "routes", new[] { route } }, { "status", "OK" } });
        }

        public static string Autocomplete(ServerDatabase db, string input, string components)
        {
            var countries = (components ?? "").Split('|').Where(c => c.StartsWith("country:")).Select(c => c.Substring(8).ToUpperInvariant()).ToList();
            DataTable places = db.Query("select PlaceID, Address, CountryCode from tblMapPlaces where Address like ? order by Address", "%" + (input ?? "").Trim() + "%");
            var predictions = places.Rows.Cast<DataRow>()
                .Where(p => countries.Count == 0 || countries.Contains(Convert.ToString(p["CountryCode"])))
                .Take(5)
                .Select(p => new Dictionary<string, object>
                {
                    { "description", p["Address"] }, { "place_id", p["PlaceID"] },
                    { "structured_formatting", new Dictionary<string, object> { { "main_text", Convert.ToString(p["Address"]).Split(',')[0] } } },
                    { "types", new[] { "street_address", "geocode" } }
                }).ToList();
            return JsonSerializer.Serialize(new Dictionary<string, object> { { "predictions", predictions }, { "status", predictions.Count > 0 ? "OK" : "ZERO_RESULTS" } });
        }

        public static string Geocode(ServerDatabase db, string address, string placeID)
        {
            DataRow place = Find(db, address, placeID);
            if (place == null)
                return JsonSerializer.Serialize(new Dictionary<string, object> { { "results", new object[0] }, { "status", "ZERO_RESULTS" } });
            // The real service sets location_type by how precise the match is; this stub always
            // reports ROOFTOP.
            var result = new Dictionary<string, object>
            {
                { "formatted_address", place["Address"] }, { "place_id", place["PlaceID"] },
                { "geometry", new Dictionary<string, object> { { "location", Location(place) }, { "location_type", "ROOFTOP" } } },
                { "types", new[] { "street_address" } }
            };
            return JsonSerializer.Serialize(new Dictionary<string, object> { { "results", new[] { result } }, { "status", "OK" } });
        }

        /// <summary>The encoded polyline format of the maps service (5 decimal places, zig-zag, 5-bit chunks).</summary>
        private static string Polyline(IEnumerable<(double, double)> points)
        {
            var text = new StringBuilder();
            long previousLat = 0, previousLng = 0;
            foreach (var (lat, lng) in points)
            {
                long eLat = (long)Math.Round(lat * 1e5), eLng = (long)Math.Round(lng * 1e5);
                Encode(eLat - previousLat, text);
                Encode(eLng - previousLng, text);
                previousLat = eLat;
                previousLng = eLng;
            }
            return text.ToString();
        }

        private static void Encode(long value, StringBuilder text)
        {
            long v = value < 0 ? ~(value << 1) : value << 1;
            while (v >= 0x20)
            {
                text.Append((char)((0x20 | (v & 0x1f)) + 63));
                v >>= 5;
            }
            text.Append((char)(v + 63));
        }
    }
}
