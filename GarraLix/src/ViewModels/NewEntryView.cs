/*
 * Edits one time entry in the local PELNELINTimeTrans table through a one-row DataTable. The
 * constructor works out defaults for the WIPID, charge account, stage, transaction date and
 * posting date, then InitializeRow loads the row and fills those defaults when the entry is new.
 * Callers change fields with SetColumn, which also carries a start time down to the day and date
 * columns, and read them with GetColumn. SaveData inserts a new row or updates an existing one,
 * runs validation, stores the resulting message and, on a clean save, syncs the selected
 * timesheet. The newEntry and hasChanges flags are shared across these steps and decide insert
 * versus update and whether anything is unsaved.
 */
using System;
using System.Data;
using GarraLix.Services;

namespace GarraLix.ViewModels
{
    /// <summary>
    /// View model for one time entry: holds a single-row table read from PELNELINTimeTrans, fills
    /// defaults for a new entry and writes it back with insert or update.
    /// </summary>
    public class NewEntryView
    {
        /// <summary>
        /// Values of the InitialTimesheetDate preference: the date a new entry starts on. Any
        /// other value keeps the latest day already in the timesheet.
        /// </summary>
        public enum NewEntryDateDefaultEnum
        {
            Today = 1,
            NextDay,
            TSCStartDate,
            TSCEndDate
        }

        /// <summary>
        /// Holds the row read for wipID; stays null until LoadData runs, and Count and Total load
        /// it on demand.
        /// </summary>
        DataTable dt;
        DateTime startDate;
        DateTime endDate;
        int staffID;
        string jobID;
        int wipID;
        /// <summary>
        /// True while the entry has no stored row of its own; SaveData inserts instead of updating
        /// and clears it after exactly one row is inserted.
        /// </summary>
        bool newEntry;
        /// <summary>
        /// Raised by any SetColumn call even when the value is unchanged, and cleared after a save,
        /// so it tracks writes rather than real differences.
        /// </summary>
        bool hasChanges;
        int defaultChargeAcID;
        int defaultStageID;
        /// <summary>
        /// The transaction date is clamped into startDate..endDate; the posting date is either
        /// endDate or the transaction date.
        /// </summary>
        DateTime defaultTransactionDate;
        DateTime defaultPostingDate;
        string lastErrorOnSave = "";
        /// <summary>
        /// Rows with tt_status 20 are never loaded, a null error message reads as an empty string,
        /// and the start time comes back through datetime(), so SaveData converts it before
        /// writing.
        /// </summary>
        const string data = "select tt_WIPID,tt_StaffID,tt_Date,tt_TSDay,tt_ClientID,tt_JobID,tt_ChargeAcID,tt_StageID, tt_Rate,tt_Units,tt_Amount,tt_NonChargeable,tt_Detail,tt_RateType,tt_Approved,tt_ChargeTypeID, tt_Status,tt_CreatedOffline,tt_ModifiedOffline,tt_ParentWIPID,tt_PostingDate,tt_StateID, tt_CCImportID,tt_Submitted,tt_SubmittedByID,tt_WIPStatusID,tt_WIPLastStatusProcessedByID, tt_WIPStatusAssignedToID,tt_WIPRejectionID,ifnull(tt_ErrorMessage,'') as tt_ErrorMessage " +
            ",datetime(tt_StartDateTime) as tt_StartDateTime " +
            "from PELNELINTimeTrans where tt_WIPID = ? and tt_status <> 20 ";
        const string insertPELNELINTimeTrans = "INSERT INTO PELNELINTimeTrans (tt_WIPID, tt_StaffID, tt_Date, tt_TSDay, tt_PostingDate, tt_ClientID, tt_JobID, tt_ChargeAcID, tt_StageID, tt_Rate, tt_Units, tt_NonChargeable, tt_Detail, tt_RateType, tt_Approved, tt_ChargeTypeID, tt_Status, tt_CreatedOffline, tt_ModifiedOffline, tt_StateID, tt_Submitted, tt_StartDateTime, tt_WIPStatusID, tt_WIPLastStatusProcessedByID, tt_WIPStatusAssignedToID, tt_WIPRejectionID, tt_ParentWIPID, tt_ErrorMessage) " +
            "VALUES (?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?)";
        /// <summary>
        /// Rows with tt_Approved = 1 are left alone, so the update then affects zero rows; every
        /// update also marks tt_ModifiedOffline as 3. Arguments follow the SET list, with tt_WIPID
        /// last for the WHERE.
        /// </summary>
        const string updatePELNELINTimeTrans = "UPDATE PELNELINTimeTrans SET tt_TSDay = ?, tt_Date = ?, tt_PostingDate = ?, tt_ClientID = ?, tt_JobID = ?, tt_ChargeAcID = ?, tt_StageID = ?, tt_Rate = ?, tt_Units = ?, tt_NonChargeable = ?, tt_Detail = ?, tt_RateType = ?, tt_ChargeTypeID = ?, tt_Status = ?, tt_ModifiedOffline = 3, tt_ParentWIPID = ?, tt_StateID = ?, tt_Submitted = ?, " +
            "tt_StartDateTime = ?, tt_WIPStatusID = ?, tt_WIPLastStatusProcessedByID = ?, tt_WIPStatusAssignedToID = ?, tt_WIPRejectionID = ?, tt_ErrorMessage = ? " +
            "WHERE tt_WIPID = ? AND tt_Approved <> 1 ";
        /// <summary>
        /// Used after validation to store only the status and the message, under the same approval
        /// guard as the full update.
        /// </summary>
        const string updatePELNELINTimeTransStatus = "UPDATE PELNELINTimeTrans SET tt_ModifiedOffline = 3, tt_Status = ?, tt_ErrorMessage = ? WHERE tt_WIPID = ? AND tt_Approved <> 1 ";
        /// <summary>
        /// Latest day already entered by this staff member within the timesheet range; yields null
        /// when there is none.
        /// </summary>
        const string maxDate = "select max(tt_TSDay) from PELNELINTimeTrans where tt_StaffID = ?  and tt_status <> 20 and tt_date between ? and ? and tt_TSDay is not null";

