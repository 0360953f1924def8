/*
 * Edits one expense entry, held as a PELNELINTimeTrans row joined to an ASTWIPExpenses row in the
 * local database, and keeps its receipt file in step with the server. The constructor works out
 * defaults and calls InitializeRow, which loads the row into dt through LoadData. For a new entry
 * it first writes a placeholder row so the query has a row to return, then deletes it and fills
 * the in-memory row through SetColumn. SaveData writes row 0 back by insert or update, validates
 * it, stores the error text and syncs the timesheet. PELNELINReceipts rows with Status 1 mark
 * receipts waiting for upload, which the static SaveReceiptToServer sends and resets to 0.
 */
using System;
using System.Data;
using System.IO;
using System.Threading.Tasks;
using GarraLix.Interfaces;
using GarraLix.Services;

namespace GarraLix.ViewModels
{
    public class ExpNewEntryView
    {
        /// <summary>
        /// True only while LoadReceiptFromServer runs; it is exposed through LoadingReceipt.
        /// </summary>
        private bool loadingReceipt = false;
        private DataSet dsExpense;
        /// <summary>
        /// Holds the entry itself, always read and written at row 0, from the joined query in data.
        /// </summary>
        private DataTable dt;
        /// <summary>
        /// Holds the raw ASTWIPExpenses rows for this WIPID; for a new entry they are cleared after
        /// the placeholder is deleted.
        /// </summary>
        private DataTable dtx;
        /// <summary>
        /// Wraps dt.Rows[0]; SaveData copies its date, text, units, rate and ExpenseID back into
        /// the row before writing.
        /// </summary>
        private PELNELINFxExpense expenseObject;
        /// <summary>
        /// Filled from tt_ErrorMessage at load and from validation or exception text in SaveData;
        /// an empty string means no error.
        /// </summary>
        private string lastErrorOnSave = "";
        /// <summary>
        /// The join on ASTWIPExpenses means a timesheet row with no expense row returns nothing.
        /// Rows with status 20 are excluded as well. The tsx_ columns are aliases of tt_ columns,
        /// so they only match at load time; after that they must be kept in step through SetColumn.
        /// </summary>
        private string data = "select tt_WIPID,tt_StaffID,tt_Date,tt_TSDay,tt_ClientID,tt_JobID,tt_ChargeAcID,tt_StageID, tt_Rate,tt_Units,tt_Amount,tt_NonChargeable,tt_Detail,tt_RateType,tt_Approved,tt_ChargeTypeID, tt_Status,tt_CreatedOffline,tt_ModifiedOffline,tt_ParentWIPID,tt_PostingDate,tt_StateID, tt_CCImportID,tt_Submitted,tt_SubmittedByID,tt_WIPStatusID,tt_WIPLastStatusProcessedByID, tt_WIPStatusAssignedToID,tt_WIPRejectionID,ifnull(tt_ErrorMessage,'') as tt_ErrorMessage ,datetime(tt_StartDateTime) as tt_StartDateTime, ifnull(GrossAmount,0) as GrossAmount ,ExpenseID, ifnull(CountryID,0) as CountryID ,tt_WIPID as tsx_exp_seq_no, tt_postingdate as tsx_trans_date, tt_Detail as tsx_text, tt_Units as tsx_quantity, tt_Rate as tsx_rate, ExpenseID as tsx_ExpenseID, tt_Status as tsx_tran_status, 1 as tsx_tran_type, tt_ChargeAcID as tsx_exp_type, (tt_units * tt_rate) as tsx_value, tt_JobID as tsx_job_no from PELNELINTimeTrans join ASTWIPExpenses ON WIPID = tt_WIPID where tt_WIPID = ? and tt_status <> 20 ";
        /// <summary>
        /// Parameter order must match the argument array built in SaveData for a new entry: 28
        /// placeholders, 28 values.
        /// </summary>
        private string insertPELNELINTimeTrans = "INSERT INTO PELNELINTimeTrans (tt_WIPID, tt_StaffID, tt_Date, tt_TSDay, tt_PostingDate, tt_ClientID, tt_JobID, tt_ChargeAcID, tt_StageID, tt_Rate, tt_Units, tt_NonChargeable, tt_Detail, tt_RateType, tt_Approved, tt_ChargeTypeID, tt_Status, tt_CreatedOffline, tt_ModifiedOffline, tt_StateID, tt_Submitted, tt_StartDateTime, tt_WIPStatusID, tt_WIPLastStatusProcessedByID, tt_WIPStatusAssignedToID, tt_WIPRejectionID, tt_ParentWIPID, tt_ErrorMessage) VALUES (?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?)";
        /// <summary>
        /// tt_ModifiedOffline is always forced to 3, and a row whose tt_Approved is 1 is not
        /// changed, so the call then returns 0.
        /// </summary>
        private string updatePELNELINTimeTrans = "UPDATE PELNELINTimeTrans SET tt_TSDay = ?, tt_Date = ?, tt_PostingDate = ?, tt_ClientID = ?, tt_JobID = ?, tt_ChargeAcID = ?, tt_StageID = ?, tt_Rate = ?, tt_Units = ?, tt_NonChargeable = ?, tt_Detail = ?, tt_RateType = ?, tt_ChargeTypeID = ?, tt_Status = ?, tt_ModifiedOffline = 3, tt_ParentWIPID = ?, tt_StateID = ?, tt_Submitted = ?, tt_StartDateTime = ?, tt_WIPStatusID = ?, tt_WIPLastStatusProcessedByID = ?, tt_WIPStatusAssignedToID = ?, tt_WIPRejectionID = ?, tt_ErrorMessage = ? WHERE tt_WIPID = ? AND tt_Approved <> 1 ";
        /// <summary>
        /// Run after validation to store only the status and the error text produced by
        /// ValidateDataRow.
        /// </summary>
        private string updatePELNELINTimeTransStatus = "UPDATE PELNELINTimeTrans SET tt_ModifiedOffline = 3, tt_Status = ?, tt_ErrorMessage = ? WHERE tt_WIPID = ? AND tt_Approved <> 1 ";
        /// <summary>
        /// Column summed by Total; DataTable column lookups ignore case, so it matches tt_Units.
        /// </summary>
        private string totalColumn = "tt_units";
        private int staffID;
        private string jobID;
        private int wipID;
        private bool newEntry;
        private string defaultJobNumber = "0";
        private string defaultClientNumber = "";
        private int defaultChargeAcID;
        private int defaultStageID;
        /// <summary>
        /// Read once per instance from the current user's details when the object is built, and
        /// written into tt_StateID for new entries.
        /// </summary>
        private int defaultState = Convert.ToInt32(Timesheets.CurrentUser.TimesheetUserDetails["DefaultStateID"]);
        private string defaultText = "";
        private DateTime defaultTransactionDate;
        private DateTime defaultPostingDate;
        private DateTime startDate;
        private DateTime endDate;
        private bool hasChanges;

