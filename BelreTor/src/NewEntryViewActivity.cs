/*
 * Runs the add/edit screen for a single timesheet entry, backed by row 0 of a NewEntryView model
 * that is picked by the intent's "editoption" extra. CreateNewEntryView builds one picker row per
 * column, and each picker reports its changes to ColumnChangeNotification. That method writes the
 * value to the model and then cascades through the dependent pickers: a client change resets the
 * job, and a job change resets stage, charge account, state and rate. Three fields carry state
 * between calls: searchRefreshRequired marks changes that come back from the search fragment,
 * previousJobID detects a real job change, and backButtonHandled makes the first back press ask
 * about unsaved work before a later one finishes the activity.
 */
using System;
using System.Xml.Serialization;
 
using Android.OS;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Runtime;

using Android.Support.V4.View;
using Android.Support.V4.App;
using Android.Support.V4.Content;

using GarraLix.ViewModels;
using GarraLix.Services;
using BelreTor.Fragments;
using BelreTor.Helpers;
using static GarraLix.Services.Timesheets;

namespace BelreTor
{
    /// <summary>
    /// Orientation, keyboard and screen-size changes are handled in place instead of recreating the
    /// activity, so the model and all picker objects survive a rotation and OnCreate builds the
    /// form only once per launch.
    /// </summary>
    [Activity(Label = "NewEntryViewActivity", ConfigurationChanges= Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class NewEntryViewActivity : FragmentActivity
    {
        /// <summary>
        /// Gate for OnBackPressed: while false, a back press with no open fragment runs the
        /// unsaved-changes check instead of finishing; it is set to true just before the re-entrant
        /// OnBackPressed call that really leaves.
        /// </summary>
        private bool backButtonHandled = false;

        private TextView miBackButton;
        private TextView miRightButton;

        private GarraLix.ViewModels.NewEntryView dtModel;
        private MyUISwitch txtChargeable;
        private myClientPicker clientPicker;
        private myJobPicker jobPicker;
        private myDatePicker datePicker;
        private myDateTimePicker dateTimePicker;
        private myStagePicker stagePicker;
        private myTaskPicker taskPicker;
        private myRatePicker ratePicker;
        private myStatePicker statePicker;
        private myHoursPicker timePicker;
        private myCommentsPicker txtComments;
        private myStartTimePicker startTimePicker;

        /// <summary>
        /// Set when the search fragment is opened, so the client or job value that comes back
        /// through ColumnChangeNotification rebuilds picker lists before selecting; each handler
        /// clears it again.
        /// </summary>
        private bool searchRefreshRequired = false;
        private bool txtCommentsIsActive = false;

        string jobID;
        /// <summary>
        /// Job ID seen by the last tt_jobid cascade, seeded from the loaded row; stage, state and
        /// charge-account defaults are only forced when the new job differs from it.
        /// </summary>
        string previousJobID;
        string jobName;
        string clientName;
        DateTime currentDate;

        float rowHeight = 50;
        float labelWidth = 90;
        float labelMargin = 15;
        float switchTopMargin = 10;
        float HeaderRowHeight = 70;
        float lineThickness = 0.5f;
        float lineMargin = 15f;
        float lineWidth = 1000f;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            CreateNewEntryView(bundle);
        }

        protected override void OnStart()
        {
            base.OnStart();
            // ColumnChangeNotification's search case looks up the fragment manager through this
            // static, so it must point at this screen whenever it is visible.
            ObraVexApplication.CurrentActivity = this;

            // The model can record an error while it is being built in OnCreate; any message
            // longer than one character is shown as soon as the screen starts.
            if ( this.dtModel.LastErrorMessage.Length > 1)
            {
                MessageDialog dlg = new MessageDialog();
                dlg.Show(this.dtModel.LastErrorMessage, "Timesheet Entry Errors");
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // While the search fragment is on the back stack, no menu is offered, so Cancel and
            // Done cannot fire underneath it.
            if (this.SupportFragmentManager.BackStackEntryCount > 0)
            {
                return false;
            } 
            else
            {
                bool result = base.OnCreateOptionsMenu(menu);

                ActionBar actionBar = this.ActionBar;

                ActionBarDisplayOptions ados = ActionBarDisplayOptions.ShowHome | ActionBarDisplayOptions.ShowCustom;
                actionBar.SetDisplayOptions(ados, ados);

                // Assign the custom title view
                actionBar.SetCustomView(Resource.Layout.ctitlebar);

                // Cancel goes through OnBackPressed rather than finishing directly, so unsaved
                // edits still trigger the save prompt.
                miBackButton = actionBar.CustomView.FindViewById<TextView>(Resource.Id.tvLeft);
                miBackButton.Text = "Cancel";
                miBackButton.Click += (sender, e) =>
                {
                    this.OnBackPressed();
                };

                // Copies the title chosen in CreateNewEntryView ("Add Entry" or "Edit Entry") into
                // the custom title bar.
                actionBar.CustomView.FindViewById<TextView>(Resource.Id.tvTitle).Text = actionBar.Title;

                // Done saves and, only if the save succeeds, leaves the screen.
                miRightButton = actionBar.CustomView.FindViewById<TextView>(Resource.Id.tvRight);
                miRightButton.Text = "Done";
                miRightButton.Click += (sender, e) =>
                {
                    UpdateDatabaseAndExit();
                };
                return (result);
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (this.SupportFragmentManager.BackStackEntryCount > 0)
            {
                return false;
            }
            else
            {
                // The base result is returned unchanged unless Home is tapped; the group-1 save
                // item does not alter it.
                bool result = base.OnOptionsItemSelected(item);

                switch (item.ItemId)
                { 
                    case (Android.Resource.Id.Home):
                        this.OnBackPressed();
                        result = true;
                        break;
                }

                if (item.GroupId == 1)
                {
                    switch (item.ItemId)
                    {
                        case (1):
                            UpdateDatabaseAndExit();
                            break;
                    }
                }
               return result;
            }
        }

        public override void OnBackPressed()
        {
            // Back handling has three stages: first pop an open search fragment, then ask about
            // unsaved changes, and only once backButtonHandled is true let the base class finish
            // the activity.
            if (this.SupportFragmentManager.BackStackEntryCount > 0)
            {
                this.SupportFragmentManager.PopBackStack();

            } 
            else
            {
                if (backButtonHandled == false )
                {
                    CheckUpdatesHaveBeenSaved();
                } 
                else
                {
                    base.OnBackPressed();
                }
            }
        }

        /// <summary>
        /// Saves the entry and leaves the screen on success; on failure it stays open and shows the
        /// model's error, so the user can correct the fields and try again.
        /// </summary>
        public void UpdateDatabaseAndExit()
        {
            // The charge type is rewritten from the switch just before saving, so the stored value
            // always matches what the switch shows: 24 when on, 4 when off.
            if (txtChargeable.On)
            {
                this.dtModel.SetColumn(0, "tt_ChargeTypeID", 24);
            }
            else
            {
                this.dtModel.SetColumn(0, "tt_ChargeTypeID", 4);
            }

            // A SaveData result of one or more counts as success; backButtonHandled is set first
            // so the following OnBackPressed skips the unsaved-changes prompt and finishes.
            if (this.dtModel.SaveData() >= 1)
            {
                backButtonHandled = true;
                this.OnBackPressed();
            } 
            else
            {
                //  Show Last Error Message
                BelreTor.Helpers.MessageDialog dlg = new BelreTor.Helpers.MessageDialog();

                dlg.Show(this.dtModel.LastErrorMessage, "Timesheet Entry Errors");
            }
        }

        /// <summary>
        /// Central handler for every picker and search change. The first switch stores Value in the
        /// model, with special handling for some columns; the second switch then refreshes the
        /// pickers that depend on the changed column. It calls itself recursively, for example a
        /// client change clears the job, which in turn resets stage and task. Name is compared in
        /// lower case, so "tt_JobID" and "tt_jobid" reach the same branch.
        /// </summary>
        public void ColumnChangeNotification(string Name, Object Value)
        {
            switch (Name.ToLower())
            {
                case ("tt_tsday"):
                    this.dtModel.SetColumn(0, Name, Value);
                    break;

                case ("tt_stageid"):
                    // A negative or unconvertible stage becomes 0. For example, "-1" triggers the
                    // thrown exception and "abc" triggers a FormatException; both end up storing
                    // 0.
                    try
                    {
                        if (Convert.ToInt32(Value) < 0) throw new Exception("Invalid Stage Value");
                        this.dtModel.SetColumn(0, Name, Value);
                    }
                    catch
                    {
                        this.dtModel.SetColumn(0, Name, 0);
                    }
                    break;

                case ("tt_jobid"):
                    this.dtModel.SetColumn(0, Name, Value);
                    string curClientID = this.dtModel.GetColumn(0, "tt_ClientID").ToString();
                    // For a normal picker change, if the stored client already owns the chosen
                    // job, nothing else in this switch is needed; the break leaves only this
                    // switch, and the cascade below still runs.
                    if (this.searchRefreshRequired == false)
                    {
                        if ((curClientID != null) && (curClientID.Length >= 1) && (curClientID != "0") && (curClientID == CurrentUser.GetJobClient(Convert.ToString(Value))))
                        {
                            break;
                        }
                    }
                    // Otherwise the job's client is looked up and set directly, not through
                    // ColumnChangeNotification, because the tt_clientid cascade would blank the
                    // job that was just chosen; the job list is then rebuilt for that client.
                    curClientID = CurrentUser.GetJobClient(Convert.ToString(Value));
                    if ((curClientID != null) && (curClientID.Length > 0) && (curClientID != "0"))
                    {
                        this.dtModel.SetColumn(0, "tt_ClientID", curClientID);
                        this.clientPicker.SetInitialValue(curClientID);
                        this.jobPicker.dataModel = new JobPickerAdapter(this, null, Convert.ToString(curClientID));
                    }
                    // After a search, the job picker is re-pointed at the stored job so its text
                    // matches the value returned from the search.
                    if (searchRefreshRequired == true)
                    {
                        searchRefreshRequired = false;
                        this.jobPicker.SetInitialValue(this.dtModel.GetColumn(0, "tt_JobID").ToString());
                    }
                    break;

                case ("searchcontroller"):
                    string ClientID = "";
                    bool warningMessageShown = false;
                    // A job search is scoped to the current client, so it is refused with a
                    // warning when no client (empty or "0") is set; a client search passes an
                    // empty ClientID.
                    if (Convert.ToString(Value).ToLower() == "jobs")
                    {
                        ClientID = this.dtModel.GetColumn(0, "tt_ClientID").ToString();
                        if ((ClientID == null) || (ClientID.Length < 1) || (ClientID == "0"))
                        {
                            BelreTor.Helpers.MessageDialog dlg = new BelreTor.Helpers.MessageDialog();

                            dlg.Show("You must select a client first", "Search Form Warning");
                            warningMessageShown = true;
                        };
                    }
                    // Only one search fragment is opened at a time. The flag is set before opening
                    // so the value coming back through the NotifyChanges callback is treated as a
                    // search result, and AddToBackStack lets the back button return from the
                    // search.
                    if (!warningMessageShown && ObraVexApplication.CurrentActivity.SupportFragmentManager.FindFragmentByTag("SearchView") == null)
                    {
                        searchRefreshRequired = true;
                        Android.Support.V4.App.Fragment newFragment = new SearchViewFragment(Value.ToString(), new SearchViewFragment.NotifyChanges(this.ColumnChangeNotification), ClientID);
                        this.SupportFragmentManager.BeginTransaction().Replace(Resource.Id.frag_content, newFragment).AddToBackStack(null).Commit();                
                    }
                    break;
                // The date-time and start-time pickers are both bound to tt_StartDateTime, so a
                // change from either is pushed into both to keep them in step.
                case ("tt_startdatetime"):
                    this.dtModel.SetColumn(0, Name, Value);

                    this.startTimePicker.SetInitialValue(Convert.ToDateTime(Value));
                    this.dateTimePicker.SetInitialValue(Convert.ToDateTime(Value));

                    break;
                case ("tt_clientid"):
                    // A client returned from search may not be in the current list, so the client
                    // list is rebuilt before the stored value is selected.
                    if (searchRefreshRequired == true)
                    {
                        searchRefreshRequired = false;
                        this.clientPicker.dataModel = new ClientPickerAdapter(this, null);
                    }
                    this.dtModel.SetColumn(0, Name, Value);
                    this.clientPicker.SetInitialValue(this.dtModel.GetColumn(0, "tt_ClientID").ToString());
                    break;
                default:
                    this.dtModel.SetColumn(0, Name, Value);
                    break;
            }

            switch (Name.ToLower())
            {
                case ("tt_clientid"):
                    // Any client change narrows the job list to that client. A job already shown
                    // is cleared, along with its charge account, through notifications so that
                    // their own cascades also run.
                    this.jobPicker.dataModel = new JobPickerAdapter(this, null, Convert.ToString(Value));

                    if (string.IsNullOrEmpty(jobPicker.Text.Text) == false)
                    {
                        this.ColumnChangeNotification("tt_JobID", 0);
                        jobPicker.Text.Text = "";
                        jobPicker.SetInitialValue("0");

                        this.ColumnChangeNotification("tt_ChargeAcID", 0);
                        taskPicker.Text.Text = "";
                        taskPicker.SetInitialValue("0");

                    }

                    // When the chosen client has exactly one job, that job is selected
                    // automatically. For example, with client "12" and a one-row job list, its key
                    // goes through the tt_jobid cascade and fills in the stage, state and rate
                    // defaults.
                    string selectedClientID = Convert.ToString(Value);
                    if (selectedClientID != null && selectedClientID.Length > 0 && selectedClientID != "0" && jobPicker.dataModel.dtModel.Count == 1)
                    {
                        string onlyJobID = jobPicker.dataModel.dtModel.GetKey(0).ToString();
                        this.ColumnChangeNotification("tt_JobID", onlyJobID);
                        jobPicker.SetInitialValue(onlyJobID);
                    }
                    break;
 

                case ("tt_jobid"):

                    if (this.searchRefreshRequired == true)
                    {
                        this.searchRefreshRequired = false;
                        jobPicker.dataModel = new JobPickerAdapter(this, null, this.dtModel.GetColumn(0, "tt_ChargeTypeID").ToString());
                    }

                    // Rate type is reset to 0 so that CheckRateChange, at the end of this branch,
                    // derives it again for the new job.
                    this.dtModel.SetColumn(0, "tt_RateType", 0);
                    jobID = this.dtModel.GetColumn(0, "tt_JobID").ToString();
                    taskPicker.dataModel = new TaskPickerAdapter(this, null, this.dtModel.GetColumn(0, "tt_ChargeTypeID").ToString(), jobID, this.dtModel.GetColumn(0, "tt_StageID").ToString(), false);
                    stagePicker.dataModel = new StagePickerAdapter(this, null, jobID);
                    statePicker.dataModel = new StatePickerAdapter(this, null, jobID, false);
                    // The first stage is picked when the job has only one stage, or when the job
                    // has changed, stages exist and the employee option is false; it is written
                    // only if the job changed or no stage is set yet. If the job changed in any
                    // other case, the stage is cleared. Example: a new job with three stages and
                    // the option true leaves the stage blank.
                    if (stagePicker.dataModel.Count == 1 || (jobID != previousJobID && stagePicker.dataModel.Count > 0 && Convert.ToBoolean(CurrentUser.GetEmpprefOption(144)) == false))
                    {
                        string keyValue = stagePicker.dataModel.dtModel.GetKey(0).ToString();
                        if ( jobID != previousJobID || Convert.ToInt32(this.dtModel.GetColumn(0, "tt_StageID").ToString()) == 0 )
                        {
                            this.ColumnChangeNotification("tt_StageID", keyValue);
                            stagePicker.SetInitialValue(keyValue);
                        }
                    }
                    else if (jobID != previousJobID)
                    {
                        this.ColumnChangeNotification("tt_StageID", "0");
                        stagePicker.Text.Text = "";
                        stagePicker.SetInitialValue("0");
                    }

                    // Only on a real job change: the job's default state is applied if it has one.
                    // The default charge account comes from GetChargeRate(job, -1, true); a
                    // positive result is selected, otherwise the charge account is cleared. In
                    // both cases the task list is rebuilt so it reflects any stage just set above.
                    if (jobID != previousJobID)
                    {
                        string defaultState = CurrentUser.GetJobDefaultState(jobID, false);
                        if (defaultState.Length > 0)
                        {
                            this.ColumnChangeNotification("tt_StateID", defaultState);
                            statePicker.SetInitialValue(defaultState);
                        }
                        int defaultRate = CurrentUser.GetChargeRate(Convert.ToInt32(jobID), -1, true);
                        if (defaultRate > 0)
                        {
                            this.ColumnChangeNotification("tt_ChargeAcID", defaultRate);
                            taskPicker.dataModel = new TaskPickerAdapter(this, null, this.dtModel.GetColumn(0, "tt_ChargeTypeID").ToString(), jobID, this.dtModel.GetColumn(0, "tt_StageID").ToString(), false);
                            taskPicker.SetInitialValue(defaultRate.ToString());
                        } else
                        {
                            this.ColumnChangeNotification("tt_ChargeAcID", 0);
                            taskPicker.dataModel = new TaskPickerAdapter(this, null, this.dtModel.GetColumn(0, "tt_ChargeTypeID").ToString(), jobID, this.dtModel.GetColumn(0, "tt_StageID").ToString(), false);
                            taskPicker.Text.Text = "";
                            taskPicker.SetInitialValue("0");
                        }
                    }
                    // Recorded after the cascade, so the nested notifications above still compare
                    // against the old job.
                    previousJobID = jobID;
                    CheckRateChange();
                    break;

                case ("tt_stageid"):

                    // The task list depends on job and stage, so it is rebuilt whenever the stage
                    // changes, using the jobID field set by the last job cascade.
                    taskPicker.dataModel = new TaskPickerAdapter(this, null, this.dtModel.GetColumn(0, "tt_ChargeTypeID").ToString(), jobID, this.dtModel.GetColumn(0, "tt_StageID").ToString(), false);
                    break;

                case ("tt_chargetypeid"):

                    this.dtModel.SetColumn(0, "tt_RateType", 0);
                    break;

                case ("tt_chargeacid"):

                    // A new charge account invalidates the rate, which is cleared and then looked
                    // up again.
                    this.dtModel.SetColumn(0, "tt_RateType", 0);
                    CheckRateChange();
                    break;
            }
        }

        /// <summary>
        /// Recomputes the rate when the row qualifies: either a job is set and the charge type is
        /// above 20, or no job is set, the charge type is below 20 and a charge account is chosen.
        /// Examples: job 57 with type 24 qualifies; job 0 with type 4 and account 3 qualifies; job
        /// 57 with type 4 does not.
        /// </summary>
        private void CheckRateChange()
        {
            if ((Convert.ToInt32(this.dtModel.GetColumn(0, "tt_JobID").ToString()) > 0 &&
                                        Convert.ToInt32(this.dtModel.GetColumn(0, "tt_chargetypeid").ToString()) > 20)
                                    ||
                (Convert.ToInt32(this.dtModel.GetColumn(0, "tt_JobID").ToString()) == 0 &&
                                        Convert.ToInt32(this.dtModel.GetColumn(0, "tt_chargetypeid").ToString()) < 20 &&
                                            Convert.ToInt32(this.dtModel.GetColumn(0, "tt_ChargeAcID").ToString()) > 0))
            {
                // Works only when the rate type is 0, which callers ensure by resetting it first,
                // so a rate the user picked is not overwritten by other updates. A positive lookup
                // is stored; otherwise 0 remains, and the rate picker is rebuilt for the job and
                // account and shows whatever is stored.
                if (Convert.ToInt32(this.dtModel.GetColumn(0, "tt_RateType").ToString()) == 0)
                {
                    int result = CurrentUser.GetChargeRate(Convert.ToInt32(this.dtModel.GetColumn(0, "tt_JobID").ToString()), Convert.ToInt32(this.dtModel.GetColumn(0, "tt_ChargeAcID").ToString()), false);
                    if (result > 0)
                    {
                        this.dtModel.SetColumn(0, "tt_RateType", result);
                    }
                    ratePicker.dataModel = new RatePickerAdapter(this, null, this.dtModel.GetColumn(0, "tt_JobID").ToString(), this.dtModel.GetColumn(0, "tt_ChargeAcID").ToString(), false);
                    ratePicker.SetInitialValue(this.dtModel.GetColumn(0, "tt_RateType").ToString());
                }
            }
        }       

        /// <summary>
        /// Applies a search result by type. The match is case-sensitive: only "clients" and "jobs"
        /// are handled, and other values are ignored. The picker list is rebuilt and the value
        /// selected before the usual column cascade runs.
        /// </summary>
        public void SelectedSearchItem(string SearchType, Object Value)
        {
            switch (SearchType)
            {
                case ("clients"):
                    this.clientPicker.dataModel = new ClientPickerAdapter(this, null);
                    this.clientPicker.SetInitialValue(Convert.ToString(Value));
                    this.ColumnChangeNotification("tt_clientid", Value);
                    break;

                case ("jobs"):
                    // The job list is scoped to the stored client, so the client must already be
                    // set when a job result arrives.
                    this.jobPicker.dataModel = new JobPickerAdapter(this, null, this.dtModel.GetColumn(0, "tt_ClientID").ToString());
                    this.jobPicker.SetInitialValue(Convert.ToString(Value));
                    this.ColumnChangeNotification("tt_jobid", Value);
                    break;
            }
        }

        private void CheckUpdatesHaveBeenSaved()
        {
            // With unsaved changes the user is asked first. Button 1 saves, and a failed save
            // keeps the screen open; any other button discards the changes by setting
            // backButtonHandled and backing out. With no changes the screen is left at once.
            if (this.dtModel.HasUnsavedChanges)
            {
                MessageDialog dlg = new MessageDialog();
                dlg.Confirmation("You have made changes which you have not saved. Would you like to save these changes ?", "Confirmation required", "YES;", (int buttonSelected) =>
                {
                    if (buttonSelected == 1)
                    {
                        UpdateDatabaseAndExit();
                    } 
                    else
                    {
                        backButtonHandled = true;
                        this.OnBackPressed();
                    }
                });
            }
            else
            {
                backButtonHandled = true;
                this.OnBackPressed();
            }
        }

        private void CreateNewEntryView(Bundle bundle)
        {
            // Window features must be requested before SetContentView, which comes later in this
            // method.
            RequestWindowFeature((WindowFeatures)15);

            ActionBar actionBar = this.ActionBar;
            actionBar.NavigationMode = ActionBarNavigationMode.Standard;
            actionBar.SetHomeButtonEnabled(true);
            actionBar.SetDisplayHomeAsUpEnabled(true);
            actionBar.SetIcon(Android.Resource.Color.Transparent);

            // The intent must carry editoption set to newentry, jobentry, wipentry or dateentry,
            // in any letter case. The branch decides how the model is built: blank, preset to a
            // job and charge account, loaded from an existing record by wipid, or blank for a
            // given date.
            string editOption = this.Intent.GetStringExtra("editoption").ToLower();
            switch (editOption)
            {
                case ("newentry"):
                    actionBar.Title = "Add Entry";
                    dtModel = new NewEntryView(CurrentUser.TSStaffID, CurrentUser.SelectedTimesheetStartDate, CurrentUser.SelectedTimesheetEndDate, 0, "0", "0");
                    break;

                case ("jobentry"):
                    actionBar.Title = "Add Entry";
                    jobID = this.Intent.GetStringExtra("jobid");
                    jobName = this.Intent.GetStringExtra("jobname");
                    clientName = this.Intent.GetStringExtra("clientname");
                    string chargeAcID = this.Intent.GetStringExtra("chargeacid");

                    dtModel = new NewEntryView(CurrentUser.TSStaffID, CurrentUser.SelectedTimesheetStartDate, CurrentUser.SelectedTimesheetEndDate, 0, jobID, chargeAcID);
                    break;

                case ("wipentry"):
                    actionBar.Title = "Edit Entry";
                    jobID = this.Intent.GetStringExtra("jobid");
                    jobName = this.Intent.GetStringExtra("jobname");
                    clientName = this.Intent.GetStringExtra("clientname");
                    // The wipid extra arrives as a string and is converted here, so it must be
                    // numeric text.
                    int wipID = Convert.ToInt32(this.Intent.GetStringExtra("wipid"));

                    dtModel = new NewEntryView(CurrentUser.TSStaffID, CurrentUser.SelectedTimesheetStartDate, CurrentUser.SelectedTimesheetEndDate, wipID, jobID, "0");
                    break;

                case ("dateentry"):
                    actionBar.Title = "Add Entry";
                    this.currentDate = Convert.ToDateTime(this.Intent.GetStringExtra("currentdate"));

                    dtModel = new NewEntryView(CurrentUser.TSStaffID, CurrentUser.SelectedTimesheetStartDate, CurrentUser.SelectedTimesheetEndDate, 0, "0", "0", currentDate);
                    break;
            }

            this.SetContentView(Resource.Layout.newentry);
            var scrollView = this.FindViewById(Resource.Id.svTimeSheetEntry);
            var pickerArea = scrollView.FindViewById<LinearLayout>(Resource.Id.llPickerArea);

            // The switch starts on only when the loaded charge type is 24, the value
            // SetChargeableOptions and UpdateDatabaseAndExit pair with "on".
            txtChargeable = new MyUISwitch("Chargeable", (Convert.ToInt32(this.dtModel.GetColumn(0, "tt_ChargeTypeID")) == 24));

            // Toggling the switch reapplies the chargeable rules, which can clear the client, job
            // and stage.
            txtChargeable.Switch.Click += (object sender, EventArgs e) =>
            {
                SetChargeableOptions();
            };

            try
            {
                pickerArea.AddView(MyUISeparator.Separator());

                // The switch row is shown only when the user is allowed non-chargeable entries. It
                // is created either way, because SetChargeableOptions and UpdateDatabaseAndExit
                // read its state.
                if (CurrentUser.DisableNonChargeable == false)
                {
                    pickerArea.AddView(txtChargeable.SwitchView);
                    pickerArea.AddView(MyUISeparator.Separator());
                }

                // Date

                if (this.dtModel.StartTimeRequired)
                {
                    // Exactly one of dateTimePicker and datePicker is created, depending on
                    // whether a start time is required; the other stays null, which
                    // SetUpdateableOptions checks for.
                    dateTimePicker = new myDateTimePicker("Date");
                    dateTimePicker.SetInitialValue(Convert.ToDateTime(this.dtModel.GetColumn(0, "tt_StartDateTime")));
                    dateTimePicker.RegisterDataChangeNotification("tt_StartDateTime", new myDateTimePicker.NotifyChanges(this.ColumnChangeNotification));
                    pickerArea.AddView(dateTimePicker.pickerView);
                    pickerArea.AddView(MyUISeparator.Separator());
                }
                else
                {
                    datePicker = new myDatePicker("Date");
                    datePicker.SetInitialValue(Convert.ToDateTime(this.dtModel.GetColumn(0, "tt_TSDay")).Date);
                    datePicker.RegisterDataChangeNotification("tt_TSDay", new myDatePicker.NotifyChanges(this.ColumnChangeNotification));
                    pickerArea.AddView(datePicker.pickerView);
                    pickerArea.AddView(MyUISeparator.Separator());
                }

                //  Client

                clientPicker = new myClientPicker("Client", "Clients");
                // Each picker registers the model column it edits, and ColumnChangeNotification
                // receives that name together with the new value.
                clientPicker.RegisterDataChangeNotification("tt_ClientID", new myClientPicker.NotifyChanges(this.ColumnChangeNotification));
                clientPicker.SetInitialValue(this.dtModel.GetColumn(0, "tt_ClientID").ToString());
                pickerArea.AddView(clientPicker.pickerView);
                pickerArea.AddView(MyUISeparator.Separator());

                //   Job

                jobPicker = new myJobPicker("Job", "Jobs", this.dtModel.GetColumn(0, "tt_ClientID").ToString());
                jobPicker.RegisterDataChangeNotification("tt_JobID", new myJobPicker.NotifyChanges(this.ColumnChangeNotification));
                jobPicker.SetInitialValue(this.dtModel.GetColumn(0, "tt_JobID").ToString());
                pickerArea.AddView(jobPicker.pickerView);
                pickerArea.AddView(MyUISeparator.Separator());
                // Seeding previousJobID with the loaded job means reselecting the same job does
                // not wipe the existing stage, state or charge account.
                previousJobID = this.dtModel.GetColumn(0, "tt_JobID").ToString();

                //   Stage

                stagePicker = new myStagePicker("Stage", this.jobID);
                stagePicker.RegisterDataChangeNotification("tt_StageID", new myStagePicker.NotifyChanges(this.ColumnChangeNotification));
                stagePicker.SetInitialValue(this.dtModel.GetColumn(0, "tt_StageID").ToString());
                // The stage, rate and state pickers are always created even when their rows are
                // hidden, because the cascades in ColumnChangeNotification and CheckRateChange use
                // them unconditionally.
                if (Convert.ToBoolean(CurrentUser.GetEmpprefOption(14)) == true)
                {
                    pickerArea.AddView(stagePicker.pickerView);
                    pickerArea.AddView(MyUISeparator.Separator());
                }

                //   Charge A/C

                taskPicker = new myTaskPicker("Charge a/c", this.dtModel.GetColumn(0, "tt_ChargeTypeID").ToString(), this.dtModel.GetColumn(0, "tt_JobID").ToString(), this.dtModel.GetColumn(0, "tt_StageID").ToString(), false);
                taskPicker.RegisterDataChangeNotification("tt_ChargeAcID", new myTaskPicker.NotifyChanges(this.ColumnChangeNotification));
                taskPicker.SetInitialValue(this.dtModel.GetColumn(0, "tt_ChargeAcID").ToString());
                pickerArea.AddView(taskPicker.pickerView);
                pickerArea.AddView(MyUISeparator.Separator());

                //   Rate

                ratePicker = new myRatePicker("Rate", this.dtModel.GetColumn(0, "tt_JobID").ToString(), this.dtModel.GetColumn(0, "tt_ChargeAcID").ToString(), false);
                ratePicker.RegisterDataChangeNotification("tt_RateType", new myRatePicker.NotifyChanges(this.ColumnChangeNotification));
                ratePicker.SetInitialValue(this.dtModel.GetColumn(0, "tt_RateType").ToString());
                if (CurrentUser.TSHideRates == false)
                {
                    pickerArea.AddView(ratePicker.pickerView);
                    pickerArea.AddView(MyUISeparator.Separator());
                }

                //   State

                statePicker = new myStatePicker("State", this.dtModel.GetColumn(0, "tt_JobID").ToString(), true);
                statePicker.RegisterDataChangeNotification("tt_StateID", new myStatePicker.NotifyChanges(this.ColumnChangeNotification));
                statePicker.SetInitialValue(this.dtModel.GetColumn(0, "tt_StateID").ToString());
                if (CurrentUser.ShowStateColumns)
                {
                    pickerArea.AddView(statePicker.pickerView);
                    pickerArea.AddView(MyUISeparator.Separator());
                }

                // Start Time

                if (this.dtModel.StartTimeRequired)
                {
                    startTimePicker = new myStartTimePicker("Start Time");
                    startTimePicker.SetInitialValue(Convert.ToDateTime(this.dtModel.GetColumn(0, "tt_StartDateTime")));
                    startTimePicker.RegisterDataChangeNotification("tt_StartDateTime", new myStartTimePicker.NotifyChanges(this.ColumnChangeNotification));
                    pickerArea.AddView(startTimePicker.pickerView);
                    pickerArea.AddView(MyUISeparator.Separator());
                }

                //   Hours

                timePicker = new myHoursPicker("Time");
                timePicker.RegisterDataChangeNotification("tt_Units", new myHoursPicker.NotifyChanges(this.ColumnChangeNotification));
                timePicker.SetInitialValue(Convert.ToDecimal(this.dtModel.GetColumn(0, "tt_Units")));
                pickerArea.AddView(timePicker.pickerView);
                pickerArea.AddView(MyUISeparator.Separator());

                //   Comments

                txtComments = new myCommentsPicker("Notes");
                txtComments.RegisterDataChangeNotification("tt_Detail", new myCommentsPicker.NotifyChanges(this.ColumnChangeNotification));
                txtComments.SetInitialValue(this.dtModel.GetColumn(0, "tt_Detail").ToString());
                pickerArea.AddView(txtComments.pickerView);
                pickerArea.AddView(MyUISeparator.Separator());

                // These run last because they call ColumnChangeNotification and set ReadOnly on
                // pickers that must all exist by then. SetUpdateableOptions comes second so that a
                // read-only entry overrides the chargeable settings.
                SetChargeableOptions();
                SetUpdateableOptions();
            }
            catch (Exception e)
            {
                // Any exception while building the rows is reported as a message; rows added
                // before the failure stay on screen, and the two calls above are skipped.
                PELNELINGlobal.InfoMessage(e.ToString());
            }
        }


        /// <summary>
        /// Applies the switch. When on, it forces charge type 24, unlocks client, job and stage,
        /// and rebuilds the task list. When off, and the type is not already 4, it sets 4 and
        /// clears client, then job, then stage through notifications, so each cascade clears what
        /// depends on it. It then blanks and locks those three pickers.
        /// </summary>
        private void SetChargeableOptions()
        {
            if (txtChargeable.On)
            {
                if (Convert.ToInt32(this.dtModel.GetColumn(0, "tt_ChargeTypeID")) != 24)
                {
                    this.ColumnChangeNotification("tt_ChargeTypeID", 24);
                }
                this.clientPicker.ReadOnly = false;
                this.jobPicker.ReadOnly = false;
                this.stagePicker.ReadOnly = false;

                this.taskPicker.dataModel = new TaskPickerAdapter(this, null, dtModel.GetColumn(0, "tt_ChargeTypeID").ToString(), this.jobID, this.dtModel.GetColumn(0, "tt_StageID").ToString(), true);
            }
            else
            {
                if (Convert.ToInt32(this.dtModel.GetColumn(0, "tt_ChargeTypeID")) != 4)
                {
                    this.ColumnChangeNotification("tt_ChargeTypeID", 4);
                    this.ColumnChangeNotification("tt_ClientID", "0");
                    this.ColumnChangeNotification("tt_JobID", "0");
                    this.ColumnChangeNotification("tt_StageID", "0");
                }

                this.clientPicker.Text.Text = "";
                clientPicker.ReadOnly = true;
                this.jobPicker.Text.Text = "";
                jobPicker.ReadOnly = true;
                this.stagePicker.Text.Text = "";
                stagePicker.ReadOnly = true;
            }
        }

        private void SetUpdateableOptions()
        {
            // A read-only entry locks every control that exists. Otherwise everything is unlocked
            // except client, job and stage, which stay locked while the switch is off (the same
            // rule as SetChargeableOptions), and the rate, which is editable only when the user
            // may edit rates.
            if (Timesheets.CurrentEntryIsReadOnly)
            {
                if (this.txtChargeable != null) { this.txtChargeable.Enabled = false;}
                if (this.clientPicker != null) {this.clientPicker.ReadOnly = true;}
                if (this.jobPicker != null) {this.jobPicker.ReadOnly = true;}
                if (this.datePicker != null) {this.datePicker.ReadOnly = true;}

                if (this.stagePicker != null) {this.stagePicker.ReadOnly = true;}
                if (this.taskPicker != null) {this.taskPicker.ReadOnly = true;}
                if (this.ratePicker != null) {this.ratePicker.ReadOnly = true;}
                if (this.statePicker != null) {this.statePicker.ReadOnly = true;}
                if (this.startTimePicker != null) {this.startTimePicker.ReadOnly = true;}
                if (this.timePicker != null) {this.timePicker.ReadOnly = true;}
                if (this.txtComments != null) {this.txtComments.ReadOnly = true;}

            } else
            {
                if (this.txtChargeable != null) { this.txtChargeable.Enabled = true; }
                if (this.clientPicker != null) { this.clientPicker.ReadOnly = (this.txtChargeable != null && !this.txtChargeable.On); }
                if (this.jobPicker != null) { this.jobPicker.ReadOnly = (this.txtChargeable != null && !this.txtChargeable.On); }
                if (this.datePicker != null) { this.datePicker.ReadOnly = false; }

                if (this.stagePicker != null) { this.stagePicker.ReadOnly = (this.txtChargeable != null && !this.txtChargeable.On); }
                if (this.taskPicker != null) { this.taskPicker.ReadOnly = false; }
                if (this.ratePicker != null)
                {
                    if (CurrentUser.TSEditRates) { this.ratePicker.ReadOnly = false; }
                    else { this.ratePicker.ReadOnly = true; }
                }
                if (this.statePicker != null) { this.statePicker.ReadOnly = false; }
                if (this.startTimePicker != null) { this.startTimePicker.ReadOnly = false; }
                if (this.timePicker != null) { this.timePicker.ReadOnly = false; }
                if (this.txtComments != null) { this.txtComments.ReadOnly = false; }
            }

        }
    }
}