        /// <summary>
        /// DataTable column lookup falls back to a case-insensitive match, so this name finds
        /// tt_Units.
        /// </summary>
        const string totalColumn = "tt_units";
        string defaultJobNumber = "0";
        string defaultClientNumber = "";
        /// <summary>
        /// Field initializers run before any constructor body, so Timesheets.CurrentUser must
        /// already be set when a NewEntryView is created.
        /// </summary>
        int defaultState = Convert.ToInt32(Timesheets.CurrentUser.TimesheetUserDetails["DefaultStateID"]);
        string defaultText = "";

        public NewEntryView(int StaffID, DateTime StartDate, DateTime EndDate, int WIPID, string JobID, string ChargeAcID)
        {
            // DateTime.Parse("1/1/1") acts as the "no date requested" marker that the constructor
            // checks for.
            NewEntryViewContructor(StaffID, StartDate, EndDate, WIPID, JobID, ChargeAcID, DateTime.Parse("1/1/1"));
        }

        public NewEntryView(int StaffID, DateTime StartDate, DateTime EndDate, int WIPID, string JobID, string ChargeAcID, DateTime DefaultDate)
        {
            NewEntryViewContructor(StaffID, StartDate, EndDate, WIPID, JobID, ChargeAcID, DefaultDate);
        }

