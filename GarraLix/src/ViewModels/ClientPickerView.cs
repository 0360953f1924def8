/*
 * Loads the local client list once, at construction, and serves each row's title and integer key
 * by position for a picker.
 */
using System;
using System.Data;
using GarraLix.Services;

namespace GarraLix.ViewModels
{
    public class ClientPickerView
    {
        /// <summary>
        /// Stays null when the query returns no rows, which makes Count 0, GetTitle null and GetKey
        /// -1.
        /// </summary>
        private DataTable pickerData;
      
        /// <summary>
        /// Column 0 is cl_ClientID and column 1 is cl_ClientName, matching the select order.
        /// </summary>
        private int pickerKey;
        private int pickerDescription = 1;
        

        public ClientPickerView()
        {
            // Leaves out client ID 0 and suspended clients, treats a null flag as not suspended,
            // and sorts by name.
            DataSet ds = Timesheets.PELNELINLocalSQL.SelectDataSet("select cl_ClientID ,cl_ClientName from PELNELINClients where cl_ClientID <> 0 AND ifnull(cl_suspended,0) = 0 order by cl_ClientName");
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                pickerData = ds.Tables[0];
            }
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
