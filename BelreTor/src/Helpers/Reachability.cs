/*
 * Classifies the device's active connection as WiFi, carrier data or unreachable, and relays
 * Android connectivity broadcasts as a plain .NET event. The file also declares an event-args type
 * that carries a drawer view, a slide offset and a state value.
 */
using System;

using Android.App;
using Android.Content;
using Android.Net;
using Android.Util;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Android.OS;

using GarraLix.Services;

namespace BelreTor.Helpers
{
	public class ActionBarDrawerEventArgs : EventArgs
	{
		public View DrawerView
		{
			get;
			set;
		}

		public float SlideOffset
		{
			get;
			set;
		}

		public int NewState
		{
			get;
			set;
		}
	}

	class Reachability
	{
		/// <summary>
		/// Any connected type other than Wifi, Ethernet included, is reported as carrier data.
		/// </summary>
		public static NetworkStatus RemoteHostStatus()
		{
			var connectivityManager = (ConnectivityManager)Application.Context.GetSystemService(Context.ConnectivityService);
			var activeConnection = connectivityManager.ActiveNetworkInfo;
			if ((activeConnection != null) && activeConnection.IsConnected)
			{
				if (activeConnection.Type == ConnectivityType.Wifi)
				{
					return NetworkStatus.ReachableViaWiFiNetwork;
				}
				else
				{
					// presume mobile network if it is not WiFi
					return NetworkStatus.ReachableViaCarrierDataNetwork;
				}
			}
			else
			{
				// either no connection or not connected!
				return NetworkStatus.NotReachable;
			}
		}

		/// <summary>
		/// The member names are turned into strings by ObraVexApplication and matched on "wifi" and
		/// "data", so renaming a member changes how the connection is described.
		/// </summary>
		public enum NetworkStatus : int
		{
			NotReachable = 0,
			ReachableViaCarrierDataNetwork,
			ReachableViaWiFiNetwork
		}
	}

	[BroadcastReceiver]
	public class NetworkStatusBroadcastReceiver : BroadcastReceiver
	{
		public event EventHandler ConnectionStatusChanged;

		/// <summary>
		/// Raises ConnectionStatusChanged for every broadcast received, without reading the intent.
		/// </summary>
		public override void OnReceive(Context context, Intent intent)
		{
			if (ConnectionStatusChanged != null)
			{
				ConnectionStatusChanged (this, EventArgs.Empty);
			}
		}
	}
}
