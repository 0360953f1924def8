using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

using BelreTor.Helpers;
using GarraLix.Services;

namespace BelreTor.Fragments
{
    /// <summary>
    /// Entry dialog for one field value: the value is typed into text_ValueField. OK calls
    /// callback(1, value) with a DateTime for the date and time types, a decimal for "hours" and
    /// the text for the others; Cancel calls callback(0, initialValue). entryType is one of
    /// "dateintimesheet", "date", "dateandtimeintimesheet", "time", "hours", "decimal", "text",
    /// "readonlytext" (shown only, Close calls callback(0, initialValue)) or "textlength{N}"
    /// (the text is cut to N characters).
    /// </summary>
    public class UIFieldPickerFragment : Android.Support.V4.App.DialogFragment
    {
        public delegate void ConfirmationResponse(int confirmation, object selection);
        ConfirmationResponse callback;

        TextView field;
        string prompt;
        string entryType;
        object initialValue;
        EditText valueField;

        /// <summary>
        /// The field is the row's value text; it is shown when initialValue is null.
        /// </summary>
        public UIFieldPickerFragment(TextView Field, string Prompt, string EntryType, object InitialValue, ConfirmationResponse myCallback)
        {
            field = Field;
            prompt = Prompt;
            entryType = EntryType;
            initialValue = InitialValue;
            callback = myCallback;
        }

        public override Android.App.Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(ObraVexApplication.CurrentActivity);
            builder.SetTitle(prompt ?? string.Empty);

            View entryView = ObraVexApplication.CurrentActivity.LayoutInflater.Inflate(Resource.Layout.GeneralEntryView, null);
            valueField = entryView.FindViewById<EditText>(Resource.Id.text_ValueField);
            valueField.Text = InitialText();
            builder.SetView(entryView);

            if (entryType == "readonlytext")
            {
                valueField.Enabled = false;
                builder.SetPositiveButton("Close", delegate(object sender, DialogClickEventArgs e)
                {
                    callback(0, initialValue);
                });
            }
            else
            {
                builder.SetPositiveButton("OK", delegate(object sender, DialogClickEventArgs e)
                {
                    object value = EnteredValue(valueField.Text ?? "");
                    if (value == null)
                    {
                        new MessageDialog().Show(string.Format("\"{0}\" is not a valid entry", valueField.Text), prompt);
                        callback(0, initialValue);
                    }
                    else
                        callback(1, value);
                });
                builder.SetNegativeButton("Cancel", delegate(object sender, DialogClickEventArgs e)
                {
                    callback(0, initialValue);
                });
            }

            return builder.Create();
        }

        /// <summary>
        /// Dates show as yyyy-MM-dd, times as HH:mm and hours in the user's time entry style.
        /// </summary>
        string InitialText()
        {
            if (initialValue == null)
                return field == null ? "" : field.Text;

            switch (entryType)
            {
                case "dateintimesheet":
                case "date":
                    return Convert.ToDateTime(initialValue).ToString("yyyy-MM-dd");
                case "dateandtimeintimesheet":
                    return Convert.ToDateTime(initialValue).ToString("yyyy-MM-dd HH:mm");
                case "time":
                    return Convert.ToDateTime(initialValue).ToString("HH:mm");
                case "hours":
                    return Timesheets.DecimalHoursToString(initialValue);
                default:
                    return Convert.ToString(initialValue);
            }
        }

        /// <summary>
        /// Returns null when the text is not a valid value of the entry type. A time keeps the
        /// date of the initial value; the "intimesheet" dates must lie in the selected timesheet
        /// period.
        /// </summary>
        object EnteredValue(string text)
        {
            DateTime date;
            TimeSpan time;

            switch (entryType)
            {
                case "dateintimesheet":
                case "date":
                case "dateandtimeintimesheet":
                    if (!DateTime.TryParse(text, out date))
                        return null;
                    if (entryType != "dateandtimeintimesheet")
                        date = date.Date;
                    if (entryType != "date" && (date.Date < Timesheets.CurrentUser.SelectedTimesheetStartDate.Date || date.Date > Timesheets.CurrentUser.SelectedTimesheetEndDate.Date))
                        return null;
                    return date;
                case "time":
                    if (!TimeSpan.TryParse(text, out time) || time < TimeSpan.Zero || time.Days > 0)
                        return null;
                    return Convert.ToDateTime(initialValue).Date.Add(time);
                case "hours":
                    try { return Timesheets.StringToDecimalHours(text); }
                    catch { return null; }
                default:
                    int maxLength;
                    if (entryType.StartsWith("textlength") && int.TryParse(entryType.Substring(10), out maxLength) && text.Length > maxLength)
                        return text.Substring(0, maxLength);
                    return text;
            }
        }
    }
}
