/*
 * Runs an Android screen for adding or editing one expense entry. The entry is held in row 0 of an
 * ExpNewEntryView and in its EXP object. CreateNewEntryView builds the form from picker controls,
 * and each picker reports edits back through ColumnChangeNotification. That method stores the
 * value and then resets the fields that depend on it: client to job, and job to stage, expense
 * type and GL code. Search, repaid and receipt screens open as fragments over frag_frame_layout
 * and go on the back stack; while one is open the menu is hidden and Back closes it.
 * UpdateDatabaseAndExit saves the entry, and leaving any other way asks first when there are
 * unsaved changes.
 */
using System;
using System.Diagnostics;
using Android.App;
using Activity = Android.App.Activity;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Microsoft.AppCenter.Analytics;
using BelreTor.Helpers;
using GarraLix.Services;
using GarraLix.ViewModels;

namespace BelreTor
{
    /// <summary>
    /// ConfigurationChanges for orientation and screen size keep the activity from being recreated
    /// on rotation, so the built form and its model stay as they are.
    /// </summary>
    [Activity(Label = "CanadianExpEntryViewActivity",ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
	public class CanadianExpEntryViewActivity : Android.Support.V4.App.FragmentActivity
	{
		/// <summary>
		/// Set by ColumnChangeNotification for every edit except opening a search; cleared after
		/// the form is built so notifications fired during setup don't count as user edits.
		/// </summary>
		private bool expenseHasChanges = false;
		/// <summary>
		/// Lets OnBackPressed reach the base call; until it is true, Back asks about unsaved
		/// changes instead of leaving.
		/// </summary>
		private bool backButtonHandled = false;
		private TextView miBackButton;
		private TextView miRightButton;
		/// <summary>
		/// Model for the entry; column reads and writes use row 0, and expense-specific values live
		/// on its EXP object.
		/// </summary>
		private ExpNewEntryView dtModel;
		private float rowHeight = 50f;
		private float labelWidth = 90f;
		private float labelMargin = 15f;
		private float switchTopMargin = 10f;
		float HeaderRowHeight = 70f;
		float lineThickness = 0.5f;
		float lineMargin = 15f;
		float lineWidth = 1000f;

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
		private myTaskPicker taskPicker;
		private myStatePicker statePicker;
		private myHoursPicker timePicker;
		private myCommentsPicker txtComments;
		private myStartTimePicker startTimePicker;
		private View expUnitView;
		private View stpaidMultiView;
		private LinearLayout expAmountView;
		private View receiptsPicker;
		/// <summary>
		/// Reused for each of the four receipt buttons in turn, so after any call it refers to
		/// whichever button was looked up last.
		/// </summary>
		private ImageButton receiptButton;
		private bool selectPictureAfterTakingPhoto = true;
		private View receiptView;
		private View expStatusReject;
		private Button expClearRejectButton;
		private myTextPicker approvalStatus;
		private myTextPicker approvalReject;
		/// <summary>
		/// Set when a search fragment is opened, so the next tt_JobID or tt_ClientID notification
		/// rebuilds that picker's adapter and redisplays the value; those cases clear it again.
		/// </summary>
		private bool searchRefreshRequired;
		private bool txtCommentsIsActive = false;

		private string jobID;
		/// <summary>
		/// Job seen by the last tt_JobID cascade; comparing it with jobID decides whether stage,
		/// expense type and GL code must be reset.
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

		protected override void OnStart()
		{
			base.OnStart();
			// Registered here so code that reaches the current activity through
			// ObraVexApplication, such as the open-search check, finds this one.
			ObraVexApplication.CurrentActivity = this;

			if (dtModel.LastErrorMessage.Length > 1)
			{
				var messageDialog = new Helpers.MessageDialog();
				messageDialog.Show(dtModel.LastErrorMessage, "Timesheet Entry Errors");
			}
		}

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			// While a fragment is on the back stack the method returns before installing the
			// Cancel and Done bar, so neither can act beneath a search or receipt screen.
			if (this.SupportFragmentManager.BackStackEntryCount > 0) return false;
			var defResult = base.OnCreateOptionsMenu(menu);
			var actBar = this.ActionBar;

			actBar.SetDisplayOptions(ActionBarDisplayOptions.ShowHome | ActionBarDisplayOptions.ShowCustom, ActionBarDisplayOptions.ShowHome | ActionBarDisplayOptions.ShowCustom);
			// Replaces the title area with a custom layout; its title text is copied from the
			// ActionBar title set during creation.
			actBar.SetCustomView(Resource.Layout.de_stg_action_bar_layout);

			miBackButton = actBar.CustomView.FindViewById<TextView>(Resource.Id.badgeButtonId);
			miBackButton.Text = "Cancel";
			// Cancel goes through OnBackPressed so the unsaved-changes prompt still applies.
			miBackButton.Click += delegate { OnBackPressed(); };

			var actBarTitleView = actBar.CustomView.FindViewById<TextView>(Resource.Id.actionBarTitleId);
			actBarTitleView.Text = actBar.Title;

			miRightButton = actBar.CustomView.FindViewById<TextView>(Resource.Id.rightButtonId);
			miRightButton.Text = "Done";
			// Done saves, and leaves only if the save succeeds.
			miRightButton.Click += delegate { UpdateDatabaseAndExit(); };

			return defResult;
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			// Menu actions are ignored while a fragment covers the form.
			if (this.SupportFragmentManager.BackStackEntryCount > 0) return false;
			var defResult = base.OnOptionsItemSelected(item);

			switch (item.ItemId)
			{
				case Android.Resource.Id.Home:
					OnBackPressed();
					defResult = true;
					break;
				default:
					// Item 1 of group 1 saves the entry; any other grouped item falls through with
					// the base result.
					if (item.GroupId == 1)
					{
						switch (item.ItemId)
						{
							case 1:
								UpdateDatabaseAndExit();
								break;
						}
					}
					break;
			}
			return defResult;
		}

		public void UpdateDatabaseAndExit()
		{
			// The switch state is written to the charge type right before saving, so the saved
			// value matches the switch even if no notification ran.
			if (txtChargeable.On)
			{
				dtModel.SetColumn(0, "tt_ChargeTypeID", Timesheets.CHARGEABLE);
			}
			else
			{
				dtModel.SetColumn(0, "tt_ChargeTypeID", Timesheets.NON_CHARGEABLE);
			}

			// A result below 1 counts as failure: the screen stays open and shows the model's
			// error message.
			if (dtModel.SaveData() < 1)
			{
				var messageDialog = new Helpers.MessageDialog();
				messageDialog.Show(dtModel.LastErrorMessage, "Expense Entry Errors");
				return;
			}

			// Marks the exit as handled so OnBackPressed finishes the activity instead of
			// prompting again.
			backButtonHandled = true;
			OnBackPressed();
		}

		/// <summary>
		/// Single entry point for edits from every picker, the search fragment and this class's own
		/// cascades. Names are matched in lower case. The first switch stores the value and the
		/// second resets the fields that depend on client, job or charge type, often by calling
		/// this method again.
		/// </summary>
		public void ColumnChangeNotification(string Name, object Value)
		{
			var hasChanges = true;

			switch (Name.ToLower())
			{
				case "tt_tsday":
					// The value is a day offset from the timesheet start; for example, 2 on a
					// period starting Monday stores Wednesday.
					dtModel.SetColumn(0, Name, GarraLix.Services.Timesheets.CurrentUser.SelectedTimesheetStartDate.AddDays(Convert.ToInt32(Value)));
						break;
				case "tt_stageid":
					// Negative stage keys are stored as 0.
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
					// The job is written to both job columns.
					dtModel.SetColumn(0, "tsx_job_no", Value);
					var clientID = (dtModel.GetColumn(0, "tt_ClientID")).ToString();
					// The client is looked up from the job in three cases: when returning from a
					// search, when no client is set, or when the set client isn't the job's
					// client. For example, a job picked by search fills in its client and narrows
					// the job list to that client.
					if (searchRefreshRequired || clientID == null || clientID.Length < 1 || clientID == "0" || clientID != GarraLix.Services.Timesheets.CurrentUser.GetJobClient(Convert.ToString(Value)))
					{
						clientID = GarraLix.Services.Timesheets.CurrentUser.GetJobClient(Convert.ToString(Value));
						if (clientID != null && clientID.Length > 0 && clientID != "0")
						{
							dtModel.SetColumn(0, "tt_ClientID", clientID);
							clientPicker.SetInitialValue(clientID);
							jobPicker.dataModel = new JobPickerAdapter(this, null, Convert.ToString(clientID));
						}
					// After a search the job picker is redisplayed from the stored column and the
					// flag is consumed, so the next change takes the normal path.
					if (searchRefreshRequired)
					{
						searchRefreshRequired = false;
						jobPicker.SetInitialValue((dtModel.GetColumn(0, "tt_JobID")).ToString());
					}
			}
					dtModel.EXP.ChangeJobs();
					break;

				case "searchcontroller":
					// Opening a search edits nothing, so it doesn't mark the entry changed.
					hasChanges = false;
					var id = "";
					var fromClients = false;
					// A job search is scoped by the current client and refused without one; a GL
					// code search is scoped by the current job.
					if (Convert.ToString(Value).ToLower() == "jobs")
					{
						id = (dtModel.GetColumn(0, "tt_ClientID")).ToString();
						if (id == null || id.Length < 1 || id == "0")
						{
							var messageDialog = new Helpers.MessageDialog();
							messageDialog.Show("You must select a client first", "Search Form Warning");
							fromClients = true;
						}
					}
					else if (Convert.ToString(Value).ToLower() == "glcodes")
					{
						id = (dtModel.GetColumn(0, "tt_JobID")).ToString();
					}

					// The warning has been shown, so no search opens.
					if (fromClients) break;

					// Opening is skipped when a fragment tagged SearchView is already present.
					if (ObraVexApplication.CurrentActivity.SupportFragmentManager.FindFragmentByTag("SearchView") != null) break;

					searchRefreshRequired = true;
					// The fragment receives this method as a delegate, together with the search
					// type and the scope id.
					var searchActivity = new Fragments.SearchViewFragment(Value.ToString(), ColumnChangeNotification, id);
					this.SupportFragmentManager.BeginTransaction().Replace(Resource.Id.frag_frame_layout, searchActivity).AddToBackStack(null).Commit();

					break;
					
				case "tt_startdatetime":
					// Only the date part is kept as the incurred date; the time is dropped.
					dtModel.EXP.IncurredDate = Convert.ToDateTime(Value).Date;
					break;

				case "expenseid":
					// The current type's units or rate is zeroed through this method. Then all
					// three amount pickers and the repaid amount are cleared before the new type
					// is stored.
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
					dtModel.EXP.CurrencyAmount = 0m;
					dtModel.EXP.ExpenseID = Convert.ToInt32(Value);
					// GL codes are reloaded for the current job; when there are several codes, the
					// chosen one is kept only if previousJobID equals jobID.
					SetExpenseAmountView();
					SetGLCodePicker(previousJobID, jobID);
					break;

				case "amount":
					// Amount and rate both write ExpenseRate; which picker shows it depends on
					// IsUnitRate.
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
					// Repaid sets CurrencyAmount, and the displayed amounts are refreshed
					// afterwards.
					dtModel.EXP.CurrencyAmount = Convert.ToDecimal(Value);
					SetExpenseAmountView();
					break;

				case "stpaid":
					dtModel.EXP.FunctionalTaxPaid = Convert.ToDecimal(Value);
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

				case "provinceid":
					dtModel.EXP.ProvinceID = Convert.ToInt32(Value);
					// A province change redraws the amounts and reapplies the locks, since the
					// amount fields wait for a province.
					SetExpenseAmountView();
						break;

				case "reference":
					var val = Convert.ToString(Value);
					// References are cut to 12 characters, so a 15-character value keeps its first
					// 12; the picker is then reset to show the stored text.
					if (!string.IsNullOrEmpty(val) && val.Length > 12)
					{
						dtModel.EXP.Reference = val.Substring(0, 12);
					}
					else
					{
						dtModel.EXP.Reference = val;
					}
					referencePicker.SetInitialValue((dtModel.EXP.Reference).ToString());
					break;

				case "tt_clientid":

					// After a search the client adapter is rebuilt before the value is displayed,
					// so the picker works from a fresh client list.
					if (searchRefreshRequired)
					{
						searchRefreshRequired = false;
						clientPicker.dataModel = new ClientPickerAdapter(this, null);
					}

					dtModel.SetColumn(0, Name, Value);
					clientPicker.SetInitialValue((dtModel.GetColumn(0, "tt_ClientID")).ToString());
					
					break;

				case "notifyonselect":
					switch (Convert.ToString(Value).ToLower())
					{
						// Only a value of three spaces opens the repaid fragment, which works on
						// dtModel.EXP; any other value still marks the entry changed.
						case "   ":
							var repaidFragment = new Fragments.CanadianExpRepaidViewFragment(dtModel.EXP);
							this.SupportFragmentManager.BeginTransaction().Replace(Resource.Id.frag_frame_layout, repaidFragment).AddToBackStack(null).Commit();
							break;
					}
					break;

				case "tt_wiprejectionid":
					// Clearing or changing the rejection reapplies the read-only and dependent
					// locks.
					dtModel.SetColumn(0, Name, Value);
					SetUpdateableOptions();
					break;
				
				case "glcodes":
					// A GL code from search is shown in a picker reloaded for the current job,
					// then stored through the glcodeid case.
					glcodesPicker.dataModel = new GLCodesPickerAdapter(this, null, jobID, false);
					glcodesPicker.SetInitialValue(Convert.ToString(Value));
					ColumnChangeNotification("GLCodeID", Value);
					break;
				
				case "glcodeid":
					dtModel.EXP.GLCodeID = Convert.ToInt32(Value);
					break;
				
				default:
					// Any name without its own case, such as tt_WIPStatusID, is written to row 0
					// unchanged.
					dtModel.SetColumn(0, Name, Value);
					break;
			}

			// This runs after the recursive calls above, so nested cascades also mark the entry.
			if (hasChanges) expenseHasChanges = true;

			// Dependent resets run after the value is stored, so the lookups below read the new
			// value.
			switch (Name.ToLower())
			{
				case "tt_clientid":
					// The job list is narrowed to the new client, and a job shown before the
					// change is cleared together with tt_ChargeAcID.
					jobPicker.dataModel = new JobPickerAdapter(this, null, Convert.ToString(Value));
					if (!string.IsNullOrEmpty(jobPicker.Text.Text))
					{
						ColumnChangeNotification("tt_JobID", 0);
						jobPicker.Text.Text = "";
						jobPicker.SetInitialValue("0");
						ColumnChangeNotification("tt_ChargeAcID", 0);
					}

					var defVal = Convert.ToString(Value);
					if (defVal != null && defVal.Length > 0 && defVal != "0")
					{
						// A client with exactly one job gets that job selected automatically,
						// which runs the whole job cascade.
						if (jobPicker.dataModel.dtModel.Count == 1)
						{
							var key = jobPicker.dataModel.dtModel.GetKey(0).ToString();
							ColumnChangeNotification("tt_JobID", key);
							jobPicker.SetInitialValue(key);
						}
					}
					break;

				case "tt_jobid":
					// Rate type is reset on every job notification.
					dtModel.SetColumn(0, "tt_RateType", 0);
					// jobID is read back from the column, so it matches what the first switch
					// stored.
					jobID = (dtModel.GetColumn(0, "tt_JobID")).ToString();
					stagePicker.dataModel = new StagePickerAdapter(this, null, jobID);
					// The first stage is picked when the job has exactly one stage. It is also
					// picked when the job changed, the job has stages and employee preference
					// option 144 is false. For example, a new job with three stages gets its first
					// stage unless option 144 is set.
					if (stagePicker.dataModel.dtModel.Count == 1 || (jobID != previousJobID && stagePicker.dataModel.dtModel.Count > 0 && !Convert.ToBoolean(GarraLix.Services.Timesheets.CurrentUser.GetEmpprefOption(144))))
					{
						var key = stagePicker.dataModel.dtModel.GetKey(0).ToString();
						// An already chosen stage on the same job is kept; only a changed job or
						// an empty stage takes the default.
						if (jobID != previousJobID || Convert.ToInt32(dtModel.GetColumn(0, "tt_StageID".ToString())) == 0)
						{
							ColumnChangeNotification("tt_StageID", key);
							stagePicker.SetInitialValue(key);
						}
					}
					else
					{
						// A changed job with no default stage leaves the stage empty.
						if (jobID != previousJobID)
						{
							ColumnChangeNotification("tt_StageID", "0");
							stagePicker.Text.Text = "";
							stagePicker.SetInitialValue("0");
						}
					}
					// A changed job invalidates the expense type and GL code. Both are reset, and
					// the type list is rebuilt for the charge type, job and stage now stored.
					if (jobID != previousJobID)
					{
						ColumnChangeNotification("ExpenseID", 0);
						expensePicker.dataModel = new ExpensePickerAdapter(this, null, (dtModel.GetColumn(0, "tt_ChargeTypeID")).ToString(), (dtModel.GetColumn(0, "tt_JobID")).ToString(), (dtModel.GetColumn(0, "tt_StageID")).ToString(), false);
						expensePicker.Text.Text = "";
						SetGLCodePicker(previousJobID, jobID);
					}
					// Updated last so every comparison above sees the job as it was before this
					// notification.
					previousJobID = jobID;

					break;
				
				case "tt_chargetypeid":
					// Skipped when the expense picker hasn't been built. Otherwise the type is
					// cleared and its list rebuilt, since the adapter takes the charge type.
					if (expensePicker != null)
					{
						ColumnChangeNotification("ExpenseID", 0);
						expensePicker.dataModel = new ExpensePickerAdapter(this, null, (dtModel.GetColumn(0, "tt_ChargeTypeID")).ToString(), (dtModel.GetColumn(0, "tt_JobID")).ToString(), (dtModel.GetColumn(0, "tt_StageID")).ToString(), false);
						expensePicker.Text.Text = "";
					}
					break;
			}
		}

		/// <summary>
		/// Reloads GL codes for newJob. A single code is selected automatically; with several, the
		/// selection is cleared only when the job changed, and the picker then shows GLCodeID. With
		/// no codes the picker isn't redrawn. For example, moving to a job with one code selects
		/// it, while staying on a job with five codes keeps the chosen one.
		/// </summary>
		public void SetGLCodePicker(string oldJob, string newJob)
		{
			glcodesPicker.dataModel = new GLCodesPickerAdapter(this, null, newJob, false);
			var count = Convert.ToInt32(glcodesPicker.dataModel.dtModel.Count);
			if (count > 0)
			{
				if (count == 1)
				{
					ColumnChangeNotification("GLCodeID", glcodesPicker.dataModel.dtModel.GetKey(0).ToString());
					glcodesPicker.SetInitialValue(glcodesPicker.dataModel.dtModel.GetKey(0).ToString());
				}
				else
				{
					if (oldJob != newJob)
					{
						ColumnChangeNotification("GLCodeID", 0);
					}
				}
				glcodesPicker.Text.Text = "";
				glcodesPicker.SetInitialValue(dtModel.EXP.GLCodeID.ToString());
			}
		}

		void CheckRateChange()
		{
		}

		/// <summary>
		/// Applies a search result. The picker's adapter is rebuilt before its value is set, and
		/// the value then goes through ColumnChangeNotification and its cascades.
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
					// Job results are loaded for the client stored on the entry.
					jobPicker.dataModel = new JobPickerAdapter(this, null, (dtModel.GetColumn(0, "tt_ClientID")).ToString());
					jobPicker.SetInitialValue(Convert.ToString(Value));
					ColumnChangeNotification("tt_jobid", Value);
					break;

				case "glcodes":
					glcodesPicker.dataModel = new GLCodesPickerAdapter(this, null, jobID, false);
					glcodesPicker.SetInitialValue(Convert.ToString(Value));
					ColumnChangeNotification("GLCodeID", Value);
					break;
			}
		}