        /// <summary>
        /// A WIPID of 0 means a new entry, which gets a fresh local sequence number in place of 0.
        /// </summary>
        public ExpNewEntryView(int StaffID, DateTime StartDate, DateTime EndDate, int WIPID, string JobID, string ChargeAcID)
        {
            startDate = StartDate;
            endDate = EndDate;
            staffID = StaffID;
            wipID = WIPID;
            if (wipID == 0)
            {
                newEntry = true;
                wipID = Timesheets.NextLocalSequenceNumber();
            }
            if (JobID == "")
            {
                // An empty job is treated as job 0 so the Convert.ToInt32 calls below can parse
                // it.
                JobID = "0";
            }
            defaultJobNumber = JobID;
            jobID = JobID;
            try
            {
                // With no job but a charge account given, that account is the default; a new entry
                // on a real job instead asks for the job's charge rate and may pick a stage. Any
                // parse failure lands in the catch and leaves the account at 0.
                if (Convert.ToInt32(jobID) == 0 && Convert.ToInt32(ChargeAcID) > 0)
                {
                    defaultChargeAcID = Convert.ToInt32(ChargeAcID);
                }
                else if (newEntry && Convert.ToInt32(jobID) > 0)
                {
                    defaultChargeAcID = Timesheets.CurrentUser.GetChargeRate(Convert.ToInt32(jobID), -1, true);
                    StagePickerView pv = new StagePickerView(jobID);
                    // The first stage is taken when the job has exactly one, or when it has
                    // several but the user's preference forbids choosing a stage.
                    if (pv.Count == 1 || (pv.Count > 1 && !Convert.ToBoolean(Timesheets.CurrentUser.GetEmpprefOption((int)EmployeePreference.AllowStageSelection))))
                    {
                        defaultStageID = pv.GetKey(0);
                    }
                }
            }
            catch
            {
                defaultChargeAcID = 0;
            }
            defaultTransactionDate = Timesheets.GetLocalTimezoneDate();
            // When posting dates are validated, today's date is clamped into the period: for a
            // period from the 1st to the 7th, the 10th becomes the 7th and the previous month's
            // 30th becomes the 1st.
            if (Convert.ToBoolean(Timesheets.CurrentUser.GetEmpprefOption((int)EmployeePreference.ExpensePostingDateValidation)))
            {
                if (defaultTransactionDate < startDate)
                {
                    defaultTransactionDate = startDate;
                }
                else if (defaultTransactionDate > endDate)
                {
                    defaultTransactionDate = endDate;
                }
            }
            defaultPostingDate = defaultTransactionDate;
            InitializeRow();
        }

