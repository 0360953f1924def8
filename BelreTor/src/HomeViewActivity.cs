/*
 * Builds the home screen. It loads global settings into the static Timesheets service, sets up the
 * action bar and layout, and wires three buttons. The update button, when a user is logged in,
 * offers to erase local data or to re-sync the selected timesheet in the background. The jobs
 * button opens JobTotalViewActivity once Timesheets.CurrentUser is set. The expenses and jobs
 * buttons share a local tap counter: after exactly four expenses presses, the next jobs press
 * first runs a series of date and time checks and reports them, and every jobs press resets the
 * counter.
 */
using Android.App;
using Android.Support.V4.App;
using Android.Views;
using Android.Content.PM;
using System;
using Android.Runtime;
using Android.Widget;
using Android.OS;
using Android.Util;
using BelreTor.Helpers;
using AndroidNet = Android.Net;
using Uri = Android.Net.Uri;
using GarraLix.Database;
using ZXing;
using Android.Content;
using string_handler = System.Action<string>;
using System.Dynamic;
using BelreTor.Fragments;
using GarraLix.Interfaces;
using GarraLix.Services;

namespace BelreTor
{
    /// <summary>
    /// Orientation and screen-size changes are handled by the activity itself, so rotation does not
    /// recreate it and the tap counter captured in OnCreate survives.
    /// </summary>
    [Activity(Label = "ObraVex", MainLauncher = false, Icon = "@drawable/PELNELINIphone80", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class HomeViewActivity : FragmentActivity
    {
        /// <summary>
        /// Returns true without adding items, so the options menu is enabled but empty.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            return true;
        }

        protected override void OnStart()
        {
            base.OnStart();
            // Records this activity as ObraVexApplication.CurrentActivity each time it becomes
            // visible, so the value follows whichever activity started most recently.
            ObraVexApplication.CurrentActivity = this;
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // A local captured by both the expenses and jobs click delegates, so the two handlers
            // share one counter for as long as they are attached.
            int expensesTapCount = 0;
            // Runs before any view exists, so the Timesheets statics are set before any button can
            // be pressed.
            LoadConfigSettings();
            // Must come before SetContentView below; Android rejects window features requested
            // after content has been added.
            RequestWindowFeature(WindowFeatures.ActionBar | WindowFeatures.RightIcon);
            ActionBar actionBar = ActionBar;
            actionBar.NavigationMode = ActionBarNavigationMode.Standard;
            actionBar.Title = "ObraVex";
            actionBar.SetDisplayUseLogoEnabled(false);
            // Using a transparent color as the icon hides it while the title still shows.
            actionBar.SetIcon(global::Android.Resource.Color.Transparent);
            SetContentView(Resource.Layout.home_view);
            View homeContentView = FindViewById(Resource.Id.homeContentView);
            homeContentView.SystemUiVisibility = (StatusBarVisibility)0;

            Button expensesButton = FindViewById<Button>(Resource.Id.expensesButton);
            expensesButton.Click += delegate
            {
                // Apart from changing the visibility flags, an expenses press only counts; the
                // count matters only to the jobs button.
                homeContentView.SystemUiVisibility = (StatusBarVisibility)1;
                expensesTapCount++;
            };

            Button updateButton = FindViewById<Button>(Resource.Id.updateButton);
            updateButton.Click += delegate
            {
                homeContentView.SystemUiVisibility = (StatusBarVisibility)1;

                MessageDialog msgDialog = new MessageDialog();
                // The confirmation is offered only when a user is logged in; otherwise the press
                // changes the visibility flags and nothing else.
                if ((GarraLix.Services.Timesheets.CurrentUser != null))
                {
                    msgDialog.Confirmation("Please confirm that you wish to delete the local data", "Confirmation required", "YES;NO;REFRESH;", (int buttonSelected) =>
                    {
                        // The handler acts on selection codes 1 and 2 only. Code 1 erases the
                        // local database, sets the user id to -1 and logs out. Code 2 re-syncs.
                        // Any other code does nothing.
                        if (buttonSelected == 1)
                        {
                            Timesheets.ClearLocalDatabase();
                            Timesheets.CurrentUser.SetTimesheetUserID = -1;
                            Timesheets.CurrentUser.LogoutUser();
                            msgDialog.Show("Completed", "Erase Local Data");
                        }
                        if (buttonSelected == 2)
                        {

                            // The sync runs through BackgroundTasks.LoadTaskWithMessageAsync with
                            // a "Loading Timesheets" message, not directly in the dialog callback.
                            BackgroundTasks.LoadTaskWithMessageAsync(this, "Loading Timesheets", () =>
                            {
                                // Any exception from the sync is swallowed, so a failed refresh
                                // shows no message. SetTimesheetUserID becomes -99999999 only when
                                // TimesheetSync returns without throwing.
                                try
                                {
                                    Timesheets.CurrentUser.AllowTemporaryConnect(true);
                                    Timesheets.CurrentUser.TimesheetSync(Timesheets.CurrentUser.SelectedTimesheet);
                                    Timesheets.CurrentUser.SetTimesheetUserID = -99999999;
                                }
                                catch
                                {
                                }
                                finally
                                {
                                    // Temporary connect is switched off in finally, whether the
                                    // sync succeeded or threw.
                                    Timesheets.CurrentUser.AllowTemporaryConnect(false);
                                }
                            });
                        }
                    });
                }
            };

            Button jobsButton = FindViewById<Button>(Resource.Id.jobsButton);
            jobsButton.Click += delegate
            {
                homeContentView.SystemUiVisibility = (StatusBarVisibility)0;

                // The block is entered when no user is loaded, or when the expenses count is
                // exactly 4. For example, five expenses presses skip the checks, and the count is
                // still reset below.
                if (GarraLix.Services.Timesheets.CurrentUser == null || expensesTapCount == 4)
                {
                    try
                    {
                        #region
                        // The diagnostic path runs only on exactly four expenses presses since the
                        // last jobs press. The count is zeroed first, so a second jobs press
                        // navigates normally.
                        if(expensesTapCount == 4)
                        {
                            expensesTapCount = 0;
                            try
                            {
                                 // Both strings start empty, and each check appends " \n " plus
                                 // its line. After checks A and B both succeed, the success string
                                 // is " \n A \n B".
                                 string lSuccessString = "";
                                string lFailureString = "";
                                Toast.MakeText(this, string.Format("BEGIN TESTS"), ToastLength.Short).Show();

                                DateTime xDateTime;
                                // Each check has its own try, so a check that throws only adds a
                                // failure line and the remaining checks still run.
                                try
                                {
                                    TimeZone lzone = TimeZone.CurrentTimeZone;
                                    Toast.MakeText(this, string.Format("Time zone - works {0}", lzone.StandardName), ToastLength.Short).Show();
                                    lSuccessString =  string.Format("{0} \n {1}", lSuccessString, string.Format("Time zone - works {0}", lzone.StandardName));
                                }
                                catch
                                {
                                    Toast.MakeText(this, string.Format("Time zone - fails"), ToastLength.Short).Show();
                                    lFailureString = string.Format("{0} \n {1}", lFailureString, "Time zone - fails");
                                }

                                try
                                {
                                    xDateTime = DateTime.UtcNow;
                                    Toast.MakeText(this, string.Format("UtcNow - works"), ToastLength.Short).Show();
                                    lSuccessString = string.Format("{0} \n {1}", lSuccessString, string.Format("UtcNow - works"));

                                }
                                catch
                                {
                                    Toast.MakeText(this, string.Format("UTCNow - fails"), ToastLength.Short).Show();
                                    lFailureString = string.Format("{0} \n {1}", lFailureString, "UTCNow - fails");
                                }

                                try
                                {
                                    xDateTime = DateTime.Now;
                                    // The same toast is queued three times, so the message stays
                                    // on screen for three short toast durations in a row.
                                    Toast.MakeText(this, string.Format("DATE.NOW - works {0}", xDateTime.ToShortTimeString()), ToastLength.Short).Show();
                                    Toast.MakeText(this, string.Format("DATE.NOW - works {0}", xDateTime.ToShortTimeString()), ToastLength.Short).Show();
                                    
                                    Toast.MakeText(this, string.Format("DATE.NOW - works {0}", xDateTime.ToShortTimeString()), ToastLength.Short).Show();
                                    lSuccessString = string.Format("{0} \n {1}", lSuccessString, string.Format("DATE.NOW - works {0}", xDateTime.ToShortTimeString()));

                                }
                                catch
                                {
                                    Toast.MakeText(this, string.Format("DATE.NOW - fails"), ToastLength.Short).Show();
                                    lFailureString = string.Format("{0} \n {1}", lFailureString, "DATE.NOW - fails");
                                }

                                try
                                {
                                    xDateTime = DateTime.Today;
                                    Toast.MakeText(this, string.Format("Today - works"), ToastLength.Short).Show();
                                    lSuccessString = string.Format("{0} \n {1}", lSuccessString, "Today - works");
                                }
                                catch
                                {
                                    Toast.MakeText(this, string.Format("Today - Fails"), ToastLength.Short).Show();
                                    lFailureString = string.Format("{0} \n {1}", lFailureString, "Today - Fails");
                                }

                                try
                                {
                                    // DateTime.Parse uses the current culture, so this check shows
                                    // whether the device culture accepts this day-month-year text.
                                    xDateTime = DateTime.Parse("01-JAN-1801");
                                    Toast.MakeText(this, string.Format("Parse - works"), ToastLength.Short).Show();
                                    lSuccessString = string.Format("{0} \n {1}", lSuccessString, "Parse - works");
                                }
                                catch
                                {
                                    Toast.MakeText(this, string.Format("Parse - fails"), ToastLength.Short).Show();
                                    lFailureString = string.Format("{0} \n {1}", lFailureString, "Parse - fails");
                                }

                                try
                                {
                                    xDateTime = DateTime.UtcNow;
                                    Toast.MakeText(this, string.Format("Toshortstring - works {0}", xDateTime.ToShortDateString()), ToastLength.Short).Show();
                                    lSuccessString = string.Format("{0} \n {1}", lSuccessString, string.Format("Toshortstring - works {0}", xDateTime.ToShortDateString()));

                                }
                                catch
                                {
                                    Toast.MakeText(this, string.Format("Toshortstring - fails"), ToastLength.Short).Show();
                                    lFailureString = string.Format("{0} \n {1}", lFailureString, "Toshortstring - fails");
                                }

                                try
                                {
                                    xDateTime = DateTime.UtcNow;
                                    Toast.MakeText(this, string.Format("Tolongstring - works {0}", xDateTime.ToLongDateString()), ToastLength.Short).Show();
                                    lSuccessString = string.Format("{0} \n {1}", lSuccessString, string.Format("Tolongstring - works {0}", xDateTime.ToLongDateString()));

                                }
                                catch
                                {
                                    Toast.MakeText(this, string.Format("Tolongstring - fails"), ToastLength.Short).Show();
                                    lFailureString = string.Format("{0} \n {1}", lFailureString, "Tolongstring - fails");
                                }

                                try
                                {
                                    xDateTime = DateTime.UtcNow;
                                    Toast.MakeText(this, string.Format("Tolongtimestring - works {0}", xDateTime.ToLongTimeString()), ToastLength.Short).Show();
                                    lSuccessString = string.Format("{0} \n {1}", lSuccessString, string.Format("Tolongtimestring - works {0}", xDateTime.ToLongTimeString()));
                                }
                                catch
                                {
                                    Toast.MakeText(this, string.Format("Tolongtimestring - fails"), ToastLength.Short).Show();
                                    lFailureString = string.Format("{0} \n {1}", lFailureString, "Tolongtimestring - fails");
                                }

                                try
                                {
                                    xDateTime = DateTime.UtcNow;
                                    // ToLocalTime converts the UTC value using the device time
                                    // zone, so this line shows the zone conversion at work.
                                    Toast.MakeText(this, string.Format("Tolocaltimestring - works {0}", xDateTime.ToLocalTime().ToString()), ToastLength.Short).Show();
                                    Toast.MakeText(this, string.Format("Tolocaltimestring - works {0}", xDateTime.ToLocalTime().ToString()), ToastLength.Short).Show();
                                    Toast.MakeText(this, string.Format("Tolocaltimestring - works {0}", xDateTime.ToLocalTime().ToString()), ToastLength.Short).Show();
                                    lSuccessString = string.Format("{0} \n {1}", lSuccessString, string.Format("Tolocaltimestring - works {0}", xDateTime.ToLocalTime().ToString()));
                                }
                                catch
                                {
                                    Toast.MakeText(this, string.Format("Tolocaltimestring - Fails"), ToastLength.Short).Show();
                                    lFailureString = string.Format("{0} \n {1}", lFailureString, "Tolocaltimestring - Fails");
                                }

                                try
                                {
                                    // Shows the Kind that DateTime.UtcNow reports; the next check
                                    // does the same for DateTime.Now.
                                    Toast.MakeText(this, string.Format("Utcnow KIND - works {0}", DateTime.UtcNow.Kind.ToString()), ToastLength.Short).Show();
                                    lSuccessString = string.Format("{0} \n {1}", lSuccessString, string.Format("Utcnow KIND - works {0}", DateTime.UtcNow.Kind.ToString()));
                                }
                                catch
                                {
                                    Toast.MakeText(this, string.Format("Utcnow KIND  - Fails"), ToastLength.Short).Show();
                                    lFailureString = string.Format("{0} \n {1}", lFailureString, "Utcnow KIND  - Fails");
                                }
                                try
                                {
                                    Toast.MakeText(this, string.Format("Now KIND - works {0}", DateTime.Now.Kind.ToString()), ToastLength.Short).Show();
                                    lSuccessString = string.Format("{0} \n {1}", lSuccessString, string.Format("Now KIND - works {0}", DateTime.Now.Kind.ToString()));
                                }
                                catch
                                {
                                    Toast.MakeText(this, string.Format("Now KIND  - Fails"), ToastLength.Short).Show();
                                    lFailureString = string.Format("{0} \n {1}", lFailureString, "Now KIND  - Fails");
                                }
                                try
                                {
                                    // SpecifyKind only sets the Kind flag and keeps the ticks, so
                                    // the date printed is the UTC date.
                                    Toast.MakeText(this, string.Format("utcNow SPECIFYKIND - works {0}", DateTime.SpecifyKind(DateTime.UtcNow, DateTimeKind.Utc).ToShortDateString()), ToastLength.Short).Show();
                                    lSuccessString = string.Format("{0} \n {1}", lSuccessString, string.Format("utcNow SPECIFYKIND - works {0}", DateTime.SpecifyKind(DateTime.UtcNow, DateTimeKind.Utc).ToShortDateString()));
                                }
                                catch
                                {
                                    Toast.MakeText(this, string.Format("utcNow SPECIFYKIND   - Fails"), ToastLength.Short).Show();
                                    lFailureString = string.Format("{0} \n {1}", lFailureString, "utcNow SPECIFYKIND   - Fails");
                                }

                                try
                                {
                                    // No time-zone conversion happens here: ToShortTimeString
                                    // formats the stored ticks, so the time shown is the UTC clock
                                    // time whatever the label says.
                                    Toast.MakeText(this, string.Format("utcNow as localtime SPECIFYKIND - works {0}", DateTime.SpecifyKind(DateTime.UtcNow, DateTimeKind.Utc).ToShortTimeString()), ToastLength.Short).Show();
                                    Toast.MakeText(this, string.Format("utcNow as localtime SPECIFYKIND - works {0}", DateTime.SpecifyKind(DateTime.UtcNow, DateTimeKind.Utc).ToShortTimeString()), ToastLength.Short).Show();
                                    Toast.MakeText(this, string.Format("utcNow as localtime SPECIFYKIND - works {0}", DateTime.SpecifyKind(DateTime.UtcNow, DateTimeKind.Utc).ToShortTimeString()), ToastLength.Short).Show();
                                    lSuccessString = string.Format("{0} \n {1}", lSuccessString, string.Format("utcNow as localtime SPECIFYKIND - works {0}", DateTime.SpecifyKind(DateTime.UtcNow, DateTimeKind.Utc).ToShortTimeString()));
                                }
                                catch
                                {
                                    Toast.MakeText(this, string.Format("utcNow as localtime SPECIFYKIND   - Fails"), ToastLength.Short).Show();
                                    lFailureString = string.Format("{0} \n {1}", lFailureString, "utcNow as localtime SPECIFYKIND   - Fails");
                                }

                                // The combined report is shown through
                                // ExceptionViewActivity.ShowErrorForm with a null exception,
                                // failures first and successes second.
                                ExceptionViewActivity.ShowErrorForm(this, String.Format("FAILS {0}\nWORKS {1}\n", lFailureString, lSuccessString), null);

                            }


                            catch (Exception ex )
                            {
                                // Catches anything thrown outside the per-check tries, such as a
                                // toast or the report itself. It is labelled "First", and a second
                                // failing UtcNow read is reported as "Second".
                                ExceptionViewActivity.ShowErrorForm(this, ex.Message + "\nFirst\n" + ex.StackTrace, ex);
                                try
                                {
                                    DateTime xdt = DateTime.UtcNow;

                                    Toast.MakeText(this, string.Format("Utc Now works"), ToastLength.Short).Show();
                                }
                                catch (Exception e)
                                {
                                    ExceptionViewActivity.ShowErrorForm(this, e.Message + "\nSecond\n" + e.StackTrace, e );


                                }
                            }
                        }
                        else
                        {
                            // With no user and no diagnostic request, a Timesheets instance is
                            // constructed and discarded; the check on CurrentUser below then
                            // decides whether to navigate.
                            new Timesheets();
                        }

                        #endregion
                    }
                    catch (Exception e)
                    {
                        // The "MAIN" label separates failures from this outer block from the
                        // "First" and "Second" reports.
                        ExceptionViewActivity.ShowErrorForm(this, e.Message + "\nMAIN\n" + e.StackTrace, e);
                    }

                }
                // Reset on every jobs press, whichever path ran, so the four-press sequence always
                // starts again from zero.
                expensesTapCount = 0;
                // CurrentUser is read again after the block above. If it is still null, the user
                // gets a toast instead of JobTotalViewActivity.
                if ((GarraLix.Services.Timesheets.CurrentUser != null))
                {
                    var jobsIntent = new Intent(this, typeof(JobTotalViewActivity));
                    StartActivity(jobsIntent);
                }
                else
                {
                    Toast.MakeText(this, "Data not loaded yet - please try again", ToastLength.Short).Show();
                }
            };
        }

        private int ConvertPixelsToDp(float pixelValue)
        {
            // Divides by the display density and truncates. For example, 300 px at density 2.0
            // gives 150, and 100 px at density 1.5 gives 66.
            return (int)((pixelValue) / Resources.DisplayMetrics.Density);
        }


        public override void OnWindowFocusChanged(bool hasFocus)
        {

            // Exceptions from the base focus handler are swallowed, so a failure there does not
            // end the activity.
            try
            {
                base.OnWindowFocusChanged(hasFocus);
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Loads config global settings
        /// </summary>
        public void LoadConfigSettings()
        {
            // The factor starts at 0, so the check always raises it to 1 and FontSizeBody becomes
            // 14.
            float fontScaleFactor = 0;
            if (fontScaleFactor < 1)
            {
                fontScaleFactor = 1;
            }
            GarraLix.Services.Timesheets.FontSizeBody = 14 * fontScaleFactor;




            // The service name is set to null just before the check, so it always falls back to
            // PmsServerIO.WebServerServiceName.
            GarraLix.Services.Timesheets.ServerServiceName = null;


            if (GarraLix.Services.Timesheets.ServerServiceName == null || GarraLix.Services.Timesheets.ServerServiceName == "")
            {
                GarraLix.Services.Timesheets.ServerServiceName = PmsServerIO.WebServerServiceName;
            }




            // Both defaults are cleared first. The user-name branch therefore always assigns the
            // fixed name with an empty password, and the password check below then finds it empty
            // and sets it empty again.
            GarraLix.Services.Timesheets.DefaultUserName = null;
            GarraLix.Services.Timesheets.DefaultPassword = null;

            if (string.IsNullOrEmpty(GarraLix.Services.Timesheets.DefaultUserName))
            {
                GarraLix.Services.Timesheets.DefaultUserName = "XY";
                GarraLix.Services.Timesheets.DefaultPassword = "";
            }

            if (string.IsNullOrEmpty(GarraLix.Services.Timesheets.DefaultPassword))
            {
                GarraLix.Services.Timesheets.DefaultPassword = "";
            }
        }
    }
}
