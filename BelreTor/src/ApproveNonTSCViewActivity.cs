/*
 * An activity that lists timesheet entries for approval, either for one day or for one client job,
 * depending on Settings.WeekView. OnCreate reads the intent extras, picks the layout, fills the
 * header and attaches an ApproveJobDetailsAdapter. Unless TSTSCapplies is set, it also turns the
 * recall button into Cancel and makes Approve submit the selected entries through the adapter's
 * model before going back. Tapping a row toggles its selection in that model and refreshes the
 * Approve count and the row's tick. The totals button shows a totals fragment on the back stack,
 * and while any entry is on the back stack the options menu and item handlers return false.
 */
using System;

using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using Android.OS;

using Android.Support.V4.App;

using BelreTor.Fragments;
using GarraLix.Services;
using static GarraLix.Services.Timesheets;


namespace BelreTor
{

	[Activity(Label = "ApproveNonTSCViewActivity", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]   
	public class ApproveNonTSCViewActivity : FragmentActivity
	{
		TextView miBackButton;
        TextView miRightButton;
		public string jobName="";
        private string clientName = "";
        public Button showTotals;

        Button recallButton;
        Button approveButton;
        /// <summary>
        /// Holds the approve button's layout weight as loaded from the layout, so the two buttons
        /// can be resized from it.
        /// </summary>
        float approveButtonWeight;
        Android.Widget.LinearLayout.LayoutParams recallButtonLayout;
        Android.Widget.LinearLayout.LayoutParams approveButtonLayout;

		string jobID;
		string clientID;
		string chargeAcID;
        DateTime currentDate;

        ApproveJobDetailsAdapter jobDetailsAdapter;

        public static string newTitle = "";

		protected override void OnStart()
		{
			base.OnStart();
			// Runs each time the activity starts again, so it is registered as current whenever it
			// returns to the front.
			ObraVexApplication.CurrentActivity = this;  // set the activity.
		}

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

            // Only one set of extras is read, so in week view the job and client fields stay null.
            // Convert.ToDateTime returns DateTime.MinValue when the extra is missing.
            if (Settings.WeekView)
            {
                currentDate = Convert.ToDateTime(Intent.GetStringExtra("currentdate"));
            }
            else
            {
                jobID = Intent.GetStringExtra("jobid");
                jobName = Intent.GetStringExtra("jobname");
                clientID = Intent.GetStringExtra("clientid");
                clientName = Intent.GetStringExtra("clientname");
                chargeAcID = Intent.GetStringExtra("chargeacid");
            }

			// The window feature has to be requested before SetContentView adds the content below.
			RequestWindowFeature (WindowFeatures.ActionBar);
			var bar = ActionBar;
			bar.NavigationMode = ActionBarNavigationMode.Standard;
			bar.Title = "Entries";
			bar.SetHomeButtonEnabled (true);
			bar.SetIcon(global::Android.Resource.Color.Transparent);

			View jobDetailsView;
			ListView itemsListView;
            // Passed to the adapter as null; the adapter takes its row count from its model
            // instead.
            string[] items = null;

            if (Settings.WeekView)
            {
                SetContentView(Resource.Layout.ApproveDayDetailsView);

                jobDetailsView = FindViewById(Resource.Id.approve_day_view);
                itemsListView = jobDetailsView.FindViewById<ListView>(Resource.Id.ApproveDayItemsListView);

                LoadDayHeaderDetails(jobDetailsView, CurrentUser.SelectedTimesheetStartDate, CurrentUser.SelectedTimesheetEndDate);

                jobDetailsAdapter = new ApproveJobDetailsAdapter(this, items, currentDate);
            }
            else
            {
                SetContentView(Resource.Layout.ApproveJobDetailsView);

                jobDetailsView = FindViewById(Resource.Id.approve_job_view);
                itemsListView = jobDetailsView.FindViewById<ListView>(Resource.Id.ApproveItemsListView);

                LoadJobHeaderDetails(jobDetailsView, CurrentUser.SelectedTimesheetStartDate, CurrentUser.SelectedTimesheetEndDate);

                jobDetailsAdapter = new ApproveJobDetailsAdapter(this, items, clientName, jobName, clientID, jobID);
            }

            itemsListView.SetBackgroundColor(Android.Graphics.Color.White);
            itemsListView.Adapter = jobDetailsAdapter;
            itemsListView.ItemClick += OnItemClick;

            approveButton = jobDetailsView.FindViewById<Button>(Resource.Id.ApproveButton);
            approveButtonLayout = (Android.Widget.LinearLayout.LayoutParams)approveButton.LayoutParameters;
            approveButtonWeight = approveButtonLayout.Weight;

            recallButton = jobDetailsView.FindViewById<Button>(Resource.Id.RecallButton);
            recallButtonLayout = (Android.Widget.LinearLayout.LayoutParams)recallButton.LayoutParameters;

            // When this flag is set, only the saved weight is zeroed, and the buttons keep their
            // layout defaults with no handlers attached here.
            if (CurrentUser.TSTSCapplies)
            {
                approveButtonWeight = 0;
            }
            else
            {

                    recallButton.Tag = "cancel";
                    recallButton.Text = "Cancel";
                    recallButton.Enabled = true;
                    // The original weight is split 0.8 to 1.2; with a weight of 1, Cancel gets 0.8
                    // and Approve 1.2, so Approve is one and a half times as wide.
                    recallButtonLayout.Weight = approveButtonWeight * 0.8F;
                    // Assigning the parameters back applies the changed weight to the button.
                    recallButton.LayoutParameters = recallButtonLayout;
                    ((GradientDrawable)recallButton.Background).SetColor(Color.Rgb(128, 128, 128));
                    recallButton.Click += (c, e) =>
                    {
                        OnBackPressed();
                    };

                    approveButton.Tag = "approve";
                    // The label starts at zero because nothing is selected yet; OnItemClick
                    // rewrites it after each tap.
                    approveButton.Text = "Approve (0)";
                    approveButton.Enabled = true;
                    approveButtonLayout.Weight = approveButtonWeight * 1.2F;
                    approveButton.LayoutParameters = approveButtonLayout;
                    ((GradientDrawable)approveButton.Background).SetColor(Color.Rgb(255, 128, 0));
                    approveButton.Click += (c, e) =>
                   {
                       // Approval is refused while offline; a message is shown and the screen
                       // stays open so the selection is kept.
                       if (!CurrentUser.ConnectedOnline)
                       {
                           PELNELINGlobal.InfoMessage("You cannot Approve while you are Off Line");
                           return;
                       }
                       // ApproveSelectedItems returns error text, and an empty string means no
                       // errors; the activity goes back either way.
                       string message = jobDetailsAdapter.dtModel.ApproveSelectedItems();
                       if (message.Length > 0)
                       {
                           BelreTor.Helpers.MessageDialog errorDialog = new BelreTor.Helpers.MessageDialog();
                           errorDialog.Show(message, "Timesheet approval Errors");
                       }

                       OnBackPressed();
                   };

               }

			showTotals = jobDetailsView.FindViewById<Button>(Resource.Id.showTotalsButton);
			showTotals.Click += (c, e) =>      // TotalTime Button click
			{
                Android.Support.V4.App.Fragment fragment = new TimesheetTotalsViewFragment();

                // The fragment replaces the whole container of the current layout, and adding it
                // to the back stack lets Back bring the list back.
                if (Settings.WeekView)
                {
                    SupportFragmentManager.BeginTransaction().Replace(Resource.Id.approve_day_view, fragment).AddToBackStack(null).Commit();
                }
                else
                {
                    SupportFragmentManager.BeginTransaction().Replace(Resource.Id.approve_job_view, fragment).AddToBackStack(null).Commit();
                }
			};

            // UpdateTotals reads jobDetailsAdapter.dtModel, which the adapter creates when its
            // Count is first read. Here it runs only once, so the button shows the model's total
            // as loaded and is not refreshed after selections.
            UpdateTotals();
        }

        void OnItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // The model is toggled first, and the count and the tick are then read back from it,
            // so the label and the image follow the model's state.
            jobDetailsAdapter.dtModel.ToggleSelected(e.Position);
            approveButton.Text = string.Format("Approve ({0})", jobDetailsAdapter.dtModel.SelectedCount);

            // Only the tapped row is redrawn here; rows scrolled into view later get their tick
            // from GetView, which reads the same model.
            if (jobDetailsAdapter.dtModel.Selected(e.Position))
            {
                e.View.FindViewById<Android.Widget.ImageView>(Resource.Id.CheckBox).SetImageResource(Resource.Drawable.CheckBoxOn);
            }
            else
            {
                e.View.FindViewById<Android.Widget.ImageView>(Resource.Id.CheckBox).SetImageResource(Resource.Drawable.CheckBoxOff);
            }

        }