        /// <summary>
        /// Both constructors funnel here. The WIPID and job are settled first, then the charge
        /// account and stage, then the transaction date is chosen and clamped, and only then is
        /// InitializeRow called, since it writes these defaults into the row.
        /// </summary>
        public void NewEntryViewContructor(int StaffID, DateTime StartDate, DateTime EndDate, int WIPID, string JobID, string ChargeAcID, DateTime DefaultDate) 
        {
            // Setup
            startDate = StartDate;
            endDate = EndDate;
            staffID = StaffID;
            wipID = WIPID;
            // A WIPID of 0 marks a new entry, which takes the next local sequence number as its
            // WIPID.
            if (wipID == 0)
            {
                newEntry = true;
                wipID = Timesheets.NextLocalSequenceNumber();
            }
            // An empty JobID is treated as job 0 so the integer conversions below don't fail on
            // it.
            if (JobID == "")
            {
                JobID = "0";
            }
            defaultJobNumber = JobID;
            jobID = JobID;
            // A non-numeric JobID or ChargeAcID throws inside this block and leaves the charge
            // account at 0.
            try
            {
                // Example: JobID "0" with ChargeAcID "15" uses account 15 directly; JobID "123" on
                // a new entry ignores ChargeAcID and asks for the job's default charge account; an
                // existing entry with a job gets no default here.
                if (Convert.ToInt32(jobID) == 0 && Convert.ToInt32(ChargeAcID) > 0)
                {
                    // allow entries with no job but with an account number to be used
                    defaultChargeAcID = Convert.ToInt32(ChargeAcID);
                }
                else if (newEntry && Convert.ToInt32(jobID) > 0)
                {
                    // not hung off account or no account supplied default to Job Rate
                    defaultChargeAcID = Timesheets.CurrentUser.GetChargeRate(Convert.ToInt32(jobID), -1, true);
                    // set stage if only one stage
                    StagePickerView stageView = new StagePickerView(jobID);
                    // A stage is preselected when the job has exactly one, or when it has several
                    // and the user may not pick a stage; in both cases the first stage in the
                    // picker is used.
                    if ((stageView.Count == 1) || (stageView.Count > 1 && !Convert.ToBoolean(Timesheets.CurrentUser.GetEmpprefOption((int)Interfaces.EmployeePreference.AllowStageSelection))))
                    {
                        defaultStageID = stageView.GetKey(0);
                    }
                }
            }
            catch
            {
                defaultChargeAcID = 0;
            }
            // transaction date defaults to the tsc start date but may be moved later
            defaultTransactionDate = StartDate;
            // Starting from the timesheet start, the latest day already entered moves the default
            // forward, so new entries follow on from existing work.
            object maxDateInTimesheet = Timesheets.PELNELINLocalSQL.SelectScalar(maxDate, staffID, startDate, endDate);
            if (maxDateInTimesheet != null && maxDateInTimesheet != DBNull.Value)
            {
                if (Convert.ToDateTime(maxDateInTimesheet).Date > defaultTransactionDate)
                {
                    defaultTransactionDate = Convert.ToDateTime(maxDateInTimesheet).Date;
                }
            }
            // An explicit DefaultDate overrides both the latest-day rule and the preference,
            // though it is still clamped below.
            if (DefaultDate != DateTime.Parse("1/1/1"))
            {
                // specific date requested - don't muck with it
                defaultTransactionDate = DefaultDate;
            }
            else
            {
                // Example for a timesheet running Monday to Sunday whose latest entry is on
                // Wednesday: NextDay gives Thursday, TSCEndDate gives Sunday, and an unlisted
                // value keeps Wednesday.
                switch (Convert.ToInt32(Timesheets.CurrentUser.GetEmpprefOption((int)Interfaces.EmployeePreference.InitialTimesheetDate)))
                {
                    case (int)NewEntryDateDefaultEnum.Today:
                        defaultTransactionDate = Timesheets.GetLocalTimezoneDate();
                        break;
                    case (int)NewEntryDateDefaultEnum.NextDay:
                        // NextDay builds on the latest-day value, so with no entries yet it gives
                        // the day after the start date.
                        defaultTransactionDate = defaultTransactionDate.AddDays(1);
                        break;
                    case (int)NewEntryDateDefaultEnum.TSCStartDate:
                        defaultTransactionDate = startDate;
                        break;
                    case (int)NewEntryDateDefaultEnum.TSCEndDate:
                        defaultTransactionDate = endDate;
                        break;
                    default:
                        break;
                }
            }
            // Clamping keeps every default inside the timesheet: Today falling after a Sunday end
            // becomes Sunday, and NextDay from an entry already on Sunday stays on Sunday.
            if (defaultTransactionDate < startDate)
            {
                defaultTransactionDate = startDate;
            }
            else if (defaultTransactionDate > endDate)
            {
                defaultTransactionDate = endDate;
            }
            // With LoginTSCapplies set, postings go to the period end whatever day was worked;
            // otherwise they post on the transaction day.
            if (Timesheets.CurrentUser.LoginTSCapplies)
            {
                defaultPostingDate = endDate;
            }
            else
            {
                defaultPostingDate = defaultTransactionDate;
            }
            // fire it up                                                   
            InitializeRow();
        }

