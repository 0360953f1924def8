/*
 * Builds an expense entry form from picker controls bound to an ExpNewEntryView model. Every edit,
 * whether from a picker, a search result or a sub-editor fragment, goes through
 * ColumnChangeNotification. That method writes the value into the model, then cascades dependent
 * resets: a new client clears the job, and a new job resets stage, expense type and GL code. It
 * then refreshes which amount fields are visible and which are editable. Search, per diem, repaid,
 * map, multi-level type and receipt editors replace the form container as back-stack fragments,
 * and the menu and back handling defer to popping them while any is shown. CreateNewEntryView must
 * run first, since most other methods dereference dtModel and the pickers it builds.
 */
using System;
using System.Linq;

using Android.App;
using Android.Hardware;
using Android.Widget;
using Android.OS;
using Android.Graphics;
using Android.Provider;
using Android.Views;

using BelreTor.Fragments;
using Android.Support.V4;
using Android.Support.V4.App;
using BelreTor.Helpers;
using GarraLix.Services;
using GarraLix.ViewModels;

using Java.Util;
using Java.Text;

namespace BelreTor
{
	/// <summary>
	/// Listing KeyboardHidden and Orientation as handled configuration changes stops Android from
	/// recreating the activity on rotation. Without it, OnCreate would rebuild dtModel from the
	/// intent extras and drop any unsaved edits.
	/// </summary>
	[Activity(Label = "CanadianExpEntryV2ViewActivity", ConfigurationChanges = Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.Orientation)]	
	public class CanadianExpEntryV2ViewActivity : FragmentActivity
	{

		/// <summary>
		/// Debounce timestamp shared by the notifyonselect branch and the map icon handler. It
		/// starts at construction time, so a tap within one second of the activity being created is
		/// ignored.
		/// </summary>
		private DateTime lastClickTime = DateTime.Now;
		/// <summary>
		/// Milliseconds, compared against TimeSpan.TotalMilliseconds; a second tap 400 ms after the
		/// first is dropped, one 1200 ms after is accepted.
		/// </summary>
		private long lastClickThreshold = 1000;  // one second

		private float rowHeight = 50;
		private float labelWidth = 90;
		private float labelMargin = 15;
		private float switchTopMargin = 10;
		private float HeaderRowHeight = 70;
		private float lineThickness = 0.5F;
		private float lineMargin = 15;      // margin for line from left
		private float lineWidth = 1000F;

		private bool selectPictureAfterTakingPhoto = true;

		/// <summary>
		/// Set at the end of most ColumnChangeNotification calls. The searchcontroller branch and
		/// the notifyonselect branch, once past its debounce, clear the flag first, because opening
		/// an editor is not an edit. It is reset to false after the form is built, so notifications
		/// made during setup do not count.
		/// </summary>
		private bool expenseHasChanges = false;
		/// <summary>
		/// Once true, OnBackPressed skips the unsaved-changes prompt and finishes the activity. It
		/// is set only immediately before an intended exit: after a successful save, a declined
		/// save, or when there are no changes.
		/// </summary>
		private bool backButtonHandled = false;

		/// <summary>
		/// Assigned in OnCreateOptionsMenu from the custom action bar layout; Cancel routes through
		/// OnBackPressed so it gets the unsaved-changes check.
		/// </summary>
		private TextView miBackButton;
		/// <summary>
		/// Done button on the custom action bar; it saves through UpdateDatabaseAndExit and leaves
		/// the screen only when the save succeeds.
		/// </summary>
		private TextView miRightButton;

		// Start of v2.9 renovations
		private ExpNewEntryView dtModel;    // this classes object

		/// <summary>
		/// Created only when the user's UseMultiLevelExpenseAnalysis setting is on, and null
		/// otherwise. In that mode it is the visible, read-only Type row, and expensePicker is kept
		/// off screen as the source of the expense list and text.
		/// </summary>
		private myNotifyOnSelectPicker expenseMultiLevelPicker;
		/// <summary>
		/// This and glDimension2Picker exist only when ShowGLDimensionsInExpenseApproval is set,
		/// which is why every read-only toggle checks them for null.
		/// </summary>
		private myAnalysisPicker glDimension1Picker;
		private myAnalysisPicker glDimension2Picker;
		private myAnalysisPicker expenseAnalysisPicker;

		private MyUISwitch txtChargeable;
		private myClientPicker clientPicker;
		private myJobPicker jobPicker;
		private myDatePicker datePicker;
		private myDateTimePicker dateTimePicker;
		private myStagePicker stagePicker;
		private myExpensePicker expensePicker;
		private myCountryPicker countryPicker;
		private myProvincePicker provincePicker;
		private myGLCodesPicker glcodesPicker;
		private myTextPicker referencePicker;
		private myDecimalPicker unitsPicker;
		private myDecimalPicker ratePicker;
		private myDecimalPicker amountPicker;
		private myDecimalPicker STPaidPicker;
		private myNotifyOnSelectPicker repaidPicker;
		/// <summary>
		/// Placeholder beside the ST paid value in stpaidMultiView. Its label is three spaces, and
		/// the same three-space value is what the row's launch icon sends to open the repaid
		/// editor.
		/// </summary>
		private myNotifyOnSelectPicker dummyPicker;
		private myTaskPicker taskPicker;
		private myStatePicker statePicker;
		private myHoursPicker timePicker;
		private myCommentsPicker txtComments;
		private myStartTimePicker startTimePicker;
		/// <summary>
		/// Inflated row holding the units and rate pickers side by side. SetExpenseAmountView shows
		/// either this row or amountPicker, never both.
		/// </summary>
		private View expUnitView;
		/// <summary>
		/// A second copy of the same row layout, reused to pair the read-only ST paid picker with
		/// dummyPicker and a launch icon.
		/// </summary>
		private View stpaidMultiView;
		private View expAmountView;
		private View receiptsPicker;
		/// <summary>
		/// Scratch reference reassigned to each of the four receipt image buttons in turn. Each
		/// method that changes a button looks it up again by id rather than relying on the last
		/// assignment.
		/// </summary>
		private ImageButton receiptButton;
		private View receiptView;

		/// <summary>
		/// Rejection row is inflated only when CanadianExpensesStyle is above 1 and
		/// tt_WIPRejectionID is above 1; otherwise this and expClearRejectButton stay null.
		/// </summary>
		private View expStatusReject;
		private Button expClearRejectButton;

		/// <summary>
		/// Read-only display rows for approval status and rejection reason, showing descriptions
		/// looked up from the stored ids.
		/// </summary>
		private myTextPicker approvalStatus;
		private myTextPicker approvalReject;

		/// <summary>
		/// Set when a SearchViewFragment is opened. The next tt_clientid or tt_jobid notification
		/// consumes it: it rebuilds that picker's adapter so the value found by search is in the
		/// list, then clears the flag.
		/// </summary>
		private bool searchRefreshRequired = false;
		private bool txtCommentsIsActive = false;

		// to keep track for job pickers
		private string jobID;
		/// <summary>
		/// Job id as of the last tt_jobid cascade. Comparing jobID with it tells whether the job
		/// really changed, which decides whether stage, expense type and GL code are reset. It is
		/// seeded from the model when the form is built.
		/// </summary>
		private string previousJobID;
		private string jobName;
		private string clientName;
		private DateTime currentDate;

		/// <summary>
		/// Base setup runs first, then the whole form and its model are built from the intent
		/// extras on every creation.
		/// </summary>
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			// Create your application here
			CreateNewEntryView(bundle);
		}

		protected override void OnStart()
		{
			base.OnStart();
			// Re-registered on every start so code that goes through
			// ObraVexApplication.CurrentActivity, such as the SearchView lookup, resolves to this
			// activity while it is visible.
			ObraVexApplication.CurrentActivity = this;

			// A message of length 0 or 1 is not shown; any error left on the model from loading is
			// shown again each time the activity starts.
			if (this.dtModel.LastErrorMessage.Length > 1)
			{
				var md = new MessageDialog();
				md.Show(dtModel.LastErrorMessage, "Timesheet Entry Errors");
			}
		}

		// Handling no options scenario's only
		// If there are no columns current displayed, do not add the save/done button and return false
		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			// While a fragment editor is on the back stack the custom bar is not installed and
			// false hides the menu, so Cancel/Done cannot act on the form underneath.
			if (SupportFragmentManager.BackStackEntryCount > 0) return (false);

			bool retValue = base.OnCreateOptionsMenu(menu);
			ActionBar actionBar = ActionBar;