        public void LoadJobHeaderDetails(View jobDetailsView, DateTime Start, DateTime End)
		{
			TextView type = jobDetailsView.FindViewById<TextView> (Resource.Id.textViewJobTitle);
			type.Text = jobName;
            TextView name = jobDetailsView.FindViewById<TextView>(Resource.Id.textViewClientName);
			name.Text = clientName.ToUpper();
			TextView period = jobDetailsView.FindViewById<TextView> (Resource.Id.textViewTSPeriodDate);
			// The start shows day and short month, the end adds the year, and both are
			// upper-cased.
			period.Text = Start.ToString ("dd MMM").ToUpper () + " - " + End.ToString ("dd MMM yyyy").ToUpper ();
		}
 
		public void LoadDayHeaderDetails(View dayDetailsView, DateTime Start, DateTime End)
		{
            TextView timesheetday = dayDetailsView.FindViewById<TextView>(Resource.Id.textViewTSDay);
            // The day header shows short weekday, day and short month in upper case, taken from
            // the date passed in the intent.
            timesheetday.Text = currentDate.ToString("ddd dd MMM").ToUpper();
            TextView timesheetperiod = dayDetailsView.FindViewById<TextView>(Resource.Id.textViewTSPeriodDate);
			timesheetperiod.Text = Start.ToString ("dd MMM").ToUpper () + " - " + End.ToString ("dd MMM yyyy").ToUpper ();
		}

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
            // While the totals fragment is on the back stack, no menu or custom bar is set up for
            // it.
            if (SupportFragmentManager.BackStackEntryCount > 0) {
				return false;
			}
			
