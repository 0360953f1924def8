/*
 * Builds a settings screen from Android.Dialog elements inside a scroll view and keeps the shared
 * preferences and Timesheets.Settings in step with it. Each element's Changed handler writes its
 * own preference key and calls ObraVexApplication.LoadPreferences at once. OnPause compares the
 * fields with the loaded settings and saves any difference; when the server URL changed, it also
 * clears the local database and logs the current user out. The action bar is swapped for a custom
 * layout with a Home button and a QR Scan button. A scanned settings code is applied to the
 * settings, the fields and the preferences, and then forces a fresh sign-in through
 * TestServerConnect. OnCreateView must run before OnResume and OnPause, since both read the entry
 * elements it creates.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Preferences;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using Android.Graphics.Drawables;
using Android.Runtime;
using GarraLix;
using GarraLix.Services;
using GarraLix.Database;
using BelreTor.Helpers;
using System.Threading;
using Android.Dialog;
using Android.Graphics;
using Android.Views.InputMethods;

namespace BelreTor.Fragments
{
    public class MTDSettingsFragment : Android.Support.V4.App.Fragment
    {
        /// <summary>
        /// True only while scanner.Scan is awaited; AutoFocusTimer reads it on a thread-pool thread
        /// to decide whether to focus and whether to dispose its timer.
        /// </summary>
        bool QRScanning;
        /// <summary>
        /// Set once a scanned settings code has been applied and a connection test started; OnPause
        /// turns it into exitOnResume, so the next OnResume leaves this screen.
        /// </summary>
        bool loggingIn;

        /// <summary>
        /// Static, so it is fetched once from the application context and shared by every instance
        /// of this fragment; each write path still checks it for null before editing.
        /// </summary>
        private static ISharedPreferences sharedPreferences = PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context);
        /// <summary>
        /// Replaced by a new scanner on each QR Scan tap; the autofocus timer calls AutoFocus on
        /// whichever instance this field holds at that moment.
        /// </summary>
        ZXing.Mobile.MobileBarcodeScanner scanner;

        /// <summary>
        /// Set by OnPause when loggingIn was true; OnResume then calls OnBackPressed instead of
        /// staying on the settings screen.
        /// </summary>
        bool exitOnResume;
        /// <summary>
        /// Set by the server field's Changed handler when the typed value differs from the loaded
        /// ServerURL, and cleared by OnPause once it has saved the server and taken the refresh
        /// path.
        /// </summary>
        bool serverURLChanged;
        ActionBarDisplayOptions savedDisplayOptions;
        string savedActionTitle;
        string savedActionSubtitle;

        /// <summary>
        /// RetainInstance keeps this instance, its fields and the built scroll view across activity
        /// recreation, so OnCreateView can hand back sv without rebuilding it. Each construction
        /// also resets PmsServerIO.reAuthenticationOption to false.
        /// </summary>
        public MTDSettingsFragment()
        {
            RetainInstance = true;
            PmsServerIO.reAuthenticationOption = false;
            loggingIn = false;
        }

        IMenuItem miFastForward;

        /// <summary>
        /// Taken from the custom action bar in OnCreateOptionsMenu; HideKeyboard also borrows its
        /// window token, so both stay null until that method has run.
        /// </summary>
        TextView miBackButton = null;
        TextView miRightButton = null;

        /// <summary>
        /// Created by CreateMTDView and read or set by OnResume, OnPause and the QR Scan handler,
        /// which all assume the view has been built first.
        /// </summary>
        EntryElement serverURL;
        EntryElement adfsAuthority;
        EntryElement userName;
        EntryElement password;
        EntryElement domain;
        EntryElement testConnectionTimeout;
        EntryElement clientID;
        BooleanElement weekView;
        BooleanElement workOffLine;
        BooleanElement eraseLocalData;
        BooleanElement clearFavoritesOnErase;
        BooleanElement showNetworkStatusChange;
        FloatElement fontScale;
        ButtonElement generateQRCode;
        /// <summary>
        /// Adapter over the root element tree; OnCreateView pulls each row from it once and does
        /// not attach it to a list view.
        /// </summary>
        DialogAdapter da;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Save current action bar state so that it can be restored in OnDetach.
            // The alternative, keeping the action bar in its current state and not restoring it,
            // risks weird re-entrancy bugs and interfering with to the state set by other fragments.
            savedDisplayOptions = Activity.ActionBar.DisplayOptions;
            savedActionTitle = Activity.ActionBar.Title;
            savedActionSubtitle = Activity.ActionBar.Subtitle;
        }

        /// <summary>
        /// Installs the custom action bar each time the host asks for this fragment's menu, which
        /// starts once OnResume sets HasOptionsMenu. No menu items are inflated; the Home and QR
        /// Scan texts act as the buttons.
        /// </summary>
        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            ActionBar bar = Activity.ActionBar;

            // The mask is ShowCustom alone, so only that bit changes and is switched on; ShowHome
            // in the first argument lies outside the mask and leaves the home display as it was.
            bar.SetDisplayOptions(ActionBarDisplayOptions.ShowCustom | ActionBarDisplayOptions.ShowHome, ActionBarDisplayOptions.ShowCustom);
            bar.SetCustomView(Resource.Layout.actionbar_home);

            miBackButton = bar.CustomView.FindViewById<TextView>(Resource.Id.action_bar_left_text);
            miBackButton.Text = "Home";

            // Home uses the activity's back handling, the same as the system Back key.
            miBackButton.Click += ((object c, EventArgs e) =>
            {
                Activity.OnBackPressed();
            });

            TextView textView = bar.CustomView.FindViewById<TextView>(Resource.Id.action_bar_title);
            textView.Text = "Settings";

            // A null indicator restores the theme's default up indicator; any exception is
            // swallowed so the right-hand button below is still set up.
            try
            {
                bar.SetHomeAsUpIndicator(null);
            }
            catch (Exception)
            {
            }
            miRightButton = bar.CustomView.FindViewById<TextView>(Resource.Id.action_bar_right_text);
            miRightButton.Text = "QR Scan";

            // Scans a QR code with the default ZXing overlay and applies it only when the text
            // carries the settings marker. Every exception from scanning or applying is caught and
            // dropped, so a failure just ends the handler at that step.
            miRightButton.Click += async (object sender, EventArgs args) =>
            {
                try
                {
                    QRScanning = true;
                    // Initialise the scanner
                    ZXing.Mobile.MobileBarcodeScanner.Initialize(Activity.Application);
                    scanner = new ZXing.Mobile.MobileBarcodeScanner();
                    // Starts a timer that fires after 2000 ms and then every 2000 ms, calling
                    // AutoFocus while QRScanning stays true.
                    SetScannerAutoFocus(2000);

                    //Tell our scanner to use the default overlay
                    scanner.UseCustomOverlay = false;

                    //We can customize the top and bottom text of the default overlay
                    scanner.TopText = "Hold camera up to QR Code to scan";
                    scanner.BottomText = "QR Code will automatically scan";

                    //Start scanning
                    var result = await scanner.Scan();
                    // Clearing the flag lets the next timer tick dispose the autofocus timer.
                    QRScanning = false;

                    if (result != null && !string.IsNullOrEmpty(result.Text))
                    {
                        // Scans without this marker text are ignored and change nothing.
                        if (result.Text.Contains("] Star Settings="))
                        {
                            // The raw text goes into SettingsQRCode, and the server URL, authority
                            // and client ID are then read back from Settings, so the fields and
                            // preferences receive whatever values Settings exposes after that
                            // assignment.
                            Timesheets.Settings.SettingsQRCode = result.Text;
                            string tempServerURL = Timesheets.Settings.ServerURL;
                            string tempADFSAUTH = Timesheets.Settings.ADFSAuthority;
                            string tempClientID = Timesheets.Settings.ClientID;
                            serverURL.Value = tempServerURL;
                            adfsAuthority.Value = tempADFSAUTH;
                            clientID.Value = tempClientID;

                            // Writes the same three keys that the field handlers and OnPause use,
                            // then reloads so Settings reflects the committed preferences.
                            if (sharedPreferences != null)
                            {
                                ISharedPreferencesEditor editor = sharedPreferences.Edit();
                                editor.PutString("pref_server", tempServerURL);
                                editor.PutString("pref_adfs_authority", tempADFSAUTH);
                                editor.PutString("pref_client_id", tempClientID);
                                editor.Commit();
                                ObraVexApplication.LoadPreferences();
                            }

                            try
                            {
                                // Only a signed-in user is affected here: RetainFavorites is set
                                // false before ClearLocalDatabase runs, and the user ID is set to
                                // -1 before LogoutUser.
                                if (Timesheets.CurrentUser != null)
                                {
                                    //Edit Local Database -- Need to remove all user data

                                    Timesheets.RetainFavorites = false;
                                    Timesheets.ClearLocalDatabase();
                                    Timesheets.CurrentUser.SetTimesheetUserID = -1;
                                    Timesheets.CurrentUser.LogoutUser();
                                }

                                // Account details are reloaded whether or not a user was signed
                                // in; CurrentUser is then nulled and a connection test starts
                                // against the newly applied server.
                                StarLoginViewActivity.LoadAccountDetails(false);

                                // If this fragment is paused after this point, OnPause converts
                                // the flag to exitOnResume and the next OnResume backs out of
                                // settings.
                                loggingIn = true;
                                Timesheets.CurrentUser = null;
                                Timesheets.TestServerConnect();
                            }
                            catch (Exception)
                            {

                            }

                        }

                    }
                }
                catch (Exception)
                {

                }
            };
        }

        /// <summary>
        /// Uses a System.Threading.Timer with due time and period both set to milliseconds; with
        /// 2000 the first tick comes after 2 s and then every 2 s. The timer is kept only in its
        /// TimerState, which the callback uses to dispose it.
        /// </summary>
        public void SetScannerAutoFocus(int milliseconds)
        {
            TimerCallback callback = AutoFocusTimer;
            TimerState state = new TimerState();
            Timer stateTimer = new Timer(callback, state, milliseconds, milliseconds);

            // Assigned after the timer is constructed, so a tick that runs before this line finds
            // tmr null, which the callback checks before disposing.
            state.tmr = stateTimer;
        }

        /// <summary>
        /// Runs on a thread-pool thread for each tick. The timer stops on the first tick that finds
        /// QRScanning false, or once the counter passes 100: counting from 0, the check 101 &gt;
        /// 100 is first true on the 102nd tick, about 204 s in with a 2000 ms period.
        /// </summary>
        public void AutoFocusTimer(Object s)
        {
            TimerState state = (TimerState)s;
            try
            {
                if (QRScanning)
                {
                    scanner.AutoFocus();
                }
            }
            catch
            {
                // An AutoFocus failure sets the counter to 100; this tick's check compares 100 >
                // 100, which is false, so the timer is disposed on the following tick.
                state.timerCount = 100;
            }
            finally
            {
                try
                {
                    // When QRScanning is false the || short-circuits and the counter is not
                    // incremented; 1000 marks the state as finished.
                    if (!QRScanning || state.timerCount++ > 100)
                    {
                        state.timerCount = 1000;
                        if (state.tmr != null)
                        {
                            // tmr is nulled after Dispose, so a tick that still arrives later
                            // skips the dispose.
                            state.tmr.Dispose();
                            state.tmr = null;
                        }
                    }
                }
                catch
                {

                }

            }

        }

        /// <summary>
        /// Per-timer state handed to AutoFocusTimer: the timer itself, so the callback can dispose
        /// it, and the tick counter that limits how long focusing continues.
        /// </summary>
        private class TimerState
        {
            public Timer tmr;
            public int timerCount;
        }

        /// <summary>
        /// Always returns the base result, whatever branch runs. The system Home item backs out
        /// like the custom Home text, group 1 item 1 shows a message, and an item outside group 1
        /// shows its ID, so ID 5 in group 0 shows "Something else selected (5)".
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            bool isHandled = base.OnOptionsItemSelected(item);

            if (item.ItemId == Android.Resource.Id.Home)
            {
                Activity.OnBackPressed();
            }
            else if (item.GroupId == 1)
            {
                switch (item.ItemId)
                {
                    case 1:
                        PELNELINGlobal.InfoMessage("Add selected");
                        break;
                }
            }
            else
            {
                PELNELINGlobal.InfoMessage(string.Format("Something else selected ({0})", item.ItemId.ToString()));
            }

            return isHandled;
        }

        /// <summary>
        /// Puts back the display options, title and subtitle captured in OnCreate, undoing the
        /// custom bar set in OnCreateOptionsMenu.
        /// </summary>
        public override void OnDetach()
        {
            base.OnDetach();

            // Restore previous action bar state.
            Activity.ActionBar.DisplayOptions = savedDisplayOptions;
            Activity.ActionBar.Title = savedActionTitle;
            Activity.ActionBar.Subtitle = savedActionSubtitle;
        }

        /// <summary>
        /// Saves what the user typed when the fragment leaves the foreground. Each changed field
        /// commits its key on its own, and requiresUpdate, which starts from
        /// Timesheets.EraseLocalDatabase, decides whether LoadPreferences and the follow-up steps
        /// run at all.
        /// </summary>
        public override void OnPause()
        {
            base.OnPause();

            // Consumed here so the backing out happens only on the resume that follows this pause.
            if (loggingIn)
            {
                loggingIn = false;
                exitOnResume = true;
            }

            if (sharedPreferences != null)
            {
                // The keyboard is hidden before the fields are read.
                HideKeyboard();
                ISharedPreferencesEditor editor = sharedPreferences.Edit();
                bool requiresUpdate = Timesheets.EraseLocalDatabase;
                bool refresh = false;

                // Field values are compared with the loaded settings, and a server edit already
                // saved by its handler also counts. Any difference is saved, and LoadPreferences
                // then runs once below.
                if (serverURLChanged || serverURL.Value != Timesheets.Settings.ServerURL)
                {
                    // A server change also sets refresh, the only path that clears the database
                    // and signs the user out without asking.
                    serverURLChanged = false;
                    editor.PutString("pref_server", serverURL.Value);
                    editor.Commit();
                    requiresUpdate = true;
                    refresh = true;
                }

                if (adfsAuthority.Value != Timesheets.Settings.ADFSAuthority)
                {
                    editor.PutString("pref_adfs_authority", adfsAuthority.Value);
                    editor.Commit();
                    requiresUpdate = true;
                }

                if (clientID.Value != Timesheets.Settings.ClientID)
                {
                    editor.PutString("pref_client_id", clientID.Value);
                    editor.Commit();
                    requiresUpdate = true;
                }

                // The field text is compared with the stored integer rendered as a string, so "30"
                // against 30 counts as unchanged, while "030" differs as text, parses to 30 and is
                // written again. Text that Convert.ToInt32 rejects, such as "abc" or an empty
                // string, throws and is skipped, leaving the saved timeout as it was.
                if (testConnectionTimeout.Value != Timesheets.Settings.TestConnectionTimeout.ToString())
                {
                    try
                    {
                        int testTimeout = Convert.ToInt32(testConnectionTimeout.Value);
                        editor.PutInt("pref_test_connection_timeout", testTimeout);
                        editor.Commit();
                        requiresUpdate = true;
                    }
                    catch
                    {

                    }

                }

                if (requiresUpdate)
                {
                    // One reload after all commits, so Settings reflects every key written above
                    // before the database steps run.
                    ObraVexApplication.LoadPreferences();

                    var msgDialog = new MessageDialog();

                    if (refresh)
                    {
                        // ClearLocalDatabase returns text; a non-empty result is shown under a
                        // title saying tables were not cleared, and an empty one shows nothing.
                        string clearCheck = Timesheets.ClearLocalDatabase();
                        if (Timesheets.CurrentUser != null)
                        {
                            Timesheets.CurrentUser.SetTimesheetUserID = -1;
                            Timesheets.CurrentUser.LogoutUser();
                        }

                        // Account details are reloaded after the logout, whether or not a user was
                        // signed in.
                        StarLoginViewActivity.LoadAccountDetails(false);

                        if (clearCheck.Length > 0)
                        {
                            msgDialog.Show(clearCheck, "Tables Not Cleared While Changing Web Service");
                        }
                    }
                    else if (Timesheets.EraseLocalDatabase)
                    {
                        // Reached only when the server did not change. The flag is cleared before
                        // asking, so declining or dismissing the prompt does not bring it back on
                        // the next pause.
                        Timesheets.EraseLocalDatabase = false;

                        msgDialog.Confirmation("Please confirm that local data is to be erased.", "Confirmation required", "YES;", buttonSelected =>
                        {
                            // Only buttonSelected 1 erases. It then clears and logs out as the
                            // refresh path does, shows a non-empty ClearLocalDatabase result and
                            // returns, or otherwise shows Completed.
                            if (buttonSelected == 1)
                            {
                                string wasCleared = Timesheets.ClearLocalDatabase();

                                if (Timesheets.CurrentUser != null)
                                {
                                    Timesheets.CurrentUser.SetTimesheetUserID = -1;
                                    Timesheets.CurrentUser.LogoutUser();
                                }


                                if (wasCleared.Length > 0)
                                {
                                    msgDialog.Show(wasCleared, "Tables Not Cleared");
                                    return;
                                }

                                msgDialog.Show("Completed", "Erase Local Data");

                            }


                        });
                    }


                }
            }

        }

        /// <summary>
        /// Asks for permissions each time the fragment starts, but only while ObraVexApplication
        /// has a current activity.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();

            if (ObraVexApplication.CurrentActivity != null)
            {
                ObraVexApplication.RequestAllPermissions();
            }
        }


        /// <summary>
        /// Reloads the three server fields from Settings on each resume, so they match the settings
        /// after OnPause or a QR scan has changed them; the timeout and toggles are not refreshed
        /// here.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();

            string tempServerURL = Timesheets.Settings.ServerURL;
            string tempADFSAUTH = Timesheets.Settings.ADFSAuthority;
            string tempClientID = Timesheets.Settings.ClientID;
            serverURL.Value = tempServerURL;
            adfsAuthority.Value = tempADFSAUTH;
            clientID.Value = tempClientID;

            // Setting this makes the host call OnCreateOptionsMenu, which installs the custom
            // action bar.
            HasOptionsMenu = true;

            // exitOnResume is set only by OnPause after a QR code was applied.
            if (exitOnResume)
            {
                Activity.OnBackPressed();
            }

        }

        /// <summary>
        /// Builds the view once: sv lives on in this retained instance, so later calls return the
        /// same scroll view. The base result is not used.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = base.OnCreateView(inflater, container, savedInstanceState);

            if (sv == null)
            {

                sv = new ScrollView(Activity);

                sv.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);


                LinearLayout ll = new LinearLayout(Activity);
                ll.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                ll.Orientation = Orientation.Vertical;

                CreateMTDView();
                int count = da.Count;
                View rowView;

                // Rows come straight from the adapter with no view to reuse and are stacked in a
                // vertical LinearLayout, so the whole settings list scrolls as one view rather
                // than as a ListView.
                for (int i = 0; i < count; i++)
                {
                    rowView = da.GetView(i, null, ll);
                    if (i == 11)
                    {
                        rowView.SetBackgroundColor(Android.Graphics.Color.Orange);
                    }

                    // A null row is skipped rather than added.
                    if (rowView != null)
                    {
                        ll.AddView(rowView);
                    }

                }

                sv.AddView(ll);
            }

            return sv;
        }

        ScrollView sv;

        /// <summary>
        /// Creates the element tree behind the screen: one section holding the server fields, the
        /// timeout, the toggles and, when allowed, a QR code button. Each element's Changed handler
        /// commits its own preference key and reloads preferences at once, so values are saved even
        /// before OnPause runs.
        /// </summary>
        void CreateMTDView()
        {
            var root = new RootElement("Settings");

            string wsVersion = "WEB SERVICE DETAILS";

            // The version is appended only when WebServiceVersionNumber is not -1, giving the
            // title "WEB SERVICE DETAILS - (" followed by WebServiceVersion and ")".
            if (Timesheets.Settings.WebServiceVersionNumber != -1)
            {
                wsVersion = string.Format("{0} - ({1})", wsVersion, Timesheets.Settings.WebServiceVersion);
            }

            var setupSection = new Section(wsVersion);
            root.Add(setupSection);

            serverURL = new EntryElement("Server Url", Timesheets.Settings.ServerURL, 2130903105);
            serverURL.Hint = "Enter Server Url";
            serverURL.KeyboardType = Android.Dialog.UIKeyboardType.Url;
            setupSection.Add(serverURL);

            // Besides saving, this records serverURLChanged when the value differs from the loaded
            // ServerURL; the comparison runs before LoadPreferences in this handler, so it still
            // sees the old setting.
            serverURL.Changed += (object c, EventArgs e) =>
            {
                if (serverURL.Value != Timesheets.Settings.ServerURL)
                    serverURLChanged = true;
                if (sharedPreferences != null)
                {
                    ISharedPreferencesEditor editor = sharedPreferences.Edit();
                    editor.PutString("pref_server", serverURL.Value);
                    editor.Commit();
                    ObraVexApplication.LoadPreferences();
                }
            };

            adfsAuthority = new EntryElement("ADFS/AZURE Authority", Timesheets.Settings.ADFSAuthority, 2130903105);
            adfsAuthority.Hint = "Enter ADFS Authority Url";
            adfsAuthority.KeyboardType = Android.Dialog.UIKeyboardType.Url;
            setupSection.Add(adfsAuthority);

            adfsAuthority.Changed += (object c, EventArgs e) =>
            {
                if (sharedPreferences != null)
                {
                    ISharedPreferencesEditor editor = sharedPreferences.Edit();
                    editor.PutString("pref_adfs_authority", adfsAuthority.Value);
                    editor.Commit();
                    ObraVexApplication.LoadPreferences();
                }
            };

            clientID = new EntryElement("AZURE Client ID", Timesheets.Settings.ClientID, 2130903105);
            clientID.Hint = "Enter Client ID";
            clientID.KeyboardType = Android.Dialog.UIKeyboardType.Default;
            setupSection.Add(clientID);

            clientID.Changed += (object c, EventArgs e) =>
            {
                if (sharedPreferences != null)
                {
                    var editor = sharedPreferences.Edit();
                    editor.PutString("pref_client_id", clientID.Value);
                    editor.Commit();
                    ObraVexApplication.LoadPreferences();
                }
            };

            testConnectionTimeout = new EntryElement("Web Service Timeout", Timesheets.Settings.TestConnectionTimeout.ToString(), 2130903105);
            testConnectionTimeout.Hint = "Seconds";
            testConnectionTimeout.KeyboardType = Android.Dialog.UIKeyboardType.Number;
            setupSection.Add(testConnectionTimeout);

            // Text that Convert.ToInt32 cannot parse throws and is dropped, so nothing is saved
            // until the field holds a whole number.
            testConnectionTimeout.Changed += (object c, EventArgs e) =>
            {
                if (sharedPreferences != null)
                {
                    try
                    {
                        int testTimeout = Convert.ToInt32(testConnectionTimeout.Value);
                        ISharedPreferencesEditor editor = sharedPreferences.Edit();
                        editor.PutInt("pref_test_connection_timeout", testTimeout);
                        editor.Commit();
                        ObraVexApplication.LoadPreferences();
                    }
                    catch
                    {

                    }

                }
            };

            weekView = new BooleanElement("Week View", Timesheets.Settings.WeekView, 2130903106);
            setupSection.Add(weekView);
            weekView.Changed += (object c, EventArgs e) =>
            {
                if (sharedPreferences != null)
                {
                    var editor = sharedPreferences.Edit();
                    editor.PutBoolean("pref_week_view", weekView.Value);
                    editor.Commit();
                    ObraVexApplication.LoadPreferences();
                }
            };

            workOffLine = new BooleanElement("Work Off Line", Timesheets.Settings.WorkOffline, 2130903106);
            setupSection.Add(workOffLine);
            workOffLine.Changed += (object c, EventArgs e) =>
            {
                if (sharedPreferences != null)
                {
                    var editor = sharedPreferences.Edit();
                    editor.PutBoolean("pref_work_off_line", workOffLine.Value);
                    editor.Commit();
                    ObraVexApplication.LoadPreferences();
                }
            };

            eraseLocalData = new BooleanElement("Erase Local Data", Timesheets.Settings.EraseLocalData, 2130903106);
            setupSection.Add(eraseLocalData);

            eraseLocalData.Changed += (object c, EventArgs e) =>
            {
                if (sharedPreferences != null)
                {
                    var editor = sharedPreferences.Edit();
                    editor.PutBoolean("pref_erase_data", eraseLocalData.Value);
                    editor.Commit();
                    ObraVexApplication.LoadPreferences();
                }
            };

            // Runs only when server URL, domain and user name are all empty; it then writes
            // pref_retain_favorites with the Erase Local Data toggle's current value and reloads.
            if (string.IsNullOrEmpty(Timesheets.Settings.ServerURL) && string.IsNullOrEmpty(Timesheets.Settings.Domain) && string.IsNullOrEmpty(Timesheets.Settings.UserName) && sharedPreferences != null)
            {
                ISharedPreferencesEditor editor = sharedPreferences.Edit();
                editor.PutBoolean("pref_retain_favorites", eraseLocalData.Value);
                editor.Commit();
                ObraVexApplication.LoadPreferences();
            }

            showNetworkStatusChange = new BooleanElement("Show Network Status Change", Timesheets.Settings.ShowNetworkStatusChange, 2130903106);
            setupSection.Add(showNetworkStatusChange);

            showNetworkStatusChange.Changed += (object c, EventArgs e) =>
            {
                if (sharedPreferences != null)
                {
                    var editor = sharedPreferences.Edit();
                    editor.PutBoolean("pref_network_status", showNetworkStatusChange.Value);
                    editor.Commit();
                    ObraVexApplication.LoadPreferences();
                }
            };

            // The button is created only when QR generation is allowed while the view is built;
            // the click re-runs NetworkStatusChange and the same check before opening anything.
            if (Timesheets.AllowQRCodeGeneration())
            {
                generateQRCode = new ButtonElement("Generate Settings QR Code", new EventHandler((object c, EventArgs e) => {
                    ObraVexApplication.NetworkStatusChange();
                    if (Timesheets.AllowQRCodeGeneration())
                    {
                        try
                        {
                            // QRImageFragment replaces the content frame and is pushed on the back
                            // stack, so Back returns to these settings; a failed transaction is
                            // swallowed.
                            Activity.SupportFragmentManager.BeginTransaction().Replace(Resource.Id.content_frame, new QRImageFragment()).AddToBackStack(null).Commit();
                        }
                        catch (Exception)
                        {

                        }

                    }
                    else
                    {
                        var msgDialog = new MessageDialog();
                        msgDialog.Show("You must be signed in and authorised to use this option", "Generate Settings QR Code");
                    }

                }));
            }

            setupSection.Add(generateQRCode);

            da = null;
            // A new adapter over the finished root; OnCreateView reads its Count and rows right
            // after this call.
            da = new DialogAdapter(Activity, root, null);

        }

        /// <summary>
        /// Uses the back button's window token; before OnCreateOptionsMenu has set it, the call
        /// throws and the exception is swallowed.
        /// </summary>
        private void HideKeyboard()
        {
            try
            {
                InputMethodManager keyboard = (InputMethodManager)Activity.GetSystemService(Context.InputMethodService);
                keyboard.HideSoftInputFromWindow(miBackButton.WindowToken, 0);
            }
            catch
            {

            }

        }

    }
}
