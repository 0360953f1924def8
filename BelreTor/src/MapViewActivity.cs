/*
 * Shows a route on a Google map, taken from the shared ObraVexApplication.mapRoute: one lettered
 * marker per geocoded stop, the encoded overview polyline, and a camera fitted to the route's
 * bounds. OnCreate adds or reuses a map fragment and asks for the map asynchronously. All drawing
 * and camera work happens in OnMapReady, because the map field stays null until then and the
 * camera helpers dereference it. The action bar uses a custom view whose Cancel text goes back,
 * and a menu item in group 1 shows a Google attribution message.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using Android.Gms.Maps;
using Android.Gms.Maps.Model;

using GarraLix;
using GarraLix.Services;
using GarraLix.ViewModels;

namespace BelreTor
{
    [Activity(Label = "MapViewActivity", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class MapViewActivity : Android.Support.V4.App.FragmentActivity, IOnMapReadyCallback
    {
        TextView miBackButton = null;
        TextView miRightButton = null;

        const string MAP_FRAGMENT_TAG = "map";

        SupportMapFragment mapView = null;
        LatLngBounds mapBounds = null;
        GoogleMap map = null;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            RequestWindowFeature((WindowFeatures)15);

            ActionBar ab = ActionBar;
            ab.NavigationMode = ActionBarNavigationMode.Standard;
            ab.Title = "";
            ab.SetHomeButtonEnabled(true);
            ab.SetIcon(Android.Resource.Color.Transparent);

            // After a restore, the fragment manager already holds the map fragment under this tag,
            // so it is reused rather than stacked a second time on the content view.
            SupportMapFragment mapFragment = (SupportMapFragment)SupportFragmentManager.FindFragmentByTag(MAP_FRAGMENT_TAG);

            if (mapFragment == null)
            {
                var mapOptions = new GoogleMapOptions().InvokeMapType(GoogleMap.MapTypeNormal).InvokeZoomControlsEnabled(false).InvokeCompassEnabled(true);

                Android.Support.V4.App.FragmentTransaction fragTx = SupportFragmentManager.BeginTransaction();

                mapFragment = SupportMapFragment.NewInstance(mapOptions);
                fragTx.Add(Android.Resource.Id.Content, mapFragment, MAP_FRAGMENT_TAG);
                fragTx.Commit();
            }

            mapView = mapFragment;

            // Drawing is deferred to OnMapReady, which receives the map instance through this
            // callback.
            mapFragment.GetMapAsync(this);
        }

        public void OnMapReady(GoogleMap xmap)
        {
            map = xmap;

            map.UiSettings.ZoomControlsEnabled= true;

            // markers
            string strMarkerDesignator = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";

            // Letters are handed out in order, A, B, C and so on. After Z, the one-character
            // string is never shortened, so every later marker is also labelled Z.
            foreach (string strLocation in ObraVexApplication.mapRoute.MarkerLocations)
            {
                LatLng latlng = GetLatLngForAddress(strLocation);

                // A marker is skipped if geocoding fails (null) or returns a longitude of exactly
                // 0.
                if (latlng != null)
                {
                    if (latlng.Longitude != 0)
                    {
                        string strDesignator = strMarkerDesignator.Substring(0, 1);
                        if (strMarkerDesignator.Length > 1)
                        {
                            strMarkerDesignator = strMarkerDesignator.Substring(1);
                        }

                        MarkerOptions mo = new MarkerOptions().SetPosition(latlng).SetTitle(strLocation).SetSnippet(strDesignator);

                        map.AddMarker(mo);
                    }
                }
            }

            // polylines
            PolylineOptions polylineOptions = DecodePolylinePoints(ObraVexApplication.mapRoute.OverviewPolyline);

            if (polylineOptions != null)
            {
                polylineOptions.InvokeColor((int)Color.Cyan);
                polylineOptions.Geodesic(true);
                polylineOptions.InvokeWidth(30.0f);

                map.AddPolyline(polylineOptions);
            }


            // This must run after the overlays are added and only here, since it needs the
            // now-assigned map.
            FnupdateCameraPositionBounds();
        }

        void FnupdateCameraPositionBounds()
        {
            LatLngBounds bounds = new LatLngBounds(new LatLng(ObraVexApplication.mapRoute.BoundsSWLat, ObraVexApplication.mapRoute.BoundsSWLng), new LatLng(ObraVexApplication.mapRoute.BoundsNELat, ObraVexApplication.mapRoute.BoundsNELng));

            int PADDING = 50;

            // The width is given in density-independent units. For example, 1080 px at density 2.7
            // becomes 400.
            CameraUpdate zoom = CameraUpdateFactory.ZoomTo(CalculateZoomForBounds(bounds, ((float)Resources.DisplayMetrics.WidthPixels) / Resources.DisplayMetrics.Density));

            CameraUpdate update = CameraUpdateFactory.NewLatLngBounds(bounds, Resources.DisplayMetrics.WidthPixels, Resources.DisplayMetrics.HeightPixels, PADDING);

            // The order matters. The bounds update centres the route, then the zoom-only update
            // replaces just the zoom and keeps that centre. Swapped, the bounds fit would
            // overwrite the computed zoom.
            map.MoveCamera(update);
            map.MoveCamera(zoom);
        }

        protected override void OnStart()
        {
            base.OnStart();

            // Records this as the application's current activity each time it becomes visible.
            ObraVexApplication.CurrentActivity = this;
        }

        /// <summary>
        /// Animates to a fixed view of the given point: zoom 12, bearing 45, tilt 10.
        /// </summary>
        void FnupdateCameraPosition(LatLng pos)
        {
            CameraPosition.Builder builder = CameraPosition.InvokeBuilder();
            builder.Target(pos);
            builder.Zoom(12);
            builder.Bearing(45);
            builder.Tilt(10);
            CameraUpdate cameraUpdate = CameraUpdateFactory.NewCameraPosition(builder.Build());

            map.AnimateCamera(cameraUpdate);
        }

        public LatLng GetLatLngForAddress(string address)
        {
            LatLng latlng = null;

            // GeocodeDetailsByAddress returns the placemark, but the coordinates are read from
            // static MapDetailsView fields that the call sets. The two reads must follow it with
            // no other geocode in between.
            PlacemarkView pm = MapDetailsView.GeocodeDetailsByAddress(address);

            if (pm != null)
            {
                latlng = new LatLng(MapDetailsView.GeocodeLat, MapDetailsView.GeocodeLng);
            }

            return latlng;
        }

        /// <summary>
        /// Decodes the standard Google encoded-polyline format. Each coordinate is a run of
        /// characters offset by 63, with 5 data bits each and bit 32 meaning another chunk follows.
        /// Values are zigzag-signed deltas in units of 1e-5 degrees. For example, 'A' gives 2,
        /// which is even, so the delta is +1 (0.00001°); '@' gives 1, which is odd, so ~0 = -1.
        /// Null or empty input yields null, not an empty polyline.
        /// </summary>
        PolylineOptions DecodePolylinePoints(string encodedPoints)
        {
            if (string.IsNullOrEmpty(encodedPoints))
            {
                return null;
            }

            PolylineOptions polylines = new PolylineOptions();

            char[] encodedPointsChar = encodedPoints.ToCharArray();

            int index = 0;
            int currentLat = 0;
            int currentLng = 0;
            int next5bits;
            int sum;
            int shifter;

            try
            {
                while (index < encodedPointsChar.Length)
                {
                    sum = 0;
                    shifter = 0;

                    do
                    {
                        next5bits = (int)encodedPointsChar[index++] - 63;
                        sum |= (next5bits & 31) << shifter;
                        shifter += 5;
                    } while (next5bits >= 32 && index < encodedPointsChar.Length);

                    // If the latitude used up the last character, there is no longitude for it, so
                    // that partial point is dropped.
                    if (index >= encodedPointsChar.Length)
                    {
                        break;
                    }

                    currentLat += (sum & 1) == 1 ? ~(sum >> 1) : (sum >> 1);

                    sum = 0;
                    shifter = 0;

                    do
                    {
                        next5bits = (int)encodedPointsChar[index++] - 63;
                        sum |= (next5bits & 31) << shifter;
                        shifter += 5;
                    } while (next5bits >= 32 && index < encodedPointsChar.Length);

                    // A longitude that ends on the last character with its continuation bit still
                    // set is incomplete and is dropped. Otherwise the point is kept.
                    if (index >= encodedPointsChar.Length && next5bits >= 32)
                    {
                        break;
                    }

                    currentLng += (sum & 1) == 1 ? ~(sum >> 1) : (sum >> 1);

                    polylines.Add(new LatLng(Convert.ToDouble(currentLat) / 100000.0, Convert.ToDouble(currentLng) / 100000.0));
                }
            }
            catch
            {
            }

            return polylines;
        }

        /// <summary>
        /// Estimates a zoom level from the longitude span only. Zoom z shows 256·2^z units across
        /// 360°, so z = log2(width·360/span/256), rounded. For example, a width of 400 and a span
        /// of 1.40625° give log2(400) ≈ 8.64, which rounds to 9. Subtracting 2 gives 7, and
        /// landscape subtracts 1 more, giving 6.
        /// </summary>
        float CalculateZoomForBounds(LatLngBounds bounds, double pixelWidth)
        {
            float zoomLevel = map.MaxZoomLevel;

            try
            {
                int WORLD_PX_HEIGHT = 256;

                double dLng = bounds.Southwest.Longitude;
                double dLongDiff = bounds.Northeast.Longitude - dLng;

                // A negative span means the bounds cross the ±180° meridian. For example, SW 170
                // to NE -170 gives -340 + 360 = 20°.
                if (dLongDiff < 0)
                {
                    dLongDiff = dLongDiff + 360;
                }

                double dZoom = Math.Round(Math.Log(pixelWidth * 360 / dLongDiff / WORLD_PX_HEIGHT) / Math.Log(2));

                dZoom = dZoom - 2;

                if (Resources.DisplayMetrics.WidthPixels > Resources.DisplayMetrics.HeightPixels)
                {
                    dZoom = dZoom - 1.0d;
                }

                // The result is clamped to the map's own zoom range. A zero span gives infinity
                // and clamps to the maximum.
                if (dZoom < map.MinZoomLevel)
                {
                    dZoom = map.MinZoomLevel;
                }
                else if (dZoom > map.MaxZoomLevel)
                {
                    dZoom = map.MaxZoomLevel;
                }

                zoomLevel = Convert.ToSingle(dZoom);
            }
            catch
            {
                // On any failure, it falls back to the widest view.
                zoomLevel = map.MinZoomLevel;
            }

            return zoomLevel;
        }

        void ShowGoogleAttribution()
        {
            PELNELINGlobal.InfoMessage("powered by Google");
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // While fragments are on the back stack, no menu is built.
            if (SupportFragmentManager.BackStackEntryCount > 0) return false;

            var result = base.OnCreateOptionsMenu(menu);

            // Set up our custom menu
            var ab = ActionBar;
            ab.SetDisplayOptions(ActionBarDisplayOptions.ShowHome | ActionBarDisplayOptions.ShowCustom, ActionBarDisplayOptions.ShowHome | ActionBarDisplayOptions.ShowCustom);
            ab.SetCustomView(Resource.Layout.timesheet_takephoto_actionbar_custom);

            // Back button
            miBackButton = ab.CustomView.FindViewById<TextView>(Resource.Id.timesheet_info_actionBar_closeCamera);
            miBackButton.Text = "Cancel";
            // Cancel behaves like the hardware back button and closes this activity.
            miBackButton.Click += delegate (object sender, EventArgs e) {
                OnBackPressed();
            };

            // The custom layout's second button is blanked, so only Cancel shows.
            ab.CustomView.FindViewById<TextView>(Resource.Id.timesheet_info_actionBar_doneCamera).Text = "";

            return result;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (SupportFragmentManager.BackStackEntryCount > 0) return false;

            var result = base.OnOptionsItemSelected(item);

            // The home icon, enabled in OnCreate, also goes back.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                OnBackPressed();
                result = true;
            }
            else if (item.GroupId == 1)
            {
                switch (item.ItemId)
                {
                    case 1:
                        ShowGoogleAttribution();
                        break;
                }
            }

            return result;
        }
    }
}
