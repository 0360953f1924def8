/*
 * Builds the rows of an Android data-entry form: picker rows that show a label and a chosen value,
 * toggle rows, switch rows with an amount, and divider lines. Each row is inflated from a layout
 * on the current activity. Every picker subclass wraps an adapter whose dtModel holds keys and
 * titles. SetInitialValue finds a key's position in that list, and tapping the row opens a
 * ListPickerFragment tagged with the registered column name. When the dialog closes, the picker
 * stores the chosen index and key, shows the title, and reports either the column name with the
 * key or "searchcontroller" with a search option through the callback given to
 * RegisterDataChangeNotification.
 */
using System;
using Android.Widget;
using Android.Views;
using Android.App;
using BelreTor.Fragments;
using Android.Support.V4.App;
using GarraLix.ViewModels;
using static GarraLix.Services.Timesheets;
using System.Timers;
using GarraLix.Services;
using static BelreTor.Fragments.ListPickerFragment;
using FragmentTransaction = Android.Support.V4.App.FragmentTransaction;

namespace BelreTor.Helpers
{
    /// <summary>
    /// Shared state for one form row: the inflated view, its value TextView, the selected index and
    /// key, and the change callback. Picker subclasses call initialize from their constructors and
    /// override SelectEntry. The toggle and check-box rows inherit these fields but build their own
    /// views, so most of the fields stay unset for them.
    /// </summary>
    public class BaseChangeNotification
    {
        /// <summary>
        /// name is the column name, or "searchcontroller" for a search request. value is the
        /// selected key or a search option; it is typed as Object, so receivers must cast it.
        /// </summary>
        public delegate void NotifyChanges(string name, Object value);
        /// <summary>
        /// Handed to each picker adapter when the subclass constructor runs, before anything in
        /// this file writes to it.
        /// </summary>
        public string[] items;
        /// <summary>
        /// Every call site checks this for null first, so a row whose owner never registers still
        /// works and simply reports nothing.
        /// </summary>
        public NotifyChanges NotifyDataModified;
        /// <summary>
        /// Serves both as the FragmentManager tag for the picker dialog and as the name sent with
        /// each change. If two rows share a name, a tap on one does nothing while the other's
        /// dialog is open.
        /// </summary>
        public string ColumnNameChanged;
        /// <summary>
        /// Holds the current key as a string. It stays null until SetInitialValue finds a match or
        /// the user confirms a choice.
        /// </summary>
        public string selectedKey;
        /// <summary>
        /// Only myGLCodesPicker.SelectEntry reads it; when true, that picker skips the dialog
        /// entirely.
        /// </summary>
        public bool autoSearch; //true when controller already has built-in search function
        /// <summary>
        /// Passed as the second ListPickerFragment argument and sent as the value of
        /// "searchcontroller" notifications. Only constructors that take a SearchOption set it, so
        /// it is null otherwise.
        /// </summary>
        public string searchOption; //This indicates what type of listing options the data will have e.g Employee or Person
        /// <summary>
        /// The click handler checks this view's Enabled flag, so ReadOnly works by toggling this
        /// field.
        /// </summary>
        public TextView txtUIField;
        /// <summary>
        /// Inflated by initialize without a parent; the caller must add it to a layout before it
        /// appears.
        /// </summary>
        public View pickerView;
        /// <summary>
        /// The caption actually displayed, reused in the "Select {0}" dialog titles.
        /// </summary>
        public string mappedLabel;

        /// <summary>
        /// Call this before the first tap, because the name becomes the dialog tag that SelectEntry
        /// looks up. Calling it again replaces both the name and the callback, so only one listener
        /// is kept.
        /// </summary>
        public void RegisterDataChangeNotification(string name, NotifyChanges callBack)
        {
            ColumnNameChanged = name;
            NotifyDataModified = callBack;
        }

        /// <summary>
        /// Read-only view of selectedKey; null means no key has been matched or chosen yet.
        /// </summary>
        public string SelectedKey
        {
            get { return selectedKey; }
        }

        /// <summary>
        /// Builds the picker row. The caption comes from MapCaption and falls back to the raw label
        /// only when MapCaption returns null; an empty result is kept. The label is widened when
        /// the scaling factor is above 1, and the row click is wired to the two virtual handlers.
        /// </summary>
        public void initialize(string label)
        {
            string mLabel = PELNELINCaptions.MapCaption(label);
            if (mLabel == null)
            {
                mLabel = label;
            }
            mappedLabel = mLabel;

            // Inflating with a null root returns a detached row; a second initialize call would
            // inflate a new one.
            pickerView = ((Activity)ObraVexApplication.CurrentActivity).LayoutInflater.
                                            Inflate(Resource.Layout.listPickerRowLayout, null);
            pickerView.FindViewById<TextView>(Resource.Id.txtFieldName).Text = mLabel;
            // Only factors above 1 change the width. With a width of 120 and a factor of 1.5 the
            // label becomes 180. Convert.ToInt32 rounds ties to even, so 121 × 1.5 = 181.5 becomes
            // 182. The new LayoutParams carries only width and height.
            if (Timesheets.androidEntryLabelScalingFactor > 1)
            {
                TextView lbl = pickerView.FindViewById<TextView>(Resource.Id.txtFieldName);
                lbl.LayoutParameters = new LinearLayout.LayoutParams(Convert.ToInt32(lbl.LayoutParameters.Width * Timesheets.androidEntryLabelScalingFactor), lbl.LayoutParameters.Height);
            }
            // txtUIField is null until this line runs, which is why SetInitialValue and ReadOnly
            // depend on initialize having been called.
            txtUIField = pickerView.FindViewById<TextView>(Resource.Id.txtFieldValue);
            // Enabled is read at click time, so a later ReadOnly change reroutes taps without
            // rewiring the handler.
            pickerView.Click += delegate
            {
                if (txtUIField.Enabled == true)
                    SelectEntry();
                else
                    SelectReadOnlyEntry();
            };
        }

