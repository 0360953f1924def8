/*
 * Shows an AlertDialog with a single-choice list of timesheet periods from TimesheetWeeksAdapter,
 * with Done and Cancel buttons built from a semicolon-separated label string. The selected row
 * index is tracked in currentItemSelected as the user taps, and Done turns it into a timesheet key
 * through the adapter's model. Only the start and end dates survive recreation, through the
 * saved-state bundle.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Support.V4.App;

using GarraLix;
using BelreTor.Fragments;
using GarraLix.ViewModels;

namespace BelreTor.Fragments
{
    /// <summary>
    /// Single-choice dialog for picking a timesheet week. The row containing startDate starts
    /// preselected. Done writes the chosen key to the current user's SelectedTimesheet and calls
    /// callback(1). Cancel, or closing the dialog without a button, calls callback(0).
    /// </summary>
    public class PickTimesheetWeekFragment : Android.Support.V4.App.DialogFragment
    {
        /// <summary>
        /// Receives 1 for Done, 0 for Cancel or a cancelled dialog, and 2 for a neutral button when
        /// one is present.
        /// </summary>
        public delegate void ConfirmationResponse(int buttonSelected);
        /// <summary>
        /// Not saved in the bundle, so after recreation through the parameterless constructor it is
        /// null; every call uses ?.Invoke, so a null callback is skipped.
        /// </summary>
        ConfirmationResponse callback;

        /// <summary>
        /// -1 means no row is chosen; Done then leaves SelectedTimesheet unchanged but still
        /// reports 1.
        /// </summary>
        int currentItemSelected = -1;
        string title;
        DateTime startDate;
        DateTime endDate;
        TimesheetWeeksAdapter timesheetWeeksAdapter;


        public PickTimesheetWeekFragment(DateTime start, DateTime end, ConfirmationResponse myCallback)
        {
            startDate = start;
            endDate = end;
            callback = myCallback;
        }

        /// <summary>
        /// Used when Android recreates the fragment; the dates are then restored in OnCreate.
        /// </summary>
        public PickTimesheetWeekFragment()
        {
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            if (savedInstanceState != null && savedInstanceState.ContainsKey("startDate"))
            {
                // ToBinary and FromBinary round-trip the DateTime including its Kind; both dates
                // are read only when the start key is present, since OnSaveInstanceState writes
                // them together.
                startDate = DateTime.FromBinary(savedInstanceState.GetLong("startDate"));
                endDate = DateTime.FromBinary(savedInstanceState.GetLong("endDate"));
            }
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            outState.PutLong("startDate", startDate.ToBinary());
            outState.PutLong("endDate", endDate.ToBinary());
        }

        public override void OnCancel(IDialogInterface dialog)
        {
            base.OnCancel(dialog);
            callback?.Invoke(0);
        }

        public override Android.App.Dialog OnCreateDialog(Bundle savedInstanceState)
        {

            string ButtonsString = "Done;Cancel;";
            title = "Select Timesheet Period";

            // The dialog is built on ObraVexApplication.CurrentActivity rather than on this
            // fragment's Activity.
            Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(ObraVexApplication.CurrentActivity);
            builder.SetTitle(title ?? string.Empty);

            // Trailing semicolons are trimmed first: "Done;Cancel;" becomes "Done;Cancel" and
            // splits into two labels, where splitting the untrimmed string would add an empty
            // third entry.
            while (ButtonsString.Length > 0 && ButtonsString.Substring(ButtonsString.Length - 1, 1) == ";")
                ButtonsString = ButtonsString.Substring(0, ButtonsString.Length - 1);

            string[] arr = ButtonsString.Split(';');

            // Done writes the chosen row's key, converted to an int, before calling back with 1.
            builder.SetPositiveButton(arr[0], delegate(object sender, DialogClickEventArgs e)
            {
                if (currentItemSelected >= 0)
                {
                    GarraLix.Services.Timesheets.CurrentUser.SelectedTimesheet = Convert.ToInt32(timesheetWeeksAdapter.dtModel.GetKey(currentItemSelected));
                }
                callback?.Invoke(1);
            });
             
            if (arr.Length > 1 && arr[1].Length > 0)
            {
                builder.SetNegativeButton(arr[1], delegate(object sender, DialogClickEventArgs e)
                {
                    callback?.Invoke(0);
                });

                if (arr.Length > 2 && arr[1].Length > 0)
                {
                    builder.SetNeutralButton(arr[2], delegate(object sender, DialogClickEventArgs e)
                    {
                        callback?.Invoke(2);
                    });
                }
            }
            else
            {
                
                builder.SetNegativeButton("NO", delegate(object sender, DialogClickEventArgs e)
                {
                    callback?.Invoke(0);
                });

            }
        

            string[] items = null;


            timesheetWeeksAdapter = new TimesheetWeeksAdapter(ObraVexApplication.CurrentActivity, items);
            // The row containing startDate is preselected; SetSingleChoiceItems treats -1 as no
            // checked row.
            currentItemSelected = timesheetWeeksAdapter.dtModel.GetRowindexContainingDate(startDate);

            builder.SetSingleChoiceItems(timesheetWeeksAdapter, currentItemSelected, delegate(object o, DialogClickEventArgs e)
            {
                // e.Which is the tapped row's position; the choice is only recorded here and
                // applied when Done is pressed.
                currentItemSelected = e.Which;
            });

            builder.ItemSelected += new EventHandler<Android.Widget.AdapterView.ItemSelectedEventArgs>(builder_ItemSelected);

            return builder.Create();
        }

        void builder_ItemSelected(object sender, Android.Widget.AdapterView.ItemSelectedEventArgs e)
        {
        }
         
        void OnItemClick(object sender, Android.Widget.AdapterView.ItemClickEventArgs e)
        {
        }
        
    
    }
}
