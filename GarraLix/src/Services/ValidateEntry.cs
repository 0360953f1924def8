/*
 * Loads one timesheet period from the local store into a DataSet and validates its time and
 * expense rows, partly on the client and partly through a server stored procedure.
 * TimesheetDataLoad builds the "timesheet", "tshdetail", "tshexpense" and, with expenses enabled,
 * "wipexpenses" tables and links them by relations. ValidateDataRow reloads that DataSet, runs
 * CustomData("ONNEWTIMESHEET") once per sheet to set lockdown, PTO and SFT state, then calls
 * ValidateTshdetail for one row or for every pending row. ValidateTshdetail checks required
 * fields, packs the time row and its expenses into a text payload for the server, and maps the
 * errors it returns onto row and column errors. Instance fields carry state between calls, so a
 * load must come before any validation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

using GarraLix.Database;

namespace GarraLix.Services
{
    public class ValidateEntry
    {
        /// <summary>
        /// Names of the tshdetail columns that the load query adds beyond the tsd_ fields;
        /// tt_StateID is only selected when the state column option is on.
        /// </summary>
        private static String[] extraTimeColumns = { "tt_WIPID", "tt_ChargeTypeID", "tt_StateID", "SelectedForApproval", "tt_StartDateTime" };
        /// <summary>
        /// Names of the tshexpense columns beyond the core tsx_ fields, including the tt_WIPStatus
        /// family that is only selected when CanadianExpensesStyle is above zero.
        /// </summary>
        private static String[] extraExpenseColumns = { "tsx_job_no", "tsx_cl_no", "tsx_tran_type", "tsx_work_type", "tsx_tran_status", "tsx_trans_date", "tsx_bill_ind", "tsx_posting_date", "tsx_modified", "tt_WIPID", "tsx_rate", "tt_ChargeTypeID", "SelectedForApproval", "tt_WIPStatusID", "tt_WIPLastStatusProcessedByID", "tt_WIPStatusAssignedToID", "tt_WIPRejectionID" };
        /// <summary>
        /// The same expense fields as the tsx_ names, but without their prefix.
        /// </summary>
        private static String[] extraExpenseParentColumns = { "job_no", "cl_no", "tran_type", "work_type", "trans_date", "bill_ind", "rate" };

        /// <summary>
        /// Timesheet ID for which CustomData("ONNEWTIMESHEET") last ran. Starting at -1 means the
        /// first ValidateDataRow call always runs it, and later calls only rerun it when the
        /// selected sheet changes.
        /// </summary>
        private int PTOCheckTimesheet = -1;
        /// <summary>
        /// 0 when PTO checks are off, 1 when only BenefitYearID1 is active, 2 when a second,
        /// different benefit year is also active. Any value above zero sends rows on PTO charge
        /// accounts through ValidatePTOTimesheet.
        /// </summary>
        private int ptoYearsActive = 0;
        /// <summary>
        /// Lookup string of PTO charge accounts in the form ":acc;benefit:acc;benefit:", for
        /// example ":12;3:15;0:". It is null until LoadPtoChargeaccs runs and ":" when the server
        /// returned none. Lookups search for ":acc;" so that account 1 does not match account 12.
        /// </summary>
        private String ptoChargeAccList = null;
        /// <summary>
        /// False only during the first PtoTotals call after ONNEWTIMESHEET, so approved rows
        /// (status 19) fill the baseline slots 1 and 3. After that it is true, so later totals put
        /// every row in slot 0 or 2 and subtract the baseline, leaving only the change.
        /// </summary>
        private bool ptoApprovedTotal = false;

        /// <summary>
        /// Index 0 is the current benefit year and index 1 is the next one. A row dated after
        /// ptoYearEnd[0] counts toward the next year's slots in ptoTime.
        /// </summary>
        private DateTime[] ptoYearEnd = { DateTime.Today, DateTime.Today };
        private int[] ptoYearID = { 0, 1 };

        /// <summary>
        /// Re-entry guard. While ValidatePTOTimesheet validates each PTO row, this stops
        /// ValidateTshdetail from turning back into the PTO path and recursing.
        /// </summary>
        private bool ptoAlreadyValidating = false;
        /// <summary>
        /// PTO hour totals. Slots 0 and 2 hold the current-year and next-year totals. Slots 1 and 3
        /// hold their approved baselines. Slots 4 and 5 hold the unapproved current-year and
        /// next-year hours for the benefit type being validated. timeValuesToString sends all six
        /// to the server.
        /// </summary>
        private decimal[] ptoTime = { 0,0,0,0,0,0 };

        /// <summary>
        /// Set from EnforceSFT in ONNEWTIMESHEET. While it is true, timeValuesToString appends
        /// SFTDayTotals for rows on PTO or SFT charge accounts.
        /// </summary>
        private bool sftValidationRequired = false;
        /// <summary>
        /// SFT charge account lookup built in ONNEWTIMESHEET, null until loaded and ":" if the
        /// server returned none. SFTDayTotals searches it for ":acc:".
        /// </summary>
        private String sftChargeAccList = null;

        /// <summary>
        /// TimesheetDataLoad sets this to true on every call, so the table prefix it derives there
        /// is always empty.
        /// </summary>
        private bool hasLocalDB = true;
        /// <summary>
        /// Prepended to the time-transaction and expense table names in the load queries. It is
        /// "tbl" only when hasLocalDB is false.
        /// </summary>
        private String timeTransTablePrefix = "";
        private PELNELINUser currentUser = null;
        /// <summary>
        /// ID of the loaded timesheet. -1 means nothing is loaded or the last load found no single
        /// header row. -2 is set by ValidateDataRow to force TimesheetDataLoad to sync before
        /// loading, because it differs from every real ID.
        /// </summary>
        private int currentTimesheetID = -1;
        /// <summary>
        /// -1 until the employee's DefaultStateID has been read. Once read, it is the default for
        /// new rows' tt_StateID and the value GETSTATESFORJOB may add to a job's state list.
        /// </summary>
        private int currentEmpDefaultStateID = -1;
        /// <summary>
        /// Period end of the loaded sheet. It is the posting-date default for new expenses and the
        /// WIP date sent in each payload line.
        /// </summary>
        private DateTime currentWIPDate = new DateTime(0);
        /// <summary>
        /// Period end, or the employee's leave date when that falls inside the period. Undated time
        /// rows get this date, and it is the end date passed to the server validation procedure.
        /// </summary>
        private DateTime lastValidDate = new DateTime(0);
        /// <summary>
        /// Only assigned when the server reports an active lockdown whose date is not before the
        /// period start.
        /// </summary>
        private DateTime lockdownDate;
        private PmsServerIO serverSQL = new PmsServerIO();
        private PmsSqliteIO localSQL = null;
        private bool currentShowStateColumn = false;
        private bool currentExpenseSubmitRequired = false;
        private bool timeTextRequired;
        private bool expenseTextRequired;
        /// <summary>
        /// The working DataSet that TimesheetDataLoad replaces on every load. Validation, PTO
        /// totals and CustomData lookups all read its "timesheet" header row.
        /// </summary>
        private DataSet timesheetDS = null;
        /// <summary>
        /// Read from an employee preference when expenses are disabled. When set, expense rows are
        /// loaded by unapproved status or period range, and the expense query then takes three
        /// parameters instead of two.
        /// </summary>
        private bool mibeMexNoExpenseApproval = false;
        /// <summary>
        /// Lookup caches for CustomData("EXPENSEMODULE"). Each is filled on first request from the
        /// server when online, otherwise from the local store, and is kept until ClearDSCache.
        /// </summary>
        private DataSet expDSExpenseTypes = null;
        private DataSet expDSCountries = null;
        private DataSet expDSVatRates = null;
        private DataSet expDSCurrencies = null;
        private DataSet expDSProvince = null;
        private DataSet expDSExpensesVatRates = null;

        /// <summary>
        /// Expense column whose date goes into the posting-date field of the payload. With expenses
        /// enabled the load query swaps tt_TSDay and tt_PostingDate, so this becomes tsx_trans_date
        /// to keep sending the same underlying value.
        /// </summary>
        private String validatePostingDate = "tsx_posting_date";
        /// <summary>
        /// Rows whose tsd_tran_status is above this value are skipped by ValidateTshdetail unless a
        /// child expense has changed. Loaded statuses 10 and 19 therefore return 0 without being
        /// checked.
        /// </summary>
        private int validationStatusLevel = 3;
        /// <summary>
        /// Reset by ValidateDataRow before each load and set by TimesheetDataLoad when it synced
        /// the sheet first.
        /// </summary>
        private bool doneSync = false;
        /// <summary>
        /// Guard for ValidateTshdetail(DataRow, int). A nested call while one is running returns
        /// -99 at once, and the finally block always clears it.
        /// </summary>
        private bool alreadyValidating = false;
        /// <summary>
        /// Reset to -1 for each expense and filled from PELNELINFxExpense when
        /// CanadianExpensesStyle is 1. expenseValuesToString appends it only when it is not
        /// negative.
        /// </summary>
        private int glCodeID = -1;
        private int provinceID = -1;
        /// <summary>
        /// When nonzero, only the child expense whose tsx_exp_seq_no equals this value is packed
        /// into the payload. It is set while validating a single expense through its parent and
        /// reset to 0 in a finally block.
        /// </summary>
        private int filteredExpenseValidation = 0;
        /// <summary>
        /// Causes EXPENSE_RECEIPTS_PATH_EMPTY to be read only once per instance, on the first
        /// expense that needs a receipt check.
        /// </summary>
        private bool refreshExpenseReceiptsPathEmpty = true;
        /// <summary>
        /// Cleared as soon as any checked expense has a non-blank ReceiptFile. After that, a
        /// required receipt is only reported when the row itself has no file.
        /// </summary>
        private bool expenseReceiptsPathEmpty = true;
        /// <summary>
        /// Receipt checks in CheckReceiptRequired run only while this is true. It is loaded from
        /// the EXPENSE_RECEIPTS_PATH_EXISTS option with the receipts folder as its argument.
        /// </summary>
        private bool receiptsFolderExists = false;
        private String receiptsFolder = "";
        private String receiptsFolderCurrentClaim = "";
        /// <summary>
        /// TSStaffID for which the receipt settings were last read. The -1 start forces a read on
        /// first use, and a change of staff forces another.
        /// </summary>
        private int initReceiptData = -1;


        /// <summary>
        /// Captures the current user and local data access from the Timesheets statics.
        /// ValidateDataRow later compares this captured user with Timesheets.CurrentUser to detect
        /// that the user object was replaced.
        /// </summary>
        public ValidateEntry() 
        {
            currentUser = Timesheets.CurrentUser;
            localSQL = Timesheets.PELNELINLocalSQL;
        }

        /// <summary>
        /// Drops the cached lookup DataSets so the next EXPENSEMODULE request reloads them.
        /// COUNTRYCURRENCIES and job-specific expense types are fetched each time anyway and are
        /// not affected.
        /// </summary>
        public void ClearDSCache()
        {
            expDSExpenseTypes = null;
            expDSCountries = null;
            expDSVatRates = null;
            expDSCurrencies = null;
            expDSProvince = null;
            expDSExpensesVatRates = null;
        }

        /// <summary>
        /// Validate a single timesheet data row
        /// </summary>
        /// <param name="rowToValidate">The timesheet data row to be validated</param>
        /// <returns></returns>
        public String ValidateDataRow(DataRow rowToValidate)
        {
            // Defaults validateExpenses to false. A null row then validates every pending time
            // row, and a non-null row still picks its table from its own columns.
            return ValidateDataRow(rowToValidate, false);
        }

        /// <summary>
        /// Validates one row, or the whole selected timesheet when rowToValidate is null, and
        /// returns the last error text. The result is empty when the row passed, when the sheet was
        /// already fully validated, or when offline. It is "donesync" when a full expense pass
        /// stored a new valid status and triggered a sync.
        /// </summary>
        public String ValidateDataRow(DataRow rowToValidate, Boolean validateExpenses)
        {
            // Defaults name the time table and its columns. The branches below switch them to the
            // expense table when expenses are being validated.
            String rc = "";
            String tableName = "tshdetail";
            String statusColumn = "tsd_tran_status";
            String seqNoColumn = "tsd_seq_no";
            String modifiedColumn = "tsd_modified";
            Boolean somethingUpdated = false;

            // Only reports that the captured user differs from Timesheets.CurrentUser. Validation
            // continues with the captured instance.
            if (currentUser.SelectedTimesheet != Timesheets.CurrentUser.SelectedTimesheet)
            {
                PELNELINGlobal.InfoMessage("New instance of currrentUser detected");
            }
            // -1 means no sheet chosen, so the current week's sheet becomes the selection used for
            // loading and for the full-validation marker.
            if (currentUser.SelectedTimesheet == -1)
            {
                currentUser.SelectedTimesheet = currentUser.CurrentWeeksTimesheetID;
            }

            // Offline there is no server validation. A supplied row is marked with error status 2,
            // and an empty string is returned.
            if (currentUser.ConnectedOnline)
            {
                // A negative marker means no full pass has run yet. Setting currentTimesheetID to
                // -2 makes TimesheetDataLoad sync the sheet from the server before loading it.
                if (Timesheets.lastTimesheetFullyValidated < 0)
                {
                    currentTimesheetID = -2;
                }
                try
                {
                    if (rowToValidate == null)
                    {
                        // Time and expense full passes share one marker. After a full time pass on
                        // a sheet, a full expense pass on the same sheet returns at once, and the
                        // reverse is also true.
                        if (validateExpenses)
                        {
                            tableName = "tshexpense";
                            statusColumn = "tsx_tran_status";
                            seqNoColumn = "tsx_seq_no";
                            modifiedColumn = "tsx_modified";
                            if (currentUser.SelectedTimesheet == Timesheets.lastTimesheetFullyValidated)
                                return rc;
                            Timesheets.lastTimesheetFullyValidated = currentUser.SelectedTimesheet;
                        }
                        else
                        {
                            if (currentUser.SelectedTimesheet == Timesheets.lastTimesheetFullyValidated)
                                return rc;
                            Timesheets.lastTimesheetFullyValidated = currentUser.SelectedTimesheet;
                        }
                    }
                    else
                    {
                        // Only expense rows have tsx_value, so its presence selects the expense
                        // table. The seq column becomes tsx_exp_seq_no, but the single-row branch
                        // below matches on tt_WipID anyway.
                        if (rowToValidate.Table.Columns.Contains("tsx_value"))
                        {
                            tableName = "tshexpense";
                            statusColumn = "tsx_tran_status";
                            seqNoColumn = "tsx_exp_seq_no";
                        }
                    }

                    doneSync = false;
                    // The DataSet is rebuilt on every call so validation sees the rows as last
                    // stored. The row passed in belongs to the caller's table, not to timesheetDS.
                    TimesheetDataLoad(currentUser.SelectedTimesheet);

                    // ONNEWTIMESHEET must run after the load because it reads the new header row
                    // and tshdetail. It sets the lockdown date, PTO years and baseline totals, and
                    // the SFT flag before any row is validated.
                    if (PTOCheckTimesheet != currentUser.SelectedTimesheet)
                    {
                        PTOCheckTimesheet = currentUser.SelectedTimesheet;
                        CustomData("ONNEWTIMESHEET", "0", "");
                    }

                    foreach (DataRow tsd in timesheetDS.Tables[tableName].Rows)
                    {
                        // A full pass picks rows that are errored (status 2), unsaved (tt_WipID
                        // below 1) or locally modified. Time passes also skip the placeholder row
                        // whose seq is -999999999. For example, a saved, unmodified row with
                        // status 0 is not revalidated.
                        if (rowToValidate == null)
                        {
                            //validate all the non-approved time records
                            if (tsd.Table.Columns.Contains(statusColumn) &&
                                ((Convert.ToInt32(tsd[statusColumn]) == 2) ||
                                 (Convert.ToInt32(tsd["tt_WipID"]) < 1) ||
                                 ((tsd.Table.Columns.Contains(modifiedColumn)) && (Convert.ToInt32(tsd[modifiedColumn]) > 0))) &&
                                 (validateExpenses || Convert.ToInt32(tsd[seqNoColumn]) != -999999999))
                            {
                                try
                                {
                                    // Status 3 means the row passed server validation. Any row
                                    // error turns the stored status into 2, with the error text
                                    // saved beside it.
                                    int resultStatus = this.ValidateTshdetail(tsd);
                                        rc = "";
                                        if (tsd.HasErrors)
                                        {
                                            rc = tsd.RowError;
                                            resultStatus = 2;
                                        }
                                        // Writes the outcome back to the local time transaction
                                        // unless it is approved. somethingUpdated is only set when
                                        // exactly one record changed and the status is 3, which
                                        // later triggers a refresh and sync.
                                        if ((localSQL.ExecuteNonQuery("update PELNELINTimetrans set tt_ModifiedOffline = 3, tt_status = ?, tt_ErrorMessage = ? WHERE tt_WIPID = ? AND tt_Approved <> 1 ", new Object[] { resultStatus, rc, tsd["tt_WIPID"].ToString() }) == 1) && (resultStatus == 3))
                                        {
                                            somethingUpdated = true;
                                        }
                                }
                                catch
                                {
                                    //error saving status at low level so just ignore
                                }
                            }
                        }
                        else
                        {
                            //validate only the selected transaction
                            if (tsd["tt_WipID"].ToString() == rowToValidate["tt_WipID"].ToString())
                            {
                                // The match is on tt_WipID text. The loop breaks after the first
                                // match, so duplicates beyond the first are ignored.
                                try
                                {
                                    int resultValue = ValidateTshdetail(tsd);
                                    // Copies the status to the caller's row because the validated
                                    // row lives in timesheetDS, not in the caller's grid table.
                                    rowToValidate["tt_Status"] = resultValue;
                                    if (tsd.HasErrors)
                                    {
                                        rc = tsd.RowError;
                                        rowToValidate.RowError = rc;
                                        // Copies each column error to the same-named caller
                                        // column. Errors on tsd_cl_no go to tt_ClientID because
                                        // the load query holds the client ID in tsd_cl_no, while
                                        // caller tables may only have tt_ClientID.
                                        foreach (DataColumn dc in tsd.GetColumnsInError())
                                        {
                                            if (rowToValidate.Table.Columns.Contains(dc.ColumnName))
                                            {
                                                rowToValidate.SetColumnError(dc.ColumnName, tsd.GetColumnError(dc.ColumnName));
                                            }
                                            else
                                            {
                                                String columnName = dc.ColumnName.ToLower();
                                                if ((columnName == "tsd_cl_no") && (rowToValidate.Table.Columns.Contains("tt_ClientID")))
                                                {
                                                    rowToValidate.SetColumnError("tt_ClientID", tsd.GetColumnError(dc.ColumnName));
                                                }
                                            }
                                        }
                                    }
                                    break;
                                }
                                catch (Exception ex)
                                {
                                    // An exception during single-row validation is returned as the
                                    // row's error text instead of being shown.
                                    rc = ex.Message;
                                    break;
                                }
                            }
                        }
                    }
                    if (somethingUpdated)
                    {
                        // Forces a refresh so the grid picks up the statuses just stored, then
                        // syncs the selected sheet.
                        Timesheets.CurrentUser.TimesheetRefreshRequired = true;
                        Timesheets.CurrentUser.TimesheetSync(Timesheets.CurrentUser.SelectedTimesheet);
                        if (validateExpenses)
                        {
                            rc = "donesync";
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure in loading or validation is shown to the user. rc keeps whatever
                    // error text was collected before the failure.
                    PELNELINGlobal.ShowPmsErrorMessage(ex.Message);
                }
            }
            else
            {
                if (rowToValidate != null)
                {
                    rowToValidate["tt_Status"] = 2;
                }
            }
            return rc;
        }

        /// <summary>
        /// Rebuilds timesheetDS for one sheet. It reads the header row, then the time rows into
        /// "tshdetail" and the expense rows into "tshexpense", renumbers them, links expenses to
        /// time rows, and sets column defaults for new rows. It ends with AcceptChanges so every
        /// loaded row has an Original version. A sheet ID of -1 loads the current week.
        /// </summary>
        public void TimesheetDataLoad(int timesheetID)
        {
            String columns = "";
            // The Canadian-style status columns are only selected when that style is on. Its
            // default status is set near the end of the load.
            if (currentUser.CanadianExpensesStyle > 0)
            {
                columns = "tt_WIPStatusID,tt_WIPLastStatusProcessedByID,tt_WIPStatusAssignedToID,tt_WIPRejectionID, ";
            }
            hasLocalDB = true;
            if (hasLocalDB)
            {
                timeTransTablePrefix = "";
            }
            else
            {
                timeTransTablePrefix = "tbl";
            }

            // Syncs from the server before loading, but only online, only when a sheet was loaded
            // before or -2 forced it, and only when the sheet changed or none is selected. The
            // user's refresh flag is saved and restored so the forced refresh does not leak into
            // the caller's state.
            if ((currentTimesheetID != -1) && (currentUser.ConnectedOnline) && ((currentUser.SelectedTimesheet == -1) || (currentTimesheetID != timesheetID)))
            {
                if (Convert.ToBoolean(currentUser.GetEmpprefOption((int)GarraLix.Interfaces.EmployeePreference.DisableTimesheetSyncBeforeLoad)) == false)
                {
                    bool savedRefreshRequired = currentUser.TimesheetRefreshRequired;
                    currentUser.TimesheetRefreshRequired = true;
                    currentUser.TimesheetSync(timesheetID);
                    currentUser.TimesheetRefreshRequired = savedRefreshRequired;
                    doneSync = true;
                }
            }
            // Cleared first so that a failed header read leaves no sheet marked as loaded.
            currentTimesheetID = -1;
            // Read from employee options into the flags that ValidateTshdetail uses to demand
            // non-blank comment text on time and expense rows.
            timeTextRequired = Convert.ToBoolean(currentUser.GetEmpprefOption(109));
            expenseTextRequired = Convert.ToBoolean(currentUser.GetEmpprefOption(110));
            currentShowStateColumn = Convert.ToBoolean(currentUser.CustomOption("OPTIONS", "USE_STATE_COLUMNS", "false"));
            currentExpenseSubmitRequired = Convert.ToBoolean(currentUser.CustomOption("OPTIONS", "EXPENSE_SUBMIT_REQUIRED_INTERNAL", "false"));

            // Extra select columns. tt_StateID is only present when state columns are on, and
            // tt_StartDateTime is always read through datetime() for the midnight check in
            // ValidateTshdetail.
            String showStateColumn = " ";
            if (currentShowStateColumn)
            {
                showStateColumn = ",tt_StateID ";
            }
            if (!hasLocalDB)
            {
                if (currentShowStateColumn)
                {
                    showStateColumn = ",isnull(tt_StateID,0) as tt_StateID ";
                }
            }
            showStateColumn += ",datetime(tt_StartDateTime) as tt_StartDateTime ";

            if (timesheetID == -1)
            {
                timesheetID = currentUser.CurrentWeeksTimesheetID;
            }

            //Get timesheet data
            timesheetDS = localSQL.SelectNamedDataSet("timesheet", "select * from PELNELINTimesheet where tsh_unique_ref = ?", new Object[]{timesheetID});
            // Exactly one header row is required. Zero or several rows skip the rest of the load,
            // leaving currentTimesheetID at -1 and timesheetDS as returned.
            if ((timesheetDS != null) && (timesheetDS.Tables[0].Rows.Count == 1))   //Ensure only 1 row is returned
            {
                currentTimesheetID = timesheetID;
                currentWIPDate = Convert.ToDateTime(timesheetDS.Tables["timesheet"].Rows[0]["tsh_period_end"]);
                lastValidDate = currentWIPDate;
                // A leave date inside the period becomes the last valid date. DBNull and dates at
                // or before the parsed cutoff are treated as no leave date.
                if ((currentUser.TimesheetUserDetails["LeaveDate"] != DBNull.Value) && (Convert.ToDateTime(currentUser.TimesheetUserDetails["LeaveDate"]) > DateTime.Parse("01-JAN-1801")) && (Convert.ToDateTime(currentUser.TimesheetUserDetails["LeaveDate"]) < currentWIPDate))
                {
                    lastValidDate = Convert.ToDateTime(currentUser.TimesheetUserDetails["LeaveDate"]);
                }

                //Get transaction data
                int tsStatus = 0;
                // The sheet counts as history when it ends on or before the last approved date and
                // TSTSCapplies is set. History sheets are neither queried nor reset on the server
                // side.
                Boolean hasHistory = (currentWIPDate <= currentUser.TSLastApproved) && (currentUser.TSTSCapplies);
                if ((currentUser.ConnectedOnline) && (!hasHistory))
                {
                    // Online, the count of ready-to-approve records for this staff member and date
                    // becomes tsh_status, so any nonzero count marks the sheet as submitted. The
                    // count is written back to the stored header.
                    tsStatus = Convert.ToInt32(serverSQL.SelectScalar("select count(*) from tblReadyToApprove where StaffID = ? and TimeSheetDate = ?", new Object[]{currentUser.TSStaffID, currentWIPDate}));
                    timesheetDS.Tables["timesheet"].Rows[0]["tsh_status"] = tsStatus;
                    //Set status in local db Timesheet table if sync takes place
                    if (hasLocalDB)
                    {
                        localSQL.ExecuteNonQuery("update PELNELINTimesheet set tsh_status = ? where tsh_unique_ref = ?", new Object[]{tsStatus, timesheetID});
                    }
                    else
                    {
                        serverSQL.ExecuteNonQuery("update tblPELNELINTimesheet set tsh_status = ? where tsh_unique_ref = ?", new Object[]{tsStatus, timesheetID});
                    }
                }
                else
                {
                    // For a history sheet online, a nonzero stored status is reset to 0. Offline,
                    // the stored status is used as it is.
                    if (currentUser.ConnectedOnline && (Convert.ToInt32(timesheetDS.Tables["timesheet"].Rows[0]["tsh_status"]) != 0))
                    {
                        tsStatus = 0;
                        timesheetDS.Tables["timesheet"].Rows[0]["tsh_status"] = tsStatus;
                        if (hasLocalDB)
                        {
                            localSQL.ExecuteNonQuery("update PELNELINTimesheet set tsh_status = ? where tsh_unique_ref = ?", new Object[]{tsStatus, timesheetID});
                        }
                        else
                        {
                            serverSQL.ExecuteNonQuery("update tblPELNELINTimesheet set tsh_status = ? where tsh_unique_ref = ?", new Object[]{tsStatus, timesheetID});
                        }
                    }

                    tsStatus = Convert.ToInt32(timesheetDS.Tables["timesheet"].Rows[0]["tsh_status"]);
                }
                // Charge types selected as time rows and as expense rows. With
                // DisableNonChargeable only the second type of each pair is loaded.
                String tChargeAcList = " tt_ChargeTypeID in (4,24) ";
                String eChargeAcList = " tt_ChargeTypeID in (5,25) ";
                String showValuePlus = "";
                if (currentUser.DisableNonChargeable)
                {
                    tChargeAcList = " tt_ChargeTypeID = 24 ";
                    eChargeAcList = " tt_ChargeTypeID = 25 ";
                }


                if (currentUser.TSTSCapplies)
                {
                    // Under TSTSCapplies, only rows dated exactly on the period end are loaded.
                    // Aliases map the tt_ columns onto tsd_ names, and tt_ClientID sits in
                    // tsd_seq_no until the loop below moves it to tsd_cl_no.
                    String hdQuery = "select " + timesheetID.ToString() + " as tsd_unique_ref,cast(0 as int) as tsd_batch_no,tt_ClientID as tsd_seq_no,tt_JobID as tsd_job_no,' ' as tsd_cl_no,1 as tsd_tran_type,tt_StageID as tsd_work_type,tt_Approved as tsd_tran_status,tt_TSDay as tsd_trans_date,tt_ChargeAcID as tsd_sub_analysis,tt_Units as tsd_trans_time," +
                  "tt_RateType as tsd_bill_ind,tt_ModifiedOffline as tsd_modified,0 as tsd_exp_count,tt_Detail as tsd_text,(0.00 * 0.1) as tsd_cost_val,(0.00 * 0.1) as tsd_chg_val,(0.00 * 0.1) as tsd_expb_val,0 as tsd_dest_office,0 as tsd_srce_office, tt_WIPID as tt_WIPID,tt_rate as tsd_rate,0 as SelectedForApproval,tt_ChargeTypeID,tt_Status as LocalErrorStatus " + showStateColumn +
                  "from " + timeTransTablePrefix + "PELNELINTimeTrans WHERE tt_StaffID = ? AND tt_Date = ? AND " + tChargeAcList + " AND tt_Status < 20 order by tt_TSDay, tt_JobID, tt_ChargeAcID, tt_RateType";
                    timesheetDS.Merge(localSQL.SelectNamedDataSet("tshdetail", hdQuery, new Object[] { timesheetDS.Tables["timesheet"].Rows[0]["tsh_emp_no"], timesheetDS.Tables["timesheet"].Rows[0]["tsh_period_end"] }));
                }
                else
                {
                    // Without TSTSCapplies, rows are loaded for the whole period. Ties are ordered
                    // by approved rows first and then by WIP ID.
                    String hdQuery = "select " + timesheetID.ToString() + " as tsd_unique_ref,cast(0 as int) as tsd_batch_no,tt_ClientID as tsd_seq_no,tt_JobID as tsd_job_no,' ' as tsd_cl_no,1 as tsd_tran_type,tt_StageID as tsd_work_type,tt_Approved as tsd_tran_status,tt_TSDay as tsd_trans_date,tt_ChargeAcID as tsd_sub_analysis,tt_Units as tsd_trans_time," +
                  "tt_RateType as tsd_bill_ind,tt_ModifiedOffline as tsd_modified,0 as tsd_exp_count,tt_Detail as tsd_text,(0.00 * 0.1) as tsd_cost_val,(0.00 * 0.1) as tsd_chg_val,(0.00 * 0.1) as tsd_expb_val,0 as tsd_dest_office,0 as tsd_srce_office, tt_WIPID as tt_WIPID,tt_rate as tsd_rate,0 as SelectedForApproval,tt_ChargeTypeID,tt_Status as LocalErrorStatus " + showStateColumn +
                  "from " + timeTransTablePrefix + "PELNELINTimeTrans WHERE tt_StaffID = ? AND tt_Date between ? and ? AND " + tChargeAcList + " AND tt_Status < 20 order by tt_TSDay, tt_JobID, tt_ChargeAcID, tt_RateType, tt_Approved DESC, tt_WIPID";
                    timesheetDS.Merge(localSQL.SelectNamedDataSet("tshdetail", hdQuery, new Object[] { timesheetDS.Tables["timesheet"].Rows[0]["tsh_emp_no"], timesheetDS.Tables["timesheet"].Rows[0]["tsh_period_start"], timesheetDS.Tables["timesheet"].Rows[0]["tsh_period_end"] }));
                }
                // Loaded time rows get seq numbers from 10001 upward, so three rows become 10001,
                // 10002 and 10003. These values never equal the placeholder's -999999999.
                int batchSeqNo = 10001;
                foreach (DataRow tsd in timesheetDS.Tables["tshdetail"].Rows) {
                    // Charge type 4 rows become tran_type 0. ValidateTshdetail then applies the
                    // shorter required-field list to them.
                    if (Convert.ToInt32(tsd["tt_ChargeTypeID"]) == 4)
                    {
                        tsd["tsd_tran_type"] = 0;
                    }
                    if (tsd["tsd_trans_date"] == DBNull.Value)
                    {
                        tsd["tsd_trans_date"] = lastValidDate;
                    }
                    // Normalises status. Null becomes 0 and any approved value becomes 19. A
                    // stored local error (LocalErrorStatus 2) shows as 2 unless the row is
                    // approved, and a submitted sheet (tsStatus above 0) shows unapproved rows as
                    // 10.
                    if (tsd["tsd_tran_status"] == DBNull.Value) {
                        tsd["tsd_tran_status"] = 0;
                    }
                    else if (Convert.ToInt32(tsd["tsd_tran_status"]) != 0) {
                        tsd["tsd_tran_status"] = 19;
                    }

                    //Global jobstatus is like an error message, appended to the main status field
                    if ((tsd["LocalErrorStatus"] != DBNull.Value) && (Convert.ToInt32(tsd["LocalErrorStatus"]) == 2) && (Convert.ToInt32(tsd["tsd_tran_status"]) != 19))
                    {
                        tsd["tsd_tran_status"] = 2;
                    }

                    if ((tsStatus > 0) && (Convert.ToInt32(tsd["tsd_tran_status"]) < 19))
                    {
                        tsd["tsd_tran_status"] = 10;
                    }
                    // The client ID is moved into tsd_cl_no before tsd_seq_no is overwritten with
                    // the batch sequence.
                    tsd["tsd_cl_no"] = tsd["tsd_seq_no"].ToString();
                    tsd["tsd_seq_no"] = batchSeqNo++;
                }
                // LocalErrorStatus was only needed to seed tsd_tran_status, so it is removed from
                // the table.
                timesheetDS.Tables["tshdetail"].Columns.Remove("LocalErrorStatus");

                // The key columns are widened to Int64 so they match the expense key columns when
                // the composite relation is built below.
                if (timesheetDS.Tables["tshdetail"].Columns["tsd_unique_ref"].DataType != typeof(Int64))
                {
                    timesheetDS.Tables["tshdetail"].Columns["tsd_unique_ref"].DataType = typeof(Int64);
                }
                if (timesheetDS.Tables["tshdetail"].Columns["tsd_batch_no"].DataType != typeof(Int64))
                {
                    timesheetDS.Tables["tshdetail"].Columns["tsd_batch_no"].DataType = typeof(Int64);
                }

                // Adds a placeholder time row with batch -1 and seq -999999999. Expenses not
                // matched to a time row stay linked to it. It is never validated as time, and in
                // ValidateTshdetail it always ends with status 3 or 2.
                DataRow drw = timesheetDS.Tables["tshdetail"].NewRow();
                drw["tsd_unique_ref"] = timesheetID;
                drw["tsd_batch_no"] = -1;
                drw["tsd_seq_no"] = -999999999;
                drw["tsd_job_no"] = "0";
                drw["tsd_cl_no"] = "0";
                drw["tsd_tran_type"] = "0";
                drw["tsd_work_type"] = "0";
                drw["tsd_trans_date"] = DateTime.MinValue.Date.ToLongDateString();
                drw["tsd_sub_analysis"] = "0";
                drw["tsd_trans_time"] = "0";
                drw["tsd_bill_ind"] = "0";
                drw["tsd_modified"] = "0";
                drw["tsd_exp_count"] = "0";
                drw["tsd_text"] = "0";
                drw["tsd_cost_val"] = "0";
                drw["tsd_chg_val"] = "0";
                drw["tsd_expb_val"] = "0";
                drw["tsd_dest_office"] = "0";
                drw["tsd_srce_office"] = "0";
                drw["tt_WIPID"] = "0";
                drw["tsd_rate"] = "0";
                drw["SelectedForApproval"] = "0";
                drw["tt_ChargeTypeID"] = "0";
                if (currentShowStateColumn)
                {
                    drw["tt_StateID"] = "0";
                }
                // The placeholder's status follows the sheet: 19 for history, 10 when submitted, 0
                // otherwise. With expenses enabled it is always 0, so unattached expenses stay
                // editable.
                if (hasHistory)
                {
                    drw["tsd_tran_status"] = "19";
                }
                else
                {
                    if (tsStatus > 0) {
                        drw["tsd_tran_status"]="10";
                    }
                    else {
                        drw["tsd_tran_status"]="0";
                    }
                }
                if (currentUser.ExpensesEnabled)
                {
                    drw["tsd_tran_status"] = "0";
                }
                timesheetDS.Tables["tshdetail"].Rows.Add(drw);


                String expChargeAcList = " tt_Date = ? ";
                String tt_TSDay = "tt_TSDay";
                String tt_PostingDate = "tt_PostingDate";
                String expSelectExtraColumns = "";
                String extraClause = "";
                if (currentUser.ExpensesEnabled)
                {
                    // NoClaimApproval is read from system details. A missing or unreadable value
                    // counts as claim approval being off.
                    Boolean expenseApprovalWebVariable = false;
                    try
                    {
                        expenseApprovalWebVariable = !Convert.ToBoolean(currentUser.SystemDetails["NoClaimApproval"]);
                    }
                    catch
                    {
                        expenseApprovalWebVariable = false;
                    }
                    // With expenses enabled, day and posting date are swapped in the select.
                    // Loaded expenses are those unapproved or inside the period.
                    expChargeAcList = " ( tt_Approved = 0 OR tt_Date between ? and ? ) ";
                    tt_TSDay = "tt_PostingDate";
                    tt_PostingDate = "tt_TSDay";
                    validatePostingDate = "tsx_trans_date";
                    // Placeholder columns later filled from wipexpenses. ReceiptFile starts as a
                    // single space, which CheckReceiptRequired treats as no receipt.
                    expSelectExtraColumns = "0 as tsx_ExpenseID, (0.00 * 0.1) as tsx_CurrencyAmount, 0 as tsx_CurrencyID, ";
                    if (currentExpenseSubmitRequired)
                    {
                        expSelectExtraColumns += "tt_Submitted as Submitted, ";
                    }
                    expSelectExtraColumns += "' ' as ReceiptFile, ";

                    if (!expenseApprovalWebVariable)
                    {
                        // Without claim approval, WIP expense details are read for this staff
                        // member's expense transactions chosen by the same approval-or-period
                        // filter.
                        extraClause = "select 0 as tsx_exp_seq_no,* from " + timeTransTablePrefix + "ASTWIPExpenses WHERE " + showValuePlus +
                                        " WIPID IN (SELECT tt_WIPID FROM " + timeTransTablePrefix + "PELNELINTimeTrans " +
                                                    " WHERE tt_StaffID = ? AND " + expChargeAcList + " AND " + eChargeAcList + " AND tt_Status < 20)";
                    }
                    else
                    {
                        // With claim approval, only expenses with ClaimPeriodID 0 are loaded, for
                        // both the transactions and their WIP details.
                        expChargeAcList = " tt_WIPID in (select WIPID from  " + timeTransTablePrefix + "ASTWIPExpenses  where ClaimPeriodID = 0) ";
                        extraClause = "select 0 as tsx_exp_seq_no,* from " + timeTransTablePrefix + "ASTWIPExpenses WHERE " + showValuePlus +
                                        " ClaimPeriodID = 0 AND WIPID IN (SELECT tt_WIPID FROM " + timeTransTablePrefix + "PELNELINTimeTrans " +
                                                    " WHERE tt_StaffID = ? AND " + eChargeAcList + " AND tt_Status < 20)";
                    }
                }
                else
                {
                    mibeMexNoExpenseApproval = (String.Format("{0}", currentUser.GetEmpprefOption((int)GarraLix.Interfaces.EmployeePreference.MibeMexDisableExpenseApproval)) == "1");
                    if (mibeMexNoExpenseApproval)
                    {
                        // Without the expenses module, this preference loads unapproved expenses
                        // from any date plus approved ones in the period. Otherwise, a sheet
                        // outside TSTSCapplies loads expenses by period range, and a TSTSCapplies
                        // sheet keeps the single-date filter.
                        expChargeAcList = " ( tt_Approved = 0 OR tt_Date between ? and ? ) ";
                    }
                    else
                    {
                        if (!currentUser.TSTSCapplies)
                        {
                            expChargeAcList = " tt_Date between ? and ? ";
                        }
                    }
                }
                if (currentUser.TSTSCapplies)
                {
                    // Expense rows get batch -1 and their WIP ID as a temporary tsx_exp_seq_no.
                    // tt_ParentWIPID is kept for RelinkExpenses.
                    String hdQuery = "select " + timesheetID.ToString() + " as tsx_unique_ref,cast(-1 as int) as tsx_batch_no,tt_ClientID as tsx_seq_no,tt_WIPID as tsx_exp_seq_no,tt_JobID as tsx_job_no,' ' as tsx_cl_no,1 as tsx_tran_type,tt_StageID as tsx_work_type,tt_Approved as tsx_tran_status," +
                                        columns +
                                        "" + tt_TSDay + " as tsx_trans_date,tt_ChargeAcID as tsx_exp_type,tt_Units as tsx_value,(0.00 * 0.1) as tsx_quantity,'N' as tsx_voucher," +
                    "tt_RateType as tsx_bill_ind,tt_ModifiedOffline as tsx_modified,tt_Detail as tsx_text,tt_WIPID as tt_WIPID,tt_rate as tsx_rate,tt_ChargeTypeID,0 as SelectedForApproval," + tt_PostingDate + " as tsx_posting_date," +
                                        expSelectExtraColumns + "tt_ParentWIPID from " + timeTransTablePrefix + "PELNELINTimeTrans WHERE tt_StaffID = ? AND " + expChargeAcList + " AND " + eChargeAcList + " AND tt_Status < 20";

                    // Three parameters are passed when the expense filter uses a date range, and
                    // two when it matches only the period end.
                    if (currentUser.ExpensesEnabled || mibeMexNoExpenseApproval)
                    {
                        timesheetDS.Merge(localSQL.SelectNamedDataSet("tshexpense", hdQuery, new Object[] {
                                            timesheetDS.Tables["timesheet"].Rows[0]["tsh_emp_no"],
                                            timesheetDS.Tables["timesheet"].Rows[0]["tsh_period_start"],
                                            timesheetDS.Tables["timesheet"].Rows[0]["tsh_period_end"]}));
                    }
                    else
                    {
                        timesheetDS.Merge(localSQL.SelectNamedDataSet("tshexpense", hdQuery, new Object[] {
                                            timesheetDS.Tables["timesheet"].Rows[0]["tsh_emp_no"],
                                            timesheetDS.Tables["timesheet"].Rows[0]["tsh_period_end"]}));
                    }
                }
                else
                {
                    String hdQuery = "select " + timesheetID.ToString() + " as tsx_unique_ref,cast(-1 as int) as tsx_batch_no,tt_ClientID as tsx_seq_no,tt_WIPID as tsx_exp_seq_no,tt_JobID as tsx_job_no,' ' as tsx_cl_no,1 as tsx_tran_type,tt_StageID as tsx_work_type,tt_Approved as tsx_tran_status," +
                                        columns +
                                        "" + tt_TSDay + " as tsx_trans_date,tt_ChargeAcID as tsx_exp_type,tt_Units as tsx_value,(0.00 * 0.1) as tsx_quantity,'N' as tsx_voucher," +
                    "tt_RateType as tsx_bill_ind,tt_ModifiedOffline as tsx_modified,tt_Detail as tsx_text,tt_WIPID as tt_WIPID,tt_rate as tsx_rate,tt_ChargeTypeID,0 as SelectedForApproval," + tt_PostingDate + " as tsx_posting_date," +
                                        expSelectExtraColumns + "tt_ParentWIPID from " + timeTransTablePrefix + "PELNELINTimeTrans WHERE tt_StaffID = ? AND " + expChargeAcList + " AND " + eChargeAcList + " AND tt_Status < 20";

                    timesheetDS.Merge(localSQL.SelectNamedDataSet("tshexpense", hdQuery, new Object[] {
                                        timesheetDS.Tables["timesheet"].Rows[0]["tsh_emp_no"],
                                        timesheetDS.Tables["timesheet"].Rows[0]["tsh_period_start"],
                                        timesheetDS.Tables["timesheet"].Rows[0]["tsh_period_end"]}));
                }

                // Expense seq numbers restart at 1. Every expense is first pointed at the
                // placeholder through seq -999999999, and RelinkExpenses then moves matching ones
                // to their time row.
                batchSeqNo = 1;
                foreach (DataRow tsx in timesheetDS.Tables["tshexpense"].Rows)
                {
                    // Non-chargeable expenses get tran_type 0, and any approved status is
                    // normalised to 19, as for time rows.
                    if (Convert.ToInt32(tsx["tt_ChargeTypeID"]) == Timesheets.NON_CHARGEABLE)
                    {
                        tsx["tsx_tran_type"] = 0;
                    }
                    if (Convert.ToInt32(tsx["tsx_tran_status"]) != 0)
                    {
                        tsx["tsx_tran_status"] = 19;
                    }
                    tsx["tsx_cl_no"] = tsx["tsx_seq_no"].ToString();
                    tsx["tsx_seq_no"] = -999999999;
                    tsx["tsx_exp_seq_no"] = batchSeqNo++;
                }

                // Must run before the relations are added. It moves each expense's batch and seq
                // keys from the placeholder to the matching time row.
                RelinkExpenses(timesheetDS);

                // The expense key columns take the time table's types, because DataRelation
                // requires parent and child key columns of the same type.
                if (timesheetDS.Tables["Tshdetail"].Columns["tsd_unique_ref"].DataType != timesheetDS.Tables["Tshexpense"].Columns["tsx_unique_ref"].DataType)
                {
                    timesheetDS.Tables["Tshexpense"].Columns["tsx_unique_ref"].DataType = timesheetDS.Tables["Tshdetail"].Columns["tsd_unique_ref"].DataType;
                }
                if (timesheetDS.Tables["Tshdetail"].Columns["tsd_batch_no"].DataType != timesheetDS.Tables["Tshexpense"].Columns["tsx_batch_no"].DataType)
                {
                    timesheetDS.Tables["Tshexpense"].Columns["tsx_batch_no"].DataType = timesheetDS.Tables["Tshdetail"].Columns["tsd_batch_no"].DataType;
                }
                if (timesheetDS.Tables["Tshdetail"].Columns["tsd_seq_no"].DataType != timesheetDS.Tables["Tshexpense"].Columns["tsx_seq_no"].DataType)
                {
                    timesheetDS.Tables["Tshexpense"].Columns["tsx_seq_no"].DataType = timesheetDS.Tables["Tshdetail"].Columns["tsd_seq_no"].DataType;
                }
                // Composite key linking an expense to its time row: sheet ID, batch number and seq
                // number.
                DataColumn[] keyColumnsParent = new DataColumn[3];
                DataColumn[] keyColumnsChild = new DataColumn[3];
                keyColumnsParent[0] = timesheetDS.Tables["Tshdetail"].Columns["tsd_unique_ref"];
                keyColumnsParent[1] = timesheetDS.Tables["Tshdetail"].Columns["tsd_batch_no"];
                keyColumnsParent[2] = timesheetDS.Tables["Tshdetail"].Columns["tsd_seq_no"];
                keyColumnsChild[0] = timesheetDS.Tables["Tshexpense"].Columns["tsx_unique_ref"];
                keyColumnsChild[1] = timesheetDS.Tables["Tshexpense"].Columns["tsx_batch_no"];
                keyColumnsChild[2] = timesheetDS.Tables["Tshexpense"].Columns["tsx_seq_no"];
                
                try
                {
                    // Failures while adding relations are swallowed, which leaves the relation
                    // absent. ValidateTshdetail and timeValuesToString look up child rows by these
                    // relation names.
                    timesheetDS.Relations.Add("TimesheetTimeDetails",
                                            timesheetDS.Tables["Timesheet"].Columns["tsh_unique_ref"],
                                            timesheetDS.Tables["Tshdetail"].Columns["tsd_unique_ref"]);
                }
                catch
                {
                }

                try
                {
                    timesheetDS.Relations.Add("TimesheetExpenseDetails", keyColumnsParent, keyColumnsChild);
                }
                catch { 
                }
                if (currentUser.ExpensesEnabled)
                {
                    // Loads the WIP expense details. The loop copies ID, currency, quantity and
                    // receipt onto the matching expense and gives each detail row that expense's
                    // seq number as its link key.
                    timesheetDS.Merge(localSQL.SelectNamedDataSet("wipexpenses", extraClause, new Object[] {
                                        timesheetDS.Tables["timesheet"].Rows[0]["tsh_emp_no"],
                                        timesheetDS.Tables["timesheet"].Rows[0]["tsh_period_start"],
                                        timesheetDS.Tables["timesheet"].Rows[0]["tsh_period_end"]}));
                    // Each detail is matched to the first expense with the same WIP ID. A detail
                    // with no match is deleted, so every remaining detail has exactly one parent.
                    foreach (DataRow tex in timesheetDS.Tables["wipexpenses"].Rows) 
                    {
                        // Update the child tsx record to be ready to be linked to its parent
                        Boolean foundTrans = false;
                        foreach (DataRow tsx in timesheetDS.Tables["tshexpense"].Rows)
                        {
                            if (Convert.ToInt32(tex["WIPID"]) == Convert.ToInt32(tsx["tt_WIPID"]))
                            {
                                tex["tsx_exp_seq_no"] = tsx["tsx_exp_seq_no"];
                                tsx["tsx_ExpenseID"] = tex["ExpenseID"];
                                tsx["tsx_CurrencyAmount"] = tex["CurrencyAmount"];
                                tsx["tsx_CurrencyID"] = tex["CurrencyID"];
                                tsx["tsx_quantity"] = tex["Units"];
                                tsx["ReceiptFile"] = tex["ReceiptFile"];
                                try
                                {
                                    // Expense value is recomputed as rate times quantity. For
                                    // example, rate 0.45 and quantity 100 give 45.00. A
                                    // non-numeric value leaves the loaded value unchanged.
                                    tsx["tsx_value"] = Convert.ToDecimal(Convert.ToDecimal(tsx["tsx_rate"]) * Convert.ToDecimal(tsx["tsx_quantity"]));
                                }
                                catch 
                                {}
                                foundTrans = true;
                                break;
                            }
                        }
                        if (!foundTrans) {
                            PELNELINGlobal.InfoMessage("DEBUG Warning:- Unlinked WipExpense record");
                            tex.Delete(); 
                        }
                    }
                    try
                    {
                    // The link column types are aligned before the relation is added. Any failure
                    // leaves wipexpenses without the WipExpensesDetails relation.
                    if (timesheetDS.Tables["Tshexpense"].Columns["tsx_exp_seq_no"].DataType != timesheetDS.Tables["Wipexpenses"].Columns["tsx_exp_seq_no"].DataType)
                    {
                        timesheetDS.Tables["Wipexpenses"].Columns["tsx_exp_seq_no"].DataType = timesheetDS.Tables["Tshexpense"].Columns["tsx_exp_seq_no"].DataType;
                    }
                    timesheetDS.Relations.Add("WipExpensesDetails", 
                        timesheetDS.Tables["Tshexpense"].Columns["tsx_exp_seq_no"], 
                        timesheetDS.Tables["Wipexpenses"].Columns["tsx_exp_seq_no"]);
                    }
                    catch 
                    {
                    }
                }

                //Setup default values
                timesheetDS.Tables["tshdetail"].Columns["tt_WIPID"].DefaultValue = "0";
                // Defaults for rows added later in the grid, so required columns are not null when
                // they reach validation.
                timesheetDS.Tables["tshdetail"].Columns["tt_ChargeTypeID"].DefaultValue = "0";
                timesheetDS.Tables["tshdetail"].Columns["SelectedForApproval"].DefaultValue = "0";
                if (currentShowStateColumn)
                {
                    try
                    {
                        // The employee's default state becomes the default for new rows. A read
                        // failure falls back to 0, and a missing column leaves the field
                        // unchanged.
                        if (currentUser.TimesheetUserDetails.Table.Columns.Contains("DefaultStateID"))
                        {
                            currentEmpDefaultStateID = Convert.ToInt32(currentUser.TimesheetUserDetails["DefaultStateID"]);
                        }
                    } catch {
                        currentEmpDefaultStateID = 0;
                    }
                    timesheetDS.Tables["tshdetail"].Columns["tt_StateID"].DefaultValue = currentEmpDefaultStateID.ToString();
                }

                timesheetDS.Tables["tshexpense"].Columns["tsx_job_no"].DefaultValue = "0";
                timesheetDS.Tables["tshexpense"].Columns["tsx_cl_no"].DefaultValue = "0";
                timesheetDS.Tables["tshexpense"].Columns["tt_ChargeTypeID"].DefaultValue = "0";
                timesheetDS.Tables["tshexpense"].Columns["tsx_tran_type"].DefaultValue = "1";
                timesheetDS.Tables["tshexpense"].Columns["tsx_work_type"].DefaultValue = "0";
                timesheetDS.Tables["tshexpense"].Columns["tsx_tran_status"].DefaultValue = "0";
                // New expenses default to today's local date, with posting on the period end.
                // tsx_modified defaults to 1, so a full expense pass picks them up.
                timesheetDS.Tables["tshexpense"].Columns["tsx_trans_date"].DefaultValue = Timesheets.GetLocalTimezoneDate();
                timesheetDS.Tables["tshexpense"].Columns["tsx_posting_date"].DefaultValue = currentWIPDate.Date;
                timesheetDS.Tables["tshexpense"].Columns["tsx_bill_ind"].DefaultValue = "0";
                timesheetDS.Tables["tshexpense"].Columns["tsx_modified"].DefaultValue = "1";
                timesheetDS.Tables["tshexpense"].Columns["tt_WIPID"].DefaultValue = "0";
                timesheetDS.Tables["tshexpense"].Columns["tsx_rate"].DefaultValue = "0";
                timesheetDS.Tables["tshexpense"].Columns["tt_ChargeTypeID"].DefaultValue = "0";
                timesheetDS.Tables["tshexpense"].Columns["tt_ParentWIPID"].DefaultValue = "0";
                timesheetDS.Tables["tshexpense"].Columns["SelectedForApproval"].DefaultValue = "0";

                if (currentUser.CanadianExpensesStyle > 0)
                {
                    // New Canadian-style expenses start in the draft status.
                    timesheetDS.Tables["tshexpense"].Columns["tt_WIPStatusID"].DefaultValue = currentUser.CanadianStatusDraft.ToString();
                }
                
                // Marks every loaded row as unchanged so each has an Original version.
                // RelinkExpenses and the PTO and SFT totals count only such rows, which leaves
                // rows added afterwards in the grid out until they are accepted.
                timesheetDS.AcceptChanges();
            }
        }

        /// <summary>
        /// Moves each expense still keyed to the placeholder batch (-1) onto a time row, by setting
        /// its batch and seq to that row's values. It only considers expenses that have an Original
        /// version and either a parent WIP ID or the expenses module on. The first matching time
        /// row wins.
        /// </summary>
        public void RelinkExpenses(DataSet ds)
        {
            foreach (DataRow tsx in ds.Tables["tshexpense"].Rows)
            {
                if ((tsx.HasVersion(DataRowVersion.Original) && (Convert.ToInt32(tsx["tsx_batch_no"]) == -1)))
                {
                    if (Convert.ToInt32(tsx["tt_ParentWIPID"]) != 0 || currentUser.ExpensesEnabled)
                    {
                        foreach (DataRow tsd in ds.Tables["tshdetail"].Rows)
                        {
                            if (tsd.HasVersion(DataRowVersion.Original))
                            {
                                if (!currentUser.ExpensesEnabled)
                                {
                                    // Without the expenses module, a time row is skipped when any
                                    // of these holds: it is the placeholder; it is unsaved (WIP ID
                                    // 0); its WIP ID differs from the expense's tt_ParentWIPID; it
                                    // is approved while the expense is not (outside TSTSCapplies);
                                    // or its WIP ID is negative and job, type, date or stage
                                    // differ.
                                    if ((Convert.ToInt32(tsd["tsd_batch_no"]) == -1) ||
                                        (Convert.ToInt32(tsd["tt_WIPID"]) == 0) ||
                                        (Convert.ToInt32(tsx["tt_ParentWIPID"]) != Convert.ToInt32(tsd["tt_WIPID"])) ||
                                        ((!currentUser.TSTSCapplies) && ((Convert.ToInt32(tsd["tsd_tran_status"]) == 19) && (Convert.ToInt32(tsx["tsx_tran_status"]) < 19))) ||
                                        ((Convert.ToInt32(tsd["tt_WIPID"]) < 0) &&
                                            ((Convert.ToInt32(tsx["tsx_job_no"]) != Convert.ToInt32(tsd["tsd_job_no"])) ||
                                             (Convert.ToInt32(tsx["tsx_tran_type"]) != Convert.ToInt32(tsd["tsd_tran_type"])) ||
                                             (Convert.ToDateTime(tsx["tsx_trans_date"]) != Convert.ToDateTime(tsd["tsd_trans_date"])) ||
                                             (Convert.ToInt32(tsx["tsx_work_type"]) != Convert.ToInt32(tsd["tsd_work_type"])))))
                                        {
                                            continue;
                                        }
                                    tsx["tsx_batch_no"] = Convert.ToInt32(tsd["tsd_batch_no"]);
                                    tsx["tsx_seq_no"] = Convert.ToInt32(tsd["tsd_seq_no"]);
                                    break;
                                }
                                else
                                {
                                    // Relink Expense but match based on matching parent time details
                                    if ((Convert.ToInt32(tsx["tsx_job_no"]) == Convert.ToInt32(tsd["tsd_job_no"])) &&
                                        (Convert.ToInt32(tsx["tsx_tran_type"]) == Convert.ToInt32(tsd["tsd_tran_type"])) &&
                                        (Convert.ToDateTime(tsx["tsx_trans_date"]) == Convert.ToDateTime(tsd["tsd_trans_date"])) &&
                                        (Convert.ToInt32(tsx["tsx_work_type"]) == Convert.ToInt32(tsd["tsd_work_type"])))
                                    {
                                        tsx["tsx_batch_no"] = Convert.ToInt32(tsd["tsd_batch_no"]);
                                        tsx["tsx_seq_no"] = Convert.ToInt32(tsd["tsd_seq_no"]);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the benefit type stored after an account in ptoChargeAccList. For ":12;3:15;0:"
        /// and account 15, p1 is 5, p2 is 8 and p3 is 10, so the text between them gives 0. Callers
        /// first check that ":acc;" is present.
        /// </summary>
        private Int32 GetBenefitForChargeacc(String ChargeAcc) 
        {
            Int32 rv = 0;
            Int32 p1 = ptoChargeAccList.IndexOf(String.Format(":{0};", ChargeAcc));
            Int32 p2 = ptoChargeAccList.IndexOf(";", p1);
            Int32 p3 = ptoChargeAccList.IndexOf(":", p2);
            if (p3 > p2) {
                rv = Convert.ToInt32(ptoChargeAccList.Substring(p2 + 1, p3 - p2 - 1));
            }
            return rv;
        }

        /// <summary>
        /// Recomputes ptoTime for one benefit type across the row's table. It keeps the baseline
        /// slots 1 and 3 and refills 0, 2, 4 and 5 from accepted, non-placeholder rows on PTO
        /// accounts. Any exception is swallowed, leaving totals partly filled.
        /// </summary>
        private void BenefitTypePTOTotals(DataRow tsd, int benefitType) {
            try
            {
                int day = 0;
                ptoTime[0] = 0;
                ptoTime[2] = 0;
                ptoTime[4] = 0;
                ptoTime[5] = 0;
                foreach (DataRow tsdrow in tsd.Table.Rows) {
                    if ((tsdrow.HasVersion(DataRowVersion.Original)) && (Convert.ToInt32(tsdrow["tsd_seq_no"]) != -999999999) && (ptoChargeAccList.Contains(String.Format(":{0};", tsdrow["tsd_sub_analysis"].ToString()))))
                    {
                        int benefitType2 = GetBenefitForChargeacc(tsdrow["tsd_sub_analysis"].ToString());
                    
                            //Original row is 0 = Current approved, 1 = Prior approved, 2 = Current draft, 3 = Current draft
                            day = 0;
                            // Once ptoApprovedTotal is true this branch never fires, so all rows
                            // go to slot 0 or 2 and the baseline is subtracted below.
                            if (!ptoApprovedTotal && (Convert.ToInt32(tsdrow["tsd_tran_status"]) == 19))
                            {
                                day = 1;
                            }
                            if (Convert.ToDateTime(tsdrow["tsd_trans_date"]) > ptoYearEnd[0])
                            {
                                day += 2;
                            }
                            ptoTime[day] += Convert.ToDecimal(tsdrow["tsd_trans_time"]);
                            // Unapproved rows of the requested benefit type also feed slot 4
                            // (current year) or 5 (next year). For example, 7.5 unapproved hours
                            // of type 3 before the year end add 7.5 to both slot 0 and slot 4.
                            if ((benefitType > 0) && (benefitType == benefitType2) && (Convert.ToInt32(tsdrow["tsd_tran_status"]) < 19))
                            {
                                if (day < 2)
                                {
                                    day = 4;
                                }
                                else
                                {
                                    day = 5;
                                }
                                ptoTime[day] += Convert.ToDecimal(tsdrow["tsd_trans_time"]);
                            }
                    }
                }
                //Results are returned as 0 = Current new, 2 = Next new, 3 = Next existing, 4 = Current existing, 5 = Next existing
                if (ptoApprovedTotal) {
                    //Only count changes, so subtract the prior approved entry from the approved entry
                    ptoTime[0] -= ptoTime[1];
                    // Taking away the baseline captured when the sheet was opened leaves only
                    // hours added or changed since then.
                    ptoTime[2] -= ptoTime[3];
                } 
            } 
            catch 
            {
            }
        }

        /// <summary>
        /// Validates every PTO row in the table, not just the one passed, because a change to one
        /// PTO entry alters the totals sent with the others. Totals are recomputed whenever a row's
        /// benefit type differs from the previous PTO row's. It returns the status of the row
        /// passed in, or 0 if that row was not reached.
        /// </summary>
        private Int32 ValidatePTOTimesheet(DataRow tsd, int bypassOptions) 
        {
            int rc = -1;
            int tc = 0;
            ptoAlreadyValidating = true;
            try 
            {
                foreach (DataRow tsdrow in tsd.Table.Rows)
                {
                    if ((Convert.ToInt32(tsdrow["tsd_seq_no"]) != -999999999) && (ptoChargeAccList.Contains(String.Format(":{0};", tsdrow["tsd_sub_analysis"].ToString()))))
                    {
                        int benefitType2 = GetBenefitForChargeacc(tsdrow["tsd_sub_analysis"].ToString());
                        if (benefitType2 != rc)
                        {
                            rc = benefitType2;
                            BenefitTypePTOTotals(tsdrow, rc);
                        }
                        // The inner call sees ptoAlreadyValidating set, so it takes the normal
                        // path and packs the current ptoTime slots into the payload.
                        int rowStatus = ValidateTshdetail(tsdrow, bypassOptions);
                        if (tsdrow == tsd)
                        {
                            tc = rowStatus;
                        }
                    }
                }
            } catch {
            } finally 
            {
                // The guard is cleared even when validation throws, so later calls can enter the
                // PTO path again.
                ptoAlreadyValidating = false;
            }
            return tc;
        }

        /// <summary>
        /// Baseline totals used by ONNEWTIMESHEET. Unlike BenefitTypePTOTotals, it does not require
        /// an Original version, fills no benefit-type slots and has no exception handling.
        /// </summary>
        private void PtoTotals(DataRow tsd)
        {
            int day = 0;
            ptoTime[0] = 0;
            ptoTime[2] = 0;
            foreach (DataRow tsdrow in tsd.Table.Rows)
            {
                if ((Convert.ToInt32(tsdrow["tsd_seq_no"]) != -999999999) && (ptoChargeAccList.Contains(String.Format(":{0};", tsdrow["tsd_sub_analysis"].ToString()))))
                {
                        //Original row is 0 = Current approved, 1 = Prior approved, 2 = Current draft, 3 = Current draft
                        day = 0;
                        if (!ptoApprovedTotal && (Convert.ToInt32(tsdrow["tsd_tran_status"]) == 19))
                        {
                            day = 1;
                        }
                        if (Convert.ToDateTime(tsdrow["tsd_trans_date"]) > ptoYearEnd[0])
                        {
                            day += 2;
                        }
                        ptoTime[day] += Convert.ToDecimal(tsdrow["tsd_trans_time"]);
                }
            }
            if (ptoApprovedTotal) {
                //Only count changes, so subtract the prior approved entry from the approved entry
                ptoTime[0] -= ptoTime[1];
                ptoTime[2] -= ptoTime[3];
            } 
        }

        /// <summary>
        /// Builds "tsd_trans_time!dayIndex!hours!" for the row's date. It sums every accepted row
        /// with status below 20 on that date. For example, 7.5 and 1.0 hours two days after period
        /// start give "tsd_trans_time!2!8.5!". On any exception it returns an empty string.
        /// </summary>
        private String PTODayTotals(DataRow tsd)
        {
            String rc = "";
            try
            {
                decimal tot;
                tot = 0;
                foreach (DataRow tsdrow in tsd.Table.Rows)
                {
                    if (tsdrow.HasVersion(DataRowVersion.Original) && (Convert.ToInt32(tsdrow["tsd_tran_status"]) < 20) && (Convert.ToDateTime(tsdrow["tsd_trans_date"]) == Convert.ToDateTime(tsd["tsd_trans_date"])))
                    {
                        tot += Convert.ToDecimal(tsdrow["tsd_trans_time"]);
                    }
                }
                TimeSpan dt = Convert.ToDateTime(tsd["tsd_trans_date"]).Date - Convert.ToDateTime(timesheetDS.Tables["timesheet"].Rows[0]["tsh_period_start"]).Date;
                rc = String.Format("tsd_trans_time!{0}!{1}!",dt.Days,tot);
            }
            catch { 
            }
            return rc;
        }

        /// <summary>
        /// Builds "SFTDetailsList!" with a two-digit day index and three four-digit minute totals
        /// for the row's date: all time, PTO time and SFT time. The local ptoTime here hides the
        /// field, so the PTO slots are left untouched.
        /// </summary>
        private String SFTDayTotals(DataRow tsd)
        {
            String rc = "";
            try
            {
                decimal dayTime;
                dayTime = 0;
                decimal ptoTime;
                ptoTime = 0;
                decimal sftTime;
                sftTime = 0;
                decimal thisTime;
                int timeEntryStyle = currentUser.TimeEntryStyle;
                foreach (DataRow tsdrow in tsd.Table.Rows)
                {
                    if (tsdrow.HasVersion(DataRowVersion.Original) && (Convert.ToInt32(tsdrow["tsd_tran_status"]) < 20) && (Convert.ToDateTime(tsdrow["tsd_trans_date"]) == Convert.ToDateTime(tsd["tsd_trans_date"])))
                    {
                        // With the hours styles, rows are summed in hours and converted to minutes
                        // once at the end. Otherwise each row is turned into whole minutes before
                        // it is added.
                        if ((timeEntryStyle == (int)GarraLix.Interfaces.TimeEntryStyle.tesHours58) ||
                            (timeEntryStyle == (int)GarraLix.Interfaces.TimeEntryStyle.tesHours53))
                        {
                            thisTime = Convert.ToDecimal(tsdrow["tsd_trans_time"]);
                        } else {
                            thisTime = Decimal.Round(Convert.ToDecimal(tsdrow["tsd_trans_time"])*60, 0);
                        }
                        dayTime += thisTime;
                        if (ptoChargeAccList.Contains(String.Format(":{0};", tsdrow["tsd_sub_analysis"].ToString())))
                        {
                            ptoTime += thisTime;
                        } else if (sftChargeAccList.Contains(String.Format(":{0}:", tsdrow["tsd_sub_analysis"].ToString()))) {
                            sftTime += thisTime;
                        }
                    }
                }
                TimeSpan dt = Convert.ToDateTime(tsd["tsd_trans_date"]).Date - Convert.ToDateTime(timesheetDS.Tables["timesheet"].Rows[0]["tsh_period_start"]).Date;
                // Adding 100 or 10000 and dropping the first digit zero-pads the fields. Day 3
                // with 8 hours, 7.5 PTO hours and no SFT gives "SFTDetailsList!03048004500000!".
                // Totals of 10000 minutes or more lose their leading digit.
                if ((timeEntryStyle == (int)GarraLix.Interfaces.TimeEntryStyle.tesHours58) ||
                    (timeEntryStyle == (int)GarraLix.Interfaces.TimeEntryStyle.tesHours53))
                {
                    rc = String.Format("SFTDetailsList!{0}{1}{2}{3}!",
                        Convert.ToInt32(dt.Days+100).ToString().Substring(1,2),
                        Convert.ToInt32(Decimal.Truncate(Decimal.Round(dayTime*60, 0)+10000)).ToString().Substring(1,4),
                        Convert.ToInt32(Decimal.Truncate(Decimal.Round(ptoTime*60, 0)+10000)).ToString().Substring(1,4),
                        Convert.ToInt32(Decimal.Truncate(Decimal.Round(sftTime*60, 0)+10000)).ToString().Substring(1,4));
                } else {
                    rc = String.Format("SFTDetailsList!{0}{1}{2}{3}!",
                        Convert.ToInt32(dt.Days+100).ToString().Substring(1,2),
                        Convert.ToInt32(Decimal.Truncate(dayTime+10000)).ToString().Substring(1,4),
                        Convert.ToInt32(Decimal.Truncate(ptoTime+10000)).ToString().Substring(1,4),
                        Convert.ToInt32(Decimal.Truncate(sftTime+10000)).ToString().Substring(1,4));
                }
            }
            catch { 
            }
            return rc;
        }
        
        /// <summary>
        /// Builds the time-values field of a payload line: hours, the count of non-space comment
        /// characters and the number of child expenses. PTO year totals and day totals follow after
        /// ";", or ";;" when not a PTO row. State and SFT details follow as a further ";" part when
        /// present.
        /// </summary>
        private String timeValuesToString(DataRow tsd)
        {
            String rc = "";
            try
            {
                rc = String.Format("tsd_trans_time!{0}!{1}!{2}!", Convert.ToDecimal(tsd["tsd_trans_time"]), tsd["tsd_text"].ToString().Replace(" ", "").Length, tsd.GetChildRows("TimesheetExpenseDetails").Length);
            }
            catch { }
            String otherDetails = ";;";
            if ((ptoYearsActive > 0) && (ptoChargeAccList.Contains(String.Format(":{0};", tsd["tsd_sub_analysis"].ToString()))))
            {
                String tsdarray = PTODayTotals(tsd);
                // The PTO part carries each benefit year's ID with its total and baseline, then
                // the unapproved slots 4 and 5, then the day total for the row's date.
                otherDetails = String.Format(";tsd_trans_time!{0}!{1}!{2}!{3}!{4}!{5}!{6}!{7}!;{8}",
                    ptoYearID[0],
                    ptoTime[0],
                    ptoTime[1],
                    ptoYearID[1],
                    ptoTime[2],
                    ptoTime[3],
                    ptoTime[4],
                    ptoTime[5],
                    tsdarray);
                }
            rc += otherDetails;
            String otherDetails2 = "";
            if (currentShowStateColumn)
            {
                try
                {
                    otherDetails2 += String.Format("tt_StateID!{0}!", tsd["tt_StateID"].ToString());
                }
                catch
                {
                    otherDetails2 = "";
                }
            }
            if (sftValidationRequired)
            {
                try
                {
                    if ((ptoChargeAccList.Contains(String.Format(":{0};", tsd["tsd_sub_analysis"].ToString()))) ||
                        (sftChargeAccList.Contains(String.Format(":{0}:", tsd["tsd_sub_analysis"].ToString()))))
                    {
                        otherDetails2 += SFTDayTotals(tsd);
                    }
                }
                catch
                {
                    otherDetails2 = "";
                }
            }
            // Any content is longer than five characters, so an empty or failed part adds nothing,
            // not even its separator.
            if (otherDetails2.Length > 5)
            {
                rc = rc + ";" + otherDetails2;
            }

            return rc;
        }

        /// <summary>
        /// Builds the expense-values field. With the expenses module it is "p" plus ExpenseID and
        /// the non-space comment length, so ExpenseID 42 with text "Taxi fare" gives "p42!8!".
        /// Otherwise the ID part is 0. A GLCodeID or ProvinceID part follows after ";;;" when set.
        /// </summary>
        private String expenseValuesToString(DataRow tsx)
        {
            String rc = "";
            try
            {
                if (currentUser.ExpensesEnabled)
                {
                    int textCnt = tsx["tsx_text"].ToString().Replace(" ", "").Length;
                    rc = String.Format("p{0}!{1}!", Convert.ToInt32(tsx["tsx_ExpenseID"]), textCnt);
                } else {
                    int textCnt = tsx["tsx_text"].ToString().Replace(" ", "").Length;
                    rc = String.Format("{0}!{1}!", 0, textCnt);
                }
            }
            catch
            {
                // If the expense row lacks a readable ID, the field stays empty and the server
                // checks only required fields.
                rc = "";        // Default i.e. not provided to only required fields validated
            }
            String otherDetails = "";
            if (glCodeID > -1)
            {
                try
                {
                    otherDetails += String.Format("GLCodeID!{0}!", glCodeID.ToString());
                }
                catch { 
                    otherDetails = "";
                }
            }
            if (provinceID > -1)
            {
                try
                {
                    otherDetails += String.Format("ProvinceID!{0}!", provinceID.ToString());
                }
                catch
                {
                    otherDetails = "";
                }
            }
            if (otherDetails.Length > 5) {
                rc = rc + ";;;" + otherDetails;
            }
            return rc;
        }

        /// <summary>
        /// Entry point that accepts time or expense rows. An expense row is validated through its
        /// parent time row, with filteredExpenseValidation limiting the payload to this expense,
        /// and the parent's status is returned. A null row returns -98.
        /// </summary>
        public int ValidateTshdetail(DataRow tsd)
        {
            if (tsd == null) { alreadyValidating=false;return -98; }
            int rc = 0;
            if (tsd.Table.Columns.Contains("tsx_unique_ref") && tsd.Table.Columns.Contains("tsx_exp_seq_no"))
            {
                DataRow parentTsd = tsd.GetParentRow("TimesheetExpenseDetails");
                if ((parentTsd != null) && (parentTsd.Table.Columns.Contains("tsd_unique_ref")))
                {
                    try
                    {
                        filteredExpenseValidation = Convert.ToInt32(tsd["tsx_exp_seq_no"]);
                        // The parent is validated with bypassOptions 0. Any exception gives 0, and
                        // the filter is always cleared afterwards so later calls pack every child
                        // expense.
                        rc = this.ValidateTshdetail(parentTsd, 0);
                    }
                    catch
                    {
                        rc = 0;
                    }
                    finally
                    {
                        filteredExpenseValidation = 0;
                    }
                }
                else
                {
                    rc = ValidateTshdetail(tsd, 0);
                }
            }
            else
            {
                rc = ValidateTshdetail(tsd, 0);
            }
            return rc;
        }


        /// <summary>
        /// Returns the transaction date in DBDate format, or an empty string when the column's text
        /// is empty.
        /// </summary>
        private String transactionDateToString(DataRow tsd)
        {
            String rc = "";
            if (tsd["tsd_trans_date"].ToString().Length > 0)
            {
                rc = DBDate(Convert.ToDateTime(tsd["tsd_trans_date"]));
            }
            return rc;
        }

        /// <summary>
        /// Validates one time row and its child expenses. It returns -98 for null, -99 when already
        /// validating, 0 when the status is past validationStatusLevel, 1 when passed offline, 3
        /// when passed online, and 2 for errors. Rows on PTO accounts are handed to
        /// ValidatePTOTimesheet first, unless that is already running.
        /// </summary>
        public int ValidateTshdetail(DataRow tsd, int bypassOptions)
        {
            if (tsd == null) { alreadyValidating = false; return -98; }
            if (alreadyValidating) { return -99; }

            int rc = 0;
            if (ptoYearsActive > 0 && !ptoAlreadyValidating && (ptoChargeAccList.Contains(String.Format(":{0};", tsd["tsd_sub_analysis"].ToString()))))
            {
                rc = ValidatePTOTimesheet(tsd, bypassOptions);
                ptoAlreadyValidating = false;
                return rc;
            }

            String fbResponse = "";
            Boolean somethingUpdated = false;
            alreadyValidating = true;
            try
            {
                Boolean changedDetails = false;
                // An approved time row is still revalidated when any of its child expenses is not
                // approved, so expenses edited under an approved row are checked.
                if (currentUser.ExpensesEnabled && (Convert.ToInt32(tsd["tsd_tran_status"]) == 19) && (tsd.GetChildRows("TimesheetExpenseDetails").Length != 0))
                {
                    foreach (DataRow tsx in tsd.GetChildRows("TimesheetExpenseDetails"))
                    {
                        if (Convert.ToInt32(tsx["tsx_tran_status"]) != 19)
                        {
                            changedDetails = true;
                            break;
                        }
                    }
                }

                if ((Convert.ToInt32(tsd["tsd_tran_status"]) <= validationStatusLevel) || changedDetails)
                {
                    if (!somethingUpdated)
                    {
                        // Starts from 1 (passed locally). Old errors are cleared so only this
                        // run's messages remain on the row.
                        rc = 1;
                        if (tsd.HasErrors)
                        {
                            tsd.ClearErrors();
                        }
                        // Tran type 1 rows must also carry client, job, stage and task. Other
                        // types only need office, date, rate, time and expense count. With
                        // setStatus 0 the helper records no message and returns 0.
                        if (Convert.ToInt32(tsd["tsd_tran_type"]) == 1)
                        {
                            if (tsd["tsd_srce_office"].ToString().Length < 1)
                            {
                                rc = LogTshdetailError(tsd, 1, "tsd_srce_office", "Selling office number must have a value",0);
                            }
                            if (tsd["tsd_dest_office"].ToString().Length < 1)
                            {
                                rc = LogTshdetailError(tsd, 1, "tsd_dest_office", "Buying office number must have a value",0);
                            }
                            if (tsd["tsd_cl_no"].ToString().Length < 1)
                            {
                                rc = LogTshdetailError(tsd, 1, "tsd_cl_no", "Client number must be entered",0);
                            }
                            if ((tsd["tsd_job_no"].ToString().Length < 1) || (tsd["tsd_job_no"].ToString() == "0"))
                            {
                                rc = LogTshdetailError(tsd, 2, "tsd_job_no", "Job number must be entered",0);
                            }
                            if (tsd["tsd_trans_date"].ToString().Length < 1)
                            {
                                rc = LogTshdetailError(tsd, 3, "tsd_trans_date", "Transaction date must be entered",0);
                            }
                            if (tsd["tsd_work_type"].ToString().Length < 1)
                            {
                                rc = LogTshdetailError(tsd, 1, "tsd_work_type", "Work type must be entered",0);
                            }
                            if (tsd["tsd_sub_analysis"].ToString().Length < 1)
                            {
                                rc = LogTshdetailError(tsd, 1, "tsd_sub_analysis", "Task code must be entered",0);
                            }
                            if (tsd["tsd_rate"].ToString().Length < 1)
                            {
                                rc = LogTshdetailError(tsd, 1, "tsd_rate", "Rate must be entered",0);
                            }
                            if (tsd["tsd_trans_time"].ToString().Length < 1)
                            {
                                rc = LogTshdetailError(tsd, 1, "tsd_trans_time", "Transaction time must be entered",0);
                            }
                            if (tsd["tsd_exp_count"].ToString().Length < 1)
                            {
                                rc = LogTshdetailError(tsd, 1, "tsd_exp_count", "Expense count must not be null",0);
                            }
                            else if (rc == 1)
                            {
                                // With bypassOptions 0, a row with zero time and no expenses is an
                                // error with status 2.
                                if ((bypassOptions == 0) && (tsd.GetChildRows("TimesheetExpenseDetails").Length == 0) && (Convert.ToDecimal(tsd["tsd_trans_time"]) == Decimal.Zero))
                                {
                                    rc = LogTshdetailError(tsd, 1, "tsd_trans_time", "Transaction time or an expense transaction must be entered",2);
                                }
                                if (timeTextRequired && (tsd["tsd_text"].ToString().Replace(" ", "").Length == 0))
                                {

                                        rc = LogTshdetailError(tsd, 1, "tsd_text", "No comments have been entered",2);
                                }
                            }
                            // When the local checks passed (rc 1) and the user is online, the row
                            // provisionally moves to 3 before the server checks.
                            if ((rc >= 1) && currentUser.ConnectedOnline && (rc < 2)){
                                rc = 3;
                            }
                        }
                        else
                        {
                            if (tsd["tsd_srce_office"].ToString().Length < 1)
                            {
                                rc = LogTshdetailError(tsd, 1, "tsd_srce_office", "Selling office number must have a value",0);
                            }
                            if (tsd["tsd_dest_office"].ToString().Length < 1)
                            {
                                rc = LogTshdetailError(tsd, 1, "tsd_dest_office", "Buying office number must have a value",0);
                            }
                            if (tsd["tsd_trans_date"].ToString().Length < 1)
                            {
                                rc = LogTshdetailError(tsd, 3, "tsd_trans_date", "Transaction date must be entered",0);
                            }
                            if (tsd["tsd_rate"].ToString().Length < 1)
                            {
                                rc = LogTshdetailError(tsd, 1, "tsd_rate", "Rate must be entered",0);
                            }
                            if (tsd["tsd_trans_time"].ToString().Length < 1)
                            {
                                rc = LogTshdetailError(tsd, 1, "tsd_trans_time", "Transaction time must be entered",0);
                            }
                            if (tsd["tsd_exp_count"].ToString().Length < 1)
                            {
                                rc = LogTshdetailError(tsd, 1, "tsd_exp_count", "Expense count must not be null",0);
                            }
                            else if (rc == 1)
                            {
                                if ((bypassOptions == 0) && (tsd.GetChildRows("TimesheetExpenseDetails").Length == 0) && (Convert.ToDecimal(tsd["tsd_trans_time"]) == Decimal.Zero))
                                {
                                    rc = LogTshdetailError(tsd, 1, "tsd_trans_time", "Transaction time or an expense transaction must be entered",2);
                                }
                            }
                            if ((rc >= 1) && currentUser.ConnectedOnline && (rc < 2))
                            {
                                rc = 3;
                            }
                        }
                        try
                        {
                        // With employee option 176 set, start time plus the row's hours must stay
                        // on the same day. For example, a 22:30 start with 2.0 hours ends at 00:30
                        // and is an error. A missing or null start time is skipped by the catch.
                        if (Convert.ToBoolean(Timesheets.CurrentUser.GetEmpprefOption(176))) {
                            Double validationMinutes = Convert.ToDouble(Decimal.Round(Convert.ToDecimal(tsd["tsd_trans_time"]) * 60, 0, MidpointRounding.AwayFromZero));
                            DateTime actualTime = Convert.ToDateTime(tsd["tt_StartDateTime"]);
                            actualTime = actualTime.AddMinutes(validationMinutes);
                            if (actualTime.Date != Convert.ToDateTime(tsd["tt_StartDateTime"]).Date)
                            {
                                rc = LogTshdetailError(tsd, 2, "tt_StartDateTime", "StartTime + Time must not go beyond midnight", 2);
                            }
                        }
                        }
                        catch
                        {
                        }
                        if (currentUser.ConnectedOnline)
                        {
                            // First payload line, for the time row:
                            // "1;type;0;date;client;job;stage;task;rateType;wipID;0;WIP date;time
                            // values;" ending in CRLF. The leading 1 is the key the server uses
                            // when it returns errors for this row.
                            int errorCount = 0;
                            //Validate the timesheet row, if the timesheet itself is not a new record
                            fbResponse = "1;" + tsd["tsd_tran_type"].ToString() + ";" +
                                "0;" +
                                transactionDateToString(tsd) + ";" +
                                tsd["tsd_cl_no"].ToString() + ";" +
                                tsd["tsd_job_no"].ToString() + ";" +
                                tsd["tsd_work_type"].ToString() + ";" +
                                tsd["tsd_sub_analysis"].ToString() + ";" +
                                tsd["tsd_bill_ind"].ToString() + ";" +
                                tsd["tt_WIPID"].ToString() + ";" +
                                "0;" +
                                DBDate(currentWIPDate) + ";" +
                                timeValuesToString(tsd) + ";" + "\r\n";

                            int expenseCount = 0;
                            if (tsd.GetChildRows("TimesheetExpenseDetails").Length != 0)
                            {
                                String thisString = null;
                                foreach (DataRow tsx in tsd.GetChildRows("TimesheetExpenseDetails"))
                                {
                                    try
                                    {
                                        // While a single expense is being validated, every other
                                        // child expense is left out of the payload.
                                        if ((filteredExpenseValidation != 0) && (filteredExpenseValidation != Convert.ToInt32(tsx["tsx_exp_seq_no"]))) continue;
                                        // The expense kind is fixed once per time row: "2;" when
                                        // the expense table has a CC_ID column, "1;" otherwise.
                                        if (thisString == null) { 
                                            if (tsx.Table.Columns.Contains("CC_ID"))
                                            {
                                                thisString = "2;";
                                            }
                                            else
                                            {
                                                thisString = "1;";
                                            }
                                        }
                                        // Approved expenses, and Canadian-style expenses whose
                                        // status is not submittable, are neither checked nor sent.
                                        if (Convert.ToInt32(tsx["tsx_tran_status"]) == 19)
                                        {
                                            continue;
                                        }
                                        if ((currentUser.CanadianExpensesStyle > 0) &&
                                            (tsx.Table.Columns.Contains("tt_WIPStatusID")) &&
                                            (!currentUser.CanadianExpenseIsSubmittable(Convert.ToInt32(tsx["tt_WIPStatusID"]))))
                                        {
                                            continue;
                                        }
                                        expenseCount++;
                                        // The error count is snapshotted so the code below can
                                        // tell whether this expense gained any local errors.
                                        int expenseError = errorCount;
                                        if (tsx.HasErrors)
                                        {
                                            tsx.ClearErrors();
                                        }

                                        glCodeID = -1;
                                        provinceID = -1;

                                        // A previous error status is cleared so the expense only
                                        // stays in error if this run finds a problem.
                                        if (tsx["tsx_tran_status"].ToString() == "2")
                                        {
                                            tsx["tsx_tran_status"] = 0;
                                        }
                                        if (tsx["tsx_value"].ToString().Length < 1 || Convert.ToDecimal(tsx["tsx_value"].ToString()) == Convert.ToDecimal(0))
                                        {
                                            // Expense errors are logged with setStatus -1, which
                                            // makes rc -1 for the moment. The errorCount check
                                            // after the server call turns the row's result into 2.
                                            rc = LogTshdetailError(tsx, 2, "tsx_value", "You must enter an expense value", -1);
                                            errorCount++;
                                            tsx["tsx_tran_status"] = 2;
                                        }
                                        if (expenseTextRequired && (tsx["tsx_text"].ToString().Replace(" ", "").Length == 0))
                                        {

                                            rc = LogTshdetailError(tsx, 1, "tsx_text", "No comments have been entered", -1);
                                            errorCount++;
                                            tsx["tsx_tran_status"] = 2;
                                        }
                                        errorCount+=CheckReceiptRequired(tsx);
                                        // Only an expense with no local errors is saved through
                                        // PELNELINFxExpense. Its ErrorMessage is a list of
                                        // "column?message" entries separated by ";", and each
                                        // entry with exactly two parts becomes a column error.
                                        if (currentUser.ExpensesEnabled && (errorCount == expenseError))
                                        {
                                            PELNELINFxExpense tsxExpense = new PELNELINFxExpense(tsx);
                                            try
                                            {
                                                tsxExpense.SaveExpenseData();
                                                if (currentUser.CanadianExpensesStyle == 1)
                                                {
                                                    glCodeID = tsxExpense.GLCodeID;
                                                    provinceID = tsxExpense.ProvinceID;
                                                }
                                            }
                                            catch { }
                                            String expenseError2 = tsxExpense.ErrorMessage;
                                            if (expenseError2.Length > 5)
                                            {
                                                foreach (String expenseError3 in expenseError2.Split(";".ToCharArray()))
                                                {
                                                    String[] expenseArray = expenseError3.Split("?".ToCharArray());
                                                    if (expenseArray.Length == 2)
                                                    {
                                                        rc = LogTshdetailError(tsx, 2, expenseArray[0], expenseArray[1], -1);
                                                        errorCount++;
                                                        tsx["tsx_tran_status"] = 2;
                                                    }
                                                }
                                            }
                                        }
                                        // Expenses of kind "2;" that already have errors are not
                                        // sent to the server.
                                        if (tsx.HasErrors && thisString == "2;") continue;

                                        // An expense attached to a real time row uses the parent's
                                        // client, job, stage and rate type in its line. An expense
                                        // on the placeholder uses its own. The key is exp_seq_no
                                        // plus 100000000, so seq 3 is sent as 100000003.
                                        if (Convert.ToInt32(tsd["tsd_seq_no"]) != -999999999)
                                        {
                                            fbResponse = fbResponse + Convert.ToString(Convert.ToInt32(tsx["tsx_exp_seq_no"]) + 100000000) + ";" +
                                                            tsd["tsd_tran_type"].ToString() + ";" +
                                                            thisString +
                                                            DBDate(Convert.ToDateTime(tsx["tsx_trans_date"])) + ";" +
                                                            tsd["tsd_cl_no"].ToString() + ";" +
                                                            tsd["tsd_job_no"].ToString() + ";" +
                                                            tsd["tsd_work_type"].ToString() + ";" +
                                                            tsx["tsx_exp_type"].ToString() + ";" +
                                                            tsd["tsd_bill_ind"].ToString() + ";" +
                                                            tsx["tt_WIPID"].ToString() + ";" +
                                                            tsx["tt_ParentWIPID"].ToString() + ";" +
                                                            DBDate(Convert.ToDateTime(tsx[validatePostingDate])) + ";" +
                                                            expenseValuesToString(tsx) + ";" +
                                                            "\r\n";
                                        }
                                        else
                                        {
                                            fbResponse = fbResponse + Convert.ToString(Convert.ToInt32(tsx["tsx_exp_seq_no"]) + 100000000) + ";" +
                                                            tsx["tsx_tran_type"].ToString() + ";" +
                                                            thisString +
                                                            DBDate(Convert.ToDateTime(tsx["tsx_trans_date"])) + ";" +
                                                            tsx["tsx_cl_no"].ToString() + ";" +
                                                            tsx["tsx_job_no"].ToString() + ";" +
                                                            tsx["tsx_work_type"].ToString() + ";" +
                                                            tsx["tsx_exp_type"].ToString() + ";" +
                                                            tsx["tsx_bill_ind"].ToString() + ";" +
                                                            tsx["tt_WIPID"].ToString() + ";" +
                                                            tsx["tt_ParentWIPID"].ToString() + ";" +
                                                            DBDate(Convert.ToDateTime(tsx[validatePostingDate])) + ";" +
                                                            expenseValuesToString(tsx) + ";" +
                                                            "\r\n";
                                        }
                                    }
                                    catch { }
                                }
                            }
                            DataSet validationDS = null;
                            // The server is only called for a real time row, or for the
                            // placeholder when it has at least one expense to send.
                            if ((Convert.ToInt32(tsd["tsd_seq_no"]) != -999999999) || (expenseCount > 0))
                            {
                                validationDS = serverSQL.SelectDataSet("tsp_PELNELINValidateDetails ?@StaffID@?@TSStaffID@?@PeriodStart@?@PeriodEnd@?@wiptrans@", new Object[]{currentUser.LoginStaffID,
                                    currentUser.TSStaffID,
                                    timesheetDS.Tables["timesheet"].Rows[0]["tsh_period_start"],
                                    lastValidDate,
                                    fbResponse});
                            }
                            // The reply's Errors text holds groups separated by "+". Each group is
                            // "key:errors", and its errors are "column?message" entries separated
                            // by ";". For example, "1:JobID?Closed;+100000003:TSDay?Outside" puts
                            // one error on the time row and one on expense 3.
                            if ((validationDS != null) && (validationDS.Tables.Count == 1) && (validationDS.Tables[0].Rows.Count == 1))
                            {
                                fbResponse = validationDS.Tables[0].Rows[0]["Errors"].ToString();
                                if (fbResponse.Length > 1)
                                {
                                    foreach (String TsErrors in fbResponse.Split("+".ToCharArray()))
                                    {
                                        String[] TsdErrors = TsErrors.Split(":".ToCharArray());
                                        if (TsdErrors.Length==2 && TsdErrors[1].Length > 1)
                                        {
                                            Int32 transtype = Convert.ToInt32(TsdErrors[0]);
                                            foreach (String Error in TsdErrors[1].Split(";".ToCharArray()))
                                            {
                                                String[] ErrorStr = Error.Split("?".ToCharArray());
                                                if (ErrorStr.Length == 2)
                                                {
                                                    if (transtype == 1)
                                                    {
                                                        if (Convert.ToInt32(tsd["tsd_seq_no"]) != -999999999)
                                                        {
                                                            // Server column names are mapped to tshdetail
                                                            // columns. An unknown name becomes "", which the
                                                            // helper records as a row-level error.
                                                            switch (ErrorStr[0])
                                                            {
                                                                case "ClientID":
                                                                    ErrorStr[0] = "tsd_cl_no";
                                                                    break;
                                                                case "JobID":
                                                                    ErrorStr[0] = "tsd_job_no";
                                                                    break;
                                                                case "StageID":
                                                                    ErrorStr[0] = "tsd_work_type";
                                                                    break;
                                                                case "ChargeAcID":
                                                                    ErrorStr[0] = "tsd_sub_analysis";
                                                                    break;
                                                                case "TSDay":
                                                                    ErrorStr[0] = "tsd_trans_date";
                                                                    break;
                                                                case "RateType":
                                                                    ErrorStr[0] = "tsd_bill_ind";
                                                                    break;
                                                                default:
                                                                    if (tsd.Table.Columns.IndexOf(ErrorStr[0]) == -1)
                                                                    {
                                                                        ErrorStr[0] = "";
                                                                    }
                                                                    break;
                                                            }
                                                            rc = LogTshdetailError(tsd, 2, ErrorStr[0], ErrorStr[1], 2);
                                                        }

                                                    }
                                                    else
                                                    {
                                                        // Any other key is an expense key, so subtracting
                                                        // 100000000 recovers tsx_exp_seq_no. Each returned
                                                        // error counts toward errorCount, even when no child
                                                        // row has that seq.
                                                        transtype = transtype - 100000000;
                                                        errorCount++;
                                                        foreach (DataRow tsx in tsd.GetChildRows("TimesheetExpenseDetails"))
                                                        {
                                                            if (Convert.ToInt32(tsx["tsx_exp_seq_no"]) == transtype)
                                                            {
                                                                Int32 tseq = Convert.ToInt32(tsx["tsx_seq_no"]);
                                                                switch (ErrorStr[0])
                                                                {
                                                                    case "ClientID":
                                                                        if (tseq != -999999999) {
                                                                            ErrorStr[0] = "";
                                                                        } else {
                                                                    ErrorStr[0] = "tsx_cl_no";
                                                                        }
                                                                        break;
                                                                    case "JobID":
                                                                        if (tseq != -999999999) {
                                                                            ErrorStr[0] = "";
                                                                        } else {
                                                                            ErrorStr[0] = "tsx_job_no";
                                                                        }
                                                                        break;
                                                                    case "StageID":
                                                                        if (tseq != -999999999) {
                                                                            ErrorStr[0] = "";
                                                                        } else {
                                                                    ErrorStr[0] = "tsx_work_type";
                                                                        }
                                                                        break;
                                                                    case "ChargeAcID":
                                                                        ErrorStr[0] = "tsx_exp_type";
                                                                        break;
                                                                    case "TSDay":
                                                                        if (tseq != -999999999) {
                                                                            ErrorStr[0] = "";
                                                                        } else {
                                                                    ErrorStr[0] = "tsx_trans_date";
                                                                        }
                                                                        break;
                                                                    case "PostingDate":
                                                                        if (tseq != -999999999) {
                                                                            ErrorStr[0] = "";
                                                                        } else {
                                                                            ErrorStr[0] = validatePostingDate;
                                                                        }
                                                                        break;
                                                                    default:
                                                                        if (tseq != -999999999) {
                                                                            ErrorStr[0] = "";
                                                                        } else {
                                                                            if (tsx.Table.Columns.IndexOf(ErrorStr[0]) == -1)
                                                                            {
                                                                                ErrorStr[0] = "";
                                                                            }
                                                                        }
                                                                        break;
                                                                }
                                                                rc = LogTshdetailError(tsx, 2, ErrorStr[0], ErrorStr[1], -1);
                                                                tsx["tsx_tran_status"] = 2;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            validationDS = null;
                            // The placeholder row always ends as passed (3), and its stored status
                            // is raised to at least 3.
                            if (Convert.ToInt32(tsd["tsd_seq_no"]) == -999999999)
                            {
                                rc = 3;
                                if (Convert.ToInt32(tsd["tsd_tran_status"]) < 3)
                                {
                                    tsd["tsd_tran_status"] = 3;
                                }
                            }
                            // Any expense error makes the whole result 2. A real time row also
                            // gets a row-level message pointing to its expenses.
                            if (errorCount > 0)
                            {
                                rc = 2;
                                if (Convert.ToInt32(tsd["tsd_seq_no"]) != -999999999)
                                {
                                    rc = LogTshdetailError(tsd, 2, "", "There are errors in the expense transactions",2);
                                }
                                if (Convert.ToInt32(tsd["tsd_tran_status"]) != rc)
                                {
                                    tsd["tsd_tran_status"] = rc;
                                }
                            }
                            // An error result (below 3) is always stored. A passing result only
                            // replaces a status below 3, so submitted (10) and approved (19) rows
                            // keep their status.
                            if (Convert.ToInt32(tsd["tsd_tran_status"]) != rc)
                            {
                                if ((rc < 3) || ((rc > 2) && (Convert.ToInt32(tsd["tsd_tran_status"]) < 3)))
                                {
                                    tsd["tsd_tran_status"] = rc;
                                }
                            }
                            // Keeps tsd_exp_count equal to the number of related expense rows,
                            // which later validations check for null.
                            if (tsd.GetChildRows("TimesheetExpenseDetails").Length != Convert.ToInt32(tsd["tsd_exp_count"]))
                            {
                                tsd["tsd_exp_count"] = tsd.GetChildRows("TimesheetExpenseDetails").Length;
                            }
                        }
                    }
                }
            }
            catch { }
            finally 
            {
                alreadyValidating = false;
            }
            return rc;
        }


        /// <summary>
        /// Records an error and returns setStatus so callers can assign it straight to rc. With
        /// setStatus 0 nothing is recorded. Otherwise the message is appended, on a new line, to
        /// the column's error and to the row error; an empty column name updates only the row
        /// error.
        /// </summary>
        private int LogTshdetailError(DataRow tsd, int errorNumber, String columnName, String errorMessage, int setStatus) 
        {
            if (setStatus != 0)
            {
                if (columnName == "")
                {
                    if (tsd.RowError.Length > 0)
                    {
                        tsd.RowError = tsd.RowError + "\n" + errorMessage;
                    }
                    else
                    {
                        tsd.RowError = errorMessage;
                    }
                }
                else
                {
                    if (tsd.GetColumnError(columnName).Length > 0) {
                        tsd.SetColumnError(columnName, tsd.GetColumnError(columnName).ToString() + "\n" + errorMessage);
                    } else {
                        tsd.SetColumnError(columnName, errorMessage);
                    }
                    if (tsd.RowError.Length > 0)
                    {
                        tsd.RowError = tsd.RowError + "\n" + errorMessage;
                    }
                    else
                    {
                        tsd.RowError = errorMessage;
                    }

                }
            }
            return setStatus;
        }

        public int ValidateTshexpense(DataRow tsx)
        {
            return 0;
        }


        /// <summary>
        /// Loads the PTO charge account list at most once. Setting ":" before the server call means
        /// an empty or failed load is not retried. Two-column rows add "acc;benefit:" and
        /// one-column rows add "acc;0:".
        /// </summary>
        private void LoadPtoChargeaccs() 
        {
            if (ptoChargeAccList == null)
            {
                ptoChargeAccList = ":";
                try
                {
                    DataSet ds = serverSQL.SelectDataSet("tsp_PELNELINLoadMasterData 'ASTPTOChargeAccs',0", new Object[] { });
                    if ((ds != null) && (ds.Tables.Count == 1) && (ds.Tables[0].Rows.Count > 0))
                    {
                        foreach (DataRow dr in ds.Tables[0].Rows)
                        {
                            if (dr.Table.Columns.Count > 1)
                            {
                                ptoChargeAccList += String.Format("{0};{1}:", dr[0].ToString(), dr[1].ToString());
                            }
                            else
                            {
                                ptoChargeAccList += String.Format("{0};0:", dr[0].ToString());
                            }
                        }
                    }
                } 
                catch {
                }
            }
        }

        /// <summary>
        /// Serves named requests. Most categories return a lookup table; ONNEWTIMESHEET also sets
        /// up per-sheet validation state and returns server control data. It returns null when a
        /// category yields nothing. Several categories read the loaded header row, so
        /// TimesheetDataLoad must have run first.
        /// </summary>
        public DataTable CustomData(String category, String option, String query)
        {
            DataTable rc = null;

            switch (category)
            {
                case "DEFAULTVALUES":
                    String[] qa = query.Split("~".ToCharArray());
                    switch (option)
                    {
                    case "TIME":
                        break;
                    case "EXPENSE":
                        break;
                    case "TEXT":
                        break;
                    default:
                          break;
                    }
                    break;
                case "EXPENSEDATECONTROL":
                    // Returns one row with the posting-date restriction flag and the period start
                    // and end as allowed dates. If reading them fails, the row is still added with
                    // whatever was set.
                    rc = new DataTable("ExpenseDateControl");
                    rc.Columns.Add("RestrictToPeriod", typeof(bool));
                    rc.Columns.Add("MinDate", typeof(DateTime));
                    rc.Columns.Add("MaxDate", typeof(DateTime));
                    rc.Columns["RestrictToPeriod"].DefaultValue = "0";
                    DataRow drw = rc.NewRow();
                    try
                    {
                        drw["RestrictToPeriod"] = Convert.ToBoolean(currentUser.GetEmpprefOption((int)GarraLix.Interfaces.EmployeePreference.ExpensePostingDateValidation));
                        drw["MinDate"] = timesheetDS.Tables["timesheet"].Rows[0]["tsh_period_start"];
                        drw["MaxDate"] = timesheetDS.Tables["timesheet"].Rows[0]["tsh_period_end"];
                    }
                    catch { }
                    rc.Rows.Add(drw);
                    break;
                case "WEEKSTOCOPYTO":
                    //Trigger PTO notification if relevant
                    currentUser.CustomOption("CHECKAPPROVALDATES", "", "");
                    // Returns this employee's timesheets ending on or after the current week's
                    // period end. Earlier ones are deleted and accepted out of the list.
                    DateTime source = Convert.ToDateTime(localSQL.SelectScalar("select tsh_period_end from PELNELINTimesheet where tsh_unique_ref = ?", new Object[]{currentUser.CurrentWeeksTimesheetID}));
                    if (!hasLocalDB)
                    {
                        source = Convert.ToDateTime(serverSQL.SelectScalar("select tsh_period_end from tblPELNELINTimesheet where tsh_unique_ref = ?", new Object[]{currentUser.CurrentWeeksTimesheetID}));
                    }
                    DataSet ds = GetTimesheetList();
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        if (Convert.ToDateTime(dr["tsh_period_end"]) < source)
                        {
                            dr.Delete();
                        }
                    }
                    ds.AcceptChanges();
                    rc = ds.Tables[0];
                    break;
                case "WEEKSTOCOPYTOSELECTSTARTDATE":
                    // Keeps only entries that parse as integers before they are placed in the IN
                    // list, so "12, x, 40" becomes "12,40". The distinct days of those
                    // transactions are returned in ascending order.
                    String wipIDList = String.Join(",", (option ?? "").Split(",".ToCharArray()).Select(id => id.Trim()).Where(id => { Int64 wipID; return Int64.TryParse(id, out wipID); }));
                    String startDateQuery = String.Format("select DISTINCT tt_TSDay from PELNELINTimeTrans WHERE tt_WIPID in ({0}) ORDER BY tt_TSDay ASC", wipIDList);
                    rc = localSQL.SelectDataSet(startDateQuery).Tables[0];
                    break;
                case "EXCELHEADERS":
                    if ((option == "TIME") || (option == "EXPENSES"))
                    {
                        DataSet xDS = null;
                        if (currentUser.ConnectedOnline)
                        {
                            // The error handler is bypassed around this call and restored
                            // afterwards, so a missing header definition does not raise an error
                            // dialog.
                            PELNELINGlobal.BypassErrorHandler(true);
                            xDS = serverSQL.SelectDataSet("tsp_PELNELINUserDefinedExcelHeadersAndFooters ?@Type@?@StaffID@?@LoginStaffID@?@StartDate@?@EndDate@", new Object[] { option + "HEADER", 
                                            currentUser.TSStaffID, 
                                            currentUser.LoginStaffID,
                                            timesheetDS.Tables["timesheet"].Rows[0]["tsh_period_start"],
                                            timesheetDS.Tables["timesheet"].Rows[0]["tsh_period_end"]});
                            PELNELINGlobal.BypassErrorHandler(false);
                            if ((xDS != null) && (xDS.Tables.Count > 0) && (xDS.Tables[0].Rows.Count > 0))
                            {
                                rc = xDS.Tables[0];
                            }
                        }
                        // Offline, a default header is built: the employee name and staff
                        // reference in row 1 with format "UB", and an empty row 3. When the server
                        // answers with an empty table, no default is built and null is returned.
                        if (xDS == null)
                        {
                            rc = new DataTable("definitions");
                            rc.Columns.Add("rowNumber", typeof(Int32));
                            rc.Columns.Add("columnNumber", typeof(Int32));
                            rc.Columns.Add("Text", typeof(String));
                            rc.Columns.Add("Format", typeof(String));
                            rc.Columns.Add("FontName", typeof(String));
                            rc.Columns.Add("FontHeight", typeof(Int32));
                            rc.Columns["Format"].DefaultValue = "";
                            rc.Columns["FontName"].DefaultValue = "";
                            rc.Columns["FontHeight"].DefaultValue = "0";

                            DataRow row = rc.NewRow();
                            try
                            {
                                row["rowNumber"] = 1;
                                row["columnNumber"] = 1;
                                row["Text"] = currentUser.EmployeeName + " (" + currentUser.TSStaffRef + ")";
                                row["Format"] = "UB";
                            }
                            catch { }
                            rc.Rows.Add(row);
                            row = rc.NewRow();
                            try
                            {
                                row["rowNumber"] = 3;
                                row["columnNumber"] = 0;
                                row["Text"] = "";
                            }
                            catch { }
                            rc.Rows.Add(row);
                        }
                    }
                    break;
                case "EXCELFOOTERS":
                    // Footers come only from the server. Offline or with an empty reply, null is
                    // returned.
                    if ((option == "TIME") || (option == "EXPENSES"))
                    {
                        DataSet xDS = null;
                        if (currentUser.ConnectedOnline)
                        {
                            PELNELINGlobal.BypassErrorHandler(true);
                            xDS = serverSQL.SelectDataSet("tsp_PELNELINUserDefinedExcelHeadersAndFooters ?@Type@?@StaffID@?@LoginStaffID@?@StartDate@?@EndDate@", new Object[] { option + "FOOTER", 
                                            currentUser.TSStaffID, 
                                            currentUser.LoginStaffID,
                                            timesheetDS.Tables["timesheet"].Rows[0]["tsh_period_start"],
                                            timesheetDS.Tables["timesheet"].Rows[0]["tsh_period_end"]});
                            PELNELINGlobal.BypassErrorHandler(false);
                            if ((xDS != null) && (xDS.Tables.Count > 0) && (xDS.Tables[0].Rows.Count > 0))
                            {
                                rc = xDS.Tables[0];
                            }
                        }
                    }
                    break;
                case "ONNEWTIMESHEET":
                    if (currentUser.ConnectedOnline)
                    {
                        // Fetches per-sheet control data. It is used only when it has exactly one
                        // table with at least one row; the first row drives the lockdown, PTO and
                        // SFT settings below.
                        DataSet pDS = serverSQL.SelectDataSet("tsp_PELNELINTimesheetControl ?@StaffID@?@TSStaffID@?@PeriodStart@?@PeriodEnd@?@TimesheetView@", new Object[] { currentUser.LoginStaffID, 
                                            currentUser.TSStaffID, 
                                            timesheetDS.Tables["timesheet"].Rows[0]["tsh_period_start"],
                                            timesheetDS.Tables["timesheet"].Rows[0]["tsh_period_end"],
                                            option});
                        if ((pDS != null) && (pDS.Tables.Count == 1) && (pDS.Tables[0].Rows.Count > 0))
                        {
                            if (pDS.Tables[0].Columns.Contains("LockdownActivated") && (pDS.Tables[0].Columns.Contains("LockdownDate")) && (pDS.Tables[0].Columns.Contains("LockdownDisableGridEntry")) && (pDS.Tables[0].Columns.Contains("LockdownTooltip")))
                            {
                                if ((Convert.ToInt32(pDS.Tables[0].Rows[0]["LockdownActivated"]) == 1) && (Convert.ToDateTime(pDS.Tables[0].Rows[0]["LockdownDate"]) >= Convert.ToDateTime(timesheetDS.Tables["timesheet"].Rows[0]["tsh_period_start"])))
                                {
                                    lockdownDate = Convert.ToDateTime(pDS.Tables[0].Rows[0]["LockdownDate"]);
                                }

                                // The control table is returned when lockdown is active or the
                                // server sent more than four columns.
                                if ((Convert.ToInt32(pDS.Tables[0].Rows[0]["LockdownActivated"]) == 1) || (pDS.Tables[0].Columns.Count > 4))
                                {
                                    rc = pDS.Tables[0];
                                }
                            }
                            ptoYearsActive = 0;
                            // PTO checks turn on when all four benefit-year columns exist and
                            // BenefitYearID1 is not -1. A second year counts only when its ID is
                            // not -1 and differs from the first.
                            if (pDS.Tables[0].Columns.Contains("BenefitYearID1") && (pDS.Tables[0].Columns.Contains("BenefitYearEnd1")) && (pDS.Tables[0].Columns.Contains("BenefitYearID2")) && (pDS.Tables[0].Columns.Contains("BenefitYearEnd2")) && (Convert.ToInt32(pDS.Tables[0].Rows[0]["BenefitYearID1"]) != -1))
                            {
                                ptoYearsActive = 1;
                                ptoApprovedTotal = false;
                                for (int i = 0; i < 6; i++)
                                {
                                    ptoTime[i] = 0;
                                }
                                ptoYearID[0] = Convert.ToInt32(pDS.Tables[0].Rows[0]["BenefitYearID1"]);
                                ptoYearID[1] = 0;
                                ptoYearEnd[0] = Convert.ToDateTime(pDS.Tables[0].Rows[0]["BenefitYearEnd1"]);
                                if ((Convert.ToInt32(pDS.Tables[0].Rows[0]["BenefitYearID2"]) != -1) && (Convert.ToInt32(pDS.Tables[0].Rows[0]["BenefitYearID2"]) != ptoYearID[0]))
                                {
                                    ptoYearsActive = 2;
                                    ptoYearID[1] = Convert.ToInt32(pDS.Tables[0].Rows[0]["BenefitYearID2"]);
                                    ptoYearEnd[1] = Convert.ToDateTime(pDS.Tables[0].Rows[0]["BenefitYearEnd2"]);
                                }
                                if (ptoChargeAccList == null)
                                {
                                    LoadPtoChargeaccs();
                                }
                                // ":" means no PTO accounts were loaded, so PTO checks stay off
                                // for this sheet.
                                if (ptoChargeAccList == ":")
                                {
                                    ptoYearsActive = 0;
                                }
                                else
                                {
                                    // Any tshdetail row serves as a handle to its table, since
                                    // PtoTotals walks the whole table. This run, with
                                    // ptoApprovedTotal false, captures the approved baselines.
                                    if (timesheetDS.Tables["tshdetail"].Rows.Count > 0)
                                    {
                                        PtoTotals(timesheetDS.Tables["tshdetail"].Rows[0]);
                                    }
                                }
                                // From now on, totals measure only changes against the baseline
                                // just captured.
                                ptoApprovedTotal = true;
                            }

                            if (pDS.Tables[0].Columns.Contains("EnforceSFT") && (Convert.ToInt32(pDS.Tables[0].Rows[0]["EnforceSFT"]) == 1))
                            {
                                sftValidationRequired = true;
                                if (sftChargeAccList == null)
                                {
                                    // The SFT list is loaded at most once per instance, and ":"
                                    // prevents a retry after a failed or empty load. The PTO list
                                    // is also loaded, because SFTDayTotals and timeValuesToString
                                    // search it too.
                                    sftChargeAccList = ":";
                                    try {
                                        DataSet ds2 = serverSQL.SelectDataSet("tsp_PELNELINLoadMasterData 'ASTSFTChargeAccs',0", new Object[] { });
                                        if ((ds2 != null) && (ds2.Tables.Count == 1) && (ds2.Tables[0].Rows.Count > 0))
                                        {
                                            foreach (DataRow dr in ds2.Tables[0].Rows)
                                            {
                                                if (dr.Table.Columns.Count > 1)
                                                {
                                                    sftChargeAccList += String.Format("{0};{1}:", dr[0].ToString(), dr[1].ToString());
                                                }
                                                else
                                                {
                                                    sftChargeAccList += String.Format("{0}:", dr[0].ToString());
                                                }
                                            }
                                        }
                                    } catch {
                                    }
                                }
                                if (ptoChargeAccList == null)
                                {
                                    LoadPtoChargeaccs();
                                }
                            } else 
                            {
                                sftValidationRequired = false;
                            }
                        }
                   }
                    break;
                case "EXPENSEMODULE":
                    switch (option)
                    {
                        case "CURRENCIES":
                            // Cached after first use. Online it comes from the server master data,
                            // offline from the local currency table.
                            if (expDSCurrencies == null)
                            {
                                if (currentUser.ConnectedOnline)
                                {
                                    expDSCurrencies = serverSQL.SelectDataSet("tsp_PELNELINLoadMasterData ?@PELNELINTable@?@StaffID@?@Version@", new Object[] { "PELNELINCurrency", currentUser.LoginStaffID, 1 });
                                }
                                else
                                {
                                    expDSCurrencies = localSQL.SelectDataSet("select CurrencyID,CurrencyName,CurrencySymbol,FloatingRate,DecimalPlaces FROM [PELNELINCurrency] ");
                                }
                            }
		                    if ((expDSCurrencies != null) && (expDSCurrencies.Tables.Count > 0))
                            {
                                rc = expDSCurrencies.Tables[0];
                            }
                            break;
                        case "COUNTRYCURRENCIES":
                            // Not cached, because it depends on the country ID in query. The local
                            // query also adds currency -1 to the result.
                            DataSet expDSCountryCurrencies = null;
                            if (currentUser.ConnectedOnline)
                            {
                                expDSCountryCurrencies = serverSQL.SelectDataSet("tsp_PELNELINExpenseUtil ?@Function@?@CountryID@?@StaffID@?@Version@", new Object[] { "GetCountryCurrencies", query, currentUser.LoginStaffID, 2 });
                            }
                            else
                            {
                                expDSCountryCurrencies = localSQL.SelectDataSet("select CurrencyID from PELNELINCountryCurrencies WHERE CountryID = ? AND Hide = 0 UNION SELECT CurrencyID from PELNELINCurrency WHERE CurrencyID = -1 ", new Object[] { query });
                            }
                            if ((expDSCountryCurrencies != null) && (expDSCountryCurrencies.Tables.Count > 0))
                            {
                                rc = expDSCountryCurrencies.Tables[0];
                            }
                            break;
                        case "COUNTRIES":
                            if (expDSCountries == null)
                            {
                                if (currentUser.ConnectedOnline)
                                {
                                    expDSCountries = serverSQL.SelectDataSet("tsp_PELNELINLoadMasterData ?@PELNELINTable@?@StaffID@?@Version@", new Object[] { "PELNELINCountries", currentUser.LoginStaffID, 1 });
                                }
                                else
                                {
                                    expDSCountries = localSQL.SelectDataSet("select [CountryID],[CountryName],[TaxRules],[DefaultCurrencyID],[Hide] FROM [PELNELINCountries] ");
                                }
                            }
                            if ((expDSCountries != null) && (expDSCountries.Tables.Count > 0))
                            {
			                    //Remove rows here
                                int countryCnt = 0;
                                // Walks backwards so that deleting a row does not shift the
                                // indexes still to visit. Hidden countries are removed from the
                                // cached DataSet itself, so later calls return the already
                                // filtered table.
                                for (int i = expDSCountries.Tables[0].Rows.Count; i > 0; )
                                {
                                     i--;
                                     try
                                     {
                                         if (Convert.ToInt32(expDSCountries.Tables[0].Rows[i]["Hide"]) == 1) {
                                             expDSCountries.Tables[0].Rows[i].Delete();
                                             countryCnt++;
                                         }
                                    }
                                     catch
                                     {
                                    }
                                }
                                if (countryCnt > 0) {
                                    expDSCountries.AcceptChanges();
                                }
                                rc = expDSCountries.Tables[0];
                            }
                            break;
                        case "PROVINCE":
                            if (expDSProvince == null)
                            {
                                if (currentUser.ConnectedOnline)
                                {
                                    expDSProvince = serverSQL.SelectDataSet("tsp_PELNELINLoadMasterData ?@PELNELINTable@?@StaffID@?@Version@", new Object[] { "PELNELINProvince", currentUser.LoginStaffID, 1 });
                                }
                                else
                                {
                                    expDSProvince = localSQL.SelectDataSet("select ProvinceID,Province,SalesTaxRule FROM [PELNELINProvince] order by Province ASC");
                                }
                            }
                            if ((expDSProvince != null) && (expDSProvince.Tables.Count > 0))
                            {
                                rc = expDSProvince.Tables[0];
                            }
                            break;
                        case "VATRATES":
                            if (expDSVatRates == null)
                            {
                                if (currentUser.ConnectedOnline)
                                {
                                    expDSVatRates = serverSQL.SelectDataSet("tsp_PELNELINLoadMasterData ?@PELNELINTable@?@StaffID@?@Version@", new Object[] { "ASTVAT", currentUser.LoginStaffID, 1 });
                                }
                                else
                                {
                                    expDSVatRates = localSQL.SelectDataSet("select [VATID] ,[Desc],[Rate],[ProvinceID],[CountryID],[DefaultRate] FROM [ASTVAT] ");
                                }
                            }
                            if ((expDSVatRates != null) && (expDSVatRates.Tables.Count > 0))
                            {
                                rc = expDSVatRates.Tables[0];
                            }
                            break;
                        case "EXPENSESVAT":
                            if (expDSExpensesVatRates == null)
                            {
                                if (currentUser.ConnectedOnline)
                                {
                                    expDSExpensesVatRates = serverSQL.SelectDataSet("tsp_PELNELINLoadMasterData ?@PELNELINTable@?@StaffID@?@Version@", new Object[] { "PELNELINExpensesVAT", currentUser.LoginStaffID, 1 });
                                }
                                else
                                {
                                    expDSExpensesVatRates = localSQL.SelectDataSet("select [ExpenseID],[CountryID],[TaxID],[UnitRate],[Overridden],[OverrideRate],[Markup] FROM [PELNELINExpensesVAT] ");
                                }
                            }
                            if ((expDSExpensesVatRates != null) && (expDSExpensesVatRates.Tables.Count > 0))
                            {
                                rc = expDSExpensesVatRates.Tables[0];
                            }
                            break;
                        case "EXPENSETYPES":
                        case "CCEXPENSETYPES":
                            // A job ID in query, or the CC variant, asks the server for that job's
                            // expense types without caching. Otherwise the cached default list is
                            // used, online or offline.
                            if (((query.Length > 0) || (option == "CCEXPENSETYPES")) && currentUser.ConnectedOnline)
                            {
                                    String queryfunction = "ExpensesForJob";
                                    if (option == "CCEXPENSETYPES") {
                                        queryfunction = "CCExpensesForJob";
                                    }
                                    DataSet expDSTmp = serverSQL.SelectDataSet("tsp_PELNELINExpenseUtil ?@Function@?@StaffID@?@JobID@?@LoginID@?@Version@", new Object[] { queryfunction, 
                                                currentUser.TSStaffID, 
                                                query, 
                                                currentUser.LoginStaffID, 
                                                3 });
                                    if ((expDSTmp != null) && (expDSTmp.Tables.Count > 0))
                                    {
                                        rc = expDSTmp.Tables[0];
                                    }
                            } else {
                                //Set default result
                                if (expDSExpenseTypes == null)
                                {
                                    if (currentUser.ConnectedOnline)
                                    {
                                        expDSExpenseTypes = serverSQL.SelectDataSet("tsp_PELNELINExpenseUtil ?@Function@?@StaffID@?@LoginID@?@Version@", new Object[] { "ExpensesForJob", currentUser.TSStaffID, currentUser.LoginStaffID, 3 });
                                    }
                                    else
                                    {
                                        expDSExpenseTypes = localSQL.SelectDataSet("select [ExpenseID],[ExpenseDesc],[IsUnitRate],[UnitDesc],[ChargeAcID],[NonChargeable],[ForceDetails],[Hide],[RechargeType],[Markup],[BackOfficeType],[EditUnitRate],[OverrideRateCurrency],[OverrideDP],[TaxFactoringApplies],[RecapturingApplies],[DisableTaxEditing],[Tooltip] ,[Lvl1ID],[Lvl2ID],[Lvl3ID],[Lvl4ID],[Lvl5ID],[ExpenseAnalysisID],[PerDiemExpense],[UseMaps],[ExpenseReceiptsThreshold]FROM [PELNELINExpenses] Order by [ExpenseDesc] ASC");
                                    }
                                }
		                        if ((expDSExpenseTypes != null) && (expDSExpenseTypes.Tables.Count > 0))
                                {
                                    rc = expDSExpenseTypes.Tables[0];
                                }
                            }
                            try
                            {
                                // Adds a hidden "no expense type" row with ID 0 when the table
                                // lacks one, filling only columns that exist. For the cached list
                                // it is added once and reused. A null result is caught and
                                // returned as null.
                                if (rc.Select("ExpenseID=0").Length == 0)
                                {
                                    DataRow noneRow = rc.NewRow();
                                    noneRow["ExpenseID"] = 0;
                                    noneRow["ExpenseDesc"] = "<No expense type selected>";
                                    noneRow["Hide"] = 1;
                                    noneRow["IsUnitRate"] = 0;
                                    if (noneRow.Table.Columns.Contains("ChargeAcID"))
                                    {
                                        noneRow["ChargeAcID"] = 0;
                                    }
                                    if (noneRow.Table.Columns.Contains("UnitDesc"))
                                    {
                                        noneRow["UnitDesc"] = 0;
                                    }
                                    if (noneRow.Table.Columns.Contains("NonChargeable"))
                                    {
                                        noneRow["NonChargeable"] = 0;
                                    }
                                    if (noneRow.Table.Columns.Contains("ForceDetails"))
                                    {
                                        noneRow["ForceDetails"] = 0;
                                    }
                                    if (noneRow.Table.Columns.Contains("RechargeType"))
                                    {
                                        noneRow["RechargeType"] = 0;
                                    }
                                    if (noneRow.Table.Columns.Contains("Markup"))
                                    {
                                        noneRow["Markup"] = 0;
                                    }
                                    if (noneRow.Table.Columns.Contains("BackOfficeType"))
                                    {
                                        noneRow["BackOfficeType"] = 0;
                                    }
                                    if (noneRow.Table.Columns.Contains("EditUnitRate"))
                                    {
                                        noneRow["EditUnitRate"] = 0;
                                    }
                                    if (noneRow.Table.Columns.Contains("TaxFactoringApplies"))
                                    {
                                        noneRow["TaxFactoringApplies"] = 0;
                                    }
                                    if (noneRow.Table.Columns.Contains("OverrideRateCurrency"))
                                    {
                                        noneRow["OverrideRateCurrency"] = 0;
                                    }
                                    if (noneRow.Table.Columns.Contains("OverrideDP"))
                                    {
                                        noneRow["OverrideDP"] = 0;
                                    }
                                    if (noneRow.Table.Columns.Contains("RecapturingApplies"))
                                    {
                                        noneRow["RecapturingApplies"] = 0;
                                    }
                                    if (noneRow.Table.Columns.Contains("DisableTaxEditing"))
                                    {
                                        noneRow["DisableTaxEditing"] = 0;
                                    }
                                    if (noneRow.Table.Columns.Contains("Lvl1ID"))
                                    {
                                        noneRow["Lvl1ID"] = 0;
                                    }
                                    if (noneRow.Table.Columns.Contains("Lvl2ID"))
                                    {
                                        noneRow["Lvl2ID"] = 0;
                                    }
                                    if (noneRow.Table.Columns.Contains("Lvl3ID"))
                                    {
                                        noneRow["Lvl3ID"] = 0;
                                    }
                                    if (noneRow.Table.Columns.Contains("Lvl4ID"))
                                    {
                                        noneRow["Lvl4ID"] = 0;
                                    }
                                    if (noneRow.Table.Columns.Contains("Lvl5ID"))
                                    {
                                        noneRow["Lvl5ID"] = 0;
                                    }
                                    if (noneRow.Table.Columns.Contains("ExpenseAnalysisID"))
                                    {
                                        noneRow["ExpenseAnalysisID"] = 0;
                                    }
                                    if (noneRow.Table.Columns.Contains("PerDiemExpense"))
                                    {
                                        noneRow["PerDiemExpense"] = 0;
                                    }
                                    if (noneRow.Table.Columns.Contains("UseMaps"))
                                    {
                                        noneRow["UseMaps"] = 0;
                                    }
                                    if (noneRow.Table.Columns.Contains("Tooltip"))
                                    {
                                        noneRow["Tooltip"] = "";
                                    }
                                    rc.Rows.Add(noneRow);
                                }
                            } catch { }
                            break;
                        default:
                            break;
                    }
                    break;
                case "GETSTATESFORJOB":
                    // The employee's default state is read on first use, and each returned state
                    // is registered with the user for the job.
                    if (currentEmpDefaultStateID == -1)
                    {
                        currentEmpDefaultStateID = Convert.ToInt32(currentUser.TimesheetUserDetails["DefaultStateID"]); 
                    }
                    DataSet scDS;
                    if (currentUser.ConnectedOnline)
                    {
                        scDS = serverSQL.SelectDataSet("SELECT StateID as StateID FROM tblJobState WHERE JobID = ?", new Object[] { option });
                    }
                    else
                    {
                        scDS = localSQL.SelectDataSet("Select js_StateID AS StateID FROM PELNELINJobState WHERE js_JobID = ?", new Object[] { option });
                    }
                    if ((scDS != null) && (scDS.Tables.Count == 1) && (scDS.Tables[0].Rows.Count > 0))
                    {
                        Boolean defState = false;
                        rc = scDS.Tables[0];
                        foreach (DataRow dr in rc.Rows)
                        {
                            currentUser.CustomOption("ADDJOBSTATE", option, dr[0].ToString());
                            if (Convert.ToInt32(dr[0]) == currentEmpDefaultStateID) {
                                defState = true;
                            }
                        }
                        // With the preference set, the employee's default state is added when the
                        // job's own states do not include it.
                        Boolean showDefault = Convert.ToBoolean(currentUser.GetEmpprefOption((int)GarraLix.Interfaces.EmployeePreference.ShowStaffDefaultInJobStateDropdown));
                        if (showDefault && (!defState)) {
                            DataRow row = rc.NewRow();
                            row[0] = currentEmpDefaultStateID;
                            rc.Rows.Add(row);
                        }
                    }
                    break;
                case "StateList":
                    DataSet sDS = null;
                    if (hasLocalDB)
                    {
                        // The query is written for the local state table. For the server it is
                        // rewritten to the server table name and an integer cast of Hide.
                        sDS = localSQL.SelectDataSet(query);
                    }
                    else
                    {
                        sDS = serverSQL.SelectDataSet(query.Replace("PELNELINState","tblState").Replace("Hide","Hide=CAST(Hide AS INT)"));
                    }
                    if ((sDS != null) && (sDS.Tables.Count == 1))
                    {
                        rc = sDS.Tables[0];
                    }
                    break;
                default:
                    if ((query != null) && (query.Length > 0))
                    {
                        DataSet queryDS = null;
                        // Any other category runs the given query as it is. A "<SERVER>" prefix
                        // sends the rest to the server, and anything else goes to the local store.
                        if (query.Substring(0, 8) == "<SERVER>")
                        {
                            queryDS = serverSQL.SelectDataSet(query.Substring(8));
                        }
                        else
                        {
                            queryDS = localSQL.SelectDataSet(query);
                        }
                        if ((queryDS != null) && (queryDS.Tables.Count == 1))
                        {
                            rc = queryDS.Tables[0];
                        }
                    }
                    break;
            }
            return rc;
        }

        /// <summary>
        /// Lists this employee's timesheets, newest first, from the local store when one exists,
        /// otherwise from the server. Each row's last valid date defaults to its period end, and
        /// three-letter day names are filled in.
        /// </summary>
        public DataSet GetTimesheetList()
        {
            DataSet ds;
            String selectFields = "tsh_unique_ref, tsh_period_no, ' ' as tsh_period_start_day, tsh_period_start, ' ' as tsh_period_end_day, tsh_period_end, tsh_minimum_time, tsh_period_end AS tsh_last_valid_date";
            if (Convert.ToBoolean(currentUser.GetEmpprefOption((int)GarraLix.Interfaces.EmployeePreference.HideDayInTimesheetList)))
            {
                selectFields = "tsh_unique_ref, tsh_period_no, tsh_period_start, ' ' as tsh_period_end_day, tsh_period_end, tsh_minimum_time, tsh_period_end AS tsh_last_valid_date";
            }
            if (PELNELINGlobal.HasLocalDatabase())
            {
                ds = localSQL.SelectNamedDataSet("timesheet", String.Format("select {0} from PELNELINTimesheet where tsh_emp_no = ? order by tsh_period_end DESC",selectFields), new Object[]{currentUser.EmployeeID});
            }
            else
            {
                ds = serverSQL.SelectNamedDataSet("timesheet", String.Format("select {0} from tblPELNELINTimesheet where tsh_emp_no = ? order by tsh_period_end DESC",selectFields), new Object[]{currentUser.EmployeeID});
            }
            // The period that contains the leave date gets the leave date as its last valid date.
            // The check compares the leave date with currentWIPDate, so it depends on the last
            // loaded sheet.
            if ((currentUser.TimesheetUserDetails["LeaveDate"] != DBNull.Value) && (Convert.ToDateTime(currentUser.TimesheetUserDetails["LeaveDate"]) > DateTime.Parse("01-JAN-1801")) && (Convert.ToDateTime(currentUser.TimesheetUserDetails["LeaveDate"]) < currentWIPDate))
            {
                DateTime lastValidDate = Convert.ToDateTime(currentUser.TimesheetUserDetails["LeaveDate"]);
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    if ((lastValidDate >= Convert.ToDateTime(dr["tsh_period_start"])) && (lastValidDate < Convert.ToDateTime(dr["tsh_period_end"])))
                    {
                        dr["tsh_last_valid_date"] = lastValidDate;
                    }
                }
            }
            try
            {
                if (ds.Tables[0].Columns.Contains("tsh_period_end_day"))
                {
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        // Day names are the first three letters of the DayOfWeek name, so Monday
                        // becomes "Mon". Any failure leaves the names blank.
                        dr["tsh_period_start_day"] = Convert.ToDateTime(dr["tsh_period_Start"]).DayOfWeek.ToString().Substring(0, 3);
                        dr.Table.Columns["tsh_period_start_day"].Caption = "Day";
                        dr["tsh_period_end_day"] = Convert.ToDateTime(dr["tsh_period_end"]).DayOfWeek.ToString().Substring(0, 3);
                        dr.Table.Columns["tsh_period_end_day"].Caption = "Day";
                    }
                }
            } 
            catch {}
		    return ds;
        }

        /// <summary>
        /// Checks whether an expense needs a receipt and returns how many errors it added, which is
        /// 0 or 1. The checks run only while the receipts folder is configured as existing.
        /// Settings are reread whenever TSStaffID changes.
        /// </summary>
        private int CheckReceiptRequired(DataRow currentExpenseRow)
        {
            int rc = 0;
            //Refresh defaults if required
			if (initReceiptData != currentUser.TSStaffID)
            {
                initReceiptData = currentUser.TSStaffID;
                if (currentUser.ExpensesEnabled)
                {
					receiptsFolder = currentUser.CustomOption("OPTIONS", "EXPENSE_RECEIPTS_PATH", "");
					receiptsFolderCurrentClaim = currentUser.CustomOption("OPTIONS", "EXPENSE_RECEIPTS_PATH_CURRENT_CLAIM", "");
                    receiptsFolderExists = Convert.ToBoolean(currentUser.CustomOption("OPTIONS", "EXPENSE_RECEIPTS_PATH_EXISTS", receiptsFolder));
                }
            }
            //Get the required detail
            if (receiptsFolderExists)
            {
                try
                {
                    if (currentExpenseRow.Table.Columns.Contains("tsx_job_no") && currentExpenseRow.Table.Columns.Contains("tsx_ExpenseID"))
                    {
                       // An empty expense type is an error on its own, and no receipt check is
                       // made.
                       if (Convert.ToString(currentExpenseRow["tsx_ExpenseID"]).Length == 0)
                       {
                           LogTshdetailError(currentExpenseRow, 2, "tsx_ExpenseID", "Expense type not entered", -1);
                           rc++;
                           currentExpenseRow["tsx_tran_status"] = 2;
                       } else if (currentExpenseRow.Table.DataSet.Tables.Contains("wipexpenses")) 
                       {
                            // The receipt check needs exactly one matching WIP expense detail. The
                            // server decides from staff, job, expense type and functional amount,
                            // and a result of 1 means a receipt is required.
                            DataRow[] matchingTransaction = currentExpenseRow.Table.DataSet.Tables["wipexpenses"].Select(String.Format("tsx_exp_seq_no={0}",currentExpenseRow["tsx_exp_seq_no"]));
                            if (matchingTransaction != null && matchingTransaction.Length == 1)
                            {
                                String tFunctionalAmount = Convert.ToString(matchingTransaction[0]["FunctionalAmount"]);
                                if ((tFunctionalAmount == null) || (tFunctionalAmount.Length == 0))
                                {
                                    tFunctionalAmount = "0";
                                }
                                Int32 needReceipt = Convert.ToInt32(serverSQL.SelectScalar("tsp_PELNELINExpenseUtil ?@Function@?@StaffID@?@JobID@?@ExpenseID@?@Amount@?@Version@", new Object[] { "GetReceiptRequired", 
                                            currentUser.TSStaffID, 
                                            Convert.ToString(currentExpenseRow["tsx_job_no"]),
                                            Convert.ToString(currentExpenseRow["tsx_ExpenseID"]),
                                            matchingTransaction[0]["FunctionalAmount"],
                                            2 }));
                                if (refreshExpenseReceiptsPathEmpty)
                                {
                                    refreshExpenseReceiptsPathEmpty = false;
                                    expenseReceiptsPathEmpty = Convert.ToBoolean(currentUser.CustomOption("OPTIONS", "EXPENSE_RECEIPTS_PATH_EMPTY", receiptsFolderCurrentClaim));
                                }
                                Boolean validFile = false;
                                Boolean haveFile = false;
                                // The load query fills ReceiptFile with a single space, so null,
                                // empty or " " means no file. Any other value counts as attached
                                // and clears the folder-empty flag.
                                if ((currentExpenseRow["ReceiptFile"] != DBNull.Value) && (currentExpenseRow["ReceiptFile"] != null) && (currentExpenseRow["ReceiptFile"].ToString().Length > 0) && (currentExpenseRow["ReceiptFile"].ToString() != " "))
                                {
                                    haveFile = true;
                                    expenseReceiptsPathEmpty = false;
                                    validFile = true;
                                }
                                if (currentExpenseRow.Table.Columns.Contains("ReceiptFile"))
                                {
                                    if (haveFile && !validFile)
                                    {
                                        LogTshdetailError(currentExpenseRow, 2, "ReceiptFile", "Receipt file does not exist", -1);
                                    }
                                }
                                if (needReceipt == 1)
                                {
                                    Boolean isMissing = ((!haveFile) || (!validFile));
                                    // The message is added once per row, on the status column, the
                                    // Submitted column or the row itself, whichever exists first.
                                    // A Canadian-style expense at the first approval status is
                                    // sent back to draft.
                                    if ((expenseReceiptsPathEmpty) || (isMissing))
                                    {
                                        String receiptMessage = "No expense receipts have been attached";
                                        if (!currentExpenseRow.RowError.Contains(receiptMessage))
                                        {
                                            if ((currentUser.CanadianExpensesStyle > 0) && (currentExpenseRow.Table.Columns.Contains("tt_WIPStatusID")))
                                            {
                                                LogTshdetailError(currentExpenseRow, 2, "tt_WIPStatusID", receiptMessage, -1);
                                            } else if (currentExpenseRow.Table.Columns.Contains("Submitted")) 
                                            {
                                                LogTshdetailError(currentExpenseRow, 2, "Submitted", receiptMessage, -1);
                                            } else {
                                                LogTshdetailError(currentExpenseRow, 2, "", receiptMessage, -1);
                                            }
                                        }
                                        rc++;
                                        currentExpenseRow["tsx_tran_status"] = 2;
                                        if ((currentUser.CanadianExpensesStyle > 0)  && (Convert.ToInt32(currentExpenseRow["tt_WIPStatusID"]) == currentUser.CanadianApprovalStatus(1)))
                                        {
                                            currentExpenseRow["tt_WIPStatusID"] = currentUser.CanadianStatusDraft;
                                        }
                                    }
                                }
                            }
                       }
                   }
                }
                catch { }
            }
            return rc;
        }
        /// <summary>
        /// Formats a date as day, upper-case month abbreviation and four-digit year, so the 5th of
        /// March becomes "05-MAR-" plus the year. The month abbreviation follows the current
        /// culture, and this is the date format used throughout the payload lines.
        /// </summary>
        public static String DBDate(DateTime date)
        {
            String rc = "01-jan-0001";
            try
            {
                rc = date.ToString("dd-MMM-yyyy").ToUpper();
            }
            catch
            {
                rc = "01-JAN-0001";
            }
            return rc;
        }
     }
}