        /// <summary>
        /// The default does nothing. Each picker below overrides it to open its selection dialog.
        /// </summary>
        public virtual void SelectEntry()
        {
        }

        /// <summary>
        /// No class in this file overrides this, so tapping a read-only picker here has no effect.
        /// </summary>
        public virtual void SelectReadOnlyEntry()
        {
        }

        
        /// <summary>
        /// Returns the value TextView itself, not its text; null before initialize.
        /// </summary>
        public TextView Text
        {
            get { return txtUIField; }
        }

        /// <summary>
        /// Write-only. true disables txtUIField, which also sends taps to SelectReadOnlyEntry. It
        /// has no effect on MyUISwitch and MyUICheckBox, which never call initialize and so keep
        /// txtUIField null.
        /// </summary>
        public bool ReadOnly
        {
            set { if (txtUIField != null) { if (value == true) txtUIField.Enabled = false; else txtUIField.Enabled = true; } }
        }

        /// <summary>
        /// Write-only; only myGLCodesPicker checks the flag it sets.
        /// </summary>
        public bool AutoSearch
        {
            set { autoSearch = value; }
        }

        /// <summary>
        /// Index into the adapter's dtModel list. -1 means nothing is selected, and that value is
        /// passed to the dialog as is.
        /// </summary>
        public int selectedItem = -1;
    }




    /// <summary>
    /// A label-and-ToggleButton row. It does not call initialize or raise NotifyDataModified, so
    /// callers read On or attach to Switch themselves.
    /// </summary>
    public class MyUISwitch : BaseChangeNotification
    {
        private View mySwitch;

        /// <summary>
        /// Maps the caption the same way initialize does, and sets Checked from initialValue before
        /// the row is attached anywhere.
        /// </summary>
        public MyUISwitch(string label, bool initialValue)
        {
            string mLabel = PELNELINCaptions.MapCaption(label);
            if (mLabel == null)
            {
                mLabel = label;
            }
            mySwitch = ((Activity)ObraVexApplication.CurrentActivity).LayoutInflater.Inflate(Resource.Layout.switchRowLayout, null);
            mySwitch.FindViewById<TextView>(Resource.Id.txtFieldName).Text = mLabel;
            mySwitch.FindViewById<ToggleButton>(Resource.Id.tbtnField).Checked = initialValue;
            // Widens the label by the same scaling rule used for picker rows.
            if (Timesheets.androidEntryLabelScalingFactor > 1)
            {
                TextView lbl = mySwitch.FindViewById<TextView>(Resource.Id.txtFieldName);
                lbl.LayoutParameters = new LinearLayout.LayoutParams(Convert.ToInt32(lbl.LayoutParameters.Width * Timesheets.androidEntryLabelScalingFactor), lbl.LayoutParameters.Height);
            }
        }

        /// <summary>
        /// Reads the live ToggleButton state on each access, so it reflects user taps without any
        /// listener.
        /// </summary>
        public bool On
        {
            get { return mySwitch.FindViewById<ToggleButton>(Resource.Id.tbtnField).Checked; }
        }

        /// <summary>
        /// Looked up by id on every access rather than cached.
        /// </summary>
        public ToggleButton Switch
        {
            get { return mySwitch.FindViewById<ToggleButton>(Resource.Id.tbtnField); }
        }

        public View SwitchView
        {
            get { return mySwitch; }
        }

        /// <summary>
        /// Affects only the ToggleButton, not the label. This is separate from ReadOnly, which does
        /// nothing on this row.
        /// </summary>
        public bool Enabled
        {
            get { return Switch.Enabled; }
            set { Switch.Enabled = value; }
        }
    }


    /// <summary>
    /// Reuses switchRowLayout but hides its ToggleButton and shows the Switch and value text
    /// instead, so one layout serves both row types. Like MyUISwitch, it raises no notifications
    /// itself.
    /// </summary>
    public class MyUICheckBox : BaseChangeNotification
    {
        private View myCheckBox;

