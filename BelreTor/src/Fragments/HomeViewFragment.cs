/*
 * Runs the home screen, whose image buttons lead to the timesheet and expense screens. It decides
 * which buttons are enabled from a permission bitmask, taken from the signed-in user or, failing
 * that, from the local SQLite database. A tap on the timesheet or expense button first passes
 * through CheckUserLoggedIn. If a background sync is still running, the tap is remembered in
 * selectedItem and a loading overlay is shown. CallThisWhenFinishedLoad is registered as
 * Timesheets.NotifyWhenFinished and replays that tap once when loading ends. OnCreateView must
 * fill content before OnStart or any click handler runs, because every button lookup goes through
 * it.
 */
using System;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using BelreTor.Helpers;
using GarraLix.Services;
using GarraLix.Database;

namespace BelreTor.Fragments
{
    /// <summary>
    /// Fragment whose button state lives partly in static fields, so the computed permissions are
    /// shared by every instance for the life of the process.
    /// </summary>
    public class HomeViewFragment : Fragment
    {
        /// <summary>
        /// Overlay shown while a background sync runs; null means none is showing, and this null
        /// check is what stops a second overlay and a second NotifyWhenFinished registration.
        /// </summary>
        private LoadingOverlay busyMessage;

        /// <summary>
        /// Once true, EnableButtonProcessing no longer recomputes permissions and only clears the
        /// grey tint from enabled buttons.
        /// </summary>
        public static bool buttonPermissionsSet = false;
        /// <summary>
        /// Starting values used until EnableButtonProcessing overwrites the last three from the
        /// permission bits; timesheetEnabled comes from the user's PrivPostTime instead.
        /// </summary>
        public static bool timesheetEnabled = true;
        public static bool expensesEnabled = true;
        public static bool availabilityEnabled = false;
        public static bool leaveReuestsEnabled = false;

        /// <summary>
        /// Holds "time", "expense" or "" for a tap whose login check was put off by a running sync;
        /// it is cleared once the check passes.
        /// </summary>
        private string selectedItem = "";
        /// <summary>
        /// Limits the replay of a put-off tap to a single attempt; each new tap resets it to 0.
        /// </summary>
        private int selectedItemRetryCount = 0;
        private View content;

        public HomeViewFragment()
        {
            // Keeps the same instance, and so its instance fields, across configuration changes
            // such as rotation.
            RetainInstance = true;
        }
        /// <summary>
        /// Detaching and then reattaching in one transaction destroys the view and rebuilds it, so
        /// OnCreateView runs again with a fresh content view.
        /// </summary>
        public void RefreshFragment()
        {
            FragmentManager fragmentManager = Activity.SupportFragmentManager;
            FragmentTransaction tx = fragmentManager.BeginTransaction();
            tx.Detach(this);
            tx.Attach(this);
            tx.Commit();
        }

        public override void OnStart()
        {
            base.OnStart();

            // While a sync is running, enabling is put off and done by CallThisWhenFinishedLoad
            // when the load finishes.
            if (Timesheets.BackgroundSyncIsRunning)
            {
                if (busyMessage == null)
                {
                    busyMessage = new LoadingOverlay(ObraVexApplication.CurrentActivity, "",
                                                     "Data is still being loaded ....");
                    Timesheets.NotifyWhenFinished = CallThisWhenFinishedLoad;
                }
            }
            else
                EnableButtonProcessing();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            // The inflated view is kept in content because every later button lookup searches it.
            content = inflater.Inflate(Resource.Layout.Content_Home, null);

            // Starts loading only when no user is loaded yet but the user is already authorised.
            if ((Timesheets.CurrentUser == null) && (PELNELINUser.UserAuthorised))
            {
                BackgroundTasks.LoadTimesheetsInBackground();
            }
            content.SystemUiVisibility = StatusBarVisibility.Visible;

            ConnectViewButtons();

            // A server is configured but no user name is stored, so the login form is offered.
            if ((!string.IsNullOrEmpty(Timesheets.ServerServiceName)) && (string.IsNullOrEmpty(Timesheets.DefaultUserName)))
            {
                ((Android.App.Activity)ObraVexApplication.CurrentActivity).Title = "Home";
                ShowLoginFormIfOnline();
            }

            return content;
        }

