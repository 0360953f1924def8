// Stand-in for Google Play Services maps (Android.Gms.Maps, Android.Gms.Maps.Model): a map is not drawn; it keeps
// its markers, lines and camera for a host to read.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Gms.Maps.Model;

namespace Android.Gms.Maps
{
    public interface IOnMapReadyCallback
    {
        void OnMapReady(GoogleMap googleMap);
    }

    public sealed class CameraUpdate : Java.Lang.Object
    {
        internal CameraPosition Position;
        internal LatLngBounds Bounds;
        internal float? Zoom;
    }

    public sealed class CameraUpdateFactory : Java.Lang.Object
    {
        public static CameraUpdate NewCameraPosition(CameraPosition cameraPosition) { return new CameraUpdate { Position = cameraPosition }; }
        /// <summary>
        /// Padding is ignored and no zoom is fitted, so moving the camera only centres it on the
        /// bounds, unlike the library, which zooms so the bounds fill the view.
        /// </summary>
        public static CameraUpdate NewLatLngBounds(LatLngBounds bounds, int padding) { return new CameraUpdate { Bounds = bounds }; }
        public static CameraUpdate NewLatLngBounds(LatLngBounds bounds, int width, int height, int padding) { return new CameraUpdate { Bounds = bounds }; }
        public static CameraUpdate ZoomTo(float zoom) { return new CameraUpdate { Zoom = zoom }; }
    }

    public sealed class GoogleMap : Java.Lang.Object
    {
        public const int MapTypeNormal = 1;
        public float MaxZoomLevel { get { return 21f; } }
        public float MinZoomLevel { get { return 2f; } }
        public UiSettings UiSettings { get; } = new UiSettings();
        public List<Marker> Markers { get; } = new List<Marker>();
        public List<Polyline> Polylines { get; } = new List<Polyline>();
        public LatLng CameraTarget { get; private set; }
        public float CameraZoom { get; private set; }

        public Marker AddMarker(MarkerOptions options)
        {
            Marker marker = new Marker(options.Position, options.Title, options.Snippet);
            Markers.Add(marker);
            return marker;
        }

        public Polyline AddPolyline(PolylineOptions options)
        {
            Polyline line = new Polyline(options.Points.ToList());
            Polylines.Add(line);
            return line;
        }

        /// <summary>
        /// Applies the update at once with no animation, unlike the library.
        /// </summary>
        public void AnimateCamera(CameraUpdate update) { MoveCamera(update); }

        public void MoveCamera(CameraUpdate update)
        {
            if (update.Position != null) { CameraTarget = update.Position.Target; CameraZoom = update.Position.Zoom; }
            if (update.Bounds != null)
                CameraTarget = new LatLng((update.Bounds.Southwest.Latitude + update.Bounds.Northeast.Latitude) / 2, (update.Bounds.Southwest.Longitude + update.Bounds.Northeast.Longitude) / 2);
            if (update.Zoom.HasValue) CameraZoom = update.Zoom.Value;
        }
    }

    public sealed class GoogleMapOptions : Java.Lang.Object
    {
        public GoogleMapOptions InvokeCompassEnabled(bool enabled) { return this; }
        public GoogleMapOptions InvokeMapType(int mapType) { return this; }
        public GoogleMapOptions InvokeZoomControlsEnabled(bool enabled) { return this; }
    }

    public sealed class UiSettings : Java.Lang.Object
    {
        public bool ZoomControlsEnabled { get; set; }
    }

    public class SupportMapFragment : Android.Support.V4.App.Fragment
    {
        public GoogleMap Map { get; } = new GoogleMap();
        public static SupportMapFragment NewInstance(GoogleMapOptions options) { return new SupportMapFragment(); }
        /// <summary>
        /// Runs the callback at once on the calling thread, before returning, unlike Google Play
        /// Services, which delivers the map later on the main thread.
        /// </summary>
        public void GetMapAsync(IOnMapReadyCallback callback) { callback.OnMapReady(Map); }
        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState) { return new Android.Widget.FrameLayout(Activity); }
    }
}

namespace Android.Gms.Maps.Model
{
    public sealed class LatLng : Java.Lang.Object
    {
        /// <summary>
        /// Stores values as given, unlike the library, which clamps latitude to -90..90 and wraps
        /// longitude.
        /// </summary>
        public LatLng(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public double Latitude { get; }
        public double Longitude { get; }
        public override string ToString() { return Latitude + "," + Longitude; }
    }

    public sealed class LatLngBounds : Java.Lang.Object
    {
        public LatLngBounds(LatLng southwest, LatLng northeast) { Southwest = southwest; Northeast = northeast; }
        public LatLng Southwest { get; }
        public LatLng Northeast { get; }
    }

    public sealed class CameraPosition : Java.Lang.Object
    {
        public LatLng Target { get; private set; }
        public float Zoom { get; private set; }
        public float Bearing { get; private set; }
        public float Tilt { get; private set; }

        public static Builder InvokeBuilder() { return new Builder(); }

        public sealed class Builder : Java.Lang.Object
        {
            readonly CameraPosition position = new CameraPosition();
            public Builder Bearing(float bearing) { position.Bearing = bearing; return this; }
            /// <summary>
            /// Returns the builder's single instance, so later builder calls change a position
            /// already built, unlike the library, which returns a new immutable one.
            /// </summary>
            public CameraPosition Build() { return position; }
            public Builder Target(LatLng location) { position.Target = location; return this; }
            public Builder Tilt(float tilt) { position.Tilt = tilt; return this; }
            public Builder Zoom(float zoom) { position.Zoom = zoom; return this; }
        }
    }

    public sealed class Marker : Java.Lang.Object
    {
        internal Marker(LatLng position, string title, string snippet) { Position = position; Title = title; Snippet = snippet; }
        public LatLng Position { get; }
        public string Title { get; }
        public string Snippet { get; }
    }

    public sealed class MarkerOptions : Java.Lang.Object
    {
        public LatLng Position { get; private set; }
        public string Title { get; private set; }
        public string Snippet { get; private set; }
        public MarkerOptions SetPosition(LatLng latlng) { Position = latlng; return this; }
        public MarkerOptions SetSnippet(string snippet) { Snippet = snippet; return this; }
        public MarkerOptions SetTitle(string title) { Title = title; return this; }
    }

    public sealed class Polyline : Java.Lang.Object
    {
        internal Polyline(IList<LatLng> points) { Points = points; }
        public IList<LatLng> Points { get; }
    }

    public sealed class PolylineOptions : Java.Lang.Object
    {
        public List<LatLng> Points { get; } = new List<LatLng>();
        public PolylineOptions Add(params LatLng[] points) { Points.AddRange(points); return this; }
        public PolylineOptions Geodesic(bool geodesic) { return this; }
        public PolylineOptions InvokeColor(int color) { return this; }
        public PolylineOptions InvokeWidth(float width) { return this; }
    }
}