        /// <summary>
        /// amountLabel fills txtFieldValue next to the switch; Total can replace it later.
        /// </summary>
        public MyUICheckBox(string label, string amountLabel, bool initialValue)
        {
            string mLabel = PELNELINCaptions.MapCaption(label);
            if (mLabel == null)
            {
                mLabel = label;
            }
            myCheckBox = ((Activity)ObraVexApplication.CurrentActivity).LayoutInflater.Inflate(Resource.Layout.switchRowLayout, null);
            myCheckBox.FindViewById<TextView>(Resource.Id.txtFieldName).Text = mLabel;
            // Gone removes the toggle from the layout so it takes no space. The Switch and value
            // text, made Visible, take its place.
            myCheckBox.FindViewById<ToggleButton>(Resource.Id.tbtnField).Visibility = ViewStates.Gone;
            myCheckBox.FindViewById<Switch>(Resource.Id.switchField).Visibility = ViewStates.Visible;
            myCheckBox.FindViewById<TextView>(Resource.Id.txtFieldValue).Visibility = ViewStates.Visible;
            myCheckBox.FindViewById<Switch>(Resource.Id.switchField).Checked = initialValue;
            myCheckBox.FindViewById<TextView>(Resource.Id.txtFieldValue).Text = amountLabel;
            if (Timesheets.androidEntryLabelScalingFactor > 1)
            {
                TextView lbl = myCheckBox.FindViewById<TextView>(Resource.Id.txtFieldName);
                lbl.LayoutParameters = new LinearLayout.LayoutParams(Convert.ToInt32(lbl.LayoutParameters.Width * Timesheets.androidEntryLabelScalingFactor), lbl.LayoutParameters.Height);
            }
        }

        /// <summary>
        /// Invisible rather than Gone keeps the switch's space, so the amount text stays where it
        /// would be if the switch were still shown.
        /// </summary>
        public void HideSwitch()
        {
            myCheckBox.FindViewById<Switch>(Resource.Id.switchField).Visibility = ViewStates.Invisible;
        }

        /// <summary>
        /// Live Switch state, read on each access.
        /// </summary>
        public bool On
        {
            get { return myCheckBox.FindViewById<Switch>(Resource.Id.switchField).Checked; }
        }

        public Switch Switch
        {
            get { return myCheckBox.FindViewById<Switch>(Resource.Id.switchField); }
        }

        public View SwitchView
        {
            get { return myCheckBox; }
        }

        /// <summary>
        /// Enables or disables only the Switch; the label and amount text are left as they are.
        /// </summary>
        public bool Enabled
        {
            get { return Switch.Enabled; }
            set { Switch.Enabled = value; }
        }

        /// <summary>
        /// Write-only. It overwrites the same text view that amountLabel filled in the constructor.
        /// </summary>
        public string Total
        {
            set { myCheckBox.FindViewById<TextView>(Resource.Id.txtFieldValue).Text = value; }
        }
    }



    /// <summary>
    /// Only the static Separator method does any work; instances carry no state.
    /// </summary>
    public class MyUISeparator
    {
        public MyUISeparator()
        {
        }

        /// <summary>
        /// Each call inflates a new, parentless divider. An Android View can have only one parent,
        /// so call this once for each place a line appears.
        /// </summary>
        public static View Separator()
        {
            return ((Activity)ObraVexApplication.CurrentActivity).LayoutInflater.
                                            Inflate(Resource.Layout.lineRowLayout, null);
        }
    }



    /// <summary>
    /// A picker over ClientPickerAdapter. Along with myJobPicker and myGLCodesPicker, it is one of
    /// three pickers here that also pass search requests (confirmation 2) to the callback.
    /// </summary>
    public class myClientPicker: BaseChangeNotification
    {
        /// <summary>
        /// The dialog receives the adapter itself; this class reads keys and titles through its
        /// dtModel.
        /// </summary>
        public ClientPickerAdapter dataModel;

        /// <summary>
        /// searchOption stays null here, so a search request from the dialog sends null as its
        /// value.
        /// </summary>
        public myClientPicker(string label)
        {
            dataModel = new ClientPickerAdapter(ObraVexApplication.CurrentActivity, items);
            initialize(label);
        }

        /// <summary>
        /// The adapter is built before initialize, so the data list exists before the row view
        /// does.
        /// </summary>
        public myClientPicker(string label, string SearchOption)
        {
            dataModel = new ClientPickerAdapter(ObraVexApplication.CurrentActivity, items);
            searchOption = SearchOption;
            initialize(label);
        }

        /// <summary>
        /// Finds the row for a stored key and displays it without notifying anyone. For example,
        /// with keys "10","20","30", key "20" stops at i = 1 and shows title 1. Key "25" runs i up
        /// to 3, equal to Count, so nothing changes. With duplicate keys, the first match wins.
        /// </summary>
        public void SetInitialValue(string key)
        {
            int i = 0;
            // Keys are compared as strings with ==, which is ordinal and case-sensitive. "abc"
            // will not match "ABC", and a numeric key 7 must be passed as "7".
            while (i < dataModel.dtModel.Count)
            {
                if (key == dataModel.dtModel.GetKey(i).ToString())
                    break;
                i++;
            }
            // i equal to Count means no match. In that case the previous index, key and text are
            // kept, so an unknown key does not clear an earlier selection.
            if (i < dataModel.dtModel.Count)
            {
                selectedItem = i;
                selectedKey = key;
                txtUIField.Text = dataModel.dtModel.GetTitle(selectedItem);
            }
        }

