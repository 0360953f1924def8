/*
 * Supplies rate choices to a picker, with column 0 as the integer key and column 1 as the title.
 * The parameterless constructor loads the employee's rates for the selected timesheet's date
 * range, while the job constructor replaces them with the rates valid for a job and charge
 * account. Lookups past the end give null or -1.
 */
using System;
using System.Data;
using GarraLix.Services;

namespace GarraLix.ViewModels
{
    public class RatePickerView
    {
        DataTable pickerData;
        int pickerKey = 0;
        int pickerDescription = 1;

        public RatePickerView()
        {
            LoadRates();
        }

        /// <summary>
        /// Non-numeric IDs count as 0; a negative job or account leaves pickerData null, so Count
        /// is 0 and every lookup misses.
        /// </summary>
        public RatePickerView(string JobID, string ChargeAcID, bool LocalAccess)
        {
            int job = 0;
            int ca = 0;
            try
            {
                job = Convert.ToInt32(JobID);
            }
            catch
            {
                job = 0;
            }
            try
            {
                ca = Convert.ToInt32(ChargeAcID);
            }
            catch
            {
                ca = 0;
            }
            if (job >= 0 && ca >= 0)
            {
                LoadRates();
                // The job-specific list replaces the employee list loaded just before.
                pickerData = Timesheets.CurrentUser.GetValidRatesForJob(job, ca, LocalAccess);
            }
        }

        /// <summary>
        /// Loads only while pickerData is null, so a second call keeps the list already held.
        /// </summary>
        void LoadRates()
        {
            if (pickerData == null)
            {
                pickerData = Timesheets.CurrentUser.LoadEmployeeRates(Timesheets.CurrentUser.SelectedTimesheetStartDate, Timesheets.CurrentUser.SelectedTimesheetEndDate);
            }
        }

        public string GetTitle(int RowIndex)
        {
            string retval = null;
            if (pickerData != null && RowIndex < pickerData.Rows.Count)
            {
                retval = pickerData.Rows[RowIndex][pickerDescription].ToString();
            }
            return retval;
        }
        public int GetKey(int RowIndex)
        {
            int retval = -1;
            if (pickerData != null && RowIndex < pickerData.Rows.Count)
            {
                retval = Convert.ToInt32(pickerData.Rows[RowIndex][pickerKey]);
            }
            return retval;
        }

        public int Count
        {
            get
            {
                int retval = 0;
                if (pickerData != null)
                {
                    retval = pickerData.Rows.Count;
                }
                return retval;
            }
        }
    }
}
