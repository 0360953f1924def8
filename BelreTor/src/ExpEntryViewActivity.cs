/*
 * Builds and runs an Android form for adding or editing one expense entry, backed by the
 * ExpNewEntryView model held in dtModel. CreateNewEntryView picks how to build the model from the
 * "editoption" intent extra, then fills a container layout with picker widgets, each registered
 * under a column name. Every picker change comes back through ColumnChangeNotification, which
 * writes the value into the model and then cascades: a client change rebuilds the job list, a job
 * change resets stage and expense type, and an expense type change zeroes the amounts. Search,
 * repaid and receipt screens are pushed as fragments onto the support back stack in
 * Resource.Id.container, and OnBackPressed pops those before it asks about unsaved changes.
 * UpdateDatabaseAndExit saves the entry and sets backButtonHandled, so the back press that follows
 * closes the activity without a prompt.
 */
using System;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Graphics;
using Android.Content;
using Android.Content.PM;
using Android.Text;
using Android.Runtime;
using Android.Widget;
using Android.Graphics.Drawables.Shapes;
using Android.Graphics.Drawables;
using Android.Provider;
using Android.Net;
using Java.Util.Concurrent.Atomic;
using Java.IO;
using Android.Support.V4.App;
using GarraLix.Services;
using GarraLix.ViewModels;
using BelreTor.Fragments;
using BelreTor.Helpers;
using FragmentManager = Android.Support.V4.App.FragmentManager;
using Android.Support.V4.Widget;
using Android.Support.V4.Content;
namespace BelreTor
{
    /// <summary>
    /// Declaring orientation and screen-size changes makes Android deliver rotation to the running
    /// activity instead of recreating it, so dtModel and the pickers built in OnCreate are kept
    /// across a rotation.
    /// </summary>
    [Activity(Label = "ExpEntryViewActivity", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class ExpEntryViewActivity : FragmentActivity
    {
        private float rowHeight = 50;
        private float labelWidth = 90;
        private float labelMargin = 15;
        private float switchTopMargin = 10;
        private float HeaderRowHeight = 70;
        private float lineThickness = 0.5f;
        private float lineMargin = 15;
        private float lineWidth = 1000;
        /// <summary>
        /// Set by every ColumnChangeNotification call except "searchcontroller", and reset at the
        /// end of CreateNewEntryView so the setup cascades do not count as edits.
        /// CheckUpdatesHaveBeenSaved reads it together with dtModel.HasUnsavedChanges.
        /// </summary>
        private bool expenseHasChanges;
        /// <summary>
        /// Set when a search fragment is opened. The next tt_JobID or tt_ClientID notification
        /// clears it and rebuilds that picker's adapter, so the value picked in the search shows up
        /// in the picker.
        /// </summary>
        private bool searchRefreshRequired;
        /// <summary>
        /// Once true, OnBackPressed (with no fragment stacked) calls the base implementation
        /// instead of prompting. It is set after a successful save or after the user declines to
        /// save.
        /// </summary>
        private bool backButtonHandled;
        private TextView miBackButton;
        private TextView miRightButton;
        private bool txtCommentsIsActive;
        private ExpNewEntryView dtModel;
        private MyUISwitch txtChargeable;
        private myClientPicker clientPicker;
        private myJobPicker jobPicker;
        private myDatePicker datePicker;
        private myDateTimePicker dateTimePicker;
        private myStagePicker stagePicker;
        private myExpensePicker expensePicker;
        private myCountryPicker countryPicker;
        private myTextPicker referencePicker;
        private myDecimalPicker unitsPicker;
        private myDecimalPicker ratePicker;
        private myDecimalPicker amountPicker;
        private myNotifyOnSelectPicker repaidPicker;
        private myTaskPicker taskPicker;
        private myStatePicker statePicker;
        private myHoursPicker timePicker;
        private myCommentsPicker txtComments;
        private myStartTimePicker startTimePicker;
        private View expUnitView;
        private LinearLayout expAmountView;
        private View receiptsPicker;
        private ImageButton receiptButton;
        private bool selectPictureAfterTakingPhoto = true;
        private View receiptView;
        private View expStatusReject;
        private Button expClearRejectButton;
        private myTextPicker approvalStatus;
        /// <summary>
        /// jobID holds the job from the intent, or the model's job after a tt_JobID notification.
        /// previousJobID holds the job seen at the last job notification. Comparing the two lets
        /// the stage and expense type be reset only when the job really changes.
        /// </summary>
        private string jobID;
        private string previousJobID;
        private string jobName;
        private string clientName;
        private DateTime currentDate;
        /// <summary>
        /// All window, model and widget setup happens in CreateNewEntryView, after the base
        /// activity is created.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            CreateNewEntryView(bundle);
        }
        /// <summary>
        /// Registers this activity as ObraVexApplication.CurrentActivity, which is used elsewhere
        /// in this class for fragment lookup and layout inflation. If the model holds an error
        /// message longer than one character, it is shown in a dialog.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
            ObraVexApplication.CurrentActivity = this;
            if (dtModel.LastErrorMessage.Length > 1)
            {
                MessageDialog Instance = new MessageDialog();
                Instance.Show(this.dtModel.LastErrorMessage, "Timesheet Entry Errors");
            }
        }
        /// <summary>
        /// While a fragment is on the back stack this returns false, so no menu is shown over a
        /// search, repaid or receipt fragment.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            if (this.SupportFragmentManager.BackStackEntryCount > 0)
            {
                return false;
            }
            bool handled = base.OnCreateOptionsMenu(menu);
            ActionBar actionBar = this.ActionBar;
            // Replaces the standard bar with the NewEntryActionBar layout. Cancel goes through
            // OnBackPressed, so the unsaved-change prompt still applies. Done saves through
            // UpdateDatabaseAndExit. The title copies the "Add Expense" or "Edit Expense" text set
            // in CreateNewEntryView.
            actionBar.SetDisplayOptions(ActionBarDisplayOptions.ShowHome | ActionBarDisplayOptions.ShowCustom, ActionBarDisplayOptions.ShowHome | ActionBarDisplayOptions.ShowCustom);
            actionBar.SetCustomView(Resource.Layout.NewEntryActionBar);
            miBackButton = actionBar.CustomView.FindViewById<TextView>(Resource.Id.expCancel);
            miBackButton.Text = "Cancel";
            miBackButton.Click += (sender, e) => this.OnBackPressed();
            TextView tv = actionBar.CustomView.FindViewById<TextView>(Resource.Id.expTitle);
            tv.Text = actionBar.Title;
            miRightButton = actionBar.CustomView.FindViewById<TextView>(Resource.Id.expDone);
            miRightButton.Text = "Done";
            miRightButton.Click += (sender, e) => this.UpdateDatabaseAndExit();
            return handled;
        }
        /// <summary>
        /// The Home (up) item acts exactly like Back. An item in group 1 with id 1 saves. Any other
        /// item returns whatever the base class returned. Nothing is handled while a fragment is
        /// stacked.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (this.SupportFragmentManager.BackStackEntryCount > 0)
            {
                return false;
            }
            bool retValue = base.OnOptionsItemSelected(item);
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    this.OnBackPressed();
                    retValue = true;
                    break;
                default:
                    if (item.GroupId == 1)
                    {
                        switch (item.ItemId)
                        {
                            case 1:
                                this.UpdateDatabaseAndExit();
                                break;
                        }
                    }
                    break;
            }
            return retValue;
        }
        /// <summary>
        /// Writes the charge type from the switch first, so the saved row matches the switch even
        /// if no notification changed it. SaveData returning less than 1 counts as failure: the
        /// model's error text is shown and the form stays open. On success, backButtonHandled is
        /// set so OnBackPressed finishes without prompting.
        /// </summary>
        public void UpdateDatabaseAndExit()
        {
            if (txtChargeable.On)
            {
                dtModel.SetColumn(0, "tt_ChargeTypeID", Timesheets.CHARGEABLE);
            }
            else
            {
                dtModel.SetColumn(0, "tt_ChargeTypeID", Timesheets.NON_CHARGEABLE);
            }
            if (dtModel.SaveData() < 1)
            {
                MessageDialog sr = new MessageDialog();
                sr.Show(dtModel.LastErrorMessage, "Expense Entry Errors");
            }
            else
            {
                this.backButtonHandled = true;
                this.OnBackPressed();
            }
        }
        /// <summary>
        /// Central handler for every picker, fragment and internal change. Name is lowercased, so
        /// "tt_JobID" and "tt_jobid" reach the same case. The first switch stores the value,
        /// expenseHasChanges is then set, and the second switch runs dependent cascades. Cascades
        /// call this method recursively, and each nested call also marks the entry changed.
        /// </summary>
        public void ColumnChangeNotification(string Name, object Value)
        {
            bool updateExpenseChanges = true;
            switch (Name.ToLower())
            {
                // Value is a day offset from the selected timesheet start date; for example, 2
                // with a Monday start stores the Wednesday of that week.
                case "tt_tsday":
                    dtModel.SetColumn(0, Name, Timesheets.CurrentUser.SelectedTimesheetStartDate.AddDays(Convert.ToInt32(Value)));
                    break;
                // A negative stage id, such as a "none" choice, is stored as 0.
                case "tt_stageid":
                    if (Convert.ToInt32(Value) < 0)
                    {
                        dtModel.SetColumn(0, Name, 0);
                    }
                    else
                    {
                        dtModel.SetColumn(0, Name, Value);
                    }
                    break;
                // The job is written to both tt_JobID and tsx_job_no. The client is looked up
                // again when a search just finished, when no client is set ("" or "0"), or when
                // the stored client differs from the job's client. For example, picking a job of
                // client "17" while the client is "0" stores "17" and rebuilds the job list for
                // it. The client is written with SetColumn directly, so the tt_clientid cascade
                // that clears the job is not triggered.
                case "tt_jobid":                    
                    dtModel.SetColumn(0, Name, Value);
                    dtModel.SetColumn(0, "tsx_job_no", Value);
                    string jobClient = dtModel.GetColumn(0, "tt_ClientID").ToString();
                    if (searchRefreshRequired || jobClient == null || jobClient.Length < 1 || jobClient == "0" || jobClient != Timesheets.CurrentUser.GetJobClient(Convert.ToString(Value)))
                    {
                        jobClient = Timesheets.CurrentUser.GetJobClient(Convert.ToString(Value));
                        if (jobClient != null && jobClient.Length > 0 && jobClient != "0")
                        {
                            dtModel.SetColumn(0, "tt_ClientID", jobClient);
                            clientPicker.SetInitialValue(jobClient);
                            jobPicker.dataModel = new JobPickerAdapter(this, null, Convert.ToString(jobClient));
                        }
                        if (searchRefreshRequired)
                        {
                            searchRefreshRequired = false;
                            // After a search the job adapter was just replaced, so the picker is
                            // pointed at the stored job again to show its text.
                            jobPicker.SetInitialValue(dtModel.GetColumn(0, "tt_JobID").ToString());
                        }
                    }
                    dtModel.EXP.ChangeJobs();
                    break;
                // Value names the search type, and opening a search does not count as an edit. A
                // job search needs a client: the client id goes to the fragment (in thisJob), and
                // "0" or empty cancels with a warning. The fragment reports back through this same
                // method, and searchRefreshRequired makes that reply rebuild the picker adapters.
                case "searchcontroller":
                    {
                        updateExpenseChanges = false;
                        string thisJob = "";
                        bool CancelSearch = false;
                        if (Convert.ToString(Value).ToLower() == "jobs")
                        {
                            thisJob = dtModel.GetColumn(0, "tt_ClientID").ToString();
                            if (thisJob == null || thisJob.Length < 1 || thisJob == "0")
                            {
                                MessageDialog sr = new MessageDialog();
                                sr.Show("You must select a client first", "Search Form Warning");
                                CancelSearch = true;
                            }
                        }
                        // Checks for an existing fragment tagged "SearchView" so that repeated
                        // taps do not stack a second search screen.
                        if (!CancelSearch && ObraVexApplication.CurrentActivity.SupportFragmentManager.FindFragmentByTag("SearchView") == null)
                        {
                            searchRefreshRequired = true;
                            SearchViewFragment sr = new SearchViewFragment(Value.ToString(), new SearchViewFragment.NotifyChanges(ColumnChangeNotification), thisJob);
                            SupportFragmentManager.BeginTransaction().Replace(Resource.Id.container, sr).AddToBackStack(null).Commit();
                        }
                    }
                    break;
                // Only the date part is kept as the incurred date; any time of day from the picker
                // is dropped.
                case "tt_startdatetime":
                    dtModel.EXP.IncurredDate = Convert.ToDateTime(Value).Date;
                    break;
                // Clears the old type's quantity first. IsUnitRate is still read for the previous
                // type, because ExpenseID is only assigned afterwards: units are zeroed for
                // unit-rate types, otherwise the rate. All three amount pickers and the repaid
                // amount are then zeroed before the new type is applied and the amount view is
                // redrawn.
                case "expenseid":
                    if (dtModel.EXP.IsUnitRate)
                    {
                        ColumnChangeNotification("tt_units", 0);
                    }
                    else
                    {
                        ColumnChangeNotification("tt_rate", 0);
                    }
                    this.unitsPicker.SetInitialValue(0m);
                    this.ratePicker.SetInitialValue(0m);
                    this.amountPicker.SetInitialValue(0m);
                    dtModel.EXP.CurrencyAmount = 0;
                    dtModel.EXP.ExpenseID = Convert.ToInt32(Value);
                    this.SetExpenseAmountView();
                    break;
                // The amount picker and the rate picker both write ExpenseRate. For types that are
                // not unit-rate, the amount shown is this same property.
                case "amount":
                    dtModel.EXP.ExpenseRate = Convert.ToDecimal(Value);
                    this.SetExpenseAmountView();
                    break;
                case "tt_units":
                    dtModel.EXP.Units = Convert.ToDecimal(Value);
                    this.SetExpenseAmountView();
                    break;
                case "tt_rate":
                    dtModel.EXP.ExpenseRate = Convert.ToDecimal(Value);
                    this.SetExpenseAmountView();
                    break;
                // The repaid value is stored as CurrencyAmount and redrawn with the home-currency
                // format.
                case "repaid":
                    dtModel.EXP.CurrencyAmount = Convert.ToDecimal(Value);
                    this.SetExpenseAmountView();
                    break;
                case "tt_detail":                   
                    dtModel.EXP.Text = Convert.ToString(Value);
                    break;
                case "receiptfile":
                    dtModel.EXP.ReceiptFile = Convert.ToString(Value);
                    break;
                case "countryid":
                    dtModel.EXP.CountryID = Convert.ToInt32(Value);
                    break;
                // References are cut to 12 characters, matching the 12 given to referencePicker;
                // for example "ABCDEFGHIJKLMN" (14) is stored as "ABCDEFGHIJKL". Convert.ToString
                // turns a null Value into an empty string. The picker is reset so it shows the
                // stored, possibly shortened, text.
                case "reference":
                    string ReferenceString = Convert.ToString(Value);
                    if (!string.IsNullOrEmpty(ReferenceString) && ReferenceString.Length > 12)
                    {
                        dtModel.EXP.Reference = ReferenceString.Substring(0, 12);
                    }
                    else
                    {
                        dtModel.EXP.Reference = ReferenceString;
                    }
                    this.referencePicker.SetInitialValue(dtModel.EXP.Reference.ToString());
                    break;
                // After a client search the client adapter is rebuilt, so the chosen client can be
                // found and shown. The job list is rebuilt in the second switch below.
                case "tt_clientid":
                    if (searchRefreshRequired)
                    {
                        searchRefreshRequired = false;
                        clientPicker.dataModel = new ClientPickerAdapter(this, null);
                    }
                    dtModel.SetColumn(0, Name, Value);
                    this.clientPicker.SetInitialValue(dtModel.GetColumn(0, "tt_ClientID").ToString());
                    break;
                // Only the "repaid" source opens a fragment. ExpRepaidViewFragment gets
                // dtModel.EXP itself, so its edits land in the same expense object.
                case "notifyonselect":
                    if (Convert.ToString(Value).ToLower() == "repaid")
                    {
                        ExpRepaidViewFragment vrf = new ExpRepaidViewFragment(this.dtModel.EXP);
                        SupportFragmentManager.BeginTransaction().Replace(Resource.Id.container, vrf).AddToBackStack(null).Commit();
                    }

                    break;
                // Clearing or setting a rejection re-runs SetUpdateableOptions so every picker's
                // read-only state is recomputed.
                case "tt_wiprejectionid":
                    dtModel.SetColumn(0, Name, Value);
                    this.SetUpdateableOptions();
                    break;
                // Other names, such as tt_ChargeTypeID, tt_ChargeAcID, tt_RateType or
                // tt_WIPStatusID, are written straight to the model column of the same name.
                default:
                    dtModel.SetColumn(0, Name, Value);
                    break;
            }
            // Opening a search leaves updateExpenseChanges false; every other case marks the entry
            // as changed.
            if (updateExpenseChanges)
            {
                expenseHasChanges = true;
            }
            // Cascades that depend on the value just stored run here, after the first switch has
            // written it.
            switch (Name.ToLower())
            {
                // A new client gets a job list filtered to that client. If a job was shown, the
                // job and charge account are reset through nested notifications and the picker is
                // blanked. If the client is real (not empty or "0") and has exactly one job, that
                // job is selected at once, which in turn runs the tt_jobid cascade for stage and
                // expense type.
                case "tt_clientid":
                    jobPicker.dataModel = new JobPickerAdapter(this, null, Convert.ToString(Value));
                    if (!string.IsNullOrEmpty(jobPicker.Text.Text))
                    {
                        ColumnChangeNotification("tt_JobID", 0);
                        jobPicker.Text.Text = "";
                        jobPicker.SetInitialValue("0");
                        ColumnChangeNotification("tt_ChargeAcID", 0);
                    }
                    // If there is only one option set it as the default.
                    string ClientValue = Convert.ToString(Value);
                    if (ClientValue != null && ClientValue.Length > 0 && ClientValue != "0" && jobPicker.dataModel.dtModel.Count == 1)
                    {
                        string jobcode = jobPicker.dataModel.dtModel.GetKey(0).ToString();
                        ColumnChangeNotification("tt_JobID", jobcode);
                        jobPicker.SetInitialValue(jobcode);
                    }
                    break;
                // Any job notification resets tt_RateType to 0 and rebuilds the stage list for the
                // job. A stage is picked automatically when there is exactly one stage, or when
                // the job changed, stages exist and employee option 144 is false. It is applied if
                // the job changed or no stage is set yet. For example, a switch from job A to job
                // B with two stages and option 144 false selects B's first stage; with option 144
                // true the stage is cleared to "0".
                case "tt_jobid":
                    // #pickerTimesheet_JobID & #pickerTimesheet_StageID could be nil as tsheets could have existing non-job entries
                    dtModel.SetColumn(0, "tt_RateType", 0);
                    jobID = dtModel.GetColumn(0, "tt_JobID").ToString();
                    stagePicker.dataModel = new StagePickerAdapter(this, null, jobID);
                    if (stagePicker.dataModel.dtModel.Count == 1 || (jobID != previousJobID && stagePicker.dataModel.dtModel.Count > 0 && !(Convert.ToBoolean(Timesheets.CurrentUser.GetEmpprefOption(144)))))
                    {
                        string stageId = stagePicker.dataModel.dtModel.GetKey(0).ToString();
                        if (jobID != previousJobID || Convert.ToInt32(dtModel.GetColumn(0, "tt_StageID".ToString())) == 0)
                        {
                            ColumnChangeNotification("tt_StageID", stageId);
                            stagePicker.SetInitialValue(stageId);
                        }
                    }
                    else if (jobID != previousJobID)
                    {
                        ColumnChangeNotification("tt_StageID", "0");
                        stagePicker.Text.Text = "";
                        stagePicker.SetInitialValue("0");
                    }
                    // The expense type list depends on charge type, job and stage, so a job change
                    // clears the type (zeroing amounts) and rebuilds the list from the updated
                    // columns.
                    if (jobID != previousJobID)
                    {
                        ColumnChangeNotification("ExpenseID", 0);
                        expensePicker.dataModel = new ExpensePickerAdapter(this, null, dtModel.GetColumn(0, "tt_ChargeTypeID").ToString(), dtModel.GetColumn(0, "tt_JobID").ToString(), dtModel.GetColumn(0, "tt_StageID").ToString(), false);
                        expensePicker.Text.Text = "";
                    }
                    // Updated last, so every comparison above uses the job from before this
                    // notification.
                    previousJobID = jobID;
                    break;
                // The type list also depends on charge type. The null check skips this while
                // expensePicker has not been created yet.
                case "tt_chargetypeid":
                    if (expensePicker != null)
                    {
                        ColumnChangeNotification("ExpenseID", 0);
                        expensePicker.dataModel = new ExpensePickerAdapter(this, null, dtModel.GetColumn(0, "tt_ChargeTypeID").ToString(), dtModel.GetColumn(0, "tt_JobID").ToString(), dtModel.GetColumn(0, "tt_StageID").ToString(), false);
                        expensePicker.Text.Text = "";
                    }
                    break;
            }
        }
        private void CheckRateChange()
        {

        }
        /// <summary>
        /// Handles a search result by type name, compared case-sensitively. "clients" rebuilds the
        /// client list and runs the client cascade, which rebuilds and may clear the job. "jobs"
        /// rebuilds the job list for the stored client before running the job cascade. Other types
        /// are ignored.
        /// </summary>
        public void SelectedSearchItem(string SearchType, object Value)
        {
            switch (SearchType)
            {
                case "clients":
                    clientPicker.dataModel = new ClientPickerAdapter(this, null);
                    clientPicker.SetInitialValue(Convert.ToString(Value));
                    ColumnChangeNotification("tt_clientid", Value);
                    break;
                case "jobs":
                    jobPicker.dataModel = new JobPickerAdapter(this, null, dtModel.GetColumn(0, "tt_ClientID").ToString());
                    jobPicker.SetInitialValue(Convert.ToString(Value));
                    ColumnChangeNotification("tt_jobid", Value);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// With model or form changes pending, asks whether to save. Button 1 saves, and the form
        /// closes only if the save succeeds. Any other answer sets backButtonHandled and backs out,
        /// discarding the edits. With nothing pending it backs out directly.
        /// </summary>
        private void CheckUpdatesHaveBeenSaved()
        {
            if (this.dtModel.HasUnsavedChanges == true || this.expenseHasChanges == true)
            {
                MessageDialog Instance = new MessageDialog();
                Instance.Confirmation("You have made changes which you have not saved. Would you like to save these changes ?", "Confirmation required", "YES;", (buttonSelected) =>
                {
                    if (buttonSelected == 1)
                    {
                        UpdateDatabaseAndExit();
                    }
                    else
                    {
                        this.backButtonHandled = true;
                        this.OnBackPressed();
                    }
                }
                );
            }
            else
            {
                this.backButtonHandled = true;
                this.OnBackPressed();
            }
        }
        /// <summary>
        /// Back works in three steps: pop a stacked fragment first, then prompt about unsaved
        /// changes, and only once backButtonHandled is set let the base class close the activity.
        /// </summary>
        public override void OnBackPressed()
        {
            if (this.SupportFragmentManager.BackStackEntryCount > 0)
            {
                this.SupportFragmentManager.PopBackStack();
            }
            else
            {
                if (!this.backButtonHandled)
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
        /// RequestWindowFeature has to come before SetContentView, so the window features are
        /// requested first. The "editoption" extra chooses the model. "newentry" starts with WIP id
        /// 0 and job and charge account "0". "jobentry" takes the job and charge account from the
        /// intent. "wipentry" loads an existing WIP id from the intent for editing.
        /// </summary>
        private void CreateNewEntryView(Bundle bundle)
        {
            RequestWindowFeature(WindowFeatures.CustomTitle | WindowFeatures.ActionBar);
            ActionBar actionBar = this.ActionBar;
            actionBar.NavigationMode = ActionBarNavigationMode.Standard;
            actionBar.SetHomeButtonEnabled(true);
            actionBar.SetDisplayHomeAsUpEnabled(true);
            actionBar.SetIcon(Android.Resource.Color.Transparent);
            switch (this.Intent.GetStringExtra("editoption").ToLower())
            {
                case "newentry":
                    actionBar.Title = "Add Expense";
                    dtModel = new ExpNewEntryView(Timesheets.CurrentUser.TSStaffID, Timesheets.CurrentUser.SelectedTimesheetStartDate, Timesheets.CurrentUser.SelectedTimesheetEndDate,0, "0", "0");
                    break;
                case "jobentry":
                    actionBar.Title = "Add Expense";
                    jobID = this.Intent.GetStringExtra("jobid");
                    jobName = this.Intent.GetStringExtra("jobname");
                    clientName = this.Intent.GetStringExtra("clientname");
                    string chargeAcID = this.Intent.GetStringExtra("chargeacid");
                    dtModel = new ExpNewEntryView(Timesheets.CurrentUser.TSStaffID, Timesheets.CurrentUser.SelectedTimesheetStartDate, Timesheets.CurrentUser.SelectedTimesheetEndDate, 0,jobID, chargeAcID);
                    break;
                case "wipentry":
                    actionBar.Title = "Edit Expense";
                    jobID = this.Intent.GetStringExtra("jobid");
                    jobName = this.Intent.GetStringExtra("jobname");
                    clientName = this.Intent.GetStringExtra("clientname");
                    int thisWIPID = Convert.ToInt32(this.Intent.GetStringExtra("wipid"));
                    dtModel = new ExpNewEntryView(Timesheets.CurrentUser.TSStaffID, Timesheets.CurrentUser.SelectedTimesheetStartDate, Timesheets.CurrentUser.SelectedTimesheetEndDate, thisWIPID, jobID, "0");
                    break;
            }
            this.SetContentView(Resource.Layout.ListEntryView);
            var containerView = (LinearLayout)FindViewById(Resource.Id.defaultView).FindViewById<LinearLayout>(Resource.Id.completeContainer);
            // The switch starts on only when the stored charge type equals CHARGEABLE. Each tap
            // re-applies the client, job and stage rules in SetChargeableOptions.
            txtChargeable = new MyUISwitch("Chargeable", Convert.ToInt32((dtModel.GetColumn(0, "tt_ChargeTypeID"))) == Timesheets.CHARGEABLE);
            txtChargeable.Switch.Click += (sender, e) => SetChargeableOptions();
            // The whole form is built inside this try. An exception is reported through
            // InfoMessage, and widgets after the failing step are not added.
            try
            {
                containerView.AddView(MyUISeparator.Separator());
                // In the Canadian style, a rejection id greater than 0 shows a banner with its
                // description. Its clear button sends "0" through ColumnChangeNotification, which
                // also re-runs SetUpdateableOptions. Errors here are swallowed so the rest of the
                // form is still built.
                if (Timesheets.CurrentUser.CanadianExpensesStyle > 0)
                {
                    try
                    {
                        if (Convert.ToInt32(this.dtModel.GetColumn(0, "tt_WIPRejectionID")) > 0)
                        {
                            expStatusReject = ObraVexApplication.CurrentActivity.LayoutInflater.Inflate(Resource.Layout.ListEntryRejectionView, null);
                            expClearRejectButton = expStatusReject.FindViewById<Button>(Resource.Id.expClearReject);
                            TextView expStatusRejectText = expStatusReject.FindViewById<TextView>(Resource.Id.expRejectDetails);
                            expStatusRejectText.Text = Timesheets.CurrentUser.WIPRejectionDescription(Convert.ToInt32(this.dtModel.GetColumn(0, "tt_WIPRejectionID")));
                            expClearRejectButton.Click += (sender, e) =>
                            {
                                ColumnChangeNotification("tt_WIPRejectionID", "0");
                                expStatusReject.FindViewById<TextView>(Resource.Id.expRejectDetails).Text = "";
                            };
                            containerView.AddView(expStatusReject);
                            containerView.AddView(MyUISeparator.Separator());
                        }
                    }
                    catch { }
                }
                // When non-chargeable entries are disabled the switch is not shown, but it still
                // exists and UpdateDatabaseAndExit still reads its state.
                if (!Timesheets.CurrentUser.DisableNonChargeable)
                {
                    containerView.AddView(txtChargeable.SwitchView);
                    containerView.AddView(MyUISeparator.Separator());
                }
                // Each picker follows the same steps: create it, register the column name it
                // reports under (the Name that ColumnChangeNotification receives), load its
                // starting value from the model, then add its view and a separator.
                datePicker = new myDatePicker("Date", "date");
                datePicker.SetInitialValue(dtModel.EXP.IncurredDate.Date);
                datePicker.RegisterDataChangeNotification("tt_StartDateTime", this.ColumnChangeNotification);
                containerView.AddView(datePicker.pickerView);
                containerView.AddView(MyUISeparator.Separator());
                clientPicker = new myClientPicker("Client", "Clients");
                clientPicker.RegisterDataChangeNotification("tt_ClientID", this.ColumnChangeNotification);
                clientPicker.SetInitialValue(dtModel.GetColumn(0, "tt_ClientID").ToString());
                containerView.AddView(clientPicker.pickerView);
                containerView.AddView(MyUISeparator.Separator());
                jobPicker = new myJobPicker("Job", "Jobs", dtModel.GetColumn(0, "tt_ClientID").ToString());
                jobPicker.RegisterDataChangeNotification("tt_JobID", this.ColumnChangeNotification);
                jobPicker.SetInitialValue(dtModel.GetColumn(0, "tt_JobID").ToString());
                containerView.AddView(jobPicker.pickerView);
                containerView.AddView(MyUISeparator.Separator());
                // Seeded with the stored job, so the first job notification resets the stage and
                // expense type only if the job actually differs.
                previousJobID = dtModel.GetColumn(0, "tt_JobID").ToString();
                // The stage picker is always created and initialised, because later code reads and
                // locks it, but it is added to the layout only when employee option 14 is true.
                stagePicker = new myStagePicker("Stage", this.jobID);
                stagePicker.RegisterDataChangeNotification("tt_StageID", this.ColumnChangeNotification);
                stagePicker.SetInitialValue(dtModel.GetColumn(0, "tt_StageID").ToString());
                if (Convert.ToBoolean(Timesheets.CurrentUser.GetEmpprefOption(14)))
                {
                    containerView.AddView(stagePicker.pickerView);
                    containerView.AddView(MyUISeparator.Separator());
                }
                // The type list is filtered by the stored charge type, job and stage, the same
                // arguments later used to rebuild ExpensePickerAdapter.
                expensePicker = new myExpensePicker("Type", dtModel.GetColumn(0, "tt_ChargeTypeID").ToString(), dtModel.GetColumn(0, "tt_JobID").ToString(), dtModel.GetColumn(0, "tt_StageID").ToString(), false);
                expensePicker.RegisterDataChangeNotification("ExpenseID", this.ColumnChangeNotification);
                expensePicker.SetInitialValue(dtModel.GetColumn(0, "ExpenseID").ToString());
                containerView.AddView(expensePicker.pickerView);
                containerView.AddView(MyUISeparator.Separator());

                countryPicker = new myCountryPicker("Country");
                countryPicker.RegisterDataChangeNotification("CountryID", this.ColumnChangeNotification);
                countryPicker.SetInitialValue(dtModel.EXP.CountryID.ToString());
                // With one country or none, the picker is configured but not shown.
                if (countryPicker.dataModel.dtModel.Count > 1) //Only show picker if there is more than one country to pick from
                {
                    containerView.AddView(countryPicker.pickerView);
                    containerView.AddView(MyUISeparator.Separator());
                }
                referencePicker = new myTextPicker("Reference", 12);
                referencePicker.RegisterDataChangeNotification("Reference", this.ColumnChangeNotification);
                referencePicker.SetInitialValue(dtModel.EXP.Reference.ToString());
                containerView.AddView(referencePicker.pickerView);
                containerView.AddView(MyUISeparator.Separator());
                // Units, rate and amount pickers are all created. Units and rate are placed in
                // expUnitView and amount in expAmountView, both are added, and
                // SetExpenseAmountView keeps exactly one of them visible.
                unitsPicker = new myDecimalPicker("Units");
                unitsPicker.RegisterDataChangeNotification("tt_units", this.ColumnChangeNotification);
                unitsPicker.SetInitialValue(Convert.ToDecimal(dtModel.GetColumn(0, "tt_units")));
                ratePicker = new myDecimalPicker("Rate");
                ratePicker.RegisterDataChangeNotification("tt_rate", this.ColumnChangeNotification);
                ratePicker.SetInitialValue(Convert.ToDecimal(dtModel.GetColumn(0, "tt_rate")));
                amountPicker = new myDecimalPicker("Amount");
                amountPicker.RegisterDataChangeNotification("amount", this.ColumnChangeNotification);
                amountPicker.SetInitialValue(dtModel.EXP.ExpenseRate);

                // Create container for Units/Rate and Amount input.  containerview will only display one depending on the expense type selected.
                this.expUnitView = ObraVexApplication.CurrentActivity.LayoutInflater.Inflate(Resource.Layout.ExpUnitView, null);
                expUnitView.FindViewById<LinearLayout>(Resource.Id.expUnits).AddView(unitsPicker.pickerView);
                expUnitView.FindViewById<LinearLayout>(Resource.Id.expRate).AddView(ratePicker.pickerView);
                this.expAmountView = new LinearLayout(this);
                expAmountView.AddView(amountPicker.pickerView);

                containerView.AddView(expUnitView);
                containerView.AddView(expAmountView);
                containerView.AddView(MyUISeparator.Separator());
                // Repaid is shown read-only with its arrow visible. Its starting text uses three
                // decimals and is then replaced by the home-currency format in
                // SetExpenseAmountView.
                repaidPicker = new myNotifyOnSelectPicker("Repaid");
                repaidPicker.RegisterDataChangeNotification("repaid", this.ColumnChangeNotification);
                repaidPicker.SetInitialValue(Timesheets.DecimalHoursToString(dtModel.EXP.CurrencyAmount, String.Empty, 3));
                repaidPicker.pickerView.FindViewById<ImageView>(Resource.Id.pickerArrow).Visibility = ViewStates.Visible;
                repaidPicker.ReadOnly = true;
                containerView.AddView(repaidPicker.pickerView);
                containerView.AddView(MyUISeparator.Separator());
                txtComments = new myCommentsPicker("Notes");
                txtComments.RegisterDataChangeNotification("tt_Detail", this.ColumnChangeNotification);
                txtComments.SetInitialValue(dtModel.GetColumn(0, "tt_Detail").ToString());
                containerView.AddView(txtComments.pickerView);
                containerView.AddView(MyUISeparator.Separator());
                receiptView = ObraVexApplication.CurrentActivity.LayoutInflater.Inflate(Resource.Layout.ExpReceiptView, null);
                TextView tagsLabel = receiptView.FindViewById<TextView>(Resource.Id.expRCTitleLabel);
                tagsLabel.Text = "Receipt";
                // The receipt label width is scaled by the entry label factor when it exceeds 1;
                // for example, a width of 90 with factor 1.5 becomes 135.
                if (Timesheets.androidEntryLabelScalingFactor > 1f)
                {
                    TextView tv = receiptView.FindViewById<TextView>(Resource.Id.expRCTitleLabel);
                    LinearLayout.LayoutParams lp = new LinearLayout.LayoutParams(Convert.ToInt32(tv.LayoutParameters.Width * Timesheets.androidEntryLabelScalingFactor), tv.LayoutParameters.Height);
                    tv.LayoutParameters = lp;
                }
                containerView.AddView(receiptView);
                containerView.AddView(MyUISeparator.Separator());
                // receiptButton is reused for four buttons in turn. Select and camera are hidden
                // on read-only entries, delete is hidden when there is no receipt file or the
                // entry is read-only, and show is hidden only when there is no file. The field
                // ends up holding the show button.
                receiptButton = receiptView.FindViewById<ImageButton>(Resource.Id.expRCTakeButton);
                receiptButton.Enabled = true;
                if (Timesheets.CurrentEntryIsReadOnly)
                {
                    receiptButton.Visibility = ViewStates.Invisible;
                }
                else
                {
                    receiptButton.Visibility = ViewStates.Visible;
                }
                receiptButton.Click += (sender, e) => SelectAPicture();
                receiptButton = receiptView.FindViewById<ImageButton>(Resource.Id.expRCTakeButtonCam);
                receiptButton.Enabled = true;
                if (Timesheets.CurrentEntryIsReadOnly)
                {
                    receiptButton.Visibility = ViewStates.Invisible;
                }
                else
                {
                    receiptButton.Visibility = ViewStates.Visible;
                }
                receiptButton.Click += (sender, e) => TakeAPicture();
                receiptButton = receiptView.FindViewById<ImageButton>(Resource.Id.expRCDeleteButton);
                receiptButton.Enabled = true;
                if (String.IsNullOrEmpty(dtModel.EXP.ReceiptFile) || Timesheets.CurrentEntryIsReadOnly)
                {
                    receiptButton.Visibility = ViewStates.Invisible;
                }
                else
                {
                    receiptButton.Visibility = ViewStates.Visible;
                }
                receiptButton.Click += (sender, e) => this.RemoveAttachment();
                receiptButton = receiptView.FindViewById<ImageButton>(Resource.Id.expRCShowButton);
                receiptButton.Enabled = true;
                if (String.IsNullOrEmpty(dtModel.EXP.ReceiptFile))
                {
                    receiptButton.Visibility = ViewStates.Invisible;
                }
                else
                {
                    receiptButton.Visibility = ViewStates.Visible;
                }
                receiptButton.Click += (sender, e) => SetReceiptImage(false);
                // In the Canadian style, a read-only approval status row shows the description of
                // tt_WIPStatusID. A failure here is swallowed so the form still completes.
                if (Timesheets.CurrentUser.CanadianExpensesStyle > 0)
                {
                    try
                    {
                        approvalStatus = new myTextPicker("Appr. Status");
                        approvalStatus.RegisterDataChangeNotification("tt_WIPStatusID", this.ColumnChangeNotification);
                        approvalStatus.SetInitialValue(Timesheets.CurrentUser.WIPStatusDescription(Convert.ToInt32(this.dtModel.GetColumn(0, "tt_WIPStatusID"))));
                        approvalStatus.ReadOnly = true;
                        containerView.AddView(approvalStatus.pickerView);
                        containerView.AddView(MyUISeparator.Separator());
                    }
                    catch { }
                }
                // SetChargeableOptions runs first because for a non-chargeable entry it may clear
                // client, job and stage through notifications. SetUpdateableOptions then applies
                // read-only rules, and SetExpenseAmountView shows the right amount fields.
                // expenseHasChanges is reset last because these calls mark the entry changed.
                SetChargeableOptions();
                SetUpdateableOptions();
                SetExpenseAmountView();
                expenseHasChanges = false;

            }
            catch (Exception x)
            {
                PELNELINGlobal.InfoMessage(x.ToString());
            }
        }
        /// <summary>
        /// Hides both amount layouts and then shows one. Unit-rate types show units (three
        /// decimals) and a rate formatted with the expense's "formatUnitRateUsing" pattern. Other
        /// types show the amount formatted with "formatExpenseCurrencyUsing". The display text is
        /// set after SetInitialValue, so it replaces the picker's own text.
        /// </summary>
        private void SetExpenseAmountView()
        {
            this.expUnitView.Visibility = ViewStates.Gone;
            this.expAmountView.Visibility = ViewStates.Gone;
            if (dtModel.EXP.IsUnitRate)
            {
                this.expUnitView.Visibility = ViewStates.Visible;
                this.unitsPicker.SetInitialValue(dtModel.EXP.Units);
                this.unitsPicker.Text.Text = Timesheets.DecimalHoursToString(dtModel.EXP.Units, String.Empty, 3);
                this.ratePicker.SetInitialValue(dtModel.EXP.ExpenseRate);
                this.ratePicker.Text.Text = string.Format(dtModel.EXP["formatUnitRateUsing"], dtModel.EXP.ExpenseRate);
            }
            else
            {
                this.amountPicker.pickerView.Visibility = ViewStates.Gone;
                this.expAmountView.Visibility = ViewStates.Visible;
                this.amountPicker.SetInitialValue(dtModel.EXP.ExpenseRate);
                this.amountPicker.Text.Text = string.Format(dtModel.EXP["formatExpenseCurrencyUsing"], dtModel.EXP.ExpenseRate);
                this.amountPicker.pickerView.Visibility = ViewStates.Visible;
            }
            // Repaid is redrawn on every call, with the home-currency pattern, whichever amount
            // layout is shown.
            this.repaidPicker.Text.Text = string.Format(dtModel.EXP["formatHomeCurrencyUsing"], dtModel.EXP.CurrencyAmount);

            // The amount view is redrawn after expense type changes, so the rules that depend on
            // whether a type is chosen are re-applied here.
            this.SetDependantUpdateableOptions();
        }
        /// <summary>
        /// Switched on, it makes sure the charge type is CHARGEABLE and unlocks client, job and
        /// stage. Switched off, it sets NON_CHARGEABLE if needed and clears client, job and stage
        /// to "0" through notifications. That clears the job and stage, resets the expense type and
        /// zeroes the amounts, and the three pickers are then blanked and locked.
        /// </summary>
        private void SetChargeableOptions()
        {
            if (txtChargeable.On)
            {
                if (Convert.ToInt32(dtModel.GetColumn(0, "tt_ChargeTypeID")) != Timesheets.CHARGEABLE)
                {
                    this.ColumnChangeNotification("tt_ChargeTypeID", Timesheets.CHARGEABLE);
                }
                this.clientPicker.ReadOnly = false;
                this.jobPicker.ReadOnly = false;
                this.stagePicker.ReadOnly = false;
            }
            else
            {
                if (Convert.ToInt32(dtModel.GetColumn(0, "tt_ChargeTypeID")) != Timesheets.NON_CHARGEABLE)
                {
                    this.ColumnChangeNotification("tt_ChargeTypeID", Timesheets.NON_CHARGEABLE);
                    this.ColumnChangeNotification("tt_ClientID", "0");
                    this.ColumnChangeNotification("tt_JobID", "0");
                    this.ColumnChangeNotification("tt_StageID", "0");

                }
                this.clientPicker.Text.Text = "";
                this.clientPicker.ReadOnly = true;
                this.jobPicker.Text.Text = "";
                this.jobPicker.ReadOnly = true;
                this.stagePicker.Text.Text = "";
                this.stagePicker.ReadOnly = true;
            }
        }
        /// <summary>
        /// A read-only entry disables the switch and locks every picker. Otherwise everything is
        /// unlocked, except that repaid follows the model's AllowRepaidEdit and rate follows the
        /// expense's EditUnitRate, and then the type-dependent rules are applied. The null checks
        /// let this run even if CreateNewEntryView stopped before creating every picker.
        /// </summary>
        private void SetUpdateableOptions()
        {
            if (Timesheets.CurrentEntryIsReadOnly)
            {
                if (this.txtChargeable != null)
                {
                    this.txtChargeable.Enabled = false;
                }
                if (this.clientPicker != null)
                {
                    this.clientPicker.ReadOnly = true;
                }
                if (this.jobPicker != null)
                {
                    this.jobPicker.ReadOnly = true;
                }
                if (this.datePicker != null)
                {
                    this.datePicker.ReadOnly = true;
                }
                if (this.stagePicker != null)
                {
                    this.stagePicker.ReadOnly = true;
                }
                if (this.expensePicker != null)
                {
                    this.expensePicker.ReadOnly = true;
                }
                if (this.countryPicker != null)
                {
                    this.countryPicker.ReadOnly = true;
                }
                if (this.referencePicker != null)
                {
                    this.referencePicker.ReadOnly = true;
                }
                if (this.unitsPicker != null)
                {
                    this.unitsPicker.ReadOnly = true;
                }
                if (this.repaidPicker != null)
                {
                    this.repaidPicker.ReadOnly = true;
                }
                if (this.txtComments != null)
                {
                    this.txtComments.ReadOnly = true;
                }
                if (this.ratePicker != null)
                {
                    this.ratePicker.ReadOnly = true;
                }
                if (this.amountPicker != null)
                {
                    this.amountPicker.ReadOnly = true;
                }
            }
            else
            {
                if (this.txtChargeable != null)
                {
                    this.txtChargeable.Enabled = true;
                }
                if (this.clientPicker != null)
                {
                    this.clientPicker.ReadOnly = false;
                }
                if (this.jobPicker != null)
                {
                    this.jobPicker.ReadOnly = false;
                }
                if (this.datePicker != null)
                {
                    this.datePicker.ReadOnly = false;
                }
                if (this.stagePicker != null)
                {
                    this.stagePicker.ReadOnly = false;
                }
                if (this.expensePicker != null)
                {
                    this.expensePicker.ReadOnly = false;
                }
                if (this.countryPicker != null)
                {
                    this.countryPicker.ReadOnly = false;
                }
                if (this.referencePicker != null)
                {
                    this.referencePicker.ReadOnly = false;
                }
                if (this.unitsPicker != null)
                {
                    this.unitsPicker.ReadOnly = false;
                }
                if (this.repaidPicker != null)
                {
                    this.repaidPicker.ReadOnly = !this.dtModel.AllowRepaidEdit;
                }
                if (this.txtComments != null)
                {
                    this.txtComments.ReadOnly = false;
                }
                if (this.ratePicker != null)
                {
                    this.ratePicker.ReadOnly = !this.dtModel.EXP.EditUnitRate;
                }
                if (this.amountPicker != null)
                {
                    this.amountPicker.ReadOnly = false;
                }
                this.SetDependantUpdateableOptions();
            }
        }
        /// <summary>
        /// For an editable entry, the fields below the type unlock only once an expense type is
        /// chosen (ExpenseID greater than 0), again with repaid and rate following their model
        /// flags. With no type they are locked, and when setResponder is true the focus moves to
        /// the type picker.
        /// </summary>
        private void SetDependantUpdateableOptions(bool setResponder = false)
        {
            if (!Timesheets.CurrentEntryIsReadOnly)
            {
                if (this.dtModel.EXP.ExpenseID > 0)
                {
                    if (this.countryPicker != null)
                    {
                        this.countryPicker.ReadOnly = false;
                    }
                    if (this.referencePicker != null)
                    {
                        this.referencePicker.ReadOnly = false;
                    }
                    if (this.unitsPicker != null)
                    {
                        this.unitsPicker.ReadOnly = false;
                    }
                    if (this.repaidPicker != null)
                    {
                        this.repaidPicker.ReadOnly = !this.dtModel.AllowRepaidEdit;
                    }
                    if (this.txtComments != null)
                    {
                        this.txtComments.ReadOnly = false;
                    }
                    if (this.ratePicker != null)
                    {
                        this.ratePicker.ReadOnly = !this.dtModel.EXP.EditUnitRate;
                    }
                    if (this.amountPicker != null)
                    {
                        this.amountPicker.ReadOnly = false;
                    }
                }
                else
                {
                    if (this.countryPicker != null)
                    {
                        this.countryPicker.ReadOnly = true;
                    }
                    if (this.referencePicker != null)
                    {
                        this.referencePicker.ReadOnly = true;
                    }
                    if (this.unitsPicker != null)
                    {
                        this.unitsPicker.ReadOnly = true;
                    }
                    if (this.repaidPicker != null)
                    {
                        this.repaidPicker.ReadOnly = true;
                    }
                    if (this.txtComments != null)
                    {
                        this.txtComments.ReadOnly = true;
                    }
                    if (this.ratePicker != null)
                    {
                        this.ratePicker.ReadOnly = true;
                    }
                    if (this.amountPicker != null)
                    {
                        this.amountPicker.ReadOnly = true;
                    }
                    if (setResponder)
                    {
                        this.expensePicker.Text.Focusable = true;
                        this.expensePicker.Text.FocusableInTouchMode = true;
                        this.expensePicker.Text.RequestFocus();
                    }
                }
            }
        }
        //  Receipt Functions
        public void RemoveAttachment()
        {
            dtModel.RemoveAttachment(dtModel.EXP.ReceiptFile);
            ColumnChangeNotification("receiptfile", "");
            receiptButton = receiptView.FindViewById<ImageButton>(Resource.Id.expRCDeleteButton);
            receiptButton.Visibility = ViewStates.Invisible;
            receiptButton = receiptView.FindViewById<ImageButton>(Resource.Id.expRCShowButton);
            receiptButton.Visibility = ViewStates.Invisible;
        }
        /// <summary>
        /// Pushes the receipt fragment in camera mode, then shows the delete and show buttons as
        /// soon as the fragment is pushed. Errors are reported through InfoMessage.
        /// </summary>
        public void TakeAPicture()
        {
            try
            {
                ProcessReceiptFunction("TakeAPicture");
                receiptButton = receiptView.FindViewById<ImageButton>(Resource.Id.expRCDeleteButton);
                receiptButton.Visibility = ViewStates.Visible;
                receiptButton = receiptView.FindViewById<ImageButton>(Resource.Id.expRCShowButton);
                receiptButton.Visibility = ViewStates.Visible;
            }
            catch (Exception ex)
            {
                PELNELINGlobal.InfoMessage(string.Format("Error using camera: " + ex.Message
                                              , new object[] { }));
            }
        }
        /// <summary>
        /// Same as TakeAPicture but opens the fragment in picture-selection mode, without the error
        /// handling.
        /// </summary>
        public void SelectAPicture()
        {
            ProcessReceiptFunction("SelectAPicture");
            receiptButton = receiptView.FindViewById<ImageButton>(Resource.Id.expRCDeleteButton);
            receiptButton.Visibility = ViewStates.Visible;
            receiptButton = receiptView.FindViewById<ImageButton>(Resource.Id.expRCShowButton);
            receiptButton.Visibility = ViewStates.Visible;

        }
        /// <summary>
        /// Does nothing without a receipt file. Otherwise it shows the show button, shows delete
        /// unless the entry is read-only, and pushes the fragment in "showAPicture" mode. Errors
        /// from the push are swallowed.
        /// </summary>
        public void SetReceiptImage(bool SelectedFromCamera)
        {
            if (!string.IsNullOrEmpty(dtModel.EXP.ReceiptFile))
            {
                receiptButton = receiptView.FindViewById<ImageButton>(Resource.Id.expRCShowButton);
                receiptButton.Visibility = ViewStates.Visible;

                receiptButton = receiptView.FindViewById<ImageButton>(Resource.Id.expRCDeleteButton);
                if (Timesheets.CurrentEntryIsReadOnly)
                {
                    receiptButton.Visibility = ViewStates.Invisible;
                }
                else
                {
                    receiptButton.Visibility = ViewStates.Visible;
                }
                try
                {
                    ProcessReceiptFunction("showAPicture");
                }
                catch (Exception ex)
                {

                }

            }
        }
        /// <summary>
        /// The function name and dtModel are handed to ReceiptFileFragment. It replaces the
        /// container and goes on the back stack, so Back pops it through OnBackPressed and returns
        /// to the form.
        /// </summary>
        public void ProcessReceiptFunction(string function)
        {
            ReceiptFileFragment vrf = new ReceiptFileFragment(function, this.dtModel);
            SupportFragmentManager.BeginTransaction().Replace(Resource.Id.container, vrf).AddToBackStack(null).Commit();
        }

    }
}
