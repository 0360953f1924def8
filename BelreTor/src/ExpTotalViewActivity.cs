/*
 * Shows a staff member's expense totals for the selected timesheet period as a list, in one of
 * three modes taken from the SubmitApprove intent extra: 0 opens entries, 1 selects entries to
 * submit or recall, and 2 selects entries to approve. OnCreate reads the mode and builds an
 * ExpTotalAdapter, whose dtModel view model is created lazily in Count and rebuilt whenever
 * something sets it to null. It then sizes and labels the recall and approve buttons from user
 * options and privileges. Row taps either open a details screen or toggle a selection held in
 * dtModel. The approve button either starts another instance of this activity in a higher mode or
 * runs the model's submit or approve work in the background, registering a callback that leaves
 * through OnBackPressed.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Support.V4.App;
using Java.Lang;

using GarraLix.Services;
using Convert = System.Convert;
using Debug = System.Diagnostics.Debug;

namespace BelreTor
{
    /// <summary>
    /// ConfigurationChanges keeps this instance alive across rotation and screen-size changes, so
    /// OnCreate does not rerun then, and the mode, the chosen segment and the selections held in
    /// the adapter's dtModel are kept.
    /// </summary>
    [Activity(Label = "ExpTotalViewActivity", ParentActivity = typeof(HomeViewActivity),ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class ExpTotalViewActivity : FragmentActivity
    {
        /// <summary>
        /// Shared signature of dtModel.SubmitSelectedItems and ApproveSelectedItems; the returned
        /// string carries error text, and a non-empty result is shown in a message dialog after the
        /// background run.
        /// </summary>
        private delegate string submitItems();
        /// <summary>
        /// Assigned just before a background run in onApproveSubmitClicked and invoked inside that
        /// run's lambda.
        /// </summary>
        private submitItems submitOrApprove;

        /// <summary>
        /// Screen mode from the SubmitApprove extra: 0 opens entries, 1 submits or recalls, 2
        /// approves; it is also handed to the adapter, which draws rows differently for each mode.
        /// </summary>
        private int     expenseSubmitApprove = 0;
        /// <summary>
        /// Segment shown in the list: 0 unsubmitted, 1 submitted (recall), 2 approved;
        /// ChangeSubmitType keeps the adapter's copy in step with this one.
        /// </summary>
        private int     submitType           = 0;
        /// <summary>
        /// Read from the EXPENSE_SUBMIT_REQUIRED option, and only in mode 0.
        /// </summary>
        private bool    submitRequired       = false;

        private TextView miBackButton;
        private TextView miRightButton;


        public Button           showTotals;
        public Button           submittedSegment;
        public Button           unsubmittedSegment;
        public Button           approvedSegment;
        private Button          approveTSCButton;
        private Button          recallButton;
        private Button          approveButton;
        /// <summary>
        /// Layout weights read from the buttons' layout params in OnCreate, adjusted there by
        /// options and privileges, then written back in ShowSubmitButtons; a weight of zero leaves
        /// that button Invisible.
        /// </summary>
        private float           approveButtonWeight;
        private float           recallButtonWeight;
        private LinearLayout.LayoutParams recallButtonLayout;
        private LinearLayout.LayoutParams approveButtonLayout;
        /// <summary>
        /// The same adapter instance that OnCreate assigns to list.Adapter, so code reaches it
        /// either through this field or through the list.
        /// </summary>
        public ExpTotalAdapter  expTotalAdapter;

        private ListView        list;
        private float           buttonSpacing = 6;
        private int             buttonStatus = -1;

        /// <summary>
        /// Runs on every return to this screen, including after the detail, entry and nested mode
        /// screens it opens have closed.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
            // Registers this activity as the application's current one each time it comes to the
            // foreground.
            ObraVexApplication.CurrentActivity = this;
            // DataUpdated is consumed here: clearing it means one data change causes one reload.
            if (Timesheets.DataUpdated)
            {
                Timesheets.DataUpdated = false;

                // list is null only before OnCreate has assigned it; clearing dtModel makes the
                // adapter's Count build a fresh model from current data.
                if (list != null)
                {
                    ((ExpTotalAdapter)list.Adapter).dtModel = null;
                    expTotalAdapter.NotifyDataSetChanged();
                    UpdateTotals();
                }
            }
        }

        /// <summary>
        /// Reads the mode, builds the action bar, segments, list and buttons, then settles the
        /// button weights before ShowSubmitButtons applies them; the adapter must be attached
        /// first, because ShowSubmitButtons reads dtModel counts for its labels.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);


            // A missing extra gives mode 0, the plain open-entries screen.
            expenseSubmitApprove = Intent.GetIntExtra("SubmitApprove", 0);

            // Android requires window features to be requested before SetContentView, which comes
            // after.
            RequestWindowFeature(WindowFeatures.Progress | WindowFeatures.IndeterminateProgress | WindowFeatures.ActionBar);

            ActionBar actionBar     = ActionBar;
            actionBar.NavigationMode = ActionBarNavigationMode.Standard;
            actionBar.Title = "Expenses";

            actionBar.SetHomeButtonEnabled(true);
            actionBar.SetDisplayHomeAsUpEnabled(true);

            // Passing a transparent colour resource as the icon leaves the icon area blank.
            actionBar.SetIcon(Android.Resource.Color.Transparent);

            SetContentView(Resource.Layout.ExpTotalView);

            var expTotalView = FindViewById(Resource.Id.expenseTotalsView);

            RelativeLayout timerBar = (Android.Widget.RelativeLayout) expTotalView.FindViewById(Resource.Id.timerbar_mainbar);

            // The timer bar is shown only in submit/recall mode and is removed from layout
            // otherwise.
            if (expenseSubmitApprove == 1)
                timerBar.Visibility = ViewStates.Visible;
            else
                timerBar.Visibility = ViewStates.Gone;
            
            unsubmittedSegment   = expTotalView.FindViewById<Button>(Resource.Id.unsubmittedSegment);
            submittedSegment   = expTotalView.FindViewById<Button>(Resource.Id.submittedSegment);
            approvedSegment    = expTotalView.FindViewById<Button>(Resource.Id.approvedSegment);

            // Initial colours mark the unsubmitted segment as selected, matching submitType 0.
            unsubmittedSegment.SetBackgroundColor(Color.Rgb(255, 128, 0));
            unsubmittedSegment.SetTextColor(Color.White);
            submittedSegment  .SetBackgroundColor(Color.White);
            submittedSegment  .SetTextColor(Color.Rgb(255, 128, 0));

            // Each segment handler paints its own button orange with white text and the other two
            // white with orange text, then switches the list to that segment's submitType.
            unsubmittedSegment.Click += (c, e) =>
            {
                unsubmittedSegment.SetBackgroundColor(Color.Rgb(255, 128, 0));
                unsubmittedSegment.SetTextColor(Color.White);
                submittedSegment.SetBackgroundColor(Color.White);
                submittedSegment.SetTextColor(Color.Rgb(255, 128, 0));
                approvedSegment.SetBackgroundColor(Color.White);
                approvedSegment.SetTextColor(Color.Rgb(255, 128, 0));
                ChangeSubmitType(0);
            };

            submittedSegment.Click += (c, e) =>
            {
                submittedSegment.SetBackgroundColor(Color.Rgb(255, 128, 0));
                submittedSegment.SetTextColor(Color.White);
                unsubmittedSegment.SetBackgroundColor(Color.White);
                unsubmittedSegment.SetTextColor(Color.Rgb(255, 128, 0));
                approvedSegment.SetBackgroundColor(Color.White);
                approvedSegment.SetTextColor(Color.Rgb(255, 128, 0));
                ChangeSubmitType(1);
            };

            approvedSegment.Click += (c, e) =>
            {
                submittedSegment.SetBackgroundColor(Color.White);
                submittedSegment.SetTextColor(Color.Rgb(255, 128, 0));
                unsubmittedSegment.SetBackgroundColor(Color.White);
                unsubmittedSegment.SetTextColor(Color.Rgb(255, 128, 0));
                approvedSegment.SetBackgroundColor(Color.Rgb(255, 128, 0));
                approvedSegment.SetTextColor(Color.White);
                ChangeSubmitType(2);
            };

            list = expTotalView.FindViewById<ListView>(Resource.Id.expListView);
            list.SetBackgroundColor(Color.White);

            // Fills the period labels; the fallback dates are the current user's selected
            // timesheet start and end.
            LoadTimesheetPeriodDetails(expTotalView,Timesheets.CurrentUser.SelectedTimesheetStartDate,Timesheets.CurrentUser.SelectedTimesheetEndDate);

            // The adapter takes no string items; its rows come from dtModel, which is built on the
            // first Count call.
            string[] items = null;
            expTotalAdapter = new ExpTotalAdapter(this, items, expenseSubmitApprove,submitType); 
            list.Adapter = expTotalAdapter;
            list.ItemClick += OnItemClick;

            approveButton = expTotalView.FindViewById<Button>(Resource.Id.approveButton);
            // The weights are read from the params set by the layout so they can be changed and
            // reassigned later; Invisible keeps each button's space in the row until
            // ShowSubmitButtons shows it.
            approveButtonLayout = (LinearLayout.LayoutParams)approveButton.LayoutParameters;
            approveButtonWeight = approveButtonLayout.Weight;

            recallButton = expTotalView.FindViewById<Button>(Resource.Id.recallButton);
            recallButtonLayout = (LinearLayout.LayoutParams)recallButton.LayoutParameters;
            recallButtonWeight = approveButtonLayout.Weight;

            approveButton.Visibility = ViewStates.Invisible;
            recallButton.Visibility = ViewStates.Invisible;


            // Only the open-entries screen adapts its buttons to options and privileges; in modes
            // 1 and 2 both weights stay as read.
            if (expenseSubmitApprove == 0)
            {
                // The option text is parsed by Convert.ToBoolean, with false used when the option
                // is absent.
                submitRequired = Convert.ToBoolean(Timesheets.CurrentUser.CustomOption("OPTIONS", "EXPENSE_SUBMIT_REQUIRED", "false"));
                if (submitRequired == false)
                {
                    // When submitting is not required, approve takes over recall's share of the
                    // row: with weights 1 and 1, approve becomes 2 and recall 0, so approve fills
                    // the row alone.
                    approveButtonWeight += recallButtonWeight;
                    recallButtonWeight = 0;
                }
                if (Timesheets.CurrentUser.PrivApproveCurrentExpenses == false)
                {
                    // Without approve privilege the approve weight drops to 0 and that button
                    // stays hidden; if submitting is also not required, neither button appears.
                    approveButtonWeight = 0;
                }
            }
            // Must run after the weights are final, because a zero weight is what keeps a button
            // hidden.
            ShowSubmitButtons();

            // showTotals is assigned only here, so earlier UpdateTotals calls skip their work
            // through its null check, and this call is the first that paints the total.
            showTotals = expTotalView.FindViewById<Button>(Resource.Id.showTotalButton);
            UpdateTotals();
        }

        /// <summary>
        /// Switches the list between unsubmitted, submitted and approved items: it passes the new
        /// type to the adapter, drops dtModel so it is rebuilt for that type, and relabels the
        /// action button with the model's count.
        /// </summary>
        private void ChangeSubmitType(int SubmitType)
        {
            submitType = SubmitType;

            // Re-enabled first, because choosing the approved segment disables the button and a
            // later switch must undo that.
            approveButton.Enabled = true;

            if (list != null)
            {
                ((ExpTotalAdapter)list.Adapter).submitType = submitType;
                ((ExpTotalAdapter)list.Adapter).dtModel = null;
                expTotalAdapter.NotifyDataSetChanged();
                // Detaching and reattaching the same adapter makes the ListView ask Count again,
                // which rebuilds dtModel before its SubmittedCount is read below.
                list.Adapter = null;
                list.Adapter = expTotalAdapter;

                // Approved items cannot be submitted or recalled here, so the button shows N/A and
                // is disabled.
                if (submitType == 2)
                {
                    approveButton.Text = $"{"N/A"}";
                    approveButton.Enabled = false;
                }
                else
                {
                    // If dtModel reports a SubmittedCount of 3 in the submitted segment, the label
                    // reads Recall (3); in the unsubmitted segment it reads Submit (3).
                    approveButton.Text = $"{(submitType == 0 ? "Submit" : "Recall")} ({((ExpTotalAdapter)list.Adapter).dtModel.SubmittedCount})";
                }

            }
            UpdateTotals();

        }

        /// <summary>
        /// Registered as Timesheets.NotifyWhenFinished before a background submit, recall or
        /// approve run; it leaves this screen the same way the back key does.
        /// </summary>
        private void CallThisWhenFinishedSubmit()
        {
            OnBackPressed();
        }


        /// <summary>
        /// Labels, colours, sizes and wires the two bottom buttons for the current mode, and leaves
        /// a button Invisible when its weight is zero. Click handlers are added each time it runs;
        /// OnCreate calls it once.
        /// </summary>
        private void ShowSubmitButtons()
        {
            if (recallButtonWeight != 0)
            {

                // In mode 0 the left button opens submit mode; in modes 1 and 2 it becomes a
                // Cancel button.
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

                // Reassigning LayoutParameters after changing the weight makes the row lay out
                // again with the new weight.
                recallButtonLayout.Weight = recallButtonWeight;
                recallButton.Visibility = ViewStates.Visible;
                recallButton.Enabled = true;
                recallButton.LayoutParameters = recallButtonLayout;
                // Orange marks the Submit action and grey marks Cancel.
                if (expenseSubmitApprove == 0)
                {
                    ((Android.Graphics.Drawables.GradientDrawable)recallButton.Background).SetColor(Color.Rgb(255, 128, 0));
                }
                else
                {
                    ((Android.Graphics.Drawables.GradientDrawable)recallButton.Background).SetColor(Color.Rgb(128, 128, 128));
                }

                recallButton.Click += (sender, e) =>
                    {
                        // Mode 0 opens a new instance of this activity in submit mode (1); modes 1
                        // and 2 close this instance through OnBackPressed.
                        switch (expenseSubmitApprove)
                        {
                            case 0:
                                var intent = new Intent(this, typeof(ExpTotalViewActivity));
                                intent.PutExtra("SubmitApprove", 1);
                                StartActivity(intent);
                                break;
                            case 1:
                                OnBackPressed();
                                break;
                            case 2:
                                OnBackPressed();
                                break;
                            default:
                                break;
                        }
                    };
            }

            if (approveButtonWeight != 0)
            {
                // In submit mode the right button submits or recalls the selected items, and its
                // label carries the model's count, such as Submit (2) when SubmittedCount is 2.
                if (expenseSubmitApprove == 1)
                {
                    approveButton.Tag = "submit";
                    approveButton.Text = $"{(submitType == 0 ? "Submit" : "Recall")} ({((ExpTotalAdapter)list.Adapter).dtModel.SubmittedCount})";
                }
                else
                {
                    // The approve tag covers modes 0 and 2: in mode 0 the button only opens
                    // approve mode, so no count is shown, while mode 2 shows
                    // dtModel.ApprovedCount.
                    approveButton.Tag = "approve";
                    if (expenseSubmitApprove == 0)
                        approveButton.Text = $"Approve";
                    else
                        approveButton.Text = $"Approve ({((ExpTotalAdapter)list.Adapter).dtModel.ApprovedCount})";
                }

                approveButtonLayout.Weight = approveButtonWeight;
                approveButton.Visibility = ViewStates.Visible;
                approveButton.Enabled = true;
                approveButton.LayoutParameters = approveButtonLayout;
 
                ((Android.Graphics.Drawables.GradientDrawable)approveButton.Background).SetColor(Color.Rgb(255, 128, 0));

                // Submit, recall and approve clicks all go through onApproveSubmitClicked, which
                // branches on the mode.
                approveButton.Click += onApproveSubmitClicked;
            }

            // Has no visible effect during OnCreate, because showTotals is still null at this
            // point.
            UpdateTotals();
        }

        /// <summary>
        /// Request code 990 is the approver selection started from onApproveSubmitClicked; an OK
        /// result closes this screen, and any other result leaves it open.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (requestCode == 990)
            {
                if (resultCode == Result.Ok)
                {
                    OnBackPressed();
                }
            }
        }

        /// <summary>
        /// Handles a row tap by mode: mode 0 opens that row's details, mode 1 toggles its submit
        /// selection, and mode 2 toggles its approval. In modes 1 and 2 it updates only the tapped
        /// row's check image and the button count, without redrawing the list.
        /// </summary>
        private void OnItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            switch (expenseSubmitApprove)
            {
                case 0:  // Just open

                    // The detail screen receives the row's tt_clientID, cl_ClientName, tt_jobID,
                    // job_JobName and tt_ChargeAcID columns, read from dtModel by position and
                    // converted to strings, plus mode 0.
                    var intent = new Intent(this, typeof(ExpDetailsViewActivity));
                    intent.PutExtra("clientid", ((ExpTotalAdapter)list.Adapter).dtModel.GetColumn(e.Position, "tt_clientID").ToString());
                    intent.PutExtra("clientname", ((ExpTotalAdapter)list.Adapter).dtModel.GetColumn(e.Position, "cl_ClientName").ToString());
                    intent.PutExtra("jobid", ((ExpTotalAdapter)list.Adapter).dtModel.GetColumn(e.Position, "tt_jobID").ToString());
                    intent.PutExtra("jobname", ((ExpTotalAdapter)list.Adapter).dtModel.GetColumn(e.Position, "job_JobName").ToString());
                    intent.PutExtra("chargeacid", ((ExpTotalAdapter)list.Adapter).dtModel.GetColumn(e.Position, "tt_ChargeAcID").ToString());
                    intent.PutExtra("SubmitApprove", 0);
                    StartActivity(intent);

                    break;

                case 1:

                    // canView blocks the toggle for rows with job errors when
                    // CanadianExpensesStyle is above zero, so such a tap changes nothing here.
                    bool canView = false;
                    int numberOfErrors = ((ExpTotalAdapter)list.Adapter).dtModel.JobErrorCount(e.Position);
                    if ((Timesheets.CurrentUser.CanadianExpensesStyle > 0) && numberOfErrors > 0)
                        canView = true;

                    // Rows in the approved segment are never toggled. For example, with a style of
                    // 0, a row with 2 errors in the unsubmitted segment is still toggled, because
                    // canView stays false.
                    if ((canView == false) && (submitType != 2))
                    {
                        ((ExpTotalAdapter)list.Adapter).dtModel.ToggleSubmitted(e.Position);
                        approveButton.Text = $"{(submitType == 0 ? "Submit" : "Recall")} ({((ExpTotalAdapter)list.Adapter).dtModel.SubmittedCount})";

                        if (submitType == 0)
                        {
                            if (((ExpTotalAdapter)list.Adapter).dtModel.Submitted(e.Position))
                            {
                                e.View.FindViewById<ImageView>(Resource.Id.checkBox1).SetImageResource(Resource.Drawable.Checked);
                            }
                            else
                            {
                                e.View.FindViewById<ImageView>(Resource.Id.checkBox1).SetImageResource(Resource.Drawable.Unchecked);
                            }
                        }
                        else
                        {
                            // Same inverse rule that GetView uses for the submitted segment, so a
                            // tapped row and a redrawn row look alike.
                            if (((ExpTotalAdapter)list.Adapter).dtModel.Submitted(e.Position) == false)  // This is the recall icon which is reversed.
                            {
                                e.View.FindViewById<ImageView>(Resource.Id.checkBox1).SetImageResource(Resource.Drawable.Checked);
                            }
                            else
                            {
                                e.View.FindViewById<ImageView>(Resource.Id.checkBox1).SetImageResource(Resource.Drawable.Unchecked);
                            }
                        }
                    }

                    break;

                // Approve mode has no error check: every tap toggles the row's approval and
                // refreshes the count shown on the button.
                case 2:
                    ((ExpTotalAdapter)list.Adapter).dtModel.ToggleApproved(e.Position);
                    approveButton.Text = $"Approve ({((ExpTotalAdapter)list.Adapter).dtModel.ApprovedCount})";
                    if (((ExpTotalAdapter)list.Adapter).dtModel.Approved(e.Position))
                    {
                        e.View.FindViewById<ImageView>(Resource.Id.checkBox1).SetImageResource(Resource.Drawable.Checked);
                    }
                    else
                    {
                        e.View.FindViewById<ImageView>(Resource.Id.checkBox1).SetImageResource(Resource.Drawable.Unchecked);
                    }
                    break;
            }
        }

        /// <summary>
        /// Fills the period start and end labels, either from the claim-period option or from the
        /// dates passed in.
        /// </summary>
        public void LoadTimesheetPeriodDetails(View expTotalView, DateTime startDate, DateTime endDate)
        {
            // includeAllPeriods is true unless the NoClaimApproval system detail converts to true;
            // when it is false the option is not read and currentPeriod stays empty.
            bool includeAllPeriods = !Convert.ToBoolean(Timesheets.SystemDetails("NoClaimApproval"));

            string currentPeriod = "";
            if (includeAllPeriods)
                currentPeriod = Timesheets.CurrentUser.CustomOption("EXPENSEMODULE", "CURRENTCLAIMPERIOD", "Current claim period has not been set");
            // Only the exact text NOCLAIMDATES selects the given dates, shown in dd MMM yyyy form,
            // upper-cased, after Period Start and Period End prefixes.
            if (currentPeriod == "NOCLAIMDATES")
            {
                expTotalView.FindViewById<TextView>(Resource.Id.txtPeriodStart).Text = $"Period Start: {startDate.ToString("dd MMM yyyy").ToUpper()}";
                expTotalView.FindViewById<TextView>(Resource.Id.txtPeriodEnd).Text   = $"Period End: {endDate.ToString("dd MMM yyyy").ToUpper()}";
            }
            else
            {
                // Otherwise the text is split at semicolons: A;B puts A in the start label and B
                // in the end label. Text with no semicolon, such as the default message or an
                // empty string, yields one element, so it fills the start label and the end label
                // is cleared.
                string[] currentPeriodDates = currentPeriod.Split(";".ToCharArray());

                if (currentPeriodDates.Length > 0)
                    expTotalView.FindViewById<TextView>(Resource.Id.txtPeriodStart).Text = currentPeriodDates[0];
                else
                    expTotalView.FindViewById<TextView>(Resource.Id.txtPeriodStart).Text = "";

                if (currentPeriodDates.Length > 1)
                    expTotalView.FindViewById<TextView>(Resource.Id.txtPeriodEnd).Text = currentPeriodDates[1];
                else
                    expTotalView.FindViewById<TextView>(Resource.Id.txtPeriodEnd).Text = "";
            }
        }

        /// <summary>
        /// Performs the right-hand button's action for the current mode, and only while the user is
        /// connected online; offline it shows a message and stops.
        /// </summary>
        private void onApproveSubmitClicked(object sender, EventArgs e)
        {
            if (Timesheets.CurrentUser.ConnectedOnline == false)
            {
                PELNELINGlobal.InfoMessage("You cannot Submit/Recall or Approve while you are Off Line");
                return;
            }
            switch (expenseSubmitApprove)
            {
                // Mode 0 opens a new instance of this screen in approve mode (2).
                case 0:
                    var intent = new Intent(this, typeof(ExpTotalViewActivity));
                    intent.PutExtra("SubmitApprove", 2);
                    StartActivity(intent);
                    break;

                case 1:
                    try
                    {
                        // Submitting with CanadianExpensesStyle above zero goes through approver
                        // selection: the model is handed over in a static application field, and
                        // the result comes back to OnActivityResult as request 990. With a
                        // SubmittedCount of 0 the tap does nothing.
                        if (submitType == 0 && Timesheets.CurrentUser.CanadianExpensesStyle > 0)
                        {
                            if (((ExpTotalAdapter)list.Adapter).dtModel.SubmittedCount > 0)
                            {
                                ObraVexApplication.approverExpenseObject = ((ExpTotalAdapter)list.Adapter).dtModel;
                                var approverIntent = new Intent(this, typeof(ExpSelectApproverViewActivity));
                                StartActivityForResult(approverIntent, 990);
                            }
                        }
                        else
                        {
                            // Recalls, and submits for the other styles, run
                            // dtModel.SubmitSelectedItems in the background; submitType changes
                            // only the progress text.
                            submitOrApprove = new submitItems(
                                ((ExpTotalAdapter)list.Adapter).dtModel.SubmitSelectedItems
                                );


                            // The finish callback is set before the task starts, so it is in place
                            // when the run completes.
                            Timesheets.NotifyWhenFinished = CallThisWhenFinishedSubmit;
                            Helpers.BackgroundTasks.LoadTaskWithNotificationWhenFinishedAsync(this, (submitType == 0 ? "Submitting Expenses" : "Recalling Expenses"), () =>
                            {
                                string message = submitOrApprove();
                                // A non-empty error text is shown in a dialog titled Expense
                                // Submit Errors.
                                if (message.Length > 0)
                                {
                                     var messageBox = new Helpers.MessageDialog();
                                     messageBox.Show(message, "Expense Submit Errors");
                                }
                                
                            });
                        }
                    }
                    catch {
                    }

                    break;

                case 2:
                    try
                    {
                        // Approve mode runs dtModel.ApproveSelectedItems the same way, with its
                        // own progress text and dialog title.
                        submitOrApprove = new submitItems(
                            ((ExpTotalAdapter)list.Adapter).dtModel.ApproveSelectedItems
                            );

                        Timesheets.NotifyWhenFinished = CallThisWhenFinishedSubmit;

                        Helpers.BackgroundTasks.LoadTaskWithNotificationWhenFinishedAsync(this, "Approving Expenses", () =>
                        {
                            string message = submitOrApprove();
                            if (message.Length > 0)
                            {
                                var messageBox = new Helpers.MessageDialog();
                                messageBox.Show(message, "Expense Approval Errors");
                            }
                        });
                    }
                    catch {
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Pops the top fragment when the support back stack has entries, and closes the activity
        /// through the base handler only when that stack is empty. The Home control, the Cancel
        /// button, the finish callback and the approver result all leave through here.
        /// </summary>
        public override void OnBackPressed()
        {
            bool callActivityOnBack = false;

            if (SupportFragmentManager.BackStackEntryCount > 0)
            {
                SupportFragmentManager.PopBackStack();
            }
            else
            {
                callActivityOnBack = true;
            }

            if (callActivityOnBack)
            {
                base.OnBackPressed();
            }
        }

        /// <summary>
        /// Replaces the action bar with the custom ActionBar layout holding Home, title and Add
        /// controls, and adds an Add menu item in group 1 with id 1, which OnOptionsItemSelected
        /// matches.
        /// </summary>
        public override bool OnCreateOptionsMenu(Android.Views.IMenu menu)
        {
            bool result = base.OnCreateOptionsMenu(menu);
            ActionBar actionBar = ActionBar;

            // Only ShowCustom and ShowHome are in the mask, so those two are switched on and other
            // display options keep their current values.
            actionBar.SetDisplayOptions(ActionBarDisplayOptions.ShowCustom | ActionBarDisplayOptions.ShowHome, ActionBarDisplayOptions.ShowCustom |
               ActionBarDisplayOptions.ShowHome);

            actionBar.SetCustomView(Resource.Layout.ActionBar);

            miBackButton = actionBar.CustomView.FindViewById<TextView>(Resource.Id.abBack);
            miBackButton.Text = "Home";
            miBackButton.Click += (c, e) =>
            {
                OnBackPressed();
            };

            TextView miTitle = actionBar.CustomView.FindViewById<TextView>(Resource.Id.abTitle);
            miTitle.Text = "Expenses";

            miRightButton = actionBar.CustomView.FindViewById<TextView>(Resource.Id.abRight);
            miRightButton.Text = "Add";
            miRightButton.Click += (c, e) =>
            {
                AddNewEntry();
            };

            IMenuItem addButton = menu.Add(1, 1, 1, "Add");
            addButton.SetShowAsAction(ShowAsAction.Always);
            addButton.SetIcon(Android.Resource.Drawable.IcMenuAdd);
            return result;
        }

        /// <summary>
        /// Menu selections are ignored while a fragment is on the back stack; returning false
        /// reports the item as not handled.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (SupportFragmentManager.BackStackEntryCount > 0)
                return false;

            bool result = base.OnOptionsItemSelected(item);
            // The home item goes back and the group 1, id 1 item starts a new entry; the base
            // result is returned either way.
            if (item.ItemId == Android.Resource.Id.Home)
                OnBackPressed();
            else if (item.GroupId == 1)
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
            return result;
        }

        /// <summary>
        /// Opens an entry screen for a new expense after two guards, each of which shows a dialog
        /// and returns early: the timesheet is read-only, or the user lacks update privilege or
        /// every current entry is read-only.
        /// </summary>
        public void AddNewEntry()
        {
            if (Timesheets.TSCReadOnly)
            {
                var message = new Helpers.MessageDialog();
                message.Show("You cannot add new entries to timesheets that have already been approved or submitted for approval", "Add New Entry");
                return;
            }

            if ((Timesheets.CurrentUser.PrivUpdateExpenses == false) || Timesheets.AllCurrentEntriesAreReadOnly)
            {
                var message = new Helpers.MessageDialog();
                message.Show("You do not have permission to add new entries", "Add New Entry");
                return;
            }

            Intent i;

            // A CanadianExpensesStyle of exactly 1 selects a Canadian entry screen, the V2 one
            // when EnableMapModsForCanadianExpenses is set; other styles choose by
            // DatabaseDependancyLevel, with V2 from level 2 upward.
            if (Timesheets.CurrentUser.CanadianExpensesStyle == 1)
            {
               if(!Timesheets.Settings.EnableMapModsForCanadianExpenses)
                    i = new Intent(this, typeof(CanadianExpEntryViewActivity));
                else
                    i = new Intent(this, typeof(CanadianExpEntryV2ViewActivity));

            }
            else
            {
                if (Timesheets.Settings.DatabaseDependancyLevel < 2)
                    i = new Intent(this, typeof(ExpEntryViewActivity));
                else
                    i = new Intent(this, typeof(ExpEntryV2ViewActivity));
            }

            // Every path passes editoption set to newentry to the chosen entry screen.
            i.PutExtra("editoption", "newentry");
            StartActivity(i);
        }

        /// <summary>
        /// Shows dtModel.Total through DecimalHoursToString, with an empty second argument and 3,
        /// and colours the button green when Timesheets.TimeTargetReached is set and red otherwise;
        /// it does nothing while showTotals is null.
        /// </summary>
        private void UpdateTotals()
        {
            if (showTotals != null)
            {
                showTotals.Text = Timesheets.DecimalHoursToString(((ExpTotalAdapter)list.Adapter).dtModel.Total, "", 3);
                if (Timesheets.TimeTargetReached)
                {
                    ((Android.Graphics.Drawables.GradientDrawable)showTotals.Background).SetColor(Color.Rgb(75, 175, 75));
                }
                else
                {
                    ((Android.Graphics.Drawables.GradientDrawable)showTotals.Background).SetColor(Color.Rgb(255, 0, 0));
                }

            }
        }
    }

    /// <summary>
    /// Feeds the expense list from a GarraLix ExpTotalView model held in dtModel. Count builds the
    /// model lazily from the selected timesheet, mode and submitType, and setting dtModel to null
    /// forces a rebuild on the next Count. GetView draws each row's check image, arrow, client, job
    /// and total, styling rows that have errors or are approved.
    /// </summary>
    public class ExpTotalAdapter : BaseAdapter<string>
    {
        private string[] items;
        /// <summary>
        /// Public so the activity can read counts, toggle selections and clear it; null means Count
        /// builds it again.
        /// </summary>
        public GarraLix.ViewModels.ExpTotalView dtModel;

        private Android.Support.V4.App.FragmentActivity context;
        private Android.Graphics.Color fontColour = Color.Black;
        private Android.Graphics.Color fontErrorColour = Color.Rgb(255, 0, 0);

        /// <summary>
        /// Copies of the activity's mode and segment; ChangeSubmitType updates submitType before
        /// clearing dtModel, so the rebuilt model uses the new segment.
        /// </summary>
        public int expenseSubmitApprove;
        public int submitType;

        public ExpTotalAdapter(Android.Support.V4.App.FragmentActivity context, string[] items,int submitApprove,int SubmitType)
        {
            expenseSubmitApprove = submitApprove;
            this.context = context;
            this.items = items;
            submitType = SubmitType;
        }
        public override long GetItemId(int position)
        {
            return position;
        }
        /// <summary>
        /// Returns a fixed label built from the position; rows are drawn from dtModel in GetView,
        /// not from this indexer.
        /// </summary>
        public override string this[int position]
        {
            get { return $"This is item {position}"; }
        }
        public override int Count
        {
            get {
                if (dtModel == null)
                {
                    // A selected timesheet of -1 is replaced on the user by the current week's
                    // timesheet ID before the model is built, so the choice persists for later
                    // screens.
                    if (Timesheets.CurrentUser.SelectedTimesheet == -1)
                        Timesheets.CurrentUser.SelectedTimesheet = Timesheets.CurrentUser.CurrentWeeksTimesheetID;

                    // The model depends on the selected timesheet dates, the mode and submitType,
                    // so a change to any of these takes effect only after dtModel is cleared.
                    dtModel = new GarraLix.ViewModels.ExpTotalView(Timesheets.CurrentUser.TSStaffID,
                                                            Timesheets.CurrentUser.SelectedTimesheetStartDate,
                                                            Timesheets.CurrentUser.SelectedTimesheetEndDate,
                                                            expenseSubmitApprove,
                                                            submitType); 
                }

                return dtModel.Count;
            }
        }

        /// <summary>
        /// Reuses convertView when given and otherwise inflates ExpDetailRow. Each style is reset
        /// before being set, because a reused row still carries the previous row's underline,
        /// italics and colours. dtModel must already exist, which holds once Count has been asked.
        /// </summary>
        public override Android.Views.View GetView(int position, Android.Views.View convertView, ViewGroup parent)
        {
            View row = convertView;
            if (row == null)
            {
                row = context.LayoutInflater.Inflate(Resource.Layout.ExpDetailRow, null);
            }


            // The error count drives the styling below: above zero turns the row red, -2 also
            // turns it red, and the approved segment forces it to 0.
            int numberOfErrors = dtModel.JobErrorCount(position);

            switch (expenseSubmitApprove)
            {
                case 0: // just open
                    row.FindViewById<ImageView>(Resource.Id.checkBox1).Visibility = ViewStates.Gone;
                    row.FindViewById<ImageView>(Resource.Id.rightArrow).Visibility = ViewStates.Visible;
                    break;

                case 1: // submit / recall
                    // In the approved segment rows have no check image and are never styled as
                    // errors.
                    if (submitType == 2)  // Approved
                    {
                        numberOfErrors = 0;
                        row.FindViewById<ImageView>(Resource.Id.checkBox1).Visibility = ViewStates.Gone;
                    }
                    else
                    {
                        row.FindViewById<ImageView>(Resource.Id.checkBox1).Visibility = ViewStates.Visible;

                        if (submitType == 0)  //Draft
                        {
                            if (dtModel.Submitted(position))
                            {
                                row.FindViewById<ImageView>(Resource.Id.checkBox1).SetImageResource(Resource.Drawable.Checked);
                            }
                            else
                            {
                                row.FindViewById<ImageView>(Resource.Id.checkBox1).SetImageResource(Resource.Drawable.Unchecked);
                            }
                        }
                        else   // Submitted
                        {
                            // In the submitted segment the check shows for rows whose Submitted
                            // flag is false, the reverse of the draft segment, matching
                            // OnItemClick.
                            if (dtModel.Submitted(position) == false) 
                            {
                                row.FindViewById<ImageView>(Resource.Id.checkBox1).SetImageResource(Resource.Drawable.Checked);
                            }
                            else
                            {
                                row.FindViewById<ImageView>(Resource.Id.checkBox1).SetImageResource(Resource.Drawable.Unchecked);
                            }

                        }

                    }
                    
                    row.FindViewById<ImageView>(Resource.Id.rightArrow).Visibility = ViewStates.Gone;
                    break;

                case 2: // Approve
                    row.FindViewById<ImageView>(Resource.Id.checkBox1).Visibility = ViewStates.Visible;
                    if (dtModel.Approved(position))
                    {
                        row.FindViewById<ImageView>(Resource.Id.checkBox1).SetImageResource(Resource.Drawable.Checked);
                    }
                    else
                    {
                        row.FindViewById<ImageView>(Resource.Id.checkBox1).SetImageResource(Resource.Drawable.Unchecked);
                    }
                    row.FindViewById<ImageView>(Resource.Id.rightArrow).Visibility = ViewStates.Gone;
                    break;
            }

            TextView miTitle = row.FindViewById<TextView>(Resource.Id.expTitleText);
            miTitle.Text = dtModel.GetColumn(position, "cl_ClientName").ToString().ToUpper();
            // Underline and italics are cleared here and added back below only when the row
            // qualifies.
            miTitle.PaintFlags &= ~PaintFlags.UnderlineText;
            miTitle.SetTypeface(null, TypefaceStyle.Normal);
            miTitle.SetTextColor(fontColour);

            TextView miJobName = row.FindViewById<TextView>(Resource.Id.jobTitleText);
            miJobName.Text = dtModel.GetColumn(position, "job_JobName").ToString();
            miJobName.PaintFlags &= ~PaintFlags.UnderlineText;
            miJobName.SetTypeface(null, TypefaceStyle.Normal);
            miJobName.SetTextColor(fontColour);


            TextView miTotalHours = row.FindViewById<TextView>(Resource.Id.totalHoursText);
            // The row total comes from GetTotallingColumn and uses the same formatting as the
            // overall total button.
            miTotalHours.Text = Timesheets.DecimalHoursToString(dtModel.GetTotallingColumn(position), "", 3);
            miTotalHours.PaintFlags &= ~PaintFlags.UnderlineText;
            miTotalHours.SetTypeface(null, TypefaceStyle.Normal);
            miTotalHours.SetTextColor(fontColour);


            // Errors outrank approval: a row with errors is red even if approved, an approved row
            // without errors is italic, and -2 turns the row red only when it is not approved. For
            // example, 3 errors in mode 1's submitted segment with a style above zero gives red,
            // underlined text.
            if (numberOfErrors > 0)
            {
                if ((expenseSubmitApprove == 1) && (submitType == 1) && (Timesheets.CurrentUser.CanadianExpensesStyle > 0))
                {
                    miTitle.PaintFlags |= PaintFlags.UnderlineText;
                    miJobName.PaintFlags |= PaintFlags.UnderlineText;
                    miTotalHours.PaintFlags |= PaintFlags.UnderlineText;
                }
                miTitle.SetTextColor(fontErrorColour);
                miJobName.SetTextColor(fontErrorColour);
                miTotalHours.SetTextColor(fontErrorColour);
            }
            else if (Convert.ToInt32(dtModel.GetColumn(position, "tt_Approved")) == 1)
            {
                miTitle.SetTypeface(null, TypefaceStyle.Italic);
                miJobName.SetTypeface(null, TypefaceStyle.Italic);
                miTotalHours.SetTypeface(null, TypefaceStyle.Italic);
            }
            else if (numberOfErrors == -2)
            {
                miTitle.SetTextColor(fontErrorColour);
                miJobName.SetTextColor(fontErrorColour);
                miTotalHours.SetTextColor(fontErrorColour);
            }

            return row;
        }

    }

}
