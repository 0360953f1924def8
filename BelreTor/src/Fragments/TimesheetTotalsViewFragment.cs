/*
 * Shows read-only hour totals for the current user's selected timesheet period. OnCreateView
 * builds a JobTotalView from the timesheet staff ID and the selected period's start and end dates.
 * It asks the view for each total type and writes each label and formatted value into the layout,
 * colouring the under/over value by its sign. The action bar follows the same pattern as the
 * search fragment: OnCreate saves it, OnResume enables the options menu so OnCreateOptionsMenu
 * installs a custom bar, and OnDetach restores the saved settings.
 */
using System;

using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;

using GarraLix.Services;
using GarraLix.ViewModels;

namespace BelreTor.Fragments
{
    /// <summary>
    /// The selected timesheet period's chargeable, non-chargeable, minimum and total hours, and
    /// the total's difference from the minimum (green when met, red when under). It builds its
    /// own action bar, because the hosts' menus are off while a fragment is on the back stack.
    /// </summary>
    public class TimesheetTotalsViewFragment : Android.Support.V4.App.Fragment
    {
        /// <summary>
        /// Saved before the custom bar is installed and put back on detach, so the host's bar
        /// returns when this fragment is popped.
        /// </summary>
        ActionBarDisplayOptions savedDisplayOptions;
        string savedActionTitle;
        string savedActionSubtitle;
        TextView miBackButton;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Store details of original actionbar settings
            savedDisplayOptions = Activity.ActionBar.DisplayOptions;
            savedActionTitle = Activity.ActionBar.Title;
            savedActionSubtitle = Activity.ActionBar.Subtitle;
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            ActionBar actionBar = Activity.ActionBar;
            // The mask is the same flag as the value, so only ShowCustom is turned on and the
            // other display options stay as they were.
            actionBar.SetDisplayOptions(ActionBarDisplayOptions.ShowCustom, ActionBarDisplayOptions.ShowCustom);
            actionBar.SetCustomView(Resource.Layout.actionbar_table);

            miBackButton = actionBar.CustomView.FindViewById<TextView>(Resource.Id.miBackButton);
            miBackButton.Text = "Back";
            // A handler is added on every call to OnCreateOptionsMenu; each handler only triggers
            // the activity's back handling.
            miBackButton.Click += (sender, args) =>
            {
                Activity.OnBackPressed();
            };
            actionBar.CustomView.FindViewById<TextView>(Resource.Id.miTitle).Text = "Timesheet Totals";
            actionBar.CustomView.FindViewById<TextView>(Resource.Id.miRightButton).Text = "";

            // Removes menu items from the host so that only the custom bar is shown.
            menu.Clear();
        }

        public override void OnResume()
        {
            base.OnResume();
            // Enabling the menu here triggers OnCreateOptionsMenu after OnCreate has saved the
            // original bar.
            HasOptionsMenu = true;
        }

        public override void OnDetach()
        {
            base.OnDetach();

            //restore original action bar layout
            Activity.ActionBar.DisplayOptions = savedDisplayOptions;
            Activity.ActionBar.Title = savedActionTitle;
            Activity.ActionBar.Subtitle = savedActionSubtitle;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            View totalsView = inflater.Inflate(Resource.Layout.TimesheetTotalsView, null);

            // The totals are computed once, when the view is built, from the period selected at
            // that moment. They do not update while the fragment stays on screen.
            JobTotalView dtModel = new JobTotalView(Timesheets.CurrentUser.TSStaffID, Timesheets.CurrentUser.SelectedTimesheetStartDate, Timesheets.CurrentUser.SelectedTimesheetEndDate);

            totalsView.FindViewById<TextView>(Resource.Id.chglabel).Text = "Chargeable";
            // Every figure goes through TotalHoursToString, so all values share the user's time
            // display format.
            totalsView.FindViewById<TextView>(Resource.Id.chgtime).Text = Timesheets.TotalHoursToString(dtModel.TotalForPeriod(JobTotalView.TotalType.Chargeable));
            totalsView.FindViewById<TextView>(Resource.Id.nonchglabel).Text = "Non-Chargeable";
            totalsView.FindViewById<TextView>(Resource.Id.nonchgtime).Text = Timesheets.TotalHoursToString(dtModel.TotalForPeriod(JobTotalView.TotalType.NonChargeable));
            totalsView.FindViewById<TextView>(Resource.Id.minlabel).Text = "Minimum";
            totalsView.FindViewById<TextView>(Resource.Id.mintime).Text = Timesheets.TotalHoursToString(dtModel.TotalForPeriod(JobTotalView.TotalType.Minimum));
            totalsView.FindViewById<TextView>(Resource.Id.totallabel).Text = "Total";
            totalsView.FindViewById<TextView>(Resource.Id.totaltime).Text = Timesheets.TotalHoursToString(dtModel.TotalForPeriod(JobTotalView.TotalType.All));

            // The difference is kept as a decimal to choose the colour. A negative value such as
            // -2.5 is shown red, and zero or more is shown green.
            decimal underOver = dtModel.TotalForPeriod(JobTotalView.TotalType.Difference);
            totalsView.FindViewById<TextView>(Resource.Id.underoverlabel).Text = "Under/Over";
            TextView underOverText = totalsView.FindViewById<TextView>(Resource.Id.underovertime);
            underOverText.Text = Timesheets.TotalHoursToString(underOver);
            underOverText.SetTextColor(underOver < 0 ? Android.Graphics.Color.Rgb(255, 0, 0) : Android.Graphics.Color.Rgb(75, 175, 75));

            return totalsView;
        }
    }
}
