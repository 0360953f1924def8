/*
 * Shows one timesheet period's hours totalled per job, under a header that names the period. It
 * adds a totals button and submit, recall and approve buttons driven by a bit-flag status from the
 * view model. OnCreate wires the list to a JobTotalAdapter whose lazily built model supplies the
 * rows, the total and the button status. SetApprovalStatus lays out the buttons and sets the
 * shared Timesheets.TSCReadOnly and TimeTargetReached flags, then UpdateTotals colours the totals
 * button from the latter. Changing the week, approving, or returning with Timesheets.DataUpdated
 * set all drop the model and notify the adapter, so everything is rebuilt for the selected period.
 */
using System;
using Android.App;
using Android.Content;
using Android.Widget;
using Android.OS;
using Android.Views;
using Android.Content.PM;
using GarraLix.Services;
using Android.Support.V4.App;
using BelreTor.Fragments;
using BelreTor.Helpers;
using Android.Graphics.Drawables;
using Android.Graphics;

namespace BelreTor
{
    /// <summary>
    /// Orientation and screen-size changes are handled in place, so rotation does not recreate the
    /// activity or its adapter's model.
    /// </summary>
    [Activity(Label = "BelreTor", ParentActivity = typeof(HomeViewActivity), ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class JobTotalViewActivity : FragmentActivity
    {
        TextView miBackButton;
        TextView miRightButton;
        public Button showTotals;
        Button approveTSCButton = null;
        Button recallButton = null;
        Button approveButton = null;

        /// <summary>
        /// The approve button's starting layout weight. It is doubled for a lone visible button,
        /// and zeroed when TSTSCapplies is off, which also turns off all button handling in
        /// SetApprovalStatus.
        /// </summary>
        float approveButtonWeight;
        float buttonSpacing = 6;
        LinearLayout.LayoutParams recallButtonLayout;
        LinearLayout.LayoutParams approveButtonLayout;
        public JobTotalAdapter jobTotalAdapter;
        ListView list;
        /// <summary>
        /// Last status applied by SetApprovalStatus; starting at -1 means the first status read is
        /// applied unless it is itself -1.
        /// </summary>
        int buttonStatus = -1;
        /// <summary>
        /// Static, so it is shared by every instance of this activity. It is set while the week
        /// picker is open so a second tap cannot open another, and the picker's callback clears it.
        /// </summary>
        static bool alreadyInProgress = false;
        /// <summary>
        /// Lets LoadTimesheetPeriodDetails attach the header's handlers only once, although it runs
        /// again on every week change.
        /// </summary>
        bool periodHandlersAdded;


        protected override void OnStart()
        {
            base.OnStart();

			// Recorded for code that needs the foreground activity, such as the long-click
			// handler, which builds its intent from it.
			ObraVexApplication.CurrentActivity = this;

            // DataUpdated is consumed here, cleared before the refresh, so each change triggers
            // only one reload. Clearing dtModel makes the adapter's next Count read build a fresh
            // model, and NotifyDataSetChanged makes the list read Count again; SetApprovalStatus
            // then picks up the new button status.
            if (Timesheets.DataUpdated)
            {
                Timesheets.DataUpdated = false;
                if (list != null)
                {
                    (list.Adapter as JobTotalAdapter).dtModel = null;
                    jobTotalAdapter.NotifyDataSetChanged();
                    SetApprovalStatus();
                }
            }

        }



        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            
            RequestWindowFeature((WindowFeatures)15);
            ActionBar.NavigationMode = ActionBarNavigationMode.Standard;
            ActionBar.Title = "Time: Job View";
            ActionBar.SetHomeButtonEnabled(true);
            ActionBar.SetDisplayHomeAsUpEnabled(true);
            ActionBar.SetIcon(Android.Resource.Color.Transparent);
            SetContentView(Resource.Layout.JobTotalsView);

            
            View jobTotalView = this.FindViewById(Resource.Id.fragment_container);
            list = jobTotalView.FindViewById<ListView>(Resource.Id.list);
            list.SetBackgroundColor(Android.Graphics.Color.White);
            // Fills the period header and attaches its click handlers; later calls only rewrite
            // the dates.
            LoadTimesheetPeriodDetails(jobTotalView, Timesheets.CurrentUser.SelectedTimesheetStartDate, Timesheets.CurrentUser.SelectedTimesheetEndDate);

            string[] items = null;
            jobTotalAdapter = new JobTotalAdapter(this, items);
		    // The adapter ignores items. Assigning it to the list makes the list read Count, which
		    // builds the model that SetApprovalButtons and UpdateTotals below read.
		    list.Adapter = jobTotalAdapter;
		    list.ItemClick += OnItemClick;

            // The layout parameter objects are kept so SetApprovalStatus can change their weights
            // and assign them back.
            approveButton = jobTotalView.FindViewById<Button>(Resource.Id.approveButton);
            approveButtonLayout = (LinearLayout.LayoutParams)approveButton.LayoutParameters;
            approveButtonWeight = approveButtonLayout.Weight;
            recallButton = jobTotalView.FindViewById<Button>(Resource.Id.recallButton);
            recallButtonLayout = (LinearLayout.LayoutParams)recallButton.LayoutParameters;
            // Both buttons start hidden; SetApprovalStatus shows only the ones the status calls
            // for.
            approveButton.Visibility = ViewStates.Invisible;
            recallButton.Visibility = ViewStates.Invisible;
            // Without TSTSCapplies, the approve weight is zeroed and no click handlers are
            // attached, so the buttons stay hidden.
            if (!Timesheets.CurrentUser.TSTSCapplies)
            {
                approveButtonWeight = 0;
            }
            else
            {
                SetApprovalButtons();
            }
            showTotals = jobTotalView.FindViewById<Button>(Resource.Id.total_hours);
            // Swaps the totals fragment into fragment_container and records the transaction on the
            // back stack, so Back, the Home icon or the Home text pops it instead of leaving the
            // activity.
            showTotals.Click += (object sender, EventArgs e) => 
            {
                Android.Support.V4.App.Fragment totalsView = new TimesheetTotalsViewFragment();
                var transaction = SupportFragmentManager.BeginTransaction();
                        
                transaction.Replace(Resource.Id.fragment_container, totalsView);
                transaction.AddToBackStack(null);

                // Commit the transaction
                transaction.Commit();
            };
            // Needed here because showTotals is still null when SetApprovalButtons runs above, so
            // that path's UpdateTotals call changes nothing.
            UpdateTotals();
        }

        /// <summary>
        /// Attaches the two button click handlers, called once from OnCreate, and then applies the
        /// current status. The recall button does double duty: its Tag, set by SetApprovalStatus,
        /// decides whether a tap recalls or submits.
        /// </summary>
        void SetApprovalButtons()
        {
            approveButton.Visibility = ViewStates.Invisible;
            recallButton.Visibility = ViewStates.Invisible;
            if (!Timesheets.CurrentUser.TSTSCapplies)
            {               
                approveButtonWeight = 0;
                return;
            }

            recallButton.Click += (object sender, EventArgs e) =>
            {
                // A Tag of "approved" matches neither branch, so a tap then only re-applies the
                // status; the button is also disabled in that state.
                if (recallButton.Tag.ToString() == "recall")
                {
                    string result = jobTotalAdapter.dtModel.RecallTimesheet();
                    // A non-empty result is shown to the user as a message; an empty result shows
                    // nothing.
                    if (result.Length > 0)
                    {
                        MessageDialog dlg = new MessageDialog();
                        dlg.Show(result, "Recall Time Sheet");
                    }
                }
                else if (recallButton.Tag.ToString() == "submit")
                {
                    // Submission only proceeds when GetRTAStatus is true; otherwise the tap just
                    // re-applies the status.
                    if (jobTotalAdapter.dtModel.GetRTAStatus())
                    {
                        string result = jobTotalAdapter.dtModel.SubmitTimesheet();
                        if (result.Length > 0)
                        {
                            MessageDialog dlg = new MessageDialog();
                            dlg.Show(result, "Submit Time Sheet");
                        }
                    }
                }
                      
                // The status is read again so the buttons reflect the recall or submit that just
                // ran.
                SetApprovalStatus();

            };

            // The period is resynced and the model rebuilt through TimesheetWeekChanged only when
            // approval returns an empty result; any other result is shown as errors instead.
            approveButton.Click += (object sender, EventArgs e) =>
            {
                string result = jobTotalAdapter.dtModel.ApproveTimesheet();
                if (result.Length > 0)
                {
                    MessageDialog dlg = new MessageDialog();
                    dlg.Show(result, "Timesheet approval Errors");
                }
                else
                {
                    TimesheetWeekChanged();
                }

                SetApprovalStatus();
                
            };


            SetApprovalStatus();


        }
        /// <summary>
        /// Turns the model's RTAButtonStatus bits into which buttons show, with their text,
        /// weights, colours and tags. It checks bit 2 first, then bit 4 with bit 8 as a sub-case,
        /// then bit 16; a status with none of these leaves both buttons hidden. Buttons are touched
        /// only when the status differs from the cached one, and the totals are recoloured on every
        /// call.
        /// </summary>
        void SetApprovalStatus()
        {
            // When approval buttons don't apply, only the read-only flag is cleared.
            if ((approveButtonWeight != 0) && (jobTotalAdapter != null))
            {
                int buttonsStatus = jobTotalAdapter.dtModel.RTAButtonStatus;
                if (buttonsStatus != buttonStatus)
                {
                    // Both shared flags are reset to their defaults before the matching branch may
                    // change them. With a status that lacks bit 2, TimeTargetReached stays true,
                    // so the totals show green.
                    Timesheets.TSCReadOnly = false;
                    Timesheets.TimeTargetReached = true;

                    buttonStatus = buttonsStatus;
                    approveButton.Visibility = ViewStates.Invisible;
                    recallButton.Visibility = ViewStates.Invisible;
                    
                    // Example: status 3 has bits 2 and 1, so the lone Submit button is enabled and
                    // turns green when online; status 2 gives a disabled, orange Submit button.
                    if ((buttonStatus & 2) == 2)
                    {
                        recallButton.Tag = "submit";
                        // The single visible button takes double weight so it fills the space of
                        // both.
                        recallButtonLayout.Weight = approveButtonWeight * 2;
                        approveButtonLayout.Weight = 0;
                        recallButton.LayoutParameters = recallButtonLayout;
                        approveButton.LayoutParameters = approveButtonLayout;
                        recallButton.Text = "Submit Time Sheet";
                        recallButton.Enabled = ((buttonStatus & 1) == 1);
                        Timesheets.TimeTargetReached = ((buttonStatus & 1) == 1);
                        GradientDrawable bgShape = (GradientDrawable)recallButton.Background;
                        if (Timesheets.TimeTargetReached && Timesheets.CurrentUser.ConnectedOnline)
                        {
                            bgShape.SetColor(Android.Graphics.Color.Rgb(75, 175, 75));
                        }
                        else
                        {
                            bgShape.SetColor(Android.Graphics.Color.Rgb(255, 128, 0));
                        }

                        recallButton.Visibility = ViewStates.Visible;
                    }
                    else if ((buttonStatus & 4) == 4)
                    {
                        // Bit 4 makes the timesheet read-only, and bit 8 decides whether Approve
                        // appears beside Recall.
                        Timesheets.TSCReadOnly = true;
                        if ((buttonStatus & 8) == 8)
                        {
                            recallButton.Enabled = true;
                            recallButton.Tag = "recall";
                            // Equal weights split the row between Recall and Approve, as for
                            // status 12.
                            recallButtonLayout.Weight = approveButtonWeight;
                            approveButtonLayout.Weight = approveButtonWeight;
                            recallButton.LayoutParameters = recallButtonLayout;
                            approveButton.LayoutParameters = approveButtonLayout;
                            recallButton.Text = "Recall";
                            approveButton.Enabled = true;

                            GradientDrawable approveBgShape = (GradientDrawable)recallButton.Background;
                            approveBgShape.SetColor(Android.Graphics.Color.Rgb(128, 128, 128));

                            GradientDrawable recallBgShape = (GradientDrawable)approveButton.Background;
                            recallBgShape.SetColor(Android.Graphics.Color.Rgb(255, 128, 0));
                                                        
                            approveButton.Visibility = ViewStates.Visible;
                            recallButton.Visibility = ViewStates.Visible;
                        }
                        else
                        {
                            // Without bit 8, Recall stands alone at double weight.
                            recallButton.Enabled = true;
                            recallButton.Tag = "recall";
                            recallButtonLayout.Weight = approveButtonWeight * 2;
                            approveButtonLayout.Weight = 0;
                            recallButton.LayoutParameters = recallButtonLayout;
                            approveButton.LayoutParameters = approveButtonLayout;
                            recallButton.Text = "Recall";
                            GradientDrawable approveBgShape = (GradientDrawable)recallButton.Background;
                            approveBgShape.SetColor(Android.Graphics.Color.Rgb(128, 128, 128));

                            recallButton.Visibility = ViewStates.Visible;
                        }
                    }
                     else if ((buttonStatus & 16) == 16)
                    {
                        // Bit 16 is reached only without bits 2 and 4. It shows a disabled
                        // Approved label and keeps the timesheet read-only.
                        Timesheets.TSCReadOnly = true;
                        recallButton.Tag = "approved";
                        recallButtonLayout.Weight = approveButtonWeight * 2;
                        approveButtonLayout.Weight = 0;
                        recallButton.LayoutParameters = recallButtonLayout;
                        approveButton.LayoutParameters = approveButtonLayout;
                        recallButton.Text = "Approved";
                        recallButton.Enabled = false;

                        GradientDrawable approveBgShape = (GradientDrawable)recallButton.Background;
                        approveBgShape.SetColor(Android.Graphics.Color.Rgb(255, 128, 0));
                        recallButton.Visibility = ViewStates.Visible;

                    }               
                }
            }
            else
            {
                Timesheets.TSCReadOnly = false;
            }
            // Runs on every call, so the totals colour follows TimeTargetReached even when the
            // button status is unchanged.
            UpdateTotals();
        }

        /// <summary>
        /// Refreshes everything for the currently selected period, in this order: header dates, a
        /// sync when online, then a model rebuild and button update.
        /// </summary>
        public void TimesheetWeekChanged()
        {
            View jobTotalView = this.FindViewById(Resource.Id.fragment_container);
            LoadTimesheetPeriodDetails(jobTotalView, Timesheets.CurrentUser.SelectedTimesheetStartDate, Timesheets.CurrentUser.SelectedTimesheetEndDate);

            if (Timesheets.CurrentUser.ConnectedOnline)
			{
				try
				{
					// Temporary connection is allowed only for the sync. The finally block
					// withdraws it even when the sync throws, and the empty catch discards the
					// exception, so the refresh below still runs.
					Timesheets.CurrentUser.AllowTemporaryConnect(true);
					Timesheets.CurrentUser.TimesheetRefreshRequired = true;
					Timesheets.CurrentUser.TimesheetSync(Timesheets.CurrentUser.SelectedTimesheet);
				}
				catch
				{

				}
				finally 
				{
					Timesheets.CurrentUser.AllowTemporaryConnect(false);
				}
			}

			// Same rebuild as in OnStart: the cleared model is recreated on the list's next Count
			// read.
			if (list != null)
			{
				(list.Adapter as JobTotalAdapter).dtModel = null;
                jobTotalAdapter.NotifyDataSetChanged();
                SetApprovalStatus();
			}
        }

        /// <summary>
        /// Passes the tapped row's client, job and charge account IDs and names as string extras to
        /// the job detail activity. The position indexes the same model rows the adapter shows.
        /// </summary>
        void OnItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            Intent intent = new Intent(this, typeof(JobDetailsViewActivity));
            
            intent.PutExtra("clientid", jobTotalAdapter.dtModel.GetColumn(e.Position, "tt_clientID").ToString());
            intent.PutExtra("clientname", jobTotalAdapter.dtModel.GetColumn(e.Position, "cl_ClientName").ToString());
            intent.PutExtra("jobid", jobTotalAdapter.dtModel.GetColumn(e.Position, "tt_jobID").ToString());
            intent.PutExtra("jobname", jobTotalAdapter.dtModel.GetColumn(e.Position, "job_JobName").ToString());
            intent.PutExtra("chargeacid", jobTotalAdapter.dtModel.GetColumn(e.Position, "tt_ChargeAcID").ToString());


            StartActivity(intent);
        }

        /// <summary>
        /// Writes the period's full day names and dates in upper case; "dd MMM" gives a two-digit
        /// day and an abbreviated month name, and the end date adds the year.
        /// </summary>
        public void LoadTimesheetPeriodDetails(View jobTotalView, DateTime startDate, DateTime endDate)
        {
            TextView textStartDay = jobTotalView.FindViewById<TextView>(Resource.Id.textStartDay);
            TextView textStartDate = jobTotalView.FindViewById<TextView>(Resource.Id.textStartDate);
            TextView textEndDay = jobTotalView.FindViewById<TextView>(Resource.Id.textEndDay);
            TextView textEndDate = jobTotalView.FindViewById<TextView>(Resource.Id.textEndDate);

            textStartDay.Text = startDate.ToString("dddd").ToUpper();
            textStartDate.Text = startDate.ToString("dd MMM").ToUpper();
            textEndDay.Text = endDate.ToString("dddd").ToUpper();
            textEndDate.Text = endDate.ToString("dd MMM yyyy").ToUpper();

            LinearLayout labelPanel = jobTotalView.FindViewById<LinearLayout>(Resource.Id.timeSeperator); 
            View timeSeperator = jobTotalView.FindViewById<View>(Resource.Id.timeSeperator);

            View timesheetPeriodPanel = jobTotalView.FindViewById<View>(Resource.Id.timesheetPeriodPanel);
            View timesheetSeperator = jobTotalView.FindViewById<View>(Resource.Id.timesheetPeriodPanel).FindViewById<View>(Resource.Id.timeSeperator);
            
            // The panel's handlers are added once; a week change only reloads the dates.
            if (periodHandlersAdded) return;
            periodHandlersAdded = true;
            // A tap opens the week picker unless one is already open.
            timesheetPeriodPanel.Click += (object sender, EventArgs e) => 
            {
                if (!alreadyInProgress)
                {
                    SelectTimesheetWeek();
                }
            };

			// A long press toggles the view setting; only when it turns week view on does it open
			// the day-total activity and finish this one.
			timesheetPeriodPanel.LongClick += (object sender, View.LongClickEventArgs e) =>
			{
				Timesheets.Settings.ToggleView();
				if (Timesheets.Settings.WeekView)
				{
					Intent intent = Timesheets.Settings.WeekView ? new Intent(ObraVexApplication.CurrentActivity, typeof(DayTotalViewActivity)) : new Intent(ObraVexApplication.CurrentActivity, typeof(JobTotalViewActivity));
					StartActivity(intent);
					this.Finish();
				}
			};
        }

        /// <summary>
        /// Shows the week picker as a dialog fragment. The callback clears the in-progress flag
        /// whatever the answer, and only a confirmation of 1 reloads the period.
        /// </summary>
        public void SelectTimesheetWeek()
        {
            if (!alreadyInProgress)
            {
                alreadyInProgress = true;
                Android.Support.V4.App.FragmentTransaction transaction = SupportFragmentManager.BeginTransaction();

                PickTimesheetWeekFragment pickDlg = new PickTimesheetWeekFragment(Timesheets.CurrentUser.SelectedTimesheetStartDate, Timesheets.CurrentUser.SelectedTimesheetEndDate, (int confirmation) => 
                    {
                        alreadyInProgress = false;
                        if (confirmation == 1)
                        {
                            TimesheetWeekChanged();
                        }

                });

                pickDlg.Show(transaction, "dialog_fragment");
            }
        }

        /// <summary>
        /// Back first pops a fragment such as the totals view; only when the back stack is empty
        /// does the activity handle it normally.
        /// </summary>
        public override void OnBackPressed()
        {
            bool baseMethod = false;
            if (SupportFragmentManager.BackStackEntryCount > 0)
            {
                SupportFragmentManager.PopBackStack();
            }
            else
            {
                baseMethod = true;
            }
            if (baseMethod)
            {
                base.OnBackPressed();
            }
        }

        /// <summary>
        /// Replaces the action bar with a custom view whose Home text acts as Back and whose Add
        /// text opens a new entry. The Add menu item uses group 1 and ID 1, which
        /// OnOptionsItemSelected matches.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            bool result = base.OnCreateOptionsMenu(menu);
            ActionBar.SetDisplayOptions(ActionBarDisplayOptions.ShowHome | ActionBarDisplayOptions.ShowCustom, ActionBarDisplayOptions.ShowHome | ActionBarDisplayOptions.ShowCustom);
            ActionBar.SetCustomView(Resource.Layout.ActionBarView);

            this.miBackButton = ActionBar.CustomView.FindViewById<TextView>(Resource.Id.miBackButton);
            this.miBackButton.Text = "Home";
            this.miBackButton.Click += (sender, args) =>
            {
                this.OnBackPressed();
            };
            this.ActionBar.CustomView.FindViewById<TextView>(Resource.Id.miCenterPanel).Text = "Time: Job View";

            this.miRightButton = ActionBar.CustomView.FindViewById<TextView>(Resource.Id.miRightButton);
            this.miRightButton.Text = "Add";
            this.miRightButton.Click += (sender, args) =>
            {
                this.AddNewEntry();
            };

            IMenuItem menuItem = menu.Add(1, 1, 1, "Add");
            menuItem.SetShowAsAction(ShowAsAction.Always);
            menuItem.SetIcon(Android.Resource.Drawable.IcMenuAdd);

            return result;
        }