		private void CheckUpdatesHaveBeenSaved()
		{
			// The entry counts as unsaved when the model reports changes or a picker edit set
			// expenseHasChanges.
			if (dtModel.HasUnsavedChanges || expenseHasChanges)
			{
				var messageDialog = new Helpers.MessageDialog();
				
				messageDialog.Confirmation("You have made changes which you have not saved. Would you like to save these changes ?", "Confirmation required", "YES;", 
					(int buttonSelected) => {
						// Button 1 saves, which leaves only if the save succeeds; any other button
						// leaves without saving.
						if (buttonSelected == 1)
						{
							UpdateDatabaseAndExit();
						}
						else
						{
							backButtonHandled = true;
							OnBackPressed();
						}
					});
			}
			else
			{
				backButtonHandled = true;
				OnBackPressed();
			}

		}
		/// <summary>
		/// Back first closes an open fragment, then asks about unsaved changes, and finishes the
		/// activity only once backButtonHandled is set.
		/// </summary>
		public override void OnBackPressed()
		{
			if (this.SupportFragmentManager.BackStackEntryCount > 0)
			{
				this.SupportFragmentManager.PopBackStack();
				return;
			}

			if (backButtonHandled == false)
			{
				CheckUpdatesHaveBeenSaved();
				return;
			}
			base.OnBackPressed();
		}

