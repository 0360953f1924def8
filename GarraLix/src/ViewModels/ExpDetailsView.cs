/*
 * Loads one staff member's expense entries from the local database into a DataTable and presents
 * them to a list grouped by stage. The constructor stores the filters and the mode, and the first
 * read of Count, Total, SectionTitles, SectionCount or RowsInSection runs LoadData. LoadData picks
 * one of eight queries and builds the '^'-separated stage titles. The toggle methods change the
 * loaded table in memory only. SubmitSelectedItems and ApproveSelectedItems send those flags to
 * the local database or the server, DeleteDataRow marks one entry deleted, and each then syncs the
 * timesheet; index-based members use dt directly, so a loading member must be read first.
 */
using System;
using System.Linq;
using System.Data;
using static GarraLix.Services.Timesheets;
using GarraLix.Interfaces;
using GarraLix.Services;

    namespace GarraLix.ViewModels
    {
        /// <summary>
        /// Caches one query result per instance. Section, row and total members all read the same
        /// DataTable, so row indexes stay consistent between calls until DeleteDataRow removes a
        /// row.
        /// </summary>
        public class ExpDetailsView
        {
            /// <summary>
            /// Null until LoadData succeeds. After that it is never reloaded, so later database
            /// changes appear only in a new instance.
            /// </summary>
            private DataTable dt;
            private DateTime startDate;
            private DateTime endDate;
            private int staffID;
            /// <summary>
            /// clientID is matched with SQL LIKE against the client column, with null read as '0',
            /// so it acts as a pattern. jobID applies only to charge type 25 rows and chargeAcID
            /// only to charge type 5 rows.
            /// </summary>
            private string jobID , clientID , chargeAcID;

            /// <summary>
            /// Gets a value in the constructor that decides whether totalColumn switches to
            /// GrossAmount.
            /// </summary>
            private int expenseAmountsToShow;
            /// <summary>
            /// True selects the queries that require ClaimPeriodID to be null or 0 in place of a
            /// date window.
            /// </summary>
            private bool claimPeriods;
            /// <summary>
            /// Mode selector used by LoadData: 1 loads rows for submitting or recalling, 2 loads
            /// unapproved rows, and any other value loads the general list, which also covers a
            /// date range.
            /// </summary>
            private int expenseSubmitApprove;
            /// <summary>
            /// In submit mode (expenseSubmitApprove 1), 2 loads approved rows, and other values are
            /// matched against tt_Submitted (null read as 0). SubmitSelectedItems,
            /// SubmittedWipidList and SubmittedCount treat 0 as submitting and 1 as recalling.
            /// </summary>
            private int submitType;

            public int SubmitType
            {
                get
                {
                    return submitType;
                }
            }
                      

            /// <summary>
            /// General list without claim periods. Its six parameters are staffID, startDate,
            /// endDate, clientID, jobID and chargeAcID. Unapproved rows appear whatever their date,
            /// while approved rows appear only when tt_Date is in the range. tsx_value is units
            /// times rate, with null read as 0. Ordering by tt_StageID first keeps rows of the same
            /// stage together, which the section members rely on.
            /// </summary>
            string dataNoClaimPeriods =
            "select tt_WIPID,tt_StaffID,tt_Date,tt_TSDay,ifnull(tt_ClientID,'0') as [tt_ClientID],tt_JobID,tt_ChargeAcID," +
            "ifnull(tt_StageID,0) as tt_StageID, tt_Rate,tt_Units,tt_Amount,tt_NonChargeable,tt_Detail,tt_RateType,tt_Approved,tt_ChargeTypeID, " +
            "tt_Status,tt_CreatedOffline,tt_ModifiedOffline,tt_ParentWIPID,tt_PostingDate,tt_StateID, tt_CCImportID,tt_Submitted," +
            "tt_SubmittedByID,tt_WIPStatusID,tt_WIPLastStatusProcessedByID, tt_WIPStatusAssignedToID,tt_WIPRejectionID, " +
            "Description as TaskDescription " +
            ",(select ExpenseDesc from PELNELINExpenses x1 where x1.ExpenseID = astwipexpenses.ExpenseID) as ExpenseDesc " +
            ",ifnull((tt_units * tt_rate),0) as tsx_value,ifnull(GrossAmount,0) as GrossAmount, ifnull(ReceiptFile,'') as ReceiptFile " +
            "from PELNELINTimeTrans join astwipexpenses on WIPID = tt_WIPID left join PELNELINChargeAccs on ChargeAcID = tt_ChargeAcID " +
            "where tt_StaffID = ? and tt_status <> 20 and (ifnull(tt_approved,0) = 0 or tt_date between ? and ?) and " +
            "((tt_ChargeTypeID = 25 and ifnull(tt_clientID,'0') like ? and tt_jobID = ?) or (tt_ChargeTypeID = 5 and tt_ChargeAcID = ?)) " +
            "order by tt_StageID, tt_TSDay, Description ";

            /// <summary>
            /// Same columns and ordering as the general list, but with a ClaimPeriodID filter in
            /// place of the approval and date condition. It takes four parameters: staffID,
            /// clientID, jobID and chargeAcID.
            /// </summary>
            string dataWithClaimPeriods =
            "select tt_WIPID,tt_StaffID,tt_Date,tt_TSDay,ifnull(tt_ClientID,'0') as [tt_ClientID],tt_JobID,tt_ChargeAcID," +
            "ifnull(tt_StageID,0) as tt_StageID, tt_Rate,tt_Units,tt_Amount,tt_NonChargeable,tt_Detail,tt_RateType,tt_Approved,tt_ChargeTypeID, " +
            "tt_Status,tt_CreatedOffline,tt_ModifiedOffline,tt_ParentWIPID,tt_PostingDate,tt_StateID, tt_CCImportID,tt_Submitted," +
            "tt_SubmittedByID,tt_WIPStatusID,tt_WIPLastStatusProcessedByID, tt_WIPStatusAssignedToID,tt_WIPRejectionID, " +
            "Description as TaskDescription " +
            ",(select ExpenseDesc from PELNELINExpenses x1 where x1.ExpenseID = astwipexpenses.ExpenseID) as ExpenseDesc " +
            ",ifnull((tt_units * tt_rate),0) as tsx_value,ifnull(GrossAmount,0) as GrossAmount, ifnull(ReceiptFile,'') as ReceiptFile " +
            "from PELNELINTimeTrans join astwipexpenses on WIPID = tt_WIPID left join PELNELINChargeAccs on ChargeAcID = tt_ChargeAcID " +
            "where tt_StaffID = ? and tt_status <> 20 and ifnull(ClaimPeriodID,0) = 0 and " +
            "((tt_ChargeTypeID = 25 and ifnull(tt_clientID,'0') like ? and tt_jobID = ?) or (tt_ChargeTypeID = 5 and tt_ChargeAcID = ?)) " +
            "order by tt_StageID, tt_TSDay, Description ";


            /// <summary>
            /// Unapproved rows only, limited to entries that have a positive tt_WIPID and
            /// tt_ModifiedOffline 0. Rows created or changed offline are left out.
            /// </summary>
            string unapprovedDataNoClaimPeriods =
            "select tt_WIPID,tt_StaffID,tt_Date,tt_TSDay,ifnull(tt_ClientID,'0') as [tt_ClientID],tt_JobID,tt_ChargeAcID," + 
            "ifnull(tt_StageID,0) as tt_StageID, tt_Rate,tt_Units,tt_Amount,tt_NonChargeable,tt_Detail,tt_RateType,tt_Approved,tt_ChargeTypeID, " +
            "tt_Status,tt_CreatedOffline,tt_ModifiedOffline,tt_ParentWIPID,tt_PostingDate,tt_StateID, tt_CCImportID,tt_Submitted," +
            "tt_SubmittedByID,tt_WIPStatusID,tt_WIPLastStatusProcessedByID, tt_WIPStatusAssignedToID,tt_WIPRejectionID, " +
            "Description as TaskDescription " +
            ",(select ExpenseDesc from PELNELINExpenses x1 where x1.ExpenseID = astwipexpenses.ExpenseID) as ExpenseDesc " +
            ",ifnull((tt_units * tt_rate),0) as tsx_value,ifnull(GrossAmount,0) as GrossAmount, ifnull(ReceiptFile,'') as ReceiptFile " +
            "from PELNELINTimeTrans join astwipexpenses on WIPID = tt_WIPID left join PELNELINChargeAccs on ChargeAcID = tt_ChargeAcID " +
            "where tt_StaffID = ? and tt_status <> 20 and ifnull(tt_approved,0) = 0 and tt_WIPID > 0 and tt_ModifiedOffline = 0 and " +
            "((tt_ChargeTypeID = 25 and ifnull(tt_clientID,'0') like ? and tt_jobID = ?) or (tt_ChargeTypeID = 5 and tt_ChargeAcID = ?)) " +
            "order by tt_StageID, tt_TSDay, Description ";

            /// <summary>
            /// Unapproved-only query with the extra condition that ClaimPeriodID is null or 0. Its
            /// four parameters are the same as in the claim-free version.
            /// </summary>
            string unapprovedDataWithClaimPeriods =
            "select tt_WIPID,tt_StaffID,tt_Date,tt_TSDay,ifnull(tt_ClientID,'0') as [tt_ClientID],tt_JobID,tt_ChargeAcID," +
            "ifnull(tt_StageID,0) as tt_StageID, tt_Rate,tt_Units,tt_Amount,tt_NonChargeable,tt_Detail,tt_RateType,tt_Approved,tt_ChargeTypeID, " +
            "tt_Status,tt_CreatedOffline,tt_ModifiedOffline,tt_ParentWIPID,tt_PostingDate,tt_StateID, tt_CCImportID,tt_Submitted," +
            "tt_SubmittedByID,tt_WIPStatusID,tt_WIPLastStatusProcessedByID, tt_WIPStatusAssignedToID,tt_WIPRejectionID, " +
            "Description as TaskDescription " +
            ",(select ExpenseDesc from PELNELINExpenses x1 where x1.ExpenseID = astwipexpenses.ExpenseID) as ExpenseDesc " +
            ",ifnull((tt_units * tt_rate),0) as tsx_value,ifnull(GrossAmount,0) as GrossAmount, ifnull(ReceiptFile,'') as ReceiptFile " +
            "from PELNELINTimeTrans join astwipexpenses on WIPID = tt_WIPID left join PELNELINChargeAccs on ChargeAcID = tt_ChargeAcID " +
            "where tt_StaffID = ? and tt_status <> 20 and ifnull(ClaimPeriodID,0) = 0 and ifnull(tt_approved,0) = 0 and tt_WIPID > 0 and tt_ModifiedOffline = 0 and " +
            "((tt_ChargeTypeID = 25 and ifnull(tt_clientID,'0') like ? and tt_jobID = ?) or (tt_ChargeTypeID = 5 and tt_ChargeAcID = ?)) " +
            "order by tt_StageID, tt_TSDay, Description ";


            /// <summary>
            /// Adds a fifth parameter compared with tt_Submitted, null read as 0. LoadData passes
            /// submitType there, so submitType 0 lists unsubmitted rows and submitType 1 lists
            /// submitted ones.
            /// </summary>
            string unapprovedSubmitDataNoClaimPeriods =
            "select tt_WIPID,tt_StaffID,tt_Date,tt_TSDay,ifnull(tt_ClientID,'0') as [tt_ClientID],tt_JobID,tt_ChargeAcID," +
            "ifnull(tt_StageID,0) as tt_StageID, tt_Rate,tt_Units,tt_Amount,tt_NonChargeable,tt_Detail,tt_RateType,tt_Approved,tt_ChargeTypeID, " +
            "tt_Status,tt_CreatedOffline,tt_ModifiedOffline,tt_ParentWIPID,tt_PostingDate,tt_StateID, tt_CCImportID,tt_Submitted," +
            "tt_SubmittedByID,tt_WIPStatusID,tt_WIPLastStatusProcessedByID, tt_WIPStatusAssignedToID,tt_WIPRejectionID, " +
            "Description as TaskDescription " +
            ",(select ExpenseDesc from PELNELINExpenses x1 where x1.ExpenseID = astwipexpenses.ExpenseID) as ExpenseDesc " +
            ",ifnull((tt_units * tt_rate),0) as tsx_value,ifnull(GrossAmount,0) as GrossAmount, ifnull(ReceiptFile,'') as ReceiptFile " +
            "from PELNELINTimeTrans join astwipexpenses on WIPID = tt_WIPID left join PELNELINChargeAccs on ChargeAcID = tt_ChargeAcID " +
            "where tt_StaffID = ? and tt_status <> 20 and ifnull(tt_approved,0) = 0 and tt_WIPID > 0 and tt_ModifiedOffline = 0 and " +
            "((tt_ChargeTypeID = 25 and ifnull(tt_clientID,'0') like ? and tt_jobID = ?) or (tt_ChargeTypeID = 5 and tt_ChargeAcID = ?)) " +
            "and ifnull(tt_Submitted,0) = ? order by tt_StageID, tt_TSDay, Description ";

            /// <summary>
            /// Submit-mode query with the ClaimPeriodID condition added. Its five parameters are in
            /// the same order as the claim-free version.
            /// </summary>
            string unapprovedSubmitDataWithClaimPeriods =
            "select tt_WIPID,tt_StaffID,tt_Date,tt_TSDay,ifnull(tt_ClientID,'0') as [tt_ClientID],tt_JobID,tt_ChargeAcID," +
            "ifnull(tt_StageID,0) as tt_StageID, tt_Rate,tt_Units,tt_Amount,tt_NonChargeable,tt_Detail,tt_RateType,tt_Approved,tt_ChargeTypeID, " +
            "tt_Status,tt_CreatedOffline,tt_ModifiedOffline,tt_ParentWIPID,tt_PostingDate,tt_StateID, tt_CCImportID,tt_Submitted," +
            "tt_SubmittedByID,tt_WIPStatusID,tt_WIPLastStatusProcessedByID, tt_WIPStatusAssignedToID,tt_WIPRejectionID, " +
            "Description as TaskDescription " +
            ",(select ExpenseDesc from PELNELINExpenses x1 where x1.ExpenseID = astwipexpenses.ExpenseID) as ExpenseDesc " +
            ",ifnull((tt_units * tt_rate),0) as tsx_value,ifnull(GrossAmount,0) as GrossAmount, ifnull(ReceiptFile,'') as ReceiptFile " +
            "from PELNELINTimeTrans join astwipexpenses on WIPID = tt_WIPID left join PELNELINChargeAccs on ChargeAcID = tt_ChargeAcID " +
            "where tt_StaffID = ? and tt_status <> 20 and ifnull(ClaimPeriodID,0) = 0 and ifnull(tt_approved,0) = 0 and tt_WIPID > 0 and tt_ModifiedOffline = 0 and " +
            "((tt_ChargeTypeID = 25 and ifnull(tt_clientID,'0') like ? and tt_jobID = ?) or (tt_ChargeTypeID = 5 and tt_ChargeAcID = ?)) " +
            "and ifnull(tt_Submitted,0) = ? order by tt_StageID, tt_TSDay, Description ";


            /// <summary>
            /// Approved rows only (tt_Approved 1), with the same positive WIPID and
            /// unmodified-offline conditions. LoadData uses it when submitType is 2.
            /// </summary>
            string approvedDataNoClaimPeriods =
            "select tt_WIPID,tt_StaffID,tt_Date,tt_TSDay,ifnull(tt_ClientID,'0') as [tt_ClientID],tt_JobID,tt_ChargeAcID," +
            "ifnull(tt_StageID,0) as tt_StageID, tt_Rate,tt_Units,tt_Amount,tt_NonChargeable,tt_Detail,tt_RateType,tt_Approved,tt_ChargeTypeID, " +
            "tt_Status,tt_CreatedOffline,tt_ModifiedOffline,tt_ParentWIPID,tt_PostingDate,tt_StateID, tt_CCImportID,tt_Submitted," +
            "tt_SubmittedByID,tt_WIPStatusID,tt_WIPLastStatusProcessedByID, tt_WIPStatusAssignedToID,tt_WIPRejectionID, " +
            "Description as TaskDescription " +
            ",(select ExpenseDesc from PELNELINExpenses x1 where x1.ExpenseID = astwipexpenses.ExpenseID) as ExpenseDesc " +
            ",ifnull((tt_units * tt_rate),0) as tsx_value,ifnull(GrossAmount,0) as GrossAmount, ifnull(ReceiptFile,'') as ReceiptFile " +
            "from PELNELINTimeTrans join astwipexpenses on WIPID = tt_WIPID left join PELNELINChargeAccs on ChargeAcID = tt_ChargeAcID " +
            "where tt_StaffID = ? and tt_status <> 20 and ifnull(tt_approved,0) = 1 and tt_WIPID > 0 and tt_ModifiedOffline = 0 and " +
            "((tt_ChargeTypeID = 25 and ifnull(tt_clientID,'0') like ? and tt_jobID = ?) or (tt_ChargeTypeID = 5 and tt_ChargeAcID = ?)) " +
            "order by tt_StageID, tt_TSDay, Description ";

            /// <summary>
            /// Approved-only query restricted to rows whose ClaimPeriodID is null or 0.
            /// </summary>
            string approvedDataWithClaimPeriods =
            "select tt_WIPID,tt_StaffID,tt_Date,tt_TSDay,ifnull(tt_ClientID,'0') as [tt_ClientID],tt_JobID,tt_ChargeAcID," +
            "ifnull(tt_StageID,0) as tt_StageID, tt_Rate,tt_Units,tt_Amount,tt_NonChargeable,tt_Detail,tt_RateType,tt_Approved,tt_ChargeTypeID, " +
            "tt_Status,tt_CreatedOffline,tt_ModifiedOffline,tt_ParentWIPID,tt_PostingDate,tt_StateID, tt_CCImportID,tt_Submitted," +
            "tt_SubmittedByID,tt_WIPStatusID,tt_WIPLastStatusProcessedByID, tt_WIPStatusAssignedToID,tt_WIPRejectionID, " +
            "Description as TaskDescription " +
            ",(select ExpenseDesc from PELNELINExpenses x1 where x1.ExpenseID = astwipexpenses.ExpenseID) as ExpenseDesc " +
            ",ifnull((tt_units * tt_rate),0) as tsx_value,ifnull(GrossAmount,0) as GrossAmount, ifnull(ReceiptFile,'') as ReceiptFile " +
            "from PELNELINTimeTrans join astwipexpenses on WIPID = tt_WIPID left join PELNELINChargeAccs on ChargeAcID = tt_ChargeAcID " +
            "where tt_StaffID = ? and tt_status <> 20 and ifnull(ClaimPeriodID,0) = 0 and ifnull(tt_approved,0) = 1 and tt_WIPID > 0 and tt_ModifiedOffline = 0 and " +
            "((tt_ChargeTypeID = 25 and ifnull(tt_clientID,'0') like ? and tt_jobID = ?) or (tt_ChargeTypeID = 5 and tt_ChargeAcID = ?)) " +
            "order by tt_StageID, tt_TSDay, Description ";



            /// <summary>
            /// Sets the entry's status to 20 rather than removing the record. Every load query
            /// excludes tt_status 20, so the entry drops out of later loads. Approved entries are
            /// not matched, so the update affects 0 rows for them.
            /// </summary>
            string deletePELNELINTimeTransStatus = "UPDATE PELNELINTimeTrans SET tt_ModifiedOffline = 3, tt_Status = 20 WHERE tt_WIPID = ? AND tt_Approved <> 1 ";
            /// <summary>
            /// Parameters are the new submitted flag, the WIPID and the same flag again. The
            /// tt_submitted &lt;&gt; ? test leaves rows already holding that value untouched, so
            /// they add nothing to the updated count.
            /// </summary>
            string updateSubmitted = "update PELNELINTimeTrans set tt_submitted = ?, tt_ModifiedOffline = 3, tt_Status = 3 where tt_WipID = ? and ifnull(tt_approved,0) <> 1 and tt_submitted <> ? and ((tt_WIPID > 0 and tt_ModifiedOffline = 0) or (tt_ModifiedOffline > 0 and tt_status = 3)) ";
            /// <summary>
            /// Seven parameters, in this order: submitted flag, status ID, assigned-to ID,
            /// rejection ID, last-processed-by ID, WIPID, then the flag again for the no-change
            /// test. The row conditions are the same as in updateSubmitted.
            /// </summary>
            string updateCanadianSubmitted = "update PELNELINTimeTrans set tt_submitted = ?, tt_WIPStatusID = ?, tt_WIPStatusAssignedToID = ?,  tt_WIPRejectionID = ?,  tt_WIPLastStatusProcessedByID = ?, tt_ModifiedOffline = 3, tt_Status = 3 where tt_WipID = ? and ifnull(tt_approved,0) <> 1 and tt_submitted <> ? and ((tt_WIPID > 0 and tt_ModifiedOffline = 0) or (tt_ModifiedOffline > 0 and tt_status = 3)) ";
	
            /// <summary>
            /// Name of the column that Total and GetTotallingColumn read. It starts as the computed
            /// units times rate column.
            /// </summary>
            string totalColumn = "tsx_value";

            /// <summary>
            /// Holds one stage title per section, each followed by '^'. Two stages give "A^B^".
            /// </summary>
            public string sectionTitles = "";
            /// <summary>
            /// Rebuilt on each ApproveSelectedItems call as the text sent to the approval call.
            /// </summary>
            string approvals = "";

            /// <summary>
            /// Only stores the parameters and reads user settings here. No rows are queried until a
            /// member calls LoadData.
            /// </summary>
            public ExpDetailsView(int StaffID, DateTime StartDate, DateTime EndDate, string ClientID, string JobID, string ChargeAcID, int submitApprove, int SubmitType)
            {
                expenseSubmitApprove = submitApprove;
                submitType = SubmitType;
                startDate = StartDate;
                endDate = EndDate;
                staffID = StaffID;
                jobID = JobID;
                clientID = ClientID;
                chargeAcID = ChargeAcID;


                try
                {
                    // When the preference cannot be read or converted, the value falls back to 0.
                    expenseAmountsToShow = Convert.ToInt32(Timesheets.CurrentUser.GetEmpprefOption(Convert.ToInt32(EmployeePreference.ExpenseAmountsInGrid)));
                }
                catch
                { expenseAmountsToShow = 0; }
                expenseAmountsToShow = 2; 

                // GrossAmount replaces the units times rate value as the figure that is summed and
                // returned per row.
                if (expenseAmountsToShow == 2) 
                {
                    totalColumn = "GrossAmount";
                }
               

                try
                {
                   // Claim-period queries are used when NoClaimApproval is false. If the setting
                   // is missing or cannot be converted, claimPeriods is false and the claim-free
                   // queries are used.
                   claimPeriods = !Convert.ToBoolean(Timesheets.CurrentUser.SystemDetails["NoClaimApproval"]); ;
                }
                catch
                { claimPeriods = false; }
                //Refresh the status before allowing submitting
                if (expenseSubmitApprove == 1 && Timesheets.CurrentUser.CanadianExpensesStyle > 1)
                {
                    Timesheets.CurrentUser.TimesheetSync(Timesheets.CurrentUser.SelectedTimesheet);
                }
               
            }

            /// <summary>
            /// Runs only while dt is null. If the query does not return exactly one table, dt stays
            /// null and the next accessor tries again. Example: claimPeriods true,
            /// expenseSubmitApprove 1 and submitType 0 select unapprovedSubmitDataWithClaimPeriods
            /// with parameters staffID, clientID, jobID, chargeAcID and 0.
            /// </summary>
            private void LoadData()
            {
                if (dt == null)
                {
                    DataSet ds = null;

                    if (!claimPeriods)
                    {
                        if (expenseSubmitApprove == 1)
                        {
                            if (submitType == 2)
                            {
                                // Approved rows have no tt_Submitted filter, so only four
                                // parameters are passed.
                                ds = PELNELINLocalSQL.SelectDataSet(approvedDataNoClaimPeriods,
                                            new object[] {staffID, clientID, jobID, chargeAcID});
                            }
                            else
                            {
                                ds = PELNELINLocalSQL.SelectDataSet(unapprovedSubmitDataNoClaimPeriods, new object[] { staffID, clientID, jobID, chargeAcID, submitType });
                            }
                        }
                        else if (expenseSubmitApprove == 2)
                        {
                            ds = PELNELINLocalSQL.SelectDataSet(unapprovedDataNoClaimPeriods,
                                        new object[] {staffID, clientID, jobID, chargeAcID});
                        }    
                        else
                        {
                            // The only branch that passes the date range. The two dates come
                            // second and third, matching the query's placeholders.
                            ds = PELNELINLocalSQL.SelectDataSet(dataNoClaimPeriods,
                                        new object[] {staffID, startDate, endDate, clientID, jobID, chargeAcID});
                        }
                    }
                    else
                    {
                        if (expenseSubmitApprove == 1)
                        {
                            if (submitType == 2)
                            {
                                ds = PELNELINLocalSQL.SelectDataSet(approvedDataWithClaimPeriods,
                                            new object[] { staffID, clientID, jobID, chargeAcID });
                            }
                            else
                            {
                                ds = PELNELINLocalSQL.SelectDataSet(unapprovedSubmitDataWithClaimPeriods, new object[] { staffID, clientID, jobID, chargeAcID, submitType });
                            }
                        }
                        else if (expenseSubmitApprove == 2)
                        {
                            ds = PELNELINLocalSQL.SelectDataSet(unapprovedDataWithClaimPeriods,
                                        new object[] { staffID, clientID, jobID, chargeAcID });
                        }
                        else
                        {
                            ds = PELNELINLocalSQL.SelectDataSet(dataWithClaimPeriods,
                                        new object[] { staffID, clientID, jobID, chargeAcID });
                        }
                    }
                    // Title building depends on the query's stage ordering: a new title is added
                    // each time tt_StageID changes from the previous row.
                    if (ds != null && ds.Tables.Count == 1)
                    {
                        dt = ds.Tables[0];

                        sectionTitles = "";
                        int lastStageID = -1;
                        foreach (DataRow dr in dt.Rows)
                        {
                            try
                            {
                                // The status is adjusted in the DataTable only and is not written
                                // back. Approved rows show 19. Unapproved rows that are synced and
                                // unmodified, with status 0, show 3, which is the status
                                // ToggleSubmitted requires.
                                if (Convert.ToInt32(dr["tt_Approved"]) == 1)
                                {
                                    dr["tt_status"] = 19;
                                }
                                else if ((Convert.ToInt32(dr["tt_status"]) == 0) && (Convert.ToInt32(dr["tt_WIPID"]) > 0) && (Convert.ToInt32(dr["tt_ModifiedOffline"]) == 0))
                                {
                                    dr["tt_status"] = 3;
                                }
                                // lastStageID starts at -1, so the first row always opens a
                                // section. Example: stages 0,0,4,7 add three titles, giving
                                // "T0^T4^T7^".
                                if (Convert.ToInt32(dr["tt_StageID"]) != lastStageID)
                                {
                                    lastStageID = Convert.ToInt32(dr["tt_StageID"]);
                                    // The stage description is looked up once per section, and '^'
                                    // is appended even when the lookup comes back empty.
                                    sectionTitles += Convert.ToString(PELNELINLocalSQL.SelectScalar("SELECT Description FROM PELNELINStage WHERE StageID = ?", new object[] { lastStageID })) + "^";
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Returns null when Index is at or past the row count, or when the column is not in
            /// the result. It does not load dt.
            /// </summary>
            public object GetColumn(int Index, string Name)
            {
                object retStr = null;
                if (Index < dt.Rows.Count && dt.Columns.Contains(Name))
                {
                    retStr = dt.Rows[Index][Name];
                }
                return retStr;
            }

            /// <summary>
            /// Reads totalColumn for one row, so it gives GrossAmount or tsx_value depending on the
            /// constructor's choice.
            /// </summary>
            public object GetTotallingColumn(int Index)
            {
                object retStr = null;
                if (Index < dt.Rows.Count)
                {
                    retStr = dt.Rows[Index][totalColumn];
                }
                return retStr;
            }

            /// <summary>
            /// Marks the entry deleted in the database first. Only when exactly one row changes
            /// does it remove the row locally and sync. After AcceptChanges the row is gone from
            /// dt.Rows, so later indexes shift down by one and section counts change.
            /// </summary>
            public object DeleteDataRow(int Index)
            {
                object retStr = null;
                if (Index < dt.Rows.Count)
                {
                    retStr = dt.Rows[Index];
                    // For an approved entry this returns 0, since the statement excludes
                    // tt_Approved 1, and the local table is left unchanged.
                    if (PELNELINLocalSQL.ExecuteNonQuery(deletePELNELINTimeTransStatus, new object[] { dt.Rows[Index]["tt_WIPID"] }) == 1)
                    {
                        dt.Rows[Index]["tt_ModifiedOffline"] = 3;
                        dt.Rows[Index]["tt_Status"] = 20;
                        dt.Rows[Index].Delete();
                        dt.AcceptChanges();
                        try
                        {
                            // A temporary connection is allowed only for this sync. The finally
                            // block turns it off again, whether the sync succeeds or throws.
                            Timesheets.CurrentUser.AllowTemporaryConnect(true);
                            Timesheets.CurrentUser.TimesheetRefreshRequired = true;
                            Timesheets.CurrentUser.TimesheetSync(Timesheets.CurrentUser.SelectedTimesheet);
                        }catch(Exception ex)
                        {
                            string err = ex.Message;
                        }
                        finally { Timesheets.CurrentUser.AllowTemporaryConnect(false); }
                    }
                }
                return retStr;
            }

            /// <summary>
            /// Loads data on first use and returns 0 while no table could be loaded.
            /// </summary>
            public int Count
            {
                get
                {
                    int retVal = 0;
                    if (dt == null)
                    {
                        LoadData();
                    }
                    if (dt != null)
                    {
                        retVal = dt.Rows.Count;
                    }
                    return retVal;
                }
            }
                       
            /// <summary>
            /// Adds totalColumn over every row. Values that cannot convert, such as DBNull, are
            /// skipped instead of stopping the sum. Example: 12.50 and 7.25 give 19.75.
            /// </summary>
            public decimal  Total
            {
                get
                {
                    decimal retVal = 0;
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
                                    retVal += Convert.ToDecimal(dr[totalColumn]);
                            }
                            catch { }
                        }
                    }
                    return retVal;
                }
            }

            /// <summary>
            /// The trailing '^' leaves an empty last element, so the array has one more entry than
            /// there are sections. Example: "A^B^" gives "A", "B" and "".
            /// </summary>
            public string[] SectionTitles
            {
                get
                {
                    if (dt == null)
                    {
                        LoadData();
                    }
                    return sectionTitles.Split("^".ToCharArray());
                }
            }

            /// <summary>
            /// Subtracts the empty element that follows the last '^'. With no rows, sectionTitles
            /// is "", Split returns one empty element, and the count is 0.
            /// </summary>
            public int SectionCount
            {
                get
                {
                    if (dt == null)
                    {
                        LoadData();
                    }
                    return sectionTitles.Split("^".ToCharArray()).Length - 1;
                }
            }

            /// <summary>
            /// Counts stage changes from the top until it reaches the stage of currentRow. Example:
            /// stages 0,0,4,7 and currentRow 2 (stage 4) give section 0 at stage 0, then 1 at stage
            /// 4, so it returns 1. With no rows it returns -1.
            /// </summary>
            public int SectionForRow(int currentRow)
            {
                int lastStageID = -1;
                int stageID = (Convert.ToInt32(GetColumn(currentRow, "tt_StageID")));
                int section = -1;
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
                            if (Convert.ToInt32(dr["tt_StageID"]) != lastStageID)
                            {
                                section++;
                                lastStageID = (Convert.ToInt32(dr["tt_StageID"]));
                                if (lastStageID == stageID)
                                {
                                    break;
                                }
                            }
                        }
                        catch { }
                    }
                }
                return section;
            }

            /// <summary>
            /// Uses the same stage-change counting as SectionForRow and counts the rows whose
            /// running section index equals section. Example: stages 0,0,4,7 give 2 for section 0,
            /// 1 for section 1, and 0 for section 5.
            /// </summary>
            public int RowsInSection(int section)
            {
                int lastStageID = -1;
                int retvalue = 0;
                int lastsection = -1;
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
                            if (Convert.ToInt32(dr["tt_StageID"]) != lastStageID)
                            {
                                lastsection++;
                                lastStageID = (Convert.ToInt32(dr["tt_StageID"]));
                            }
                            if (section == lastsection)
                            {
                                retvalue++;
                            }
                        }
                        catch { }
                    }
                }
                return retvalue;
            }

            /// <summary>
            /// Turns a section-relative row into an index into dt by adding the sizes of all
            /// earlier sections. Example: section sizes 2,1,1 with section 2, row 0 give 0+2+1 = 3.
            /// Each earlier section costs one full pass over the rows.
            /// </summary>
            public int GetRowIndex(int section, int row)
            {
                for (int s = 0; s < section; s++)
                {
                    row += RowsInSection(s);
                }
                return row;
            }

            // Submit
            public bool Submitted(int Index)
            {
                // False when the row is out of range, the column is missing, or the value cannot
                // convert, since each of these ends in the catch or a non-1 value.
                bool returnVal = false;
                try
                {
                    if (Convert.ToInt32(GetColumn(Index, "tt_Submitted")) == 1)
                    {
                        returnVal = true;
                    }
                }
                catch
                {
                    returnVal = false;
                }
                return returnVal;
            }

            /// <summary>
            /// Flips tt_submitted in memory only, and only for rows that are not approved and have
            /// status 3, the value LoadData sets on unapproved synced rows. Refused or
            /// unconvertible rows keep their flag. The method always returns the row's current
            /// submitted state.
            /// </summary>
            public bool ToggleSubmitted(int Index)
            {
                bool retVal = true;
                try
                {
                    if (Convert.ToInt32(GetColumn(Index, "tt_Approved")) == 1 || Convert.ToInt32(GetColumn(Index, "tt_Status")) != 3)
                    {
                       retVal = false;
                    }
                }
                catch
                {
                    retVal = false;
                }

                if (retVal)
                {
                   if (Submitted(Index))
                    {
                        dt.Rows[Index]["tt_submitted"] = 0;
                    }
                    else
                    {
                        dt.Rows[Index]["tt_submitted"] = 1;
                    }
                }
                return Submitted(Index);
            }

            /// <summary>
            /// Writes the in-memory submitted flags to the local database. In Canadian style,
            /// submit mode (submitType 0) sends rows flagged 1, and recall mode (submitType 1)
            /// sends rows flagged 0 whose status matches CanadianApprovalStatus(1). Otherwise every
            /// row is written, and the query's no-change test filters them. The returned string is
            /// always empty.
            /// </summary>
            public string SubmitSelectedItems()
            {
                string returnStr = "";
                int updated = 0;
                if (dt != null && dt.Columns.Contains("tt_Submitted"))
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        try
                        {
                            // Canadian style also sets status, assignee, rejection and
                            // last-processed-by columns, so it uses updateCanadianSubmitted. Rows
                            // flagged to match neither mode are not written.
                            if (Timesheets.CurrentUser.CanadianExpensesStyle > 0)
                            {
                                // Read from the loaded row first, then replaced by 0 when status
                                // approvals are off, before it is written back.
                                int rejectionID = Convert.ToInt32(dr["tt_WIPRejectionID"]);
                                //without status approvals, rejections are set to zero
                                if (Timesheets.CurrentUser.ExpenseStatusApprovals < 1)
                                {
                                    rejectionID = 0;
                                }
                                // Rows with a rejection are skipped only when status approvals are
                                // on. Rows whose current status CanadianExpenseIsSubmittable
                                // rejects are skipped as well.
                                if (Convert.ToInt32(dr["tt_submitted"]) == 1 && submitType == 0)
                                {
                                    //Going to submit expense
                                    if (Timesheets.CurrentUser.ExpenseStatusApprovals > 0 && (Convert.ToInt32(dr["tt_WIPRejectionID"]) > 0))
                                    {
                                        continue;
                                    }
                                    else if (!Timesheets.CurrentUser.CanadianExpenseIsSubmittable(Convert.ToInt32(dr["tt_WIPStatusID"])))
                                    {
                                        continue;
                                    }
                                    // Submitting moves the entry to CanadianApprovalStatus(1),
                                    // assigns it to SelectedApprover, and records the logged-in
                                    // staff ID as the last processor.
                                    updated = updated + PELNELINLocalSQL.ExecuteNonQuery(updateCanadianSubmitted, new object[] {
                                        Convert.ToInt32(dr["tt_submitted"]), 
                                         Timesheets.CurrentUser.CanadianApprovalStatus(1),
                                        Timesheets.CurrentUser.SelectedApprover,
                                        rejectionID,
                                        Timesheets.CurrentUser.LoginStaffID,
                                        dr["tt_WIPID"], 
                                        Convert.ToInt32(dr["tt_submitted"])});
                                }
                                else if (Convert.ToInt32(dr["tt_submitted"]) == 0 && submitType == 1)
                                {
                                    //Going to recall expense
                                    if (Convert.ToInt32(dr["tt_WIPStatusID"]) != Timesheets.CurrentUser.CanadianApprovalStatus(1))
                                    {
                                        continue;
                                    }

                                    // Recalling returns the entry to CanadianStatusDraft and
                                    // clears the assignee to 0.
                                    updated = updated + PELNELINLocalSQL.ExecuteNonQuery(updateCanadianSubmitted, new object[] {
                                        Convert.ToInt32(dr["tt_submitted"]), 
                                         Timesheets.CurrentUser.CanadianStatusDraft,
                                        0,
                                        rejectionID,
                                        Timesheets.CurrentUser.LoginStaffID,
                                        dr["tt_WIPID"], 
                                        Convert.ToInt32(dr["tt_submitted"])});
                                }
                            }
                            else
                            {
                                // Sends the row's current flag whatever submitType is. The update
                                // condition skips rows whose stored value already matches.
                                updated = updated + PELNELINLocalSQL.ExecuteNonQuery(updateSubmitted, new object[] { Convert.ToInt32(dr["tt_submitted"]), dr["tt_WIPID"], Convert.ToInt32(dr["tt_submitted"]) });
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                // A sync runs only when at least one database row changed and TimeLineEntry is
                // set.
                if (Timesheets.TimeLineEntry != null && updated > 0)
                {
                    Timesheets.CurrentUser.TimesheetRefreshRequired = true;
                    Timesheets.CurrentUser.TimesheetSync(Timesheets.CurrentUser.SelectedTimesheet);
                }
                return returnStr;
            }

            /// <summary>
            /// Builds a comma-separated list of tt_WIPID values for the rows that the Canadian
            /// submit branch would send, using the same filters. Example: two eligible rows give
            /// "101,105". It returns "" outside Canadian style, when submitType is not 0, or when
            /// dt is not loaded.
            /// </summary>
            public string SubmittedWipidList()
            {
                string retVal = "";
                if (dt != null && dt.Columns.Contains("tt_Submitted"))
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        try
                        {
                            if (Timesheets.CurrentUser.CanadianExpensesStyle > 0 && Convert.ToInt32(dr["tt_submitted"]) == 1 && submitType == 0)
                            {
                                if (Timesheets.CurrentUser.ExpenseStatusApprovals > 0 && (Convert.ToInt32(dr["tt_WIPRejectionID"]) > 0))
                                {
                                    continue;
                                }
                                else if (!Timesheets.CurrentUser.CanadianExpenseIsSubmittable(Convert.ToInt32(dr["tt_WIPStatusID"])))
                                {
                                    continue;
                                }
                                if (retVal.Length > 0)
                                {
                                    retVal += ",";
                                }
                                retVal += dr["tt_WIPID"].ToString();
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                return retVal;
            }

            /// <summary>
            /// In submit mode it counts rows flagged 1, and in recall mode rows flagged anything
            /// but 1. Example: flags 1,0,1 give 2 when submitType is 0 and 1 when submitType is 1.
            /// With submitType 2, or before loading, it gives 0. Values that fail to convert are
            /// not counted.
            /// </summary>
            public int SubmittedCount
            {
                get
                {
                    int retVal = 0;
                    if (dt != null && dt.Columns.Contains("tt_Submitted"))
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            try
                            {
                                if (Convert.ToInt32(dr["tt_Submitted"]) == 1)
                                {
                                    if (submitType == 0)
                                    {
                                        retVal++;
                                    }
                                }
                                else if (submitType == 1)
                                {
                                    retVal++;
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                    return retVal;
                }
            }

            //Approve
            public bool Approved(int Index)
            {
                // Reads tt_Approved from the in-memory table, so it reflects ToggleApproved
                // changes not yet sent.
                bool returnVal = false;
                try
                {
                    if (Convert.ToInt32(GetColumn(Index, "tt_Approved")) == 1)
                    {
                        returnVal = true;
                    }
                }
                catch
                {
                    returnVal = false;
                }
                return returnVal;
            }

            /// <summary>
            /// Unlike ToggleSubmitted, it applies no status or range check before flipping the
            /// flag. It changes only the DataTable.
            /// </summary>
            public bool ToggleApproved(int Index)
            {
                if (Approved(Index))
                {
                    dt.Rows[Index]["tt_Approved"] = 0;
                }
                else
                {
                    dt.Rows[Index]["tt_Approved"] = 1;
                }
                return Approved(Index);
            }

            /// <summary>
            /// Builds one line per row flagged approved in memory and sends them all in one
            /// TimesheetApproval call. Rows whose fields fail to convert are left out of the text
            /// and do not stop the loop. An empty return string counts as success.
            /// </summary>
            public string ApproveSelectedItems()
            {
                string returnStr = "";
                approvals = "";
                if (dt != null && dt.Columns.Contains("tt_Approved"))
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        try
                        {
                            if (Convert.ToInt32(dr["tt_Approved"]) == 1)
                            {
                                try
                                {
                                    int isTsx = 1;
                                    // NON_CHARGEABLE comes from the static import of Timesheets.
                                    // Rows of that charge type are sent with 0 as their first
                                    // field, and all others with 1.
                                    if (Convert.ToInt32(dr["tt_chargetypeid"]) == NON_CHARGEABLE)
                                    {
                                        isTsx = 0;
                                    }
                                    // Line format: isTsx;1;posting date;jobID;stage;charge
                                    // account;rate type;amount;WIPID; then CRLF. The amount is
                                    // tt_Amount unless it is 0 or the row is non-chargeable, in
                                    // which case tsx_value is used. Example: tt_Amount 0 and
                                    // tsx_value 40 send 40.
                                    approvals = string.Format("{0}{1};1;{2};{3};{4};{5};{6};{7};{8};\r\n", approvals, isTsx,
                                            ValidateEntry.DBDate(Convert.ToDateTime(dr["tt_PostingDate"])),
                                             jobID, dr["tt_StageID"].ToString(), dr["tt_ChargeAcID"].ToString(), dr["tt_RateType"].ToString(),
                                             (Convert.ToDecimal(dr["tt_Amount"]) == 0 || Convert.ToInt32(dr["tt_NonChargeable"]) == 1) ? dr["tsx_value"].ToString() : dr["tt_Amount"].ToString(), dr["tt_WIPID"].ToString());
                                }
                                catch
                                {
                                }

                            }
                        }
                        catch
                        {
                        }
                    }
                }
                // Nothing is sent when no row produced a line. On success the timesheet is
                // resynced and DataUpdated is set. Any returned text is shown to the user and also
                // returned.
                if (approvals != "")
                {
                    returnStr = Timesheets.CurrentUser.TimesheetApproval("approveNonTSC","0" ,approvals);
                    if (returnStr == "")
                    {
                        Timesheets.CurrentUser.TimesheetRefreshRequired = true;
                        Timesheets.CurrentUser.TimesheetSync(Timesheets.CurrentUser.SelectedTimesheet);  // Trigger a refresh of the timesheet
                        Timesheets.DataUpdated = true;
                    }
                    else
                    {
                        PELNELINGlobal.InfoMessage(returnStr);
                    }
                }
                return returnStr;
            }


            /// <summary>
            /// Counts rows flagged approved in memory, including toggles not yet sent, and gives 0
            /// before dt is loaded.
            /// </summary>
            public int ApprovedCount
            {
                get
                {
                    int retVal = 0;
                    if (dt != null && dt.Columns.Contains("tt_Approved"))
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            try
                            {
                                if (Convert.ToInt32(dr["tt_Approved"]) == 1)
                                {
                                    retVal++;
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                    return retVal;
                }
            }

        }
    }
