/*
 * Lets the user pick an approver for pending expenses and then runs the submit or recall action
 * supplied by the expense screen that opened it. OnCreate reads the shared
 * ObraVexApplication.approverExpenseObject, so that object must be set before this activity
 * starts. From it, OnCreate takes the WIP id list, the submit delegate and the submit type.
 * Tapping a row stores that row's StaffID in Timesheets.CurrentUser.SelectedApprover and enables
 * Select. Select runs the delegate in the background, and the finish callback returns Result.Ok to
 * the caller. Searching swaps the adapter's ExpApproverView for a filtered one and reattaches the
 * adapter so the list redraws.
 */
using System;

using Android.App;
using Android.Views;
using Android.Widget;
using SearchView = Android.Widget.SearchView;
using Android.OS;
using Android.Views.InputMethods;
using Android.Graphics;
using Android.Graphics.Drawables;

using System.Threading.Tasks;
using BelreTor.Helpers;
using Android.Views.Animations;
using static GarraLix.Services.Timesheets;
using GarraLix.ViewModels;
using GarraLix.Services;

namespace BelreTor
{
    /// <summary>
    /// Orientation and screen-size changes are handled by the running instance, so the activity is
    /// not recreated and the fields, the adapter model and the chosen approver survive rotation.
    /// </summary>
    [Activity(Label = "ExpSelectApproverViewActivity", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class ExpSelectApproverViewActivity : Android.Support.V4.App.FragmentActivity
    {
        ListView list;
        TextView miBackButton;
        TextView miRightButton;

        public string jobName = "";
        string clientName = "";

        SearchView searchBar;

        Button recallButton;
        Button approveButton;

        float approveButtonWeight;
        LinearLayout.LayoutParams recallButtonLayout, approveButtonLayout;

        string jobID, clientID, chargeAcID;
        DateTime currentDate;

        public static string newTitle = "";

        SelectApproversAdapter selectApproverAdapter;

        string WipIdList;

        LoadingOverlay busyMessage;

        /// <summary>
        /// The delegate returns an error text: an empty string means success, and any other text is
        /// shown in an error dialog by the Select handler.
        /// </summary>
        private delegate string submitItems ();
        submitItems submitOrApprove;
        Object expenseData;
        /// <summary>
        /// A value of 0 shows the progress caption "Submitting Expenses"; any other value shows
        /// "Recalling Expenses".
        /// </summary>
        int submitType;

        protected override void OnStart()
        {
            base.OnStart();

            // Info needed for exit confirmation
            ObraVexApplication.CurrentActivity = this;
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            expenseData = ObraVexApplication.approverExpenseObject;

            // The case is chosen by the lower-cased runtime type name; any other type leaves
            // WipIdList, submitOrApprove and submitType at their defaults.
            switch (expenseData.GetType().Name.ToLower())
            {
                case "expdetailsview":
                    WipIdList = ((ExpDetailsView)expenseData).SubmittedWipidList();
                    submitOrApprove = ((ExpDetailsView)expenseData).SubmitSelectedItems;
                    submitType = ((ExpDetailsView)expenseData).SubmitType;
                    break;
                case "exptotalview":
                    WipIdList = ((ExpTotalView)expenseData).SubmittedWipidList();
                    submitOrApprove = ((ExpTotalView)expenseData).SubmitSelectedItems;
                    submitType = ((ExpTotalView)expenseData).SubmitType;
                    break;
                default:
                    break;
            }

            // A value of -1 marks that no approver is chosen, so a choice made on an earlier visit
            // does not carry over into this one.
            Timesheets.CurrentUser.SelectedApprover = -1;

            // Android requires window features to be requested before SetContentView, so these
            // calls must stay ahead of the layout inflation below.
            RequestWindowFeature(Android.Views.WindowFeatures.IndeterminateProgress);
            RequestWindowFeature(Android.Views.WindowFeatures.ActionBar);

            ActionBar bar = ActionBar;
            // Set up your ActionBar

            bar.NavigationMode = ActionBarNavigationMode.Standard;
            bar.Title = "Select Approver";
            bar.SetHomeButtonEnabled(false);
            bar.SetIcon(Android.Resource.Color.Transparent);

            SetContentView(Resource.Layout.SelectApproverView);

            View rootView = this.FindViewById<View>(Resource.Id.approverView);

            list = rootView.FindViewById<ListView>(Resource.Id.list);
            TextView staffRef = rootView.FindViewById<TextView>(Resource.Id.staffRef);
            // MapCaption may return null, in which case the label keeps the text from the layout.
            staffRef.Text = (PELNELINCaptions.MapCaption(staffRef.Text) ?? staffRef.Text);
            TextView headerForename = rootView.FindViewById<TextView>(Resource.Id.lblSAName);
            headerForename.Text = (PELNELINCaptions.MapCaption(headerForename.Text) ?? headerForename.Text);
            TextView headerSurname = rootView.FindViewById<TextView>(Resource.Id.lblSASurname);
            headerSurname.Text = (PELNELINCaptions.MapCaption(headerSurname.Text) ?? headerSurname.Text);

            // This placeholder array is only stored by the adapter; the row count and row contents
            // come from the adapter's ExpApproverView model.
            String[] items = { "" };

            selectApproverAdapter = new SelectApproversAdapter(this, items, WipIdList);

            list.SetBackgroundColor(Android.Graphics.Color.White);
            list.Adapter = selectApproverAdapter;
            list.ItemClick += OnItemClick;

            // Footer Buttons...
            approveButton = rootView.FindViewById<Button>(Resource.Id.activityTimesheets_Submit);
            // The cast assumes both footer buttons sit inside a LinearLayout.
            approveButtonLayout = (LinearLayout.LayoutParams)approveButton.LayoutParameters;
            approveButtonWeight = approveButtonLayout.Weight;

            recallButton = rootView.FindViewById<Button>(Resource.Id.activityTimesheets_Cancel);
            recallButtonLayout = (LinearLayout.LayoutParams)recallButton.LayoutParameters;

            recallButton.Tag = "cancel";
            recallButton.Text = "Cancel";
            recallButton.Enabled = true;
            recallButton.LayoutParameters = recallButtonLayout;
            ((GradientDrawable)recallButton.Background).SetColor(Android.Graphics.Color.Rgb(128, 128, 128));
            // Cancel reports Result.Canceled to the caller before leaving the screen.
            recallButton.Click += (c, e) =>
            {
                SetResult(Result.Canceled);
                OnBackPressed();
            };

            approveButton.Tag = "select";
            approveButton.Text = "Select";
            // Select stays disabled until OnItemClick records an approver, so the delegate cannot
            // run with SelectedApprover still at -1.
            approveButton.Enabled = false;
            approveButton.LayoutParameters = approveButtonLayout;
            ((GradientDrawable)approveButton.Background).SetColor(Android.Graphics.Color.Rgb(255, 128, 0));
            approveButton.Click += (c, e) =>
            {
                // Task.WhenAll is not awaited, so the click handler returns at once and the submit
                // runs off the UI thread; completion is reported only through
                // Timesheets.NotifyWhenFinished.
                Task.WhenAll(Task.Factory.StartNew(() =>
                {
                    // The callback is registered before the background load starts, so the
                    // completion notice reaches CallThisWhenFinishedSubmit and closes this screen.
                    Timesheets.NotifyWhenFinished = CallThisWhenFinishedSubmit;
                    BackgroundTasks.LoadTaskWithNotificationWhenFinishedAsync(this, submitType == 0 ? "Submitting Expenses" : "Recalling Expenses", () =>
                    {
                        //call the delegate
                        string result = submitOrApprove();

                        // An empty result means the submit succeeded and no dialog is shown.
                        if (result.Length > 0)
                        {
                            MessageDialog _messageDialog = new MessageDialog();
                            _messageDialog.Show(result, "Expense Submit Errors");
                        }
                    });
                }));
            };

            searchBar = rootView.FindViewById<SearchView>(Resource.Id.expSubmissionSearchbar);
            searchBar.QueryTextChange += (s, e) =>
            {
                e.Handled = true;
                // Only clearing the text triggers a search, which reloads the full list; other
                // typing waits for the query to be submitted.
                if (e.NewText == "")
                {
                    Search("");
                }
                //Be very careful with backspaces. The Search("") crashes when removing tag characters.
            };

            searchBar.QueryTextSubmit += (s, e) =>
            {
                Search(e.Query);
                e.Handled = true;
            };

            searchBar.Click += (s, e) =>
            {
                ShowKeyboard();
            };

            try
            {
                // This looks up the platform's internal search plate view by name; if the lookup
                // or the recolouring throws, the catch below keeps the default background.
                int searchPlateId = searchBar.Context.Resources.GetIdentifier("android:id/search_plate", null, null);
                searchBar.FindViewById(searchPlateId).SetBackgroundColor(Android.Graphics.Color.White);
            }
            catch
            {

            }
        }

        private void Search(string searchText)
        {
            HideKeyboard();

            // The search text goes into a new model, so the adapter's Count and GetView read the
            // filtered rows from then on.
            selectApproverAdapter.dtModel = new ExpApproverView(WipIdList, searchText);

            if (list != null)
            {
                list.Adapter = null; //This is required to refresh Android's list table after the dynamic where clause Search has been used. ListView.Adapter.frozen is causing this problem.
                list.Adapter = selectApproverAdapter;
            }
        }

        private void HideKeyboard()
        {
            InputMethodManager manager = (InputMethodManager)GetSystemService(InputMethodService);
            manager.HideSoftInputFromWindow(searchBar.WindowToken, HideSoftInputFlags.None);
        }

        private void ShowKeyboard()
        {
            searchBar.RequestFocus();
            InputMethodManager manager = (InputMethodManager)GetSystemService(InputMethodService);
            // Forced shows the keyboard even though the user only tapped the search view, after
            // focus has moved to it.
            manager.ToggleSoftInput(ShowFlags.Forced, HideSoftInputFlags.None);
        }

        /// <summary>
        /// This runs as Timesheets.NotifyWhenFinished after the submit; it reports Result.Ok and
        /// then leaves, so the caller can refresh.
        /// </summary>
        void CallThisWhenFinishedSubmit()
        {
            this.SetResult(Result.Ok);
            OnBackPressed();
        }

        /// <summary>
        /// e.Position indexes the current, possibly filtered, model, so the stored StaffID matches
        /// the row the user sees; Convert.ToInt32 turns the column value into an int.
        /// </summary>
        void OnItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // Enable "Select" button
            approveButton.Enabled = true;

            // Store approver id
            Timesheets.CurrentUser.SelectedApprover = Convert.ToInt32(selectApproverAdapter.dtModel.GetColumn(e.Position, "StaffID"));
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // While fragments are on the back stack, returning false keeps the menu hidden and
            // skips the custom action bar setup.
            if (SupportFragmentManager.BackStackEntryCount > 0)
                return false;

            bool result = base.OnCreateOptionsMenu(menu);

            // Setup your ActionBar and inflate your actionbarlayout here...
            ActionBar bar = ActionBar;

            // The mask limits the change to the ShowCustom flag and leaves the other display
            // options as they are.
            bar.SetDisplayOptions(ActionBarDisplayOptions.ShowCustom, ActionBarDisplayOptions.ShowCustom);
            bar.SetCustomView(Resource.Layout.MyActionbarTop);

            miBackButton = bar.CustomView.FindViewById<TextView>(Resource.Id.btnLeft);
            miBackButton.Text = "";
            miBackButton.Click += delegate {

            };

            // This local TextView hides the static newTitle field; the static string is not
            // changed here.
            TextView newTitle = bar.CustomView.FindViewById<TextView>(Resource.Id.lblHeader);
            newTitle.Text = "Select Approver";

            // All menu items are cleared, so the action bar shows only the custom view.
            menu.Clear();

            return result;
        }
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (SupportFragmentManager.BackStackEntryCount > 0)
                return false;

            bool result = base.OnOptionsItemSelected(item);

            switch (item.ItemId)
            {
                // Only this item id is handled, by going back; any other id keeps the result from
                // the base call.
                case 16908332:
                    OnBackPressed();
                    result = true;
                    break;
                default:
                    break;
            }

          return result;
        }
    }

