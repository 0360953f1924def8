/*
 * Shows the selected timesheet week as one list row per day, under a header with the week's dates,
 * a total-hours button and submit, recall and approve buttons driven by bit flags from a shared
 * view model. The adapter builds that model lazily the first time Count is read. Whenever data or
 * the week changes, the activity sets it to null and calls NotifyDataSetChanged, so the next Count
 * rebuilds it, and then it recomputes approval status and totals. State passes between screens
 * through static Timesheets flags such as DataUpdated, TSCReadOnly and TimeTargetReached.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using BelreTor.Fragments;
using GarraLix.Services;

namespace BelreTor
{
	/// <summary>
	/// Orientation and screen-size changes are declared as handled here, so rotating the device
	/// keeps this instance, its adapter and its button state instead of recreating the activity.
	/// </summary>
	[Activity (Label = "DayTotalViewActivity", MainLauncher = false, ParentActivity=typeof(HomeViewActivity), ConfigurationChanges=Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]			
	public class DayTotalViewActivity : FragmentActivity
	{

		TextView miBackButton;
		TextView miRightButton;

		public Button showTotals;
		private Button approveTSCButton;

		private Button recallButton;
		private Button approveButton;
		/// <summary>
		/// Layout weight read from the approve button in OnCreate. Zero means the approval buttons
		/// are off, and SetApprovalStatus then skips them. Otherwise a lone button gets twice this
		/// weight so it fills both slots: with weight 1, a lone button gets 2 and a pair gets 1
		/// each.
		/// </summary>
		private float approveButtonWeight;
		private LinearLayout.LayoutParams recallButtonLayout;
		private LinearLayout.LayoutParams approveButtonLayout;
		private float buttonSpacing = 6f;

		public DayTotalAdapter jobTotalAdapter;

		private ListView list;

		/// <summary>
		/// Static, so it is shared by every instance. It stops a second week picker from opening
		/// until the picker's callback clears it.
		/// </summary>
		static bool alreadyInProgress;
		/// <summary>
		/// Set the first time LoadTimesheetPeriodDetails runs, so later week changes refresh only
		/// the header text and do not stack more click handlers.
		/// </summary>
		private bool periodHandlersAdded;
		
		/// <summary>
		/// A real status is never -1, so the first SetApprovalStatus call always differs and lays
		/// the buttons out.
		/// </summary>
		private int buttonStatus = -1;

		protected override void OnStart()
		{
			base.OnStart();
			// LongClick in the header builds its intent from this shared reference, so it must
			// point at the visible activity.
			ObraVexApplication.CurrentActivity = this;
			
			// Another screen may have changed entries. The flag is consumed here, and dropping the
			// model makes the adapter's Count rebuild it on refresh.
			if (Timesheets.DataUpdated){
				Timesheets.DataUpdated = false;
				if (list != null){
					(list.Adapter as DayTotalAdapter).dtModel = null;
					jobTotalAdapter.NotifyDataSetChanged();
					SetApprovalStatus();
				}
			}
		}

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			// Window features have to be requested before SetContentView is called.
			RequestWindowFeature(WindowFeatures.ActionBar | WindowFeatures.IndeterminateProgress | WindowFeatures.Progress);
			ActionBar.NavigationMode = ActionBarNavigationMode.Standard;
			ActionBar.Title = "Time: Week View";
			ActionBar.SetHomeButtonEnabled(true);
			ActionBar.SetDisplayHomeAsUpEnabled(true);
			ActionBar.SetIcon(17170445);
						
			SetContentView (Resource.Layout.DayTotalView);

			View jobTotalView = FindViewById(Resource.Id.timesheetActivityView);

			// Set the list adapter
			list = jobTotalView.FindViewById<ListView>(Resource.Id.resultsCenterView);
			list.SetBackgroundColor(Android.Graphics.Color.White);

			LoadTimesheetPeriodDetails(jobTotalView, Timesheets.CurrentUser.SelectedTimesheetStartDate, Timesheets.CurrentUser.SelectedTimesheetEndDate);

			// Rows are drawn from the adapter's view model, so no item array is needed.
			string[] items = null; 
			jobTotalAdapter = new DayTotalAdapter (this, items);
			list.Adapter = jobTotalAdapter;

			// setup the click event handler
			list.ItemClick += OnItemClick;

			approveButton = jobTotalView.FindViewById<Button>(Resource.Id.approveTimesheetButton);
			// These LayoutParams objects are kept and changed later. SetApprovalStatus assigns
			// them back to their buttons so the new weights take effect.
			approveButtonLayout = (LinearLayout.LayoutParams)approveButton.LayoutParameters;
			approveButtonWeight = approveButtonLayout.Weight;
			recallButton = jobTotalView.FindViewById<Button>(Resource.Id.recallTimesheetButton);
			recallButtonLayout = (LinearLayout.LayoutParams)recallButton.LayoutParameters;

			// Both buttons stay hidden until SetApprovalStatus picks which ones apply.
			approveButton.Visibility = ViewStates.Invisible;
			recallButton.Visibility = ViewStates.Invisible;

			if (Timesheets.CurrentUser.TSTSCapplies){
				SetApprovalButtons();
			}
			else {
				// A zero weight makes SetApprovalStatus leave the buttons hidden and clear
				// TSCReadOnly.
				approveButtonWeight = 0f;
			}

			showTotals = jobTotalView.FindViewById<Button>(Resource.Id.timesheetTotalValue);
			// The totals fragment replaces the whole activity view and goes on the back stack, so
			// OnBackPressed pops it before leaving the activity.
			showTotals.Click += (c,e) => {
				Android.Support.V4.App.Fragment totalsFragment = new TimesheetTotalsViewFragment();
				SupportFragmentManager.BeginTransaction()
					.Replace(Resource.Id.timesheetActivityView, totalsFragment)
					.AddToBackStack(null).Commit();
			};
			UpdateTotals();
		}

		/// <summary>
		/// Attaches the recall and approve handlers and then applies the current status. The recall
		/// button does several jobs, chosen by the Tag that SetApprovalStatus writes.
		/// </summary>
		private void SetApprovalButtons()
		{
			approveButton.Visibility = ViewStates.Invisible;
			recallButton.Visibility = ViewStates.Invisible;

			if (!Timesheets.CurrentUser.TSTSCapplies){
				approveButtonWeight = 0f;
				return;
			}
			recallButton.Click += (object sender, EventArgs e) =>
			{
				if (recallButton.Tag.ToString() == "recall") {
					// An empty string means success. Any other text is shown to the user as the
					// error.
					string error = jobTotalAdapter.dtModel.RecallTimesheet();
					if (error.Length > 0) {
						var dialog = new Helpers.MessageDialog();
						dialog.Show(error, "Recall Time Sheet");
					}
				}
				else if (recallButton.Tag.ToString() == "submit") {
					// Submit is attempted only when GetRTAStatus is true. Otherwise nothing is
					// sent and only the status refresh below runs.
					if (jobTotalAdapter.dtModel.GetRTAStatus()) {
						string error = jobTotalAdapter.dtModel.SubmitTimesheet();
						if (error.Length > 0) {
							var dialog = new Helpers.MessageDialog();
							dialog.Show(error, "Submit Time Sheet");
						}
					}
				}
				// Runs after every outcome, so the button state follows the model's status after
				// the action.
				SetApprovalStatus();
			};

			approveButton.Click += (object sender, EventArgs e) =>
			{
				string error = jobTotalAdapter.dtModel.ApproveTimesheet();
				if (error.Length > 0){
					var dialog = new Helpers.MessageDialog();
					dialog.Show(error, "Timesheet approval Errors");
				}
				else {
					// After a successful approval, the week is reloaded and resynced through the
					// same path as picking a new week.
					TimesheetWeekChanged();
				}
				SetApprovalStatus();
			};
			SetApprovalStatus();
		}

		/// <summary>
		/// Maps the model's RTAButtonStatus bits to the buttons. Bit 2 is checked first, then 4,
		/// then 16. For example, 3 (2|1) gives an enabled green Submit when online, 2 gives a
		/// disabled Submit, 12 (4|8) gives Recall and Approve side by side, 4 gives Recall alone
		/// and 16 gives a disabled Approved. With none of these bits set, both buttons stay hidden.
		/// </summary>
		private void SetApprovalStatus()
		{
			if (approveButtonWeight != 0.0 && jobTotalAdapter != null){
				int newButtonStatus = jobTotalAdapter.dtModel.RTAButtonStatus;
				if (newButtonStatus != buttonStatus){
					// These defaults are reset only when the status has changed. The branches
					// below then set them again for read-only or submit states.
					Timesheets.TSCReadOnly = false;
					Timesheets.TimeTargetReached = true;
					buttonStatus = newButtonStatus;
					approveButton.Visibility = ViewStates.Invisible;
					recallButton.Visibility = ViewStates.Invisible;
					if ((newButtonStatus & 2) == 2){
						recallButton.Tag = "submit";
						recallButtonLayout.Weight = approveButtonWeight * 2;
						approveButtonLayout.Weight = 0;
						recallButton.LayoutParameters = recallButtonLayout;
						approveButton.LayoutParameters = approveButtonLayout;
						recallButton.Text = "Submit Time Sheet";
						recallButton.Enabled = ((newButtonStatus & 1) == 1);
						// Bit 1 also drives TimeTargetReached, which UpdateTotals uses to colour
						// the total button.
						Timesheets.TimeTargetReached = ((newButtonStatus & 1) == 1);
						// The cast expects the button background to be a GradientDrawable.
						var colourDrawable = (Android.Graphics.Drawables.GradientDrawable)recallButton.Background;
						if (Timesheets.TimeTargetReached && Timesheets.CurrentUser.ConnectedOnline) {
							colourDrawable.SetColor(Android.Graphics.Color.Rgb(75,175,75));
						}
						else {
							colourDrawable.SetColor(Android.Graphics.Color.Rgb(255,128,0));
						}
						recallButton.Visibility = ViewStates.Visible;
					}
					else if ((newButtonStatus & 4) == 4){
						Timesheets.TSCReadOnly = true;
						if ((newButtonStatus & 8) == 8){
							recallButton.Enabled = true;
							recallButton.Tag = "recall";
							recallButtonLayout.Weight = approveButtonWeight;
							approveButtonLayout.Weight = approveButtonWeight;
							recallButton.LayoutParameters = recallButtonLayout;
							approveButton.LayoutParameters = approveButtonLayout;
							recallButton.Text = "Recall";
							// This is the only branch that shows and enables the approve button.
							approveButton.Enabled = true;
							var colourDrawable1 = (Android.Graphics.Drawables.GradientDrawable)recallButton.Background;
							colourDrawable1.SetColor(Android.Graphics.Color.Rgb(128,128,128));
							var colourDrawable2 = (Android.Graphics.Drawables.GradientDrawable)approveButton.Background;
							colourDrawable2.SetColor(Android.Graphics.Color.Rgb(255,128,0));
							approveButton.Visibility = ViewStates.Visible;
							recallButton.Visibility = ViewStates.Visible;
						}
						else {
							recallButton.Enabled = true;
							recallButton.Tag = "recall";
							recallButtonLayout.Weight = approveButtonWeight * 2;
							approveButtonLayout.Weight = 0;
							recallButton.LayoutParameters = recallButtonLayout;
							approveButton.LayoutParameters = approveButtonLayout;
							recallButton.Text = "Recall";
							var colourDrawable1 = (Android.Graphics.Drawables.GradientDrawable)recallButton.Background;
							colourDrawable1.SetColor(Android.Graphics.Color.Rgb(128,128,128));
							recallButton.Visibility = ViewStates.Visible;
						}
					}
					else if ((newButtonStatus & 16) == 16){
						Timesheets.TSCReadOnly = true;
						recallButton.Tag = "approved";
						recallButtonLayout.Weight = approveButtonWeight * 2;
						approveButtonLayout.Weight = 0;
						recallButton.LayoutParameters = recallButtonLayout;
						approveButton.LayoutParameters = approveButtonLayout;
						recallButton.Text = "Approved";
						recallButton.Enabled = false;
						var colourDrawable1 = (Android.Graphics.Drawables.GradientDrawable)recallButton.Background;
						colourDrawable1.SetColor(Android.Graphics.Color.Rgb(255,128,0));
						recallButton.Visibility = ViewStates.Visible;
					}
				}
			}
			else{
				Timesheets.TSCReadOnly = false;
			}
			// Runs even when the status is unchanged, so the totals always reflect the current
			// model.
			UpdateTotals();
		}

		/// <summary>
		/// Refreshes the header dates. When online, it syncs the selected timesheet with temporary
		/// connection allowed, ignores any sync failure and always revokes that permission in
		/// finally. Then it drops the model so the list and buttons rebuild.
		/// </summary>
		public void TimesheetWeekChanged() {
			View jobTotalView = FindViewById(Resource.Id.timesheetActivityView);
			LoadTimesheetPeriodDetails(jobTotalView, Timesheets.CurrentUser.SelectedTimesheetStartDate, Timesheets.CurrentUser.SelectedTimesheetEndDate);
			if (Timesheets.CurrentUser.ConnectedOnline){
				try {
					Timesheets.CurrentUser.AllowTemporaryConnect(true);
					Timesheets.CurrentUser.TimesheetRefreshRequired = true;
					Timesheets.CurrentUser.TimesheetSync(Timesheets.CurrentUser.SelectedTimesheet);
				}
				catch {}
				finally{
					Timesheets.CurrentUser.AllowTemporaryConnect(false);
				}
			}
			if (list != null){
				(list.Adapter as DayTotalAdapter).dtModel = null;
				jobTotalAdapter.NotifyDataSetChanged();
				SetApprovalStatus();
			}
		}

		void OnItemClick (object sender, AdapterView.ItemClickEventArgs e)
		{
			// The row position is the day offset from the week start: position 2 is the start date
			// plus two days. The date is sent with its time part at midnight.
			DateTime showDate = Timesheets.CurrentUser.SelectedTimesheetStartDate.AddDays(e.Position);
			Intent intent = new Intent(this, typeof(DayDetailViewActivity));
			intent.PutExtra("currentdate",showDate.Date.ToString("yyyy-MM-dd HH:mm:ss"));
			StartActivity(intent);
		}

		//******************************************************
		public void LoadTimesheetPeriodDetails(View jobTotalView, DateTime startDate, DateTime endDate) {
			
			// The "dddd" and "MMM" formats use the current culture's day and month names.
			jobTotalView.FindViewById<TextView>(Resource.Id.timesheetWeekStartDay).Text = startDate.ToString("dddd").ToUpper();
			jobTotalView.FindViewById<TextView>(Resource.Id.timesheetWeekStartDate).Text = startDate.ToString("dd MMM").ToUpper();
			jobTotalView.FindViewById<TextView>(Resource.Id.timesheetWeekEndDay).Text = endDate.ToString("dddd").ToUpper();
			jobTotalView.FindViewById<TextView>(Resource.Id.timesheetWeekEndDate).Text = endDate.ToString("dd MMM yyyy").ToUpper();
			
			LinearLayout statusBar = jobTotalView.FindViewById<LinearLayout>(Resource.Id.jobTotalSyncViewGroup);
			View timesheetWeek = jobTotalView.FindViewById<View>(Resource.Id.jobTotalSyncViewGroup);
			View toggle = jobTotalView.FindViewById<View>(Resource.Id.pickTimesheetWeek);
			var txtToggle = jobTotalView.FindViewById<View>(Resource.Id.pickTimesheetWeek).FindViewById<View>(Resource.Id.jobTotalSyncViewGroup);
			
			// The header's handlers are added once; a week change only reloads the dates.
			if (periodHandlersAdded) return;
			periodHandlersAdded = true;
			toggle.Click += (c,e) => {
				if (!alreadyInProgress) {
					SelectTimesheetWeek();
				}
			};
			
			// Long press flips the stored view setting. Only when it leaves week view does this
			// open JobTotalViewActivity and finish the current activity.
			toggle.LongClick += (c,e) => {
				Timesheets.Settings.ToggleView();
				if (!Timesheets.Settings.WeekView){
					Intent intent = 
						!Timesheets.Settings.WeekView 
						? new Intent(ObraVexApplication.CurrentActivity, typeof(JobTotalViewActivity))
						: new Intent(ObraVexApplication.CurrentActivity, typeof(DayTotalViewActivity));
					StartActivity(intent);
					Finish();
				}
			};
		}

		public void SelectTimesheetWeek() {
			if (!alreadyInProgress) {
				alreadyInProgress = true;
				Android.Support.V4.App.FragmentTransaction transaction = SupportFragmentManager.BeginTransaction();
				// The callback always clears the in-progress flag. Only a confirmation of 1
				// reloads the week.
				PickTimesheetWeekFragment pickWeek = new PickTimesheetWeekFragment(Timesheets.CurrentUser.SelectedTimesheetStartDate, Timesheets.CurrentUser.SelectedTimesheetEndDate, confirmation => {
					alreadyInProgress = false;
					if (confirmation == 1) {
						TimesheetWeekChanged();
					}
				});
				pickWeek.Show(transaction, "dialog_fragment");
			}
		}

		public override void OnBackPressed() {
			bool performNormalBack = false;
			// An open totals fragment is closed first. The activity is left only when nothing is
			// on the back stack.
			if (SupportFragmentManager.BackStackEntryCount > 0) {
				SupportFragmentManager.PopBackStack();
			}
			else {
				performNormalBack = true ;
			}
			if (performNormalBack){
				base.OnBackPressed();
			}
		}

		//******************************************************
		public override bool OnCreateOptionsMenu (IMenu menu)
		{
			bool result = base.OnCreateOptionsMenu (menu);
			
			ActionBar actionBar = ActionBar;
			// The custom action bar view provides the Home and Add buttons. An Add menu item with
			// group 1 and id 1 is also added, and OnOptionsItemSelected routes it.
			actionBar.SetDisplayOptions(ActionBarDisplayOptions.ShowCustom | ActionBarDisplayOptions.ShowHome, ActionBarDisplayOptions.ShowCustom | ActionBarDisplayOptions.ShowHome);
			actionBar.SetCustomView(Resource.Layout.ActionBarCustom);

			miBackButton = actionBar.CustomView.FindViewById<TextView>(Resource.Id.ActionBar_Back);
			miBackButton.Text = "Home";
			miBackButton.Click += (c,e) => {
				OnBackPressed();
			};
			TextView centerText = actionBar.CustomView.FindViewById<TextView>(Resource.Id.ActionBar_Center);
			centerText.Text = "Time: Week View";

			miRightButton = actionBar.CustomView.FindViewById<TextView>(Resource.Id.ActionBar_Right);
			miRightButton.Text = "Add";
			miRightButton.Click += (c,e) => {
				AddNewEntry();
			};

			var addMenu = menu.Add(1, 1, 1, "Add");
			addMenu.SetShowAsAction(Android.Views.ShowAsAction.Always);
			addMenu.SetIcon(Android.Resource.Drawable.IcMenuAdd);

			return result;
		}

		public override bool OnOptionsItemSelected (IMenuItem item)
		{
			// While the totals fragment is open, menu selections are ignored.
			if (SupportFragmentManager.BackStackEntryCount > 0) return false;

			bool result = base.OnOptionsItemSelected (item);
			if (item.ItemId == 16908332){ // Home / Back
				OnBackPressed();
			}
			else if (item.GroupId == 1) {
				switch (item.ItemId) {
					case 1:
						AddNewEntry();
						break;
				}
			}

			return result;
		}

		public void AddNewEntry(){
			Android.Content.Intent intent = new Android.Content.Intent(this, typeof(NewEntryViewActivity));
			// The "editoption" extra tells the entry screen to start a new entry.
			intent.PutExtra("editoption","newentry"); 
			StartActivity(intent);
		}

		//******************************************************
		private void UpdateTotals() {
			// Null before OnCreate assigns the button. The total shows green when the time target
			// is reached and red otherwise.
			if (showTotals != null){
				showTotals.Text = Timesheets.DecimalHoursToString(jobTotalAdapter.dtModel.Total);
				var colourDrawable = (Android.Graphics.Drawables.GradientDrawable)showTotals.Background;
				if (Timesheets.TimeTargetReached)
					colourDrawable.SetColor(Android.Graphics.Color.Rgb(75,175,75));
				else	
					colourDrawable.SetColor(Android.Graphics.Color.Rgb(255,0,0));
			}
		}
		
	}

	//****************************************//
	public class DayTotalAdapter : BaseAdapter<string> {
		/// <summary>
		/// Stored but never read, since rows come from dtModel.
		/// </summary>
		string[] items;
		/// <summary>
		/// Public so the activity can set it to null, which forces Count to rebuild it from the
		/// current user and week.
		/// </summary>
		public GarraLix.ViewModels.JobTotalView dtModel;
		FragmentActivity context;
		private Android.Graphics.Color fontColour = Android.Graphics.Color.Black;
		private Android.Graphics.Color fontErrorColour = Android.Graphics.Color.Rgb(255,0,0);
		private Android.Graphics.Color fontColourPlus = Android.Graphics.Color.Rgb(75,175,75);
		private Android.Graphics.Color fontColourMinus = Android.Graphics.Color.Rgb(255,0,0);
		private Android.Graphics.Color fontColourUnderOver = Android.Graphics.Color.Black;

		public DayTotalAdapter(FragmentActivity context, string[] items) {
			this.context = context;
			this.items = items;
		}
					
		public override long GetItemId(int position)
		{
			return position;
		}
				
		/// <summary>
		/// GetView does not read this text.
		/// </summary>
		public override string this[int position] { get { return String.Format("This is item {0}", position);}}
		
		public override int Count
		{
			get 
			{ 
				// The model is built from the staff ID and selected dates at the time Count is
				// read. Its DayCount decides how many rows there are.
				if (dtModel == null) dtModel = new GarraLix.ViewModels.JobTotalView(Timesheets.CurrentUser.TSStaffID, Timesheets.CurrentUser.SelectedTimesheetStartDate, Timesheets.CurrentUser.SelectedTimesheetEndDate);
				return dtModel.DayCount;
			}
		}
		
		/// <summary>
		/// Reuses convertView when one is given. Each row shows the day label, then calendar,
		/// charged and target totals for that day, coloured red when the day has errors.
		/// </summary>
		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			
			//use this code if you want to load from a resource as in the Layout directory
			View view = convertView;
			if (view == null) {
				view = context.LayoutInflater.Inflate(Resource.Layout.DayTotalRow, null); 
			}
			
			DateTime myDay = Timesheets.CurrentUser.SelectedTimesheetStartDate.AddDays(position);
			
			int errorCount = dtModel.DayErrorCount(myDay);

			var jobCodeText = view.FindViewById<TextView>(Resource.Id.timesheetDayCode); 
			jobCodeText.Text = myDay.ToString("ddd dd").ToUpper(); 
			jobCodeText.SetTextColor(fontColour);

			var budgetText = view.FindViewById<TextView>(Resource.Id.timesheetDayTarget);
			budgetText.Text = Timesheets.TotalHoursToString(dtModel.TotalForDay(GarraLix.ViewModels.JobTotalView.TotalType.CalendarTime, myDay));
			budgetText.SetTextColor(fontColour);
			
			var chargedText = view.FindViewById<TextView>(Resource.Id.timesheetDayWorked);
			chargedText.Text = Timesheets.TotalHoursToString(dtModel.TotalForDay(GarraLix.ViewModels.JobTotalView.TotalType.ChargedTime, myDay));
			chargedText.SetTextColor(fontColour);

			var jobActualText = view.FindViewById<TextView>(Resource.Id.timesheetDayUnderOver);
			jobActualText.Text = Timesheets.TotalHoursToString(dtModel.TotalForDay(GarraLix.ViewModels.JobTotalView.TotalType.TargetTime, myDay));
			jobActualText.SetTextColor(fontColour);

			// This field is shared across rows, so it is reset on every call. Charged time is
			// green, red when its text contains "-", and plain black when working offline.
			fontColourUnderOver = fontColourPlus;
			try {
				if (chargedText.Text.Contains("-")) fontColourUnderOver = fontColourMinus;
			}
			catch {}
			if (Timesheets.Settings.WorkOffline) fontColourUnderOver = fontColour;

			// Errors turn every column red except charged time, which keeps its under/over colour.
			if (errorCount == 0) {
				jobCodeText.SetTextColor(fontColour);
				budgetText.SetTextColor(fontColour);
				chargedText.SetTextColor(fontColourUnderOver);
				jobActualText.SetTextColor(fontColour);
			}
			else {
				jobCodeText.SetTextColor(fontErrorColour);
				budgetText.SetTextColor(fontErrorColour);
				chargedText.SetTextColor(fontColourUnderOver);
				jobActualText.SetTextColor(fontErrorColour);
			}
			
			return view;
		}
	}
}
