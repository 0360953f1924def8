/*
 * Shows one job's expense entries in a list and runs in one of three modes, read from the
 * "SubmitApprove" intent extra: 0 to browse, add and edit entries, 1 to pick entries to submit or
 * recall, and 2 to pick entries to approve. OnCreate reads the job and client ids, wires the
 * segment buttons, the list and two bottom buttons, and builds an adapter whose dtModel every
 * later step reads and changes. This activity opens modes 1 and 2 by starting a new copy of
 * itself. The picked items are then sent on a background task, after which Timesheets.DataUpdated
 * is set and the screen goes back. OnStart reloads the model whenever that shared flag is set.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using Android.Runtime;
using Android.Graphics;
using Android.Graphics.Drawables;

using BelreTor.Helpers;
using GarraLix.Services;

namespace BelreTor
{
    /// <summary>
    /// Orientation and ScreenSize are declared as handled config changes, so rotating the device
    /// does not recreate the activity: OnCreate runs once and the mode, submitType and the captured
    /// button weights survive rotation. ParentActivity gives the up navigation target.
    /// </summary>
    [Activity(Label = "ExpDetailsViewActivity", ParentActivity = typeof(ExpTotalViewActivity), ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class ExpDetailsViewActivity : FragmentActivity
    {
        /// <summary>
        /// Start of the debounce window used by OnItemClick in mode 0. It is set when the activity
        /// is constructed, so in mode 0 a row tap within the first 2000 ms after creation is also
        /// ignored.
        /// </summary>
        DateTime lastClickTime = DateTime.Now;
        /// <summary>
        /// Debounce window in milliseconds. It only applies in mode 0, where a tap opens an editor
        /// screen; in modes 1 and 2 every tap is handled.
        /// </summary>
        long lastClickThreshold = 2000;

        public string jobName = "";
        string clientName = "";
        /// <summary>
        /// Holds the model method (submit or approve) chosen in OnApproveButtonClick, so the
        /// delegate run later on the background task calls the right one.
        /// </summary>
        ExpDetailsViewActivity.submitItems submitOrApprove;
        /// <summary>
        /// Screen mode from the "SubmitApprove" extra: 0 browse and edit, 1 submit or recall, 2
        /// approve. It defaults to 0 when the extra is missing.
        /// </summary>
        int expenseSubmitApprove;
        /// <summary>
        /// Which segment is selected: 0 unsubmitted, 1 submitted, 2 approved. It starts at 0, which
        /// matches the unsubmitted segment being highlighted in OnCreate and the value given to the
        /// adapter there.
        /// </summary>
        int submitType;
        /// <summary>
        /// Read from the user's EXPENSE_SUBMIT_REQUIRED option, and only in mode 0.
        /// </summary>
        bool submitRequired;

        public Button submittedSegment;
        public Button unsubmittedSegment;
        public Button approvedSegment;

        TextView miBackButton;
        TextView miRightButton;

        ListView list;
        public Button showTotals;
        private Button recallButton;
        private Button approveButton;
        /// <summary>
        /// The two weights start as the layout's values and are then reshaped by the mode and
        /// permission rules in OnCreate. A weight of 0 means ShowSubmitButtons leaves that button
        /// hidden.
        /// </summary>
        private float approveButtonWeight;
        private float recallButtonWeight;
        /// <summary>
        /// The layout params are kept so ShowSubmitButtons can write the adjusted weight back and
        /// reassign them, which is what makes the LinearLayout apply the new weight.
        /// </summary>
        private Android.Widget.LinearLayout.LayoutParams recallButtonLayout;
        private Android.Widget.LinearLayout.LayoutParams approveButtonLayout;
        
        string jobID, clientID, chargeAcID;
        ExpDetailsAdapter expDetailsAdapter;

        protected override void OnStart()
        {
            base.OnStart();
            // Setting it in OnStart rather than OnCreate means the current activity is updated
            // again each time this screen comes back into view over another one.
            ObraVexApplication.CurrentActivity = this; // need to be able to access this activity for toast notifications etc.
            // DataUpdated is a shared flag set by this screen after a delete or submit, and
            // possibly by other screens. Nulling dtModel and notifying is how the code gets the
            // adapter to rebuild its model. UpdateTotals then reads dtModel again, so it depends
            // on the adapter having filled it back in. The flag is not cleared here.
            if ((GarraLix.Services.Timesheets.DataUpdated) && (list != null))
            {
                ((ExpDetailsAdapter)(list.Adapter)).dtModel = null;
                expDetailsAdapter.NotifyDataSetChanged();
                UpdateTotals();
            }
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // Global setting shared with other screens; this view always switches it off.
            GarraLix.Services.Timesheets.Settings.WeekView = false;
            jobID = this.Intent.GetStringExtra("jobid");
            jobName = this.Intent.GetStringExtra("jobname");
            clientID = this.Intent.GetStringExtra("clientid");
            clientName = this.Intent.GetStringExtra("clientname");
            chargeAcID = this.Intent.GetStringExtra("chargeacid");
            // The mode drives nearly every later branch: which layout parts show, what the bottom
            // buttons say, and what a row tap does.
            expenseSubmitApprove = this.Intent.GetIntExtra("SubmitApprove", 0);
            // Android requires window features to be requested before SetContentView, so this must
            // stay ahead of the layout being set.
            RequestWindowFeature(WindowFeatures.ActionBar | WindowFeatures.IndeterminateProgress | WindowFeatures.Progress);
            var actionBar = this.ActionBar;
            actionBar.NavigationMode = ActionBarNavigationMode.Standard;
            actionBar.Title = "Entries";
            actionBar.SetHomeButtonEnabled(true);
            actionBar.SetIcon(global::Android.Resource.Color.Transparent);

            SetContentView(Resource.Layout.JobDetails);

            var jobDetailsView = FindViewById(Resource.Id.jobTimesheetView);
            RelativeLayout submitFinishLayout = (RelativeLayout)jobDetailsView.FindViewById(Resource.Id.SubmitFinishLayout);
            // The submit/finish area is shown only in mode 1, the submit or recall screen.
            if (expenseSubmitApprove == 1)
            {
                submitFinishLayout.Visibility = Android.Views.ViewStates.Visible;
            }
            else
            {
                submitFinishLayout.Visibility = Android.Views.ViewStates.Gone;
            }
            unsubmittedSegment = jobDetailsView.FindViewById<Button>(Resource.Id.unsubmittedSegment);
            submittedSegment = jobDetailsView.FindViewById<Button>(Resource.Id.submittedSegment);
            approvedSegment = jobDetailsView.FindViewById<Button>(Resource.Id.approvedSegment);

            // The unsubmitted segment starts highlighted with colours (255,128,0) and white, to
            // match submitType's initial value of 0.
            unsubmittedSegment.SetBackgroundColor(Color.Rgb(255, 128, 0));
            unsubmittedSegment.SetTextColor(Color.White);
            submittedSegment.SetBackgroundColor(Color.White);
            submittedSegment.SetTextColor(Color.Rgb(255, 128, 0));

            // Each segment handler highlights its own button, resets the other two and then calls
            // ChangeSubmitType with that segment's code: unsubmitted 0, submitted 1, approved 2.
            unsubmittedSegment.Click += delegate
            {
                unsubmittedSegment.SetBackgroundColor(Color.Rgb(255, 128, 0));
                unsubmittedSegment.SetTextColor(Color.White);
                submittedSegment.SetBackgroundColor(Color.White);
                submittedSegment.SetTextColor(Color.Rgb(255, 128, 0));
                approvedSegment.SetBackgroundColor(Color.White);
                approvedSegment.SetTextColor(Color.Rgb(255, 128, 0));
                ChangeSubmitType(0);
            };

            submittedSegment.Click += delegate
            {
                submittedSegment.SetBackgroundColor(Color.Rgb(255, 128, 0));
                submittedSegment.SetTextColor(Color.White);
                unsubmittedSegment.SetBackgroundColor(Color.White);
                unsubmittedSegment.SetTextColor(Color.Rgb(255, 128, 0));
                approvedSegment.SetBackgroundColor(Color.White);
                approvedSegment.SetTextColor(Color.Rgb(255, 128, 0));
                ChangeSubmitType(1);
            };

            approvedSegment.Click += delegate
            {
                submittedSegment.SetBackgroundColor(Color.White);
                submittedSegment.SetTextColor(Color.Rgb(255, 128, 0));
                unsubmittedSegment.SetBackgroundColor(Color.White);
                unsubmittedSegment.SetTextColor(Color.Rgb(255, 128, 0));
                approvedSegment.SetBackgroundColor(Color.Rgb(255, 128, 0));
                approvedSegment.SetTextColor(Color.White);
                ChangeSubmitType(2);
            };


            list = jobDetailsView.FindViewById<ListView>(Resource.Id.list);
            list.SetBackgroundColor(Color.LightGray);

            // The start and end dates are passed but the header shows only the job and client
            // names.
            LoadJobHeaderDetails(jobDetailsView, GarraLix.Services.Timesheets.CurrentUser.SelectedTimesheetStartDate, GarraLix.Services.Timesheets.CurrentUser.SelectedTimesheetEndDate);
            string[] ListViewHeader = null;
            // The header array is null. The adapter receives the mode and the current submitType,
            // and the adapter's dtModel becomes the model that clicks, totals and the submit and
            // approve actions all work on.
            expDetailsAdapter = new ExpDetailsAdapter(this, ListViewHeader, clientName, jobName, clientID, jobID, chargeAcID, expenseSubmitApprove, submitType);
            list.Adapter = expDetailsAdapter;
            list.ItemClick += OnItemClick;
            list.ItemLongClick += list_ItemLongClick;
            // The touch handler leaves touches unhandled so row children still get their own
            // clicks.
            list.Touch += list_Touch;


            // The weights are read from the inflated layout before any are changed, so they are
            // the layout's starting values.
            approveButton = jobDetailsView.FindViewById<Button>(Resource.Id.approveButton);
            approveButtonLayout = (Android.Widget.LinearLayout.LayoutParams)approveButton.LayoutParameters;
            approveButtonWeight = approveButtonLayout.Weight;

            recallButton = jobDetailsView.FindViewById<Button>(Resource.Id.recallButton);
            recallButtonLayout = (Android.Widget.LinearLayout.LayoutParams)recallButton.LayoutParameters;
            recallButtonWeight = recallButtonLayout.Weight;


            // Both buttons start invisible. Only a button whose weight is still nonzero is made
            // visible by ShowSubmitButtons.
            approveButton.Visibility = ViewStates.Invisible;
            recallButton.Visibility = ViewStates.Invisible;

            // Only mode 0 changes the weights. If submitting is not required, the approve button
            // takes the recall button's share; for example, weights 1 and 1 become 2 and 0. A user
            // without the approve privilege then gets approve 0 as well, so neither button is
            // shown. Modes 1 and 2 keep the layout's weights.
            if (expenseSubmitApprove == 0)
            {
                // The third argument is passed as "false". Convert.ToBoolean throws on any text
                // other than a true/false string.
                submitRequired = Convert.ToBoolean(GarraLix.Services.Timesheets.CurrentUser.CustomOption("OPTIONS", "EXPENSE_SUBMIT_REQUIRED", "false"));
                if (!submitRequired)
                {
                    approveButtonWeight = approveButtonWeight + recallButtonWeight;
                    recallButtonWeight = 0;
                }
                if (!GarraLix.Services.Timesheets.CurrentUser.PrivApproveCurrentExpenses)
                {
                    approveButtonWeight = 0;
                }
            }

            // This runs after the adapter is attached, because the button labels read counts from
            // expDetailsAdapter.dtModel.
            ShowSubmitButtons();

            // showTotals must be found before UpdateTotals runs; OnStart and ChangeSubmitType also
            // call UpdateTotals.
            showTotals = jobDetailsView.FindViewById<Button>(Resource.Id.showTotals);
            UpdateTotals();
        }

        /// <summary>
        /// Registered as Timesheets.NotifyWhenFinished before a submit, recall or approve task
        /// starts. When the task finishes it flags the shared data as changed, so the previous
        /// screen reloads in its OnStart, and then leaves this one.
        /// </summary>
        private void CallThisWhenFinishedSubmit()
        {
            GarraLix.Services.Timesheets.DataUpdated = true;
            OnBackPressed();
        }

        /// <summary>
        /// Switches the segment filter. The adapter is given the new type, its model is dropped,
        /// and it is detached and reattached so the list is rebuilt. The approve button is then
        /// relabelled. In the approved view it shows N/A and is disabled. In mode 1 it shows
        /// "Submit (n)" or "Recall (n)", where n is the model's SubmittedCount; for example, the
        /// submitted segment with 3 marked reads "Recall (3)". Mode 0 shows plain "Approve", and
        /// any other mode shows "Approve (n)" with ApprovedCount.
        /// </summary>
        private void ChangeSubmitType(int SubmitType)
        {
            submitType = SubmitType;
            // The button is re-enabled first so that leaving the approved segment undoes the
            // disable set below.
            approveButton.Enabled = true;
            if (list != null)
            {
                expDetailsAdapter.submitType = submitType;
                expDetailsAdapter.dtModel = null;
                expDetailsAdapter.NotifyDataSetChanged();
                list.Adapter = null;
                list.Adapter = expDetailsAdapter;
                if (submitType == 2)  // approved
                {
                    approveButton.Text = string.Format("{0}", "N/A");
                    approveButton.Enabled = false;
                }
                else if (expenseSubmitApprove == 1)
                {
                    // SubmittedCount is read right after the adapter is reattached, so this line
                    // relies on dtModel being filled again by then.
                    approveButton.Text = string.Format("{0} ({1})", (submitType == 0) ? "Submit" : "Recall", expDetailsAdapter.dtModel.SubmittedCount);
                }
                else if (expenseSubmitApprove == 0)
                {
                    approveButton.Text = "Approve";
                }
                else
                {
                    approveButton.Text = string.Format("Approve ({0})", expDetailsAdapter.dtModel.ApprovedCount);
                }
            }
            UpdateTotals();
        }


        /// <summary>
        /// Applies the weights worked out in OnCreate. A button is shown, enabled, resized and
        /// given its handler only when its weight is nonzero. The recall button reads "Submit" in
        /// mode 0, where it opens this screen in mode 1; in any other mode it reads "Cancel" and
        /// goes back. The approve button reads "Submit" or "Recall" with a count in mode 1, and
        /// "Approve" otherwise.
        /// </summary>
        private void ShowSubmitButtons()
        {
            if (recallButtonWeight != 0)
            {
                if (expenseSubmitApprove == 0)
                {
                    recallButton.Tag = "submit";
                    recallButton.Text = "Submit";
                }
                else
                {
                    recallButton.Tag = "cancel";
                    recallButton.Text = "Cancel";
                }
                recallButtonLayout.Weight = recallButtonWeight;
                recallButton.Visibility = ViewStates.Visible;
                recallButton.Enabled = true;
                recallButton.LayoutParameters = recallButtonLayout;

                // The cast requires the button's background in the layout to be a GradientDrawable
                // (a shape). Any other drawable makes this throw.
                GradientDrawable gradientDrawable = (GradientDrawable) recallButton.Background;

                if (expenseSubmitApprove == 0)
                    gradientDrawable.SetColor(Color.Rgb(255, 128, 0));
                else
                    gradientDrawable.SetColor(Color.Rgb(128, 128, 128)); // grey

                // Mode 0 starts a new copy of this activity with the same job and client extras
                // and SubmitApprove 1. Modes 1 and 2 just close this copy and return to the one
                // that opened it.
                recallButton.Click += (sender, e) =>
                {
                    switch(expenseSubmitApprove)
                    {
                        case 0:
                            Intent intent = new Intent(this, typeof(ExpDetailsViewActivity));
                            intent.PutExtra("clientid", clientID);
                            intent.PutExtra("clientname", clientName);
                            intent.PutExtra("jobid", jobID);
                            intent.PutExtra("jobname", jobName);
                            intent.PutExtra("chargeacid", chargeAcID);
                            intent.PutExtra("SubmitApprove", 1);
                            StartActivity(intent);
                            break;
                        case 1:
                            OnBackPressed();
                            break;
                        case 2:
                            OnBackPressed();
                            break;
                    }
                };

            }

            if (approveButtonWeight != 0)
            {
                
                if (expenseSubmitApprove == 1)
                {
                    approveButton.Tag = "submit";
                    // Which label appears depends on submitType at the time this runs;
                    // ChangeSubmitType relabels the button on each segment switch.
                    approveButton.Text = string.Format("{0} ({1})", (submitType == 0) ? "Submit" : "Recall", expDetailsAdapter.dtModel.SubmittedCount);
                }
                else
                {
                    approveButton.Tag = "approve";
                    if (expenseSubmitApprove == 0)
                    {
                        approveButton.Text = string.Format("Approve", expDetailsAdapter.dtModel.ApprovedCount);
                    }
                    else
                    {
                        approveButton.Text = string.Format("Approve ({0})", expDetailsAdapter.dtModel.ApprovedCount);
                    }
                }
                approveButtonLayout.Weight = approveButtonWeight;
                approveButton.Visibility = ViewStates.Visible;
                approveButton.Enabled = true;
                approveButton.LayoutParameters = approveButtonLayout;
                GradientDrawable gradientDrawable = (GradientDrawable)approveButton.Background;
                gradientDrawable.SetColor(Color.Rgb(255, 128, 0));
                // Every approve action, in any mode, goes through OnApproveButtonClick.
                approveButton.Click += OnApproveButtonClick;
            }
            
        }

        protected override void OnActivityResult(int requestCode, global::Android.App.Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // 990 is the request code OnApproveButtonClick uses when it opens the approver
            // selection screen. An Ok result there means the submit went through, so the data is
            // flagged as changed and this screen closes.
            if ((requestCode == 990) && (resultCode == global::Android.App.Result.Ok))
            {
                GarraLix.Services.Timesheets.DataUpdated = true;
                OnBackPressed();
            }
        }

        /// <summary>
        /// Signature shared by the model's SubmitSelectedItems and ApproveSelectedItems: no
        /// arguments, and it returns error text that is empty on success.
        /// </summary>
        private delegate string submitItems();

        // if we don't do this, ListView children won't respond to their own OnClick
        private void list_Touch(object sender, View.TouchEventArgs e)
        {
            e.Handled = false;
        }

        /// <summary>
        /// What a row tap does depends on the mode. Mode 0 opens the matching editor for the entry.
        /// Mode 1 marks or unmarks the entry for submit or recall, unless its status forbids it.
        /// Mode 2 marks or unmarks it for approval. Each marking change updates the button count
        /// and the row's tick image in place, without rebuilding the list.
        /// </summary>
        private void OnItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            DateTime newClickTime = DateTime.Now;
            TimeSpan diff = newClickTime - lastClickTime;
            // Example: in mode 0, taps at 0 ms and 1500 ms open the editor once, and a third tap
            // at 2100 ms opens it again. In modes 1 and 2 the time check is skipped.
            if ((expenseSubmitApprove > 0) || (diff.TotalMilliseconds >= lastClickThreshold))
            {
                lastClickTime = newClickTime;
                switch (expenseSubmitApprove)
                {
                    case 0:
                        Intent intent;
                        // The editor is chosen in the same way as in AddNewEntry: Canadian style 1
                        // picks one of the Canadian editors depending on the map setting, and
                        // other users get the older or newer editor depending on whether the
                        // database level is below 2.
                        if (GarraLix.Services.Timesheets.CurrentUser.CanadianExpensesStyle == 1)
                        {
                            if (GarraLix.Services.Timesheets.Settings.EnableMapModsForCanadianExpenses)
                            {
                                intent = new Intent(this, typeof(CanadianExpEntryV2ViewActivity));
                            }
                            else
                            {
                                intent = new Intent(this, typeof(CanadianExpEntryViewActivity));
                            }
                        }
                        else
                        {
                            if (GarraLix.Services.Timesheets.Settings.DatabaseDependancyLevel < 2)
                            {
                                intent = new Intent(this, typeof(ExpEntryViewActivity));
                            }
                            else
                            {
                                intent = new Intent(this, typeof(ExpEntryV2ViewActivity));
                            }
                        }
                        // "wipentry" and the row's tt_WipID tell the editor to open an existing
                        // entry, where AddNewEntry sends "jobentry" with no id.
                        intent.PutExtra("editoption", "wipentry");
                        intent.PutExtra("clientid", clientID);
                        intent.PutExtra("clientname", clientName);
                        intent.PutExtra("jobid", jobID);
                        intent.PutExtra("jobname", jobName);
                        intent.PutExtra("chargeacid", chargeAcID);
                        intent.PutExtra("wipid", expDetailsAdapter.dtModel.GetColumn(e.Position, "tt_WipID").ToString());
                        // A failed StartActivity is swallowed, so the tap simply does nothing.
                        try
                        {
                            this.StartActivity(intent);
                        }
                        catch (Exception)
                        {
                        }
                        break;
                    case 1:
                        // Rows in the approved segment cannot be marked in mode 1.
                        if (submitType != 2)
                        {
                            bool IsRestricted = false;
                            try
                            {
                                // Checks apply only to users with a Canadian expense style. A row
                                // whose status is not the ARReady status and that the user's rules
                                // say is not submittable is blocked. A rejected row (rejection id
                                // above 0) is blocked unless the style is 1. Any exception while
                                // reading or converting the columns leaves the row unblocked.
                                if (GarraLix.Services.Timesheets.CurrentUser.CanadianExpensesStyle > 0)
                                {
                                    if (Convert.ToInt32(expDetailsAdapter.dtModel.GetColumn(e.Position, "tt_WIPStatusID")) != GarraLix.Services.Timesheets.CurrentUser.CanadianApprovalStatus((int)ObraVexExpFieldTexts.APPROVALSTATUS.ARReady))
                                    {
                                        if (!GarraLix.Services.Timesheets.CurrentUser.CanadianExpenseIsSubmittable(Convert.ToInt32(expDetailsAdapter.dtModel.GetColumn(e.Position, "tt_WIPStatusID"))))
                                        {
                                            IsRestricted = true;
                                        }
                                    }
                                    if (Convert.ToInt32(expDetailsAdapter.dtModel.GetColumn(e.Position, "tt_WIPRejectionID")) > 0)
                                    {
                                        if (GarraLix.Services.Timesheets.CurrentUser.CanadianExpensesStyle != 1)
                                        {
                                            IsRestricted = true;
                                        }
                                    }
                                }
                            }
                            catch
                            {
                                IsRestricted = false;
                            }
                            if (!IsRestricted)
                            {
                                // The model keeps the marked set. SubmittedCount then feeds the
                                // button label, so "Submit (2)" becomes "Submit (3)" after a third
                                // row is marked.
                                expDetailsAdapter.dtModel.ToggleSubmitted(e.Position);
                                approveButton.Text = string.Format("{0} ({1})", (submitType == 0) ? "Submit" : "Recall", expDetailsAdapter.dtModel.SubmittedCount);
                                if (submitType == 0)  // unsubmitted
                                {
                                    if (expDetailsAdapter.dtModel.Submitted(e.Position))
                                    {
                                        e.View.FindViewById<ImageView>(Resource.Id.imgTickMark).SetImageResource(Resource.Drawable.tickmark);
                                    }
                                    else
                                    {
                                        e.View.FindViewById<ImageView>(Resource.Id.imgTickMark).SetImageResource(Resource.Drawable.tickmarkNone);
                                    };

                                }
                                else
                                {
                                    if (expDetailsAdapter.dtModel.Submitted(e.Position)) // inverse as we are RECALLING the entry
                                    {
                                        e.View.FindViewById<ImageView>(Resource.Id.imgTickMark).SetImageResource(Resource.Drawable.tickmarkNone);
                                    }
                                    else
                                    {
                                        e.View.FindViewById<ImageView>(Resource.Id.imgTickMark).SetImageResource(Resource.Drawable.tickmark);
                                    };
                                }
                            }
                        }
                        break;
                    case 2:
                        // In mode 2 every row can be marked, with no status checks, and the label
                        // shows ApprovedCount.
                        expDetailsAdapter.dtModel.ToggleApproved(e.Position);
                        approveButton.Text = string.Format("Approve ({0})", expDetailsAdapter.dtModel.ApprovedCount);
                        if (expDetailsAdapter.dtModel.Approved(e.Position))
                        {
                            e.View.FindViewById<ImageView>(Resource.Id.imgTickMark).SetImageResource(Resource.Drawable.tickmark);
                        }
                        else
                        {
                            e.View.FindViewById<ImageView>(Resource.Id.imgTickMark).SetImageResource(Resource.Drawable.tickmarkNone);
                        }
                        break;
                    default:
                        break;
                }
                
            }

        }

        /// <summary>
        /// A long press shows the row's delete button unless the entry is approved or, for users
        /// with a Canadian expense style, its status blocks it. These are the same status and
        /// rejection checks as a mode 1 tap, plus a plain submittable test on the status. An
        /// exception during the checks allows the delete.
        /// </summary>
        private void list_ItemLongClick(object sender, AdapterView.ItemLongClickEventArgs e)
        {
            bool IsRestricted = false;

            if (expDetailsAdapter.dtModel.Approved(e.Position))
            {
                IsRestricted = true;
            }
            else
            {
                try
                {
                    if (GarraLix.Services.Timesheets.CurrentUser.CanadianExpensesStyle > 0)
                    {
                        if (Convert.ToInt32(expDetailsAdapter.dtModel.GetColumn(e.Position, "tt_WIPStatusID")) != GarraLix.Services.Timesheets.CurrentUser.CanadianApprovalStatus((int)ObraVexExpFieldTexts.APPROVALSTATUS.ARReady))
                        {
                            if (!GarraLix.Services.Timesheets.CurrentUser.CanadianExpenseIsSubmittable(Convert.ToInt32(expDetailsAdapter.dtModel.GetColumn(e.Position, "tt_WIPStatusID"))))
                            {
                                IsRestricted = true;
                            }
                        }
                        if (!GarraLix.Services.Timesheets.CurrentUser.CanadianExpenseIsSubmittable(Convert.ToInt32(expDetailsAdapter.dtModel.GetColumn(e.Position, "tt_WIPStatusID"))))
                        {
                            IsRestricted = true;
                        }
                        if (Convert.ToInt32(expDetailsAdapter.dtModel.GetColumn(e.Position, "tt_WIPRejectionID")) > 0)
                        {
                            if (GarraLix.Services.Timesheets.CurrentUser.CanadianExpensesStyle != 1)
                            {
                                IsRestricted = true;
                            }
                        }
                    }
                }
                catch
                {
                    IsRestricted = false;
                }
            }

            if (!IsRestricted)
            {
                var deleteButton = e.View.FindViewById<Button>(Resource.Id.btnDelete);
                var btnContainer = (Android.Widget.LinearLayout.LayoutParams)e.View.FindViewById<LinearLayout>(Resource.Id.lo_btndelete).LayoutParameters;

                deleteButton.Visibility = ViewStates.Visible;
                // Removing the handler before adding it keeps repeated long presses on the same
                // row from attaching deleteButton_Click more than once.
                deleteButton.Click -= deleteButton_Click;
                deleteButton.Click += deleteButton_Click;

                // Tapping the row afterwards reattaches the adapter, which redraws the list and
                // hides the delete button again.
                e.View.Click += delegate
                {
                    list.Adapter = null;
                    list.Adapter = expDetailsAdapter;
                };
            }
        }

        void deleteButton_Click(object sender, EventArgs e)
        {
            // The row's position is read from the list when the handler runs, and the row is
            // deleted from the model. Reattaching the adapter redraws the list and hides the
            // revealed delete buttons.
            int position = list.GetPositionForView((View)sender);
            if (position == AdapterView.InvalidPosition)
            {
                return;
            }

            ((ExpDetailsAdapter)(list.Adapter)).dtModel.DeleteDataRow(position); 
            list.Adapter = null; 
            list.Adapter = expDetailsAdapter;
            // The flag makes screens that check it in OnStart, as this one does, reload their
            // data.
            GarraLix.Services.Timesheets.DataUpdated = true;
            // The total is recomputed from the model after the row is gone.
            UpdateTotals();
        }

        /// <summary>
        /// Fills the header with the job name and the upper-cased client name, and blanks the date
        /// range. clientName comes from the "clientname" extra, so a launch without it makes
        /// ToUpper throw.
        /// </summary>
        public void LoadJobHeaderDetails(View jobDetailsView, DateTime Start, DateTime End)
        {
            jobDetailsView.FindViewById<TextView>(Resource.Id.jobNameView).Text = jobName;
            jobDetailsView.FindViewById<TextView>(Resource.Id.clientNameView).Text = clientName.ToUpper();
            jobDetailsView.FindViewById<TextView>(Resource.Id.dateRangeView).Text = "";
        }

        // Add menu --------------
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            var supportFragmentManager = SupportFragmentManager;  // used to detect if page is currently obscrued by menu/sidebar
            // When fragments are on the back stack the page is covered, so no menu is built.
            // Returning false keeps the options menu from being shown.
            if (supportFragmentManager.BackStackEntryCount > 0)
            {
                return false;
            }

            var c = base.OnCreateOptionsMenu(menu);
            var actionBar = this.ActionBar;
            // A custom action bar view replaces the standard title. Its "Expenses" label goes back
            // and its "Add" label calls AddNewEntry, the same as the added menu item.
            actionBar.SetDisplayOptions(ActionBarDisplayOptions.ShowCustom | ActionBarDisplayOptions.ShowHome, ActionBarDisplayOptions.ShowCustom | ActionBarDisplayOptions.ShowHome);

            actionBar.SetCustomView(Resource.Layout.ActionBarLayout);
            miBackButton = actionBar.CustomView.FindViewById<TextView>(Resource.Id.miBackButton);
            miBackButton.Text = "Expenses";
            miBackButton.Click += delegate { this.OnBackPressed(); };
            actionBar.CustomView.FindViewById<TextView>(Resource.Id.miTitle).Text = "   Entries";
            miRightButton = actionBar.CustomView.FindViewById<TextView>(Resource.Id.miRightButton);
            miRightButton.Text = "Add";
            miRightButton.Click += delegate { this.AddNewEntry(); };

            // Group 1, id 1 is the pair OnOptionsItemSelected checks to call AddNewEntry.
            var itemAdd = menu.Add(1, 1, 1, "Add");
            itemAdd.SetShowAsAction(ShowAsAction.Always);
            itemAdd.SetIcon(global::Android.Resource.Drawable.IcMenuAdd);

            return c;
        }

        /// <summary>
        /// Ignores selections while the page is covered by fragments. Home goes back and returns
        /// true. Group 1, item 1 adds an entry, and every other item returns whatever the base
        /// class returned.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            var supportFragmentManager = SupportFragmentManager;  // used to detect if page is currently obscrued by menu/sidebar
            if (supportFragmentManager.BackStackEntryCount > 0)
            {
                return false;
            }

            var c = base.OnOptionsItemSelected(item);

            switch (item.ItemId)
            {
                case global::Android.Resource.Id.Home:
                    OnBackPressed();
                    c = true;
                    break;

                default:
                    if (item.GroupId == 1)
                    {
                        switch (item.ItemId)
                        {
                            case 1:
                                AddNewEntry();
                                break;

                            default:
                                break;
                        }
                    }
                    break;
            }
            return c;
        }

        // End - Add Menu --------

        public void AddNewEntry()
        {
            // The read-only timesheet check comes before the permission check, so a read-only
            // timesheet always gets its own message even for a user without rights.
            if (GarraLix.Services.Timesheets.TSCReadOnly)
            {
                MessageDialog md = new MessageDialog();
                md.Show("You cannot add new entries to timesheets that have already been approved or submitted for approval", "Add New Entry");
            }
            else
            {
                // Adding is refused when the user lacks the update privilege or when every current
                // entry is read-only.
                if ((!GarraLix.Services.Timesheets.CurrentUser.PrivUpdateExpenses) || (GarraLix.Services.Timesheets.AllCurrentEntriesAreReadOnly))
                {
                    MessageDialog md = new MessageDialog();
                    md.Show("You do not have permission to add new entries", "Add New Entry");
                }
                else
                {
                    Intent intent;
                    if (GarraLix.Services.Timesheets.CurrentUser.CanadianExpensesStyle == 1)
                    {
                        if (GarraLix.Services.Timesheets.Settings.EnableMapModsForCanadianExpenses)
                        {
                            intent = new Intent(this, typeof(CanadianExpEntryV2ViewActivity));
                        }
                        else
                        {
                            intent = new Intent(this, typeof(CanadianExpEntryViewActivity));
                        }
                    }
                    else
                    {
                        if (GarraLix.Services.Timesheets.Settings.DatabaseDependancyLevel < 2)
                        {
                            intent = new Intent(this, typeof(ExpEntryViewActivity));
                        }
                        else
                        {
                            intent = new Intent(this, typeof(ExpEntryV2ViewActivity));
                        }
                    }
                    // "jobentry" with the job and client ids opens the editor for a new entry on
                    // this job.
                    intent.PutExtra("editoption", "jobentry");
                    intent.PutExtra("clientid", clientID);
                    intent.PutExtra("clientname", clientName);
                    intent.PutExtra("jobid", jobID);
                    intent.PutExtra("jobname", jobName);
                    intent.PutExtra("chargeacid", chargeAcID);
                    this.StartActivity(intent);
                }
            }
        }

        static public string newTitle = "";
        

        /// <summary>
        /// Shows the model's Total formatted by DecimalHoursToString and colours the totals button.
        /// It needs showTotals and a loaded dtModel, so it runs only after OnCreate has found the
        /// button.
        /// </summary>
        private void UpdateTotals()
        {
            showTotals.Text = Timesheets.DecimalHoursToString(expDetailsAdapter.dtModel.Total, "", 3);
            GradientDrawable gradientDrawable = (GradientDrawable)showTotals.Background;
            gradientDrawable.SetColor(Color.Rgb(75, 175, 75)); // green

        }

        /// <summary>
        /// Acts only while online; offline it just shows a message. Mode 0 opens this screen again
        /// in approve mode (2). In mode 1, a Canadian-style submit with at least one row marked
        /// passes the model through a static field to the approver selection screen, whose result
        /// comes back in OnActivityResult; with nothing marked nothing happens. Any other mode 1
        /// action, and mode 2, runs the model's submit or approve method in the background. Any
        /// exception thrown while starting these is swallowed.
        /// </summary>
        void OnApproveButtonClick(object sender, System.EventArgs e)
        {
            if (GarraLix.Services.Timesheets.CurrentUser.ConnectedOnline)
            {
                switch (expenseSubmitApprove)
                {
                    case 0:
                        Intent intent = new Intent(this, typeof(ExpDetailsViewActivity));
                        intent.PutExtra("clientid", clientID);
                        intent.PutExtra("clientname", clientName);
                        intent.PutExtra("jobid", jobID);
                        intent.PutExtra("jobname", jobName);
                        intent.PutExtra("chargeacid", chargeAcID);
                        intent.PutExtra("SubmitApprove", 2);
                        StartActivity(intent);
                        break;
                    case 1:
                        try
                        {
                            if ((submitType == 0) && (GarraLix.Services.Timesheets.CurrentUser.CanadianExpensesStyle > 0))
                            {
                                if (expDetailsAdapter.dtModel.SubmittedCount > 0)  // requires a bit more afterwards
                                {
                                    // The model is handed over through a static application field,
                                    // so it must be set before the approver screen starts.
                                    ObraVexApplication.approverExpenseObject = expDetailsAdapter.dtModel;
                                    Intent intent2 = new Intent(this, typeof(ExpSelectApproverViewActivity));
                                    StartActivityForResult(intent2, 990);
                                }
                            }
                            else
                            {
                                submitOrApprove = new submitItems(this.expDetailsAdapter.dtModel.SubmitSelectedItems);
                                // NotifyWhenFinished is set before the task starts so the finish
                                // callback is in place for it; CallThisWhenFinishedSubmit then
                                // flags the data and leaves the screen.
                                GarraLix.Services.Timesheets.NotifyWhenFinished = new GarraLix.Services.Timesheets.BusyNotification(this.CallThisWhenFinishedSubmit);
                                // The busy text follows the segment: the unsubmitted view submits,
                                // and the submitted view recalls through the same
                                // SubmitSelectedItems call.
                                BackgroundTasks.LoadTaskWithNotificationWhenFinishedAsync(this, submitType == 0 ? "Submitting Expenses" : "Recalling Expenses", delegate()
                                {
                                    string text = submitOrApprove();
                                    // Non-empty returned text means some items failed, and it is
                                    // shown to the user as-is. Empty text means all went through.
                                    if (text.Length > 0)
                                    {
                                        MessageDialog messageDialog = new MessageDialog();
                                        messageDialog.Show(text, "Expense Submit Errors");
                                    }
                                });
                            }
                        }
                        catch
                        {
                        }
                        break;
                    case 2:
                        try
                        {
                            submitOrApprove = new submitItems(this.expDetailsAdapter.dtModel.ApproveSelectedItems);
                            GarraLix.Services.Timesheets.NotifyWhenFinished = new GarraLix.Services.Timesheets.BusyNotification(this.CallThisWhenFinishedSubmit);
                            BackgroundTasks.LoadTaskWithNotificationWhenFinishedAsync(this, "Approving Expenses", delegate()
                            {
                                string text = submitOrApprove();
                                if (text.Length > 0)
                                {
                                    MessageDialog messageDialog = new MessageDialog();
                                    messageDialog.Show(text, "Expense Approval Errors");
                                }
                            });
                        }
                        catch
                        {
                        }
                        break;
                }
            }
            else
            {
                // Submit, recall and approve all need a connection, so offline taps stop here.
                GarraLix.Services.PELNELINGlobal.InfoMessage("You cannot Submit/Recall or Approve while you are Off Line");
            }
        }
    }
}
