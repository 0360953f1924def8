/*
 * A fragment whose overrides only call the base Fragment methods, so it keeps no state and shows
 * whatever view the base OnCreateView returns.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Locations;
using Android.Support.V4.App;
using GarraLix.Services;
using GarraLix.Database;





namespace BelreTor.Fragments
{
    public class RefreshFragment : Android.Support.V4.App.Fragment
    {
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The base result is returned unchanged; no layout is inflated here.
            return base.OnCreateView(inflater, container, savedInstanceState);
        }

        public override void OnStart()
        {
            base.OnStart();
        }

    }

}