        /// <summary>
        /// Runs once from the constructor; it must finish before expenseObject exists, and it
        /// resets hasChanges and the pending receipt flag at its end.
        /// </summary>
        private void InitializeRow()
        {
            // Read-only starts from the user's privilege; LoadData may later force it to true for
            // approved or non-submittable rows.
            Timesheets.CurrentExpenseEntryIsReadOnly = !Timesheets.CurrentUser.PrivUpdateExpenses;
            if (newEntry)
            {
                // A placeholder row pair is written only so the joined query in LoadData returns a
                // row with every column; both rows are deleted straight after loading.
                Timesheets.PELNELINLocalSQL.ExecuteNonQuery("insert into PELNELINTimeTrans (tt_WIPID, tt_StaffID, tt_TSDay, tt_Date, tt_PostingDate) values (?,?,?,?,?)", new object[] { wipID, staffID, defaultTransactionDate, defaultPostingDate, defaultPostingDate });
                Timesheets.PELNELINLocalSQL.ExecuteNonQuery("insert into ASTWIPExpenses (WIPID,ExpenseID) values (?,?)", new object[] { wipID, 0 });
                hasChanges = true;
            }
            else if (Timesheets.CurrentUser.CanadianExpensesStyle > 1 && wipID > 0 && Convert.ToInt32(Timesheets.PELNELINLocalSQL.SelectScalar("select ifnull(tt_Approved,0) from PELNELINTimeTrans where tt_WIPID = ?", new object[] { wipID })) != 1)
            {
                Timesheets.CurrentUser.TimesheetSync(Timesheets.CurrentUser.SelectedTimesheet);
            }
            LoadData();
            if (newEntry)
            {
		        // After deletion the new entry exists only in dt until SaveData inserts it, so an
		        // unsaved new entry leaves nothing in the database.
		        Timesheets.PELNELINLocalSQL.ExecuteNonQuery("delete from PELNELINTimeTrans where tt_WIPID = ?", new object[] { wipID });
                Timesheets.PELNELINLocalSQL.ExecuteNonQuery("delete from ASTWIPExpenses where WIPID = ?", new object[] { wipID });
                dtx.Rows.Clear();
                dtx.AcceptChanges();
                // The client comes from the default job's record; with job 0 it stays the empty
                // default.
                if (Convert.ToInt32(defaultJobNumber) > 0) defaultClientNumber = Convert.ToString(Timesheets.PELNELINLocalSQL.SelectScalar("select job_ClientID from PELNELINJobs where job_JobID = ?", new object[] { defaultJobNumber }));
                SetColumn(0, "tt_JobID", defaultJobNumber);
                SetColumn(0, "tt_ClientID", defaultClientNumber);
                SetColumn(0, "tt_ChargeAcID", defaultChargeAcID);
                SetColumn(0, "tt_StageID", defaultStageID);
                SetColumn(0, "tt_Rate", 0);
                SetColumn(0, "tt_Units", 0);
                SetColumn(0, "tt_Amount", 0);
                SetColumn(0, "tt_NonChargeable", 0);
                SetColumn(0, "tt_RateType", 0);
                SetColumn(0, "tt_Approved", 0);
                SetColumn(0, "tt_CreatedOffline", 1);
                SetColumn(0, "tt_ModifiedOffline", 3);
                SetColumn(0, "tt_StateID", defaultState);
                SetColumn(0, "tt_TSDay", defaultTransactionDate);
                SetColumn(0, "tt_PostingDate", defaultPostingDate);
                // Entries with no job, where the user's preference does not mandate one, are
                // non-chargeable; all others are chargeable.
                if (Convert.ToInt32(Timesheets.CurrentUser.GetEmpprefOption((int)EmployeePreference.ExpenseMandateJob)) == 0 && Convert.ToInt32(defaultJobNumber) == 0)
                {
                    SetColumn(0, "tt_ChargeTypeID", Timesheets.NON_CHARGEABLE);
                }
                else
                {
                    SetColumn(0, "tt_ChargeTypeID", Timesheets.CHARGEABLE);
                }
                SetColumn(0, "tt_Detail", defaultText);
                SetColumn(0, "tt_ErrorMessage", "");
                // Setting tt_StartDateTime also resets tt_TSDay through SetColumn, so it is set
                // last among the dates.
                if (StartTimeRequired)
                {
                    SetColumn(0, "tt_StartDateTime", defaultTransactionDate.AddMinutes(StartTimeCoreStartMinutes));
                }
                // The tsx_ aliases do not follow tt_ columns by themselves, so each is copied
                // across explicitly here.
                SetColumn(0, "tsx_trans_date", GetColumn(0, "tt_TSDay"));
                SetColumn(0, "tsx_quantity", GetColumn(0, "tt_Units"));
                SetColumn(0, "tsx_ExpenseID", GetColumn(0, "ExpenseID"));
                SetColumn(0, "tsx_Rate", GetColumn(0, "tt_Rate"));
                SetColumn(0, "tsx_tran_status", GetColumn(0, "tt_Status"));
                SetColumn(0, "tsx_job_no", GetColumn(0, "tt_JobID"));

                //Is an Expense for a Job?
                if (Convert.ToInt32(Timesheets.CurrentUser.GetEmpprefOption((int)EmployeePreference.ExpenseMandateJob)) == 0 && Convert.ToInt32(defaultJobNumber) == 0)
                {
                    SetColumn(0, "tsx_tran_type", 0);
                }
                else
                {
                    SetColumn(0, "tsx_tran_type", 1);
                }

                // Any Canadian style starts a new entry in the draft workflow status.
                if (Timesheets.CurrentUser.CanadianExpensesStyle > 0)
                {
                    SetColumn(0, "tt_WIPStatusID", Timesheets.CurrentUser.CanadianStatusDraft);
                }
            }
            else
            {
                // An existing entry with no start time gets one at the core start of its own day,
                // e.g. a 9:00 core start and a TSDay of the 3rd gives the 3rd at 09:00.
                if (StartTimeRequired && GetColumn(0, "tt_StartDateTime") == System.DBNull.Value)
                {
                    SetColumn(0, "tt_StartDateTime", Convert.ToDateTime(GetColumn(0, "tt_TSDay")).Date.AddMinutes(StartTimeCoreStartMinutes));
                }
            }
            // Built only after every default is in the row, so the expense object starts from the
            // filled values.
            expenseObject = new PELNELINFxExpense(dt.Rows[0]);
            if (newEntry)
            {
                expenseObject.CountryID = Timesheets.CurrentUser.HomeCountryID;
                expenseObject.GL_Dimension1ID = Timesheets.CurrentUser.GL_Dimension1ID;
                expenseObject.GL_Dimension2ID = Timesheets.CurrentUser.GL_Dimension2ID;
            }

            // The receipt download runs on a background task and is not awaited, so the
            // constructor returns before it finishes.
            LoadReceiptAsync(() => { LoadReceiptFromServer(); });
            ClearPendingUpdates();
            // The SetColumn calls above set hasChanges, so it is reset here: a new entry counts as
            // unsaved, a loaded one does not.
            hasChanges = newEntry;
        }