        /// <summary>
        /// Initializes a new row.
        /// </summary>    
        void InitializeRow()
        {
            // ReadOnly means read only for the entire timesheet, IsReadOnly is the current state of this row 
            Timesheets.CurrentEntryIsReadOnly = Timesheets.TSCReadOnly;

            // if a new entry then do this to get the wip id
            if (newEntry)
            {
                // A new entry gets a minimal stored row for its WIPID before LoadData runs its
                // select, with tt_TSDay set to the transaction date and tt_Date to the posting
                // date.
                Timesheets.PELNELINLocalSQL.ExecuteNonQuery("insert into PELNELINTimeTrans (tt_WIPID, tt_StaffID, tt_TSDay, tt_Date, tt_PostingDate) values (?,?,?,?,?)", wipID, staffID, defaultTransactionDate, defaultPostingDate, defaultPostingDate);
            }
            // load the data
            LoadData();
            if (newEntry)
            {
                hasChanges = true;
                // set the defaults for a new row
                Timesheets.PELNELINLocalSQL.ExecuteNonQuery("delete from PELNELINTimeTrans where tt_WIPID = ?", wipID);
                // The client follows from the job; with no job the client stays empty.
                if (Convert.ToInt32(defaultJobNumber) > 0)
                {
                    defaultClientNumber = Convert.ToString(Timesheets.PELNELINLocalSQL.SelectScalar("select job_ClientID from PELNELINJobs where job_JobID = ?", defaultJobNumber));
                }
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
                // Charge type 4 is chosen only when preference option 10 is 0 and there is no job;
                // every other case gets 24.
                if (Convert.ToInt32(Timesheets.CurrentUser.GetEmpprefOption(10)) == 0 && Convert.ToInt32(defaultJobNumber) == 0)
                {
                    SetColumn(0, "tt_ChargeTypeID", 4);
                }
                else
                {
                    SetColumn(0, "tt_ChargeTypeID", 24);
                }
                if (defaultChargeAcID > 0)
                {
                    // Only a positive result replaces the 0 set above; SaveData tries the lookup
                    // again if the rate type is still 0.
                    int rateType = Timesheets.CurrentUser.GetChargeRate(Convert.ToInt32(defaultJobNumber), defaultChargeAcID, false);
                    if (rateType > 0)
                    {
                        SetColumn(0, "tt_RateType", rateType);
                    }
                }
                SetColumn(0, "tt_Detail", defaultText);
                SetColumn(0, "tt_ErrorMessage", "");
                if (StartTimeRequired)
                {
                    // Setting the start time cascades through SetColumn to tt_TSDay and, when
                    // LoginTSCapplies is off, to tt_Date. Example: a core start of "8:30" gives
                    // 510 minutes, so the entry starts at 08:30 on the default day.
                    SetColumn(0, "tt_StartDateTime", defaultTransactionDate.AddMinutes(StartTimeCoreStartMinutes));
                }
            }
            else if (StartTimeRequired && GetColumn(0, "tt_StartDateTime") == DBNull.Value)
            {
                SetColumn(0, "tt_StartDateTime", Convert.ToDateTime(GetColumn(0, "tt_TSDay")).Date.AddMinutes(StartTimeCoreStartMinutes));
            }
            // Clears the flag raised by the SetColumn calls above, so a loaded entry opens clean
            // and a new one counts as unsaved.
            hasChanges = newEntry;      // when a new entry must be saved, otherwise not
        }