        /// <summary>
        /// Opens the list dialog unless one with this row's tag is already in the fragment manager.
        /// It then applies the result through the delegate below.
        /// </summary>
        public override void SelectEntry()
        {
            // This guard makes a double tap, or a tap while the dialog is showing, do nothing
            // instead of stacking a second dialog.
            if (ObraVexApplication.CurrentActivity.SupportFragmentManager.FindFragmentByTag(ColumnNameChanged) == null)
            {
                FragmentTransaction transaction = ObraVexApplication.CurrentActivity.SupportFragmentManager.BeginTransaction();
                // The dialog reports a code and an index. 1 means a choice was made, 2 means a
                // search was requested, and any other code leaves the row unchanged.
                ConfirmationResponse action = new ConfirmationResponse(delegate (int confirmation, int selection) {
                    if (confirmation == 1)
                            {
                                // Key and title are re-read from dtModel at the returned index, so
                                // they match the adapter's data when the dialog closes.
                                selectedItem = selection;
                                selectedKey = dataModel.dtModel.GetKey(selectedItem).ToString();
                                txtUIField.Text = dataModel.dtModel.GetTitle(selectedItem);
                                // The callback fires after selectedKey and the text are updated,
                                // so it sees the new state.
                                if (NotifyDataModified != null) NotifyDataModified(ColumnNameChanged, selectedKey);
                            }
                            else if (confirmation == 2)
                            {
                                // A search request leaves the selection untouched and sends
                                // searchOption as the value.
                                if (NotifyDataModified != null) NotifyDataModified("searchcontroller", this.searchOption);
                            }
                        }
                    );
                // Passes the current selectedItem, which is -1 when nothing is chosen. The title
                // is "Select " followed by the mapped caption.
                ListPickerFragment dialog = new ListPickerFragment(string.Format("Select {0}", mappedLabel), searchOption, selectedItem, dataModel, action);
                // Show commits under the ColumnNameChanged tag, which is what the
                // FindFragmentByTag guard above finds on the next tap.
                dialog.Show(transaction, ColumnNameChanged);
            }
        }
    }


    /// <summary>
    /// A job picker whose adapter is filtered by the ClientID given at construction. Nothing here
    /// changes that filter later, so a different client needs a new picker.
    /// </summary>
    public class myJobPicker: BaseChangeNotification
    {
        public JobPickerAdapter dataModel;

        public myJobPicker(string label, string ClientID)
        {
            dataModel = new JobPickerAdapter(ObraVexApplication.CurrentActivity, items, ClientID);
            initialize(label);
        }

        public myJobPicker(string label, string SearchOption, string ClientID)
        {
            dataModel = new JobPickerAdapter(ObraVexApplication.CurrentActivity, items, ClientID);
            searchOption = SearchOption;
            initialize(label);
        }

        /// <summary>
        /// Same first-match string search as the client picker, with the same no-match behaviour.
        /// </summary>
        public void SetInitialValue(string key)
        {
            int i = 0;
            while (i < dataModel.dtModel.Count)
            {
                if (key == dataModel.dtModel.GetKey(i).ToString())
                    break;
                i++;
            }
            if (i < dataModel.dtModel.Count)
            {
                selectedItem = i;
                selectedKey = key;
                txtUIField.Text = dataModel.dtModel.GetTitle(selectedItem);
            }
        }

        /// <summary>
        /// Same dialog flow as the client picker, including search requests (confirmation 2).
        /// </summary>
        public override void SelectEntry()
        {
            if (ObraVexApplication.CurrentActivity.SupportFragmentManager.FindFragmentByTag(ColumnNameChanged) == null)
            {
                FragmentTransaction transaction = ObraVexApplication.CurrentActivity.SupportFragmentManager.BeginTransaction();
                ConfirmationResponse action = new ConfirmationResponse(delegate (int confirmation, int selection) {
                    if (confirmation == 1)
                            {
                                selectedItem = selection;
                                selectedKey = dataModel.dtModel.GetKey(selectedItem).ToString();
                                txtUIField.Text = dataModel.dtModel.GetTitle(selectedItem);
                                if (NotifyDataModified != null) NotifyDataModified(ColumnNameChanged, selectedKey);
                            }
                            else if (confirmation == 2)
                            {
                                if (NotifyDataModified != null) NotifyDataModified("searchcontroller", this.searchOption);
                            }
                        }
                    );
                ListPickerFragment dialog = new ListPickerFragment(string.Format("Select {0}", mappedLabel), searchOption, selectedItem, dataModel, action);
                dialog.Show(transaction, ColumnNameChanged);
            }
        }
    }


    /// <summary>
    /// A stage picker filtered by JobID. Its constructor never sets searchOption, and its dialog
    /// result handles only confirmation 1.
    /// </summary>
    public class myStagePicker: BaseChangeNotification
    {
        public StagePickerAdapter dataModel;

        public myStagePicker(string label, string JobID)
        {
            dataModel = new StagePickerAdapter(ObraVexApplication.CurrentActivity, items, JobID);
            initialize(label);
        }

        /// <summary>
        /// First-match key search; an unmatched key leaves the current selection as it was.
        /// </summary>
        public void SetInitialValue(string key)
        {
            int i = 0;
            while (i < dataModel.dtModel.Count)
            {
                if (key == dataModel.dtModel.GetKey(i).ToString())
                    break;
                i++;
            }
            if (i < dataModel.dtModel.Count)
            {
                selectedItem = i;
                selectedKey = key;
                txtUIField.Text = dataModel.dtModel.GetTitle(selectedItem);
            }
        }