		/// <summary>
		/// Builds the model from the intent and adds every form row in display order. Some pickers
		/// are created even when their row is hidden, because the cascades and lock methods use
		/// them.
		/// </summary>
		private void CreateNewEntryView(Bundle bundle)
		{
			// Label scaling is raised while the form is built and set back to 1.0 at the end, also
			// after a caught exception.
			GarraLix.Services.Timesheets.androidEntryLabelScalingFactor = 1.3f;

			// Window features must be requested before SetContentView.
			RequestWindowFeature(WindowFeatures.ActionBar
					| WindowFeatures.IndeterminateProgress
						| WindowFeatures.NoTitle
							| WindowFeatures.Progress
		);

			var actvityActionBar = this.ActionBar;
			actvityActionBar.NavigationMode = ActionBarNavigationMode.Standard;
			actvityActionBar.SetHomeButtonEnabled(true);					// imagebutton to left of activity title
			actvityActionBar.SetDisplayHomeAsUpEnabled(true);				// show  "<" at left of activity title
			actvityActionBar.SetIcon(Android.Resource.Color.Transparent);

			// newentry starts empty, jobentry starts on a given job and charge account, and
			// wipentry loads the existing entry with the given wipid. All three use the current
			// user's staff ID and timesheet period.
			var editOption = this.Intent.GetStringExtra("editoption").ToLower();
			switch (editOption)
			{
				case "newentry":
					actvityActionBar.Title = "Add Expense";
					dtModel = new ExpNewEntryView(GarraLix.Services.Timesheets.CurrentUser.TSStaffID, GarraLix.Services.Timesheets.CurrentUser.SelectedTimesheetStartDate,
					GarraLix.Services.Timesheets.CurrentUser.SelectedTimesheetEndDate, 0, "0", "0");
					break;

				case "jobentry":
					actvityActionBar.Title = "Add Expense";
					jobID = this.Intent.GetStringExtra("jobid");
					jobName = this.Intent.GetStringExtra("jobname");
					clientName = this.Intent.GetStringExtra("clientname");
					var chargeACID = this.Intent.GetStringExtra("chargeacid");
					dtModel = new ExpNewEntryView(GarraLix.Services.Timesheets.CurrentUser.TSStaffID, GarraLix.Services.Timesheets.CurrentUser.SelectedTimesheetStartDate,
						GarraLix.Services.Timesheets.CurrentUser.SelectedTimesheetEndDate, 0, jobID, chargeACID);
					break;

				case "wipentry":
					actvityActionBar.Title = "Edit Expense";
					jobID = this.Intent.GetStringExtra("jobid");
					jobName = this.Intent.GetStringExtra("jobname");
					clientName = this.Intent.GetStringExtra("clientname");
					int wipid = Convert.ToInt32(this.Intent.GetStringExtra("wipid"));
					dtModel = new ExpNewEntryView(GarraLix.Services.Timesheets.CurrentUser.TSStaffID, GarraLix.Services.Timesheets.CurrentUser.SelectedTimesheetStartDate,
						GarraLix.Services.Timesheets.CurrentUser.SelectedTimesheetEndDate, wipid, jobID, "0");
					break;
			}

			SetContentView(Resource.Layout.de_cexp_new_entry_form_layout);
			var view = this.FindViewById(Resource.Id.ExpFormScrollView);
			var detailForm = view.FindViewById<LinearLayout>(Resource.Id.newEntryFormLinearLayout);

			// The switch starts on when the stored charge type is chargeable, and a click
			// reapplies the chargeable rules.
			txtChargeable = new MyUISwitch("Chargeable", Convert.ToInt32(dtModel.GetColumn(0, "tt_ChargeTypeID")) == Timesheets.CHARGEABLE);
			txtChargeable.Switch.Click += delegate{ SetChargeableOptions(); };

			try
			{
				detailForm.AddView(MyUISeparator.Separator());
				// The rejection banner appears only for an expense style above 1 and a rejection
				// ID above 1. Its clear button resets the ID through ColumnChangeNotification,
				// which also reapplies the locks.
				if (GarraLix.Services.Timesheets.CurrentUser.CanadianExpensesStyle > 1)
				{
					try
					{
						if (Convert.ToInt32(dtModel.GetColumn(0, "tt_WIPRejectionID")) > 1)
						{
							expStatusReject = ((Activity)ObraVexApplication.CurrentActivity).LayoutInflater.Inflate(Resource.Layout.de_expense_status_reject_layout, null);
							expClearRejectButton = expStatusReject.FindViewById<Button>(Resource.Id.expClearRejectButton);
							expStatusReject.FindViewById<TextView>(Resource.Id.expRejectDescription).Text = GarraLix.Services.Timesheets.CurrentUser.WIPRejectionDescription(Convert.ToInt32(dtModel.GetColumn(0, "tt_WIPRejectionID")));
							expClearRejectButton.Click += delegate
							{
								ColumnChangeNotification("tt_WIPRejectionID", "0");
								expStatusReject.FindViewById<TextView>(Resource.Id.expRejectDescription).Text = "";
							};

							detailForm.AddView(expStatusReject);
							detailForm.AddView(MyUISeparator.Separator());
						}
					}
					catch { }
				}

				try
				{
					// Approval status and rejection are display-only; if looking up either
					// description fails, that row is left out.
					approvalStatus = new myTextPicker("Appr. Status");
					approvalStatus.RegisterDataChangeNotification("tt_WIPStatusID", ColumnChangeNotification);
					approvalStatus.SetInitialValue(GarraLix.Services.Timesheets.CurrentUser.WIPStatusDescription(Convert.ToInt32(dtModel.GetColumn(0, "tt_WIPStatusID"))));
					approvalStatus.ReadOnly = true;
					detailForm.AddView(approvalStatus.pickerView);
					detailForm.AddView(MyUISeparator.Separator());
				}
				catch { }

				try
				{
					approvalReject = new myTextPicker("Reason Rejected");
					approvalReject.RegisterDataChangeNotification("tt_WIPRejectionID", ColumnChangeNotification);
					approvalReject.SetInitialValue(GarraLix.Services.Timesheets.CurrentUser.WIPRejectionDescription(Convert.ToInt32(dtModel.GetColumn(0, "tt_WIPRejectionID"))));
					approvalReject.ReadOnly = true;
					detailForm.AddView(approvalReject.pickerView);
					detailForm.AddView(MyUISeparator.Separator());
				}
				catch { }

				// With non-chargeable disabled the switch is not shown, but SetChargeableOptions
				// and the save still read it.
				if (!GarraLix.Services.Timesheets.CurrentUser.DisableNonChargeable)
				{
					detailForm.AddView(txtChargeable.SwitchView);
					detailForm.AddView(MyUISeparator.Separator());
				}

				datePicker = new myDatePicker("Date", "date");
				datePicker.SetInitialValue(dtModel.EXP.IncurredDate.Date);
				datePicker.RegisterDataChangeNotification("tt_StartDateTime", ColumnChangeNotification);
				detailForm.AddView(datePicker.pickerView);

				detailForm.AddView(MyUISeparator.Separator());

				clientPicker = new myClientPicker("Client", "Clients");
				clientPicker.RegisterDataChangeNotification("tt_ClientID", ColumnChangeNotification);
				clientPicker.SetInitialValue((dtModel.GetColumn(0, "tt_ClientID")).ToString());
				detailForm.AddView(clientPicker.pickerView);
				detailForm.AddView(MyUISeparator.Separator());

				jobPicker = new myJobPicker("Job", "Jobs", (dtModel.GetColumn(0, "tt_ClientID")).ToString());
				jobPicker.RegisterDataChangeNotification("tt_JobID", ColumnChangeNotification);
				jobPicker.SetInitialValue((dtModel.GetColumn(0, "tt_JobID")).ToString());
				detailForm.AddView(jobPicker.pickerView);
				detailForm.AddView(MyUISeparator.Separator());

				// Seeded from the stored job so the first tt_JobID notification treats only a
				// different job as a change.
				previousJobID = (dtModel.GetColumn(0, "tt_JobID")).ToString();
				stagePicker = new myStagePicker("Stage", jobID);
				stagePicker.RegisterDataChangeNotification("tt_StageID", ColumnChangeNotification);
				stagePicker.SetInitialValue((dtModel.GetColumn(0, "tt_StageID")).ToString());
				// The stage row is shown only when employee preference option 14 is true; the
				// picker exists either way.
				if (Convert.ToBoolean(GarraLix.Services.Timesheets.CurrentUser.GetEmpprefOption(14)))
				{
					detailForm.AddView(stagePicker.pickerView);
					detailForm.AddView(MyUISeparator.Separator());
				}

				expensePicker = new myExpensePicker("Type", (dtModel.GetColumn(0, "tt_ChargeTypeID")).ToString(), (dtModel.GetColumn(0, "tt_JobID")).ToString(), (dtModel.GetColumn(0, "tt_StageID")).ToString(), false);
				expensePicker.RegisterDataChangeNotification("ExpenseID", ColumnChangeNotification);
				expensePicker.SetInitialValue((dtModel.GetColumn(0, "ExpenseID")).ToString());
				detailForm.AddView(expensePicker.pickerView);
				detailForm.AddView(MyUISeparator.Separator());

				// The label comes from the EXP text table with its colon removed. The row is added
				// only when there are provinces, and an empty list also lifts the province
				// requirement in SetDependantUpdateableOptions.
				provincePicker = new myProvincePicker(dtModel.EXP["lblProvince:"].Replace(":", ""));
				provincePicker.RegisterDataChangeNotification("ProvinceID", ColumnChangeNotification);
				provincePicker.SetInitialValue((dtModel.EXP.ProvinceID).ToString());
				if (provincePicker.dataModel.dtModel.Count > 0)
				{
					detailForm.AddView(provincePicker.pickerView);
					detailForm.AddView(MyUISeparator.Separator());
				}

				glcodesPicker = new myGLCodesPicker("GL Account Code", "GLCodes", jobID, false);
				glcodesPicker.RegisterDataChangeNotification("GLCodeID", ColumnChangeNotification);
				glcodesPicker.SetInitialValue((dtModel.EXP.GLCodeID).ToString());
				glcodesPicker.AutoSearch = true;
				detailForm.AddView(glcodesPicker.pickerView);
				detailForm.AddView(MyUISeparator.Separator());

				// Units and rate sit side by side in expUnitView and the amount sits in
				// expAmountView; SetExpenseAmountView shows one of the two.
				unitsPicker = new myDecimalPicker("Units");
				unitsPicker.RegisterDataChangeNotification("tt_units", ColumnChangeNotification);
				unitsPicker.SetInitialValue(Convert.ToDecimal(dtModel.GetColumn(0, "tt_units")));

				ratePicker = new myDecimalPicker("Rate");
				ratePicker.RegisterDataChangeNotification("tt_rate", ColumnChangeNotification);
				ratePicker.SetInitialValue(Convert.ToDecimal(dtModel.GetColumn(0, "tt_rate")));

				amountPicker = new myDecimalPicker("Amount");
				amountPicker.RegisterDataChangeNotification("amount", ColumnChangeNotification);
				amountPicker.SetInitialValue(dtModel.EXP.ExpenseRate);

				expUnitView = ((Activity)ObraVexApplication.CurrentActivity).LayoutInflater.Inflate(Resource.Layout.de_cexp_exp_unit_layout, null);
				((ViewGroup)expUnitView.FindViewById<LinearLayout>(Resource.Id.expUnitStackView1)).AddView(unitsPicker.pickerView);
				((ViewGroup)expUnitView.FindViewById<LinearLayout>(Resource.Id.expUnitStackView2)).AddView(ratePicker.pickerView);

				expAmountView = new LinearLayout(this);
				((ViewGroup)expAmountView).AddView(amountPicker.pickerView);

				detailForm.AddView(expUnitView);
				detailForm.AddView(expAmountView);
				detailForm.AddView(MyUISeparator.Separator());
                
				// Tax paid is read-only at first; SetUpdateableOptions decides later whether it
				// can be edited.
				STPaidPicker = new myDecimalPicker(dtModel.EXP["lblSTPaid:"].Replace(":", ""));
				STPaidPicker.RegisterDataChangeNotification("STPaid", ColumnChangeNotification);
				STPaidPicker.SetInitialValue(dtModel.EXP.FunctionalTaxPaid);
				STPaidPicker.ReadOnly = true;

				// A label of three spaces leaves the button beside the tax field without visible
				// text; its right-hand image is made visible.
				var stpaidMultiButton = new myNotifyOnSelectPicker("   ");
                stpaidMultiButton.RegisterDataChangeNotification("stpaidxxx", ColumnChangeNotification);
                ((ImageView)stpaidMultiButton.pickerView.FindViewById<ImageView>(Resource.Id.rightImage)).Visibility = ViewStates.Visible;
				stpaidMultiButton.ReadOnly = true;

				stpaidMultiView = ((Activity)ObraVexApplication.CurrentActivity).LayoutInflater.Inflate(Resource.Layout.de_cexp_exp_unit_layout, null);
				((ViewGroup)stpaidMultiView.FindViewById<LinearLayout>(Resource.Id.expUnitStackView1)).AddView(STPaidPicker.pickerView);
				((ViewGroup)stpaidMultiView.FindViewById<LinearLayout>(Resource.Id.expUnitStackView2)).AddView(stpaidMultiButton.pickerView);
				detailForm.AddView(stpaidMultiView);
				
				detailForm.AddView(MyUISeparator.Separator());

				txtComments = new myCommentsPicker("Notes");
				txtComments.RegisterDataChangeNotification("tt_Detail", ColumnChangeNotification);
				txtComments.SetInitialValue((dtModel.GetColumn(0, "tt_Detail")).ToString());
				detailForm.AddView(txtComments.pickerView);
				detailForm.AddView(MyUISeparator.Separator());
                
				receiptView = ((Activity)ObraVexApplication.CurrentActivity).LayoutInflater.Inflate(Resource.Layout.de_cexp_receipt_row_layout, null);
				receiptView.FindViewById<TextView>(Resource.Id.rmLabel).Text = "Receipt";
				// The receipt label is widened by the scaling factor; for example, a 100 pixel
				// width becomes 130 at 1.3.
				if (GarraLix.Services.Timesheets.androidEntryLabelScalingFactor > 1.0f)
				{
					var rmLabel = receiptView.FindViewById<TextView>(Resource.Id.rmLabel);
					var lp = new LinearLayout.LayoutParams(Convert.ToInt32(rmLabel.LayoutParameters.Width * GarraLix.Services.Timesheets.androidEntryLabelScalingFactor), rmLabel.LayoutParameters.Height);
					rmLabel.LayoutParameters = lp;
				}
                
				detailForm.AddView(receiptView);
				detailForm.AddView(MyUISeparator.Separator());

				// Buttons 1 and 2 pick or take a photo and are hidden for read-only entries.
				// Button 3 removes the receipt and button 4 shows it; both are hidden while no
				// file is attached, and button 3 also for read-only entries.
				receiptButton = receiptView.FindViewById<ImageButton>(Resource.Id.rmImageButton1);
				receiptButton.Enabled = true;
				if (GarraLix.Services.Timesheets.CurrentEntryIsReadOnly)
				{
					receiptButton.Visibility = ViewStates.Invisible;
				}
				else
				{
					receiptButton.Visibility = ViewStates.Visible;
				}
				receiptButton.Click += delegate { SelectAPicture(); };
                
				receiptButton = receiptView.FindViewById<ImageButton>(Resource.Id.rmImageButton2);
				receiptButton.Enabled = true;
				if (GarraLix.Services.Timesheets.CurrentEntryIsReadOnly)
				{
					receiptButton.Visibility = ViewStates.Invisible;
				}
				else
				{
					receiptButton.Visibility = ViewStates.Visible;
				}
				receiptButton.Click += delegate { TakeAPicture(); };

				receiptButton = receiptView.FindViewById<ImageButton>(Resource.Id.rmImageButton3);
				receiptButton.Enabled = true;
				if (string.IsNullOrEmpty(dtModel.EXP.ReceiptFile) || GarraLix.Services.Timesheets.CurrentEntryIsReadOnly)
				{
					receiptButton.Visibility = ViewStates.Invisible;
				}
				else
				{
					receiptButton.Visibility = ViewStates.Visible;
				}
				receiptButton.Click += delegate { RemoveAttachment(); };

				receiptButton = receiptView.FindViewById<ImageButton>(Resource.Id.rmImageButton4);
				receiptButton.Enabled = true;
				if (string.IsNullOrEmpty(dtModel.EXP.ReceiptFile))
				{
					receiptButton.Visibility = ViewStates.Invisible;
				}
				else
				{
					receiptButton.Visibility = ViewStates.Visible;
				}
				receiptButton.Click += delegate { SetReceiptImage(false); };

				// SetUpdateableOptions must follow SetChargeableOptions, which can unlock client,
				// job and stage, so that read-only entries end fully locked.
				SetChargeableOptions();
				SetUpdateableOptions();
				SetExpenseAmountView();
				// Setup calls may have fired notifications, so the flag is reset to start the form
				// unchanged.
				expenseHasChanges = false;
			}
			catch (Exception ex)
			{
				// Any error while building is reported, and the form keeps the rows added so far.
				PELNELINGlobal.InfoMessage(ex.ToString());
			}

			GarraLix.Services.Timesheets.androidEntryLabelScalingFactor = 1.0f;
		}

