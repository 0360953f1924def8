/*
 * Fetches from the server the staff who can approve a set of expense entries, optionally narrowed
 * by a search text, and exposes them by row position for a picker. Both constructors call the same
 * procedure with approve level 1 and the user's approval status for that level. They differ only
 * in the Where argument.
 */
using System;
using System.Data;
using GarraLix.Services;
using static GarraLix.Services.Timesheets;

namespace GarraLix.ViewModels
{
    public class ExpApproverView
    {
        private DataTable pickerData;
        private int pickerKey;
        private int pickerDescription = 1;

        public ExpApproverView(string WIPIDList)
        {
            DataSet ds = null;

            // The unfiltered list passes a single space as the Where argument.
            ds = Timesheets.PELNELINServerSQL.SelectDataSet(@"tsp_PELNELIN_EXP_Approvers ?@LoginStaffID@?@StaffID@?@ApproveLevel@?@ExpenseStatusID@?@Where@?@WIPIDList@ "
                                                            , CurrentUser.LoginStaffID, CurrentUser.TSStaffID, 1, CurrentUser.CanadianApprovalStatus(1), " ", WIPIDList);
         
            // An empty reply leaves pickerData null, so Count is 0 and the lookups return null or
            // -1.
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                pickerData = ds.Tables[0];
            }
        }

        public ExpApproverView(string WIPIDList, string filter)
        {
            // Single quotes are doubled before the text goes into the LIKE patterns, so O'Neil
            // becomes O''Neil. A null filter becomes empty, which gives '%%' on all three columns.
            string wh = string.Format(" (StaffRef like '%{0}%' or Forename like '%{0}%' or Surname like '%{0}%') "
                                    , (filter ?? string.Empty).Replace("'", "''"));

            DataSet ds = null;            

            ds = Timesheets.PELNELINServerSQL.SelectDataSet(@"tsp_PELNELIN_EXP_Approvers ?@LoginStaffID@?@StaffID@?@ApproveLevel@?@ExpenseStatusID@?@Where@?@WIPIDList@ "
                                                            , CurrentUser.LoginStaffID, CurrentUser.TSStaffID, 1, CurrentUser.CanadianApprovalStatus(1),wh, WIPIDList);
         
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

        /// <summary>
        /// Unlike GetTitle and GetKey, this also checks that the column exists. It returns null for
        /// an unknown column, a row past the end or an empty list.
        /// </summary>
        public object GetColumn(int Index, string Name)
        {
            object result = null;

            if (pickerData != null && Index < pickerData.Rows.Count && pickerData.Columns.Contains(Name))
            {
               result = pickerData.Rows[Index][Name];
            }

            return result;
        }

    }
}