        /// <summary>
        /// Only a confirmed choice changes state; any other code from the dialog is ignored.
        /// </summary>
        public override void SelectEntry()
        {
            if (ObraVexApplication.CurrentActivity.SupportFragmentManager.FindFragmentByTag(ColumnNameChanged) == null)
            {
                FragmentTransaction transaction = ObraVexApplication.CurrentActivity.SupportFragmentManager.BeginTransaction();
                ConfirmationResponse action = new ConfirmationResponse(delegate (int confirmation, int selection) {
                    if (confirmation == 1)
                            {
                                selectedItem = selection;
                                selectedKey = dataModel.dtModel.GetKey(selectedItem).ToString();
                                txtUIField.Text = dataModel.dtModel.GetTitle(selectedItem);
                                if (NotifyDataModified != null) NotifyDataModified(ColumnNameChanged, selectedKey);
                            }
                        }
                    );
                ListPickerFragment dialog = new ListPickerFragment(string.Format("Select {0}", mappedLabel), searchOption, selectedItem, dataModel, action);
                dialog.Show(transaction, ColumnNameChanged);
            }
        }
    }


    /// <summary>
    /// A task picker whose adapter is filtered by charge type, job and stage, with LocalAccess
    /// passed through to the adapter.
    /// </summary>
    public class myTaskPicker : BaseChangeNotification
    {
        public TaskPickerAdapter dataModel;

        public myTaskPicker(string label, string ChargeTypeID, string JobID, string StageID, bool LocalAccess)
        {
            dataModel = new TaskPickerAdapter(ObraVexApplication.CurrentActivity, items, ChargeTypeID, JobID, StageID, LocalAccess);
            initialize(label);
        }

        /// <summary>
        /// Same linear key search; the displayed text changes only on a match.
        /// </summary>
        public void SetInitialValue(string key)
        {
            int i = 0;
            while (i < dataModel.dtModel.Count)
            {
                if (key == dataModel.dtModel.GetKey(i).ToString())
                    break;
                i++;
            }
            if (i < dataModel.dtModel.Count)
            {
                selectedItem = i;
                selectedKey = key;
                txtUIField.Text = dataModel.dtModel.GetTitle(selectedItem);
            }
        }

        /// <summary>
        /// Handles only confirmed selections and reports the new key under ColumnNameChanged.
        /// </summary>
        public override void SelectEntry()
        {
            if (ObraVexApplication.CurrentActivity.SupportFragmentManager.FindFragmentByTag(ColumnNameChanged) == null)
            {
                FragmentTransaction transaction = ObraVexApplication.CurrentActivity.SupportFragmentManager.BeginTransaction();
                ConfirmationResponse action = new ConfirmationResponse(delegate (int confirmation, int selection) {
                    if (confirmation == 1)
                            {
                                selectedItem = selection;
                                selectedKey = dataModel.dtModel.GetKey(selectedItem).ToString();
                                txtUIField.Text = dataModel.dtModel.GetTitle(selectedItem);
                                if (NotifyDataModified != null) NotifyDataModified(ColumnNameChanged, selectedKey);
                            }
                        }
                    );
                ListPickerFragment dialog = new ListPickerFragment(string.Format("Select {0}", mappedLabel), searchOption, selectedItem, dataModel, action);
                dialog.Show(transaction, ColumnNameChanged);
            }
        }
    }


    /// <summary>
    /// A rate picker filtered by job and charge account.
    /// </summary>
    public class myRatePicker: BaseChangeNotification
    {
        public RatePickerAdapter dataModel;

        public myRatePicker(string label, string JobID, string ChargeAcID, bool LocalAccess)
        {
            dataModel = new RatePickerAdapter(ObraVexApplication.CurrentActivity, items, JobID, ChargeAcID, LocalAccess);
            initialize(label);
        }

        /// <summary>
        /// First-match string search against dtModel keys.
        /// </summary>
        public void SetInitialValue(string key)
        {
            int i = 0;
            while (i < dataModel.dtModel.Count)
            {
                if (key == dataModel.dtModel.GetKey(i).ToString())
                    break;
                i++;
            }
            if (i < dataModel.dtModel.Count)
            {
                selectedItem = i;
                selectedKey = key;
                txtUIField.Text = dataModel.dtModel.GetTitle(selectedItem);
            }
        }

        /// <summary>
        /// Same single-outcome dialog flow as the stage and task pickers.
        /// </summary>
        public override void SelectEntry()
        {
            if (ObraVexApplication.CurrentActivity.SupportFragmentManager.FindFragmentByTag(ColumnNameChanged) == null)
            {
                FragmentTransaction transaction = ObraVexApplication.CurrentActivity.SupportFragmentManager.BeginTransaction();
                ConfirmationResponse action = new ConfirmationResponse(delegate (int confirmation, int selection) {
                    if (confirmation == 1)
                            {
                                selectedItem = selection;
                                selectedKey = dataModel.dtModel.GetKey(selectedItem).ToString();
                                txtUIField.Text = dataModel.dtModel.GetTitle(selectedItem);
                                if (NotifyDataModified != null) NotifyDataModified(ColumnNameChanged, selectedKey);
                            }
                        }
                    );
                ListPickerFragment dialog = new ListPickerFragment(string.Format("Select {0}", mappedLabel), searchOption, selectedItem, dataModel, action);
                dialog.Show(transaction, ColumnNameChanged);
            }
        }
    }


    /// <summary>
    /// A state picker filtered by job; LocalAccess goes to the adapter.
    /// </summary>
    public class myStatePicker : BaseChangeNotification
    {
        public StatePickerAdapter dataModel;

        public myStatePicker(string label, string JobID, bool LocalAccess)
        {
            dataModel = new StatePickerAdapter(ObraVexApplication.CurrentActivity, items, JobID, LocalAccess);
            initialize(label);
        }