        /// <summary>
        /// Returns 1 when the row and its status were written with no validation error, -1 on a
        /// validation error or exception, and otherwise the row count of the last statement run,
        /// which is 0 for an approved entry. LastErrorMessage holds the reason.
        /// </summary>
        public int SaveData()
        {
            // Cleared before any write, so a failed save also reports no unsaved changes.
            hasChanges = false;
            int returnValue = 0;
            lastErrorOnSave = "";
            
            try
            {
                // Temporary connection is allowed for the duration of the save and switched off
                // again in finally whatever happens.
                Timesheets.CurrentUser.AllowTemporaryConnect(true);
                DataRow pDataRow = dt.Rows[0];
                if (pDataRow["tt_Approved"] == DBNull.Value || Convert.ToInt32(pDataRow["tt_Approved"]) != 1)
                {
                    //Copy values into Expense object
                    if (expenseObject.SaveExpenseData() == 1)
                    {
                        // Fields are copied from the expense object only when its own save returns
                        // 1; otherwise the row keeps its current values.
                        pDataRow["tt_PostingDate"] = expenseObject.IncurredDate;
                        pDataRow["tt_Detail"] = expenseObject.Text;
                        pDataRow["tt_Units"] = expenseObject.Units;
                        pDataRow["tt_Rate"] = expenseObject.ExpenseRate;
                        pDataRow["ExpenseID"] = expenseObject.ExpenseID;
                        if (pDataRow["tsx_exp_type"] != DBNull.Value)
                        {
                            pDataRow["tt_ChargeAcID"] = pDataRow["tsx_exp_type"];
                        }
                    }

                    // A rate type of 0 is replaced by the charge rate looked up for the row's job
                    // and charge account.
                    if (Convert.ToInt32(pDataRow["tt_RateType"]) == 0)
                    {
                        pDataRow["tt_RateType"] = Timesheets.CurrentUser.GetChargeRate(Convert.ToInt32(pDataRow["tt_JobID"]), Convert.ToInt32(pDataRow["tt_ChargeAcID"]), false);
                    }
                    if (newEntry)
                    {
                        // The start time is passed through Convert.ToDateTime because the load
                        // query returns it through datetime(); DBNull is passed unchanged.
                        returnValue = Timesheets.PELNELINLocalSQL.ExecuteNonQuery(insertPELNELINTimeTrans, new object[]{	pDataRow["tt_WIPID"], 
																												pDataRow["tt_StaffID"],
																												pDataRow["tt_Date"],
																												pDataRow["tt_TSDay"],
																												pDataRow["tt_PostingDate"],
																												pDataRow["tt_ClientID"],
																												pDataRow["tt_JobID"],
																												pDataRow["tt_ChargeAcID"],
																												pDataRow["tt_StageID"],
																												pDataRow["tsx_Rate"],
																												pDataRow["tt_Units"],
																												pDataRow["tt_NonChargeable"],
																												pDataRow["tt_Detail"],
																												pDataRow["tt_RateType"],
																												pDataRow["tt_Approved"],
																												pDataRow["tt_ChargeTypeID"],
																												pDataRow["tt_Status"],
																												pDataRow["tt_CreatedOffline"],
																												pDataRow["tt_ModifiedOffline"],
																												pDataRow["tt_StateID"],
																												pDataRow["tt_Submitted"],
                                                                                                                pDataRow["tt_StartDateTime"] == DBNull.Value ? pDataRow["tt_StartDateTime"] : Convert.ToDateTime(pDataRow["tt_StartDateTime"]),
																												pDataRow["tt_WIPStatusID"],
																												pDataRow["tt_WIPLastStatusProcessedByID"],
																												pDataRow["tt_WIPStatusAssignedToID"],
																												pDataRow["tt_WIPRejectionID"],
																												pDataRow["tt_ParentWIPID"],
																												pDataRow["tt_ErrorMessage"]});
                        if (returnValue == 1)
                        {
                            // After the first successful insert later saves take the update path,
                            // so saving twice never inserts a duplicate row.
                            newEntry = false;
                        }
                    }
                    else
                    {
                        returnValue = Timesheets.PELNELINLocalSQL.ExecuteNonQuery(updatePELNELINTimeTrans, new object[]{	pDataRow["tt_TSDay"],
																												pDataRow["tt_Date"],
																												pDataRow["tt_PostingDate"],
																												pDataRow["tt_ClientID"],
																												pDataRow["tt_JobID"],
																												pDataRow["tt_ChargeAcID"],
																												pDataRow["tt_StageID"],
																												pDataRow["tsx_Rate"],
																												pDataRow["tt_Units"],
																												pDataRow["tt_NonChargeable"],
																												pDataRow["tt_Detail"],
																												pDataRow["tt_RateType"],
																												pDataRow["tt_ChargeTypeID"],
																												pDataRow["tt_Status"],
																												pDataRow["tt_ParentWIPID"],
																												pDataRow["tt_StateID"],
																												pDataRow["tt_Submitted"],
                                                                                                                pDataRow["tt_StartDateTime"] == DBNull.Value ? pDataRow["tt_StartDateTime"] : Convert.ToDateTime(pDataRow["tt_StartDateTime"]),
																												pDataRow["tt_WIPStatusID"],
																												pDataRow["tt_WIPLastStatusProcessedByID"],
																												pDataRow["tt_WIPStatusAssignedToID"],
																												pDataRow["tt_WIPRejectionID"],
																												pDataRow["tt_ErrorMessage"],
																												pDataRow["tt_WIPID"]});
                    }
                    if (returnValue == 1)
                    {
                        // The expense row and the receipt record are written only after the time
                        // row succeeded.
                        PELNELINFxExpense.UpdateLocalDBWipExpenses(Convert.ToInt32(pDataRow["tt_WIPID"]), pDataRow, Timesheets.PELNELINLocalSQL, Timesheets.CurrentUser.TSStaffID, 0);
                        SaveReceiptToLocalDB();
                        Timesheets.debugCheck(1);
                        Timesheets.DataUpdated = true;
                        // Validation runs on the row as saved; its message is written into both
                        // the row and the database.
                        lastErrorOnSave = Timesheets.TimeLineEntry.ValidateDataRow(pDataRow);
                        Timesheets.debugCheck(2);
                        pDataRow["tt_ErrorMessage"] = lastErrorOnSave;
                        returnValue = Timesheets.PELNELINLocalSQL.ExecuteNonQuery(updatePELNELINTimeTransStatus, new object[]{	pDataRow["tt_Status"],
																													lastErrorOnSave,
																													pDataRow["tt_WIPID"]});
                        if (returnValue == 1)
                        {
                            if (lastErrorOnSave.Length > 0)
                            {
                                // A non-empty validation message turns an otherwise successful
                                // save into -1 and skips the timesheet sync.
                                returnValue = -1;
                            }
                            else
                            {
                                Timesheets.debugCheck(3);
                                Timesheets.CurrentUser.TimesheetRefreshRequired = true;

                                var syncMessage = Timesheets.CurrentUser.TimesheetSync(Timesheets.CurrentUser.SelectedTimesheet);
                                if (syncMessage.Length > 0)
                                {
                                    PELNELINGlobal.InfoMessage(syncMessage);
                                }
                            }
                            Timesheets.debugCheck(4);
                        }
                        // Upload is queued whenever the row write succeeded, whatever the
                        // validation outcome.
                        QueueBackgroundSaveReceiptToServer();
                    }
                }
                else
                {
                    lastErrorOnSave = "This entry has already been approved or submitted for approval and will not be updated";
                }
            }
            catch (Exception ex)
            {
                // Stack trace and message are only shown to the user when the connection timeout
                // setting exceeds 60; the message is always kept in lastErrorOnSave.
                if (Timesheets.Settings.TestConnectionTimeout > 60)
                {
                    PELNELINGlobal.InfoMessage(ex.StackTrace);
                    PELNELINGlobal.InfoMessage(ex.Message);
                }
                lastErrorOnSave = ex.Message;
                returnValue = -1;
            }
            finally
            {
                Timesheets.CurrentUser.AllowTemporaryConnect(false);
            }
            return returnValue;
        }

