/*
 * Wraps the country table returned by TimeLineEntry.CustomData for a picker, reading column 0 as
 * an integer key and column 1 as the title.
 */
using System;
using System.Data;
using static GarraLix.Services.Timesheets;

namespace GarraLix.ViewModels
{
    public class CountryPickerView
    {
        private DataTable pickerData;
      
        private int pickerKey;
        private int pickerDescription = 1;
        

        public CountryPickerView()
        {
            // A null result leaves the picker empty: Count is 0, GetTitle returns null and GetKey
            // returns -1.
            pickerData = TimeLineEntry.CustomData("EXPENSEMODULE", "COUNTRIES", "");
        }

        public string GetTitle(int RowIndex)
        {
            string result = null;

            if (pickerData != null && RowIndex < pickerData.Rows.Count)
            {
                result = pickerData.Rows[RowIndex][pickerDescription].ToString();
            }

            return result;

        }

        public int GetKey(int RowIndex)
        {
            int result = -1;

            if (pickerData != null && RowIndex < pickerData.Rows.Count)
            {
                // Throws when the key column holds a value that does not convert to an integer.
                result = Convert.ToInt32(pickerData.Rows[RowIndex][pickerKey]);
            }

            return result;
        }

        public int Count
        {
            get
            {
                int result = 0;
                if (pickerData != null)
                {
                    result = pickerData.Rows.Count;
                }

                return result;
            }
        }
    }
}