        public override void OnDetach()
        {
            base.OnDetach();
        }

        /// <summary>
        /// Attaches the click handlers; the expense and timesheet handlers reset the retry count so
        /// that each fresh tap may be replayed once after a load.
        /// </summary>
        private void ConnectViewButtons()
        {
            ImageButton imageBtn = content.FindViewById<Android.Widget.ImageButton>(Resource.Id.expensesButton);
            imageBtn.Click += delegate
            {
                selectedItemRetryCount = 0;
                ProcessExpensesButton();
            };

            imageBtn = content.FindViewById<Android.Widget.ImageButton>(Resource.Id.leaveRequestsButton);
            imageBtn.Click += delegate
            {
                content.SystemUiVisibility = StatusBarVisibility.Hidden;
                MessageDialog msgDlg = new MessageDialog();


                var p = Timesheets.CurrentUser;
            };

            imageBtn = content.FindViewById<Android.Widget.ImageButton>(Resource.Id.timeSheetsButton);
            imageBtn.Click += delegate
            {
                selectedItemRetryCount = 0;
                ProcessTimeButton();
            };
        }

        /// <summary>
        /// The first branch computes the permission bitmask and applies enabled state and a grey
        /// tint to all four buttons; the second branch runs once permissions are known.
        /// </summary>
        private void EnableButtonProcessing()
        {
            if (!buttonPermissionsSet)
            {
                int permission = 0;
                try
                {
                    if ((Timesheets.CurrentUser != null) && (Timesheets.CurrentUser.UserAuthenticated))
                    {
                        // Employee option 178 is read as an integer whose bits 1, 2 and 4 become
                        // the expenses, availability and leave-request flags further down.
                        permission = Convert.ToInt32(Timesheets.CurrentUser.GetEmpprefOption(178));

                        if (!Timesheets.CurrentUser.ExpensesEnabled || !Timesheets.CurrentUser.PrivUpdateExpenses)
                        {
                            // 14 is binary 1110, so this AND clears only the expense bit and keeps
                            // the rest; for example 7 & 14 = 6, which turns expenses off and
                            // leaves availability and leave requests on.
                            permission &= 14;
                        }
                        timesheetEnabled = Timesheets.CurrentUser.PrivPostTime;
                        buttonPermissionsSet = true;
                    }
                    else
                    {
                        buttonPermissionsSet = false;
                        // With no authenticated user, the permissions are read from the local
                        // database instead.
                        PmsSqliteIO mobileDB = new PmsSqliteIO(Timesheets.LocalDatabaseName);
                        PmsSqliteDB.BypassErrorHandler(true);
                        int columnsCount = Convert.ToInt32(mobileDB.SelectScalar("select count(*) from mastpref"));

                        // The stored default is trusted only when mastpref holds more than 20
                        // rows. Otherwise permission becomes 1 (expenses only) and
                        // buttonPermissionsSet stays false, so the next call tries again.
                        if (columnsCount > 20)           // Expected at least 24
                        {
                            permission = Convert.ToInt32(mobileDB.SelectScalar("select msp_default from mastpref where msp_id = 178"));

                            var expensesEnabled = mobileDB.SelectScalar("select EnableExpenses from PELNELINSystem");
                            // A missing value, DBNull or any value other than 1 counts as expenses
                            // being switched off.
                            if ((expensesEnabled == null) || (expensesEnabled == DBNull.Value) ||
                                (Convert.ToInt32(expensesEnabled) != 1))
                            {
                                permission &= 14;
                            }
                            buttonPermissionsSet = true;
                        }
                        else
                        {
                            permission = 1;
                        }

                        PmsSqliteDB.BypassErrorHandler(false);
                    }
                }
                catch (Exception)
                {
                    // Any exception leaves the mask at 0, so expenses, availability and leave
                    // requests all come out disabled.
                    permission = 0;
                }
                expensesEnabled = ((permission & 1) == 1);
                availabilityEnabled = ((permission & 2) == 2);
                leaveReuestsEnabled = ((permission & 4) == 4);

                // If both timesheets and expenses would be off, timesheets is forced on so the
                // screen keeps at least one working button.
                if ((!timesheetEnabled) && (!expensesEnabled))          // Stop full lockout - if all available greyed out
                {
                    timesheetEnabled = true;
                }

                // Each button follows the same pattern: Enabled comes from its flag, a light-grey
                // overlay marks it as disabled, and the filter is cleared when it is enabled.
                ImageButton imageBtn = content.FindViewById<Android.Widget.ImageButton>(Resource.Id.timeSheetsButton);
                imageBtn.Enabled = timesheetEnabled;
                if (!imageBtn.Enabled)
                {
                    imageBtn.Background.SetColorFilter(Color.LightGray, PorterDuff.Mode.Overlay);
                }
                else
                {
                    imageBtn.Background.SetColorFilter(null);
                }

                imageBtn = content.FindViewById<Android.Widget.ImageButton>(Resource.Id.expensesButton);
                imageBtn.Enabled = expensesEnabled;
                if (!imageBtn.Enabled)
                {
                    imageBtn.Background.SetColorFilter(Color.LightGray, PorterDuff.Mode.Overlay);
                }
                else
                {
                    imageBtn.Background.SetColorFilter(null);
                }

                imageBtn = content.FindViewById<Android.Widget.ImageButton>(Resource.Id.availabilityButton);
                imageBtn.Enabled = availabilityEnabled;
                if (!imageBtn.Enabled)
                {
                    imageBtn.Background.SetColorFilter(Color.LightGray, PorterDuff.Mode.Overlay);
                }
                else
                {
                    imageBtn.Background.SetColorFilter(null);
                }

                imageBtn = content.FindViewById<Android.Widget.ImageButton>(Resource.Id.leaveRequestsButton);
                imageBtn.Enabled = leaveReuestsEnabled;
                if (!imageBtn.Enabled)
                {
                    imageBtn.Background.SetColorFilter(Color.LightGray, PorterDuff.Mode.Overlay);
                }
                else
                {
                    imageBtn.Background.SetColorFilter(null);
                }		   
            }
            else
            {
                // The tap handlers tint the timesheet and expense buttons grey, so this branch,
                // reached again from OnStart, clears the tint on whichever of them are enabled.
                ImageButton imageBtn = content.FindViewById<Android.Widget.ImageButton>(Resource.Id.timeSheetsButton);

                if (imageBtn.Enabled)
                    imageBtn.Background.SetColorFilter(null);

                imageBtn = content.FindViewById<Android.Widget.ImageButton>(Resource.Id.expensesButton);

                if (imageBtn.Enabled)
                    imageBtn.Background.SetColorFilter(null);
            }
        }