        /// <summary>
        /// Same lookup; an unknown key leaves selectedItem at its previous value, -1 if never set.
        /// </summary>
        public void SetInitialValue(string key)
        {
            int i = 0;
            while (i < dataModel.dtModel.Count)
            {
                if (key == dataModel.dtModel.GetKey(i).ToString())
                    break;
                i++;
            }
            if (i < dataModel.dtModel.Count)
            {
                selectedItem = i;
                selectedKey = key;
                txtUIField.Text = dataModel.dtModel.GetTitle(selectedItem);
            }
        }

        /// <summary>
        /// Same dialog flow; only confirmation 1 updates the row.
        /// </summary>
        public override void SelectEntry()
        {
            if (ObraVexApplication.CurrentActivity.SupportFragmentManager.FindFragmentByTag(ColumnNameChanged) == null)
            {
                FragmentTransaction transaction = ObraVexApplication.CurrentActivity.SupportFragmentManager.BeginTransaction();
                ConfirmationResponse action = new ConfirmationResponse(delegate (int confirmation, int selection) {
                    if (confirmation == 1)
                            {
                                selectedItem = selection;
                                selectedKey = dataModel.dtModel.GetKey(selectedItem).ToString();
                                txtUIField.Text = dataModel.dtModel.GetTitle(selectedItem);
                                if (NotifyDataModified != null) NotifyDataModified(ColumnNameChanged, selectedKey);
                            }
                        }
                    );
                ListPickerFragment dialog = new ListPickerFragment(string.Format("Select {0}", mappedLabel), searchOption, selectedItem, dataModel, action);
                dialog.Show(transaction, ColumnNameChanged);
            }
        }
    }


    /// <summary>
    /// An expense picker built like myTaskPicker, with the same four filter arguments.
    /// </summary>
    public class myExpensePicker : BaseChangeNotification
    {
        public ExpensePickerAdapter dataModel;

        public myExpensePicker(string label, string ChargeTypeID, string JobID, string StageID, bool LocalAccess)
        {
            dataModel = new ExpensePickerAdapter(ObraVexApplication.CurrentActivity, items, ChargeTypeID, JobID, StageID, LocalAccess);
            initialize(label);
        }

        /// <summary>
        /// First-match string search; no notification is raised here.
        /// </summary>
        public void SetInitialValue(string key)
        {
            int i = 0;
            while (i < dataModel.dtModel.Count)
            {
                if (key == dataModel.dtModel.GetKey(i).ToString())
                    break;
                i++;
            }
            if (i < dataModel.dtModel.Count)
            {
                selectedItem = i;
                selectedKey = key;
                txtUIField.Text = dataModel.dtModel.GetTitle(selectedItem);
            }
        }

        public override void SelectEntry()
        {
            if (ObraVexApplication.CurrentActivity.SupportFragmentManager.FindFragmentByTag(ColumnNameChanged) == null)
            {
                FragmentTransaction transaction = ObraVexApplication.CurrentActivity.SupportFragmentManager.BeginTransaction();
                ConfirmationResponse action = new ConfirmationResponse(delegate (int confirmation, int selection) {
                    if (confirmation == 1)
                            {
                                selectedItem = selection;
                                selectedKey = dataModel.dtModel.GetKey(selectedItem).ToString();
                                txtUIField.Text = dataModel.dtModel.GetTitle(selectedItem);
                                if (NotifyDataModified != null) NotifyDataModified(ColumnNameChanged, selectedKey);
                            }
                        }
                    );
                // The title is always "Select Expense", whatever label was passed to the
                // constructor.
                ListPickerFragment dialog = new ListPickerFragment(string.Format("Select {0}", "Expense"), searchOption, selectedItem, dataModel, action);
                dialog.Show(transaction, ColumnNameChanged);
            }
        }
    }


    /// <summary>
    /// A picker for one level of an expense hierarchy. It reads keys and titles through the
    /// level-aware dtModel methods instead of GetKey and GetTitle.
    /// </summary>
    public class myExpenseLevelPicker : BaseChangeNotification
    {
        public ExpenseLevelPickerAdapter dataModel;
        /// <summary>
        /// Passed to GetLevelKey and GetLevelTitle on every lookup, so it decides which level's
        /// data this row shows.
        /// </summary>
        private int level;
        /// <summary>
        /// Used only for the dialog title; the row caption comes from the level number.
        /// </summary>
        string thisLabel;

        /// <summary>
        /// The row caption is "Level n" run through MapCaption. For Level 2, the row shows the
        /// mapped "Level 2" and the dialog says "Select " plus label.
        /// </summary>
        public myExpenseLevelPicker(string label, int Level, ExpensePickerView DtModel, bool LocalAccess)
        {
            dataModel = new ExpenseLevelPickerAdapter(ObraVexApplication.CurrentActivity, items, Level, DtModel, LocalAccess);
            level = Level;
            initialize(string.Format("Level {0}", level));
            thisLabel = label;
        }

        /// <summary>
        /// The loop bound is dtModel.Count, but each key is read with GetLevelKey for this level.
        /// The first match sets the index, key and level title.
        /// </summary>
        public void SetInitialValue(string key)
        {
            int i = 0;
            while (i < dataModel.dtModel.Count)
            {
                if (key == dataModel.dtModel.GetLevelKey(level, i).ToString())
                    break;
                i++;
            }
            if (i < dataModel.dtModel.Count)
            {
                selectedItem = i;
                selectedKey = key;
                txtUIField.Text = dataModel.dtModel.GetLevelTitle(level, selectedItem);
            }
        }

