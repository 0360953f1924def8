/*
 * Builds and runs the Android screen for adding or editing one expense entry. CreateNewEntryView
 * picks the mode from the "editoption" intent extra, creates an ExpNewEntryView model, then stacks
 * picker rows into entryLayout, each registered to report edits to ColumnChangeNotification. That
 * callback writes the value to row 0 of the model or to its EXP expense object, then cascades
 * dependent changes: a new client rebuilds the job list, and a new job rebuilds the stage and
 * expense lists. SetExpenseAmountView and the SetUpdateableOptions pair then recompute which rows
 * are visible and editable. Search, per-diem, repaid, multi-level type, map and receipt screens
 * are pushed as fragments into fragment_container with AddToBackStack, and OnBackPressed pops
 * those before anything else. Leaving goes through UpdateDatabaseAndExit, which saves, or
 * CheckUpdatesHaveBeenSaved, which asks first; both set backButtonHandled before calling
 * OnBackPressed again, so the second pass closes the activity.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.Icu.Text;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Text;
using Android.Views;
using Android.Widget;

using GarraLix.Services;
using GarraLix.ViewModels;

using BelreTor.Fragments;
using BelreTor.Helpers;

namespace BelreTor
{
	/// <summary>
	/// Declaring orientation and screen-size changes tells Android not to recreate the activity on
	/// rotation. The built form, the dtModel instance and any pushed fragments stay as they are,
	/// and OnCreate does not run again.
	/// </summary>
	[Activity(Label = "ExpEntryV2ViewActivity", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]

	public class ExpEntryV2ViewActivity : FragmentActivity
    {
        /// <summary>
        /// ColumnChangeNotification sets this for every notification except the navigation ones
        /// (searchcontroller and notifyonselect). It is cleared at the end of CreateNewEntryView so
        /// values written while building the form don't count. CheckUpdatesHaveBeenSaved prompts
        /// when this or dtModel.HasUnsavedChanges is true.
        /// </summary>
        private Boolean expenseHasChanges = false;
        /// <summary>
        /// Time of the last accepted tap for the notifyonselect rows and the map icon. It starts at
        /// construction time, so a tap within the first second after the activity is created is
        /// ignored.
        /// </summary>
        private DateTime lastClickTime = DateTime.Now;
        /// <summary>
        /// Debounce window in milliseconds. Example: after an accepted tap at 0 ms, a second tap at
        /// 400 ms is dropped because 400 &lt; 1000. A tap at 1200 ms opens its screen and becomes
        /// the new reference time.
        /// </summary>
        private long lastClickThreshold = 1000; //1000 millisecs

        /// <summary>
        /// While this is false and no fragment is on the back stack, OnBackPressed runs the
        /// unsaved-changes check instead of closing. It is set to true just before a deliberate
        /// second OnBackPressed call, so that call reaches base.OnBackPressed. Nothing sets it back
        /// to false.
        /// </summary>
        private Boolean backButtonHandled = false;

        /// <summary>
        /// Cancel and Done labels in the custom action bar view, assigned in OnCreateOptionsMenu.
        /// </summary>
        private TextView miBackButton;
        private TextView miRightButton;

		/// <summary>
		/// The entry being edited. Row 0 holds the tt_ columns read and written through
		/// GetColumn/SetColumn, and its EXP object holds the expense fields. It is created in
		/// CreateNewEntryView, and the other methods use it without a null check.
		/// </summary>
		private ExpNewEntryView dtModel;

        private Single rowHeight = 50;
		private Single labelWidth = 90;
		private Single labelMargin = 15;

        private Single switchTopMargin = 10;
        private Single HeaderRowHeight = 70;
        private Single lineThickness = 0.5F;
        private Single lineMargin = 15;
        private Single lineWidth = 1000;

        /// <summary>
        /// Created only when the user has multi-level expense analysis on. In that case it is the
        /// visible Type row, and expensePicker stays off screen as the list and text source.
        /// </summary>
        private myNotifyOnSelectPicker expenseMultiLevelPicker;

        /// <summary>
        /// Both GL dimension pickers stay null unless ShowGLDimensionsInExpenseApproval is set,
        /// which is why the editability methods test them before use.
        /// </summary>
        private myAnalysisPicker glDimension1Picker;
        private myAnalysisPicker glDimension2Picker;
        private myAnalysisPicker expenseAnalysisPicker;

        /// <summary>
        /// The Chargeable switch. It is built even when its row is hidden, because
        /// UpdateDatabaseAndExit and SetChargeableOptions read its On state.
        /// </summary>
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
        private View expAmountView;
        private View receiptsPicker;
        private ImageButton receiptButton;
        private View receiptView;
        private View expStatusReject;
        private Button expClearRejectButton;
        private Boolean selectPictureAfterTakingPhoto = true;
        private myTextPicker approvalStatus;

        /// <summary>
        /// Set when a SearchViewFragment is pushed. The next tt_clientid or tt_jobid notification
        /// consumes it and rebuilds the client adapter or re-seeds the job picker, so the item
        /// found by the search is present in the picker's list.
        /// </summary>
        private Boolean searchRefreshRequired = false;

        

		private Boolean txtCommentsIsActive = false;

        /// <summary>
        /// Job of the entry. It is first taken from the intent for jobentry and wipentry, then
        /// refreshed from the tt_JobID column on each job notification.
        /// </summary>
        private string jobID;
        /// <summary>
        /// Job before the current change. ColumnChangeNotification compares it with jobID to tell a
        /// real job switch from a repeat notification for the same job. It is updated only after
        /// the stage and expense cascade has run.
        /// </summary>
        private string previousJobID;
        private string jobName;
        private string clientName;
        private DateTime currentDate;

        protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

            CreateNewEntryView(bundle);
		}

		/// <summary>
		/// Registers this activity in ObraVexApplication.CurrentActivity on every start; the
		/// SearchView lookup in ColumnChangeNotification goes through that reference. A load error
		/// kept by the model is shown once the screen is visible, but messages of one character or
		/// less are not shown.
		/// </summary>
		protected override void OnStart()
		{
			base.OnStart();

            ObraVexApplication.CurrentActivity = this;

            if (dtModel.LastErrorMessage.Length > 1)
            {
                MessageDialog msgBox = new MessageDialog();
                msgBox.Show(dtModel.LastErrorMessage, "Timesheet Entry Errors");
            }
		}

		/// <summary>
		/// Builds the custom action bar with Cancel, the title and Done. Returning false while a
		/// fragment sits on the back stack keeps this activity's menu from being shown over that
		/// fragment.
		/// </summary>
		public override bool OnCreateOptionsMenu(IMenu menu)
		{
            if (SupportFragmentManager.BackStackEntryCount > 0) { return false; }  //Don't show the action bar if we are overlapping another fragment

            bool result = base.OnCreateOptionsMenu(menu);

            var action = this.ActionBar;

            action.SetDisplayOptions(ActionBarDisplayOptions.ShowCustom | ActionBarDisplayOptions.ShowHome, ActionBarDisplayOptions.ShowCustom | ActionBarDisplayOptions.ShowHome);
            action.SetCustomView(Resource.Layout.FrameTitleAndActions);

            miBackButton = action.CustomView.FindViewById<TextView>(Resource.Id.textLeft);
            // Cancel goes through OnBackPressed rather than closing directly, so it gets the same
            // unsaved-changes prompt as the hardware back button.
            miBackButton.Text = "Cancel";
            miBackButton.Click += (c, e) => {
                ((Activity)this).OnBackPressed();
            };

            TextView miTitle = action.CustomView.FindViewById<TextView>(Resource.Id.textTitle);
            // The title is the "Add Expense" or "Edit Expense" text set in CreateNewEntryView.
            miTitle.Text = action.Title;

            miRightButton = action.CustomView.FindViewById<TextView>(Resource.Id.textRight);
            // Done saves, and it closes the screen only if the save succeeds.
            miRightButton.Text = "Done";
            miRightButton.Click += (c, e) => {
                UpdateDatabaseAndExit();
            };

            return result;
		}

        /// <summary>
        /// Handles the up arrow the same way as Cancel. While a fragment is on the back stack
        /// nothing is handled here and false is returned.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (SupportFragmentManager.BackStackEntryCount > 0) { return false; }  //Don't show the action bar if we are overlapping another fragment

            bool result = base.OnOptionsItemSelected(item);

            if (item.ItemId == Android.Resource.Id.Home)
            {
                ((Activity)this).OnBackPressed();
                result = true;
            }
            else if (item.GroupId == 1)
            {
                // Menu items in group 1 are matched by id; id 1 saves the entry.
                switch (item.ItemId)
                {
                    case 1: //Save
                        UpdateDatabaseAndExit();
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Writes the charge type from the switch straight into the column with SetColumn, so
        /// unlike a notification it does not reset the expense type, then saves. SaveData returns
        /// the number of records written. A result below 1 shows the model's error text and keeps
        /// the screen open.
        /// </summary>
        public void UpdateDatabaseAndExit()
        {
            if (txtChargeable.On == true)
            {
                dtModel.SetColumn(0, "tt_ChargeTypeID", Timesheets.CHARGEABLE); // Chargeable
            }
            else
            {
                dtModel.SetColumn(0, "tt_ChargeTypeID", Timesheets.NON_CHARGEABLE); // Non-Chargeable
            }


            int savedRecords = dtModel.SaveData();
            if (savedRecords < 1)
            {
                MessageDialog msgBox = new MessageDialog();
                msgBox.Show(dtModel.LastErrorMessage, "Expense Entry Errors");
                return;
            }

            // Marking the back press as handled makes the next OnBackPressed close the activity
            // without asking again, unless a fragment is still on the back stack, in which case
            // that fragment is popped.
            backButtonHandled = true;
            ((Activity)this).OnBackPressed();
        }

        /// <summary>
        /// Single callback for every picker, search and sub-screen. The first switch, matched on
        /// the lowercased name, stores the value and may open a fragment. The second switch
        /// cascades to dependent columns, often by calling this method again. Example: choosing a
        /// client with exactly one job stores tt_ClientID and rebuilds the job list, which then has
        /// one entry; this method is called with tt_JobID and that job's key, which picks the stage
        /// and rebuilds the expense list. Early returns skip both the second switch and the change
        /// flag.
        /// </summary>
        public void ColumnChangeNotification(string Name, object Value)
        {
            // Navigation notifications clear this, so opening a search or sub-screen does not
            // count as an edit.
            Boolean setExpenseHasChanges = true;

            switch (Name.ToLower())
            {
                case "tt_tsday":
                    // The value is a day offset from the selected timesheet's start date; for
                    // example, 2 stores the start date plus two days.
                    dtModel.SetColumn(0, Name, Timesheets.CurrentUser.SelectedTimesheetStartDate.AddDays(Convert.ToInt32(Value)));
                    break;
                // A negative stage id is stored as 0, so this path never writes a stage below
                // zero.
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
                case "tt_jobid":
                    dtModel.SetColumn(0, Name, Value);
                    dtModel.SetColumn(0, "tsx_job_no", Value); // NOTE : Added this so stages can be shown for cached jobs which will not have a client id attribute

                    // Makes the new job's client the entry's client when the current client is
                    // empty, "0" or different, or when a search has just returned. The job list is
                    // then rebuilt for that client so the chosen job can be displayed. If the
                    // lookup finds no client, the current client is left as it is.
                    string currClient = dtModel.GetColumn(0, "tt_ClientID").ToString();
                    if ((searchRefreshRequired == true) || ((currClient == null) || (currClient.Length < 1) || (currClient == "0") || (currClient != Timesheets.CurrentUser.GetJobClient(Convert.ToString(Value)))))
                    {
                        currClient = Timesheets.CurrentUser.GetJobClient(Convert.ToString(Value));
                        if ((currClient != null) && (currClient.Length > 0) && (currClient != "0"))
                        {
                            dtModel.SetColumn(0, "tt_ClientID", currClient);
                            clientPicker.SetInitialValue(currClient);

                            jobPicker.dataModel = new JobPickerAdapter(this, null, Convert.ToString(currClient));
                        }

                        // After a search, the job picker is re-seeded from the stored column so
                        // the result shows in the rebuilt list. The flag is cleared so only one
                        // notification consumes it.
                        if (searchRefreshRequired == true)
                        {
                            searchRefreshRequired = false;

                            jobPicker.SetInitialValue(dtModel.GetColumn(0, "tt_JobID").ToString());
                        }
                    }
                    // Lets the expense object react to the job. This runs for every job
                    // notification, including a repeat of the same job.
                    dtModel.EXP.ChangeJobs();
                    break;
                // The value names the search to open. A job search needs a client: with none
                // chosen, a warning is shown and nothing opens. An "amount" request opens the
                // per-diem screen instead, titled with the expense type text and reporting back as
                // tt_rate.
                case "searchcontroller":
                    setExpenseHasChanges = false;

                    string vClientID = "";
                    Boolean bSearchHandled = false;

                    if (Convert.ToString(Value).ToLower() == "jobs")
                    {
                        vClientID = dtModel.GetColumn(0, "tt_ClientID").ToString();

                        if ((vClientID == null) || (vClientID.Length < 1) || (vClientID == "0"))
                        {
                            MessageDialog msgBox = new MessageDialog();
                            msgBox.Show("You must select a client first", "Search Form Warning");
                            bSearchHandled = true;
                        }
                    }
                    else if (Convert.ToString(Value).ToLower() == "amount")
                    {
                        Title = expensePicker.Text.Text;
                        var frag = new ExpPerDiemViewFragment(dtModel.EXP, new ExpPerDiemViewFragment.NotifyChanges(ColumnChangeNotification), "tt_rate");
                        SupportFragmentManager.BeginTransaction().Replace(Resource.Id.fragment_container, frag).AddToBackStack(null).Commit();
                        bSearchHandled = true;
                    }

                    // A handled request returns here, so no search screen is pushed and the second
                    // switch does not run.
                    if (bSearchHandled == true)
                    {
                        return;
                    }

                    // A fragment already registered under the SearchView tag stops a second search
                    // screen from being stacked on top of it.
                    if (ObraVexApplication.CurrentActivity.SupportFragmentManager.FindFragmentByTag("SearchView") != null)
                    {
                        return;
                    }

                    // The flag is set before the fragment is pushed, so the notification that
                    // comes back from the search rebuilds the client or job list first. vClientID
                    // is empty unless this is a job search.
                    searchRefreshRequired = true;
                    var searchViewFragment = new SearchViewFragment(Value.ToString(), new SearchViewFragment.NotifyChanges(ColumnChangeNotification), vClientID);
                    SupportFragmentManager.BeginTransaction().Replace(Resource.Id.fragment_container, searchViewFragment).AddToBackStack(null).Commit();

                    break;
                // Only the calendar date is kept; any time of day in the value is dropped.
                case "tt_startdatetime":
                    dtModel.EXP.IncurredDate = Convert.ToDateTime(Value).Date;
                    break;
                // A new expense type, from the plain picker or from the multi-level screen. The
                // units or the rate are zeroed through this same method, chosen by IsUnitRate.
                // That test reads the old type, because ExpenseID has not been replaced yet.
                case "expenseid":
                case "multilevelexpenseid":
                    if (dtModel.EXP.IsUnitRate == true)
                    {
                        ColumnChangeNotification("tt_units", 0);
                    }
                    else
                    {
                        ColumnChangeNotification("tt_rate", 0);
                    }

                    // The three amount pickers are reset directly as well, since only one of units
                    // or rate was zeroed above.
                    unitsPicker.SetInitialValue(0);
                    ratePicker.SetInitialValue(0);
                    amountPicker.SetInitialValue(0);

                    dtModel.EXP.CurrencyAmount = 0;
                    // The new id is stored only after the resets. The analysis item is cleared
                    // because it belongs to the previous type's analysis list.
                    dtModel.EXP.ExpenseID = Convert.ToInt32(Value);
                    dtModel.EXP.ExpenseAnalysisItemID = 0;

                    if (expenseAnalysisPicker != null)
                    {
                        expenseAnalysisPicker.Text.Text = "";
                    }

                    // SetExpenseAmountView switches to the layout of the new type: units and rate,
                    // or a single amount.
                    SetExpenseAmountView();
                    // On the multi-level path, the hidden expensePicker is seeded with the new id
                    // to get its display text, which is copied to the visible Type row. The
                    // country row is re-read from the model.
                    if (Name.ToLower() == "multilevelexpenseid")
                    {
                        expensePicker.SetInitialValue(dtModel.EXP.ExpenseID.ToString());
                        expenseMultiLevelPicker.SetInitialValue(expensePicker.Text.Text);
                        countryPicker.SetInitialValue(dtModel.EXP.CountryID.ToString());
                    }
                    break;
                // The Amount row edits EXP.ExpenseRate, the same field the Rate row uses. Which of
                // the two rows is visible depends on IsUnitRate.
                case "amount":
                    dtModel.EXP.ExpenseRate = Convert.ToDecimal(Value);
                    SetExpenseAmountView();
                    break;
                case "tt_units":
                    dtModel.EXP.Units = Convert.ToDecimal(Value);
                    SetExpenseAmountView();
                    break;
                case "tt_rate":
                    dtModel.EXP.ExpenseRate = Convert.ToDecimal(Value);
                    SetExpenseAmountView();
                    break;
                // The repaid screen's result is stored as EXP.CurrencyAmount and shown, formatted,
                // in the Repaid row.
                case "repaid":
                    dtModel.EXP.CurrencyAmount = Convert.ToDecimal(Value);
                    SetExpenseAmountView();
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
                // References are limited to 12 characters, matching the picker's own limit; a
                // 15-character value keeps its first 12. A null value becomes an empty string
                // through Convert.ToString. The picker is re-seeded so it shows the stored,
                // possibly shortened, text.
                case "reference":
                    string refText = Convert.ToString(Value);
                    if (!String.IsNullOrEmpty(refText) && refText.Length > 12)
                    {
                        dtModel.EXP.Reference = refText.Substring(0, 12);
                    }
                    else
                    {
                        dtModel.EXP.Reference = refText;
                    }
                    referencePicker.SetInitialValue(dtModel.EXP.Reference.ToString());
                    break;

                // After a search, the client adapter is rebuilt so the found client is in the
                // picker's list before the value is stored and shown.
                case "tt_clientid":
                    if (searchRefreshRequired == true)
                    {
                        searchRefreshRequired = false;

                        clientPicker.dataModel = new ClientPickerAdapter(this, null);
                    }
                    dtModel.SetColumn(0, Name, Value);
                    clientPicker.SetInitialValue(dtModel.GetColumn(0, "tt_ClientID").ToString());
                    break;

                // Debounced by lastClickThreshold. The value "repaid" opens the repaid screen on
                // the expense object. The value "type" opens the multi-level screen with the full
                // expense list from expensePicker, which reports the choice back as
                // MultiLevelExpenseID. Other values open nothing.
                case "notifyonselect":
                    DateTime currClickTime = DateTime.Now;
                    TimeSpan ts = (currClickTime - lastClickTime);
                    if (ts.TotalMilliseconds < lastClickThreshold)
                    {
                        break;
                    }
                    lastClickTime = currClickTime;

                    setExpenseHasChanges = false;

                    if (Convert.ToString(Value).ToLower() == "repaid")
                    {
                        var repaidFragment = new ExpRepaidViewFragment(dtModel.EXP);
                        SupportFragmentManager.BeginTransaction().Replace(Resource.Id.fragment_container, repaidFragment).AddToBackStack(null).Commit();
                    }
                    else if (Convert.ToString(Value).ToLower() == "type")
                    {
                        var frag = new ExpMultiAnalysisViewFragment(dtModel, expensePicker.dataModel.dtModel, new ExpMultiAnalysisViewFragment.NotifyChanges(ColumnChangeNotification), "MultiLevelExpenseID");
                        SupportFragmentManager.BeginTransaction().Replace(Resource.Id.fragment_container, frag).AddToBackStack(null).Commit();
                    }
                    break;

                // After the rejection id changes, editability is recomputed so the form follows
                // the entry's new state.
                case "tt_wiprejectionid": //NOTE : Added to clear the rejection notes
                    dtModel.SetColumn(0, Name, Value);
                    SetUpdateableOptions();
                    break;

                case "expenseanalysisitemid":
                    dtModel.EXP.ExpenseAnalysisItemID = Convert.ToInt32(Value);
                    break;

                case "gl_dimension1id":
                    dtModel.EXP.GL_Dimension1ID = Convert.ToInt32(Value);
                    break;

                case "gl_dimension2id":
                    dtModel.EXP.GL_Dimension2ID = Convert.ToInt32(Value);
                    break;

                // Any other name, such as tt_ChargeTypeID, tt_ChargeAcID or tt_WIPStatusID, is
                // written to row 0 unchanged.
                default:
                    dtModel.SetColumn(0, Name, Value);
                    break;
            }

            if (setExpenseHasChanges == true)
            {
                expenseHasChanges = true;
            }

            // Second pass for columns whose change invalidates others. It runs after the value has
            // been stored, so the lookups below read the new value.
            switch (Name.ToLower())
            {
                // A new client makes the job list stale, so the list is rebuilt for that client. A
                // job already shown is cleared to 0 together with its charge account. When the
                // client has exactly one job, that job is selected and the method returns.
                case "tt_clientid":
                    jobPicker.dataModel = new JobPickerAdapter(this, null, Convert.ToString(Value));
                    if (!string.IsNullOrEmpty(jobPicker.Text.Text))
                    {
                        ColumnChangeNotification("tt_JobID", 0);
                        jobPicker.Text.Text = "";
                        jobPicker.SetInitialValue("0");
                        ColumnChangeNotification("tt_ChargeAcID", 0);
                    }

                    // When current client has only 1 job then set it automatically
                    var strClientId1 = Convert.ToString(Value);
                    // Empty, missing or "0" client ids skip the single-job selection.
                    if (strClientId1 != null && strClientId1.Length > 0 && strClientId1 != "0")
                        if (jobPicker.dataModel.dtModel.Count == 1)
                        {
                            var key = jobPicker.dataModel.dtModel.GetKey(0).ToString();
                            ColumnChangeNotification("tt_JobID", key);
                            jobPicker.SetInitialValue(key);
                            return;
                        }

                    break;
                // Resets the rate type and rebuilds the stage list for the stored job. The first
                // stage is picked automatically when the job has exactly one stage, or when the
                // job has just changed, has stages, and employee preference option 144 is false.
                // An unchanged job with a stage already set is not overwritten. Example: switching
                // from job A to job B with stages S1 and S2 selects S1 when option 144 is false,
                // and clears the stage to 0 when it is true.
                case "tt_jobid":
                    dtModel.SetColumn(0, "tt_RateType", 0);

                    jobID = dtModel.GetColumn(0, "tt_JobID").ToString();
                    stagePicker.dataModel = new StagePickerAdapter(this, null, jobID);
                    // Added condition to set stage if new stage has been added for the job.
                    if (stagePicker.dataModel.dtModel.Count == 1 || (jobID != previousJobID && stagePicker.dataModel.dtModel.Count > 0 && !Convert.ToBoolean(Timesheets.CurrentUser.GetEmpprefOption(144))))
                    {
                        var stageID = stagePicker.dataModel.dtModel.GetKey(0).ToString();

                        if (jobID != previousJobID || Convert.ToInt32(dtModel.GetColumn(0, "tt_StageID".ToString())) == 0)
                        {
                            ColumnChangeNotification("tt_StageID", stageID);
                            stagePicker.SetInitialValue(stageID);
                        }
                    }
                    else if (jobID != previousJobID)
                    {
                        ColumnChangeNotification("tt_StageID", "0");
                        stagePicker.Text.Text = "";
                        stagePicker.SetInitialValue("0");
                    }

                    // The expense list depends on charge type, job and stage. On a real job
                    // switch, the type is reset to 0 and the list is rebuilt with the stage just
                    // chosen above.
                    if (jobID != previousJobID)
                    {
                        ColumnChangeNotification("ExpenseID", 0);
                        expensePicker.dataModel = new ExpensePickerAdapter(this, null, dtModel.GetColumn(0, "tt_ChargeTypeID").ToString(), dtModel.GetColumn(0, "tt_JobID").ToString(), dtModel.GetColumn(0, "tt_StageID").ToString(), false);
                        expensePicker.Text.Text = "";
                    }

                    // Updated last, so every comparison above saw the job from before this change.
                    previousJobID = jobID;

                    break;
                // A charge-type change also invalidates the expense list. The null check covers a
                // notification that arrives before the expense picker has been built.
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
        /// Applies a value chosen on a search screen. The adapter is rebuilt first so the chosen
        /// client, or a job of the stored client, is in the list; the picker is seeded for display;
        /// and the value is then routed through ColumnChangeNotification. Search types other than
        /// exactly "clients" and "jobs" are ignored.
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
            }
        }

        /// <summary>
        /// Asks before discarding edits when the model reports unsaved changes or the form set
        /// expenseHasChanges. Button 1 saves, and the screen closes only if that save succeeds. Any
        /// other answer marks the back press as handled and leaves without saving.
        /// </summary>
        private void CheckUpdatesHaveBeenSaved()
        {
            if (dtModel.HasUnsavedChanges == true || expenseHasChanges == true)
            {
                MessageDialog msgBox = new MessageDialog();
                msgBox.Confirmation("You have made changes which you have not saved. Would you like to save these changes ?", "Confirmation required", "YES;",
                    (buttonSelected) =>
                {
                    if (buttonSelected == 1) // Yes
                    {
                        UpdateDatabaseAndExit();
                    }
                    else // No
                    {
                        backButtonHandled = true;
                        ((Activity)this).OnBackPressed();
                    }
                });
            }
            else
            {
                backButtonHandled = true;
                ((Activity)this).OnBackPressed();
            }
        }

        /// <summary>
        /// Back first unwinds pushed fragments, one per press. With none left, the first press runs
        /// the unsaved-changes check, and a press made after backButtonHandled is set closes the
        /// activity.
        /// </summary>
        public override void OnBackPressed()
        {
            if (SupportFragmentManager.BackStackEntryCount > 0)
            {
                SupportFragmentManager.PopBackStack();
            }
            else
            {
                if (backButtonHandled == false) // Allow the hardware back button to be handled by te Done button code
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
        /// Builds the form, and the order matters. The window feature is requested before
        /// SetContentView, and the model is created before any picker reads it. The pickers must
        /// exist before SetChargeableOptions, SetUpdateableOptions and SetExpenseAmountView touch
        /// them, and expenseHasChanges is cleared last.
        /// </summary>
        private void CreateNewEntryView(Bundle bundle)
        {
            // Android accepts window feature requests only before content is set, so this must
            // stay ahead of SetContentView.
            RequestWindowFeature((WindowFeatures)15);

            ActionBar action = this.ActionBar;
            action.NavigationMode = ActionBarNavigationMode.Standard;

            action.SetHomeButtonEnabled(true);
            action.SetDisplayHomeAsUpEnabled(true);
            action.SetIcon(Android.Resource.Color.Transparent);

            // Only newentry, jobentry and wipentry are handled. Each creates dtModel, which every
            // later step uses.
            string editOption = Intent.GetStringExtra("editoption").ToLower();

            switch (editOption)
            {
                case "newentry":
                    action.Title = "Add Expense";
                    // A blank entry for the selected timesheet period: no existing record (id 0),
                    // job "0" and charge account "0".
                    dtModel = new ExpNewEntryView(Timesheets.CurrentUser.TSStaffID, Timesheets.CurrentUser.SelectedTimesheetStartDate, Timesheets.CurrentUser.SelectedTimesheetEndDate, 0, "0", "0");
                    break;
                // Pre-fills the job and charge account passed in by the caller.
                case "jobentry":
                    action.Title = "Add Expense";
                    jobID = Intent.GetStringExtra("jobid") as string;
                    jobName = Intent.GetStringExtra("jobname") as string;
                    clientName = Intent.GetStringExtra("clientname") as string;
                    string chargeAcID = Intent.GetStringExtra("chargeacid");
                    dtModel = new ExpNewEntryView(Timesheets.CurrentUser.TSStaffID, Timesheets.CurrentUser.SelectedTimesheetStartDate, Timesheets.CurrentUser.SelectedTimesheetEndDate, 0, jobID, chargeAcID);
                    break;
                // Loads an existing record by its id. Convert.ToInt32 turns a missing wipid extra
                // into 0.
                case "wipentry":
                    action.Title = "Edit Expense";
                    jobID = Intent.GetStringExtra("jobid") as string;
                    jobName = Intent.GetStringExtra("jobname") as string;
                    clientName = Intent.GetStringExtra("clientname") as string;

                    var wipid = Convert.ToInt32(Intent.GetStringExtra("wipid"));
                    dtModel = new ExpNewEntryView(Timesheets.CurrentUser.TSStaffID, Timesheets.CurrentUser.SelectedTimesheetStartDate, Timesheets.CurrentUser.SelectedTimesheetEndDate, wipid, jobID, "0");
                    break;
            }

            SetContentView(Resource.Layout.ExpenseLayout);

            LinearLayout entryLayout = FindViewById(Resource.Id.formView).FindViewById<LinearLayout>(Resource.Id.entryLayout);

            // The switch starts on only when the stored charge type equals Timesheets.CHARGEABLE.
            // Tapping it re-applies SetChargeableOptions.
            txtChargeable = new MyUISwitch("Chargeable", Convert.ToInt32(dtModel.GetColumn(0, "tt_ChargeTypeID")) == Timesheets.CHARGEABLE);
            txtChargeable.Switch.Click += (c, e) =>
            {
                SetChargeableOptions();
            };
            
            // Any exception while building is passed to PELNELINGlobal.InfoMessage, and rows added
            // before it stay on screen.
            try
            {
                entryLayout.AddView(MyUISeparator.Separator());

                // Rejection notes are shown only for the Canadian expense style with a rejection
                // id above 0. Errors in this block are swallowed so the rest of the form still
                // builds.
                if (Timesheets.CurrentUser.CanadianExpensesStyle > 0)
                {
                    try
                    {
                        if (Convert.ToInt32(dtModel.GetColumn(0, "tt_WIPRejectionID")) > 0)
                        {
                            expStatusReject = ((Activity)ObraVexApplication.CurrentActivity).LayoutInflater.Inflate(Resource.Layout.frameRejectionItem, null);
                            expClearRejectButton = expStatusReject.FindViewById<Button>(Resource.Id.expClearRejectButton);
                            TextView expRejectNotes = expStatusReject.FindViewById<TextView>(Resource.Id.expRejectNotes);
                            expRejectNotes.Text = Timesheets.CurrentUser.WIPRejectionDescription(Convert.ToInt32(dtModel.GetColumn(0, "tt_WIPRejectionID")));
                            
                            // The clear button stores rejection id "0" through
                            // ColumnChangeNotification, which recomputes editability, and then
                            // blanks the notes text.
                            expClearRejectButton.Click += (c, e) =>
                            {
                                ColumnChangeNotification("tt_WIPRejectionID", "0");
                                expRejectNotes.Text = "";
                            };

                            entryLayout.AddView(expStatusReject);
                            entryLayout.AddView(MyUISeparator.Separator());
                        }
                    }
                    catch (Exception crashCheck)
                    {

                    }
                }

                // The Chargeable row is hidden when non-chargeable entries are disabled, but the
                // switch object still decides the charge type.
                if (!Timesheets.CurrentUser.DisableNonChargeable)
                {
                    entryLayout.AddView(txtChargeable.SwitchView);
                    entryLayout.AddView(MyUISeparator.Separator());
                }

                // Each picker follows the same order: create it, register the column name that
                // ColumnChangeNotification will receive, seed the current value, then add its view
                // and a separator. The order of the AddView calls is the on-screen order.
                datePicker = new myDatePicker("Date", "date");
                datePicker.SetInitialValue(dtModel.EXP.IncurredDate.Date);
                // Date changes are reported as tt_StartDateTime and land in EXP.IncurredDate.
                datePicker.RegisterDataChangeNotification("tt_StartDateTime", new BaseChangeNotification.NotifyChanges(this.ColumnChangeNotification));
                entryLayout.AddView(datePicker.pickerView);
                entryLayout.AddView(MyUISeparator.Separator());

                clientPicker = new myClientPicker("Client", "Clients");
                clientPicker.RegisterDataChangeNotification("tt_ClientID", new BaseChangeNotification.NotifyChanges(this.ColumnChangeNotification));
                clientPicker.SetInitialValue(dtModel.GetColumn(0, "tt_ClientID").ToString());
                entryLayout.AddView(clientPicker.pickerView);
                entryLayout.AddView(MyUISeparator.Separator());

                // The job list is filtered by the stored client id.
                jobPicker = new myJobPicker("Job", "Jobs", dtModel.GetColumn(0, "tt_ClientID").ToString());
                jobPicker.RegisterDataChangeNotification("tt_JobID", new BaseChangeNotification.NotifyChanges(this.ColumnChangeNotification));
                jobPicker.SetInitialValue(dtModel.GetColumn(0, "tt_JobID").ToString());
                entryLayout.AddView(jobPicker.pickerView);
                entryLayout.AddView(MyUISeparator.Separator());

                // Seeded with the loaded job, so a notification for that same job is not treated
                // as a switch and keeps the loaded stage and expense type.
                previousJobID = dtModel.GetColumn(0, "tt_JobID").ToString();

                // Built from the jobID field, which is set only for jobentry and wipentry. The row
                // is added only when employee preference option 14 is true, but the picker exists
                // either way for the cascade and editability code.
                stagePicker = new myStagePicker("Stage", jobID);
                stagePicker.RegisterDataChangeNotification("tt_StageID", new BaseChangeNotification.NotifyChanges(this.ColumnChangeNotification));
                stagePicker.SetInitialValue(dtModel.GetColumn(0, "tt_StageID").ToString());
                if (Convert.ToBoolean(Timesheets.CurrentUser.GetEmpprefOption(14)))
                {
                    entryLayout.AddView(stagePicker.pickerView);
                    entryLayout.AddView(MyUISeparator.Separator());
                }

                // With multi-level analysis, expensePicker is built but neither registered nor
                // added. The visible Type row is a read-only notify-on-select row seeded with
                // expensePicker's text. Without multi-level analysis, expensePicker itself is the
                // registered, visible Type row.
                if (Timesheets.CurrentUser.UseMultiLevelExpenseAnalysis)
                {
                    expensePicker = new myExpensePicker("Type", dtModel.GetColumn(0, "tt_ChargeTypeID").ToString(), dtModel.GetColumn(0, "tt_JobID").ToString(), dtModel.GetColumn(0, "tt_StageID").ToString(), false);
                    expensePicker.SetInitialValue(dtModel.GetColumn(0, "ExpenseID").ToString());

                    expenseMultiLevelPicker = new myNotifyOnSelectPicker("Type");
                    expenseMultiLevelPicker.RegisterDataChangeNotification("ExpenseID", new BaseChangeNotification.NotifyChanges(this.ColumnChangeNotification));
                    expenseMultiLevelPicker.SetInitialValue(expensePicker.Text.Text);

                    var expIcon = expenseMultiLevelPicker.pickerView.FindViewById<ImageView>(Resource.Id.expNVGIconView);
                    expIcon.Visibility = ViewStates.Visible;

                    expenseMultiLevelPicker.ReadOnly = true;
                    entryLayout.AddView(expenseMultiLevelPicker.pickerView);
                    entryLayout.AddView(MyUISeparator.Separator());
                }
                else
                {
                    expensePicker = new myExpensePicker("Type", dtModel.GetColumn(0, "tt_ChargeTypeID").ToString(), dtModel.GetColumn(0, "tt_JobID").ToString(), dtModel.GetColumn(0, "tt_StageID").ToString(), false);
                    expensePicker.RegisterDataChangeNotification("ExpenseID", new BaseChangeNotification.NotifyChanges(this.ColumnChangeNotification));
                    expensePicker.SetInitialValue(dtModel.GetColumn(0, "ExpenseID").ToString());
                    entryLayout.AddView(expensePicker.pickerView);
                    entryLayout.AddView(MyUISeparator.Separator());
                }

                // The country row is shown only when there is more than one country to choose
                // from.
                countryPicker = new myCountryPicker("Country");
                countryPicker.RegisterDataChangeNotification("CountryID", new BaseChangeNotification.NotifyChanges(this.ColumnChangeNotification));
                countryPicker.SetInitialValue(dtModel.EXP.CountryID.ToString());

                if (countryPicker.dataModel.dtModel.Count > 1)
                {
                    entryLayout.AddView(countryPicker.pickerView);
                    entryLayout.AddView(MyUISeparator.Separator());
                }

                // 12 is the same limit ColumnChangeNotification enforces when it stores a
                // reference.
                referencePicker = new myTextPicker("Reference", 12);
                referencePicker.RegisterDataChangeNotification("Reference", new BaseChangeNotification.NotifyChanges(this.ColumnChangeNotification));
                referencePicker.SetInitialValue(dtModel.EXP.Reference.ToString());
                entryLayout.AddView(referencePicker.pickerView);
                entryLayout.AddView(MyUISeparator.Separator());

                // Added for every entry, then hidden by SetExpenseAmountView unless the expense
                // type has an analysis (ExpenseAnalysisID above 0).
                expenseAnalysisPicker = new myAnalysisPicker("ExpAnalysis", "ExpenseAnalysis", dtModel.EXP.ExpenseAnalysisID);
                expenseAnalysisPicker.RegisterDataChangeNotification("ExpenseAnalysisItemID", new BaseChangeNotification.NotifyChanges(this.ColumnChangeNotification));
                expenseAnalysisPicker.SetInitialValue(dtModel.EXP.ExpenseAnalysisItemID.ToString());
                entryLayout.AddView(expenseAnalysisPicker.pickerView);
                entryLayout.AddView(MyUISeparator.Separator());

                // Units and Rate share the frameExpUnit row used for unit-rate expenses; Amount is
                // the single row for other expenses. SetExpenseAmountView shows one of the two.
                unitsPicker = new myDecimalPicker("Units");
                unitsPicker.RegisterDataChangeNotification("tt_units", new BaseChangeNotification.NotifyChanges(this.ColumnChangeNotification));
                unitsPicker.SetInitialValue(Convert.ToDecimal(dtModel.GetColumn(0, "tt_units")));

                ratePicker = new myDecimalPicker("Rate");
                ratePicker.RegisterDataChangeNotification("tt_rate", new BaseChangeNotification.NotifyChanges(this.ColumnChangeNotification));
                ratePicker.SetInitialValue(Convert.ToDecimal(dtModel.GetColumn(0, "tt_rate")));

                // Amount is seeded from EXP.ExpenseRate, the same field its notification writes.
                amountPicker = new myDecimalPicker("Amount");
                amountPicker.RegisterDataChangeNotification("amount", new BaseChangeNotification.NotifyChanges(this.ColumnChangeNotification));
                amountPicker.SetInitialValue(dtModel.EXP.ExpenseRate);

                expUnitView = ((Activity)ObraVexApplication.CurrentActivity).LayoutInflater.Inflate(Resource.Layout.frameExpUnit, null);
                LinearLayout expunitView = expUnitView.FindViewById<LinearLayout>(Resource.Id.expunitview);
                expunitView.AddView(unitsPicker.pickerView);

                LinearLayout expunitrateView = expUnitView.FindViewById<LinearLayout>(Resource.Id.expunitrateview);
                expunitrateView.AddView(ratePicker.pickerView);
                entryLayout.AddView(expUnitView);

                entryLayout.AddView(amountPicker.pickerView);
                entryLayout.AddView(MyUISeparator.Separator());

                // The Repaid row is read-only; its value comes back from the repaid screen opened
                // through the notifyonselect path.
                repaidPicker = new myNotifyOnSelectPicker("Repaid");
                repaidPicker.RegisterDataChangeNotification("repaid", new BaseChangeNotification.NotifyChanges(this.ColumnChangeNotification));
                repaidPicker.SetInitialValue(Timesheets.DecimalHoursToString(dtModel.EXP.CurrencyAmount, "", 3));
                
                var icon = repaidPicker.pickerView.FindViewById<ImageView>(Resource.Id.expNVGIconView);
                icon.Visibility = ViewStates.Visible;

                repaidPicker.ReadOnly = true;
                entryLayout.AddView(repaidPicker.pickerView);
                entryLayout.AddView(MyUISeparator.Separator());

                txtComments = new myCommentsPicker("Notes");
                txtComments.RegisterDataChangeNotification("tt_Detail", new BaseChangeNotification.NotifyChanges(this.ColumnChangeNotification));
                txtComments.SetInitialValue(dtModel.GetColumn(0, "tt_Detail").ToString());
                entryLayout.AddView(txtComments.pickerView);
                entryLayout.AddView(MyUISeparator.Separator());

                // The receipt header holds the select, take, clear and view buttons. All four are
                // looked up through the shared receiptButton field, which ends up holding the view
                // button. Invisible keeps each button's space in the header.
                receiptView = ((Activity)ObraVexApplication.CurrentActivity).LayoutInflater.Inflate(Resource.Layout.frameExpenseReceiptHeader, null);
                TextView receiptTitle = receiptView.FindViewById<TextView>(Resource.Id.expPhotoHeader);
                receiptTitle.Text = "Receipt";

                entryLayout.AddView(receiptView);
                entryLayout.AddView(MyUISeparator.Separator());

                receiptButton = receiptView.FindViewById<ImageButton>(Resource.Id.selectPictureIconView);
                receiptButton.Enabled = true;
                // Adding a receipt is hidden for read-only entries.
                if (Timesheets.CurrentEntryIsReadOnly == true)
                {
                    receiptButton.Visibility = ViewStates.Invisible;
                }
                else
                {
                    receiptButton.Visibility = ViewStates.Visible;
                }
                receiptButton.Click += (c, e) =>
                {
                    SelectAPicture();
                };

                receiptButton = receiptView.FindViewById<ImageButton>(Resource.Id.takePictureIconView);
                receiptButton.Enabled = true;

                if (Timesheets.CurrentEntryIsReadOnly == true)
                {
                    receiptButton.Visibility = ViewStates.Invisible;
                }
                else
                {
                    receiptButton.Visibility = ViewStates.Visible;
                }
                receiptButton.Click += (c, e) =>
                {
                    TakeAPicture();
                };
                
                receiptButton = receiptView.FindViewById<ImageButton>(Resource.Id.clearPictureIconView);
                receiptButton.Enabled = true;

                // Clear is shown only when a receipt file exists and the entry is editable.
                if (String.IsNullOrEmpty(dtModel.EXP.ReceiptFile) || Timesheets.CurrentEntryIsReadOnly == true)
                {
                    receiptButton.Visibility = ViewStates.Invisible;
                }
                else
                {
                    receiptButton.Visibility = ViewStates.Visible;
                }
                receiptButton.Click += (c, e) =>
                {
                    RemoveAttachment();
                };

                // View is shown whenever a receipt file exists, whether or not the entry is
                // read-only.
                receiptButton = receiptView.FindViewById<ImageButton>(Resource.Id.receiptImageView);
                receiptButton.Enabled = true;
                if (String.IsNullOrEmpty(dtModel.EXP.ReceiptFile))
                {
                    receiptButton.Visibility = ViewStates.Invisible;
                }
                else
                {
                    receiptButton.Visibility = ViewStates.Visible;
                }
                receiptButton.Click += (c, e) =>
                {
                    SetReceiptImage(false);
                };

                // The approval status is display-only and shown only for the Canadian expense
                // style. Errors in this block are swallowed.
                if (Timesheets.CurrentUser.CanadianExpensesStyle > 0)
                {
                    try
                    {
                        approvalStatus = new myTextPicker("Appr. Status");
                        approvalStatus.RegisterDataChangeNotification("tt_WIPStatusID", new BaseChangeNotification.NotifyChanges(this.ColumnChangeNotification));
                        approvalStatus.SetInitialValue(Timesheets.CurrentUser.WIPStatusDescription(Convert.ToInt32(dtModel.GetColumn(0, "tt_WIPStatusID"))));
                        approvalStatus.ReadOnly = true;
                        entryLayout.AddView(approvalStatus.pickerView);
                        entryLayout.AddView(MyUISeparator.Separator());
                    }
                    catch (Exception crashCheck)
                    {
                    }
                }

                // The GL dimension 1 and 2 rows appear only when the user's
                // ShowGLDimensionsInExpenseApproval setting is on.
                if (Timesheets.CurrentUser.ShowGLDimensionsInExpenseApproval)
                {
                    glDimension1Picker = new myAnalysisPicker("GL Dimension1", "GlDimension", 1);
                    glDimension1Picker.RegisterDataChangeNotification("GL_Dimension1ID", new BaseChangeNotification.NotifyChanges(this.ColumnChangeNotification));
                    glDimension1Picker.SetInitialValue(dtModel.EXP.GL_Dimension1ID.ToString());
                    entryLayout.AddView(glDimension1Picker.pickerView);
                    entryLayout.AddView(MyUISeparator.Separator());

                    glDimension2Picker = new myAnalysisPicker("GL Dimension2", "GlDimension", 2);
                    glDimension2Picker.RegisterDataChangeNotification("GL_Dimension2ID", new BaseChangeNotification.NotifyChanges(this.ColumnChangeNotification));
                    glDimension2Picker.SetInitialValue(dtModel.EXP.GL_Dimension2ID.ToString());
                    entryLayout.AddView(glDimension2Picker.pickerView);
                    entryLayout.AddView(MyUISeparator.Separator());
                }

                // The switch was seeded from the stored charge type, so SetChargeableOptions
                // normally only sets read-only states here. SetUpdateableOptions then applies the
                // entry's read-only state, and SetExpenseAmountView shows the amount layout for
                // the current expense type.
                SetChargeableOptions();
                SetUpdateableOptions();
                SetExpenseAmountView();

                // Cleared after setup so values written while building the form are not reported
                // as unsaved edits.
                expenseHasChanges = false;
            }
            catch (Exception ex)
            {
                PELNELINGlobal.InfoMessage(ex.ToString());
            }
        }

        /// <summary>
        /// Recomputes the amount section from the current expense type. Everything is hidden first;
        /// then either the Units/Rate row or the Amount row is shown and refilled from EXP, and the
        /// analysis row is shown when the type has one. Finally the Repaid text is refreshed and
        /// the dependent rows are locked or unlocked. It runs after every amount, units, rate,
        /// repaid or type change.
        /// </summary>
        private void SetExpenseAmountView()
        {
            expUnitView.Visibility = ViewStates.Gone;
            amountPicker.pickerView.Visibility = ViewStates.Gone;
            if (expenseAnalysisPicker != null)
            {
                expenseAnalysisPicker.pickerView.Visibility = ViewStates.Gone;
            }

            if (dtModel.EXP.IsUnitRate == true)
            {
                expUnitView.Visibility = ViewStates.Visible;
                unitsPicker.SetInitialValue(dtModel.EXP.Units);
                // The text is set after SetInitialValue so the row shows the formatted value
                // instead of the raw number. The rate uses the expense object's
                // formatUnitRateUsing format.
                unitsPicker.Text.Text = Timesheets.DecimalHoursToString(dtModel.EXP.Units, "", 3);
                ratePicker.SetInitialValue(dtModel.EXP.ExpenseRate);
                ratePicker.Text.Text = string.Format(dtModel.EXP["formatUnitRateUsing"], dtModel.EXP.ExpenseRate);
                var mapicon = expUnitView.FindViewById<ImageView>(Resource.Id.sameAsUnitRateMapIcon);
                mapicon.Visibility = ViewStates.Gone;

                // For map-based expenses, the map icon opens MapExpenseViewFragment, which reports
                // its result as tt_units. Its taps are debounced like the notify-on-select rows.
                if (dtModel.EXP.UseMaps == true)
                {
                    mapicon.Visibility = ViewStates.Visible;
                    mapicon.Click += (c, e) =>
                    {
                        DateTime currClickTime = DateTime.Now;
                        TimeSpan ts = (currClickTime - lastClickTime);
                        if (ts.TotalMilliseconds >= lastClickThreshold)
                        {
                            lastClickTime = currClickTime;
                            var mapFragment = new MapExpenseViewFragment(dtModel.EXP, new MapExpenseViewFragment.NotifyChanges(ColumnChangeNotification), "tt_units");
                            SupportFragmentManager.BeginTransaction().Replace(Resource.Id.fragment_container, mapFragment).AddToBackStack(null).Commit();
                        }
                    };
                }
            }
            else
            {
                // The single amount is EXP.ExpenseRate, shown in the expense's own currency
                // format.
                amountPicker.SetInitialValue(dtModel.EXP.ExpenseRate);
                amountPicker.Text.Text = String.Format(dtModel.EXP["formatExpenseCurrencyUsing"], dtModel.EXP.ExpenseRate);
                amountPicker.AutoSearch = false;
                // Per-diem amounts turn on AutoSearch, show the navigation icon on the Amount row
                // and make the Rate row read-only.
                if (dtModel.EXP.PerDiemExpense == true)
                {
                    amountPicker.AutoSearch = true;
                    
                    var icon = amountPicker.pickerView.FindViewById<ImageView>(Resource.Id.expNVGIconView);
                    icon.Visibility = ViewStates.Visible;

                    amountPicker.ReadOnly = false;
                    ratePicker.ReadOnly = true;
                }

                amountPicker.pickerView.Visibility = ViewStates.Visible;
            }

            // The analysis list is rebuilt for the type's analysis, and the analysis name replaces
            // the row label.
            if (dtModel.EXP.ExpenseAnalysisID > 0)
            {
                expenseAnalysisPicker.dataModel.dtModel = new ExpAnalysisPickerView("ExpenseAnalysis", dtModel.EXP.ExpenseAnalysisID);
                expenseAnalysisPicker.SetInitialValue(dtModel.EXP.ExpenseAnalysisItemID.ToString());

                expenseAnalysisPicker.pickerView.FindViewById<TextView>(Resource.Id.entryTextLabel).Text = expenseAnalysisPicker.dataModel.dtModel.AnalysisName;
                expenseAnalysisPicker.mappedLabel = expenseAnalysisPicker.dataModel.dtModel.AnalysisName;
                expenseAnalysisPicker.pickerView.Visibility = ViewStates.Visible;
            }

            // Repaid is shown in the home currency format taken from the expense object.
            repaidPicker.Text.Text = string.Format(dtModel.EXP["formatHomeCurrencyUsing"], dtModel.EXP.CurrencyAmount);
            SetDependantUpdateableOptions(false);
        }

        /// <summary>
        /// Applies the Chargeable switch. When on, it makes sure the charge type is chargeable,
        /// which rebuilds the expense list, and unlocks client, job and stage. When off, it
        /// switches a still-chargeable type to non-chargeable and clears client, job and stage to
        /// "0" through ColumnChangeNotification, each with its own cascade; the three rows are then
        /// blanked and locked.
        /// </summary>
        private void SetChargeableOptions()
        {
            if (txtChargeable.On == true)
            {
                if (Convert.ToInt32(dtModel.GetColumn(0, "tt_ChargeTypeID")) != Timesheets.CHARGEABLE)
                {
                    ColumnChangeNotification("tt_ChargeTypeID", Timesheets.CHARGEABLE);
                }

                clientPicker.ReadOnly = false;
                jobPicker.ReadOnly = false;
                stagePicker.ReadOnly = false;
            }
            else
            {
                // Comparing with the stored value means a switch that is already off does not
                // clear the client, job and stage a second time.
                if (Convert.ToInt32(dtModel.GetColumn(0, "tt_ChargeTypeID")) != Timesheets.NON_CHARGEABLE)
                {
                    ColumnChangeNotification("tt_ChargeTypeID", Timesheets.NON_CHARGEABLE);
                    ColumnChangeNotification("tt_ClientID", "0");
                    ColumnChangeNotification("tt_JobID", "0");
                    ColumnChangeNotification("tt_StageID", "0");
                }

                clientPicker.Text.Text = "";
                clientPicker.ReadOnly = true;

                jobPicker.Text.Text = "";
                jobPicker.ReadOnly = true;

                stagePicker.Text.Text = "";
                stagePicker.ReadOnly = true;
            }
        }

        /// <summary>
        /// Sets every row's editability. A read-only entry locks all rows and the switch. Otherwise
        /// rows are unlocked, except that country follows PerDiemExpense, repaid follows
        /// AllowRepaidEdit and rate follows EditUnitRate. The final SetDependantUpdateableOptions
        /// call then re-locks the rows that need an expense type when none is chosen. The null
        /// checks cover optional pickers.
        /// </summary>
        private void SetUpdateableOptions()
        {
            if (Timesheets.CurrentEntryIsReadOnly == true)
            {
                if (txtChargeable != null)
                {
                    txtChargeable.Enabled = false;
                }
                if (clientPicker != null)
                {
                    clientPicker.ReadOnly = true;
                }
                if (jobPicker != null)
                {
                    jobPicker.ReadOnly = true;
                }
                if (datePicker != null)
                {
                    datePicker.ReadOnly = true;
                }
                if (stagePicker != null)
                {
                    stagePicker.ReadOnly = true;
                }
                if (expensePicker != null)
                {
                    expensePicker.ReadOnly = true;
                }
                if (countryPicker != null)
                {
                    countryPicker.ReadOnly = true;
                }
                if (referencePicker != null)
                {
                    referencePicker.ReadOnly = true;
                }
                if (unitsPicker != null)
                {
                    unitsPicker.ReadOnly = true;
                }
                if (repaidPicker != null)
                {
                    repaidPicker.ReadOnly = true;
                }
                if (txtComments != null)
                {
                    txtComments.ReadOnly = true;
                }
                if (ratePicker != null)
                {
                    ratePicker.ReadOnly = true;
                }
                if (amountPicker != null)
                {
                    amountPicker.ReadOnly = true;
                }


                if (glDimension1Picker != null)
                {
                    glDimension1Picker.ReadOnly = true;
                }

                if (glDimension2Picker != null)
                {
                    glDimension2Picker.ReadOnly = true;
                }

                if (expenseAnalysisPicker != null)
                {
                    expenseAnalysisPicker.ReadOnly = true;
                }
            }
            else
            {
                if (txtChargeable != null)
                {
                    txtChargeable.Enabled = true;
                }
                if (clientPicker != null)
                {
                    clientPicker.ReadOnly = false;
                }
                if (jobPicker != null)
                {
                    jobPicker.ReadOnly = false;
                }
                if (datePicker != null)
                {
                    datePicker.ReadOnly = false;
                }
                if (stagePicker != null)
                {
                    stagePicker.ReadOnly = false;
                }
                if (expensePicker != null)
                {
                    expensePicker.ReadOnly = false;
                }
                if (countryPicker != null)
                {
                    countryPicker.ReadOnly = dtModel.EXP.PerDiemExpense;
                }

                if (referencePicker != null)
                {
                    referencePicker.ReadOnly = false;
                }
                if (unitsPicker != null)
                {
                    unitsPicker.ReadOnly = false;
                }
                if (repaidPicker != null)
                {
                    repaidPicker.ReadOnly = !dtModel.AllowRepaidEdit;
                }
                if (txtComments != null)
                {
                    txtComments.ReadOnly = false;
                }
                if (ratePicker != null)
                {
                    ratePicker.ReadOnly = !dtModel.EXP.EditUnitRate;
                }
                if (amountPicker != null)
                {
                    amountPicker.ReadOnly = false;
                }

                if (glDimension1Picker != null)
                {
                    glDimension1Picker.ReadOnly = false;
                }

                if (glDimension2Picker != null)
                {
                    glDimension2Picker.ReadOnly = false;
                }

                if (expenseAnalysisPicker != null)
                {
                    expenseAnalysisPicker.ReadOnly = false;
                }

                SetDependantUpdateableOptions(false);
            }
        }

        /// <summary>
        /// Locks or unlocks the rows that apply only once an expense type is chosen, meaning
        /// ExpenseID is above 0. It does nothing for a read-only entry. With no type chosen, those
        /// rows are locked and, when setResponder is true, focus moves to the Type picker.
        /// </summary>
        private void SetDependantUpdateableOptions(Boolean setResponder)
        {
            if (Timesheets.CurrentEntryIsReadOnly == false)
            {
                if (dtModel.EXP.ExpenseID > 0)
                {
                    if (countryPicker != null)
                    {
                        countryPicker.ReadOnly = dtModel.EXP.PerDiemExpense;
                    }
                    if (referencePicker != null)
                    {
                        referencePicker.ReadOnly = false;
                    }
                    if (unitsPicker != null)
                    {
                        unitsPicker.ReadOnly = false;
                    }
                    if (repaidPicker != null)
                    {
                        repaidPicker.ReadOnly = !dtModel.AllowRepaidEdit;
                    }
                    if (txtComments != null)
                    {
                        txtComments.ReadOnly = false;
                    }
                    if (ratePicker != null)
                    {
                        ratePicker.ReadOnly = !dtModel.EXP.EditUnitRate;
                    }
                    if (amountPicker != null)
                    {
                        amountPicker.ReadOnly = false;
                    }

                    if (glDimension1Picker != null)
                    {
                        glDimension1Picker.ReadOnly = false;
                    }

                    if (glDimension2Picker != null)
                    {
                        glDimension2Picker.ReadOnly = false;
                    }

                    if (expenseAnalysisPicker != null)
                    {
                        expenseAnalysisPicker.ReadOnly = false;
                    }
                }
                else
                {
                    if (countryPicker != null)
                    {
                        countryPicker.ReadOnly = true;
                    }
                    if (referencePicker != null)
                    {
                        referencePicker.ReadOnly = true;
                    }
                    if (unitsPicker != null)
                    {
                        unitsPicker.ReadOnly = true;
                    }
                    if (repaidPicker != null)
                    {
                        repaidPicker.ReadOnly = true;
                    }
                    if (txtComments != null)
                    {
                        txtComments.ReadOnly = true;
                    }
                    if (ratePicker != null)
                    {
                        ratePicker.ReadOnly = true;
                    }
                    if (amountPicker != null)
                    {
                        amountPicker.ReadOnly = true;
                    }

                    if (glDimension1Picker != null)
                    {
                        glDimension1Picker.ReadOnly = true;
                    }

                    if (glDimension2Picker != null)
                    {
                        glDimension2Picker.ReadOnly = true;
                    }

                    if (expenseAnalysisPicker != null)
                    {
                        expenseAnalysisPicker.ReadOnly = true;
                    }
                    if (setResponder == true)
                    {
                        expensePicker.Text.Focusable = true;
                        expensePicker.Text.FocusableInTouchMode = true;
                        expensePicker.Text.RequestFocus();
                    }
                }
            }
        }

        /// <summary>
        /// Asks the model to remove the current receipt file. EXP.ReceiptFile is then cleared
        /// through ColumnChangeNotification, which marks the entry as changed, and the view and
        /// clear buttons are hidden.
        /// </summary>
        public void RemoveAttachment()
        {
            dtModel.RemoveAttachment(dtModel.EXP.ReceiptFile);

            ColumnChangeNotification("receiptfile", "");

            receiptButton = receiptView.FindViewById<ImageButton>(Resource.Id.receiptImageView);
            receiptButton.Visibility = ViewStates.Invisible;

            receiptButton = receiptView.FindViewById<ImageButton>(Resource.Id.clearPictureIconView);
            receiptButton.Visibility = ViewStates.Invisible;
        }

        /// <summary>
        /// Pushes the receipt screen in camera mode. The view and clear buttons are shown as soon
        /// as the fragment transaction is committed. A failure is reported with the exception
        /// message.
        /// </summary>
        public void TakeAPicture()
        {
            try
            {
                ProcessReceiptFunction("TakeAPicture");
                receiptButton = receiptView.FindViewById<ImageButton>(Resource.Id.receiptImageView);
                receiptButton.Visibility = ViewStates.Visible;
                receiptButton = receiptView.FindViewById<ImageButton>(Resource.Id.clearPictureIconView);
                receiptButton.Visibility = ViewStates.Visible;

            }
            catch (Exception camerr)
            {
                PELNELINGlobal.InfoMessage(string.Format("Error using camera: " + camerr.Message));
            }
        }

        /// <summary>
        /// Pushes the receipt screen for choosing an existing image and shows the view and clear
        /// buttons, with no error handler around the push.
        /// </summary>
        public void SelectAPicture()
        {
            ProcessReceiptFunction("SelectAPicture");

            receiptButton = receiptView.FindViewById<ImageButton>(Resource.Id.receiptImageView);
            receiptButton.Visibility = ViewStates.Visible;
            receiptButton = receiptView.FindViewById<ImageButton>(Resource.Id.clearPictureIconView);
            receiptButton.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Opens the receipt screen to show the stored image, only when a receipt file is set. The
        /// clear button follows the entry's read-only state, and an error opening the screen is
        /// ignored.
        /// </summary>
        public void SetReceiptImage(Boolean SelectedFromCamera)
        {
            if (!String.IsNullOrEmpty(dtModel.EXP.ReceiptFile))
            {
                receiptButton = receiptView.FindViewById<ImageButton>(Resource.Id.receiptImageView);
                receiptButton.Visibility = ViewStates.Visible;
                receiptButton = receiptView.FindViewById<ImageButton>(Resource.Id.clearPictureIconView);
                if (Timesheets.CurrentEntryIsReadOnly == true)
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
                catch (System.Exception e)
                {
                }
            }
        }

        /// <summary>
        /// Pushes a ReceiptFileFragment for the named function onto the back stack and shares
        /// dtModel with it. Pressing back pops it and returns to the form.
        /// </summary>
        public void ProcessReceiptFunction(string function)
        {
            var Fragment = new ReceiptFileFragment(function, dtModel);
            SupportFragmentManager.BeginTransaction().Replace(Resource.Id.fragment_container, Fragment).AddToBackStack(null).Commit();
        }

    }
}
