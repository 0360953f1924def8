/*
 * Exposes the expense module's province list, read once at construction, as picker rows whose
 * column 0 is the integer key and column 1 the display title. Lookups past the end give null or
 * -1, and a null list gives Count 0.
 */
using System;
using System.Data;
using GarraLix.Services;

namespace GarraLix.ViewModels
{
    public class ProvincePickerView
    {
        DataTable pickerData;
        int pickerKey = 0;
        int pickerDescription = 1;

        /// <summary>
        /// Timesheets.TimeLineEntry must already exist when this runs; NewEntryView.SaveData
        /// creates it on a save if it is missing.
        /// </summary>
        public ProvincePickerView()
        {
            // load the expense province list
            pickerData = Timesheets.TimeLineEntry.CustomData("EXPENSEMODULE", "PROVINCE", "");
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