        /// <summary>
        /// Same dialog flow as the other pickers, but keys and titles are read for this picker's
        /// level.
        /// </summary>
        public override void SelectEntry()
        {
            if (ObraVexApplication.CurrentActivity.SupportFragmentManager.FindFragmentByTag(ColumnNameChanged) == null)
            {
                FragmentTransaction transaction = ObraVexApplication.CurrentActivity.SupportFragmentManager.BeginTransaction();
                ConfirmationResponse action = new ConfirmationResponse(delegate (int confirmation, int selection) {
                    if (confirmation == 1)
                            {
                                selectedItem = selection;
                                // The key is read at the returned index within this level, so it
                                // matches the list the dialog showed.
                                selectedKey = dataModel.dtModel.GetLevelKey(level, selectedItem).ToString();
                                txtUIField.Text = dataModel.dtModel.GetLevelTitle(level, selectedItem);
                                if (NotifyDataModified != null) NotifyDataModified(ColumnNameChanged, selectedKey);
                            }
                        }
                    );
                // "bottomGravity" is passed where the other pickers pass searchOption, so
                // searchOption has no effect on this dialog.
                ListPickerFragment dialog = new ListPickerFragment(string.Format("Select {0}", thisLabel), "bottomGravity", selectedItem, dataModel, action);
                dialog.Show(transaction, ColumnNameChanged);
            }
        }
    }


    /// <summary>
    /// An expense-analysis picker whose adapter takes a type string and a numeric ID.
    /// </summary>
    public class myExpenseAnalysisPicker: BaseChangeNotification
    {
        public ExpenseAnalysisPickerAdapter dataModel;

        public myExpenseAnalysisPicker(string label, string type, int ID)
        {
            dataModel = new ExpenseAnalysisPickerAdapter(ObraVexApplication.CurrentActivity, items, type, ID);
            initialize(label);
        }

        /// <summary>
        /// First-match string search; an unknown key leaves the row unchanged.
        /// </summary>
        public void SetInitialValue(string key)
        {
            int i = 0;
            while (i < dataModel.dtModel.Count)
            {
                if (key == dataModel.dtModel.GetKey(i).ToString())
                    break;
                i++;
            }
            if (i < dataModel.dtModel.Count)
            {
                selectedItem = i;
                selectedKey = key;
                txtUIField.Text = dataModel.dtModel.GetTitle(selectedItem);
            }
        }

        /// <summary>
        /// Only confirmation 1 changes the row and reports the key.
        /// </summary>
        public override void SelectEntry()
        {
            if (ObraVexApplication.CurrentActivity.SupportFragmentManager.FindFragmentByTag(ColumnNameChanged) == null)
            {
                FragmentTransaction transaction = ObraVexApplication.CurrentActivity.SupportFragmentManager.BeginTransaction();
                ConfirmationResponse action = new ConfirmationResponse(delegate (int confirmation, int selection) {
                    if (confirmation == 1)
                            {
                                selectedItem = selection;
                                selectedKey = dataModel.dtModel.GetKey(selectedItem).ToString();
                                txtUIField.Text = dataModel.dtModel.GetTitle(selectedItem);
                                if (NotifyDataModified != null) NotifyDataModified(ColumnNameChanged, selectedKey);
                            }
                        }
                    );
                ListPickerFragment dialog = new ListPickerFragment(string.Format("Select {0}", mappedLabel), searchOption, selectedItem, dataModel, action);
                dialog.Show(transaction, ColumnNameChanged);
            }
        }
    }


    /// <summary>
    /// A country picker with no filter arguments; the adapter gets only the activity and items.
    /// </summary>
    public class myCountryPicker: BaseChangeNotification
    {
        public CountryPickerAdapter dataModel;

        public myCountryPicker(string label)
        {
            dataModel = new CountryPickerAdapter(ObraVexApplication.CurrentActivity, items);
            initialize(label);
        }

        /// <summary>
        /// Same lookup; this method never notifies.
        /// </summary>
        public void SetInitialValue(string key)
        {
            int i = 0;
            while (i < dataModel.dtModel.Count)
            {
                if (key == dataModel.dtModel.GetKey(i).ToString())
                    break;
                i++;
            }
            if (i < dataModel.dtModel.Count)
            {
                selectedItem = i;
                selectedKey = key;
                txtUIField.Text = dataModel.dtModel.GetTitle(selectedItem);
            }
        }

        /// <summary>
        /// Same confirmed-choice-only dialog flow.
        /// </summary>
        public override void SelectEntry()
        {
            if (ObraVexApplication.CurrentActivity.SupportFragmentManager.FindFragmentByTag(ColumnNameChanged) == null)
            {
                FragmentTransaction transaction = ObraVexApplication.CurrentActivity.SupportFragmentManager.BeginTransaction();
                ConfirmationResponse action = new ConfirmationResponse(delegate (int confirmation, int selection) {
                    if (confirmation == 1)
                            {
                                selectedItem = selection;
                                selectedKey = dataModel.dtModel.GetKey(selectedItem).ToString();
                                txtUIField.Text = dataModel.dtModel.GetTitle(selectedItem);
                                if (NotifyDataModified != null) NotifyDataModified(ColumnNameChanged, selectedKey);
                            }
                        }
                    );
                ListPickerFragment dialog = new ListPickerFragment(string.Format("Select {0}", mappedLabel), searchOption, selectedItem, dataModel, action);
                dialog.Show(transaction, ColumnNameChanged);
            }
        }
    }