		/// <summary>
		/// Shows units and rate for unit-rate expenses and the amount otherwise, using the EXP
		/// format strings. It then refreshes the tax paid field and the dependent locks.
		/// </summary>
		private void SetExpenseAmountView()
		{
			// Both rows are hidden first so exactly one ends up visible.
			expUnitView.Visibility = ViewStates.Gone;
			expAmountView.Visibility = ViewStates.Gone;

			if (dtModel.EXP.IsUnitRate)
			{
				expUnitView.Visibility = ViewStates.Visible;
				unitsPicker.Text.Text = GarraLix.Services.Timesheets.DecimalHoursToString(dtModel.EXP.Units, "", 3);
				ratePicker.Text.Text = string.Format(dtModel.EXP["formatUnitRateUsing"], dtModel.EXP.ExpenseRate);
			}
			else
			{
				expAmountView.Visibility = ViewStates.Visible;
				amountPicker.Text.Text = string.Format(dtModel.EXP["formatExpenseCurrencyUsing"], dtModel.EXP.ExpenseRate);
			}
			STPaidPicker.SetInitialValue(dtModel.EXP.FunctionalTaxPaid);
			STPaidPicker.Text.Text = string.Format(dtModel.EXP["formatExpenseCurrencyUsing"], dtModel.EXP.FunctionalTaxPaid);

			SetDependantUpdateableOptions(false);
		}
		
