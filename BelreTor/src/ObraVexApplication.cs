/*
 * Application subclass that fills the shared Timesheets settings, wires up the global error, login
 * and long-task callbacks, and keeps the foreground activity in a static property. Setting
 * CurrentActivity is the main trigger: on a non-rooted device the first non-null value loads
 * account details and network status and starts the initial background timesheet load, and each
 * non-null value marks the window secure. Network state comes from Reachability plus a server
 * test; it is shown as a dialog when that option is on and drives an ongoing notification.
 * LoadPreferences copies shared preferences into the settings and re-checks the network when the
 * server, offline mode or user changes.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Globalization;
using System.Security.Cryptography.X509Certificates;

using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Net;	
using Android.OS;	
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Android.Support.V4.App;
using Android.Support.V4.Widget;

using Android.Graphics;
using Android.Provider;
using Android.Webkit;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Locations;
using Android.Telephony;
using ZXing;
using ZXing.Mobile;
using ZXing.Common;
using Android.Bluetooth;
using Android.Preferences;


using GarraLix.Services;
using GarraLix.Database;
using GarraLix.ViewModels;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Xamarin.Auth;
using BelreTor.Helpers;

namespace BelreTor
{
	/// <summary>
	/// Registers itself as a lifecycle callback in OnCreate, but every callback below is empty, so
	/// nothing here updates CurrentActivity on lifecycle events.
	/// </summary>
	[Application]

	public class ObraVexApplication: Application, Application.IActivityLifecycleCallbacks
	{
		// for the expense map view
		public static object approverExpenseObject;
		public static	MapDetailsView	mapRoute;

		private static FragmentActivity  currentActivity;
		public static FragmentActivity  CurrentActivity
		{
			get { return currentActivity; }
			set
			{
				currentActivity = value;

				// InitialRegistrationDone is set only on the non-rooted path, so on a rooted
				// device each later non-null assignment runs the check again and shows the dialog
				// again.
				if (!InitialRegistrationDone && currentActivity != null)
				{
					// trap rooted phones!
					ROOTED = Timesheets.isRooted ();
					if (ROOTED)
					{
						AlertDialog dialog = new AlertDialog.Builder (currentActivity).Create ();
						dialog.SetTitle ("Security");
						dialog.SetCanceledOnTouchOutside (false);
						dialog.SetMessage ("ObraVex will not run on a ROOTED device");
						dialog.SetButton ("OK",     (c, ev) =>
						{
							// if this is left undone then this dialog box just gets redrawn! (i.e. one can't get out of obravex)
							currentActivity.FinishAffinity ();
							currentActivity = null;
							currentActivity?.FinishAffinity ();
						});

						dialog.Show ();
					}
					else
					{
						InitialRegistrationDone = true;
						StarLoginViewActivity.LoadAccountDetails (true);

						// start monitoring network activity
						if (Timesheets.showNetworkStatusChange)
						{
							// force registration to be done if its in the splash screen
							// if not will happen after login anyway
							Timesheets.showedInitialNetworkStatus = false;
						}
						NetworkStatusChange ();
					}
				}

				if (!ROOTED)
				{
					// NetworkStatusChange always sets showedInitialNetworkStatus, so this call
					// happens only when the first-run block was skipped and no status has been
					// shown yet.
					if (!Timesheets.showedInitialNetworkStatus)
					{
						NetworkStatusChange ();
					}

					// hasLoadedInitialTimesheets is set before the server test, so the initial
					// background load is tried at most once, even if the server can't be reached
					// at that moment.
					if (!Timesheets.hasLoadedInitialTimesheets && currentActivity != null)
					{
						Timesheets.hasLoadedInitialTimesheets = true;
						if (Timesheets.TestServerConnect (false))
						{
							BackgroundTasks.LoadTimesheetsInBackground();
						}
					}
				}

				// block screen capture
				try
				{
					 if(CurrentActivity != null)
					{
						// Applied on each non-null assignment, so each activity window that
						// becomes current gets the secure flag; any exception is swallowed.
						CurrentActivity.Window.SetFlags (WindowManagerFlags.Secure,(WindowManagerFlags.Secure));
					}
				}
				catch{
				}
			}
		}

		static bool InitialRegistrationDone;
		private static  ConnectivityManager connectivityManager;

		/// <summary>
		/// Runs before OnCreate: it fills the static settings, hands this class's static handlers
		/// to the service and database layers, names the local database file and loads preferences.
		/// ComputerName is "Android" followed by the build serial. The final null assignment goes
		/// through the setter, which with no activity can still call NetworkStatusChange if no
		/// status has been shown yet.
		/// </summary>
		public ObraVexApplication (IntPtr handle, Android.Runtime.JniHandleOwnership transer):base(handle, transer)
		{
			Timesheets.Settings.ApplicationID = 4;

			Timesheets.Settings.ComputerName = string.Format ("Android{0}", Convert.ToString(Android.OS.Build.Serial));
			Timesheets.Settings.ApplicationName = "OBRAVEX";
			Timesheets.Settings.ApplicationVersion = PackageManager.GetPackageInfo (PackageName, 0).VersionName;
			Timesheets.Settings.Domain = "";

			PELNELINGlobal.SetErrorMessageDisplay (new PELNELINGlobal.showErrorMessageDelegate (ErrorMessageHandler));
			PmsSqliteDB.SetErrorMessageDisplay (new PmsSqliteDB.showErrorMessageDelegate (ErrorMessageHandler));

			PELNELINGlobal.SetLoginDisplay (new PELNELINGlobal.showLoginDelegate (LoginFormHandler));
			PmsServerIO.SetLoginDisplay (new PmsServerIO.showLoginDelegate (LoginFormHandler));

			PELNELINGlobal.SetLongRunningBackgroundTask (new PELNELINGlobal.showLongRunningBackgroundTaskDelegate (StartExpensesUpload));

			Timesheets.LocalDatabaseName = "PELNELINEncLocal.sqlite3";
			LoadPreferences ();

			CurrentActivity = null;
		}

		#region Application Context

		/// <summary>
		/// Starts listening for connectivity broadcasts and registers the lifecycle callbacks; the
		/// VM policy is built with no detections, which replaces any policy set before.
		/// </summary>
		public override void OnCreate ()
		{
			base.OnCreate ();
			MonitorNetworkChanges();

			RegisterActivityLifecycleCallbacks (this);

			StrictMode.SetVmPolicy (new StrictMode.VmPolicy.Builder ().Build ());
		}

		/// <summary>
		/// Method to handle any new permission requests on android handset
		/// </summary>
		public static void RequestAllPermissions ()
		{
			string[] PermissionsLocationAndCamera =
			{
				Android.Manifest.Permission.Camera,
				Android.Manifest.Permission.ReadExternalStorage,
				Android.Manifest.Permission.WriteExternalStorage,
				Android.Manifest.Permission.ReadLogs,
				Android.Manifest.Permission.BindVpnService,
				Android.Manifest.Permission.BatteryStats,
				Android.Manifest.Permission.BindNotificationListenerService
			};

			// Permissions are requested only on API 24 and above and only while an activity is
			// current, with request code 1.
			if ((int)Build.VERSION.SdkInt >= 24 && currentActivity!=null)
			{
				ActivityCompat.RequestPermissions (currentActivity, PermissionsLocationAndCamera, 1);
			}
		}

		/// <summary>
		/// The receiver is unregistered and its handler detached only if MonitorNetworkChanges
		/// created one.
		/// </summary>
		public override void OnTerminate ()
		{
			base.OnTerminate ();
			UnregisterActivityLifecycleCallbacks (this);
			if (_broadcastReceiver != null)
			{
				Application.Context.UnregisterReceiver (_broadcastReceiver);
				_broadcastReceiver.ConnectionStatusChanged -= OnNetworkStatusChanged;
				_broadcastReceiver = null;
			}
		}

		/// <summary>
		/// Callback for login view, which just starts an activity to display the form
		/// </summary>
		public static int LoginFormHandler ()
		{
			// Returns -2 when LoginFormActive is already true, and otherwise -1 whether or not the
			// form was started. LoginFormActive is set to true here, and nothing in this class
			// resets it.
			int reply = -1;
			try
			{
				if (CurrentActivity != null)
				{
					if (LoginFormActive)
					{
						return -2;
					}
					LoginFormActive = true;

					Intent intent = new Intent (CurrentActivity, typeof (StarLoginViewActivity));
					CurrentActivity.StartActivity (intent); 
				}
			}
			catch
			{}

			return reply;
		}

		/// <summary>
		/// Callback used to display error messages
		/// </summary>
		public static int ErrorMessageHandler (Object ex)
		{
			// Returns 0 on every path, and a null argument throws. Types are matched by their
			// exact full name, so subclasses don't match. An ApplicationException whose message
			// starts with "ASTEE:" is shown without those 6 characters, e.g. "ASTEE:Bad login"
			// shows "Bad login". Sqlcipher exceptions show their message and strings are shown as
			// they are. Anything else is ignored, including ApplicationExceptions without the
			// prefix.
			int reply = 0;
			MessageDialog showMessage = new MessageDialog();

			string exType = ex.GetType ().ToString ();
			if (exType == "System.ApplicationException")
			{
				if (((Exception)ex).Message.StartsWith ("ASTEE:", StringComparison.Ordinal))
				{
					showMessage.Show ((((Exception)ex).Message.Substring (6)), "ObraVex");
					return reply;
				}
			}

			if (exType == "Mono.Data.Sqlcipher.SqliteException")
			{
				showMessage.Show (((Exception)ex).Message, "ObraVex");
			}
			else
			if (exType == "System.String")
			{
				showMessage.Show (ex.ToString (), "ObraVex");
			}

			return reply;
		}

		#endregion

		#region Misc

		/// <summary>
		/// 0 means no receipt upload service is running; StartExpensesUpload sets it to 1 and
		/// SyncExpensesInBackground.OnDestroy sets it back to 0.
		/// </summary>
		public static volatile int				receiptUploadService;
		private static void 					StartExpensesUpload ()
		{
			// The service starts only when an activity is current, the flag is 0 and receipts are
			// waiting; with nothing to upload the flag goes straight back to 0.
			if (currentActivity != null && receiptUploadService == 0)
			{
				receiptUploadService = 1;

				if (ExpNewEntryView.HasReceiptsToUpload)
				{
					CurrentActivity.StartService(new Intent(CurrentActivity, typeof(SyncExpensesInBackground)));
				}
				else
				{
					receiptUploadService = 0;
				}
			}
		}

		/// <summary>
		/// Method to display when network changes
		/// </summary>
		public static void NetworkStatusChange ()
		{
			// The previous reachability and connection name are kept so the dialog below can be
			// limited to actual changes.
			bool wasReachable = Timesheets.networkReachable;
			string previousinternetNetworkConnection = Timesheets.internetNetworkConnection;

			Reachability.NetworkStatus networkStatus = Reachability.RemoteHostStatus ();

			// Stores the enum name, e.g. "ReachableViaWiFiNetwork". The message text below
			// lower-cases it and matches "wifi" or "data", and NotReachable falls through to "Not
			// Connected".
			Timesheets.internetNetworkConnection = Convert.ToString(networkStatus);

			if (networkStatus == Reachability.NetworkStatus.NotReachable)
			{
				Timesheets.networkReachable = false;
			}
			else
			{
				// Even with WiFi or data present, networkReachable is whatever the server test
				// returns.
				Timesheets.networkReachable = Timesheets.TestServerConnect (true);
			}

			if (Timesheets.showNetworkStatusChange)
			{
				// A dialog appears only when the option is on and an activity is current, and only
				// if reachability or the connection type changed or no status has been shown yet.
				if (wasReachable != Timesheets.networkReachable
					|| !Timesheets.showedInitialNetworkStatus
					|| previousinternetNetworkConnection != Timesheets.internetNetworkConnection)
				{
					if (currentActivity != null)
					{
						Timesheets.showedInitialNetworkStatus = true;

						string networkType = "Not Connected";
						if (Timesheets.internetNetworkConnection.ToLower ().Contains ("wifi"))
						{
							networkType = "Via Wifi Network";
						}
						else if (Timesheets.internetNetworkConnection.ToLower ().Contains ("data"))
						{
							networkType = "Via Mobile Data Network";
						}

						string messageText = string.Format ("\n{0} {1}\n\nInternet: {2}\n\nObraVex: Working {3} Line"
															, DateTime.Now.ToLongDateString ()
															, DateTime.Now.ToLongTimeString ()
															, networkType
															, Timesheets.networkReachable ? "On" : "Off");

						// -1 is taken to mean the web service version is not known, so that line
						// is left out.
						if (Timesheets.Settings.WebServiceVersionNumber != -1)
						{
							messageText += "\n\nWeb Service Version: " + Timesheets.Settings.WebServiceVersion;
						}

						MessageDialog showMessage2 = new MessageDialog ();
						showMessage2.Show(messageText, "Network Status");
					}
				}
			}

			// Set on every call, so afterwards the initial status counts as shown even if no
			// dialog appeared.
			Timesheets.showedInitialNetworkStatus = true;
			ShowNetworkActivityIndicator (false);
		}

		/// <summary>
		/// The notification is built once, on the first call with a current activity, using the
		/// server URL from that moment. Later calls only post it while the server is reachable and
		/// cancel it otherwise.
		/// </summary>
		static void                         ShowNetworkActivityIndicator(bool created)
		{
			if (currentActivity != null)
			{
				if (notificationManager == null)
				{
					notificationManager = currentActivity.BaseContext.GetSystemService("notification") as NotificationManager;
					builder = new Notification.Builder(currentActivity)
						.SetContentTitle("ObraVex Working On Line")
						.SetContentText(Timesheets.Settings.ServerURL)
						.SetSmallIcon(17301628)
						.SetAutoCancel(false);
					notification = builder.Build();
				}

				if (notificationManager != null)
				{
					if (Timesheets.networkReachable)
					{
						notificationManager.Notify(notificationId, notification);
					}
					else
					{
						notificationManager.Cancel(notificationId);
					}
				}
			}
		}
		#endregion

		private static NotificationManager notificationManager;
		private static Notification.Builder builder;
		private static Notification notification;
		/// <summary>
		/// A single fixed id means Notify replaces the same notification rather than adding
		/// another.
		/// </summary>
		const int notificationId = 12345;

		#region Network Status checks
		public event EventHandler NetworkStatusChanged;

		private NetworkStatusBroadcastReceiver _broadcastReceiver;
		/// <summary>
		/// Registers at most one receiver for CONNECTIVITY_CHANGE on the application context; each
		/// broadcast reaches NetworkStatusChange through OnNetworkStatusChanged.
		/// </summary>
		public void MonitorNetworkChanges()
		{
			if (_broadcastReceiver == null)
			{
				_broadcastReceiver = new NetworkStatusBroadcastReceiver ();
				_broadcastReceiver.ConnectionStatusChanged += OnNetworkStatusChanged;
				Application.Context.RegisterReceiver (_broadcastReceiver, new IntentFilter ("android.net.conn.CONNECTIVITY_CHANGE"));
			}
		}

		void OnNetworkStatusChanged(object sender, EventArgs e)
		{
			NetworkStatusChange ();
		}

		#endregion

		#region Load Settings

		public static void LoadPreferences()
		{
			// Settings have been moved to a few places within Android OS
			// There are the old subject of settings menu (top right), the manage applications settings section, or quick settings (top right dropdown)

			ISharedPreferences      appPreferences = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context);
			bool                    preferenceUpdated = false;
			if (appPreferences != null)
			{
				ISharedPreferencesEditor appEditor = appPreferences.Edit();

				// the font scaling factor is kept between 1.0 (no scaling) and 2.0
				float fontSize;
				// The font scale is parsed with the invariant culture and clamped to 1.0–2.0. For
				// example, "2.5" gives 2.0 and a body font of 28, and an unparsable value gives
				// 1.0 and 14.
				if (!float.TryParse(appPreferences.GetString("pref_scale_font", "1.00"), NumberStyles.Float, CultureInfo.InvariantCulture, out fontSize)) fontSize = 1.0f;
				if (fontSize < 1.0)
				{
					fontSize = 1.0f;
				}
				if (fontSize > 2.0)
				{
					fontSize = 2.0f;
				}
				Timesheets.Settings.FontScalingFactor = fontSize;
				Timesheets.FontSizeBody = 14f * fontSize;

				// setup the connection
				Timesheets.ServerServiceName = appPreferences.GetString("pref_server", "");
				// With no stored server, release builds clear WebServerServiceName, while testing
				// builds write the built-in name back into preferences.
				if (Timesheets.ServerServiceName == null || Timesheets.ServerServiceName == "")
				{
					if (testingVersion)
					{
						Timesheets.ServerServiceName = PmsServerIO.WebServerServiceName;
						appEditor.PutString("pref_server", Timesheets.ServerServiceName);
						preferenceUpdated = true;
					}
					else
					{
						PmsServerIO.WebServerServiceName = "";
					}
				}
				else
				{
					PmsServerIO.WebServerServiceName = Timesheets.ServerServiceName;
				}

				// detect change to server url
				if (Timesheets.Settings.ServerURL != null && Timesheets.Settings.ServerURL != Timesheets.ServerServiceName)
				{
					// this will never happen on current splash/ login screens as they are active when config/ settings are accessed
					NetworkStatusChange ();
				}

				Timesheets.Settings.ServerURL = Timesheets.ServerServiceName;

				string adfsAuthority = appPreferences.GetString("pref_adfs_authority", "");
				if (String.IsNullOrEmpty(adfsAuthority)) adfsAuthority = "";
				Timesheets.Settings.ADFSAuthority = adfsAuthority;

				string clientID = appPreferences.GetString("pref_client_id", "");
				if (String.IsNullOrEmpty(clientID)) clientID = "";
				Timesheets.Settings.ClientID = clientID;

				// quick settings!
				bool erase = appPreferences.GetBoolean("pref_erase_data", false);
				// The erase switch acts once: it sets EraseLocalDatabase and writes false back, so
				// it doesn't fire again on the next load.
				if (erase)
				{
					Timesheets.EraseLocalDatabase = true;

					appEditor.PutBoolean("pref_erase_data", false);
					preferenceUpdated = true;
				}
				Timesheets.Settings.EraseLocalData = false;

				// The erase variable is reused for the offline and status switches. A change in
				// offline mode flips DeviceIsOnline and reruns NetworkStatusChange; if the mode is
				// unchanged, nothing happens.
				erase = appPreferences.GetBoolean("pref_work_off_line", false);
				if (erase)
				{
					if (PELNELINUser.DeviceIsOnline)
					{
						PELNELINUser.DeviceIsOnline = false;
						NetworkStatusChange ();
					}
				}
				else
				{
					if (!PELNELINUser.DeviceIsOnline)
					{
						PELNELINUser.DeviceIsOnline = true;
						NetworkStatusChange ();
					}
				}

				Timesheets.Settings.WorkOffline = erase;

				erase = appPreferences.GetBoolean("pref_network_status", false);
				if (erase)
				{
					Timesheets.showNetworkStatusChange = true;
				}
				else
				{
					Timesheets.showNetworkStatusChange = false;
				}
				Timesheets.Settings.ShowNetworkStatusChange = Timesheets.showNetworkStatusChange;

				Timesheets.Settings.WeekView = appPreferences.GetBoolean("pref_week_view", true);

				try
				{
					// GetInt throws if the stored value isn't an int, e.g. a string saved by a
					// text preference, and the default of 5 is used then.
					Timesheets.Settings.TestConnectionTimeout = appPreferences.GetInt("pref_test_connection_timeout", 5);
				}
				catch
				{
					Timesheets.Settings.TestConnectionTimeout = 5;
				}

				// load the user name
				Timesheets.DefaultUserName = appPreferences.GetString("pref_user_name", "");
				Timesheets.DefaultPassword = Timesheets.GetDecrypted(appPreferences.GetString("pref_password", ""));

				// Only testing builds fill in a default user when none is stored.
				if (String.IsNullOrEmpty(Timesheets.DefaultUserName) && testingVersion)
				{
					Timesheets.DefaultUserName = "50";
					Timesheets.DefaultPassword = "";
				}

				if (String.IsNullOrEmpty(Timesheets.DefaultPassword)) Timesheets.DefaultPassword = "";

				// if the identity has changed then trigger a new network status request

				if (!String.IsNullOrEmpty(Timesheets.Settings.ServerURL) && !String.IsNullOrEmpty(Timesheets.DefaultUserName))
				{
					// The comparison uses Settings.UserName before it is overwritten below, so
					// this check must stay ahead of that assignment.
					if (Timesheets.Settings.UserName == null || Timesheets.Settings.UserName != Timesheets.DefaultUserName)
					{
						ObraVexApplication.NetworkStatusChange ();
					}
				}

				Timesheets.Settings.UserName = Timesheets.DefaultUserName;
				Timesheets.Settings.Password = Timesheets.DefaultPassword;

				// Commit runs only when a preference was written, i.e. the testing server default
				// or the reset erase switch.
				if (preferenceUpdated)
				{
					appEditor.Commit();
				}
			}
		}

		#endregion

		/// <summary>
		/// Set by LoginFormHandler; while it is true, further login requests return -2 without
		/// opening the form.
		/// </summary>
		public static bool LoginFormActive = false;

		#region IActivityLifecycleCallbacks implementation

		public void OnActivityCreated (Activity activity, Android.OS.Bundle savedInstanceState)
		{
		}

		public void OnActivityDestroyed (Activity activity)
		{
		}

		public void OnActivityPaused (Activity activity)
		{
		}

		public void OnActivityResumed (Activity activity)
		{
		}

		public void OnActivitySaveInstanceState (Activity activity, Android.OS.Bundle outState)
		{
		}

		public void OnActivityStarted (Activity activity)
		{
		}

		public void OnActivityStopped (Activity activity)
		{
		}

		#endregion

		/// <summary>
		/// Cleanup any temporary files created by file viewer & others
		/// </summary>
		public static void CleanupTempFiles ()
		{
			// Only one pending path is kept. It is cleared in finally whether or not the delete
			// worked, so a failed delete is not retried.
			if (deleteThisFileWhenDetached != null)
			{
				try
				{
					if (File.Exists (deleteThisFileWhenDetached))
					{
						File.Delete (deleteThisFileWhenDetached);
					}
				}
				catch (Exception ex)
				{
					if (currentActivity != null)
					{
						Toast.MakeText (currentActivity, "Error cleaning file viewer:- " + ex.Message, ToastLength.Long).Show ();
					}
				}
				finally
				{
					deleteThisFileWhenDetached = null;
				}
			}
		}

		private static bool testingVersion = false;		// set this to false for release builds

		public static string deleteThisFileWhenDetached; 
		/// <summary>
		/// Once a rooted device is detected this stays true, which skips the network and
		/// initial-load steps in the CurrentActivity setter.
		/// </summary>
		private static 	bool ROOTED = false;
	}
}
