/*
 * Loads one staff member's unapproved time entries of charge types 4 and 24 from the local SQL
 * store and lets a screen select, delete and approve them. The first constructor limits the
 * entries to one client and job within a date range. The second limits them to one timesheet day
 * across all clients within the range. The query runs lazily the first time Count or Total is
 * read. GetColumn, ToggleSelected, Selected and DeleteDataRow read the cached table directly, so
 * one of those two properties must be read before them. ApproveSelectedItems sends the selected
 * WIP ids to the server and, if the call succeeds, resyncs the current timesheet.
 */
using System;
using System.Data;

using GarraLix.Services;
using static GarraLix.Services.Timesheets;

namespace GarraLix.ViewModels
{
    public class ApproveNonTSCView
    {
        /// <summary>
        /// Cached result table. It stays null until a load returns exactly one table, and once set
        /// it is never reloaded.
        /// </summary>
        DataTable dt;
        DateTime startDate;
        DateTime endDate;
        int staffID;
        string jobID;
        string clientID;
        /// <summary>
        /// Only the second constructor sets this, and it chooses dayViewData over data in LoadData.
        /// </summary>
        bool dayView;
        DateTime currentDate;
        /// <summary>
        /// The positional parameters bind in order: staffID, startDate, endDate, clientID, jobID.
        /// Rows with status 20 (what a delete sets) and approved rows are excluded.
        /// SelectedForApproval starts at 0 on every row and holds the in-memory selection.
        /// </summary>
        string data = "select tt_WIPID,tt_StaffID,tt_Date,tt_TSDay,tt_ClientID,tt_JobID,tt_ChargeAcID,tt_StageID, "
                        +"tt_Rate,tt_Units,tt_Amount,tt_NonChargeable,tt_Detail,tt_RateType,tt_Approved,tt_ChargeTypeID, "
                        +"tt_Status,tt_CreatedOffline,tt_ModifiedOffline,tt_ParentWIPID,tt_PostingDate,tt_StateID, "
                        +"tt_CCImportID,tt_Submitted,tt_SubmittedByID,tt_WIPStatusID,tt_WIPLastStatusProcessedByID, "
                        +"tt_WIPStatusAssignedToID,tt_WIPRejectionID, Description as TaskDescription, "
                        + "0 as SelectedForApproval from PELNELINTimeTrans left join PELNELINChargeAccs on ChargeAcID = tt_ChargeAcID " 
                        + "where tt_StaffID = ? and tt_status <> 20 and tt_date between ? and ? and tt_clientID = ? and tt_jobID = ? and tt_ChargeTypeID in (4,24) " 
                        + "and tt_WIPID > 0 and tt_Approved <> 1 order by tt_TSDay, Description ";
        /// <summary>
        /// Binds staffID, startDate, endDate, then currentDate for tt_TSDay. It also joins the
        /// client and job names, matching a null client id as '0'.
        /// </summary>
        string dayViewData = "select tt_WIPID,tt_StaffID,tt_Date,tt_TSDay,tt_ClientID,tt_JobID,tt_ChargeAcID,tt_StageID, "
                        +"tt_Rate,tt_Units,tt_Amount,tt_NonChargeable,tt_Detail,tt_RateType,tt_Approved,tt_ChargeTypeID, "
                        +"tt_Status,tt_CreatedOffline,tt_ModifiedOffline,tt_ParentWIPID,tt_PostingDate,tt_StateID, "
                        +"tt_CCImportID,tt_Submitted,tt_SubmittedByID,tt_WIPStatusID,tt_WIPLastStatusProcessedByID, "
                        +"tt_WIPStatusAssignedToID,tt_WIPRejectionID, Description as TaskDescription, "
                        +"0 as SelectedForApproval ,cl_ClientName,job_JobName from PELNELINTimeTrans left join PELNELINChargeAccs on ChargeAcID = tt_ChargeAcID " 
                        +"left join PELNELINJobs on job_jobID = tt_jobID left join PELNELINClients on cl_clientID = ifnull(tt_ClientID,'0') "
                        +"where tt_StaffID = ? and tt_status <> 20 and tt_date between ? and ? and tt_TSDay = ? and tt_ChargeTypeID in (4,24) " 
                        + "and tt_WIPID > 0 and tt_Approved <> 1 order by cl_ClientName, job_JobName, Description ";
        /// <summary>
        /// A soft delete that marks the row rather than removing it. Because both loads skip status
        /// 20, the row vanishes on the next query. Approved rows are not matched, so for them the
        /// update affects zero rows.
        /// </summary>
        string deletePELNELINTimeTransStatus = "UPDATE PELNELINTimeTrans SET tt_ModifiedOffline = 3, tt_Status = 20 WHERE tt_WIPID = ? AND tt_Approved <> 1 ";
        string totalColumn = "tt_units";

        public ApproveNonTSCView(int StaffID, DateTime StartDate, DateTime EndDate, string ClientID, string JobID)
		{
            startDate = StartDate;
            endDate = EndDate;
            staffID = StaffID;
            jobID = JobID;
            clientID = ClientID;
		}

        public ApproveNonTSCView(int StaffID, DateTime StartDate, DateTime EndDate, DateTime CurrentDate)
        {
            startDate = StartDate;
            endDate = EndDate;
            staffID = StaffID;
            dayView = true;
            currentDate = CurrentDate;
        }

