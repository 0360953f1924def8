/*
 * Shows the timesheet entries recorded for one day as a list, with a totals button, an optional
 * approve button and an "Add" action that opens the entry editor. The adapter builds its
 * JobDetailsView model lazily the first time the list asks for Count, and the activity reads that
 * same model for row clicks, deletes and the hours total. The shared Timesheets.DataUpdated flag
 * links screens: a delete here sets it, and OnStart then drops the adapter's model so the list
 * reloads it. UpdateTotals reads dtModel.Total, so it must run only after the list has read Count
 * at least once.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Support.V4.App;

using GarraLix.ViewModels;
using BelreTor.Fragments;
using Android.Graphics;
using Android.Net;
using System.Net.Http;

namespace BelreTor
{
	[Activity(Label = "DayDetailViewActivity", ParentActivity=typeof(DayTotalViewActivity), ConfigurationChanges=Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]			
	public class DayDetailViewActivity : Android.Support.V4.App.FragmentActivity
	{
        TextView miBackButton;
        TextView miRightButton;

        ListView list;
		public Button showTotals;

		Button recallButton, approveButton;
		float approveButtonWeight;
		LinearLayout.LayoutParams recallButtonLayout;
		LinearLayout.LayoutParams approveButtonLayout;

        string jobID;
        string clientID;
		string chargeAcID;

        public string jobName = "";
        string clientName = "";

		DayDetailAdapter jobDetailsAdapter;
		public DateTime currentDate;

		public static string newTitle = "";

		protected override void OnStart()
		{
			base.OnStart();
			// Records this activity as the application's current one each time it becomes visible.
			ObraVexApplication.CurrentActivity = this;

			// OnCreate runs before OnStart, so list is normally set here; nulling dtModel makes
			// the next Count call rebuild the model from the service, which the data change
			// notification prompts before UpdateTotals reads the new Total.
			if (GarraLix.Services.Timesheets.DataUpdated && list != null)
			{
				//bug introduced with xamarin sdk update
				(list.Adapter as DayDetailAdapter).dtModel = null;
				//update with new data
				jobDetailsAdapter.NotifyDataSetChanged();
				UpdateTotals();
			}
		}

        protected override void OnCreate (Bundle bundle)
        {
            base.OnCreate (bundle);
            
			// Sets a shared settings flag that lives outside this activity.
			GarraLix.Services.Timesheets.Settings.WeekView = true;

			// Callers pass the date as a string in the "yyyy-MM-dd HH:mm:ss" form that this
			// activity also writes when it starts other screens.
			currentDate = Convert.ToDateTime(Intent.GetStringExtra("currentdate"));

            RequestWindowFeature(WindowFeatures.ActionBar);
            
            ActionBar actionBar = this.ActionBar;
			actionBar.NavigationMode = ActionBarNavigationMode.Standard;

			actionBar.Title = "Entries";
            actionBar.SetHomeButtonEnabled(true);
        	actionBar.SetIcon(Android.Resource.Color.Transparent);

			//set content view after ActionBar commands
            SetContentView (Resource.Layout.DayDetailLayout);
                         
	        View jobDetailsView = this.FindViewById (Resource.Id.jobDetailsPanel);

            list = jobDetailsView.FindViewById<ListView> (Resource.Id.jobDetailsList);
            list.SetBackgroundColor(Color.White);
            
			LoadDayHeaderDetails(jobDetailsView,
				GarraLix.Services.Timesheets.CurrentUser.SelectedTimesheetStartDate,
				GarraLix.Services.Timesheets.CurrentUser.SelectedTimesheetEndDate);

            // The adapter ignores these items for row content and draws every row from dtModel.
            string[] values = null;
            jobDetailsAdapter = new DayDetailAdapter (this, values, currentDate);
            // Assigning the adapter makes the ListView read Count, which creates dtModel;
            // UpdateTotals at the end of OnCreate depends on this.
            list.Adapter = jobDetailsAdapter;
                       
            list.ItemClick += OnItemClick;
            list.ItemLongClick += list_ItemLongClick;

            list.Touch += list_Touch;

			approveButton = jobDetailsView.FindViewById<Button>(Resource.Id.jobDetailsApproveButton);

			approveButtonLayout = (LinearLayout.LayoutParams)approveButton.LayoutParameters;
			// The weight from the inflated layout is kept so the recall button can be sized from
			// it below.
			approveButtonWeight = approveButtonLayout.Weight;

			recallButton = jobDetailsView.FindViewById<Button>(Resource.Id.jobDetailsRecallButton);
			recallButtonLayout = (LinearLayout.LayoutParams)recallButton.LayoutParameters;

			// Both buttons start hidden, so neither shows unless the approve branch below reveals
			// the recall button.
			approveButton.Visibility = ViewStates.Invisible;
			recallButton.Visibility = ViewStates.Invisible;

			// Approval is offered only when the TSC rule does not apply and the user holds the
			// approve privilege; otherwise both buttons stay hidden.
			if (GarraLix.Services.Timesheets.CurrentUser.TSTSCapplies ||
				!GarraLix.Services.Timesheets.CurrentUser.PrivApproveCurrentTimesheet)
			{
				approveButtonWeight = 0;
			}
			else		
			{
				// The recall button is reused as the approve button: it takes twice the approve
				// button's weight, for example 1 becomes 2, while the approve button shrinks to
				// weight 0.
				recallButton.Tag = "approveentries";
			
				recallButtonLayout.Weight = approveButtonWeight * 2;
				approveButtonLayout.Weight = 0;
				recallButton.LayoutParameters = recallButtonLayout;
				approveButton.LayoutParameters = approveButtonLayout;
                
                recallButton.Text = "Approve Entries";
				recallButton.Enabled = true;
                (recallButton.Background as Android.Graphics.Drawables.GradientDrawable).SetColor(Color.Rgb(255, 128, 0));
                recallButton.Visibility = ViewStates.Visible;
	
				recallButton.Click += (c, e) => {
				
					Android.Content.Intent nextPage = new Android.Content.Intent(this, typeof(ApproveNonTSCViewActivity));
					// Date only, so the time part is always 00:00:00.
					nextPage.PutExtra("currentdate", currentDate.Date.ToString("yyyy-MM-dd HH:mm:ss"));
					this.StartActivity(nextPage);
				};
			}

			showTotals = jobDetailsView.FindViewById<Button>(Resource.Id.totalsButton);

			showTotals.Click += (c, e) => {

				try
				{
					// Replaces the list panel with the totals fragment and adds it to the back
					// stack, so Back returns to the list; any exception from the transaction is
					// discarded.
					Android.Support.V4.App.Fragment frag = new TimesheetTotalsViewFragment();
					
					this.SupportFragmentManager
						.BeginTransaction()
						.Replace(Resource.Id.jobDetailsPanel, frag)
						.AddToBackStack(null)
						.Commit();
				}
				catch
				{}
			};

			UpdateTotals();
        }

        void list_Touch(object sender, View.TouchEventArgs e)
        {
            // Leaving Handled false lets the ListView still process the touch for scrolling and
            // item clicks.
            e.Handled = false;
        }
               
        void OnItemClick (object sender, AdapterView.ItemClickEventArgs e)
        {
			// Reads the tapped row's ids and names from the same model the adapter draws from, so
			// the position maps directly to a model row.
			clientID = jobDetailsAdapter.dtModel.GetColumn(e.Position, "tt_ClientID").ToString();
			jobID = jobDetailsAdapter.dtModel.GetColumn(e.Position, "tt_JobID").ToString();
			chargeAcID = jobDetailsAdapter.dtModel.GetColumn(e.Position, "tt_ChargeAcID").ToString();
			
			clientName = jobDetailsAdapter.dtModel.GetColumn(e.Position, "cl_ClientName").ToString(); 
			jobName = jobDetailsAdapter.dtModel.GetColumn(e.Position, "job_JobName").ToString(); 

            Intent goToNextPage = new Intent(this, typeof(NewEntryViewActivity));

    		// "wipentry" opens the editor on an existing entry identified by the wip id, as
    		// opposed to "dateentry" used by AddNewEntry for a new one.
    		goToNextPage.PutExtra("editoption", "wipentry");

      		goToNextPage.PutExtra("clientid", clientID);
      		goToNextPage.PutExtra("clientname", clientName);
      		goToNextPage.PutExtra("jobid", jobID);
      		goToNextPage.PutExtra("jobname", jobName);
			goToNextPage.PutExtra("chargeacid", chargeAcID);
			goToNextPage.PutExtra("wipid", jobDetailsAdapter.dtModel.GetColumn(e.Position, "tt_WipID").ToString());

			// If the editor cannot be started, the exception is discarded and the list stays as it
			// is.
			try
			{
				this.StartActivity(goToNextPage);
			}
			catch (Exception)
			{} 
        }
        
        void list_ItemLongClick (object sender, AdapterView.ItemLongClickEventArgs e)
        {
			// Read-only timesheets never show the delete button.
			if (!GarraLix.Services.Timesheets.TSCReadOnly)
			{
              	// Each long click adds another handler to the row's click event.
              	// Handlers pile up on recycled views.
              	Button deleteButton = e.View.FindViewById<Button>(Resource.Id.deleteButton);

                // Shrinking the row content and pulling it 100 pixels left makes room for the
                // revealed delete button.
                LinearLayout.LayoutParams lp = (LinearLayout.LayoutParams)e.View.FindViewById<FrameLayout>(Resource.Id.jobDetailsItemLinLayout).LayoutParameters;
                lp.Weight = 0.8f;
                lp.LeftMargin = -100;

                deleteButton.Visibility = ViewStates.Visible;
                // Removing before adding keeps a single delete handler on the button however many
                // long clicks it receives.
                deleteButton.Click -= deleteButton_Click;
                deleteButton.Click += deleteButton_Click;

            	e.View.Click += (c, n) =>{
                    // Resetting the adapter redraws every row from its inflated state, which hides
                    // the delete button again.
                    list.Adapter = null;
                    list.Adapter = jobDetailsAdapter;
                };
			}

		}
            
        void deleteButton_Click(object sender, EventArgs e)
        {
			// The sender is the delete button inside a row; the list maps it back to that row's
			// position, or InvalidPosition when the view is no longer part of the list.
			int position = list.GetPositionForView((View)sender);
			if (position == AdapterView.InvalidPosition)
			{
				return;
			}

			(list.Adapter as DayDetailAdapter).dtModel.DeleteDataRow(position);

			//bug introduced with xamarin sdk update
			list.Adapter = null;
			//update with new data
			list.Adapter = jobDetailsAdapter;

			// Marks shared data as changed so screens that check the flag in OnStart reload their
			// data.
			GarraLix.Services.Timesheets.DataUpdated = true;

			UpdateTotals();
        }

        public void LoadDayHeaderDetails(View dayDetailsView, DateTime Start, DateTime End)
        {
            // Example: 3 March 2025 shows as "MON 03 MAR" in an English culture; the week line
            // becomes "03 MAR - 09 MAR 2025".
            dayDetailsView.FindViewById<TextView>(Resource.Id.dayHeader).Text = currentDate.ToString("ddd dd MMM").ToUpper();
            dayDetailsView.FindViewById<TextView>(Resource.Id.titleWeek).Text = Start.ToString("dd MMM").ToUpper() + " - " + End.ToString("dd MMM yyyy").ToUpper();
        }
        
        
        public override bool OnCreateOptionsMenu(IMenu menu)
		{
			// While the totals fragment is on the back stack, returning false shows no options
			// menu for this activity.
			if (this.SupportFragmentManager.BackStackEntryCount > 0)
			{
				return false;
			}

			//on select go straight to add new entry
			bool success = base.OnCreateOptionsMenu(menu);

			ActionBar actionBar = this.ActionBar;
			// The mask equals the options, so home and the custom view are turned on and every
			// other display option is turned off.
			actionBar.SetDisplayOptions(ActionBarDisplayOptions.ShowHome | ActionBarDisplayOptions.ShowCustom, ActionBarDisplayOptions.ShowHome | ActionBarDisplayOptions.ShowCustom);
			actionBar.SetCustomView(Resource.Layout.CustomActionBarLayout);
			
			miBackButton = actionBar.CustomView.FindViewById<TextView>(Resource.Id.miBackButton);
			
			// The custom back button's label and click both lead back to the week screen through
			// OnBackPressed.
			miBackButton.Text = "Time: Week View";
			
			miBackButton.Click += (c, e) =>
			{
				OnBackPressed();
			};
			
			((TextView)actionBar.CustomView.FindViewById(Resource.Id.miTitle)).Text = "   Entries";

			miRightButton = actionBar.CustomView.FindViewById<TextView>(Resource.Id.miRightButton);			
			miRightButton.Text = "Add";
			
			miRightButton.Click += (c, e) =>
			{
				AddNewEntry();
			};	

			// Group 1, id 1 is the pair that OnOptionsItemSelected routes to AddNewEntry.
			var mSearchMenuItem = menu.Add(1, 1, 1, "Add");

			mSearchMenuItem.SetShowAsAction(ShowAsAction.Always);
			mSearchMenuItem.SetIcon(Android.Resource.Drawable.IcMenuAdd);

			return success;
		}
		
        public override bool OnOptionsItemSelected(IMenuItem item)
		{
			// With the totals fragment showing, items are not handled here, Home included.
			if (this.SupportFragmentManager.BackStackEntryCount > 0)
			{
				return false;
			}

			bool success = base.OnOptionsItemSelected(item);

			//backbuton
			if (item.ItemId == Android.Resource.Id.Home)
			{
				OnBackPressed();
				success = true;
			}
			else if (item.GroupId == 1)
			{
				switch (item.ItemId)
				{
					case 1:
						AddNewEntry();
						break;
				}
			}

			return success;
		}
		
		public void AddNewEntry()
		{
			// Read-only status is checked before the post permission, so a read-only timesheet
			// always shows the approval message even for users without that permission.
			if (GarraLix.Services.Timesheets.TSCReadOnly)
			{
				BelreTor.Helpers.MessageDialog md = new BelreTor.Helpers.MessageDialog();
				md.Show("You cannot add new entries to timesheets that have already been approved or submitted for approval", "Add New Entry");
			}
			else if (!GarraLix.Services.Timesheets.CurrentUser.PrivPostTime)
			{
				BelreTor.Helpers.MessageDialog md = new BelreTor.Helpers.MessageDialog();
				md.Show("You do not have permission to add new entries to timesheets", "Add New Entry");
			}
			else
			{
				Android.Content.Intent nextpage = new Android.Content.Intent(this, typeof(NewEntryViewActivity));
				nextpage.PutExtra("editoption", "dateentry");
				nextpage.PutExtra("currentdate", currentDate.Date.ToString("yyyy-MM-dd HH:mm:ss"));
				
				this.StartActivity(nextpage);
			}
		}

		void UpdateTotals()
		{
			// Total comes from the adapter's model, so this requires dtModel to exist; the
			// background is forced to green each time.
			showTotals.Text = GarraLix.Services.Timesheets.DecimalHoursToString(jobDetailsAdapter.dtModel.Total);

			(showTotals.Background as Android.Graphics.Drawables.GradientDrawable).SetColor(Color.Rgb(75, 175, 75));
		}

	}

	/// <summary>
	/// Binds the day's entries from a JobDetailsView model to list rows, formatting times and hours
	/// and styling each row by its status.
	/// </summary>
	public class DayDetailAdapter : Android.Widget.BaseAdapter<string>
    {
        private string[] items;
        /// <summary>
        /// Null means not loaded; Count creates it, and the activity sets it back to null to force
        /// a reload.
        /// </summary>
        public GarraLix.ViewModels.JobDetailsView dtModel = null;
				
        private DateTime currentDate;

        /// <summary>
        /// Stage and task weights are captured once from the first inflated row, so later rows can
        /// be restored to them.
        /// </summary>
        private bool weightsRead = false;
        private float stageWeight;
        private float taskWeight;

        private Android.Support.V4.App.FragmentActivity context;

		Android.Graphics.Color fontColour = Color.Black;
		Android.Graphics.Color fontErrorColour = Color.Rgb(255, 0, 0);
	
        public DayDetailAdapter(Android.Support.V4.App.FragmentActivity context, string[] items, DateTime CurrentDate)
        {
            this.context = context;
            this.items = items;
            currentDate = CurrentDate;
        }

        public override long GetItemId(int position)
        {
            // Row positions double as item ids.
            return position;
        }


        /// <summary>
        /// Returns a label built from the position alone; row content is produced in GetView.
        /// </summary>
        public override string this [int position]
        {  
            get { return string.Format("This is item {0}", position); }
        }
        

        public override int Count
        {
            get
            {
                // The model loads entries for the current user's selected timesheet range,
                // filtered by this adapter's day.
                if (dtModel == null)
                {
                    dtModel = new GarraLix.ViewModels.JobDetailsView(GarraLix.Services.Timesheets.CurrentUser.TSStaffID,
                        GarraLix.Services.Timesheets.CurrentUser.SelectedTimesheetStartDate, GarraLix.Services.Timesheets.CurrentUser.SelectedTimesheetEndDate, currentDate);
                }

                return dtModel.Count;
            }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            
            if (view == null){
                   // A new view is inflated only when there is no recycled view; every field is
                   // then reset below because a recycled view keeps the previous row's text,
                   // typeface and colour.
                   view = context.LayoutInflater.Inflate(Resource.Layout.DayDetailListItem, null);
            }
            view.Clickable = false;
			
			// A row with a wip id above 0 is styled by its status; otherwise the value stays at 0
			// or below and the row counts as below 3.
			int WipStatus = Convert.ToInt32(dtModel.GetColumn(position, "tt_WIPID"));
			if (WipStatus > 0)
			{
				WipStatus = Convert.ToInt32(dtModel.GetColumn(position, "tt_Status"));
			}
			
			TextView clientName = view.FindViewById<TextView>(Resource.Id.detailClicentName);
            clientName.Text = Convert.ToString(dtModel.GetColumn(position, "cl_ClientName")).ToUpper();
			clientName.SetTypeface(null, TypefaceStyle.Normal);
			clientName.SetTextColor(fontColour);
			
			TextView jobName = view.FindViewById<TextView>(Resource.Id.detailJobName);
			jobName.Text = Convert.ToString(dtModel.GetColumn(position, "job_JobName"));
			jobName.SetTypeface(null, TypefaceStyle.Normal);
			jobName.SetTextColor(fontColour);

			TextView startTime = view.FindViewById<TextView>(Resource.Id.detailStart);	
			TextView endTime = view.FindViewById<TextView>(Resource.Id.detailEnd);	
			
			startTime.Text = "";
			endTime.Text = "";
			
			// End time is start plus units in hours; for example start 09:00 with units 1.5 adds
			// 90 minutes and gives 10:30.
			if (dtModel.StartTimeRequired)
			{
				startTime.Text = Convert.ToDateTime(dtModel.GetColumn(position, "tt_StartDateTime")).ToString("HH:mm");			
		
				endTime.Text = Convert.ToDateTime(dtModel.GetColumn(position, "tt_StartDateTime")).AddMinutes(Convert.ToDouble(dtModel.GetColumn(position, "tt_units")) * 60).ToString("HH:mm");
			}

			TextView stageDescription = view.FindViewById<TextView>(Resource.Id.detailStageDescription);
			
			stageDescription.Text = Convert.ToString(dtModel.GetColumn(position, "StageDescription"));
			stageDescription.SetTypeface(null, TypefaceStyle.Normal);
			stageDescription.SetTextColor(fontColour);
			
			TextView taskDescription = view.FindViewById<TextView>(Resource.Id.detailTaskDescription);
			taskDescription.Text = (dtModel.GetColumn(position, "TaskDescription")).ToString();
			taskDescription.SetTypeface(null, TypefaceStyle.Normal);
			taskDescription.SetTextColor(fontColour);
			
			// The "<hide>" marker collapses the stage column by moving its weight onto the task
			// column. For example, stage 1 and task 2 become stage 0 and task 3. The params are
			// reset to the inflated weights first because the view may be recycled.
			LinearLayout.LayoutParams ll = (LinearLayout.LayoutParams)stageDescription.LayoutParameters;
			LinearLayout.LayoutParams lp = (LinearLayout.LayoutParams)taskDescription.LayoutParameters;
			if (!weightsRead)
			{
				stageWeight = ll.Weight;
				taskWeight = lp.Weight;
				weightsRead = true;
			}
			ll.Weight = stageWeight;
			lp.Weight = taskWeight;
			if (stageDescription.Text == "<hide>")
			{
				ll.Weight = 0;
				lp.Weight = taskWeight + stageWeight;
			}
			stageDescription.LayoutParameters = ll;
			taskDescription.LayoutParameters = lp;
			
			TextView units = view.FindViewById<TextView>(Resource.Id.detailUnits);
			units.Text = GarraLix.Services.Timesheets.DecimalHoursToString(dtModel.GetColumn(position, "tt_units"));
			units.SetTypeface(null, TypefaceStyle.Normal);
			units.SetTextColor(fontColour);			
			
			TextView description = view.FindViewById<TextView>(Resource.Id.detailDescription);
			description.Text = (dtModel.GetColumn(position, "tt_Detail")).ToString();
			description.SetTypeface(null, TypefaceStyle.Normal);
			description.SetTextColor(fontColour);

			// Statuses above 18 are shown in italics, those below 3, including rows without a wip
			// id, in red, and 3 to 18 keep the default style; for example status 20 gives italics
			// and status 10 gives plain black text.
			if (WipStatus > 18)
			{
				clientName.SetTypeface(null, TypefaceStyle.Italic);
				jobName.SetTypeface(null, TypefaceStyle.Italic);
				
				stageDescription.SetTypeface(null, TypefaceStyle.Italic);
				startTime.SetTypeface(null, TypefaceStyle.Italic);
				endTime.SetTypeface(null, TypefaceStyle.Italic);
				taskDescription.SetTypeface(null, TypefaceStyle.Italic);
				units.SetTypeface(null, TypefaceStyle.Italic);
				description.SetTypeface(null, TypefaceStyle.Italic);
			}
			else if (WipStatus < 3)
			{
				clientName.SetTextColor(fontErrorColour);
				jobName.SetTextColor(fontErrorColour);
				
				stageDescription.SetTextColor(fontErrorColour);
				startTime.SetTextColor(fontErrorColour);
				endTime.SetTextColor(fontErrorColour);
				taskDescription.SetTextColor(fontErrorColour);
				units.SetTextColor(fontErrorColour);
				description.SetTextColor(fontErrorColour);
			}
			
												
            return view;
        }

    }
}