        private void ProcessExpensesButton()
        {
            // Set before the login check so that a tap put off by a sync can be replayed by
            // CallThisWhenFinishedLoad.
            selectedItem = "expense";
            content.SystemUiVisibility = StatusBarVisibility.Visible;
            if (CheckUserLoggedIn())
            {
                selectedItem = "";
                // Permissions may still be unset if this login check was the first to succeed.
                if (!buttonPermissionsSet)
                {
                    EnableButtonProcessing();
                }
                // Both conditions are required, so while buttonPermissionsSet is false (for
                // example after the 20-row fallback) the expense screen does not open.
                if (expensesEnabled && buttonPermissionsSet)
                {
                    ImageButton imageBtn = content.FindViewById<Android.Widget.ImageButton>(Resource.Id.expensesButton);
                    imageBtn.Background.SetColorFilter(Color.LightGray, PorterDuff.Mode.Overlay);

                    Intent timesheetsActivity = new Intent(ObraVexApplication.CurrentActivity, typeof(ExpTotalViewActivity));
                    StartActivity(timesheetsActivity);
                }
            }
        }

        private void ProcessTimeButton()
        {
            selectedItem = "time";
            content.SystemUiVisibility = StatusBarVisibility.Visible;
            if (CheckUserLoggedIn())
            {
                ImageButton imageBtn = content.FindViewById<Android.Widget.ImageButton>(Resource.Id.timeSheetsButton);
                imageBtn.Background.SetColorFilter(Color.LightGray, PorterDuff.Mode.Overlay);
                selectedItem = "";
                // WeekView picks the day-total screen; otherwise the job-total screen opens.
                if (Timesheets.Settings.WeekView)
                {
                    Intent timesheetsActivity = new Intent(ObraVexApplication.CurrentActivity,
                                                           typeof(DayTotalViewActivity));
                    StartActivity(timesheetsActivity);
                }
                else
                {
                    Intent timesheetsActivity = new Intent(ObraVexApplication.CurrentActivity,
                                                           typeof(JobTotalViewActivity));
                    StartActivity(timesheetsActivity);
                }
            }
        }