    /// <summary>
    /// Binds approver rows from an ExpApproverView to the SelectApproverList layout, showing staff
    /// ref, forename and surname for each row.
    /// </summary>
    public class SelectApproversAdapter : BaseAdapter<string>
    {
        String[] items;
        public ExpApproverView dtModel;
        Android.Support.V4.App.FragmentActivity context;
        Color fontColour = Color.Black;
        Color fontErrorColour = Color.Rgb(255, 0, 0);
        string WipIdList;

        public SelectApproversAdapter (Android.Support.V4.App.FragmentActivity context, String[] items, string WipIdList )
            : base()
        {
            this.context = context;
            this.items = items;
            this.WipIdList = WipIdList;
        }
        /// <summary>
        /// The id is just the position; the approver's StaffID is read from the model in
        /// OnItemClick.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }
        /// <summary>
        /// The indexer returns a label built from the position, for example "This is item 2" for
        /// position 2, and not real data; GetView reads the model directly.
        /// </summary>
        public override string this[int position]
        {
            get { return string.Format("This is item {0}", position); }
        }
        /// <summary>
        /// On first use, the model is created with no search text, so GetView can rely on dtModel
        /// being set; Search replaces it with a filtered model.
        /// </summary>
        public override int Count
        {
            get
            {
                if (dtModel == null)
                {
                    dtModel = new ExpApproverView(WipIdList);
                }

                return dtModel.Count;
            }
        }
        /// <summary>
        /// Rows are recycled through convertView, so every field is rewritten each time, including
        /// typeface and colour, to clear any leftover state.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;

            if (view == null)
                view = context.LayoutInflater.Inflate(Resource.Layout.SelectApproverList, null);

            TextView lblStaffRef = view.FindViewById<TextView>(Resource.Id.selectApprover_StaffRef);
            // ToString is called on each column value, so a null column would throw here.
            lblStaffRef.Text = dtModel.GetColumn(position, "StaffRef").ToString();
            lblStaffRef.SetTypeface(null, 0);
            lblStaffRef.SetTextColor(fontColour);

            TextView lblForename = view.FindViewById<TextView>(Resource.Id.selectApprover_Forename);
            lblForename.Text = dtModel.GetColumn(position, "Forename").ToString();
            lblForename.SetTypeface(null, 0);
            lblForename.SetTextColor(fontColour);

            TextView lblSurname = view.FindViewById<TextView>(Resource.Id.selectApprover_Surname);
            lblSurname.Text = dtModel.GetColumn(position, "Surname").ToString();
            lblSurname.SetTypeface(null, 0);
            lblSurname.SetTextColor(fontColour);

            return view;
        }
    }
}