			// Passing the same flags as value and mask turns on ShowHome and ShowCustom without
			// altering any other display option.
			actionBar.SetDisplayOptions(ActionBarDisplayOptions.ShowHome | ActionBarDisplayOptions.ShowCustom, ActionBarDisplayOptions.ShowHome | ActionBarDisplayOptions.ShowCustom);
			actionBar.SetCustomView(Resource.Layout.custom_ab);

			miBackButton = actionBar.CustomView.FindViewById<TextView>(Resource.Id.back);
			miBackButton.Text = "Cancel";
			miBackButton.Click += (object sender, EventArgs e) =>
			{
				OnBackPressed();
			};

			miRightButton = actionBar.CustomView.FindViewById<TextView>(Resource.Id.edit);
			miRightButton.Text = "Done";
			miRightButton.Click += (object sender, EventArgs e) =>
			{
				UpdateDatabaseAndExit();
			};

			// The custom layout replaces the standard title, so the title set in
			// CreateNewEntryView ("Add Expense" or "Edit Expense") is copied onto it.
			TextView c = actionBar.CustomView.FindViewById<TextView>(Resource.Id.title);
			c.Text = actionBar.Title;

			return retValue;
		}
				
		// Cancel, Save and Done are common buttons for all activities. Actions for current page swap in or out here.
		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			// Same guard as the menu: while a fragment is showing, item selections are not handled
			// here.
			if (SupportFragmentManager.BackStackEntryCount > 0) return (false);

			bool result = base.OnOptionsItemSelected(item);

			switch (item.ItemId)
			{
				// The home/up arrow behaves like Cancel and goes through the unsaved-changes
				// check.
				case Android.Resource.Id.Home:
					OnBackPressed();
					result = true;
					break;

				default:
					// An item in group 1 with id 1 saves and exits; any other item keeps the base
					// class result.
					if (item.GroupId == 1)
					{
						int itemId = item.ItemId;

						if (itemId == 1)
						{
							UpdateDatabaseAndExit();
						}
						
					}
					break;
			}

			return (result);
		}

		// Common save and exit (through back stack rewind) procedures for options menu and fragments
		public void UpdateDatabaseAndExit()
		{
			// Charge type is written from the switch immediately before saving, so the stored
			// value matches the switch even if no notification carried it.
			if(txtChargeable.On) 
				dtModel.SetColumn(0, "tt_ChargeTypeID", GarraLix.Services.Timesheets.CHARGEABLE);
			else dtModel.SetColumn(0, "tt_ChargeTypeID", GarraLix.Services.Timesheets.NON_CHARGEABLE);
				
			// A SaveData result below 1 counts as a failure: the model's error is shown and the
			// screen stays open with the edits intact.
			if (dtModel.SaveData() < 1)
			{
				var md = new MessageDialog();
				md.Show(dtModel.LastErrorMessage, "Expense Entry Errors");
				return;
			}
				
			// Marks the exit as handled so OnBackPressed finishes without prompting. If a fragment
			// is still on the back stack, that call only pops it and the flag stays set for the
			// next back press.
			backButtonHandled = true;
			OnBackPressed();
		}

		// This a one stop data entry validation routine
		// Every change to the data model comes through here, so there is a single validation point, albeit a long list of items
		public void ColumnChangeNotification(string Name, object Value)
		{
			
			// Cleared by branches that only open an editor, so expenseHasChanges is not set by
			// them.
			bool flag = true;

			// Names are matched lower-cased, so callers may use "tt_JobID" or "tt_jobid" alike.
			// This first switch stores the value; the second switch below runs the cascades that
			// depend on the stored value, often by calling this method again.
			switch (Name.ToLower())
			{
				case "tt_tsday":
					// The value is a day offset from the timesheet start: an offset of 2 from a
					// Monday start stores Wednesday.
					dtModel.SetColumn(0, Name, GarraLix.Services.Timesheets.CurrentUser.SelectedTimesheetStartDate.AddDays(Convert.ToInt32(Value)));
					break;

				case "tt_stageid":

					// Negative stage ids are stored as 0.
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
					// The job id is written to both the job column and tsx_job_no.
					dtModel.SetColumn(0, Name, Value);
					dtModel.SetColumn(0, "tsx_job_no", Value);

					// Check if a change in job will cause a change of client selection
					var newClientID = "" + dtModel.GetColumn(0, "tt_ClientID");
					// The client is re-derived from the job when a search just returned, when no
					// client is set, or when the job belongs to another client. For example,
					// client "12" with a job owned by "15" gives client 15. The client is set
					// directly rather than notified, so the tt_clientid cascade, which would clear
					// the job, does not run.
					if (searchRefreshRequired || newClientID == null || newClientID.Length < 1 || newClientID == "0" || newClientID != GarraLix.Services.Timesheets.CurrentUser.GetJobClient(Convert.ToString(Value)))
					{
						newClientID = Timesheets.CurrentUser.GetJobClient(Convert.ToString(Value));

						// If GetJobClient returns nothing or "0", the current client is left as it
						// is.
						if (newClientID != null && newClientID.Length > 0 && newClientID != "0")
						{
							dtModel.SetColumn(0, "tt_ClientID", newClientID);
							clientPicker.SetInitialValue(newClientID);
							jobPicker.dataModel = new JobPickerAdapter(this, null, Convert.ToString(newClientID));
						}

						// called after a job/client is selected on a job subview
						if (searchRefreshRequired)
						{
							searchRefreshRequired = false;
							// The job picker's list may have been replaced during search, so the
							// stored job is shown again on it.
							jobPicker.SetInitialValue("" + dtModel.GetColumn(0, "tt_JobID"));
						}
					}

					// Make changes as required by multiple job setting in ExpenseReader control class
					dtModel.EXP.ChangeJobs();
					break;

				case "searchcontroller":
					// Value names the kind of search. For "jobs" the client id is passed as the
					// filter, and a client must already be set. For "glcodes" the job id is
					// passed. Any other kind gets an empty filter.
					flag = false;

					string subsearchJobID = "";
					bool noSelection = false;
					if (Convert.ToString(Value).ToLower() == "jobs")
					{
						subsearchJobID = "" + dtModel.GetColumn(0, "tt_ClientID");
						if (subsearchJobID == null || subsearchJobID.Length < 1 || subsearchJobID == "0")
						{
							var md = new MessageDialog();
							md.Show("You must select a client first", "Search Form Warning");
							noSelection = true;
						}
					}
					else if (Convert.ToString(Value).ToLower() == "glcodes")
					{
						subsearchJobID = "" + dtModel.GetColumn(0, "tt_JobID");
					}

					else if (Convert.ToString(Value).ToLower() == "amount")
					{
						// Amount opens the per diem editor instead of a search, titled with the
						// expense type. Its result comes back as a tt_rate notification, and
						// noSelection stops the search fragment below.
						Title = expensePicker.Text.Text;
						Android.Support.V4.App.Fragment fragment = new ExpPerDiemViewFragment(dtModel.EXP, ColumnChangeNotification, "tt_rate");
						this.SupportFragmentManager.BeginTransaction().Replace(Resource.Id.base_linear_layout, fragment).AddToBackStack(null).Commit();
						noSelection = true;
					}

					// Does nothing when no client was chosen for a job search, or when a fragment
					// tagged "SearchView" is already present.
					if(!noSelection) 
						if (ObraVexApplication.CurrentActivity.SupportFragmentManager.FindFragmentByTag("SearchView") == null)
					{
						searchRefreshRequired = true;
						// Results come back through ColumnChangeNotification;
						// searchRefreshRequired tells the receiving branch to rebuild its picker
						// list first.
						Android.Support.V4.App.Fragment fragment = new SearchViewFragment(Value.ToString(), ColumnChangeNotification, subsearchJobID);
						this.SupportFragmentManager.BeginTransaction().Replace(Resource.Id.base_linear_layout, fragment).AddToBackStack(null).Commit();
					}

					break;

				case "tt_startdatetime":
					// Only the date part is kept, and it goes to EXP.IncurredDate rather than a
					// row column.
					dtModel.EXP.IncurredDate = Convert.ToDateTime(Value).Date;
					break;

				case "expenseid":				// throw away the units and rate for completely new expense
				case "multilevelexpenseid":			// sadly, need explicit name lable for event tracking	

					// resetting the entry screen for the expense type change
					if (dtModel.EXP.IsUnitRate)
					{
						ColumnChangeNotification("tt_units", 0);
					}
					else
					{
						ColumnChangeNotification("tt_rate", 0);
					}

					unitsPicker.SetInitialValue(0);
					ratePicker.SetInitialValue(0);
					amountPicker.SetInitialValue(0);
					dtModel.EXP.CurrencyAmount = 0;

					// Setting this will auto-create the expense analysis fields if required
					dtModel.EXP.ExpenseID = Convert.ToInt32(Value);
					// Clearing the analysis item is needed because analysis items belong to one
					// expense type.
					dtModel.EXP.ExpenseAnalysisItemID = 0;

					// To retain the empty look on the just created expense view
					if (expenseAnalysisPicker != null)
					{
						expenseAnalysisPicker.Text.Text = "";
					}
					SetExpenseAmountView();

					// determine if expense change caused selection of new GLCode list
					if (Name.ToLower() == "multilevelexpenseid")
					{
						// In multi-level mode the type comes back by id, so the hidden
						// expensePicker is set to that id and its resolved text is copied onto the
						// visible read-only Type row.
						expensePicker.SetInitialValue("" + dtModel.EXP.ExpenseID);
						expenseMultiLevelPicker.SetInitialValue(expensePicker.Text.Text);
					}

					// Reloads GL codes for the current job. Passing previousJobID lets
					// SetGLCodePicker see whether the job changed too, which happens when this
					// branch runs inside a job cascade before previousJobID is updated.
					SetGLCodePicker(previousJobID, jobID);
					break;

				case "amount":
					// For expenses that are not unit/rate, the amount is held in ExpenseRate;
					// amountPicker displays the same property.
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

				case "repaid":
					dtModel.EXP.CurrencyAmount = Convert.ToDecimal(Value);
					SetExpenseAmountView();
					break;

				case "stpaid":
					// STPaidPicker registers as "STPaid", which lower-cases to this case.
					dtModel.EXP.FunctionalTaxPaid = Convert.ToDecimal(Value);
					SetExpenseAmountView();
					break;

				case "tt_detail":
					// Notes go to EXP.Text, not to a row column.
					dtModel.EXP.Text = Convert.ToString(Value);
					break;

				case "receiptfile":
					dtModel.EXP.ReceiptFile = Convert.ToString(Value);
					break;

				case "countryid":
					dtModel.EXP.CountryID = Convert.ToInt32(Value);
					break;

				case "provinceid":		// will always perform non currency conversion tax rate calculations
					dtModel.EXP.ProvinceID = Convert.ToInt32(Value);
					SetExpenseAmountView();
					break;

				case "reference":

					var reference = Convert.ToString(Value);
					// References longer than 12 characters are cut: a 15-character value keeps its
					// first 12. The picker is reset so the user sees the stored, possibly
					// shortened, value.
					if (!string.IsNullOrEmpty(reference) && reference.Length > 12)
						dtModel.EXP.Reference = reference.Substring(0, 12);
					else
						dtModel.EXP.Reference = reference;

					referencePicker.SetInitialValue("" + dtModel.EXP.Reference);
					break;

				case "tt_clientid":

					// After a client search the adapter is rebuilt so the found client is in the
					// picker list before it is selected.
					if (searchRefreshRequired)
					{
						searchRefreshRequired = false;
						clientPicker.dataModel = new ClientPickerAdapter(this, null);
					}

					dtModel.SetColumn(0, Name, Value);
					clientPicker.SetInitialValue("" + dtModel.GetColumn(0, "tt_ClientID"));
					break;



				// To distinguish between a text field and one which requires a fragment to do editing
				case "notifyonselect":

					// Preventing unrequired multiple calls to this branch
					var thisNow = DateTime.Now;
					var timeDiff = (thisNow - this.lastClickTime);
					// A repeat within lastClickThreshold of the previous accepted tap is dropped,
					// so a double tap does not push two editors.
					if (timeDiff.TotalMilliseconds < this.lastClickThreshold) break;
					lastClickTime = thisNow;

					flag = false;

					// The three-space value comes from the ST paid row's launch icon and opens the
					// repaid editor over EXP. "type" opens the multi-level type editor, whose
					// choice returns as a MultiLevelExpenseID notification.
					if (Convert.ToString(Value).ToLower() == "   ")
					{
						Android.Support.V4.App.Fragment fragment = new CanadianExpRepaidViewFragment(dtModel.EXP);
						this.SupportFragmentManager.BeginTransaction().Replace(Resource.Id.base_linear_layout, fragment).AddToBackStack(null).Commit();
					}
					else if (Convert.ToString(Value).ToLower() == "type")
					{
						Android.Support.V4.App.Fragment fragment = new ExpMultiAnalysisViewFragment(dtModel, expensePicker.dataModel.dtModel, ColumnChangeNotification, "MultiLevelExpenseID");
						this.SupportFragmentManager.BeginTransaction().Replace(Resource.Id.base_linear_layout, fragment).AddToBackStack(null).Commit();
					}

					break;

				case "tt_wiprejectionid":
					dtModel.SetColumn(0, Name, Value);
					// Clearing or changing the rejection re-applies the read-only rules for the
					// whole form.
					SetUpdateableOptions();
					break;

				case "glcodes":
					// Same path as SelectedSearchItem("glcodes"): rebuild the list for the current
					// job, show the value, then store it through the glcodeid branch.
					glcodesPicker.dataModel = new GLCodesPickerAdapter(this, null, this.jobID, false);
					glcodesPicker.SetInitialValue(Convert.ToString(Value));
					ColumnChangeNotification("GLCodeID", Value);
					break;

				case "glcodeid":
					dtModel.EXP.GLCodeID = Convert.ToInt32(Value);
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

				default:
					// Any other name, for example tt_ChargeTypeID, tt_ChargeAcID or
					// tt_WIPStatusID, is written to row 0 unchanged.
					dtModel.SetColumn(0, Name, Value);
					break;
			}

			if (flag) expenseHasChanges = true;

			switch (Name.ToLower())
			{
				case "tt_clientid":
					// get a new job/stage and also make adjustments to make sure stage drops back to non selectd
					jobPicker.dataModel = new JobPickerAdapter(this, null, Convert.ToString(Value));
					if (!string.IsNullOrEmpty(jobPicker.Text.Text))
					{
						ColumnChangeNotification("tt_JobID", 0);
						jobPicker.Text.Text = "";
						jobPicker.SetInitialValue("0");
						ColumnChangeNotification("tt_ChargeAcID", 0);
					}

					// Select immediately if there is only one job for this client
					var clientID = Convert.ToString(Value);
					// A client with exactly one job gets that job selected at once; a client of
					// "0" or empty, as sent when chargeable is switched off, never does.
					if (clientID != null && clientID.Length > 0 && clientID != "0" && jobPicker.dataModel.dtModel.Count == 1)
					{
						var sendValue = "" + jobPicker.dataModel.dtModel.GetKey(0);
						ColumnChangeNotification("tt_JobID", sendValue);
						jobPicker.SetInitialValue(sendValue);
						break;
					}
					break;

				case "tt_jobid":
					// The rate type is reset on every job notification, even when the job is
					// unchanged.
					dtModel.SetColumn(0, "tt_RateType", 0);

					jobID = "" + dtModel.GetColumn(0, "tt_JobID");
					stagePicker.dataModel = new StagePickerAdapter(this, null, jobID);

					// The first stage is auto-selected when the job has exactly one stage, or when
					// the job changed, stages exist and GetEmpprefOption(144) is false. For
					// example, a new job with stages 10 and 11 and the option off gets 10.
					if (stagePicker.dataModel.dtModel.Count == 1 || 
					    (jobID != previousJobID && stagePicker.dataModel.dtModel.Count > 0 && !Convert.ToBoolean(Timesheets.CurrentUser.GetEmpprefOption(144))))
					{
						var sendValue = "" + stagePicker.dataModel.dtModel.GetKey(0);
						// Re-notifying the same job keeps an already chosen stage; only a job
						// change or an empty stage is overwritten.
						if (jobID != previousJobID || Convert.ToInt32(dtModel.GetColumn(0, "tt_StageID")) == 0)
						{
							ColumnChangeNotification("tt_StageID", sendValue);
							stagePicker.SetInitialValue(sendValue);
						}
					}
					else if (jobID != previousJobID)
					{
						// A changed job with no stage picked above clears the stage.
						ColumnChangeNotification("tt_StageID", "0");
						stagePicker.Text.Text = "";
						stagePicker.SetInitialValue("0");
					}

					if (jobID != previousJobID)
					{
						// reset expense type because it should align with job/activity
						ColumnChangeNotification("ExpenseID", 0);
						expensePicker.dataModel = new ExpensePickerAdapter(this, null, "" + dtModel.GetColumn(0, "tt_ChargeTypeID"), "" + dtModel.GetColumn(0, "tt_JobID"), "" + dtModel.GetColumn(0, "tt_StageID"), false);
						expensePicker.Text.Text = "";

						SetGLCodePicker(previousJobID, jobID);
					}

					// Updated last, so the nested notifications above still compare against the
					// previous job.
					previousJobID = jobID;
					break;

				case "tt_chargetypeid":
					// Guards against a charge type notification arriving before the expense picker
					// exists; a new charge type clears the expense and reloads its filtered list.
					if (expensePicker != null)
					{
						ColumnChangeNotification("ExpenseID", 0);
						expensePicker.dataModel = new ExpensePickerAdapter(this, null, "" + dtModel.GetColumn(0, "tt_ChargeTypeID"), "" + dtModel.GetColumn(0, "tt_JobID"), "" + dtModel.GetColumn(0, "tt_StageID"), false);
						expensePicker.Text.Text = "";
					}
					break;
			}
		}

		// Called from multiple points to ensure consistancy and minimum base load
		public void SetGLCodePicker(string oldJob, string newJob)
		{
			// The GL list is reloaded for newJob. One code is selected automatically: a single
			// code 42 sets GLCodeID to 42. With several codes a job change resets GLCodeID to 0,
			// and an unchanged job keeps the stored code. The text is then cleared and the stored
			// GLCodeID shown, so the picker reflects the model whichever path ran. An empty list
			// leaves the text as it was.
			glcodesPicker.dataModel = new GLCodesPickerAdapter(this, null, newJob, false);
			int glCodeCount = Convert.ToInt32(glcodesPicker.dataModel.dtModel.Count);
			if (glCodeCount > 0)
			{
				if (glCodeCount == 1)
				{
					ColumnChangeNotification("GLCodeID", "" + glcodesPicker.dataModel.dtModel.GetKey(0));
					glcodesPicker.SetInitialValue("" + glcodesPicker.dataModel.dtModel.GetKey(0));
				}
				else if (oldJob != newJob)
				{
					ColumnChangeNotification("GLCodeID", 0);
				}

				glcodesPicker.Text.Text = "";
				glcodesPicker.SetInitialValue("" + dtModel.EXP.GLCodeID);
			}
		}
		
		private void CheckRateChange()
		{
			
		}

		// invoked from search form as delegate for single point of results processing
		public void SelectedSearchItem(string SearchType, Object Value)
		{
			// Keys are matched case-sensitively here, unlike ColumnChangeNotification. Each case
			// rebuilds the picker's list, shows the value and then notifies, so the normal
			// cascades run: a new client, for instance, clears the job.
			switch (SearchType)
			{
				case "clients":
					clientPicker.dataModel = new ClientPickerAdapter(this, null);
					clientPicker.SetInitialValue(Convert.ToString(Value));
					ColumnChangeNotification("tt_clientid", Value);
					break;

				case "jobs":
					// Ensure client code is consistent
					jobPicker.dataModel = new JobPickerAdapter(this, null, "" + dtModel.GetColumn(0, "tt_ClientID"));
					jobPicker.SetInitialValue(Convert.ToString(Value));
					this.ColumnChangeNotification("tt_jobid", Value);
					break;

				case "glcodes":
					glcodesPicker.dataModel = new GLCodesPickerAdapter(this, null, this.jobID, false);
					glcodesPicker.SetInitialValue(Convert.ToString(Value));
					ColumnChangeNotification("GLCodeID", Value);
					break;
			}
		}

		private void CheckUpdatesHaveBeenSaved()
		{
			// Both the model's own flag and the local expenseHasChanges count. With neither set
			// the exit proceeds directly.
			if (dtModel.HasUnsavedChanges || expenseHasChanges)
			{
				var md = new MessageDialog();
				md.Confirmation("You have made changes which you have not saved. Would you like to save these changes ?",
				                "Confirmation required", "YES;",
								new MessageDialog.ConfirmationResponse(buttonSelected =>
				{
					// Button 1 saves, and the screen stays open if the save fails; any other
					// answer discards the edits and exits.
					if (buttonSelected == 1)
					{
						UpdateDatabaseAndExit();
					}
					else
					{
						backButtonHandled = true;
						OnBackPressed();
					}
				}));

				// The exit is finished by the dialog callback, not by this method.
				return;
			}

			backButtonHandled = true;
			OnBackPressed();
		}

		// Back button pressed fragment/page related
		public override void OnBackPressed()
		{
			// FragmentActivity version 26.1.1 needs:
			// using Android.Support.V4.App;
			if (SupportFragmentManager.BackStackEntryCount > 0)
			{
				// While an editor fragment is showing, back only pops it and the form stays.
				SupportFragmentManager.PopBackStack();
				return;      // Indicates we are processing back stack 
				             // FYI: view will be a fragment
			}

			// The first back press goes through the unsaved-changes check, which re-enters this
			// method with backButtonHandled set. Tapping Cancel with no changes therefore runs
			// check, then a second pass, then base.OnBackPressed.
			if (!backButtonHandled)
			{
				CheckUpdatesHaveBeenSaved();
				return;
			}

			base.OnBackPressed();
		}

		//********************************************************************************
		//
		// v2.901 update to date verion 3.10 redo
		//
		//********************************************************************************

		private void CreateNewEntryView(Bundle bundle)
		{
			// A static scaling factor is raised while this form's controls are built; the receipt
			// label width below reads it. It is set back to 1.0 after the try/catch.
			Timesheets.androidEntryLabelScalingFactor = 1.3f;

			RequestWindowFeature(Android.Views.WindowFeatures.ActionBar | Android.Views.WindowFeatures.CustomTitle);
			ActionBar actionBar = this.ActionBar;
			actionBar.NavigationMode = ActionBarNavigationMode.Standard;
			actionBar.SetHomeButtonEnabled(true);
			actionBar.SetDisplayHomeAsUpEnabled(true);
			actionBar.SetIcon(Android.Resource.Color.Transparent);

			// The "editoption" extra is required; a missing one throws at ToLower. A value other
			// than the three cases below leaves dtModel null.
			string editOption = this.Intent.GetStringExtra("editoption").ToLower();
			switch (editOption)
			{
				case "newentry":
					actionBar.Title = "Add Expense";
					// A new expense uses system id 0 with no job or charge account, within the
					// selected timesheet's start and end dates.
					this.dtModel = new ExpNewEntryView(Timesheets.CurrentUser.TSStaffID, Timesheets.CurrentUser.SelectedTimesheetStartDate, Timesheets.CurrentUser.SelectedTimesheetEndDate, 0, "0", "0");
					break;

				case "jobentry":
					actionBar.Title = "Add Expense";
					// jobID from the intent also seeds the stage and GL code pickers built below;
					// for a new entry it stays null until a job is notified.
					jobID = this.Intent.GetStringExtra("jobid");
					jobName = this.Intent.GetStringExtra("jobname");
					clientName = this.Intent.GetStringExtra("clientname");
					var chargeID = this.Intent.GetStringExtra("chargeacid");
					this.dtModel = new ExpNewEntryView(Timesheets.CurrentUser.TSStaffID, Timesheets.CurrentUser.SelectedTimesheetStartDate, Timesheets.CurrentUser.SelectedTimesheetEndDate, 0, jobID, chargeID);
					break;

				case "wipentry":
					actionBar.Title = "Edit Expense";
					jobID = this.Intent.GetStringExtra("jobid");
					jobName = this.Intent.GetStringExtra("jobname");
					clientName = this.Intent.GetStringExtra("clientname");
					// An existing record is loaded by its wipid extra, so the title reads "Edit
					// Expense".
					int systemID = Convert.ToInt32(this.Intent.GetStringExtra("wipid"));
					this.dtModel = new ExpNewEntryView(Timesheets.CurrentUser.TSStaffID, Timesheets.CurrentUser.SelectedTimesheetStartDate, Timesheets.CurrentUser.SelectedTimesheetEndDate, systemID, jobID, "0");
					break;
			}

			this.SetContentView(Resource.Layout.canadian_exp_from_v2_view);

			LinearLayout expenseView = this.FindViewById(Resource.Id.canadian_exp_from_v2_ExpenseLayout).FindViewById<LinearLayout>(Resource.Id.ExpenseLinearLayout);

			// Initial switch plus chargeable (client/job/stage)
			txtChargeable = new MyUISwitch("Chargeable", Convert.ToInt32(dtModel.GetColumn(0, "tt_ChargeTypeID")) == GarraLix.Services.Timesheets.CHARGEABLE);
			txtChargeable.Switch.Click += (object sender, EventArgs e) =>
			{
				SetChargeableOptions();
			};

			// Create the controls
			try
			{
				// This line will flow with the host control
				expenseView.AddView(MyUISeparator.Separator());

				//--> formerly on v2.9 named Canadian Expenses

				if (Timesheets.CurrentUser.CanadianExpensesStyle > 1)
				{
					try
					{
						// Any failure while building the rejection row is swallowed and the row is
						// simply left out.
						if (Convert.ToInt32(dtModel.GetColumn(0, "tt_WIPRejectionID")) > 1)
						{
							expStatusReject = ObraVexApplication.CurrentActivity.LayoutInflater.Inflate(Resource.Layout.canadian_rejection_row, null);
							expClearRejectButton = expStatusReject.FindViewById<Button>(Resource.Id.editButton);
							expStatusReject.FindViewById<TextView>(Resource.Id.rejectMessage).Text = Timesheets.CurrentUser.WIPRejectionDescription(Convert.ToInt32(dtModel.GetColumn(0, "tt_WIPRejectionID")));
							// Clearing sends "0" through the rejection branch, which re-applies
							// the read-only rules, then blanks the message.
							expClearRejectButton.Click += (object sender, EventArgs e) =>
							{
								ColumnChangeNotification("tt_WIPRejectionID", "0");
								expStatusReject.FindViewById<TextView>(Resource.Id.rejectMessage).Text = "";
							};
							expenseView.AddView(expStatusReject);
							expenseView.AddView(MyUISeparator.Separator());
						}
					}
					catch { }
				}

				try
				{
					// Status and rejection reason are read-only descriptions looked up from their
					// ids; a lookup failure skips just that row.
					approvalStatus = new myTextPicker("Appr. Status");
					approvalStatus.RegisterDataChangeNotification("tt_WIPStatusID", ColumnChangeNotification);
					approvalStatus.SetInitialValue(Timesheets.CurrentUser.WIPStatusDescription(Convert.ToInt32(dtModel.GetColumn(0, "tt_WIPStatusID"))));
					approvalStatus.ReadOnly = true;
					expenseView.AddView(approvalStatus.pickerView);
					expenseView.AddView(MyUISeparator.Separator());
				}
				catch { }

				try
				{
					approvalReject = new myTextPicker("Reason Rejected");
					approvalReject.RegisterDataChangeNotification("tt_WIPRejectionID", ColumnChangeNotification);
					approvalReject.SetInitialValue(Timesheets.CurrentUser.WIPRejectionDescription(Convert.ToInt32(dtModel.GetColumn(0, "tt_WIPRejectionID"))));
					approvalReject.ReadOnly = true;
					expenseView.AddView(approvalReject.pickerView);
					expenseView.AddView(MyUISeparator.Separator());
				}
				catch { }
				// The switch still exists and drives SetChargeableOptions when hidden; it is only
				// left off screen.
				if (!Timesheets.CurrentUser.DisableNonChargeable)
				{
					expenseView.AddView(txtChargeable.SwitchView);
					expenseView.AddView(MyUISeparator.Separator());
				}

				// For date of expense
				datePicker = new myDatePicker("Date", "date");
				// The date picker reports as tt_StartDateTime, which stores only the date into
				// EXP.IncurredDate.
				datePicker.SetInitialValue(dtModel.EXP.IncurredDate.Date);
				datePicker.RegisterDataChangeNotification("tt_StartDateTime", ColumnChangeNotification);
				expenseView.AddView(datePicker.pickerView);
				expenseView.AddView(MyUISeparator.Separator());

				clientPicker = new myClientPicker("Client", "Clients");
				clientPicker.RegisterDataChangeNotification("tt_ClientID", ColumnChangeNotification);
				clientPicker.SetInitialValue("" + dtModel.GetColumn(0, "tt_ClientID"));
				expenseView.AddView(clientPicker.pickerView);
				expenseView.AddView(MyUISeparator.Separator());

				// The job list is filtered by the stored client.
				jobPicker = new myJobPicker("Job", "Jobs", "" + dtModel.GetColumn(0, "tt_ClientID"));
				jobPicker.RegisterDataChangeNotification("tt_JobID", ColumnChangeNotification);
				jobPicker.SetInitialValue("" + dtModel.GetColumn(0, "tt_JobID"));
				expenseView.AddView(jobPicker.pickerView);
				expenseView.AddView(MyUISeparator.Separator());

				// Ensuring job changes can be tracked for stage, expense and GLCode selections
				previousJobID = "" + dtModel.GetColumn(0, "tt_JobID");

				// The stage picker is always built so job cascades can use it, but it is shown
				// only when GetEmpprefOption(14) is true.
				stagePicker = new myStagePicker("Stage", jobID);
				stagePicker.RegisterDataChangeNotification("tt_StageID", ColumnChangeNotification);
				stagePicker.SetInitialValue("" + dtModel.GetColumn(0, "tt_StageID"));

				// Adjustments to the file that determine the stage tracking option
				if (Convert.ToBoolean(Timesheets.CurrentUser.GetEmpprefOption(14)))
				{
					expenseView.AddView(stagePicker.pickerView);
					expenseView.AddView(MyUISeparator.Separator());
				}

				// Depending on the employee preferences
				if (Timesheets.CurrentUser.UseMultiLevelExpenseAnalysis)
				{
					// In multi-level mode expensePicker is built and set but neither registered
					// nor added, so only the read-only expenseMultiLevelPicker is on screen. It
					// shows the text that expensePicker resolves for the stored id.
					expensePicker = new myExpensePicker("Type", "" + dtModel.GetColumn(0, "tt_ChargeTypeID"), "" + dtModel.GetColumn(0, "tt_JobID"), "" + dtModel.GetColumn(0, "tt_StageID"), false);
					expensePicker.SetInitialValue("" + dtModel.GetColumn(0, "ExpenseID"));
					expenseMultiLevelPicker = new myNotifyOnSelectPicker("Type");
					expenseMultiLevelPicker.RegisterDataChangeNotification("ExpenseID", ColumnChangeNotification);
					expenseMultiLevelPicker.SetInitialValue(expensePicker.Text.Text);
					expenseMultiLevelPicker.pickerView.FindViewById<ImageView>(Resource.Id.myPickerArrow).Visibility = ViewStates.Visible;
					expenseMultiLevelPicker.ReadOnly = true;
					expenseView.AddView(expenseMultiLevelPicker.pickerView);
					expenseView.AddView(MyUISeparator.Separator());
				}
				else
				{
					// Otherwise expensePicker itself is shown and reports ExpenseID changes.
					expensePicker = new myExpensePicker("Type", "" + dtModel.GetColumn(0, "tt_ChargeTypeID"), "" + dtModel.GetColumn(0, "tt_JobID"), "" + dtModel.GetColumn(0, "tt_StageID"), false);
					expensePicker.RegisterDataChangeNotification("ExpenseID", ColumnChangeNotification);
					expensePicker.SetInitialValue("" + dtModel.GetColumn(0, "ExpenseID"));
					expenseView.AddView(expensePicker.pickerView);
					expenseView.AddView(MyUISeparator.Separator());
				}

				// To view the change in select province after the expense is selected
				provincePicker = new myProvincePicker(dtModel.EXP["lblProvince:"].Replace(":", ""));
				provincePicker.RegisterDataChangeNotification("ProvinceID", ColumnChangeNotification);
				provincePicker.SetInitialValue("" + dtModel.EXP.ProvinceID);
				if(provincePicker.dataModel.dtModel.Count > 0) {
					expenseView.AddView(provincePicker.pickerView);
					expenseView.AddView(MyUISeparator.Separator());
				}

				glcodesPicker = new myGLCodesPicker("GL Account Code", "GLCodes", this.jobID, false);
				glcodesPicker.RegisterDataChangeNotification("GLCodeID", ColumnChangeNotification);
				glcodesPicker.SetInitialValue("" + dtModel.EXP.GLCodeID);
				glcodesPicker.AutoSearch = true;
				expenseView.AddView(glcodesPicker.pickerView);
				expenseView.AddView(MyUISeparator.Separator());

				// Always added, then hidden by SetExpenseAmountView unless the expense has an
				// analysis id above 0.
				expenseAnalysisPicker = new myAnalysisPicker("ExpAnalysis", "ExpenseAnalysis", this.dtModel.EXP.ExpenseAnalysisID);
				expenseAnalysisPicker.RegisterDataChangeNotification("ExpenseAnalysisItemID", ColumnChangeNotification);
				expenseAnalysisPicker.SetInitialValue("" + dtModel.EXP.ExpenseAnalysisItemID);
				expenseView.AddView(expenseAnalysisPicker.pickerView);
				expenseView.AddView(MyUISeparator.Separator());

				// Hours colon minutes for flow on columns
				unitsPicker = new myDecimalPicker("Units");
				// Units, rate and amount all refresh through SetExpenseAmountView; amount starts
				// from ExpenseRate because the two share that property.
				unitsPicker.RegisterDataChangeNotification("tt_units", ColumnChangeNotification);
				unitsPicker.SetInitialValue(Convert.ToDecimal(dtModel.GetColumn(0, "tt_units")));

				ratePicker = new myDecimalPicker("Rate");
				ratePicker.RegisterDataChangeNotification("tt_rate", ColumnChangeNotification);
				ratePicker.SetInitialValue(Convert.ToDecimal(dtModel.GetColumn(0, "tt_rate")));

				amountPicker = new myDecimalPicker("Amount");
				amountPicker.RegisterDataChangeNotification("amount", ColumnChangeNotification);
				amountPicker.SetInitialValue(this.dtModel.EXP.ExpenseRate);

				// This ViewGroup will be used inside (and hidden if required)
				expUnitView = ObraVexApplication.CurrentActivity.LayoutInflater.Inflate(BelreTor.Resource.Layout.canadian_exp_unit_row, null);
				// Units and rate sit in the two halves of the unit row, and the whole row is shown
				// or hidden as one.
				var expView = (LinearLayout)expUnitView.FindViewById(Resource.Id.expLinearUnit);
				expView.AddView(unitsPicker.pickerView);

				var rateView = (LinearLayout)expUnitView.FindViewById(Resource.Id.rateLinearUnit);
				rateView.AddView(ratePicker.pickerView);

				// This layout uses widget visibility to determine if it or ExpUnitView is visible
				expenseView.AddView(expUnitView);
				expenseView.AddView(amountPicker.pickerView);
				expenseView.AddView(MyUISeparator.Separator());

				// Both ST Paid and Repaid use key/value displayed as NoColor/bold
				STPaidPicker = new myDecimalPicker(dtModel.EXP["lblSTPaid:"].Replace(":", ""));
				STPaidPicker.RegisterDataChangeNotification("STPaid", ColumnChangeNotification);
				STPaidPicker.SetInitialValue(dtModel.EXP.FunctionalTaxPaid, (dtModel.EXP)["formatExpenseCurrencyUsing"]);
				// A minimum width of 100 density-independent units is converted to pixels: density
				// 2.0 gives 200 px.
				STPaidPicker.Text.SetMinimumWidth(Convert.ToInt32(Resources.DisplayMetrics.Density * 100));
				STPaidPicker.ReadOnly = true;

				dummyPicker = new myNotifyOnSelectPicker("   ");
				dummyPicker.RegisterDataChangeNotification("stpaidxxx", ColumnChangeNotification);
				dummyPicker.ReadOnly = true;

				// The same unit row layout is reused with the two frames' weights set to 1.5 and
				// 0.5 for the ST paid pairing.
				stpaidMultiView = ObraVexApplication.CurrentActivity.LayoutInflater.Inflate(BelreTor.Resource.Layout.canadian_exp_unit_row, null);
				((Android.Widget.LinearLayout.LayoutParams)stpaidMultiView.FindViewById<FrameLayout>(Resource.Id.expFrameLabelColon).LayoutParameters).Weight = 1.5f;
				((Android.Widget.LinearLayout.LayoutParams)stpaidMultiView.FindViewById<FrameLayout>(Resource.Id.expFrameUnit).LayoutParameters).Weight = 0.5f;
				var stView = (LinearLayout)stpaidMultiView.FindViewById(Resource.Id.expLinearUnit);
				stView.AddView(STPaidPicker.pickerView);
				var dView = (LinearLayout)stpaidMultiView.FindViewById(Resource.Id.rateLinearUnit);
				dView.AddView(dummyPicker.pickerView);
				stpaidMultiView.FindViewById<ImageView>(Resource.Id.expLaunchMulti).Visibility = ViewStates.Visible;
				// The icon sends the three-space value that the notifyonselect branch maps to the
				// repaid editor.
				stpaidMultiView.FindViewById<ImageView>(Resource.Id.expLaunchMulti).Click += (object sender, EventArgs e) =>
				{
					ColumnChangeNotification("NotifyOnSelect", "   ");
				};
				expenseView.AddView(stpaidMultiView);
				expenseView.AddView(MyUISeparator.Separator());

				txtComments = new myCommentsPicker("Notes");
				txtComments.RegisterDataChangeNotification("tt_Detail", ColumnChangeNotification);
				txtComments.SetInitialValue("" + dtModel.GetColumn(0, "tt_Detail"));
				expenseView.AddView(txtComments.pickerView);
				expenseView.AddView(MyUISeparator.Separator());

				receiptView = (View)ObraVexApplication.CurrentActivity.LayoutInflater.Inflate(BelreTor.Resource.Layout.exp_pickreceipt, null);
				receiptView.FindViewById<TextView>(Resource.Id.expReceiptText).Text = "Receipt";
				if (Timesheets.androidEntryLabelScalingFactor > 1)
				{
					var receiptText = receiptView.FindViewById<TextView>(Resource.Id.expReceiptText);
					// The label width is multiplied by the scaling factor: 100 px at 1.3 becomes
					// 130 px.
					var scale = (float)Convert.ToDouble(receiptText.LayoutParameters.Width) * Timesheets.androidEntryLabelScalingFactor;
					var rtLayout = new LinearLayout.LayoutParams(Convert.ToInt32(scale), receiptText.LayoutParameters.Height);
					receiptText.LayoutParameters = rtLayout;
				}

				expenseView.AddView(receiptView);
				expenseView.AddView(MyUISeparator.Separator());

				// Four buttons come from the receipt row: pick, camera, remove and show. Pick,
				// camera and remove are hidden for a read-only entry, and remove and show are
				// hidden while no receipt file is set, so show stays available on a read-only
				// entry.
				receiptButton = receiptView.FindViewById<ImageButton>(Resource.Id.expReceiptFrom);
				receiptButton.Enabled = true;
				if (Timesheets.CurrentEntryIsReadOnly) receiptButton.Visibility = ViewStates.Invisible;
				else receiptButton.Visibility = ViewStates.Visible;
				receiptButton.Click += (object sender, EventArgs e) =>
				{
					SelectAPicture();
				};

				receiptButton = receiptView.FindViewById<ImageButton>(Resource.Id.expReceiptCamera);
				receiptButton.Enabled = true;
				if (Timesheets.CurrentEntryIsReadOnly) receiptButton.Visibility = ViewStates.Invisible;
				else receiptButton.Visibility = ViewStates.Visible;
				receiptButton.Click += (object sender, EventArgs e) =>
				{
					TakeAPicture();
				};

				receiptButton = receiptView.FindViewById<ImageButton>(Resource.Id.expReceiptRemove);
				receiptButton.Enabled = true;
				if (String.IsNullOrEmpty(dtModel.EXP.ReceiptFile) || Timesheets.CurrentEntryIsReadOnly) receiptButton.Visibility = ViewStates.Invisible;
				else receiptButton.Visibility = ViewStates.Visible;
				receiptButton.Click += (object sender, EventArgs e) =>
				{
					RemoveAttachment();
				};

				receiptButton = receiptView.FindViewById<ImageButton>(Resource.Id.expReceiptShow);
				receiptButton.Enabled = true;
				if (String.IsNullOrEmpty(dtModel.EXP.ReceiptFile)) receiptButton.Visibility = ViewStates.Invisible;
				else receiptButton.Visibility = ViewStates.Visible;
				receiptButton.Click += (object sender, EventArgs e) =>
				{
					SetReceiptImage(false);
				};

				// Preferences related to GL Dimension fields
				if (Timesheets.CurrentUser.ShowGLDimensionsInExpenseApproval)
				{
					// GL dimension pickers are built only under this preference; elsewhere they
					// are null-checked.
					glDimension1Picker = new myAnalysisPicker("GL Dimension1", "GlDimension", 1);
					glDimension1Picker.RegisterDataChangeNotification("GL_Dimension1ID", ColumnChangeNotification);
					glDimension1Picker.SetInitialValue("" + dtModel.EXP.GL_Dimension1ID);
					expenseView.AddView(glDimension1Picker.pickerView);
					expenseView.AddView(MyUISeparator.Separator());

					glDimension2Picker = new myAnalysisPicker("GL Dimension2", "GlDimension", 2);
					glDimension2Picker.RegisterDataChangeNotification("GL_Dimension2ID", ColumnChangeNotification);
					glDimension2Picker.SetInitialValue("" + dtModel.EXP.GL_Dimension2ID);
					expenseView.AddView(glDimension2Picker.pickerView);
					expenseView.AddView(MyUISeparator.Separator());
				}

				// Charge options run first and may notify a charge type change, clearing client,
				// job and stage; read-only rules and the amount view follow. expenseHasChanges is
				// then reset so this setup is not treated as user edits.
				SetChargeableOptions();
				this.SetUpdateableOptions();
				SetExpenseAmountView();
				expenseHasChanges = false;
			}

			catch (System.Exception ex)
			{
				// Any build failure is reported and the form is left as far as it got.
				PELNELINGlobal.InfoMessage("" + ex);
			}
			Timesheets.androidEntryLabelScalingFactor = 1.0f;
		}

		// Controls the visibility of amount texts and field/type from expense as they are mutually exclusive
		private void SetExpenseAmountView()
		{
			// Everything is hidden first, then exactly one of the units/rate row or the amount row
			// is shown, so repeated calls never leave both visible.
			expUnitView.Visibility = ViewStates.Gone;
			amountPicker.pickerView.Visibility = ViewStates.Gone;

			// When GL Codes Selection...ensure the analysis is hidden first and then possibly reset below
			if (expenseAnalysisPicker != null)
			{
				expenseAnalysisPicker.pickerView.Visibility = ViewStates.Gone;
			}

			if (dtModel.EXP.IsUnitRate)
			{
				expUnitView.Visibility = ViewStates.Visible;
				unitsPicker.SetInitialValue(dtModel.EXP.Units);
				// Units are shown through DecimalHoursToString; rate uses the expense's
				// formatUnitRateUsing format string.
				unitsPicker.Text.Text = Timesheets.DecimalHoursToString(dtModel.EXP.Units, "", 3);

				ratePicker.Text.Text = string.Format(dtModel.EXP["formatUnitRateUsing"], dtModel.EXP.ExpenseRate);

				// Clear from multiple calls
				expUnitView.FindViewById<ImageView>(Resource.Id.expLaunchMulti).Visibility = ViewStates.Gone;

				// A relative hours expense and UseMaps preference will put up the maps icon
				if (dtModel.EXP.UseMaps)
				{
					// The map icon appears only for unit/rate expenses with UseMaps. Its result
					// returns as a tt_units notification, debounced by the shared lastClickTime.
					expUnitView.FindViewById<ImageView>(Resource.Id.expLaunchMulti).Visibility = ViewStates.Visible;

					expUnitView.FindViewById<ImageView>(Resource.Id.expLaunchMulti).Click += (object sender, EventArgs e) =>
					{
						var thisNow = DateTime.Now;
						var timeDiff = (thisNow - this.lastClickTime);
						if (timeDiff.TotalMilliseconds < this.lastClickThreshold) return;     // exit gracefully
						lastClickTime = thisNow;

						Android.Support.V4.App.Fragment fragment = new MapExpenseViewFragment(this.dtModel.EXP, ColumnChangeNotification, "tt_units");
						this.SupportFragmentManager.BeginTransaction().Replace(Resource.Id.base_linear_layout, fragment).AddToBackStack(null).Commit();
					};
				}
			}
			else
			{
				// The amount is formatted with the expense's currency format. AutoSearch is reset
				// to false on each call and turned back on only for per diem expenses.
				amountPicker.Text.Text = string.Format(dtModel.EXP["formatExpenseCurrencyUsing"], dtModel.EXP.ExpenseRate);
				amountPicker.AutoSearch = false;

				// A per diem expense will put up the search icon with value editing enabled
				if (dtModel.EXP.PerDiemExpense)
				{
					// Per diem expenses open the per diem editor from the amount row; the amount
					// stays editable and the rate is locked.
					amountPicker.AutoSearch = true;
					amountPicker.pickerView.FindViewById<ImageView>(Resource.Id.myPickerArrow).Visibility = ViewStates.Visible;
					amountPicker.ReadOnly = false;
					ratePicker.ReadOnly = true;
				}

				amountPicker.pickerView.Visibility = ViewStates.Visible;
			}

			// When GL Codes Selection ... This is a view that is added when a base expense has mutiple versions requiring selection
			if (dtModel.EXP.ExpenseAnalysisID > 0)
			{
				// The analysis list is replaced with the entries for this expense's analysis id,
				// and its label is set to that analysis's name.
				expenseAnalysisPicker.dataModel.dtModel = new ExpAnalysisPickerView("ExpenseAnalysis", this.dtModel.EXP.ExpenseAnalysisID);
				expenseAnalysisPicker.SetInitialValue("" + dtModel.EXP.ExpenseAnalysisItemID);
				expenseAnalysisPicker.pickerView.FindViewById<TextView>(Resource.Id.expReceiptText).Text = expenseAnalysisPicker.dataModel.dtModel.AnalysisName;
				expenseAnalysisPicker.mappedLabel = expenseAnalysisPicker.dataModel.dtModel.AnalysisName;
				expenseAnalysisPicker.pickerView.Visibility = ViewStates.Visible	;
			}

			// Both stpaid and repaid are tax based values
			STPaidPicker.SetInitialValue(dtModel.EXP.FunctionalTaxPaid, (dtModel.EXP)["formatExpenseCurrencyUsing"]);

			// To show/hide dependant fields if the UI is up
			SetDependantUpdateableOptions(false);
		}

		private void SetChargeableOptions()
		{
			if (txtChargeable.On)
			{
				// The model is notified only when it disagrees with the switch, so calling this
				// during setup on a consistent record changes no data.
				if (Convert.ToInt32(dtModel.GetColumn(0, "tt_ChargeTypeID")) != GarraLix.Services.Timesheets.CHARGEABLE)
				{
					ColumnChangeNotification("tt_ChargeTypeID", GarraLix.Services.Timesheets.CHARGEABLE);
				}
				clientPicker.ReadOnly = false;
				jobPicker.ReadOnly = false;
				stagePicker.ReadOnly = false;
			}
			else
			{
				if (Convert.ToInt32(dtModel.GetColumn(0, "tt_ChargeTypeID")) != GarraLix.Services.Timesheets.NON_CHARGEABLE)
				{
					// Switching off zeroes client, job and stage through notifications, client
					// first, so each cascade runs on the cleared values.
					ColumnChangeNotification("tt_ChargeTypeID", GarraLix.Services.Timesheets.NON_CHARGEABLE);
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


		//*******************************************************************************************
		//
		// 2.901 cross over
		//
		//*******************************************************************************************

		private void SetUpdateableOptions()
		{
			// A read-only entry locks every control that exists; null checks cover pickers built
			// only under some preferences.
			if (Timesheets.CurrentEntryIsReadOnly)
			{
				// Specific metadata omit the ChargeableType if set to non charge
				if (txtChargeable != null) { txtChargeable.Enabled = false; };
				if (clientPicker != null) { clientPicker.ReadOnly = true; };
				if (jobPicker != null) { jobPicker.ReadOnly = true; };
				if (datePicker != null) { datePicker.ReadOnly = true; };
				if (stagePicker != null) { stagePicker.ReadOnly = true; };
				if (expensePicker != null) { expensePicker.ReadOnly = true; };
				if (countryPicker != null) { countryPicker.ReadOnly = true; };
				if (referencePicker != null) { referencePicker.ReadOnly = true; };
				if (unitsPicker != null) { unitsPicker.ReadOnly = true; };
				if (STPaidPicker != null) { STPaidPicker.ReadOnly = true; };
				if (txtComments != null) { txtComments.ReadOnly = true; };
				if (ratePicker != null) { ratePicker.ReadOnly = true; };
				if (amountPicker != null) { amountPicker.ReadOnly = true; };

				// Specific metadata for personalisation and analysis
				if (provincePicker != null) { provincePicker.ReadOnly = true; };
				if (glcodesPicker != null) { glcodesPicker.ReadOnly = true; };
				if (glDimension1Picker != null) { glDimension1Picker.ReadOnly = true; };
				if (glDimension2Picker != null) { glDimension2Picker.ReadOnly = true; };
				if (expenseAnalysisPicker != null) { expenseAnalysisPicker.ReadOnly = true; };
			}
			else
			{
				// Specific metadata omit the ChargeableType if set to non charge
				if (this.txtChargeable != null) { this.txtChargeable.Enabled = true; };
				if (this.clientPicker != null) { clientPicker.ReadOnly = false; };
				if (jobPicker != null) { jobPicker.ReadOnly = false; };
				if (datePicker != null) { datePicker.ReadOnly = false; };
				if (stagePicker != null) { stagePicker.ReadOnly = false; };
				if (expensePicker != null) { expensePicker.ReadOnly = false; };
				// Country is locked for per diem expenses. ST paid is locked when tax editing is
				// disabled or the expense is factored. Rate is editable only when EditUnitRate is
				// set.
				if (countryPicker != null) { countryPicker.ReadOnly = (dtModel.EXP.PerDiemExpense); };
				if (referencePicker != null) { referencePicker.ReadOnly = false; };
				if (unitsPicker != null) { unitsPicker.ReadOnly = false; };
				if (STPaidPicker != null) { STPaidPicker.ReadOnly = (dtModel.EXP.DisableTaxEditing || dtModel.EXP.IsFactoredExpense); };
				if (txtComments != null) { txtComments.ReadOnly = false; };
				if (ratePicker != null) { ratePicker.ReadOnly = !dtModel.EXP.EditUnitRate; };
				if (amountPicker != null) { amountPicker.ReadOnly = false; };

				// Specific metadata for personalisation and analysis
				if (provincePicker != null) { provincePicker.ReadOnly = false; };
				if (glcodesPicker != null) { glcodesPicker.ReadOnly = false; };
				if (glDimension1Picker != null) { glDimension1Picker.ReadOnly = false; };
				if (glDimension2Picker != null) { glDimension2Picker.ReadOnly = false; };
				if (expenseAnalysisPicker != null) { expenseAnalysisPicker.ReadOnly = false; };

				// The dependent pass then locks fields again if no expense type, or no required
				// province, has been chosen.
				SetDependantUpdateableOptions(false);
			}
		}

		private void SetDependantUpdateableOptions(bool setResponder)
		{
			// Does nothing for a read-only entry, whose locks SetUpdateableOptions has already
			// applied.
			if (!Timesheets.CurrentEntryIsReadOnly)
			{
				// Most fields stay locked until an expense type is chosen. With province entries
				// present they also wait for a province above 0.
				if (dtModel.EXP.ExpenseID > 0)
				{
					// If expense has been selected and a province map exists, and this fun method has been called on a 
					// province change request, then ignore any action as it is running in a type selection context
					// else set countryPicker, stPaidREpaid, comments, payinfo, analysis fields
					if (dtModel.EXP.ProvinceID > 0 || provincePicker == null || provincePicker.dataModel.dtModel.Count == 0)
					{
						if (countryPicker != null) { countryPicker.ReadOnly = (dtModel.EXP.PerDiemExpense); };
						if (glcodesPicker != null) { glcodesPicker.ReadOnly = false; };
						if (referencePicker != null) { referencePicker.ReadOnly = false; };
						if (unitsPicker != null) { unitsPicker.ReadOnly = false; };
						if (STPaidPicker != null) { STPaidPicker.ReadOnly = (dtModel.EXP.DisableTaxEditing || dtModel.EXP.IsFactoredExpense); };
						if (txtComments != null) { txtComments.ReadOnly = false; };
						if (ratePicker != null) { ratePicker.ReadOnly = !dtModel.EXP.EditUnitRate; };
						if (amountPicker != null) { amountPicker.ReadOnly = false; };
						if (glDimension1Picker != null) { glDimension1Picker.ReadOnly = false; };
						if (glDimension2Picker != null) { glDimension2Picker.ReadOnly = false; };
						if (expenseAnalysisPicker != null) { expenseAnalysisPicker.ReadOnly = false; };

					}

					if (provincePicker != null) { provincePicker.ReadOnly = false; };
				}

				// otherwise make them all readonly as they are dependant on an expense having been selected
				else
				{
					if (countryPicker != null) { countryPicker.ReadOnly = true; };
					if (provincePicker != null) { provincePicker.ReadOnly = true; };
					if (glcodesPicker != null) { glcodesPicker.ReadOnly = true; };
					if (STPaidPicker != null) { STPaidPicker.ReadOnly = true; };
					if (referencePicker != null) { referencePicker.ReadOnly = true; };
					if (unitsPicker != null) { unitsPicker.ReadOnly = true; };
					if (repaidPicker != null) { repaidPicker.ReadOnly = true; };
					if (txtComments != null) { txtComments.ReadOnly = true; };
					if (ratePicker != null) { ratePicker.ReadOnly = true; };
					if (amountPicker != null) { amountPicker.ReadOnly = true; };
					if (glDimension1Picker != null) { glDimension1Picker.ReadOnly = true; };
					if (glDimension2Picker != null) { glDimension2Picker.ReadOnly = true; };
					if (expenseAnalysisPicker != null) { expenseAnalysisPicker.ReadOnly = true; };

					// Ensuring that even the readonly viewing moves onto the right field so user is notified
					if (setResponder)
					{
						expensePicker.Text.Focusable = true;
						expensePicker.Text.FocusableInTouchMode = true;
						expensePicker.Text.RequestFocus();
					}
				}
			}
		}

		public void RemoveAttachment()
		{
			// The file is removed through the model, then ReceiptFile is cleared through a
			// notification so the change counts as unsaved; show and remove are then hidden.
			dtModel.RemoveAttachment(dtModel.EXP.ReceiptFile);
			ColumnChangeNotification("receiptfile", "");
			receiptButton = receiptView.FindViewById<ImageButton>(Resource.Id.expReceiptShow);
			receiptButton.Visibility = ViewStates.Invisible;
			receiptButton = receiptView.FindViewById<ImageButton>(Resource.Id.expReceiptRemove);
			receiptButton.Visibility = ViewStates.Invisible;
		}

		public void TakeAPicture()
		{
			try
			{
				// The camera editor is pushed as a fragment, and show/remove are made visible
				// right after the transaction is committed. Exceptions are reported rather than
				// thrown.
				ProcessReceiptFunction("TakeAPicture");

				receiptButton = receiptView.FindViewById<ImageButton>(Resource.Id.expReceiptShow);
				receiptButton.Visibility = ViewStates.Visible;
				receiptButton = receiptView.FindViewById<ImageButton>(Resource.Id.expReceiptRemove);
				receiptButton.Visibility = ViewStates.Visible;
			}
			catch (Exception ex)
			{
				PELNELINGlobal.InfoMessage(string.Format("Error using camera: " + ex.Message));
			}
		}

		public void SelectAPicture()
		{
			// Same as TakeAPicture with the gallery function name, but without its exception
			// handling.
			ProcessReceiptFunction("SelectAPicture");

			receiptButton = receiptView.FindViewById<ImageButton>(Resource.Id.expReceiptShow);
			receiptButton.Visibility = ViewStates.Visible;
			receiptButton = receiptView.FindViewById<ImageButton>(Resource.Id.expReceiptRemove);
			receiptButton.Visibility = ViewStates.Visible;
		}

		public void SetReceiptImage(bool SelectedFromCamera)
		{
			// Acts only when a receipt file is set. Show stays visible, and remove is hidden for a
			// read-only entry. Failures opening the viewer are swallowed.
			if (!String.IsNullOrEmpty(dtModel.EXP.ReceiptFile))
			{
				receiptButton = receiptView.FindViewById<ImageButton>(Resource.Id.expReceiptShow);
				receiptButton.Visibility = ViewStates.Visible;
				receiptButton = receiptView.FindViewById<ImageButton>(Resource.Id.expReceiptRemove);
				if (Timesheets.CurrentEntryIsReadOnly) receiptButton.Visibility = ViewStates.Invisible;
				else receiptButton.Visibility = ViewStates.Visible;
					
				try
				{
					ProcessReceiptFunction("showAPicture");
				}
				catch (Exception)
				{
					// do nothing
				}
			}
		}

		public void ProcessReceiptFunction(string function)
		{
			// The function name ("TakeAPicture", "SelectAPicture" or "showAPicture") and the model
			// are handed to the fragment. It replaces the form container on the back stack, so
			// back returns to the form.
			Android.Support.V4.App.Fragment fragment = new ReceiptFileFragment(function, dtModel);
			SupportFragmentManager.BeginTransaction().Replace(Resource.Id.base_linear_layout, fragment).AddToBackStack(null).Commit();
		}

	}
}