        /// <summary>
        /// While a fragment is on the back stack, menu selections are ignored and reported as
        /// unhandled.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (this.SupportFragmentManager.BackStackEntryCount > 0)
                return false;

            bool returnValue = base.OnOptionsItemSelected(item);

            // The home icon behaves like Back.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                OnBackPressed();
            }
            else if(item.GroupId == 1) 
            {
                switch (item.ItemId)
                {
                    case 1:
                        AddNewEntry();
                        break;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Opens the entry screen with editoption set to "newentry".
        /// </summary>
        public void AddNewEntry()
        {
            Intent intent = new Intent(this, typeof(NewEntryViewActivity));
		    intent.PutExtra ("editoption", "newentry");

            StartActivity(intent);
        }

        /// <summary>
        /// Shows the model's total hours on the totals button, green when TimeTargetReached is set
        /// and red otherwise; it does nothing until showTotals has been found.
        /// </summary>
        void UpdateTotals()
        {
            if ( showTotals != null)
            {
                showTotals.Text = GarraLix.Services.Timesheets.DecimalHoursToString(jobTotalAdapter.dtModel.Total);

                GradientDrawable totalsBgShape = (GradientDrawable)showTotals.Background;
                if (Timesheets.TimeTargetReached)
                {
                    totalsBgShape.SetColor(Android.Graphics.Color.Rgb(75, 175, 75));
                }
                else
                {
                    totalsBgShape.SetColor(Android.Graphics.Color.Rgb(255, 0, 0));
                }
            }
        }

    }
}
