/*
 * Wraps single form fields in small picker objects. Each one shows its current value in the
 * inherited txtUIField and, when tapped, opens a dialog fragment so the user can change it. Every
 * picker calls initialize(label) in its constructor, keeps its own value, and uses SetInitialValue
 * to refresh both that value and the field text. The dialog callbacks reuse SetInitialValue and
 * then raise NotifyDataModified with ColumnNameChanged and the new value. ColumnNameChanged is
 * also the fragment tag, so tapping again while the dialog is open does nothing. UIHelpers and
 * MessageDialog run work and alerts on the current activity's UI thread.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using BelreTor.Fragments;
using GarraLix.Services;

namespace BelreTor.Helpers
{
    /// <summary>
    /// Lets the user choose one analysis entry from a list built for a given analysis type and ID.
    /// The selection is tracked twice, as a list position (selectedItem) and as that row's key
    /// string (selectedKey), and the two must stay in step.
    /// </summary>
    public class myAnalysisPicker : BaseChangeNotification
    {
        /// <summary>
        /// The adapter's dtModel supplies the keys and titles that SetInitialValue and the dialog
        /// callback read by position.
        /// </summary>
        public ExpenseAnalysisPickerAdapter dataModel;

        public myAnalysisPicker(string label, string AnalysisType, int AnalysisID)
        {
            // Loads the list for this analysis type and ID from the current activity before
            // initialize(label) runs.
            dataModel = new ExpenseAnalysisPickerAdapter(ObraVexApplication.CurrentActivity, items, AnalysisType, AnalysisID);
            initialize(label);
        }
        
        public void SetInitialValue(string key)
        {
            // Linear search that compares the string form of each key with key. For example, with
            // keys "3", "7", "9" and key "7" the loop stops at i = 1. When nothing matches, i ends
            // at Count and the previous selection and text are left unchanged.
            int i = 0;
            while (i<dataModel.dtModel.Count && key != dataModel.dtModel.GetKey(i).ToString())
                i++;
            if (i < dataModel.dtModel.Count)
            {
                selectedItem = i;
                selectedKey = key;
                txtUIField.Text = dataModel.dtModel.GetTitle(selectedItem);
            }

        }
        /// <summary>
        /// With autoSearch on, no dialog opens. Instead the search controller is notified with
        /// searchOption, or with ColumnNameChanged when no option is set. Otherwise a
        /// ListPickerFragment opens at the current selection.
        /// </summary>
        public override void SelectEntry()
        {
            if (autoSearch)
            {
                if (NotifyDataModified!= null)
                {
                    if (string.IsNullOrEmpty(searchOption)) NotifyDataModified("searchcontroller", ColumnNameChanged);
                    else NotifyDataModified("searchcontroller", searchOption);
                }
            }
            else
            {
                // A fragment already registered under this tag means the dialog is showing, so the
                // tap is ignored.
                var prev = ObraVexApplication.CurrentActivity.SupportFragmentManager.FindFragmentByTag(ColumnNameChanged);
                if (prev == null)
                {
                    var transaction = ObraVexApplication.CurrentActivity.SupportFragmentManager.BeginTransaction();
                    ListPickerFragment listdialog = new ListPickerFragment(string.Format("Select {0}", mappedLabel), searchOption, selectedItem,
                        dataModel,
                        (confirmation, selection) =>
                        {
                            // Code 1 confirms a choice. Position, key and text are updated before
                            // listeners are told, so they see the new selectedKey. Code 2 hands
                            // over to the search controller. Any other code leaves the field
                            // untouched.
                            if (confirmation == 1)
                            {
                                selectedItem = selection;
                                selectedKey = dataModel.dtModel.GetKey(selectedItem).ToString();
                                txtUIField.Text = dataModel.dtModel.GetTitle(selectedItem);
                                if (NotifyDataModified != null) NotifyDataModified(ColumnNameChanged, selectedKey);
                            }
                            else if (confirmation == 2)
                            {
                                if (NotifyDataModified != null) NotifyDataModified("searchcontroller", searchOption);
                            }

                        });

                    // Shown under the same tag that the check above looks for, which is what
                    // blocks duplicate dialogs.
                    listdialog.Show(transaction, ColumnNameChanged);
                }

            }
        }
    }
    /// <summary>
    /// Date-only field. keyValue stays default(DateTime) until SetInitialValue is called.
    /// dateStyle, "dateintimesheet" unless the second constructor sets it, is passed to the dialog
    /// as its entry type.
    /// </summary>
    public class myDatePicker : BaseChangeNotification
    {
        private DateTime keyValue;
        private string prompt;
        string dateStyle = "dateintimesheet";
        public myDatePicker(string label)
        {
            initialize(label);
        }
        public myDatePicker(string label, string DateStyle)
        {
            dateStyle = DateStyle;
            initialize(label);
        }
        public void SetInitialValue(DateTime key)
        {
            keyValue = key;
            // Displays abbreviated weekday, two-digit day and full month name only. The year and
            // the time of day stay in keyValue but are not shown.
            txtUIField.Text = keyValue.ToString("ddd dd MMMM");
        }
        public override void SelectEntry()
        {
            var prev = ObraVexApplication.CurrentActivity.SupportFragmentManager.FindFragmentByTag(ColumnNameChanged);
            if (prev == null)
            {
                var transaction = ObraVexApplication.CurrentActivity.SupportFragmentManager.BeginTransaction();
                UIFieldPickerFragment dialog = new UIFieldPickerFragment(txtUIField, "Select Date In Current Timesheet Period", dateStyle, keyValue
                    , (confirmation, selection) =>
                {
                    // The dialog's selection goes back through Convert.ToDateTime, which throws
                    // for a value it cannot parse. Listeners receive the DateTime, not the display
                    // text.
                    if (confirmation == 1)
                    {
                        SetInitialValue(Convert.ToDateTime(selection));
                        if (NotifyDataModified != null) NotifyDataModified(ColumnNameChanged, keyValue);
                    }

                });

                dialog.Show(transaction, ColumnNameChanged);
            }
        }
    }
    /// <summary>
    /// Same flow as the date picker, but the entry type is "dateandtimeintimesheet" and the field
    /// also shows hours and minutes.
    /// </summary>
    public class myDateTimePicker : BaseChangeNotification
    {
        private DateTime keyValue;
        public myDateTimePicker(string label)
        {
            initialize(label);
        }
        public void SetInitialValue(DateTime key)
        {
            keyValue = key;
            // 24-hour HH:mm is appended to the date text so the chosen start time is visible.
            txtUIField.Text = keyValue.ToString("ddd dd MMMM HH:mm");
        }
        public override void SelectEntry()
        {
            var prev = ObraVexApplication.CurrentActivity.SupportFragmentManager.FindFragmentByTag(ColumnNameChanged);
            if (prev == null)
            {
                var transaction = ObraVexApplication.CurrentActivity.SupportFragmentManager.BeginTransaction();
                UIFieldPickerFragment dialog = new UIFieldPickerFragment(txtUIField,
                    "Select Date And Start Time", "dateandtimeintimesheet",
                    keyValue
                    , (confirmation, selection) =>
                {
                    if (confirmation == 1)
                    {
                        SetInitialValue(Convert.ToDateTime(selection));
                        if (NotifyDataModified != null) NotifyDataModified(ColumnNameChanged, keyValue);
                    }
                });

                dialog.Show(transaction, ColumnNameChanged);
            }
        }
    }
    /// <summary>
    /// Time-only variant. The dialog uses entry type "time" and the field shows just HH:mm, while
    /// keyValue still holds a full DateTime, date part included.
    /// </summary>
    public class myStartTimePicker : BaseChangeNotification
    {
        private DateTime keyValue;
        public myStartTimePicker(string label)
        {
            initialize(label);
        }
        public void SetInitialValue(DateTime key)
        {
            keyValue = key;
            txtUIField.Text = keyValue.ToString("HH:mm");
        }
        public override void SelectEntry()
        {
            var prev = ObraVexApplication.CurrentActivity.SupportFragmentManager.FindFragmentByTag(ColumnNameChanged);
            if (prev == null)
            {
                var transaction = ObraVexApplication.CurrentActivity.SupportFragmentManager.BeginTransaction();
                UIFieldPickerFragment dialog = new UIFieldPickerFragment(txtUIField, 
                    "Select Start Time", "time", keyValue
                    , (confirmation, selection) =>
                {
                    if (confirmation == 1)
                    {
                        SetInitialValue(Convert.ToDateTime(selection));
                        if (NotifyDataModified != null) NotifyDataModified(ColumnNameChanged, keyValue);
                    }
                });

                dialog.Show(transaction, ColumnNameChanged);
            }
        }
    }
    /// <summary>
    /// Free-text comments field. One dialog routine serves both the editable ("text") and read-only
    /// ("readonlytext") modes, and the prompt is built from mappedLabel.
    /// </summary>
    public class myCommentsPicker : BaseChangeNotification
    {
        string keyValue;
        public myCommentsPicker(string label)
        {
            initialize(label);
        }
        public void SetInitialValue(string key)
        {
            keyValue = key;
            txtUIField.Text = key;
        }
        public override void SelectEntry()
        {
            // The editable prompt is "Enter " followed by mappedLabel; read-only mode below uses
            // the bare label.
            SelectEntry("text", string.Format("Enter {0}", mappedLabel));
        }
        public override void SelectReadOnlyEntry()
        {
            SelectEntry("readonlytext", mappedLabel);
        }

        /// <summary>
        /// Shared by both modes; the entry type tells the dialog how to treat the text. A confirmed
        /// result (code 1) replaces keyValue and the field text before listeners are notified with
        /// the string.
        /// </summary>
        public void SelectEntry(string entryType, string prompt)
        {
            var prev = ObraVexApplication.CurrentActivity.SupportFragmentManager.FindFragmentByTag(ColumnNameChanged);
            if (prev == null)
            {
                var transaction = ObraVexApplication.CurrentActivity.SupportFragmentManager.BeginTransaction();
                UIFieldPickerFragment dialog = new UIFieldPickerFragment(txtUIField, 
                    prompt, entryType, keyValue
                    , (confirmation, selection) =>
                {
                    if (confirmation == 1)
                    {
                        SetInitialValue(Convert.ToString(selection));
                        if (NotifyDataModified != null) NotifyDataModified(ColumnNameChanged, keyValue);
                    }

                });

                dialog.Show(transaction, ColumnNameChanged);
            }
        }
    }
    /// <summary>
    /// Hours field, displayed through Timesheets.DecimalHoursToString and edited in a dialog of
    /// entry type "hours".
    /// </summary>
    public class myHoursPicker : BaseChangeNotification
    {
        private decimal keyValue;
        public myHoursPicker(string label)
        {
            initialize(label);
        }
        public void SetInitialValue(decimal key)
        {
            keyValue = key;
            txtUIField.Text = GarraLix.Services.Timesheets.DecimalHoursToString(keyValue);
        }
        public override void SelectEntry()
        {
            var prev = ObraVexApplication.CurrentActivity.SupportFragmentManager.FindFragmentByTag(ColumnNameChanged);
            if (prev == null)
            {
                var transaction = ObraVexApplication.CurrentActivity.SupportFragmentManager.BeginTransaction();
                UIFieldPickerFragment dialog = new UIFieldPickerFragment(txtUIField,
                    "Enter Decimal Hours", "hours", keyValue
                    , (confirmation, selection) =>
                {
                    if (confirmation == 1)
                    {
                        // A conversion failure resets the value to 0 instead of throwing.
                        // Listeners are still notified, so for unparseable input they receive 0.
                        try { SetInitialValue(Convert.ToDecimal(selection)); }
                        catch { SetInitialValue(Convert.ToDecimal(0)); };
                        if (NotifyDataModified != null) NotifyDataModified(ColumnNameChanged, keyValue);
                    }

                });

                dialog.Show(transaction, ColumnNameChanged);
            }
        }
    }
    /// <summary>
    /// Decimal field shown with DecimalHoursToString(value, "", 3). Like the analysis picker, it
    /// defers to the search controller when autoSearch is set.
    /// </summary>
    public class myDecimalPicker : BaseChangeNotification
    {
        private decimal keyValue;
        public myDecimalPicker(string label)
        {
            initialize(label);
        }
        public void SetInitialValue(decimal key)
        {
            keyValue = key;
            txtUIField.Text = GarraLix.Services.Timesheets.DecimalHoursToString(keyValue, "", 3);
        }
        /// <summary>
        /// Custom display overload. format is a composite format string with {0} as the value, so
        /// "{0:0.00}" turns 2.5 into "2.50" (the separator follows the current culture). A later
        /// confirmed edit reverts to the three-place display.
        /// </summary>
        public void SetInitialValue(decimal key, string format)
        {
            keyValue = key;
            txtUIField.Text = string.Format(format, key);
        }

        public override void SelectEntry()
        {
            if (autoSearch)
            {
                if (NotifyDataModified != null)
                {
                    if (string.IsNullOrEmpty(searchOption)) NotifyDataModified("searchcontroller", ColumnNameChanged);
                    else NotifyDataModified("searchcontroller", searchOption);
                }
            }
            else
            {

                var prev = ObraVexApplication.CurrentActivity.SupportFragmentManager.FindFragmentByTag(ColumnNameChanged);
                if (prev == null)
                {
                    var transaction = ObraVexApplication.CurrentActivity.SupportFragmentManager.BeginTransaction();
                    // Unlike the hours picker, this dialog receives the already formatted string
                    // rather than the decimal, so it opens with the same text the default display
                    // shows.
                    UIFieldPickerFragment dialog = new UIFieldPickerFragment(txtUIField,
                        "Enter Decimal Value", "decimal", GarraLix.Services.Timesheets.DecimalHoursToString(keyValue, "", 3)
                        , (confirmation, selection) =>
                        {
                            if (confirmation == 1)
                            {
                                try { SetInitialValue(Convert.ToDecimal(selection)); }
                                catch { SetInitialValue(Convert.ToDecimal(0)); };
                                if (NotifyDataModified != null) NotifyDataModified(ColumnNameChanged, keyValue);
                            }

                        });

                    dialog.Show(transaction, ColumnNameChanged);
                }
            }
        }
    }
    /// <summary>
    /// General text field. The entry type is "text", or "textlength" plus the maximum (maxLength 40
    /// gives "textlength40"), and is handed to the dialog.
    /// </summary>
    public class myTextPicker : BaseChangeNotification
    {
        private string keyValue;
        string entryType = "text";

        public myTextPicker(string label)
        {
            initialize(label);
        }
        public myTextPicker(string label, int maxLength)
        {
            entryType = string.Format("textlength{0}", maxLength);
            initialize(label);
        }

        public void SetInitialValue(string key)
        {
            keyValue = key;
            txtUIField.Text = key;
        }
        public override void SelectEntry()
        {
            SelectEntry(entryType, "Enter Text");
        }
        /// <summary>
        /// Read-only mode reuses the same dialog with the fixed prompt "Text".
        /// </summary>
        public override void SelectReadOnlyEntry()
        {
            SelectEntry("readonlytext", "Text");
        }
        public void SelectEntry(string entryType, string prompt)
        {
            var prev = ObraVexApplication.CurrentActivity.SupportFragmentManager.FindFragmentByTag(ColumnNameChanged);
            if (prev == null)
            {
                var transaction = ObraVexApplication.CurrentActivity.SupportFragmentManager.BeginTransaction();
                UIFieldPickerFragment dialog = new UIFieldPickerFragment(txtUIField,
                    prompt, entryType, keyValue
                    , (confirmation, selection) =>
                {
                    if (confirmation == 1)
                    {
                        SetInitialValue(Convert.ToString(selection));
                        if (NotifyDataModified != null) NotifyDataModified(ColumnNameChanged, keyValue);
                    }

                });

                dialog.Show(transaction, ColumnNameChanged);
            }

        }
    }

    /// <summary>
    /// Text field whose read-only tap opens nothing. Instead it raises NotifyOnSelect carrying the
    /// label it was built with, so the owner can react. In editable mode it behaves like
    /// myTextPicker.
    /// </summary>
    public class myNotifyOnSelectPicker : BaseChangeNotification
    {
        private string keyValue, function;
        string entryType = "text";

        public myNotifyOnSelectPicker(string label)
        {
            // The label is stored separately because it is the payload of the NotifyOnSelect
            // event.
            function = label;
            initialize(label);
        }
        public myNotifyOnSelectPicker(string label, int maxLength)
        {
            function = label;
            entryType = string.Format("textlength{0}", maxLength);
            initialize(label);
        }

        public void SetInitialValue(string key)
        {
            keyValue = key;
            txtUIField.Text = key;
        }
        public override void SelectEntry()
        {
            SelectEntry(entryType, "Enter Text");
        }
        public override void SelectReadOnlyEntry()
        {
            if (NotifyDataModified != null) NotifyDataModified("NotifyOnSelect", function);
        }
        public void SelectEntry(string entryType, string prompt)
        {
            var prev = ObraVexApplication.CurrentActivity.SupportFragmentManager.FindFragmentByTag(ColumnNameChanged);
            if (prev == null)
            {
                var transaction = ObraVexApplication.CurrentActivity.SupportFragmentManager.BeginTransaction();
                UIFieldPickerFragment dialog = new UIFieldPickerFragment(txtUIField,
                    prompt, entryType, keyValue
                    , (confirmation, selection) =>
                {
                    if (confirmation == 1)
                    {
                        SetInitialValue(Convert.ToString(selection));
                        if (NotifyDataModified != null) NotifyDataModified(ColumnNameChanged, keyValue);
                    }

                });

                dialog.Show(transaction, ColumnNameChanged);
            }

        }
    }
    public static class UIHelpers
    {
        /// <summary>
        /// With no current activity, the action runs at once on the calling thread. Otherwise it
        /// goes through RunOnUiThread, which runs it immediately when the caller is already on the
        /// UI thread and posts it otherwise.
        /// </summary>
        public static void EnsureInvokedOnMainThread(Action action)
        {
            if (ObraVexApplication.CurrentActivity == null) action();
            else ((Activity)ObraVexApplication.CurrentActivity).RunOnUiThread(() => { action(); });
        }
    }
    public class MessageDialog
    {
        /// <summary>
        /// Shows a one-button OK alert on the UI thread. Without a current activity the message is
        /// dropped silently. A null title becomes an empty title, and the OK handler only closes
        /// the dialog.
        /// </summary>
        public void Show(string message, string title = null)
        {
            if (ObraVexApplication.CurrentActivity == null) return;

            ((Activity)ObraVexApplication.CurrentActivity).RunOnUiThread(() =>
            {
                AlertDialog.Builder builder = new AlertDialog.Builder(ObraVexApplication.CurrentActivity);
                builder.SetMessage(message)
                               .SetTitle(title != null ? title : string.Empty)
                               .SetPositiveButton("OK", (c, args) => { });

                var dialog = builder.Create();
                // Touching outside the dialog does not close it.
                dialog.SetCanceledOnTouchOutside(false);
                dialog.Show();
            });
        }
        
        /// <summary>
        /// Receives 1 for the positive button, 0 for the negative and 2 for the neutral.
        /// </summary>
        public delegate void ConfirmationResponse(int buttonSelected);
        public void Confirmation(string message, string title, string buttons, ConfirmationResponse callback)
        {
            if (ObraVexApplication.CurrentActivity == null) return;
            ((Activity)ObraVexApplication.CurrentActivity).RunOnUiThread(() =>
            {
                // Trailing semicolons are stripped first so they add no empty names. For example,
                // "Save;Discard;Cancel;;" becomes three names: Save maps to 1, Discard to 0 and
                // Cancel to 2.
                while (buttons.Length > 0 && buttons.Substring(buttons.Length - 1, 1) == ";")
                    buttons = buttons.Substring(0, buttons.Length - 1);

                string[] btnnames = buttons.Split(";".ToCharArray());

                var builder = new AlertDialog.Builder(ObraVexApplication.CurrentActivity);
                builder.SetMessage(message).SetTitle(title != null ? title : string.Empty);

                builder.SetPositiveButton(btnnames[0], (sender, e) => { callback(1); });

                // With only one name, such as "OK", or an empty second name, a fixed "NO" button
                // answering 0 is added instead.
                if (btnnames.Length > 1 && btnnames[1].Length > 0)
                {
                    builder.SetNegativeButton(btnnames[1], (sender, e) => { callback(0); });

                    if (btnnames.Length > 2 && btnnames[1].Length > 0)
                        builder.SetNeutralButton(btnnames[2], (sender, e) => { callback(2); });
                }
                else
                    builder.SetNegativeButton("NO", (sender, e) => { callback(0); });


                var dialog = builder.Create();
                dialog.SetCanceledOnTouchOutside(false);
                dialog.Show();
            });
        }
    }
}