    /// <summary>
    /// A province picker with no filter arguments, built like myCountryPicker.
    /// </summary>
    public class myProvincePicker: BaseChangeNotification
    {
        public ProvincePickerAdapter dataModel;

        public myProvincePicker(string label)
        {
            dataModel = new ProvincePickerAdapter(ObraVexApplication.CurrentActivity, items);
            initialize(label);
        }

        /// <summary>
        /// First-match key search; the displayed text changes only on a match.
        /// </summary>
        public void SetInitialValue(string key)
        {
            int i = 0;
            while (i < dataModel.dtModel.Count)
            {
                if (key == dataModel.dtModel.GetKey(i).ToString())
                    break;
                i++;
            }
            if (i < dataModel.dtModel.Count)
            {
                selectedItem = i;
                selectedKey = key;
                txtUIField.Text = dataModel.dtModel.GetTitle(selectedItem);
            }
        }

        /// <summary>
        /// Same dialog flow; codes other than 1 are ignored.
        /// </summary>
        public override void SelectEntry()
        {
            if (ObraVexApplication.CurrentActivity.SupportFragmentManager.FindFragmentByTag(ColumnNameChanged) == null)
            {
                FragmentTransaction transaction = ObraVexApplication.CurrentActivity.SupportFragmentManager.BeginTransaction();
                ConfirmationResponse action = new ConfirmationResponse(delegate (int confirmation, int selection) {
                    if (confirmation == 1)
                            {
                                selectedItem = selection;
                                selectedKey = dataModel.dtModel.GetKey(selectedItem).ToString();
                                txtUIField.Text = dataModel.dtModel.GetTitle(selectedItem);
                                if (NotifyDataModified != null) NotifyDataModified(ColumnNameChanged, selectedKey);
                            }
                        }
                    );
                ListPickerFragment dialog = new ListPickerFragment(string.Format("Select {0}", mappedLabel), searchOption, selectedItem, dataModel, action);
                dialog.Show(transaction, ColumnNameChanged);
            }
        }
    }


    /// <summary>
    /// A general-ledger code picker that works in two modes. With autoSearch set, a tap only asks
    /// the owner to open its search. Otherwise it shows the list dialog like the client picker.
    /// </summary>
    public class myGLCodesPicker: BaseChangeNotification
    {
        public GLCodesPickerAdapter dataModel;

        public myGLCodesPicker(string label, string SearchOption, string JobID, bool LocalAccess)
        {
            dataModel = new GLCodesPickerAdapter(ObraVexApplication.CurrentActivity, items, JobID, LocalAccess);
            searchOption = SearchOption;
            initialize(label);
        }

        /// <summary>
        /// Same first-match string search and no-match behaviour.
        /// </summary>
        public void SetInitialValue(string key)
        {
            int i = 0;
            while (i < dataModel.dtModel.Count)
            {
                if (key == dataModel.dtModel.GetKey(i).ToString())
                    break;
                i++;
            }
            if (i < dataModel.dtModel.Count)
            {
                selectedItem = i;
                selectedKey = key;
                txtUIField.Text = dataModel.dtModel.GetTitle(selectedItem);
            }
        }

        public override void SelectEntry()
        {
            // In auto-search mode no dialog opens and the selection is unchanged. The value falls
            // back to the column name when searchOption is null or empty. For example, empty
            // searchOption with column "GLCode" sends ("searchcontroller", "GLCode").
            if (autoSearch == true)
            {
                if (NotifyDataModified != null)
				{
					if(string.IsNullOrEmpty(searchOption))
                        NotifyDataModified("searchcontroller", ColumnNameChanged);
					else
                        NotifyDataModified("searchcontroller", searchOption);
				}
            }
            else
            {
                // Dialog mode uses the same tag guard as the other pickers, so repeated taps open
                // only one dialog.
                if (ObraVexApplication.CurrentActivity.SupportFragmentManager.FindFragmentByTag(ColumnNameChanged) == null)
                {
                    FragmentTransaction transaction = ObraVexApplication.CurrentActivity.SupportFragmentManager.BeginTransaction();
                    ConfirmationResponse action = new ConfirmationResponse(delegate (int confirmation, int selection) {
                        if (confirmation == 1)
                                {
                                    selectedItem = selection;
                                    selectedKey = dataModel.dtModel.GetKey(selectedItem).ToString();
                                    txtUIField.Text = dataModel.dtModel.GetTitle(selectedItem);
                                    if(NotifyDataModified != null) NotifyDataModified(ColumnNameChanged, selectedKey);
                                }
                                else if (confirmation == 2)
                                {
                                    // Unlike the auto-search branch, this sends searchOption as it
                                    // is, even when empty, with no fallback to the column name.
                                    if (NotifyDataModified != null) NotifyDataModified("searchcontroller", this.searchOption);
                                }
                            }
                        );
                    ListPickerFragment dialog = new ListPickerFragment(string.Format("Select {0}", mappedLabel), searchOption, selectedItem, dataModel, action);
                    dialog.Show(transaction, ColumnNameChanged);
                }
            }
        }
    }
}