        /// <summary>
        /// If the dataset is null or does not hold exactly one table, dt stays null and the next
        /// Count or Total read tries again.
        /// </summary>
        private void LoadData()
        {
            if (dt == null)
            {
                DataSet ds;
                if (!dayView)
                {
                    ds = PELNELINLocalSQL.SelectDataSet(data, staffID, startDate, endDate, clientID, jobID);
                }
                else
                {
                    ds = PELNELINLocalSQL.SelectDataSet(dayViewData, staffID, startDate, endDate, currentDate);
                }

                if (ds != null && ds.Tables.Count == 1)
                {
                    dt = ds.Tables[0];

                    // Adjusts the status in memory only, without writing it back. Approved rows
                    // show as ApprovedSubmitted. Rows with status 0, a positive WIP id and no
                    // offline change show as SentToServer.
                    foreach (DataRow dr in dt.Rows)
                    {
                        try
                        {
                            if (Convert.ToInt32(dr["tt_Approved"]) == 1)
                            {
                                dr["tt_status"] = TimesheetStatusEnum.ApprovedSubmitted;
                            }
                            else if (Convert.ToInt32(dr["tt_status"]) == 0 && Convert.ToInt32(dr["tt_WIPID"]) > 0 && Convert.ToInt32(dr["tt_ModifiedOffline"]) == 0)
                            {
                                dr["tt_status"] = TimesheetStatusEnum.SentToServer;
                            }
                        }
                        catch { }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when the index is past the last row or the column does not exist.
        /// </summary>
        public object GetColumn(int Index, string Name)
        {
            object ret = null;
            if (Index < dt.Rows.Count && dt.Columns.Contains(Name))
            {
                ret = dt.Rows[Index][Name];
            }
            return ret;
        }

        /// <summary>
        /// Flips the row's flag between 0 and 1. Out-of-range indexes are ignored.
        /// </summary>
        public void ToggleSelected(int Index)
        {
            if (Index < dt.Rows.Count && dt.Columns.Contains("SelectedForApproval"))
            {
                if (Convert.ToInt32(dt.Rows[Index]["SelectedForApproval"]) == 0)
                {
                    dt.Rows[Index]["SelectedForApproval"] = 1;
                }
                else
                {
                    dt.Rows[Index]["SelectedForApproval"] = 0;
                }
            }
        }

        public bool Selected(int Index)
        {
            bool ret = false;
            if (Index < dt.Rows.Count && dt.Columns.Contains("SelectedForApproval"))
            {
                ret = (Convert.ToInt32(dt.Rows[Index]["SelectedForApproval"]) == 1);
            }
            return ret;
            
        }

        /// <summary>
        /// Returns the row whether or not the update worked. The row is deleted from the table only
        /// when exactly one database row changed. AcceptChanges then removes it from Rows, so every
        /// later index shifts down by one.
        /// </summary>
        public object DeleteDataRow(int Index)
        {
            object ret = null;
            if (Index < dt.Rows.Count)
            {
                ret = dt.Rows[Index];
                if (PELNELINLocalSQL.ExecuteNonQuery(deletePELNELINTimeTransStatus, dt.Rows[Index]["tt_WIPID"]) == 1)
                {
                    dt.Rows[Index]["tt_ModifiedOffline"] = 3;
                    dt.Rows[Index]["tt_Status"] = TimesheetStatusEnum.Deleted;
                    dt.Rows[Index].Delete();
                    dt.AcceptChanges();
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns "" without calling the server when nothing is selected. Otherwise it returns the
        /// approval call's result.
        /// </summary>
        public string ApproveSelectedItems()
        {
            string ret = "";

            string wips = "";

            if (dt != null && dt.Columns.Contains("SelectedForApproval"))
            {
                foreach (DataRow dr in dt.Rows)
                {
                    try
                    {
                        if (Convert.ToInt32(dr["SelectedForApproval"]) == 1)
                        {
                            // Appends one "-1;2;id;" line per selected row. For example, selected
                            // WIP ids 15 and 22 give "-1;2;15;\r\n-1;2;22;\r\n". A row whose
                            // values fail conversion is left out.
                            wips = string.Format("{0}-1;2;{1};\r\n", wips, Convert.ToInt32(dr["tt_WIPID"]));
                        }
                    }
                    catch { }
                }
            }

            if (wips != "")
            {
                ret = CurrentUser.TimesheetApproval("approveNonTSC", "0", wips);
                // An empty reply counts as success. Any other reply is returned to the caller and
                // no sync happens. The cached table is not reloaded in either case.
                if (ret == "")
                {
                    CurrentUser.TimesheetSync(CurrentUser.SelectedTimesheet);
                    // Raises the shared flag in Timesheets to report that the data has changed.
                    Timesheets.DataUpdated = true;
                }
            }

            return ret;
        }

        /// <summary>
        /// Does not trigger a load, so it is 0 while dt is null.
        /// </summary>
        public int SelectedCount
        {
            get
            {
                int count = 0;
                if (dt != null && dt.Columns.Contains("SelectedForApproval"))
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        try
                        {
                            if (Convert.ToInt32(dr["SelectedForApproval"]) == 1)
                            {
                                count += 1;
                            }
                        }
                        catch { }
                    }
                }
                return count;
            }
        }

        /// <summary>
        /// The first read runs the query. It returns 0 if the load produced no table.
        /// </summary>
        public int Count
        {
            get
            {
                int ret = 0;
                if (dt == null)
                {
                    LoadData();
                }
                if (dt != null)
                {
                    ret = dt.Rows.Count;
                }
                return ret;
            }
        }

        /// <summary>
        /// Also loads on first read. It adds up tt_units and skips values that cannot convert to
        /// decimal, so units 1.5, DBNull and 2.25 total 3.75.
        /// </summary>
        public decimal Total
        {
            get
            {
                decimal ret = 0;
                if (dt == null)
                {
                    LoadData();
                }
                if (dt != null)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        try
                        {
                            decimal value = Convert.ToDecimal(dr[totalColumn]);
                            ret += value;
                        }
                        catch { }
                    }
                }
                return ret;
            }
        }
    }
}