        /// <summary>
        /// Runs through Timesheets.NotifyWhenFinished after a background load. It recomputes the
        /// buttons, removes the overlay, marks the sync as finished and replays any put-off tap.
        /// </summary>
        private void CallThisWhenFinishedLoad()
        {
            EnableButtonProcessing();

            
            if (busyMessage != null)
            {
                busyMessage.Hide();
            }
            busyMessage = null;
            // The flag is cleared before the replay so that CheckUserLoggedIn does not take its
            // sync-running branch and show the overlay again.
            Timesheets.BackgroundSyncIsRunning = false;

            // Example: a time tap during a sync leaves the count at 0. On finish the count becomes
            // 1 and ProcessTimeButton runs again, and if that is put off once more, the next
            // finish sees 1 and does not replay.
            if (selectedItemRetryCount < 1)
            {
                selectedItemRetryCount++;
                if (selectedItem == "time")
                {
                    ProcessTimeButton();
                }
                else if (selectedItem == "expense")
                {
                    ProcessExpensesButton();
                }
            }
        }

        /// <summary>
        /// Checks in order: a running sync (overlay shown, returns false), an authenticated user
        /// (true), a user not yet authenticated (settings check, server test, then load or login
        /// retry), no user while online (login form), and no user while offline (local login).
        /// </summary>
        private bool CheckUserLoggedIn()
        {
            bool userValid = false;
            if (Timesheets.BackgroundSyncIsRunning)
            {
                if (busyMessage == null)
                {
                    busyMessage = new LoadingOverlay(ObraVexApplication.CurrentActivity, "",
                                                     "Data is still being loaded ....");
                    Timesheets.NotifyWhenFinished = CallThisWhenFinishedLoad;
                }
            }
            else if ((Timesheets.CurrentUser != null) && (Timesheets.CurrentUser.UserAuthenticated))
            {
                busyMessage = null;
                Timesheets.lastTimesheetFullyValidated = -1;  // Allow check to apply
                userValid = true;
            }
            else if (Timesheets.CurrentUser != null)
            {
                if (String.IsNullOrEmpty(Timesheets.DefaultUserName))
                {
                    MessageDialog alert = new MessageDialog();
                    alert.Show("User name setting has not been entered.", "Login failure");
                    ShowLoginFormIfOnline();
                }
                else if (string.IsNullOrEmpty(Timesheets.ServerServiceName))
                {
                    MessageDialog alert = new MessageDialog();
                    alert.Show("Server Url setting has not been entered.", "Login failure");
                }
                else
                {
                    // Reset so that the code read after TestServerConnect belongs to this attempt;
                    // a 401 shows no message here.
                    PmsServerIO.httpErrorCode = 0;
                    if (!Timesheets.TestServerConnect())
                    {
                        if (PmsServerIO.httpErrorCode != 401) // Unauthorised
                        {
                            MessageDialog alert = new MessageDialog();
                            if (Timesheets.internetNetworkConnection == "NotReachable")
                            {
                                alert.Show("\nUnable to connect to the Internet." +
                                           "\n\nPlease check that 'Wifi' or 'Mobile Data' is enabled.",
                                           "Login failure");
                            }
                            else if (Timesheets.Settings.WorkOffline)
                            {
                                alert.Show("\nObraVex 'Work Off Line' option is switched 'ON'." +
                                           "\n\nPlease switch it 'OFF' in order to Authenticate.", "Login failure");
                            }
                            else if (Timesheets.ServerServiceName.Substring(Timesheets.ServerServiceName.Length - 1) != "/")
                            {
                                alert.Show(
                                    "\nUnable to connect to web service (" + Timesheets.ServerServiceName +
                                    ")." +
                                    "\n\nPlease check that your 'Server Url' entry in the ObraVex Settings has been entered exactly as instructed." +
                                    "\n\nAre you missing the trailing '/' ?", "Login failure");
                            }
                            else
                            {
                                alert.Show(
                                    "\nUnable to connect to web service (" + Timesheets.ServerServiceName +
                                    ")." +
                                    "\n\nPlease check that your 'Server Url' entry in the ObraVex Settings has been entered exactly as instructed.", "Login failure");
                            }
                        }
                    }
                    else     // Work Online or Offline Auto
                    {
                        // After a good connection a load is started. If it is running, the overlay
                        // is shown and false is returned until the callback fires; if not, the
                        // login is retried straight away.
                        BackgroundTasks.LoadTimesheetsInBackground();       // In background
                        if (Timesheets.BackgroundSyncIsRunning && busyMessage == null)
                        {
                            busyMessage = new LoadingOverlay(ObraVexApplication.CurrentActivity, "",
                                                             "Data is being loaded from server ....");
                            Timesheets.NotifyWhenFinished = CallThisWhenFinishedLoad;
                        }
                        else
                        {
                            Timesheets.LoginRetry();
                            if (!Timesheets.CurrentUser.UserAuthenticated)
                            {
                                MessageDialog alert = new MessageDialog();
                                alert.Show(
                                    "The login details entered are incorrect." +
                                    "\nPlease check your server entry in the ObraVex Settings.",
                                    "Login failure");
                                ShowLoginFormIfOnline();
                            }
                            else
                            {
                                userValid = true;
                            }
                        }
                    }
                }
            }
            else if (PELNELINUser.DeviceIsOnline)
            {
                // Being authorised but having no loaded user points to a settings problem; the
                // login form is offered either way.
                if (PELNELINUser.UserAuthorised)
                {
                    MessageDialog alert = new MessageDialog();
                    alert.Show("Please check your ObraVex Settings.", "Login failure");
                }
                ShowLoginFormIfOnline();
            }
            else
            {
                new Timesheets(); // Bring db up without needing connection
                Timesheets.LoginRetry();		// Sets up Current User even if not found in the users list
	
                // After LoginRetry, the user is accepted only if it is authenticated; otherwise
                // the offline-mode message is shown.
                if (Timesheets.CurrentUser != null)
                {
                    if (!Timesheets.CurrentUser.UserAuthenticated)
                    {
                        MessageDialog alert = new MessageDialog();
                        alert.Show("\nObraVex 'Work Off Line' option is switched 'ON'." +
                                           "\n\nPlease switch it 'OFF' in order to Authenticate.", "Login failure");
                    }
                    else
                    {
                        userValid = true;
                    }
                }
            }
            // Only a valid user who is connected online sets reAuthenticationOption, and the value
            // written is then always true.
            if (userValid && Timesheets.CurrentUser.ConnectedOnline)
            {
                GarraLix.Database.PmsServerIO.reAuthenticationOption = userValid;
            }

            return userValid;
        }
        /// <summary>
        /// Offers the login form only when the device is online and no login form is already
        /// active, so forms do not stack.
        /// </summary>
        private void ShowLoginFormIfOnline()
        {
            if ((PELNELINUser.DeviceIsOnline) && (!ObraVexApplication.LoginFormActive))
            {
                PELNELINGlobal.ShowLoginForm();
            }
        }
    }
}