			var result = base.OnCreateOptionsMenu (menu);
			
			var bar = ActionBar;
			// Both flags appear in the value and the mask, so both are switched on and other
			// display options are left as they were.
			bar.SetDisplayOptions(ActionBarDisplayOptions.ShowHome | ActionBarDisplayOptions.ShowCustom, ActionBarDisplayOptions.ShowHome | ActionBarDisplayOptions.ShowCustom);

			bar.SetCustomView(global::BelreTor.Resource.Layout.Custombar);
			miBackButton = bar.CustomView.FindViewById<TextView>(global::BelreTor.Resource.Id.ab_square);
			miBackButton.Text = "";
			miBackButton.Click += (c, e) =>
			{
			};

            TextView miTitle = bar.CustomView.FindViewById<TextView>(global::BelreTor.Resource.Id.ab_title);
			miTitle.Text = "   Entries";

			// The menu is cleared after the base call, so no items appear and only the custom bar
			// is shown.
			menu.Clear();
			
			return result;          
		}
		
		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			// While the totals fragment is showing, menu item handling returns false here.
			if (SupportFragmentManager.BackStackEntryCount > 0) {
				return false;
			}
			
			var result = base.OnOptionsItemSelected (item);
            // The action bar's home button acts like the Back key.
            if (item.ItemId == global::Android.Resource.Id.Home)
            {
                OnBackPressed();
                result = true;
            }

            return result;
		}

        private void UpdateTotals()
        {
            // The total comes from the same model the rows and selection use.
            showTotals.Text = Timesheets.DecimalHoursToString(jobDetailsAdapter.dtModel.Total);
            ((GradientDrawable)showTotals.Background).SetColor(Color.Rgb(75, 175, 75));
        }
    }  
}