		private void SetChargeableOptions()
		{
			// With the switch on, the entry becomes chargeable and client, job and stage are
			// unlocked. With it off, the entry becomes non-chargeable and those three are cleared
			// and locked.
			if (txtChargeable.On)
			{
				// Notifications fire only when the stored type differs, so reapplying the same
				// state doesn't clear or reset anything.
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
				if (Convert.ToInt32(dtModel.GetColumn(0, "tt_ChargeTypeID")) != Timesheets.NON_CHARGEABLE)
				{
					ColumnChangeNotification("tt_ChargeTypeID", Timesheets.NON_CHARGEABLE);
					// Clearing in client, job, stage order lets each cascade run on an already
					// empty parent.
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

		private void SetUpdateableOptions()
		{
			// A read-only entry locks every field and the switch.
			if (GarraLix.Services.Timesheets.CurrentEntryIsReadOnly)
			{
				if (txtChargeable != null) txtChargeable.Enabled = false;
				if (clientPicker != null) clientPicker.ReadOnly = true;
				if (jobPicker != null) jobPicker.ReadOnly = true;
				if (datePicker != null) datePicker.ReadOnly = true;
				if (stagePicker != null) stagePicker.ReadOnly = true;
				if (expensePicker != null) expensePicker.ReadOnly = true;
				if (countryPicker != null) countryPicker.ReadOnly = true;
				if (referencePicker != null) referencePicker.ReadOnly = true;
				if (unitsPicker != null) unitsPicker.ReadOnly = true;
				if (STPaidPicker != null) STPaidPicker.ReadOnly = true;
				if (txtComments != null) txtComments.ReadOnly = true;
				if (ratePicker != null) ratePicker.ReadOnly = true;
				if (amountPicker != null) amountPicker.ReadOnly = true;
				if (provincePicker != null) provincePicker.ReadOnly = true;
                if (glcodesPicker != null) glcodesPicker.ReadOnly = true;
			}
			else
			{
				if (txtChargeable != null) txtChargeable.Enabled = true;
				if (clientPicker != null) clientPicker.ReadOnly = false;
				if (jobPicker != null) jobPicker.ReadOnly = false;
				if (datePicker != null) datePicker.ReadOnly = false;
				if (stagePicker != null) stagePicker.ReadOnly = false;
				if (expensePicker != null) expensePicker.ReadOnly = false;
				if (countryPicker != null) countryPicker.ReadOnly = false;
				if (referencePicker != null) referencePicker.ReadOnly = false;
				if (unitsPicker != null) unitsPicker.ReadOnly = false;
				// Tax paid stays locked when tax editing is disabled or the expense is factored;
				// rate stays locked unless the type allows editing it.
				if (STPaidPicker != null) STPaidPicker.ReadOnly = dtModel.EXP.DisableTaxEditing || dtModel.EXP.IsFactoredExpense;
				if (txtComments != null) txtComments.ReadOnly = false;
				if (ratePicker != null) ratePicker.ReadOnly = !dtModel.EXP.EditUnitRate;
				if (amountPicker != null) amountPicker.ReadOnly = false;
				if (provincePicker != null) provincePicker.ReadOnly = false;
                if (glcodesPicker != null) glcodesPicker.ReadOnly = false;

				// Dependent rules run last so an entry without an expense type locks its detail
				// fields again.
				SetDependantUpdateableOptions(false);
			}
		}

		/// <summary>
		/// With no expense type (ExpenseID 0) the detail fields are locked until a type is chosen.
		/// The amount fields also wait for a province when the province picker has provinces to
		/// choose from. setResponder
		/// moves focus to the type picker.
		/// </summary>
		private void SetDependantUpdateableOptions(bool setResponder)
		{
			if (!GarraLix.Services.Timesheets.CurrentEntryIsReadOnly)
			{
				if (dtModel.EXP.ExpenseID > 0)
				{
					// Detail fields open once a province is chosen, or when no province list
					// applies.
					if (dtModel.EXP.ProvinceID > 0 || provincePicker == null || provincePicker.dataModel.dtModel.Count == 0)
					{
						if (countryPicker != null) countryPicker.ReadOnly = false;
                        if (glcodesPicker != null) glcodesPicker.ReadOnly = false;
                        if (referencePicker != null) referencePicker.ReadOnly = false;
						if (unitsPicker != null) unitsPicker.ReadOnly = false;
						if (STPaidPicker != null) STPaidPicker.ReadOnly = dtModel.EXP.DisableTaxEditing || dtModel.EXP.IsFactoredExpense;
						if (txtComments != null) txtComments.ReadOnly = false;
						if (ratePicker != null) ratePicker.ReadOnly = !dtModel.EXP.EditUnitRate;
						if (amountPicker != null) amountPicker.ReadOnly = false;
					}
					// The province stays editable whenever a type is chosen, so it can be picked
					// before the other fields open.
					if (provincePicker != null) provincePicker.ReadOnly = false;
				}
				else
				{
					if (countryPicker != null) countryPicker.ReadOnly = true;
					if (provincePicker != null) provincePicker.ReadOnly = true;
                    if (glcodesPicker != null) glcodesPicker.ReadOnly = true;
					
					if (STPaidPicker != null) STPaidPicker.ReadOnly = true;
					if (referencePicker != null) referencePicker.ReadOnly = true;
					if (unitsPicker != null) unitsPicker.ReadOnly = true;
					if (repaidPicker != null) repaidPicker.ReadOnly = true;
					if (txtComments != null) txtComments.ReadOnly = true;
					if (ratePicker != null) ratePicker.ReadOnly = true;
					if (amountPicker != null) amountPicker.ReadOnly = true;

					if (setResponder)
					{
						expensePicker.Text.Focusable = true;
						expensePicker.Text.FocusableInTouchMode = true;
						expensePicker.Text.RequestFocus();
					}
				}
			}
		}

		/// <summary>
		/// Removes the file through the model, clears ReceiptFile, and hides the view and remove
		/// buttons.
		/// </summary>
		public void RemoveAttachment()
		{
			dtModel.RemoveAttachment(dtModel.EXP.ReceiptFile);

			ColumnChangeNotification("receiptfile","");
			receiptButton = receiptView.FindViewById<ImageButton>(Resource.Id.rmImageButton4);
			receiptButton.Visibility = ViewStates.Invisible;
			receiptButton = receiptView.FindViewById<ImageButton>(Resource.Id.rmImageButton3);
			receiptButton.Visibility = ViewStates.Invisible;
		}

		public void TakeAPicture()
		{
			try
			{
				// The camera flow runs in a receipt fragment. The view and remove buttons are
				// shown once it is committed, and errors are reported instead of thrown.
				ProcessReceiptFunction("TakeAPicture");

				receiptButton = receiptView.FindViewById<ImageButton>(Resource.Id.rmImageButton4);
				receiptButton.Visibility = ViewStates.Visible;
				receiptButton = receiptView.FindViewById<ImageButton>(Resource.Id.rmImageButton3);
				receiptButton.Visibility = ViewStates.Visible;
			}
			catch (Exception ex)
			{
				PELNELINGlobal.InfoMessage(string.Format("Error using camera: " + ex.Message));
			}
		}

		public void SelectAPicture()
		{
			// Same as TakeAPicture but for picking an existing image, and without the error
			// handling.
			ProcessReceiptFunction("SelectAPicture");

			receiptButton = receiptView.FindViewById<ImageButton>(Resource.Id.rmImageButton4);
			receiptButton.Visibility = ViewStates.Visible;
			receiptButton = receiptView.FindViewById<ImageButton>(Resource.Id.rmImageButton3);
			receiptButton.Visibility = ViewStates.Visible;
		}

		public void SetReceiptImage(bool SelectedFromCamera)
		{
			// Nothing happens without a receipt file. Otherwise the view button shows, remove
			// shows unless the entry is read-only, and the image opens in a fragment with errors
			// ignored.
			if (!string.IsNullOrEmpty(dtModel.EXP.ReceiptFile))
			{
				receiptButton = receiptView.FindViewById<ImageButton>(Resource.Id.rmImageButton4);
				receiptButton.Visibility = ViewStates.Visible;
				receiptButton = receiptView.FindViewById<ImageButton>(Resource.Id.rmImageButton3);
				if (GarraLix.Services.Timesheets.CurrentEntryIsReadOnly)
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
				catch (Exception) 
				{
				}
			}
		}

		public void ProcessReceiptFunction(string function)
		{
			// The fragment replaces the frame content and joins the back stack, so Back closes it
			// and the menu stays hidden while it is open.
			var receiptFragment = new Fragments.ReceiptFileFragment(function, dtModel);
			this.SupportFragmentManager.BeginTransaction().Replace(Resource.Id.frag_frame_layout, receiptFragment).AddToBackStack(null).Commit();
		}
	}
}