        /// <summary>
        /// Returns 1 when the row was written, validated without a message and the timesheet
        /// synced; -1 when validation left a message or an exception was thrown; 0 or another count
        /// when the approval check skipped the row or a statement affected other than one row.
        /// LastErrorMessage holds the reason afterwards.
        /// </summary>
        public int SaveData()
        {
            int retval = 0;
            lastErrorOnSave = "";
            try
            {
                // Switched on for the duration of the save and turned off again in the finally
                // block, even after an exception.
                Timesheets.CurrentUser.AllowTemporaryConnect(true);
                // With no row in the table this throws, and the catch turns it into -1.
                DataRow rw = dt.Rows[0];

                // A null approval counts as not approved; an approved row is never written and
                // only gets the message set further down.
                if (((rw["tt_Approved"] == DBNull.Value) || (Convert.ToInt32(rw["tt_Approved"]) != 1)))
                {
                    if (Convert.ToInt32(rw["tt_RateType"]) == 0)
                    {
                        rw["tt_RateType"] = Timesheets.CurrentUser.GetChargeRate(Convert.ToInt32(rw["tt_JobID"]), Convert.ToInt32(rw["tt_ChargeAcID"]), false);
                    }

                    if (newEntry)
                    {
                        // A non-null start time is passed through Convert.ToDateTime, since the
                        // select returned it through datetime(); a null one goes in as DBNull
                        // unchanged.
                        retval = Timesheets.PELNELINLocalSQL.ExecuteNonQuery(insertPELNELINTimeTrans, rw["tt_WIPID"], rw["tt_StaffID"], rw["tt_Date"], rw["tt_TSDay"], rw["tt_PostingDate"],
                            rw["tt_ClientID"], rw["tt_JobID"], rw["tt_ChargeAcID"], rw["tt_StageID"], rw["tt_Rate"], rw["tt_Units"], rw["tt_NonChargeable"], rw["tt_Detail"], rw["tt_RateType"], rw["tt_Approved"],
                            rw["tt_ChargeTypeID"], rw["tt_Status"], rw["tt_CreatedOffline"], rw["tt_ModifiedOffline"], rw["tt_StateID"], rw["tt_Submitted"], (rw["tt_StartDateTime"] == DBNull.Value) ? rw["tt_StartDateTime"] : Convert.ToDateTime(rw["tt_StartDateTime"]), rw["tt_WIPStatusID"], rw["tt_WIPLastStatusProcessedByID"],
                            rw["tt_WIPStatusAssignedToID"], rw["tt_WIPRejectionID"], rw["tt_ParentWIPID"], rw["tt_ErrorMessage"]);

                        // mark no longer new
                        if (retval == 1)
                        {
                            // Only an exact one-row insert switches the entry to updates, so a
                            // failed insert is tried again as an insert on the next save.
                            newEntry = false;
                        }
                    }
                    else
                    {
                        retval = Timesheets.PELNELINLocalSQL.ExecuteNonQuery(updatePELNELINTimeTrans, rw["tt_TSDay"], rw["tt_Date"], rw["tt_PostingDate"], rw["tt_ClientID"], rw["tt_JobID"], rw["tt_ChargeAcID"], rw["tt_StageID"], rw["tt_Rate"], rw["tt_Units"], rw["tt_NonChargeable"], rw["tt_Detail"], rw["tt_RateType"], rw["tt_ChargeTypeID"],
                            rw["tt_Status"], rw["tt_ParentWIPID"], rw["tt_StateID"], rw["tt_Submitted"], (rw["tt_StartDateTime"] == DBNull.Value) ? rw["tt_StartDateTime"] : Convert.ToDateTime(rw["tt_StartDateTime"]), rw["tt_WIPStatusID"], rw["tt_WIPLastStatusProcessedByID"], rw["tt_WIPStatusAssignedToID"], rw["tt_WIPRejectionID"],
                            rw["tt_ErrorMessage"], rw["tt_WIPID"]);
                    }
                    // Validation only runs once the row itself has been written.
                    if (retval == 1)
                    {
                        hasChanges = false;
                        Timesheets.debugCheck(1);
                        Timesheets.DataUpdated = true;    // so we can refresh the timesheet

                        // this is where the entry is checked for validation errors
                        if (Timesheets.TimeLineEntry == null)
                        {
                            // The validator is created once and kept on Timesheets, so later saves
                            // reuse it.
                            Timesheets.TimeLineEntry = new ValidateEntry();
                        }
                        lastErrorOnSave = Timesheets.TimeLineEntry.ValidateDataRow(rw);
                        Timesheets.debugCheck(2);
                        // The message is kept both in the in-memory row and, through the status
                        // update, in the database, so LoadData reports it when the entry is
                        // reopened.
                        rw["tt_ErrorMessage"] = lastErrorOnSave;
                        retval = Timesheets.PELNELINLocalSQL.ExecuteNonQuery(updatePELNELINTimeTransStatus, rw["tt_Status"], lastErrorOnSave, rw["tt_WIPID"]);
                        if (retval == 1)
                        {
                            // if there is a message, change the return value to -1 so we know it is an error code
                            if (lastErrorOnSave.Length > 0)
                            {
                                // Here -1 follows a successful write; as with exceptions,
                                // LastErrorMessage holds the text to show.
                                retval = -1;
                            }
                            else
                            {
                                Timesheets.debugCheck(3);
                                // this will ensure everything is refreshed properly
                                Timesheets.CurrentUser.TimesheetRefreshRequired = true;
                                // Only error-free saves sync the selected timesheet; a non-empty
                                // result is shown as an info message and does not change the
                                // return value.
                                string errMess = Timesheets.CurrentUser.TimesheetSync(Timesheets.CurrentUser.SelectedTimesheet);
                                if (errMess.Length > 0)
                                {
                                    PELNELINGlobal.InfoMessage(errMess);
                                }
                            }

                            Timesheets.debugCheck(4);
                        }
                    }
                }
                else
                {
                    // hasChanges is cleared so an approved entry is not treated as unsaved, even
                    // though nothing was written; retval stays 0.
                    lastErrorOnSave = "This entry has already been approved or submitted for approval and will not be updated";
                    hasChanges = false;
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing row or a failed conversion, is reported through
                // LastErrorMessage with -1.
                lastErrorOnSave = ex.Message;
                retval = -1;
            }
            finally
            {
                Timesheets.CurrentUser.AllowTemporaryConnect(false);
            }

            return retval;
        }

        /// <summary>
        /// Loads only once; later calls do nothing while dt is set, so reloading needs a fresh
        /// NewEntryView.
        /// </summary>
        void LoadData()
        {
            if (dt == null)
            {
                // A null result, or one holding other than one table, leaves dt null and Count
                // then reports 0.
                DataSet dts = Timesheets.PELNELINLocalSQL.SelectDataSet(data, wipID);
                if (dts != null && dts.Tables.Count == 1)
                {
                    dt = dts.Tables[0];

                    foreach (DataRow rw in dt.Rows)
                    {
                        // set readonly to 19 if this is to show readonly - this will override readonly timesheets
                        try
                        {
                            // Approval makes this entry read-only even when the timesheet itself
                            // is editable. A null tt_Approved, as on the new-entry placeholder,
                            // throws on conversion and skips these steps for that row.
                            if (Convert.ToInt32(rw["tt_Approved"]) == 1)
                            {
                                rw["tt_status"] = (int)Timesheets.TimesheetStatusEnum.ApprovedSubmitted;
                                Timesheets.CurrentEntryIsReadOnly = true;
                            }
                            else if (Convert.ToInt32(rw["tt_status"]) == 0 && Convert.ToInt32(rw["tt_WIPID"]) > 0 && Convert.ToInt32(rw["tt_ModifiedOffline"]) == 0)
                            {
                                rw["tt_status"] = (int)Timesheets.TimesheetStatusEnum.SentToServer;
                            }
                            // Reopened entries show the validation message stored with them.
                            lastErrorOnSave = rw["tt_ErrorMessage"].ToString();
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unknown column names are ignored, and any exception, such as a bad row index or an
        /// unconvertible value, is swallowed, so the caller sees no error.
        /// </summary>
        public void SetColumn(int Index, string Name, object Value)
        {
            try
            {
                if (dt.Columns.Contains(Name) == true)
                {
                    hasChanges = true;
                    dt.Rows[Index][Name] = Value;
                    // Names are compared case-insensitively here. A start time sets tt_TSDay to
                    // its date, which in turn sets tt_Date unless LoginTSCapplies; tt_PostingDate
                    // is never touched by this cascade.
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
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Gives null for an unknown column and DBNull for an empty value, so callers must handle
        /// both; a bad row index throws, since nothing here catches it.
        /// </summary>
        public object GetColumn(int Index, string Name)
        {
            object rval = null;
            if (dt.Columns.Contains(Name) == true)
            {
                rval = dt.Rows[Index][Name];
            }
            return rval;
        }

        /// <summary>
        /// An Index at or beyond the row count gives null instead of throwing.
        /// </summary>
        public object GetDataRow(int Index)
        {
            object rval = null;
            if (Index < dt.Rows.Count)
            {
                rval = dt.Rows[Index];
            }
            return rval;
        }

        /// <summary>
        /// Reading Count alone is enough to trigger the select on first use.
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
        /// Values that cannot be converted, such as nulls, are skipped; with the single row loaded
        /// here the total is that entry's units.
        /// </summary>
        public decimal Total
        {
            get
            {
                decimal rval = 0;
                if (dt == null)
                {
                    LoadData();
                }
                if (dt != null)
                {
                    foreach (DataRow rw in dt.Rows)
                    {
                        try
                        {
                            decimal thisValue = Convert.ToDecimal(rw[totalColumn]);
                            rval += thisValue;
                        }
                        catch
                        {
                        }
                    }
                }
                return rval;
            }
        }

        public string LastErrorMessage { get { return lastErrorOnSave; } }
        public bool HasUnsavedChanges { get { return hasChanges; } }

        /// <summary>
        /// Read afresh from the ShowStartTime preference on every call; any conversion failure
        /// means no start time.
        /// </summary>
        public bool StartTimeRequired
        {
            get
            {
                bool retVar = false;
                try
                {
                    retVar = Convert.ToBoolean(Timesheets.CurrentUser.GetEmpprefOption((int)Interfaces.EmployeePreference.ShowStartTime));
                }
                catch
                {
                    retVar = false;
                }
                return retVar;
            }
        }

        /// <summary>
        /// Falls back to 1 minute when the TimeTableInterval preference cannot be converted.
        /// </summary>
        public int StartTimeMinutesInterval
        {
            get
            {
                int retVar = 1;
                try
                {
                    retVar = Convert.ToInt32(Timesheets.CurrentUser.GetEmpprefOption((int)Interfaces.EmployeePreference.TimeTableInterval));
                }
                catch
                {
                    retVar = 1;
                }
                return retVar;
            }
        }

        /// <summary>
        /// Turns the CoreTimesheetWorkdayStart preference into minutes after midnight: "1:30 pm"
        /// gives 60 + 30 + 720 = 810, "12:15 pm" gives 735 because only hours below 12 add 720, and
        /// "9:05" gives 545. A string that throws gives 540, while one that does not split into
        /// exactly two parts leaves the value at 1.
        /// </summary>
        public int StartTimeCoreStartMinutes
        {
            get
            {
                int retVar = 1;
                try
                {
                    string[] timeString = Convert.ToString(Timesheets.CurrentUser.GetEmpprefOption((int)Interfaces.EmployeePreference.CoreTimesheetWorkdayStart)).Split(':');
                    if (timeString.Length == 2)
                    {
                        if (timeString[1].ToLower().Contains("pm"))
                        {
                            int pmHours = Convert.ToInt32(timeString[0]);
                            // Only the first two characters after the colon are read as minutes,
                            // so "30pm" and "30 pm" both give 30.
                            retVar = pmHours * 60 + Convert.ToInt32(timeString[1].Substring(0, 2)) + (pmHours < 12 ? 720 : 0);
                        }
                        else
                        {
                            retVar = Convert.ToInt32(timeString[0]) * 60 + Convert.ToInt32(timeString[1].Substring(0, 2));
                        }
                    }
                }
                catch
                {
                    retVar = 9 * 60;
                }
                return retVar;
            }
        }
    }
}
