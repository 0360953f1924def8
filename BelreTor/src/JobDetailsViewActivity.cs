/*
 * Shows the entries of one job for the selected timesheet. It receives the job and client ids and
 * names as intent extras and hands them to JobDetailsAdapter and to each activity it opens. A row
 * click opens NewEntryViewActivity to edit that entry. A long press reveals a delete button that
 * removes the row from the adapter's dtModel and sets Timesheets.DataUpdated. When the flag is set
 * on a later start, the list is refreshed. A totals button shows the model's total and swaps in a
 * TimesheetTotalsViewFragment; while that fragment is on the back stack, the action bar menu is
 * neither built nor handled.
 */
using Android.App;
using Android.Support.V4.App;
using Android.Content;
using Android.Views;
using Android.Content.PM;
using Android.Net;
using Android.Widget;
using Android.Views.Animations;
using Android.Provider;
using Android.OS;
using Android.Text.Format;
using Android.Graphics.Drawables;
using BelreTor.Helpers;
using System.Dynamic;
using System;
using Android.Util;
using Android.Runtime;
using Android.Text;
using BelreTor.Fragments;
using ZXing;
using Android.Text.Method;
using GarraLix.Interfaces;
using Android.Graphics;

namespace BelreTor
{
    /// <summary>
    /// Rotation and screen-size changes do not recreate the activity, so the list, adapter and
    /// fields stay as built in OnCreate.
    /// </summary>
    [Activity(Label = "JobDetailsViewActivity", ParentActivity = typeof(JobTotalViewActivity), ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class JobDetailsViewActivity : FragmentActivity
    {

        public string jobName = "";
        string clientName = "";
        TextView miBackButton;
        TextView miRightButton;
        ListView list;
        public Button showTotals = null;
        Button recallButton = null;
        Button approveButton = null;
        /// <summary>
        /// The approve button's original weight, captured in OnCreate so the recall button can take
        /// over both buttons' space.
        /// </summary>
        float approveButtonWeight;
        LinearLayout.LayoutParams recallButtonLayout;
        LinearLayout.LayoutParams approveButtonLayout;

        /// <summary>
        /// Copied from intent extras in OnCreate and passed unchanged to every activity this screen
        /// opens.
        /// </summary>
        string jobID;
        string clientID;
        string chargeAcID;
        JobDetailsAdapter jobDetailsAdapter;


        protected override void OnStart()
        {
            base.OnStart();
            ObraVexApplication.CurrentActivity = this;
            // Another screen, or a delete here, sets DataUpdated. The list null check skips the
            // refresh if OnCreate has not built the list.
            if (GarraLix.Services.Timesheets.DataUpdated)
            {
                if (list != null)
                {
                    ((JobDetailsAdapter)((ListView)list).Adapter).dtModel = null;
                    jobDetailsAdapter.NotifyDataSetChanged();
                    UpdateTotals();
                }
            }
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Clears the global week-view setting, so this screen always works in job view.
            GarraLix.Services.Timesheets.Settings.WeekView = false;

            // GetStringExtra returns null for a missing key. The clientname extra must be present,
            // because LoadJobHeaderDetails upper-cases it.
            jobID = Intent.GetStringExtra("jobid");
            jobName = Intent.GetStringExtra("jobname");
            clientID = Intent.GetStringExtra("clientid");
            clientName = Intent.GetStringExtra("clientname");
            chargeAcID = Intent.GetStringExtra("chargeacid");



            RequestWindowFeature(WindowFeatures.ActionBar | WindowFeatures.IndeterminateProgress | WindowFeatures.Progress);
            ActionBar actionBar = ActionBar;
            actionBar.NavigationMode = ActionBarNavigationMode.Standard;
            actionBar.Title = "Entries";
            actionBar.SetHomeButtonEnabled(true);
            actionBar.SetIcon(global::Android.Resource.Color.Transparent);
            SetContentView(Resource.Layout.job_wip_entry_view);

            View jobDetailsView = FindViewById(Resource.Id.jobWipEntryView);
            list = jobDetailsView.FindViewById<ListView>(Resource.Id.progress_list);
            list.SetBackgroundColor(Color.White);
            // The header range comes from Timesheets.CurrentUser, so this screen needs a logged-in
            // user.
            LoadJobHeaderDetails(jobDetailsView, GarraLix.Services.Timesheets.CurrentUser.SelectedTimesheetStartDate, GarraLix.Services.Timesheets.CurrentUser.SelectedTimesheetEndDate);

            string[] listContent = null;

            listContent = null;
            // The adapter gets no string content, only the names and ids it uses to build its own
            // model.
            jobDetailsAdapter = new JobDetailsAdapter(this, listContent, clientName, jobName, clientID, jobID, chargeAcID);
            list.Adapter = jobDetailsAdapter;


            list.ItemClick += OnItemClick;
            list.ItemLongClick += list_ItemLongClick;
            list.Touch += list_Touch;




            approveButton = jobDetailsView.FindViewById<Button>(Resource.Id.approveButton);
            approveButtonLayout = (LinearLayout.LayoutParams)approveButton.LayoutParameters;
            // The weight is read before either layout is changed, so it holds the approve button's
            // value from the layout file.
            approveButtonWeight = approveButtonLayout.Weight;

            recallButton = jobDetailsView.FindViewById<Button>(Resource.Id.recallButton);
            recallButtonLayout = (LinearLayout.LayoutParams)recallButton.LayoutParameters;
            // Both buttons start hidden. In the first branch below they stay hidden, and setting
            // approveButtonWeight to 0 changes no layout.
            approveButton.Visibility = ViewStates.Invisible;
            recallButton.Visibility = ViewStates.Invisible;


            if (GarraLix.Services.Timesheets.CurrentUser.TSTSCapplies || (!GarraLix.Services.Timesheets.CurrentUser.PrivApproveCurrentTimesheet))
            {
                approveButtonWeight = 0;
            }
            else
            {
                recallButton.Tag = "approveentries";
                // The recall button takes twice the approve button's weight while the approve
                // button drops to 0. With an original weight of 1, recall gets 2 and approve 0.
                recallButtonLayout.Weight = (approveButtonWeight * 2);
                approveButtonLayout.Weight = 0;
                recallButton.LayoutParameters = recallButtonLayout;
                approveButton.LayoutParameters = approveButtonLayout;
                recallButton.Text = "Approve Entries";
                recallButton.Enabled = true;
                ((GradientDrawable)recallButton.Background).SetColor(Android.Graphics.Color.Rgb(255, 128, 0));
                recallButton.Visibility = ViewStates.Visible;
                recallButton.Click += delegate
                {
                    var approveNonTSCIntent = new Intent(this, typeof(ApproveNonTSCViewActivity));

                    approveNonTSCIntent.PutExtra("clientid", clientID);
                    approveNonTSCIntent.PutExtra("clientname", clientName);
                    approveNonTSCIntent.PutExtra("jobid", jobID);
                    approveNonTSCIntent.PutExtra("jobname", jobName);
                    approveNonTSCIntent.PutExtra("chargeacid", chargeAcID);

                    StartActivity(approveNonTSCIntent);
                };
            }


            showTotals = jobDetailsView.FindViewById<Button>(Resource.Id.totalsButton);
            showTotals.Click += delegate
            {
                Android.Support.V4.App.Fragment fragment = new TimesheetTotalsViewFragment();

                // Replaces the whole entry view with the totals fragment and adds it to the back
                // stack, so Back returns to the list.
                SupportFragmentManager.BeginTransaction().Replace(Resource.Id.jobWipEntryView, fragment).AddToBackStack(null).Commit();

            };
            // Must run after showTotals and jobDetailsAdapter are assigned, because UpdateTotals
            // uses both.
            UpdateTotals();
        }

        private void list_Touch(object sender, View.TouchEventArgs e)
        {

            // Leaving the touch unhandled lets the ListView still scroll and raise its click
            // events.
            e.Handled = false;
        }

        void OnItemClick(object sender, ListView.ItemClickEventArgs e)
        {
            var newEntryIntent = new Intent(this, typeof(NewEntryViewActivity));

            newEntryIntent.PutExtra("editoption", "wipentry");
            newEntryIntent.PutExtra("clientid", clientID);
            newEntryIntent.PutExtra("clientname", clientName);
            newEntryIntent.PutExtra("jobid", jobID);
            newEntryIntent.PutExtra("jobname", jobName);
            newEntryIntent.PutExtra("chargeacid", chargeAcID);

            // The row's tt_WipID value from the adapter's model identifies the entry to edit.
            // Together with "wipentry", it tells an edit apart from AddNewEntry's "jobentry".
            newEntryIntent.PutExtra("wipid", jobDetailsAdapter.dtModel.GetColumn(e.Position, "tt_WipID").ToString());

            // A failure to start the editor is swallowed, so the click then has no effect.
            try
            {
                StartActivity(newEntryIntent);
            }
            catch
            {

            }
        }

        void list_ItemLongClick(object sender, ListView.ItemLongClickEventArgs e)
        {
            // Entries of a read-only timesheet cannot be deleted, so a long press does nothing
            // then.
            if (!GarraLix.Services.Timesheets.TSCReadOnly)
            {
                Button deleteButton = e.View.FindViewById<Button>(Resource.Id.entryDeleteButton);
                TextView entryTextView = e.View.FindViewById<TextView>(Resource.Id.entryText);
                LinearLayout.LayoutParams layout = (LinearLayout.LayoutParams)entryTextView.LayoutParameters;
                layout.Weight = 0.15f;
                // The entry text shrinks to weight 0.15 and shifts 100 px left to make room for
                // the delete button.
                layout.LeftMargin = -100;

                deleteButton.Visibility = ViewStates.Visible;

                // The delete handler is added once per button view and reads the row position
                // from the list when it runs.
                deleteButton.Click -= deleteButton_Click;
                deleteButton.Click += deleteButton_Click;

                // Clicking the row afterwards detaches and reattaches the adapter, which makes the
                // list rebuild its row views.
                e.View.Click += delegate
                {
                    list.Adapter = null;
                    list.Adapter = jobDetailsAdapter;
                };
            }
        }

        void deleteButton_Click(object sender, EventArgs e)
        {
            // The button's position in the list gives the row index. InvalidPosition means the
            // view is no longer attached to the list, so nothing is deleted.
            int position = list.GetPositionForView((View)sender);
            if (position == AdapterView.InvalidPosition)
            {
                return;
            }

            ((JobDetailsAdapter)((ListView)list).Adapter).dtModel.DeleteDataRow(position);

            // Setting the adapter to null and back forces the list to rebuild every row from the
            // updated model.
            list.Adapter = null;
            list.Adapter = jobDetailsAdapter;
            // Setting the flag makes any screen that checks DataUpdated on start reload; this
            // activity's OnStart is one of them.
            GarraLix.Services.Timesheets.DataUpdated = true;
            UpdateTotals();
        }

        public void LoadJobHeaderDetails(View jobDetailsView, DateTime Start, DateTime End)
        {
            jobDetailsView.FindViewById<TextView>(Resource.Id.jobDetailsJobName).Text = jobName;
            jobDetailsView.FindViewById<TextView>(Resource.Id.jobDetailsClientName).Text = clientName.ToUpper();

            // Both dates use the current culture's month abbreviations. A start on the 3rd and an
            // end on the 9th of the same month give "03 MAR - 09 MAR" followed by the end year.
            jobDetailsView.FindViewById<TextView>(Resource.Id.weekRange).Text = Start.ToString("dd MMM").ToUpper() + " - " + End.ToString("dd MMM yyyy").ToUpper();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // While the totals fragment is on the back stack, returning false shows no menu.
            if (SupportFragmentManager.BackStackEntryCount > 0)
            {
                return false;
            }
            bool retVal = base.OnCreateOptionsMenu(menu);

            ActionBar actionBar = ActionBar;
            // The header is replaced by a custom view, and each menu creation attaches new back
            // and Add click handlers to it.
            actionBar.SetDisplayOptions(ActionBarDisplayOptions.ShowHome | ActionBarDisplayOptions.ShowCustom, ActionBarDisplayOptions.ShowHome | ActionBarDisplayOptions.ShowCustom);
            actionBar.SetCustomView(Resource.Layout.timesheet_entry_actionbar_header);

            miBackButton = actionBar.CustomView.FindViewById<TextView>(Resource.Id.preTitle1);
            miBackButton.Text = "Time: Job View";
            miBackButton.Click += delegate 
            { OnBackPressed(); };

            TextView jobText = actionBar.CustomView.FindViewById<TextView>(Resource.Id.preTitle2);
            jobText.Text = "   Entries";

            miRightButton = actionBar.CustomView.FindViewById<TextView>(Resource.Id.postTitle1);
            miRightButton.Text = "Add";
            miRightButton.Click += delegate { AddNewEntry(); };

            // Group 1, id 1 is the pair OnOptionsItemSelected checks before calling AddNewEntry.
            var addItem = menu.Add(1, 1, 1, "Add");
            addItem.SetShowAsAction(ShowAsAction.Always);
            addItem.SetIcon(global::Android.Resource.Drawable.IcMenuAdd);
            return retVal;
        }

        public static string newTitle = "";


        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (SupportFragmentManager.BackStackEntryCount > 0)
            {
                return false;
            }

            bool result = base.OnOptionsItemSelected(item);
            // The item with id 16908332 triggers OnBackPressed, and the result is forced to true
            // whatever the base call returned.
            if (item.ItemId == 16908332)
            {
                OnBackPressed();
                result = true;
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

            return result;
        }

        public void AddNewEntry()
        {
            // The read-only check comes before the privilege check, so an approved or submitted
            // timesheet always shows the read-only message.
            if (GarraLix.Services.Timesheets.TSCReadOnly)
            {
                MessageDialog msgDialog = new MessageDialog();
                msgDialog.Show("You cannot add new entries to timesheets that have already been approved or submitted for approval", "Add New Entry");
                return;
            }

            if (!GarraLix.Services.Timesheets.CurrentUser.PrivPostTime)
            {
                MessageDialog msgDialog = new MessageDialog();
                msgDialog.Show("You do not have permission to add new entries to timesheets", "Add New Entry");
                return;
            }

            var newEntryIntent = new Intent(this, typeof(NewEntryViewActivity));
            // No wipid is passed, so the editor opens as a new entry for this job rather than an
            // existing one.
            newEntryIntent.PutExtra("editoption", "jobentry");
            newEntryIntent.PutExtra("clientid", clientID);
            newEntryIntent.PutExtra("clientname", clientName);
            newEntryIntent.PutExtra("jobid", jobID);
            newEntryIntent.PutExtra("jobname", jobName);
            newEntryIntent.PutExtra("chargeacid", chargeAcID);

            StartActivity(newEntryIntent);
        }

        void UpdateTotals()
        {
            // DecimalHoursToString formats the model's total hours as the button text, and the
            // background is set green.
            showTotals.Text = GarraLix.Services.Timesheets.DecimalHoursToString(jobDetailsAdapter.dtModel.Total);
            ((GradientDrawable)showTotals.Background).SetColor(Android.Graphics.Color.Rgb(75, 175, 75));
        }
    }
}
