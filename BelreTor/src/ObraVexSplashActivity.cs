using System;
using System.Runtime;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Util;
using Android.Widget;

using GarraLix.Database;
using GarraLix.Services;

using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace BelreTor
{
	/// <summary>
	/// This is the android splash screen equivalent to the loginview of iPhone
	/// </summary>
	[Activity(Label = "ObraVex", Theme = "@style/Theme.Splash", MainLauncher = true, NoHistory = true)]

	public class ObraVexSplashActivity : FragmentActivity
	{
		/// <summary>
		/// Called when starting activity or returning to this view (i.e. button press)
		/// </summary>
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			try
			{
				// Must run before any Analytics or Crashes call, including the TrackError below.
				Microsoft.AppCenter.AppCenter.Start("APP_CENTER_APP_SECRET",
								typeof(Analytics), typeof(Crashes));

				// NoHistory drops this splash screen from the back stack once HomeView starts.
				StartActivity (typeof (HomeView));
				return;
			}
			catch (Exception ex)
			{
				Crashes.TrackError (ex);
			}
		}
	}
}
