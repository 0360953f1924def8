/*
 * Pushes one timesheet's locally edited time and expense rows to the server, then refreshes
 * approval state and the derived timesheet details. TimesheetSyncMobileRefresh does nothing unless
 * ConnectedOnline is true, and it wraps its work in a local SQLite transaction that is started at
 * the beginning and ended in a finally block. It loads the timesheet row and selects the staff
 * member's rows for each tt_ModifiedOffline value from 1 to 3. Each selected row is inserted,
 * updated or deleted on the server through stored procedures or PELNELINFxExpense, and server ids
 * and cleared flags are then written back locally. Afterwards it syncs the period-end note, reads
 * staff details to move timesheets between status 0 and 1, and rebuilds details through
 * CreateTimesheetDetails and RefreshExpensesApprovalStatus. It shares HasCreatedByApplicationID,
 * newExpensesSelectedForApproval, SelectedTimesheet and timesheetUserDr with the rest of the
 * partial class.
 */
namespace GarraLix.Services
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using GarraLix.Interfaces;

    public partial class PELNELINUser : GarraLix.Interfaces.ITimesheetUser
    {
        /// <summary>
        /// The work is done entirely through side effects on local SQLite tables, server tables and
        /// fields of this class; the return value is only the trace text. Every exception in the
        /// sync body is caught and dropped. A failure part way through therefore stops the
        /// remaining rows without telling the caller, and server calls already made stay in place.
        /// </summary>
        public string TimesheetSyncMobileRefresh(int timesheetID, int wipid)
        {
            GarraLix.Services.Timesheets.debugCheck(10);
            // The trace text in traceText is built only when traceEnabled is true. As set here it stays
            // false, so the method returns "".
            bool traceEnabled = false;
            string traceText = "";
            // When offline, the transaction and all sync work are skipped and the empty trace text
            // is returned at once.
            if (ConnectedOnline)
            {
                try
                {
                    // The finally block ends this transaction whether the body finishes or throws,
                    // so every local write below happens between these two calls.
                    GarraLix.Database.PmsSqliteDB.UserSqliteBeginTransaction();
                    System.Convert.ToInt32(GetEmpprefOption(System.Convert.ToInt32(GarraLix.Interfaces.EmployeePreference.BypassProcessingOptions)));
                    // The option is read as text with a default of "false". If the stored text is
                    // not a boolean, Convert.ToBoolean throws and the outer catch drops the whole
                    // sync. When true, the row selection also includes submitted expense rows.
                    bool expensesSubmitRequired = System.Convert.ToBoolean(CustomOption("OPTIONS", "EXPENSE_SUBMIT_REQUIRED_INTERNAL", "false"));
                    int updateWIPCount = 0;
                    // Starts true and is only ever assigned true later in this method, so the
                    // later checks on it always pass and the details are rebuilt.
                    bool updateTimesheetTimes = true;
                    // Decides whether the recall step resets tt_Submitted in the local table or in
                    // the server table, and whether the timesheet note is synced at all.
                    bool hasLocalDatabase = PELNELINGlobal.HasLocalDatabase();
                    // Both dates default to today. They are replaced by the timesheet's period
                    // start and end when that row is found, and they are used only by the rebuild
                    // that runs when TSTSCapplies is false.
                    System.DateTime dateFrom = System.DateTime.Now.Date;
                    System.DateTime dateTo = System.DateTime.Now.Date;
                    // -1 means the value is not yet known. The probe counts whether the server's
                    // insert procedure declares an @CreatedByApplicationID parameter, giving 0 or
                    // 1. Only a value of 1 makes the insert and update calls below append
                    // CreatedByApplicationID.
                    if (HasCreatedByApplicationID == -1)
                    {
                        // Cleared before the query so that a 401 seen afterwards comes from this
                        // probe and not from an earlier request.
                        GarraLix.Database.PmsServerIO.httpErrorCode = 0;
                        HasCreatedByApplicationID = System.Convert.ToInt32(PELNELINServerSQL.SelectScalar("select count(*) from INFORMATION_SCHEMA.PARAMETERS where SPECIFIC_NAME = 'tsp_PELNELINInsertTimeLine' AND PARAMETER_NAME = '@CreatedByApplicationID'"));
                        // After a 401 the count cannot be relied on, so the flag returns to -1 and
                        // the probe runs again on the next call. In the meantime, calls go out
                        // without the extra argument.
                        if (GarraLix.Database.PmsServerIO.httpErrorCode == 401)
                        {
                            HasCreatedByApplicationID = -1;
                        }
                    }

                    // Collects server ids of certain newly inserted rows during this call.
                    // Resetting it here means it only lists ids inserted by the latest sync.
                    newExpensesSelectedForApproval = "";
                    DataSet objDS;
                    string db = "";
                    // The row sync and the note sync need exactly one matching row. With none, or
                    // with more than one, both are skipped, but the staff-details refresh further
                    // down still runs.
                    objDS = PELNELINLocalSQL.SelectNamedDataSet("timesheet", "select * from PELNELINTimesheet where tsh_unique_ref = ?", new object[] { timesheetID });
                    // WIPMTimesheetUploaded ends both the row loop and the pass loop.
                    // WIPNTimesheetUploaded only filters hourly rows (charge types 4 and 24) out
                    // of the row loop. CalcTimesheetUploaded limits the updateable-status check to
                    // the first row found in this call.
                    bool WIPMTimesheetUploaded = false;
                    bool WIPNTimesheetUploaded = false;
                    bool CalcTimesheetUploaded = false;
                    // By default only rows with tt_Status above 2 are synced. Status 20 rows are
                    // included in that range and go to the delete branches.
                    string whichChargeTypes = " and tt_Status > 2 ";
                    if (expensesSubmitRequired)
                    {
                        // Adds submitted expense rows (status 2, charge type 5 or 25) that already
                        // have a server id. This is the only way a status-2 row reaches the recall
                        // branch below.
                        whichChargeTypes = " and (tt_Status > 2 or (tt_status = 2 and tt_WIPID > 0 and tt_ChargeTypeID in (5,25))) ";
                    }

                    string unapprovedClause = "";
                    if (ExpensesEnabled)
                    {
                        // Placed inside the parentheses before the date test, so expense rows that
                        // are still unapproved are picked up whatever their date, not only when
                        // they fall inside the period.
                        unapprovedClause = " tt_Approved = 0 OR ";
                    }

                    DataSet objDS1;
                    if (objDS != null && objDS.Tables["timesheet"].Rows.Count == 1)
                    {
                        // .Date drops the time of day, so the later detail rebuild receives whole
                        // days.
                        dateFrom = System.Convert.ToDateTime(objDS.Tables["timesheet"].Rows[0]["tsh_period_start"]).Date;
                        dateTo = System.Convert.ToDateTime(objDS.Tables["timesheet"].Rows[0]["tsh_period_end"]).Date;
                        // Used when TSTSCapplies is true. Hourly rows are taken only on the
                        // period-end date and expense rows across the period. The five parameters,
                        // in order, are staff, period end, period start, period end and pass.
                        // tt_StartDateTime comes back as SQLite datetime() text.
                        string SelectToUpdate = "select tt_ClientID,tt_JobID,tt_StageID,tt_Approved,tt_Date,tt_TSDay,tt_PostingDate,tt_ChargeAcID,tt_Units,tt_RateType,tt_Detail,tt_WIPID,tt_Rate,tt_ChargeTypeID,tt_Status,tt_ParentWIPID,tt_Amount,tt_CreatedOffline, tt_StateID, tt_Submitted, datetime(tt_StartDateTime) as tt_StartDateTime, tt_WIPStatusID,tt_WIPLastStatusProcessedByID,tt_WIPStatusAssignedToID,tt_WIPRejectionID from " + db + "PELNELINTimeTrans WHERE tt_StaffID = ?  AND ((tt_ChargeTypeID in (4,24) and tt_Date = ?) OR (tt_ChargeTypeID in (5,25) and (" + unapprovedClause + " tt_Date between ? AND ?)))  AND tt_ModifiedOffline = ? " + whichChargeTypes;
                        // Used when TSTSCapplies is false. Hourly rows are taken anywhere in the
                        // period. The six parameters, in order, are staff, start, end, start, end
                        // and pass.
                        string SelectNotNull = "select tt_ClientID,tt_JobID,tt_StageID,tt_Approved,tt_Date,tt_TSDay,tt_PostingDate,tt_ChargeAcID,tt_Units,tt_RateType,tt_Detail,tt_WIPID,tt_Rate,tt_ChargeTypeID,tt_Status,tt_ParentWIPID,tt_Amount,tt_CreatedOffline, tt_StateID, tt_Submitted, datetime(tt_StartDateTime) as tt_StartDateTime, tt_WIPStatusID,tt_WIPLastStatusProcessedByID,tt_WIPStatusAssignedToID,tt_WIPRejectionID from " + db + "PELNELINTimeTrans WHERE tt_StaffID = ?  AND ((tt_ChargeTypeID in (4,24) and tt_Date between ? AND ?) OR (tt_ChargeTypeID in (5,25) and (" + unapprovedClause + "tt_Date between ? AND ?)))   AND tt_ModifiedOffline = ? " + whichChargeTypes;
                        // Each ?@Name@ segment pairs with one value in the argument arrays below,
                        // in the same position. The optional StateID and CreatedByApplicationID
                        // segments are appended at the end together with their values, so any
                        // change must keep the order and count of each array in step with its
                        // string.
                        string proInsertWIP = "tsp_PELNELINInsertTimeLine?@ClientID@?@JobID@?@ChargeAcID@?@ChargeTypeID@?@StageID@?@Units@?@ChargeControlID@?@PostedByStaffID@?@StaffID@?@Date@?@TSDay@?@PostingDate@?@Detail@?@RateType@?@Rate@?@CostRate@?@ParentWIPID@?@Imported@?@StartDateTime@";
                        string proUpdateWIP = "tsp_PELNELINUpdateTimeLine?@WIPID@?@WIPIDs@?@ClientID@?@JobID@?@ChargeAcID@?@ChargeTypeID@?@StageID@?@Units@?@PostedByStaffID@?@StaffID@?@Date@?@TSDay@?@PostingDate@?@Detail@?@RateType@?@Rate@?@CostRate@?@ParentWIPID@?@StartDateTime@";
                        string proDeleteWIP = "tsp_PELNELINDeleteTimeLine?@WIPID@";
                        GarraLix.Services.Timesheets.debugCheck(20);
                        // tt_ModifiedOffline is matched against pass, so rows flagged 1, 2 and 3
                        // are handled in that order, one pass each. Setting WIPMTimesheetUploaded
                        // prevents any further pass.
                        for (int pass = 1; pass <= 3 && !WIPMTimesheetUploaded; pass++)
                        {
                            // Merge would otherwise add this pass's rows to the table left by the
                            // previous pass, so that table is removed first.
                            if (objDS.Tables.IndexOf("updates") != -1)
                            {
                                objDS.Tables.Remove("updates");
                            }

                            if (!TSTSCapplies)
                            {
                                objDS.Merge(PELNELINLocalSQL.SelectNamedDataSet("updates", SelectNotNull, new object[] { objDS.Tables["timesheet"].Rows[0]["tsh_emp_no"], objDS.Tables["timesheet"].Rows[0]["tsh_period_start"], objDS.Tables["timesheet"].Rows[0]["tsh_period_end"], objDS.Tables["timesheet"].Rows[0]["tsh_period_start"], objDS.Tables["timesheet"].Rows[0]["tsh_period_end"], pass }));
                            }
                            else
                            {
                                objDS.Merge(PELNELINLocalSQL.SelectNamedDataSet("updates", SelectToUpdate, new object[] { objDS.Tables["timesheet"].Rows[0]["tsh_emp_no"], objDS.Tables["timesheet"].Rows[0]["tsh_period_end"], objDS.Tables["timesheet"].Rows[0]["tsh_period_start"], objDS.Tables["timesheet"].Rows[0]["tsh_period_end"], pass }));
                            }

                            foreach (System.Data.DataRow dr in objDS.Tables["updates"].Rows)
                            {
                                if (!CalcTimesheetUploaded)
                                {
                                    // just check for one Calc WIP to allow refresh to complete it is called often
                                    CalcTimesheetUploaded = true;
                                    // Defaults to 1, so without expenses the status check always
                                    // runs. With expenses it becomes the count of hourly rows
                                    // flagged as modified offline, using the same date window as
                                    // the row query for the current mode.
                                    int calcWIPUpdate = 1;
                                    if (ExpensesEnabled)
                                    {
                                        // don't use the query - using wrong date
                                        if (!TSTSCapplies)
                                        {
                                            calcWIPUpdate = System.Convert.ToInt32(PELNELINLocalSQL.SelectScalar("select count(*) from PELNELINTimeTrans where tt_StaffID = ? AND tt_ModifiedOffline <> 0 and tt_ChargeTypeID in (4,24) AND tt_Date between ? and ?", new object[] { objDS.Tables["timesheet"].Rows[0]["tsh_emp_no"], objDS.Tables["timesheet"].Rows[0]["tsh_period_start"], objDS.Tables["timesheet"].Rows[0]["tsh_period_end"], objDS.Tables["timesheet"].Rows[0]["tsh_period_start"], objDS.Tables["timesheet"].Rows[0]["tsh_period_end"], pass }));
                                        }
                                        else
                                        {
                                            calcWIPUpdate = System.Convert.ToInt32(PELNELINLocalSQL.SelectScalar("select count(*) from PELNELINTimeTrans where tt_StaffID = ? AND tt_ModifiedOffline <> 0 and tt_ChargeTypeID in (4,24) AND tt_Date = ?", new object[] { objDS.Tables["timesheet"].Rows[0]["tsh_emp_no"], objDS.Tables["timesheet"].Rows[0]["tsh_period_end"], objDS.Tables["timesheet"].Rows[0]["tsh_period_start"], objDS.Tables["timesheet"].Rows[0]["tsh_period_end"], pass }));
                                        }
                                    }

                                    if (calcWIPUpdate > 0)
                                    {
                                        // When CheckUpdateableStatus returns false for the period
                                        // end, local offline edits are discarded. With expenses
                                        // enabled only hourly rows are removed, so expense rows
                                        // can still sync; otherwise every offline-modified row in
                                        // the window is removed.
                                        if (!CheckUpdateableStatus(timesheetID, System.Convert.ToDateTime(objDS.Tables["timesheet"].Rows[0]["tsh_period_end"])))
                                        {
                                            string whereRestrictChargeType = "";
                                            if (ExpensesEnabled)
                                            {
                                                // Hourly rows already loaded into the updates table
                                                // are then skipped by the filter below. Expense rows
                                                // continue.
                                                WIPNTimesheetUploaded = true;
                                                whereRestrictChargeType = " and tt_ChargeTypeID in (4,24) ";
                                            }
                                            else
                                            {
                                                WIPMTimesheetUploaded = true;
                                            }

                                            updateTimesheetTimes = true;
                                            if (!TSTSCapplies)
                                            {
                                                // The updates table was filled before this delete,
                                                // so its rows are unaffected. Only the stored local
                                                // rows are removed.
                                                PELNELINLocalSQL.ExecuteNonQuery("delete from PELNELINTimeTrans where tt_StaffID = ? AND tt_ModifiedOffline <> 0 " + whereRestrictChargeType + " AND tt_Date between ? and ?", new object[] { objDS.Tables["timesheet"].Rows[0]["tsh_emp_no"], objDS.Tables["timesheet"].Rows[0]["tsh_period_start"], objDS.Tables["timesheet"].Rows[0]["tsh_period_end"], objDS.Tables["timesheet"].Rows[0]["tsh_period_start"], objDS.Tables["timesheet"].Rows[0]["tsh_period_end"], pass });
                                            }
                                            else
                                            {
                                                PELNELINLocalSQL.ExecuteNonQuery("delete from PELNELINTimeTrans where tt_StaffID = ? AND tt_ModifiedOffline <> 0 " + whereRestrictChargeType + " AND tt_Date = ?", new object[] { objDS.Tables["timesheet"].Rows[0]["tsh_emp_no"], objDS.Tables["timesheet"].Rows[0]["tsh_period_end"], objDS.Tables["timesheet"].Rows[0]["tsh_period_start"], objDS.Tables["timesheet"].Rows[0]["tsh_period_end"], pass });
                                            }

                                            // Without expenses this happens on the first row,
                                            // before anything has been sent, so no row reaches the
                                            // server in this call. The break leaves the row loop
                                            // and the pass-loop condition then ends the passes.
                                            if (WIPMTimesheetUploaded)
                                            {
                                                // Have to do a complete upload as a full if statement is required to have an instant return to mobile for refresh
                                                break;
                                            }
                                        }
                                        // Time locks on WIP.
                                    }
                                    // Found a calculated record to be inserted/updated.
                                }

                                // && binds tighter than ||, so a row is processed when hourly rows
                                // are not blocked or when the row is not hourly.
                                if (!WIPNTimesheetUploaded || Convert.ToInt32(dr["tt_ChargeTypeID"]) != 4 && Convert.ToInt32(dr["tt_ChargeTypeID"]) != 24)
                                {
                                    if (traceEnabled)
                                    {
                                        traceText = string.Format("{0}{1}\n", traceText, "Record selected");
                                    }

                                    if (traceEnabled)
                                    {
                                        traceText = string.Format("{0}starttime{1}\n", traceText, dr["tt_StartDateTime"].ToString());
                                    }

                                    if (traceEnabled)
                                    {
                                        traceText = string.Format("{0}starttime type{1}\n", traceText, dr.Table.Columns["tt_StartDateTime"].DataType.ToString());
                                    }

                                    // Rows created offline are inserted unless they are marked 20.
                                    // A created-offline row marked 20 falls through to the delete
                                    // branches instead: it is deleted on the server if tt_WIPID is
                                    // positive and only locally if it is negative.
                                    if (Convert.ToInt32(dr["tt_CreatedOffline"]) > 0 && Convert.ToInt32(dr["tt_Status"]) != 20)
                                    {
                                        if (traceEnabled)
                                        {
                                            traceText = string.Format("{0}{1}\n", traceText, "Will be inserted");
                                        }

                                        object serverResult;
                                        // With ShowStateColumns, hourly rows carry tt_StateID as
                                        // an extra trailing argument.
                                        if (ShowStateColumns && (Convert.ToInt32(dr["tt_ChargeTypeID"]) == 4 || Convert.ToInt32(dr["tt_ChargeTypeID"]) == 24))
                                        {
                                            if (HasCreatedByApplicationID == 1)
                                            {
                                                // The argument order follows proInsertWIP.
                                                // ChargeControlID is always 1, Rate and CostRate are
                                                // sent as DBNull, and the two trailing values match
                                                // the appended segments.
                                                serverResult = PELNELINServerSQL.SelectScalar(proInsertWIP + "?@StateID@?@CreatedByApplicationID@", new object[] { dr["tt_ClientID"], dr["tt_JobID"], dr["tt_ChargeAcID"], dr["tt_ChargeTypeID"], dr["tt_StageID"], dr["tt_Units"], 1, LoginStaffID, TSStaffID, dr["tt_Date"], dr["tt_TSDay"], dr["tt_PostingDate"], dr["tt_Detail"], dr["tt_RateType"], DBNull.Value, DBNull.Value, dr["tt_ParentWIPID"], imported, dr["tt_StartDateTime"], dr["tt_StateID"], CreatedByApplicationID });
                                                if (traceEnabled)
                                                {
                                                    traceText = string.Format("{0}{1}\n", traceText, "Has State and createdbyapplicationid columns");
                                                }
                                            }
                                            else
                                            {
                                                serverResult = PELNELINServerSQL.SelectScalar(proInsertWIP + "?@StateID@", new object[] { dr["tt_ClientID"], dr["tt_JobID"], dr["tt_ChargeAcID"], dr["tt_ChargeTypeID"], dr["tt_StageID"], dr["tt_Units"], 1, LoginStaffID, TSStaffID, dr["tt_Date"], dr["tt_TSDay"], dr["tt_PostingDate"], dr["tt_Detail"], dr["tt_RateType"], DBNull.Value, DBNull.Value, dr["tt_ParentWIPID"], imported, dr["tt_StartDateTime"], dr["tt_StateID"] });
                                                if (traceEnabled)
                                                {
                                                    traceText = string.Format("{0}{1}\n", traceText, "Has State columns");
                                                }
                                            }
                                        }
                                        else if (ExpensesEnabled && (Convert.ToInt32(dr["tt_ChargeTypeID"]) == 5 || Convert.ToInt32(dr["tt_ChargeTypeID"]) == 25))
                                        {
                                            // Expense rows are inserted through PELNELINFxExpense.
                                            // Its result is handled like a procedure result below,
                                            // converted to an int, and a positive value is taken
                                            // as the new server id.
                                            serverResult = PELNELINFxExpense.UpdateServerWipExpense("insert", dr, PELNELINLocalSQL, PELNELINServerSQL, this);
                                        }
                                        else
                                        {
                                            if (HasCreatedByApplicationID == 1)
                                            {
                                                if (traceEnabled)
                                                {
                                                    traceText = string.Format("{0}BeforeSelect ErrorMessage{1}\n", traceText, PELNELINServerSQL.ErrorMessage());
                                                }

                                                // Same insert as the version without the suffix,
                                                // with CreatedByApplicationID appended as the final
                                                // value because the probe found the parameter.
                                                serverResult = PELNELINServerSQL.SelectScalar(proInsertWIP + "?@CreatedByApplicationID@", new object[] { dr["tt_ClientID"], dr["tt_JobID"], dr["tt_ChargeAcID"], dr["tt_ChargeTypeID"], dr["tt_StageID"], dr["tt_Units"], 1, LoginStaffID, TSStaffID, dr["tt_Date"], dr["tt_TSDay"], dr["tt_PostingDate"], dr["tt_Detail"], dr["tt_RateType"], DBNull.Value, DBNull.Value, dr["tt_ParentWIPID"], imported, dr["tt_StartDateTime"], CreatedByApplicationID });
                                                if (traceEnabled)
                                                {
                                                    traceText = string.Format("{0}{1}\n", traceText, "Has createdbyapplicationid columns");
                                                }

                                                if (traceEnabled)
                                                {
                                                    traceText = string.Format("{0}ChargeAcID{1}\n", traceText, dr["tt_ChargeAcID"].ToString());
                                                }

                                                if (traceEnabled)
                                                {
                                                    traceText = string.Format("{0}ChargeTypeID{1}\n", traceText, dr["tt_ChargeTypeID"].ToString());
                                                }

                                                if (traceEnabled)
                                                {
                                                    traceText = string.Format("{0}Units{1}\n", traceText, dr["tt_Units"].ToString());
                                                }

                                                if (traceEnabled)
                                                {
                                                    traceText = string.Format("{0}text{1}\n", traceText, dr["tt_Detail"].ToString());
                                                }

                                                if (traceEnabled)
                                                {
                                                    traceText = string.Format("{0}PostingDate{1}\n", traceText, dr["tt_PostingDate"].ToString());
                                                }

                                                if (traceEnabled)
                                                {
                                                    traceText = string.Format("{0}ParentWIPID{1}\n", traceText, dr["tt_ParentWIPID"].ToString());
                                                }

                                                if (traceEnabled)
                                                {
                                                    traceText = string.Format("{0}StageID{1}\n", traceText, dr["tt_StageID"].ToString());
                                                }

                                                if (traceEnabled)
                                                {
                                                    traceText = string.Format("{0}starttime{1}\n", traceText, dr["tt_StartDateTime"].ToString());
                                                }

                                                if (traceEnabled)
                                                {
                                                    traceText = string.Format("{0}starttime type{1}\n", traceText, dr.Table.Columns["tt_StartDateTime"].DataType.ToString());
                                                }

                                                if (traceEnabled)
                                                {
                                                    traceText = string.Format("{0}tsday type{1}\n", traceText, dr.Table.Columns["tt_TSDay"].DataType.ToString());
                                                }

                                                if (traceEnabled)
                                                {
                                                    traceText = string.Format("{0}postingdate type{1}\n", traceText, dr.Table.Columns["tt_PostingDate"].DataType.ToString());
                                                }

                                                if (traceEnabled)
                                                {
                                                    traceText = string.Format("{0}ErrorMessage{1}\n", traceText, PELNELINServerSQL.ErrorMessage());
                                                }
                                            }
                                            else
                                            {
                                                serverResult = PELNELINServerSQL.SelectScalar(proInsertWIP, new object[] { dr["tt_ClientID"], dr["tt_JobID"], dr["tt_ChargeAcID"], dr["tt_ChargeTypeID"], dr["tt_StageID"], dr["tt_Units"], 1, LoginStaffID, TSStaffID, dr["tt_Date"], dr["tt_TSDay"], dr["tt_PostingDate"], dr["tt_Detail"], dr["tt_RateType"], DBNull.Value, DBNull.Value, dr["tt_ParentWIPID"], imported, dr["tt_StartDateTime"] });
                                                if (traceEnabled)
                                                {
                                                    traceText = string.Format("{0}{1}\n", traceText, "Has NO State and createdbyapplicationid columns");
                                                }
                                            }
                                        }
                                        
                                        // A null result means no server id was returned. The local
                                        // row keeps its offline flags, so a later sync selects it
                                        // again.
                                        if (serverResult != null)
                                        {
                                            // A non-numeric result makes Convert.ToInt32 throw,
                                            // which the outer catch turns into the end of the
                                            // whole sync.
                                            int iWIP = Convert.ToInt32(serverResult);
                                            if (traceEnabled)
                                            {
                                                traceText = string.Format("{0}Insert status wipid={1}\n", traceText, iWIP);
                                            }

                                            if (iWIP > 0)
                                            {
                                                // Rewriting tt_WIPID from the local id to the server
                                                // id and clearing both offline flags marks the row
                                                // as synced. For example, a local row with tt_WIPID
                                                // -7 inserted as server id 5012 becomes 5012. If no
                                                // row matches the old id, the count is 0 and the
                                                // steps that follow are skipped.
                                                updateWIPCount = PELNELINLocalSQL.ExecuteNonQuery("UPDATE PELNELINTimeTrans SET tt_ModifiedOffline = 0, tt_CreatedOffline = 0, tt_WIPID = ? WHERE tt_WIPID = ?", new object[] { iWIP, dr["tt_WIPID"] });
                                                if (updateWIPCount == 1)
                                                {
                                                    // Rows with tt_CreatedOffline of 2 have their new id
                                                    // recorded. Each id is appended with a trailing
                                                    // semicolon, so two such inserts give "5012;5013;".
                                                    if (Convert.ToInt32(dr["tt_CreatedOffline"]) == 2)
                                                    {
                                                        // caught  a pat time expense wip that must be selected to be approved and emailed
                                                        newExpensesSelectedForApproval = newExpensesSelectedForApproval + iWIP.ToString() + ";";
                                                    }

                                                    // Child rows that point to the old local id are
                                                    // repointed to the server id, so in the example
                                                    // above rows with tt_ParentWIPID -7 now refer to
                                                    // 5012. The returned count is only used in the
                                                    // trace.
                                                    updateWIPCount = PELNELINLocalSQL.ExecuteNonQuery("UPDATE PELNELINTimeTrans SET tt_ParentWIPID = ? WHERE tt_ParentWIPID = ?", new object[] { iWIP, dr["tt_WIPID"] });
                                                }

                                                if (traceEnabled)
                                                {
                                                    traceText = string.Format("{0}Updating WIPID in Localdb rows={1}\n", traceText, updateWIPCount);
                                                }
                                            }

                                            updateTimesheetTimes = true;
                                        }
                                        else if (traceEnabled)
                                        {
                                            traceText = string.Format("{0}Insert status wipid={1}\n", traceText, "NULL - Failed");
                                        }
                                    }
                                    else if (Convert.ToInt32(dr["tt_Status"]) != 20)
                                    {
                                        GarraLix.Services.Timesheets.debugCheck(40);
                                        if (traceEnabled)
                                        {
                                            traceText = string.Format("{0}{1}\n", traceText, "Will be updated");
                                        }

                                        // Set to null at the start because the recall branch can
                                        // finish without assigning it, and the shared result
                                        // handling below must then do nothing.
                                        object serverResult = null;
                                        if (ShowStateColumns && (Convert.ToInt32(dr["tt_ChargeTypeID"]) == 4 || Convert.ToInt32(dr["tt_ChargeTypeID"]) == 24))
                                        {
                                            if (HasCreatedByApplicationID == 1)
                                            {
                                                serverResult = PELNELINServerSQL.SelectScalar(proUpdateWIP + "?@StateID@?@CreatedByApplicationID@", new object[] { dr["tt_WIPID"], "", dr["tt_ClientID"], dr["tt_JobID"], dr["tt_ChargeAcID"], dr["tt_ChargeTypeID"], dr["tt_StageID"], dr["tt_Units"], LoginStaffID, TSStaffID, dr["tt_Date"], dr["tt_TSDay"], dr["tt_PostingDate"], dr["tt_Detail"], dr["tt_RateType"], DBNull.Value, DBNull.Value, dr["tt_ParentWIPID"], dr["tt_StartDateTime"], dr["tt_StateID"], CreatedByApplicationID });
                                            }
                                            else
                                            {
                                                serverResult = PELNELINServerSQL.SelectScalar(proUpdateWIP + "?@StateID@", new object[] { dr["tt_WIPID"], "", dr["tt_ClientID"], dr["tt_JobID"], dr["tt_ChargeAcID"], dr["tt_ChargeTypeID"], dr["tt_StageID"], dr["tt_Units"], LoginStaffID, TSStaffID, dr["tt_Date"], dr["tt_TSDay"], dr["tt_PostingDate"], dr["tt_Detail"], dr["tt_RateType"], DBNull.Value, DBNull.Value, dr["tt_ParentWIPID"], dr["tt_StartDateTime"], dr["tt_StateID"] });
                                            }
                                        }
                                        else if (Convert.ToInt32(dr["tt_status"]) == 2)
                                        {
                                            object recallStatus = PELNELINServerSQL.SelectScalar("tsp_PELNELIN_EXP_RecallSubmit ?@WIPID@?@StaffID@?@UserID@", new object[] { dr["tt_WIPID"], TSStaffID, LoginStaffID });
                                            // Exceptions in the follow-up to the recall are
                                            // dropped here so the loop moves on to the next row.
                                            // The recall call itself sits outside this try, so a
                                            // failure there reaches the outer catch.
                                            try
                                            {
                                                if (Convert.ToString(recallStatus) == "")
                                                {
                                                    if (hasLocalDatabase)
                                                    {
                                                        PELNELINLocalSQL.ExecuteNonQuery("UPDATE PELNELINTimeTrans SET tt_Submitted = 0, tt_SubmittedByID = ? WHERE tt_WIPID = ?", new object[] { LoginStaffID, dr["tt_WIPID"] });
                                                    }
                                                    else
                                                    {
                                                        PELNELINServerSQL.ExecuteNonQuery("UPDATE tblPELNELINTimeTrans SET tt_Submitted = 0, tt_SubmittedByID = ? WHERE tt_WIPID = ? AND tt_LocalDBID = ?", new object[] { LoginStaffID, dr["tt_WIPID"], localDBID });
                                                    }

                                                    if (expensesSubmitRequired)
                                                    {
                                                        // update the expense first
                                                        if (ExpensesEnabled)
                                                        {
                                                            if (Convert.ToInt32(dr["tt_ChargeTypeID"]) == 5 || Convert.ToInt32(dr["tt_ChargeTypeID"]) == 25)
                                                            {
                                                                // After a successful recall, the expense itself is
                                                                // sent again as an update.
                                                                serverResult = PELNELINFxExpense.UpdateServerWipExpense("update", dr, PELNELINLocalSQL, PELNELINServerSQL, this);
                                                                // Setting serverResult to null here means the shared result
                                                                // handling below is skipped for this row.
                                                                if (Convert.ToString(serverResult) == "OK")
                                                                {
                                                                    serverResult = null;
                                                                    updateTimesheetTimes = true;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            catch
                                            {
                                            }
                                        }
                                        else if (ExpensesEnabled && (Convert.ToInt32(dr["tt_ChargeTypeID"]) == 5 || Convert.ToInt32(dr["tt_ChargeTypeID"]) == 25))
                                        {
                                            // Expense rows that are not submitted are updated
                                            // through PELNELINFxExpense rather than the time-line
                                            // procedure.
                                            serverResult = PELNELINFxExpense.UpdateServerWipExpense("update", dr, PELNELINLocalSQL, PELNELINServerSQL, this);
                                        }
                                        else
                                        {
                                            if (HasCreatedByApplicationID == 1)
                                            {
                                                serverResult = PELNELINServerSQL.SelectScalar(proUpdateWIP + "?@CreatedByApplicationID@", new object[] { dr["tt_WIPID"], "", dr["tt_ClientID"], dr["tt_JobID"], dr["tt_ChargeAcID"], dr["tt_ChargeTypeID"], dr["tt_StageID"], dr["tt_Units"], LoginStaffID, TSStaffID, dr["tt_Date"], dr["tt_TSDay"], dr["tt_PostingDate"], dr["tt_Detail"], dr["tt_RateType"], DBNull.Value, DBNull.Value, dr["tt_ParentWIPID"], dr["tt_StartDateTime"], CreatedByApplicationID });
                                            }
                                            else
                                            {
                                                // The argument order follows proUpdateWIP. @WIPIDs
                                                // is sent as empty text, and Rate and CostRate are
                                                // sent as DBNull.
                                                serverResult = PELNELINServerSQL.SelectScalar(proUpdateWIP, new object[] { dr["tt_WIPID"], "", dr["tt_ClientID"], dr["tt_JobID"], dr["tt_ChargeAcID"], dr["tt_ChargeTypeID"], dr["tt_StageID"], dr["tt_Units"], LoginStaffID, TSStaffID, dr["tt_Date"], dr["tt_TSDay"], dr["tt_PostingDate"], dr["tt_Detail"], dr["tt_RateType"], DBNull.Value, DBNull.Value, dr["tt_ParentWIPID"], dr["tt_StartDateTime"] });
                                            }
                                        }
                                        
                                        if (serverResult != null)
                                        {
                                            string sWip = Convert.ToString(serverResult);
                                            if (traceEnabled)
                                            {
                                                traceText = string.Format("{0}Update status wipid={1}\n", traceText, sWip);
                                            }

                                            // Only the text "OK" clears the local offline flags.
                                            // Any other text leaves them set, so the row is sent
                                            // again on a later sync.
                                            if (sWip == "OK")
                                            {
                                                PELNELINLocalSQL.ExecuteNonQuery("UPDATE PELNELINTimeTrans SET tt_ModifiedOffline = 0, tt_CreatedOffline = 0 WHERE tt_WIPID = ?", new object[] { dr["tt_WIPID"] });
                                            }

                                            updateTimesheetTimes = true;
                                        }

                                        GarraLix.Services.Timesheets.debugCheck(60);
                                    }
                                    else if (Convert.ToInt32(dr["tt_Status"]) == 20 && Convert.ToInt32(dr["tt_WIPID"]) > 0)
                                    {
                                        object serverResult;
                                        if (ExpensesEnabled)
                                        {
                                            if (Convert.ToInt32(dr["tt_ChargeTypeID"]) == 5 || Convert.ToInt32(dr["tt_ChargeTypeID"]) == 25)
                                            {
                                                // With expenses enabled, expense rows are deleted
                                                // through PELNELINFxExpense and all other rows
                                                // through the delete procedure.
                                                serverResult = PELNELINFxExpense.DeleteServerWipExpense(Convert.ToInt32(dr["tt_WIPID"]), PELNELINServerSQL);
                                            }
                                            else
                                            {
                                                serverResult = PELNELINServerSQL.SelectScalar(proDeleteWIP, new object[] { dr["tt_WIPID"] });
                                            }
                                        }
                                        else
                                        {
                                            serverResult = PELNELINServerSQL.SelectScalar(proDeleteWIP, new object[] { dr["tt_WIPID"] });
                                        }

                                        if (serverResult != null)
                                        {
                                            // The local copy is removed only after the server
                                            // replies "OK". Any other reply keeps the row and its
                                            // flags, so the delete is retried on a later sync.
                                            if (Convert.ToString(serverResult) == "OK")
                                            {
                                                if (ExpensesEnabled)
                                                {
                                                    // Local expense records tied to this tt_WIPID are
                                                    // removed before the row itself.
                                                    PELNELINFxExpense.DeleteLocalWipExpenses(Convert.ToInt32(dr["tt_WIPID"]), PELNELINLocalSQL, currentTSStaffID, localDBID);
                                                }

                                                PELNELINLocalSQL.ExecuteNonQuery("DELETE FROM PELNELINTimeTrans WHERE tt_WIPID = ?", new object[] { dr["tt_WIPID"] });
                                            }

                                            updateTimesheetTimes = true;
                                        }
                                    }
                                    else if (Convert.ToInt32(dr["tt_Status"]) == 20 && Convert.ToInt32(dr["tt_WIPID"]) < 0)
                                    {
                                        if (ExpensesEnabled)
                                        {
                                            PELNELINFxExpense.DeleteLocalWipExpenses(Convert.ToInt32(dr["tt_WIPID"]), PELNELINLocalSQL, currentTSStaffID, localDBID);
                                        }

                                        PELNELINLocalSQL.ExecuteNonQuery("DELETE FROM PELNELINTimeTrans WHERE tt_WIPID = ?", new object[] { dr["tt_WIPID"] });
                                        updateTimesheetTimes = true;
                                    }
                                }
                            }
                        }

                        GarraLix.Services.Timesheets.debugCheck(70);
                        // The note for the period-end date is synced only when a local database
                        // exists and the local note is flagged as modified offline.
                        if (hasLocalDatabase)
                        {
                            // update timesheet notes if changed
                            if (Convert.ToInt32(PELNELINLocalSQL.SelectScalar("select count(*) from PELNELINTimesheetNote where StaffID = ? AND [Date] = ? AND ModifiedOffline = 1", new object[] { currentTSStaffID, objDS.Tables["timesheet"].Rows[0]["tsh_period_end"] })) > 0)
                            {
                                int updRes = 0;
                                string note = Convert.ToString(PELNELINLocalSQL.SelectScalar("select Notes from PELNELINTimesheetNote where StaffID = ? AND [Date] = ?", new object[] { currentTSStaffID, objDS.Tables["timesheet"].Rows[0]["tsh_period_end"] }));
                                // If the server already has a note for this staff member and date
                                // it is overwritten, even with empty text. Otherwise a new note is
                                // inserted.
                                if (Convert.ToInt32(PELNELINServerSQL.SelectScalar("select count(*) from tblPELNELINTimesheetNote where StaffID = ? AND [Date] = ?", new object[] { currentTSStaffID, objDS.Tables["timesheet"].Rows[0]["tsh_period_end"] })) > 0)
                                {
                                    updRes = PELNELINServerSQL.ExecuteNonQuery("update tblPELNELINTimesheetNote set Notes = ? where StaffID = ? AND [Date] = ?", new object[] { note, currentTSStaffID, objDS.Tables["timesheet"].Rows[0]["tsh_period_end"] });
                                }
                                else
                                {
                                    // An empty note, or one that is a single space, is not
                                    // inserted. It still counts as done (updRes = 1), so the local
                                    // flag is cleared.
                                    if (note != null && note.Length > 0 && note != " ")
                                    {
                                        updRes = PELNELINServerSQL.ExecuteNonQuery("insert into tblPELNELINTimesheetNote (StaffID,[Date],Notes) values (?,?,?)", new object[] { currentTSStaffID, objDS.Tables["timesheet"].Rows[0]["tsh_period_end"], note });
                                    }
                                    else
                                    {
                                        updRes = 1;
                                    }
                                }

                                // The local flag is cleared only when exactly one server row was
                                // written. Otherwise the note stays flagged and is retried on the
                                // next sync.
                                if (updRes == 1)
                                {
                                    updRes = PELNELINLocalSQL.ExecuteNonQuery("UPDATE PELNELINTimesheetNote SET ModifiedOffline = 0 where StaffID = ? AND [Date] = ? AND ModifiedOffline = 1", new object[] { currentTSStaffID, objDS.Tables["timesheet"].Rows[0]["tsh_period_end"] });
                                }
                            }
                        }
                    }

                    GarraLix.Services.Timesheets.debugCheck(75);
                    objDS1 = null;
                    // Runs even when the timesheet row was not found, so approval state is
                    // refreshed on every online call that reaches this point without an exception.
                    objDS1 = PELNELINServerSQL.SelectDataSet("tsp_PELNELINStaffDetails ?@StaffID@", new object[] { currentTSStaffID });

                    // Needs a single table with a single row that has both columns and a non-null
                    // LastApproved. Any other reply leads to the plain detail rebuild in the else
                    // branch.
                    if (objDS1 != null && objDS1.Tables.Count == 1 && objDS1.Tables[0].Rows.Count == 1 && objDS1.Tables[0].Columns.Contains("ReadyToApproveDate") && objDS1.Tables[0].Columns.Contains("LastApproved") && objDS1.Tables[0].Rows[0]["LastApproved"] != DBNull.Value)
                    {
                        // got back return from staffdetails - check if readytoapprove has changed and update timesheet table
                        System.DateTime LA = System.Convert.ToDateTime(objDS1.Tables[0].Rows[0]["LastApproved"]);
                        // Starts equal to LastApproved, so a missing or null ready-to-approve date
                        // falls into the reset branch below.
                        System.DateTime objDT2 = LA;
                        if (timesheetUserDr.Table.Columns.Contains("ReadyToApproveDate"))
                        {
                            // timesheetUserDr takes the server's ReadyToApproveDate value,
                            // including DBNull.
                            timesheetUserDr["ReadyToApproveDate"] = (objDS1.Tables[0].Rows[0]["ReadyToApproveDate"]);
                            if (timesheetUserDr["ReadyToApproveDate"] != DBNull.Value)
                            {
                                objDT2 = System.Convert.ToDateTime(timesheetUserDr["ReadyToApproveDate"]).Date;
                            }

                            // Example: with LastApproved on day 10 and ready-to-approve on day 24,
                            // status-0 periods that end on days 11 through 24 become status 1.
                            if (objDT2 > LA)
                            {
                                // onlineOnly selects the server table instead of the local one for
                                // this status change.
                                if (!onlineOnly)
                                {
                                    PELNELINLocalSQL.ExecuteNonQuery("update PELNELINTimesheet set tsh_status = 1 where tsh_emp_no = ? and tsh_status = 0 and tsh_period_end > ? and tsh_period_end <= ?", new object[] { currentTSStaffID, LA, objDT2 });
                                }
                                else
                                {
                                    PELNELINServerSQL.ExecuteNonQuery("update tblPELNELINTimesheet set tsh_status = 1 where tsh_emp_no = ? and tsh_status = 0 and tsh_period_end > ? and tsh_period_end <= ?", new object[] { currentTSStaffID, LA, objDT2 });
                                }
                            }
                            else
                            {
                                // Here the ready date is at or before LastApproved, so the second
                                // date test adds nothing. Every status-1 period that ends after
                                // LastApproved returns to 0; for example, with ready on day 8 and
                                // LastApproved on day 10, periods ending after day 10 are reset.
                                if (!onlineOnly)
                                {
                                    PELNELINLocalSQL.ExecuteNonQuery("update PELNELINTimesheet set tsh_status = 0 where tsh_emp_no = ? and tsh_status = 1 and tsh_period_end > ? and tsh_period_end >= ?", new object[] { currentTSStaffID, LA, objDT2 });
                                }
                                else
                                {
                                    PELNELINServerSQL.ExecuteNonQuery("update tblPELNELINTimesheet set tsh_status = 0 where tsh_emp_no = ? and tsh_status = 1 and tsh_period_end > ? and tsh_period_end >= ?", new object[] { currentTSStaffID, LA, objDT2 });
                                }
                            }
                        }

                        if (!TSTSCapplies)
                        {
                            // When the timesheet row was not found, the dates are still today, so
                            // only today's details are rebuilt.
                            CreateTimesheetDetails(dateFrom, dateTo, 0);
                            RefreshExpensesApprovalStatus();
                        }
                        else
                        {
                            // A changed LastApproved leads to a full reload. LastApproved is
                            // stored on timesheetUserDr first, then periods are reloaded, details
                            // are rebuilt from LA to LatestHistoryPeriod, and the current
                            // timesheet is set again.
                            if (LA != TSLastApproved)
                            {
                                timesheetUserDr["LastApproved"] = LA;
                                LoadTimesheetPeriods();
                                CreateTimesheetDetails(LA, LatestHistoryPeriod, 0);
                                RefreshExpensesApprovalStatus();
                                SetTSCCurrentTimesheet();
                                // if this is updating the current wipped timesheet and it is no longer available to be dealt with swap to current timesheet
                                if (timesheetID == SelectedTimesheet && Convert.ToInt32(PELNELINLocalSQL.SelectScalar("select count(*) from PELNELINTimesheet where tsh_emp_no = ? and tsh_unique_ref = ?", new object[] { currentTSStaffID, timesheetID })) == 0)
                                {
                                    // Availability is judged by a local count of PELNELINTimesheet
                                    // rows for this staff member and timesheetID. A count of 0
                                    // means the reload no longer includes it.
                                    SelectedTimesheet = CurrentWeeksTimesheetID;
                                }
                            }
                            else
                            {
                                if (updateTimesheetTimes)
                                {
                                    GarraLix.Services.Timesheets.debugCheck(81);
                                    // With LastApproved unchanged, details are rebuilt from the
                                    // existing TSLastApproved to LatestHistoryPeriod.
                                    CreateTimesheetDetails(TSLastApproved, LatestHistoryPeriod, 0);
                                    GarraLix.Services.Timesheets.debugCheck(82);
                                    RefreshExpensesApprovalStatus();
                                }
                            }
                        }
                    }
                    else
                    {
                        // Reached when the staff details are missing or incomplete, including a
                        // null LastApproved. Details are still rebuilt from TSLastApproved.
                        if (updateTimesheetTimes)
                        {
                            {
                                GarraLix.Services.Timesheets.debugCheck(90);
                                CreateTimesheetDetails(TSLastApproved, LatestHistoryPeriod, 0);
                                RefreshExpensesApprovalStatus();
                                GarraLix.Services.Timesheets.debugCheck(95);
                            }
                        }
                    }
                }
                catch
                {
                }
                finally
                {
                    // Called on every path once the transaction has begun, including after an
                    // exception that the empty catch dropped.
                    GarraLix.Database.PmsSqliteDB.UserSqliteEndTransaction(false);
                }
            }

            return traceText;
        }

        /// <summary>
        /// The only action is evaluating the ConnectedOnline property, so any effect of this call
        /// comes from that property's getter.
        /// </summary>
        public void TimesheetCheckForServerUpdates(int timesheetID)
        {
            _ = ConnectedOnline;
        }
    }
}