        /// <summary>
        /// Loads only once: when dt is already set nothing is read again. Both queries must yield
        /// tables, since exactly two are expected.
        /// </summary>
        private void LoadData()
        {
            if (dt == null)
            {
                dsExpense = Timesheets.PELNELINLocalSQL.SelectNamedDataSet("tshexpense", data, new object[] { wipID });
                // The WIPID is formatted into this query text rather than passed as a parameter;
                // as an int it can only add digits.
                dsExpense.Merge(Timesheets.PELNELINLocalSQL.SelectNamedDataSet("wipexpenses", string.Format("select {0} as tsx_exp_seq_no, '' as PerDiemIDList, * from astwipexpenses where wipid = {0}", wipID), new object[] { }));
                if (dsExpense != null && dsExpense.Tables.Count == 2)
                {
                    dt = dsExpense.Tables[0];
                    dtx = dsExpense.Tables[1];
                    foreach (DataRow row in dt.Rows)
                    {
                        try
                        {
                            // Approved rows get status 19 and make the entry read-only; an
                            // unapproved row with status 0, a positive WIPID and no offline change
                            // gets status 3.
                            if (Convert.ToInt32(row["tt_Approved"]) == 1)
                            {
                                row["tt_status"] = 19;
                                Timesheets.CurrentExpenseEntryIsReadOnly = true;
                            }
                            else if (Convert.ToInt32(row["tt_status"]) == 0 && Convert.ToInt32(row["tt_WIPID"]) > 0 && Convert.ToInt32(row["tt_ModifiedOffline"]) == 0)
                            {
                                row["tt_status"] = 3;
                            }
                            // The display status alias is refreshed only when both tables hold the
                            // same number of rows.
                            if (dtx.Rows.Count == dt.Rows.Count)
                            {
                                dt.Rows[0]["tsx_tran_status"] = row["tt_status"];
                            }
                            lastErrorOnSave = row["tt_ErrorMessage"].ToString();
                            if (!(Timesheets.CurrentExpenseEntryIsReadOnly))
                            {
                                // Under the higher Canadian style a rejection or a non-submittable
                                // workflow status locks the entry; under style 1 only the workflow
                                // status is checked.
                                if (Timesheets.CurrentUser.CanadianExpensesStyle > 1 && (Convert.ToInt32(row["tt_WIPRejectionID"]) > 0 || !Timesheets.CurrentUser.CanadianExpenseIsSubmittable(Convert.ToInt32(row["tt_WIPStatusID"]))) || (Timesheets.CurrentUser.CanadianExpensesStyle == 1 && !Timesheets.CurrentUser.CanadianExpenseIsSubmittable(Convert.ToInt32(row["tt_WIPStatusID"]))))
                                {
                                    Timesheets.CurrentExpenseEntryIsReadOnly = true;
                                }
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
        /// Sets a column of the given row and cascades: a start time sets tt_TSDay to its date, and
        /// tt_TSDay sets tt_Date unless LoginTSCapplies. Unknown columns are ignored and any
        /// failure is swallowed, so a bad value leaves the row unchanged.
        /// </summary>
        public void SetColumn(int Index, string Name, object Value)
        {
            try
            {
                if (dt.Columns.Contains(Name))
                {
                    // Marked before the write, so a value that fails conversion still flags the
                    // entry as changed.
                    hasChanges = true;

                    dt.Rows[Index][Name] = Value;
                    
                    switch (Name.ToLower())
                    {
                        case "tt_startdatetime":
                            SetColumn(Index, "tt_TSDay", Convert.ToDateTime(Value).Date);
                            break;

                        case "tt_tsday":
                            if (!Timesheets.CurrentUser.LoginTSCapplies)
                            {
                                SetColumn(Index, "tt_Date", Convert.ToDateTime(Value).Date);
                            }
                            break;

                        case "tt_wiprejectionid":
                            // Clearing the rejection on an unapproved entry under any Canadian
                            // style unlocks editing again.
                            if (Timesheets.CurrentUser.CanadianExpensesStyle > 0 && Convert.ToInt32(dt.Rows[Index]["tt_Approved"]) != 1 && Convert.ToInt32(Value) == 0)
                            {
                                Timesheets.CurrentExpenseEntryIsReadOnly = false;
                            }
                            break;

                        default:
                            break;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns null for an unknown column, and DBNull for a known column with no value.
        /// </summary>
        public object GetColumn(int Index, string Name)
        {
            object retval = null;
            if (dt.Columns.Contains(Name))
            {
                retval = dt.Rows[Index][Name];
            }
            return retval;
        }

        /// <summary>
        /// Returns null for an index past the end; a negative index is not checked.
        /// </summary>
        public object GetDataRow(int Index)
        {
            object retval = null;
            if (Index < dt.Rows.Count)
            {
                retval = dt.Rows[Index];
            }
            return retval;
        }

        /// <summary>
        /// Loads data on first use; if loading fails to produce two tables the count is 0.
        /// </summary>
        public int Count
        {
            get
            {
                int retval = 0;
                if (dt == null)
                {
                    LoadData();
                }
                if (dt != null)
                {
                    retval = dt.Rows.Count;
                }
                return retval;
            }
        }

        /// <summary>
        /// Sums the units column over all rows, skipping values that cannot convert, e.g. units 2
        /// and 3.5 give 5.5.
        /// </summary>
        public decimal Total
        {
            get
            {
                decimal retval = 0;
                if (dt == null)
                {
                    LoadData();
                }
                if (dt != null)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        try
                        {
                            decimal value = Convert.ToDecimal(row[totalColumn]);
                            retval += value;
                        }
                        catch
                        {
                        }
                    }
                }
                return retval;
            }
        }
        
        public string LastErrorMessage { get => lastErrorOnSave; }
        public bool HasUnsavedChanges { get => hasChanges; }

        /// <summary>
        /// Any failure reading the preference means no start time is required.
        /// </summary>
        public bool StartTimeRequired
        {
            get
            {
                bool retval = false;
                try
                {
                    retval = Convert.ToBoolean(Timesheets.CurrentUser.GetEmpprefOption((int)EmployeePreference.ShowStartTime));
                }
                catch
                {
                    retval = false;
                }
                return retval;
            }
        }

        public int StartTimeMinutesInterval
        {
            get
            {
                int retval = 1;
                try
                {
                    retval = Convert.ToInt32(Timesheets.CurrentUser.GetEmpprefOption((int)EmployeePreference.TimeTableInterval));
                }
                catch
                {
                    retval = 1;
                }
                return retval;
            }
        }

        /// <summary>
        /// Parses the core workday start as minutes after midnight: 9:00 gives 540 and 1:30 pm
        /// gives (1 % 12) * 60 + 30 + 720 = 810. Text without exactly one colon leaves the initial
        /// 1; a parse failure gives 540.
        /// </summary>
        public int StartTimeCoreStartMinutes
        {
            get
            {
                int retval = 1;
                try
                {
                    string[] times = Convert.ToString(Timesheets.CurrentUser.GetEmpprefOption((int)EmployeePreference.CoreTimesheetWorkdayStart)).Split(':');
                    if (times.Length == 2)
                    {
                        if (times[1].ToLower().Contains("pm"))
                        {
                            retval = ((Convert.ToInt32(times[0]) % 12) * 60) + Convert.ToInt32(times[1].Substring(0, 2)) + 720;
                        }
                        else
                        {
                            retval = (Convert.ToInt32(times[0]) * 60) + Convert.ToInt32(times[1].Substring(0, 2));
                        }
                    }
                }
                catch
                {
                    retval = (9 * 60) + 0;
                }
                return retval;
            }
        }
        public bool LoadingReceipt { get => loadingReceipt; }

        private void debugCheck()
        {
            try
            {

                int h = Convert.ToDateTime(Timesheets.PELNELINLocalSQL.SelectDataSet("select tt_StartDateTime from PELNELINTimeTrans where tt_WIPID = ?", new object[] { 8922210 }).Tables[0].Rows[0][0]).TimeOfDay.Hours;
                if (h == 14)
                {
                    PELNELINGlobal.InfoMessage("Test 1 ok");
                }
            }
            catch
            {
            }
            try
            {

                string ns = Convert.ToString(Timesheets.PELNELINLocalSQL.SelectDataSet("select ifnull(tt_StartDateTime,'empty') from PELNELINTimeTrans where tt_WIPID = ?", new object[] { 8922210 }).Tables[0].Rows[0][0]);
                if (ns == "empty")
                {
                    PELNELINGlobal.InfoMessage("its null");
                }
            }
            catch
            {
            }
        }
        public PELNELINFxExpense EXP { get => expenseObject; }

        /// <summary>
        /// Downloads the receipt when no local record matches this WIPID and file name or the file
        /// is missing from disk. It only acts online, for a saved entry with a receipt name, and
        /// when the expenses folder already exists.
        /// </summary>
        public void LoadReceiptFromServer()
        {
            loadingReceipt = true;
            try
            {
                if (Timesheets.CurrentUser.ConnectedOnline && expenseObject != null && expenseObject.WIPID > 0 && !string.IsNullOrEmpty(expenseObject.ReceiptFile))
                {
                    string path = Timesheets.ExpensesFolder;
                    string fileName = Path.Combine(path, expenseObject.ReceiptFile);
                    if (Convert.ToInt32(Timesheets.PELNELINLocalSQL.SelectScalar("select count(*) from  PELNELINReceipts where WipID = ? and Filename = ?", new object[] { expenseObject.WIPID, expenseObject.ReceiptFile })) == 0 || !File.Exists(fileName))
                    {
                        if (Directory.Exists(path))
                        {
                            DataSet ds = Timesheets.PELNELINServerSQL.ReceiptsHTTPClient("GETRECEIPT", wipID);
                            if (ds != null && ds.Tables.Count == 1 && ds.Tables[0].Rows.Count == 1)
                            {
                                // The file name now comes from the server reply; a name that
                                // resolves outside the expenses folder stops the download with
                                // nothing written.
                                fileName = Path.Combine(path, ds.Tables[0].Rows[0]["ReceiptFile"].ToString());
                                if (!IsInsideFolder(path, fileName))
                                {
                                    return;
                                }
                                if (File.Exists(fileName))
                                {
                                    File.Delete(fileName);
                                }
                                // Server content is passed through GetEncrypted before it is
                                // written, and the receipt record is marked with Status 0 as
                                // matching the server.
                                var content = Timesheets.GetEncrypted(ds.Tables[0].Rows[0]["FileContent"].ToString());
                                File.WriteAllText(fileName, content);
                                if (File.Exists(fileName))
                                {
                                    if (Convert.ToInt32(Timesheets.PELNELINLocalSQL.SelectScalar("select count(*) from  PELNELINReceipts where WipID = ?", new object[] { wipID })) == 0)
                                    {
                                        Timesheets.PELNELINLocalSQL.ExecuteNonQuery("Insert into PELNELINReceipts (WipID, Status, Filename) values (?,?,?)", new object[] { wipID, 0, ds.Tables[0].Rows[0]["ReceiptFile"].ToString() });
                                    }
                                    else
                                    {
                                        Timesheets.PELNELINLocalSQL.ExecuteNonQuery("Update PELNELINReceipts Set Status=?, Filename=? WHERE WipID = ? ", new object[] { 0, ds.Tables[0].Rows[0]["ReceiptFile"].ToString(), wipID });
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            finally
            {
                loadingReceipt = false;
            }
        }

        /// <summary>
        /// Compares full paths against the folder with a trailing separator, so for folder
        /// /data/exp the name ../x resolves to /data/x and fails, and /data/exp2/a is not taken as
        /// inside /data/exp.
        /// </summary>
        private static bool IsInsideFolder(string folder, string fileName)
        {
            string basePath = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(fileName).StartsWith(basePath, StringComparison.Ordinal);
        }

        /// <summary>
        /// Being async void, the caller cannot await it or see its exceptions, so the action must
        /// handle its own.
        /// </summary>
        public static async void LoadReceiptAsync(Action action)
        {
            await Task.Run(() => { action(); });
        }

        /// <summary>
        /// Only starts the background task when online; offline receipts stay marked with Status 1
        /// until a later upload.
        /// </summary>
        public static void QueueBackgroundSaveReceiptToServer()
        {
            if (Timesheets.CurrentUser.ConnectedOnline)
            {
                PELNELINGlobal.StartLongRunningBackoundTask();
            }
        }

        /// <summary>
        /// The file is removed only when ASTWIPExpenses has no row for any other WIPID; any such
        /// row, whatever file it names, keeps the file on disk.
        /// </summary>
        public void RemoveAttachment(string attachment)
        {
            hasChanges = true;
            if (Convert.ToInt32(Timesheets.PELNELINLocalSQL.SelectScalar("select count (*) from ASTWIPExpenses WHERE WIPID <> ?", new object[] { wipID })) == 0) //Check if others still use the file
            {
                string fileName = Path.Combine(Timesheets.ExpensesFolder, attachment);
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
            }
        }

        /// <summary>
        /// Marks the receipt with Status 1, meaning waiting for upload, only when a new receipt was
        /// flagged and its file exists; failures are swallowed so they cannot fail the save.
        /// </summary>
        private void SaveReceiptToLocalDB()
        {
            try
            {
                if (pendingReceiptUpdate && File.Exists(Path.Combine(Timesheets.ExpensesFolder, expenseObject.ReceiptFile)))
                {
                    if (Convert.ToInt32(Timesheets.PELNELINLocalSQL.SelectScalar("select count(*) from  PELNELINReceipts where WipID = ?", new object[] { wipID })) == 0)
                    {
                        Timesheets.PELNELINLocalSQL.ExecuteNonQuery("Insert into PELNELINReceipts (WipID, Status, Filename) values (?,?,?)", new object[] { wipID, 1, expenseObject.ReceiptFile });
                    }
                    else
                    {
                        Timesheets.PELNELINLocalSQL.ExecuteNonQuery("Update PELNELINReceipts Set Status=?, Filename=? WHERE WipID = ? ", new object[] { 1, expenseObject.ReceiptFile, wipID });
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The large arguments put no practical limit on file size or file count.
        /// </summary>
        public static void SaveReceiptToServer()
        {
            SaveReceiptToServer(999999999, 99999);
        }

        /// <summary>
        /// Uploads every receipt with Status above 0. Each file under the size limit counts against
        /// maxFilesToSend, and the loop stops once it reaches 0: with a limit of 2, two uploads are
        /// attempted and then it returns.
        /// </summary>
        public static void SaveReceiptToServer(int maxFileSizeToSend, int maxFilesToSend)
        {
            try
            {
                if (Timesheets.CurrentUser.ConnectedOnline)
                {
                    DataSet ds = Timesheets.PELNELINLocalSQL.SelectDataSet("Select * from PELNELINReceipts WHERE status > 0", new object[] { });
                    if (ds != null && ds.Tables.Count == 1 && ds.Tables[0].Rows.Count > 0)
                    {
                        foreach (DataRow dr in ds.Tables[0].Rows)
                        {
                            try
                            {
                                int wipID = Convert.ToInt32(dr["wipID"]);
                                string fileName = Path.Combine(Timesheets.ExpensesFolder, dr["Filename"].ToString());
                                if (File.Exists(fileName))
                                {
                                    string content = Timesheets.B64DecryptedFile(fileName);
                                    if (wipID > 0 && content.Length < maxFileSizeToSend)
                                    {
                                        maxFilesToSend--;
                                        DataSet ds1 = Timesheets.PELNELINServerSQL.ReceiptsHTTPClient("PUTRECEIPT", wipID, Timesheets.Settings.ComputerName, content);
                                        if (ds1 != null && ds1.Tables.Count == 1 && ds1.Tables[0].Columns.Contains("Status"))
                                        {
                                            int returnValue = Convert.ToInt32(ds1.Tables[0].Rows[0]["Status"]);
                                            // Only a server status of 0 or 999999999 marks the
                                            // receipt as uploaded; any other reply leaves it
                                            // pending for a later run.
                                            if (returnValue == 0 || returnValue == 999999999)
                                            {
                                                Timesheets.PELNELINLocalSQL.ExecuteNonQuery("Update PELNELINReceipts Set Status=0 WHERE WipID = ? ", new object[] { wipID });
                                            }
                                        }
                                        else if (ds1 != null && ds1.Tables.Count == 1 && ds1.Tables[0].Columns.Contains("ErrorMessage") && ds1.Tables[0].Columns.Contains("MaxRequestLength") && ds1.Tables[0].Columns.Contains("StackTrace"))
                                        {
                                            PELNELINGlobal.InfoMessage(string.Format("An error has occurred on the server whilst saving an expense receipt.\n\nPlease inform your Administrator.\n\n{0}\n\n{1}\n\n{2}", ds1.Tables[0].Rows[0][0], ds1.Tables[0].Rows[0][1], ds1.Tables[0].Rows[0][2]));
                                        }
                                    }
                                    if (maxFilesToSend < 1) return;
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// False when offline or when the count query fails, even if receipts are pending.
        /// </summary>
        public static bool HasReceiptsToUpload
        {
            get
            {
                try
                {
                    if (Timesheets.CurrentUser.ConnectedOnline && Convert.ToInt32(Timesheets.PELNELINLocalSQL.SelectScalar("Select Count(*) from PELNELINReceipts WHERE status > 0", new object[] { })) > 0)
                    {
                        return true;
                    }
                }
                catch
                {
                }
                return false;
            }
        }

        /// <summary>
        /// Returns 0 when offline or when the query fails.
        /// </summary>
        public static int CountReceiptsToUpload
        {
            get
            {
                try
                {
                    if (Timesheets.CurrentUser.ConnectedOnline)
                    {
                        return Convert.ToInt32(Timesheets.PELNELINLocalSQL.SelectScalar("Select Count(*) from PELNELINReceipts WHERE status > 0", new object[] { }));
                    }
                }
                catch
                {
                }
                return 0;
            }
        }
        private bool pendingReceiptUpdate;
        /// <summary>
        /// Write-only: a path that exists flags the receipt for saving and marks the entry changed;
        /// a missing path is ignored and never clears an earlier flag.
        /// </summary>
        public string PendingReceiptUpdate
        {
            set
            {
                if (File.Exists(value))
                {
                    pendingReceiptUpdate = true;
                    hasChanges = true;
                }
            }
        }

        /// <summary>
        /// Called at the end of InitializeRow so a freshly loaded entry starts with no receipt
        /// flagged.
        /// </summary>
        private void ClearPendingUpdates()
        {
            pendingReceiptUpdate = false;
        }

        public bool AllowRepaidEdit { get => false; } //Blocks edit of Repaid type as not required at present

  }
}
