/*
 * Keeps the signed-in timesheet user's session in static fields shared by every instance of this
 * partial class, and provides login, logout and employee-preference access. Login and
 * BillApproveLogin reset the session, fetch a logon row from the server (Login falls back to the
 * local database when offline), and check the access token or password. They then read the system
 * details and the server banner, which may make the database or the current entries read-only. An
 * online Login also copies the logon, user and system rows into the local SQLite database and
 * refreshes preferences, master data, periods and entries, so a later offline Login can succeed.
 * Preference reads use a server cache when onlineOnly is set and the local tables otherwise.
 */
using System;
using System.Data;
using GarraLix.Database;
using Newtonsoft.Json.Linq;
using GarraLix.Interfaces;

namespace GarraLix.Services
{
    public partial class PELNELINUser : ITimesheetUser
    {

        public static int CreatedByApplicationID = 3;
        public static int HasCreatedByApplicationID = -1;

        /// <summary>
        /// All session state here is static, so every PELNELINUser instance sees the same signed-in
        /// user. Login and LogoutUser put most of it back to its starting values.
        /// </summary>
        private static bool databaseNeedsUpdate = false;
        private static bool databaseReadOnly = false;
        private static bool mobileUser = false;
        private static bool extraTSLoaded = false;

        private static bool authenticated = false;
        private static bool connectedOnline = false;
        private static bool connectionErrorDetected = false;
        private static bool allowConnectionSwitching = false;
        private static bool localDataLoaded = false;
        private static bool newUserCreated = false;
        private static bool localTablesBuilt = true;
        private static bool homeOffice = true;
        private static bool interOfficeSystem = false;
        private static DataRow loginsDr = null;
        private static DataRow timesheetUserDr = null;
        private static bool staffDetailsHasApproveTimesheet = false;
        private static DataRow systemDetailsDr = null;
        private static DataSet userRatesDs = null;
        private static DataSet SGLoginInfo = null;
        private static bool validUsername = false;
        private static bool passwordUndefined = false;


        private static bool processStaffLoggedOn2 = false;
        private static bool processMaxHours = false;
        private static bool alreadyloggedin = false;
        private static bool changeDatabaseError = false;

        private static string pmsLoginName = "Undefined";
        private static string osLoginName = "Undefined";


        private static bool offlineDisabled = false;

        /// <summary>
        /// One server accessor and one local accessor are shared by every method here. The local
        /// accessor is built on the database named by Timesheets.LocalDatabaseName.
        /// </summary>
        private static PmsServerIO PELNELINServerSQL = new PmsServerIO();
        private static PmsSqliteIO PELNELINLocalSQL = new PmsSqliteIO(Timesheets.LocalDatabaseName);
        private static bool autoSaveToLocalDatabase = false;

        private static int currentWeeksTimesheetID = -1;
        private static int minimumModificationStatus = 9;

        private static int optionNonChargeRate = 0;
        private static int optionExpensesWorkType = 0;
        private static int optionWorkTypeFlag = 0;
        private static int optionExpensesWorkTypeFlag = 0;
        private static int optionTextOption = 1;
        private static int optionDepartmentDifference = 0;

        private static string bespokeID = "STD";

        private static decimal empStandardRate = 0;
        private static decimal empCostRate = 0;
        private static DateTime employeeRateStart = new DateTime(0);
        private static DateTime employeeRateEnd = new DateTime(0);
        private static DataTable rateTable = null;

        private static int selectedEmployee = -1;
        private static int selectedTimesheet = -1;
        private static bool selectedTimesheetReadonly = false;
        private static DateTime selectedTimesheetStartDate = DateTime.MinValue;
        private static DateTime selectedTimesheetEndDate = DateTime.MinValue;


        private static bool setReadonlyTimesheets = false;
        private static bool timesheetRefreshRequired = false;

        private static int jobNo = -1;
        private static string clientNo = "";
        private static int workType = -1;
        private static int interOfficeNumber = -1;

        private static int jobTitleNumber = 0;
        private static string jobTitle = "";

        private static string lineManagersName = "";
        private static string authorisorsName = "";
        private static int lineManagersNumber = 0;
        private static int authorisorsNumber = 0;

        private static int empInsolvencyCategory = 0;

        private static DataSet partnersDS = null;
        private static DataSet managersDS = null;

        /// <summary>
        /// -1 means nobody is signed in. Login sets both IDs from the logon row's StaffID, and the
        /// timesheet ID switches to currentTimesheetUserID when that is above zero.
        /// </summary>
        private static int currentLoginStaffID = -1;
        private static int currentTSStaffID = -1;
        private static int currentTSOfficeID = 0;
        private static int currentTimesheetUserID = -1;

        private static decimal mdecMaxHours = 10000;
        private static bool noHistoryRequired = false;
        private static bool timesheetTSCDataChanged = false;
        private static int imported = 1;

        private static int timeEntryStyle = -1;

        private static bool onlineOnly = false;
        private static bool timerLogin = false;
        private static string newExpensesSelectedForApproval = "";

        private static string autoSearchName = "";
        private static string autoSearchText = "";

        private static int receiptFolderOnLan = -1;
        /// <summary>
        /// These two-element arrays line up by index, one entry per receipt folder setting.
        /// </summary>
        private static string[] receiptFolderConfigEntry = { "ExpenseReceiptsRootPath", "ExpenseReceiptsPath" };
        private static string[] receiptFolderName = { "", "" };
        private static bool[] receiptFolderExists = { true, true };
        private static bool receiptFolderEmpty = true;
        private static DataTable receiptFiles = null;
        private static bool transferredLocalReceipts = false;

        private static int e2LoginStaffID = -1;
        private static int e2TSStaffID = -1;
        private static int e2RestrictionID = -1;

        private static bool validJobExecutable = false;
        private static string jobExecutable = null;
        private static string diaryExecutable = null;

        private static DataSet jobTypesDS = null;
        private static DataSet officesDS = null;
        private static DataSet expensesStatusesDS = null;
        private static DataSet expensesRejectReasonsDS = null;

        public enum PmsAccessCode
        {
            Allowed = 0,
            Denied = 1,
            PasswordRequired = 2
        }
        private static int localDBID = 0;
        private static string envUSERNAME = "";
        private static string envUSERDOMAIN = "IOS";
        private static string envCOMPUTERNAME = "Iphone";
        private static int rateStaffID = -1;
        private static DateTime rateDate = DateTime.MinValue;
        /// <summary>
        /// Preferences read from the server for online-only sessions. GetEmpprefOption fills this
        /// on first need, and Login and LogoutUser clear it so the next user's values are read
        /// afresh.
        /// </summary>
        private static DataSet serverEmpPrefsDS = null;

        public static bool UserAuthorised = false;
        public static bool DeviceIsOnline = true;

        private static bool canadianWarning = true;

        private static string localDBAuthority = "true";

        /// <summary>
        /// -1 means the value has not been read yet; Login and LogoutUser reset it to -1.
        /// </summary>
        private static int currentEmpDefaultStateID = -1;

        private static int selectedApprover = -1;

        /// <summary>
        /// Returns a table of StateID and Description for the states a job may use, or null when
        /// nothing is found. The job's state IDs come from the server when online and LocalAccess
        /// is false, and from the local job-state table otherwise. Each ID is recorded locally
        /// through ADDJOBSTATE, so the description query, which always runs on the local tables,
        /// finds them all. A job with no states gets every state.
        /// </summary>
        public DataTable GetStatesForJob(int jobID, bool LocalAccess)
        {
            DataTable result = null;

            if (currentEmpDefaultStateID == -1)
            {
                // Read once from the user's details and cached until Login or LogoutUser resets
                // it.
                currentEmpDefaultStateID = Convert.ToInt32(TimesheetUserDetails["DefaultStateID"]);
            }

            DataSet states;
            if (ConnectedOnline && !LocalAccess)
            {
                states = PELNELINServerSQL.SelectDataSet("SELECT StateID as StateID FROM tblJobState WHERE JobID = ?", jobID);
            }
            else
            {
                states = PELNELINLocalSQL.SelectDataSet("Select js_StateID AS StateID FROM PELNELINJobState WHERE js_JobID = ?", jobID);
            }
            if (states != null && states.Tables.Count == 1 && states.Tables[0].Rows.Count > 0)
            {
                bool foundCurrentDefaultStateInJobState = false;
                foreach (DataRow dr in states.Tables[0].Rows)
                {
                    // Copies each server state into the local job-state table, so the local join
                    // below also finds states the device had not stored. In online-only sessions
                    // ADDJOBSTATE writes nothing.
                    CustomOption("ADDJOBSTATE", jobID.ToString(), dr[0].ToString());
                    if (Convert.ToInt32(dr[0]) == GetEmpDefaultStateID())
                    {
                        foundCurrentDefaultStateInJobState = true;
                    }
                }
                // When the show-default preference is on and the job's states lack the staff
                // default, that default is added to the list. For example, job states {2, 5},
                // default 7 and the preference true return states 2, 5 and 7 ordered by
                // description. An unset preference comes back null, and Convert.ToBoolean treats
                // null as false.
                if (Convert.ToBoolean(GetEmpprefOption((int)EmployeePreference.ShowStaffDefaultInJobStateDropdown)) && !foundCurrentDefaultStateInJobState)
                {
                    states = PELNELINLocalSQL.SelectDataSet("Select StateID, [Description] FROM PELNELINState WHERE StateID = ? OR StateID IN (Select js_StateID FROM PELNELINJobState WHERE js_JobID = ?) ORDER BY [Description]", currentEmpDefaultStateID, jobID);
                }
                else
                {
                    states = PELNELINLocalSQL.SelectDataSet("Select StateID, [Description] FROM PELNELINState WHERE StateID IN (Select js_StateID FROM PELNELINJobState WHERE js_JobID = ?) ORDER BY [Description]", jobID);
                }
            }
            else
            {
                // No job states were found, so every state is offered.
                states = PELNELINLocalSQL.SelectDataSet("Select StateID, [Description] FROM PELNELINState ORDER BY [Description]");
            }

            // A query with no rows gives null rather than an empty table.
            if (states != null && states.Tables.Count == 1 && states.Tables[0].Rows.Count > 0)
            {
                result = states.Tables[0];
            }
            return result;
        }


        /// <summary>
        /// The login staff member's value for a preference, or the preference's default when the
        /// staff member has no value of their own; null for an unknown preference.
        /// </summary>
        public string GetEmpprefOption(int msp_id)
        {
            object value = null;
            // Online-only sessions have no local database. The employee's whole preference set is
            // read from the server once and searched in memory, and an ID missing from it gives
            // null with no separate default lookup.
            if (onlineOnly)
            {
                // While not connected nothing is loaded, and the read is tried again on the next
                // call.
                if (serverEmpPrefsDS == null && connectedOnline)
                {
                    serverEmpPrefsDS = PELNELINServerSQL.SelectDataSet("tsp_PELNELINLoadMasterData ?@PELNELINTable@?@StaffID@", "empprefs", EmpprefsEmployee);
                }
                if (serverEmpPrefsDS != null && serverEmpPrefsDS.Tables.Count == 1)
                {
                    foreach (DataRow dr in serverEmpPrefsDS.Tables[0].Rows)
                    {
                        if (Convert.ToInt32(dr["epp_msp_id"]) == msp_id)
                        {
                            value = dr["epp_value"];
                            break;
                        }
                    }
                }
            }
            else
            {
                // The local lookup tries the employee's own row first, then falls back to the
                // preference's msp_default.
                value = PELNELINLocalSQL.SelectScalar("select epp_value from empprefs where epp_emp_no = ? and epp_msp_id = ?", EmpprefsEmployee, msp_id);
                if (value == null || value == DBNull.Value)
                {
                    value = PELNELINLocalSQL.SelectScalar("select msp_default from mastpref where msp_id = ?", msp_id);
                }
            }
            // Null and DBNull from either source both come back as null, so callers need only one
            // check.
            if (value == null || value == DBNull.Value)
            {
                return null;
            }
            return Convert.ToString(value);
        }

        /// <summary>
        /// Options outside the preference table. OPTIONS and EXPENSEMODULE return the value of the
        /// named option, or defaultValue when it has none. ADDJOBSTATE records the state
        /// (defaultValue) as valid for the job (key) in the local table. CHECKAPPROVALDATES reads
        /// the approval dates again from the server and moves the current timesheet when they
        /// changed.
        /// </summary>
        public string CustomOption(string section, string key, string defaultValue)
        {
            string result = defaultValue;
            switch (section)
            {
                case "OPTIONS":
                    switch (key)
                    {
                        case "EXPENSE_SUBMIT_REQUIRED":
                        case "EXPENSE_SUBMIT_REQUIRED_INTERNAL":
                            // Reads systemDetailsDr directly, so it needs a completed login.
                            // Booleans are returned as lower-case "true" or "false", as with the
                            // other options.
                            result = Convert.ToBoolean(systemDetailsDr["ExpenseSubmit"]).ToString().ToLower();
                            break;
                        case "USE_STATE_COLUMNS":
                            result = ShowStateColumns.ToString().ToLower();
                            break;
                        case "USE_NCH_JOB_FLAGS_FOR_TOTALS":
                            result = Convert.ToBoolean(GetEmpprefOption((int)EmployeePreference.UseJobtypeFlagsForNonchargeable)).ToString().ToLower();
                            break;
                        case "EXPENSE_RECEIPTS_PATH":
                        case "EXPENSE_RECEIPTS_PATH_CURRENT_CLAIM":
                            // Receipts on the device are kept in the receipts folder.
                            result = Timesheets.ExpensesFolder;
                            break;
                        case "EXPENSE_RECEIPTS_PATH_EXISTS":
                            // Here defaultValue carries the path to test rather than a fallback.
                            // An empty or missing path gives "false".
                            result = (!string.IsNullOrEmpty(defaultValue) && System.IO.Directory.Exists(defaultValue)).ToString().ToLower();
                            break;
                        case "EXPENSE_RECEIPTS_PATH_EMPTY":
                            // A missing path, a missing folder or a folder with no files all count
                            // as empty. Only files directly in the folder are counted; subfolders
                            // are not.
                            result = (string.IsNullOrEmpty(defaultValue) || !System.IO.Directory.Exists(defaultValue) || System.IO.Directory.GetFiles(defaultValue).Length == 0).ToString().ToLower();
                            break;
                    }
                    break;
                case "EXPENSEMODULE":
                    // When offline, or for any other key, the caller's defaultValue is returned
                    // unchanged.
                    if (key == "CURRENTCLAIMPERIOD" && connectedOnline)
                    {
                        // No dates on the current claim period means there are no fixed claim
                        // dates.
                        DataSet ds = PELNELINServerSQL.SelectDataSet("tsp_PELNELINExpenseUtil ?@Function@?@StaffID@?@Version@", "CurrentClaimPeriod", currentTSStaffID, 1);
                        // The default is kept unless exactly one row comes back.
                        if (ds != null && ds.Tables.Count == 1 && ds.Tables[0].Rows.Count == 1)
                        {
                            if (ds.Tables[0].Rows[0]["PeriodStart"] == DBNull.Value || ds.Tables[0].Rows[0]["PeriodEnd"] == DBNull.Value)
                            {
                                result = "NOCLAIMDATES";
                            }
                            else
                            {
                                // Both dates are formatted as day, upper-cased short month name
                                // and four-digit year, in one string split by a semicolon.
                                result = string.Format("Period Start: {0};Period End: {1}", Convert.ToDateTime(ds.Tables[0].Rows[0]["PeriodStart"]).ToString("dd MMM yyyy").ToUpper(), Convert.ToDateTime(ds.Tables[0].Rows[0]["PeriodEnd"]).ToString("dd MMM yyyy").ToUpper());
                            }
                        }
                    }
                    break;
                case "ADDJOBSTATE":
                    // In this section key is the job ID and defaultValue is the state ID. The
                    // count check stops duplicate rows, and the result is an empty string either
                    // way.
                    if (!onlineOnly && Convert.ToInt32(PELNELINLocalSQL.SelectScalar("select count(*) from PELNELINJobState where js_JobID = ? and js_StateID = ?", key, defaultValue)) == 0)
                    {
                        PELNELINLocalSQL.ExecuteNonQuery("insert into PELNELINJobState (js_JobID, js_StateID) values (?,?)", key, defaultValue);
                    }
                    result = "";
                    break;
                case "CHECKAPPROVALDATES":
                    if (connectedOnline)
                    {
                        DataSet ds = PELNELINServerSQL.SelectDataSet("tsp_PELNELINStaffDetails ?@StaffID@", new object[] { currentTSStaffID });
                        if (ds != null && ds.Tables.Count == 1 && ds.Tables[0].Rows.Count == 1 && ds.Tables[0].Columns.Contains("LastApproved") && ds.Tables[0].Rows[0]["LastApproved"] != DBNull.Value)
                        {
                            // The change is detected against TSLastApproved before the stored row
                            // is overwritten, so these two lines must stay in this order.
                            bool changed = Convert.ToDateTime(ds.Tables[0].Rows[0]["LastApproved"]) != TSLastApproved;
                            timesheetUserDr["LastApproved"] = ds.Tables[0].Rows[0]["LastApproved"];
                            // ReadyToApproveDate is compared only when both the server result and
                            // the stored row have that column. Equals also treats two DBNull
                            // values as equal.
                            if (ds.Tables[0].Columns.Contains("ReadyToApproveDate") && timesheetUserDr.Table.Columns.Contains("ReadyToApproveDate"))
                            {
                                changed = changed || !Equals(timesheetUserDr["ReadyToApproveDate"], ds.Tables[0].Rows[0]["ReadyToApproveDate"]);
                                timesheetUserDr["ReadyToApproveDate"] = ds.Tables[0].Rows[0]["ReadyToApproveDate"];
                            }
                            if (changed)
                            {
                                // The current timesheet is moved only when either date changed.
                                SetTSCCurrentTimesheet();
                            }
                        }
                    }
                    result = "";
                    break;
            }
            return result;
        }

        /// <summary>
        /// Option 0 checks a receipt file against the extensions that the system excludes from
        /// expense receipts (a list such as ".tmp;.db").
        /// </summary>
        public bool ExcludeFileExtension(int option, string fileName)
        {
            // Any other option, or a missing system row or list, returns false.
            bool exclude = false;
            if (option == 0 && systemDetailsDr != null && systemDetailsDr["ExpenseExcludeExtensions"] != DBNull.Value)
            {
                // The extension is compared without its dot and in lower case. Each entry in the
                // list also has leading '*' and '.' removed, so "*.TMP", ".tmp" and "tmp" all
                // match "receipt.tmp".
                string extension = System.IO.Path.GetExtension(fileName).TrimStart('.').ToLower();
                foreach (string excluded in Convert.ToString(systemDetailsDr["ExpenseExcludeExtensions"]).ToLower().Split(new char[] { ';', ',', ' ' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (excluded.TrimStart('*').TrimStart('.') == extension)
                    {
                        exclude = true;
                        break;
                    }
                }
            }
            return exclude;
        }

        /// <summary>
        /// Returns the comma-separated preference IDs to show, taken from preference 175.
        /// </summary>
        public string GetPreferenceList()
        {
            string preferenceList = GetEmpprefOption(175);
            // A null value, "false", or a value shorter than six characters falls back to the
            // built-in list. For example, "4,36" has four characters and is replaced.
            if (preferenceList == null || preferenceList == "false" || preferenceList.Length < 6)
            {
                preferenceList = "4,5,6,10,14,34,36,60,65";
            }
            // Unauthenticated sessions get an empty list whatever is stored.
            if (!authenticated)
            {
                preferenceList = "";
            }
            return preferenceList;
        }

        /// <summary>
        /// Builds one '~'-separated record for a preference: ID, control type, option count,
        /// '^'-joined option descriptions, current value and caption. An unknown ID gives an empty
        /// string.
        /// </summary>
        public string GetPreferenceItem(int msp_id)
        {
            string result = "";
            DataSet ds = PELNELINLocalSQL.SelectDataSet("select * from mastpref where msp_id = ?", msp_id);
            if (ds != null && ds.Tables.Count == 1 && ds.Tables[0].Rows.Count == 1)
            {
                DataRow dr = ds.Tables[0].Rows[0];
                string caption = Timesheets.PELNELINCaptions.MapCaption(dr["msp_entry_desc"].ToString());
                // When no mapped caption comes back, the stored description is shown as it is.
                if (caption == null)
                {
                    caption = dr["msp_entry_desc"].ToString();
                }
                int optionCount = Convert.ToInt32(PELNELINLocalSQL.SelectScalar("select count(*) from mastopts where mso_msp_id = ?", msp_id));
                string currentValue = GetEmpprefOption(msp_id);
                if (currentValue == null)
                {
                    currentValue = "";
                }
                // '~' in the caption becomes a space, so the record always splits into six fields.
                result = string.Format("{0}~{1}~{2}~{3}~{4}~{5}", msp_id, dr["msp_control_type"], optionCount, GetPreferenceOptions(msp_id), currentValue, caption.ToString().Replace("~", " "));
            }
            return result;
        }

        public string GetPreferenceOptions(int msp_id)
        {
            string result = "";
            DataSet ds = PELNELINLocalSQL.SelectDataSet("select * from mastopts where mso_msp_id = ? order by mso_disp_seq", msp_id);
            if (ds != null && ds.Tables.Count == 1 && ds.Tables[0].Rows.Count > 0)
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    if (result.Length > 0)
                    {
                        result += "^";
                    }
                    // Both separators are blanked in each description, so the options split
                    // cleanly on '^' and the record on '~'.
                    result += dr["mso_option_desc"].ToString().Replace("^", " ").Replace("~", " ");
                }
            }

            return result;
        }

        /// <summary>
        /// Only updates an existing empprefs row for the employee; nothing is inserted when the row
        /// is missing. Returns the value given by ExecuteNonQuery.
        /// </summary>
        public int SetPreferenceItem(int msp_id, string ItemValue)
        {
            return PELNELINLocalSQL.ExecuteNonQuery("update empprefs set epp_value = ? WHERE epp_msp_id = ? AND epp_emp_no = ?", ItemValue, msp_id, EmpprefsEmployee);
        }

        /// <summary>
        /// Looks up the option's stored value from its description and writes that value through
        /// SetPreferenceItem.
        /// </summary>
        public int SetPreferenceOption(int msp_id, string OptionDesc)
        {
            string optValue = Convert.ToString(PELNELINLocalSQL.SelectScalar("select mso_value from mastopts where mso_msp_id = ? and mso_option_desc = ?", msp_id, OptionDesc));
            return SetPreferenceItem(msp_id, optValue);
        }

        /// <summary>
        /// The reverse lookup: a stored option value gives its description.
        /// </summary>
        public string GetOptionDesc(int msp_id, string OptionValue)
        {
            return Convert.ToString(PELNELINLocalSQL.SelectScalar("select mso_option_desc from mastopts where mso_msp_id = ? and mso_value = ?", msp_id, OptionValue));
        }

        /// <summary>
        /// Marks that the server schema checks have run, so the ApplyServerChanges methods run once
        /// per session. LogoutUser clears it, and so does a check that finds the server needs an
        /// update.
        /// </summary>
        private static bool checkedServerUpdates = false;


        /// <summary>
        /// Login for billing approval. It resets the session, always marks the session online with
        /// offline use disabled, and contacts the server only when workOnlineOrOffline is not
        /// "offline". It loads no timesheet user details and writes nothing to the local database.
        /// </summary>
        public void BillApproveLogin(string SGUsername, string SGPassword, string workOnlineOrOffline)
        {
            if (Timesheets.PELNELINCaptions == null)
            {
                Timesheets.PELNELINCaptions = new Captions();
            }

            PmsCrypt theCrypt = new PmsCrypt();

            envCOMPUTERNAME = Timesheets.Settings.ComputerName;
            envUSERDOMAIN = Timesheets.Settings.Domain;
            envUSERNAME = Timesheets.Settings.UserName;

            if (!PELNELINGlobal.HasLocalDatabase())
            {
                onlineOnly = true;
            }


            // The session is reset before the server is asked, so a failed attempt leaves no
            // earlier user signed in.
            authenticated = false;
            offlineDisabled = true;
            connectedOnline = true;
            localDataLoaded = true;
            localTablesBuilt = true;
            interOfficeSystem = false;
            homeOffice = true;
            validUsername = false;
            passwordUndefined = false;
            alreadyloggedin = false;
            pmsLoginName = "Undefined";
            osLoginName = "Undefined";
            currentWeeksTimesheetID = -1;
            currentLoginStaffID = -1;
            currentTSStaffID = -1;

            if (workOnlineOrOffline != "offline")
            {
                connectedOnline = true;
                pmsLoginName = SGUsername;
                SGLoginInfo = PELNELINServerSQL.SelectDataSet("tsp_PELNELINLogonV2 ?@StaffRef@?@WindowsUser@?@UserDomainName@?@ComputerName@", pmsLoginName, envUSERNAME, envUSERDOMAIN, envCOMPUTERNAME);
                if (SGLoginInfo != null && SGLoginInfo.Tables.Count == 1 && SGLoginInfo.Tables[0].Rows.Count == 1 && SGLoginInfo.Tables[0].Columns.IndexOf("Password") >= 0)
                {
                    loginsDr = SGLoginInfo.Tables[0].Rows[0];
                    validUsername = true;
                    if (!authenticated)
                    {
                        // An access token signs the user in without a password check. Otherwise an
                        // empty LoginPassword marks the password as undefined and leaves the user
                        // out, and a stored one is decoded and compared with the typed password,
                        // ignoring case.
                        if (Database.PmsServerIO._AccessKey != null && !String.IsNullOrEmpty(Database.PmsServerIO._AccessKey.AccessToken))
                        {
                            authenticated = true;
                        }
                        else if (LoginPassword.Length == 0)
                        {
                            passwordUndefined = true;
                        }
                        else if (DecodePassword(LoginPassword).ToUpper() == SGPassword.ToUpper())
                        {
                            authenticated = true;
                        }
                    }
                }
            }
            if (authenticated)   //passes password
            {
                try
                {
                    currentLoginStaffID = Convert.ToInt32(loginsDr["StaffID"]);
                    currentTSStaffID = currentLoginStaffID;
                    // The server schema checks run before the system details are read.
                    ApplyServerChangesForBillApprove();
                    DataSet result = PELNELINServerSQL.SelectDataSet("exec tsp_PELNELINSystemDetails");
                    if (result.Tables.Count == 1 && result.Tables[0].Rows.Count == 1)
                    {
                        systemDetailsDr = result.Tables[0].Rows[0];
                    }
                    mobileUser = true;

                    // Error reporting is bypassed while the banner is read, and the finally block
                    // turns it back on even if a step throws.
                    PELNELINGlobal.BypassErrorHandler(true);
                    DataSet ds = PELNELINServerSQL.SelectDataSet("tsp_PELNELINBanner ?@AppID@?@AppStage@?@UserID@?@UsersAppVersion@", Timesheets.Settings.ApplicationName, "entry", envUSERNAME + "|" + envUSERDOMAIN + "|" + Timesheets.ServerServiceName + "|" + envCOMPUTERNAME + "|", Timesheets.Settings.ApplicationVersion);
                    if (ds != null && ds.Tables.Count == 1 && ds.Tables[0].Rows.Count > 0)
                    {
                        // In this method the read-only flags are cleared only when the banner
                        // returns rows.
                        databaseReadOnly = false;
                        Timesheets.AllCurrentEntriesAreReadOnly = false;
                        // A banner message longer than one character with Status above 9 is shown,
                        // except the Status 10 message about an unrecorded application version.
                        // Status above 99 makes the database read-only, and 11 to 99 make the
                        // current entries read-only. For example, Status 50 shows the message and
                        // sets AllCurrentEntriesAreReadOnly.
                        if (ds.Tables[0].Rows[0]["Message"].ToString().Length > 1 && (Convert.ToInt32(ds.Tables[0].Rows[0]["Status"])) > 9)
                        {
                            if (!(Convert.ToInt32(ds.Tables[0].Rows[0]["Status"]) == 10 && ds.Tables[0].Rows[0]["Message"].ToString().Contains(("the version number for the application (BILLAPPROVE) has not been recorded"))))
                            {
                                if (ds.Tables[0].Columns.Contains("Title"))
                                {
                                    PELNELINGlobal.InfoMessage(string.Format(ds.Tables[0].Rows[0]["Title"].ToString() + "\n" + ds.Tables[0].Rows[0]["Message"].ToString()));
                                }
                                else
                                {
                                    PELNELINGlobal.InfoMessage(ds.Tables[0].Rows[0]["Message"].ToString());
                                }
                                if (Convert.ToInt32(ds.Tables[0].Rows[0]["Status"]) > 99)
                                {
                                   databaseReadOnly = true;
                                }
                                else
                                {
                                    if (Convert.ToInt32(ds.Tables[0].Rows[0]["Status"]) > 10)
                                    {
                                        Timesheets.AllCurrentEntriesAreReadOnly = true;
                                    }
                                }
                            }
                        }
                    }
                    PELNELINGlobal.BypassErrorHandler(false);

                }
                catch { }
                finally
                {
                    PELNELINGlobal.BypassErrorHandler(false);
                }
            }
        }
        /// <summary>
        /// Signs the user in on the device. Online, the logon row, the system details and the
        /// timesheet user's details come from the server and are kept in the local database,
        /// which is then brought up to date (preferences, master data, timesheet periods and
        /// entries). Offline ("offline", or the server cannot be reached), the rows kept by the
        /// last online login are used. The password test is the same as BillApproveLogin's.
        /// </summary>
        public void Login(string SGUsername, string SGPassword, string workOnlineOrOffline)
        {
            if (Timesheets.PELNELINCaptions == null)
            {
                Timesheets.PELNELINCaptions = new Captions();
            }

            envCOMPUTERNAME = Timesheets.Settings.ComputerName;
            envUSERDOMAIN = Timesheets.Settings.Domain;
            envUSERNAME = Timesheets.Settings.UserName;

            if (!PELNELINGlobal.HasLocalDatabase())
            {
                onlineOnly = true;
            }

            authenticated = false;
            // Offline use is disabled only when there is no local database.
            offlineDisabled = onlineOnly;
            connectedOnline = false;
            allowConnectionSwitching = false;
            localDataLoaded = false;
            validUsername = false;
            passwordUndefined = false;
            alreadyloggedin = false;
            pmsLoginName = SGUsername;
            osLoginName = "Undefined";
            currentWeeksTimesheetID = -1;
            currentLoginStaffID = -1;
            currentTSStaffID = -1;
            // Cached server data from an earlier login is dropped here, so it is read again for
            // this user.
            currentEmpDefaultStateID = -1;
            serverEmpPrefsDS = null;
            expensesStatusesDS = null;
            expensesRejectReasonsDS = null;
            SGLoginInfo = null;

            // A reachable server supplies the logon row. Otherwise, when there is a local
            // database, the row saved under this login name by the last online login is used. With
            // neither, the login fails.
            if (workOnlineOrOffline != "offline" && Timesheets.TestServerConnect(true))
            {
                connectedOnline = true;
                SGLoginInfo = PELNELINServerSQL.SelectDataSet("tsp_PELNELINLogonV2 ?@StaffRef@?@WindowsUser@?@UserDomainName@?@ComputerName@", pmsLoginName, envUSERNAME, envUSERDOMAIN, envCOMPUTERNAME);
            }
            else if (!onlineOnly)
            {
                SGLoginInfo = PELNELINLocalSQL.SelectDataSet("select * from logindata where PELNELINLogin = ?", pmsLoginName);
            }

            // Exactly one row with a Password column is required; zero or several rows leave the
            // user unauthenticated.
            if (SGLoginInfo != null && SGLoginInfo.Tables.Count == 1 && SGLoginInfo.Tables[0].Rows.Count == 1 && SGLoginInfo.Tables[0].Columns.IndexOf("Password") >= 0)
            {
                loginsDr = SGLoginInfo.Tables[0].Rows[0];
                validUsername = true;
                if (Database.PmsServerIO._AccessKey != null && !String.IsNullOrEmpty(Database.PmsServerIO._AccessKey.AccessToken))
                {
                    authenticated = true;
                }
                else if (LoginPassword.Length == 0)
                {
                    passwordUndefined = true;
                }
                else if (DecodePassword(LoginPassword).ToUpper() == SGPassword.ToUpper())
                {
                    authenticated = true;
                }
            }

            if (authenticated)
            {
                try
                {
                    currentLoginStaffID = Convert.ToInt32(loginsDr["StaffID"]);
                    currentTSStaffID = currentLoginStaffID;
                    // A currentTimesheetUserID above zero makes the timesheet staff member someone
                    // other than the one signing in.
                    if (currentTimesheetUserID > 0)
                    {
                        currentTSStaffID = currentTimesheetUserID;
                    }
                    mobileUser = true;

                    DataSet result;
                    if (connectedOnline)
                    {
                        // Runs the server schema checks first; they can change
                        // DatabaseDependancyLevel and show a message.
                        ApplyServerChangesForMobile();
                        result = PELNELINServerSQL.SelectDataSet("exec tsp_PELNELINSystemDetails");
                        if (result != null && result.Tables.Count == 1 && result.Tables[0].Rows.Count == 1)
                        {
                            systemDetailsDr = result.Tables[0].Rows[0];
                        }
                        result = PELNELINServerSQL.SelectDataSet("tsp_PELNELINStaffDetails ?@StaffID@", new object[] { currentTSStaffID });
                        if (result != null && result.Tables.Count == 1 && result.Tables[0].Rows.Count == 1)
                        {
                            timesheetUserDr = result.Tables[0].Rows[0];
                        }

                        PELNELINGlobal.BypassErrorHandler(true);
                        DataSet ds = PELNELINServerSQL.SelectDataSet("tsp_PELNELINBanner ?@AppID@?@AppStage@?@UserID@?@UsersAppVersion@", Timesheets.Settings.ApplicationName, "entry", envUSERNAME + "|" + envUSERDOMAIN + "|" + Timesheets.ServerServiceName + "|" + envCOMPUTERNAME + "|", Timesheets.Settings.ApplicationVersion);
                        // The read-only flags are cleared before the banner is checked, so a
                        // missing banner leaves them off.
                        databaseReadOnly = false;
                        Timesheets.AllCurrentEntriesAreReadOnly = false;
                        if (ds != null && ds.Tables.Count == 1 && ds.Tables[0].Rows.Count > 0)
                        {
                            if (ds.Tables[0].Rows[0]["Message"].ToString().Length > 1 && (Convert.ToInt32(ds.Tables[0].Rows[0]["Status"])) > 9)
                            {
                                if (ds.Tables[0].Columns.Contains("Title"))
                                {
                                    PELNELINGlobal.InfoMessage(string.Format(ds.Tables[0].Rows[0]["Title"].ToString() + "\n" + ds.Tables[0].Rows[0]["Message"].ToString()));
                                }
                                else
                                {
                                    PELNELINGlobal.InfoMessage(ds.Tables[0].Rows[0]["Message"].ToString());
                                }
                                // Uses the same status rules as BillApproveLogin: above 99 makes
                                // the database read-only, and 11 to 99 make the entries read-only.
                                if (Convert.ToInt32(ds.Tables[0].Rows[0]["Status"]) > 99)
                                {
                                    databaseReadOnly = true;
                                }
                                else if (Convert.ToInt32(ds.Tables[0].Rows[0]["Status"]) > 10)
                                {
                                    Timesheets.AllCurrentEntriesAreReadOnly = true;
                                }
                            }
                        }
                        PELNELINGlobal.BypassErrorHandler(false);
                    }
                    else
                    {
                        // Offline, the system and user rows are the ones SaveLocalRows stored at
                        // the last online login.
                        result = PELNELINLocalSQL.SelectDataSet("select * from PELNELINSystem");
                        if (result != null && result.Tables.Count == 1 && result.Tables[0].Rows.Count > 0)
                        {
                            systemDetailsDr = result.Tables[0].Rows[0];
                        }
                        result = PELNELINLocalSQL.SelectDataSet("select * from PELNELINUserDetails where StaffID = ?", currentTSStaffID);
                        if (result != null && result.Tables.Count == 1 && result.Tables[0].Rows.Count == 1)
                        {
                            timesheetUserDr = result.Tables[0].Rows[0];
                        }
                    }

                    // Both rows must be present here. Any exception from this point skips the
                    // remaining steps and leaves localDataLoaded false, while authenticated stays
                    // true.
                    currentTSOfficeID = Convert.ToInt32(timesheetUserDr["OfficeID"]);
                    // The firm's time unit setting decides how time is entered and shown.
                    timeEntryStyle = Convert.ToInt32(systemDetailsDr["TimeUnitID"]);

                    // Only an online login that has a local database refreshes the device copy;
                    // other logins just pick the initial timesheet.
                    if (connectedOnline && !onlineOnly)
                    {
                        // The logon row is kept under the name used to sign in, for offline logins.
                        if (!loginsDr.Table.Columns.Contains("PELNELINLogin"))
                        {
                            // The server's logon row lacks this column, so it is added in memory
                            // before saving, which lets the offline query find the row by login
                            // name.
                            loginsDr.Table.Columns.Add("PELNELINLogin", typeof(string));
                        }
                        loginsDr["PELNELINLogin"] = pmsLoginName;
                        // Only the columns the local tables have are stored.
                        SaveLocalRows("logindata", loginsDr.Table);
                        SaveLocalRows("PELNELINUserDetails", timesheetUserDr.Table);

                        // InitialTimesheetPeriod below reads a local preference, so preferences
                        // are refreshed first.
                        RefreshEmpprefsData();
                        RefreshMasterData(true, "NewAllClientsAndJobs");
                        // Periods are rebuilt before the new system row is kept, so that
                        // TimesheetPeriodsChanged compares it with the one kept last time.
                        LoadTimesheetPeriods();
                        // Old rows are removed first because the insert-or-replace in
                        // SaveLocalRows only replaces rows with the same key.
                        PELNELINLocalSQL.ExecuteNonQuery("delete from PELNELINSystem");
                        SaveLocalRows("PELNELINSystem", systemDetailsDr.Table);
                        SetTSCCurrentTimesheet(InitialTimesheetPeriod());

                        // Entries are built from the earliest period already stored for the user,
                        // or from OldestHistoryPeriod when none is stored, up to
                        // LatestHistoryPeriod.
                        DateTime firstPeriodStart = OldestHistoryPeriod;
                        object firstStored = PELNELINLocalSQL.SelectScalar("select min(tsh_period_start) from PELNELINTimesheet where tsh_emp_no = ?", currentTSStaffID);
                        if (firstStored != null && firstStored != DBNull.Value)
                        {
                            firstPeriodStart = Convert.ToDateTime(firstStored);
                        }
                        CreateTimesheetDetails(firstPeriodStart, LatestHistoryPeriod);
                        RefreshExpensesApprovalStatus();
                    }
                    else
                    {
                        SetTSCCurrentTimesheet(InitialTimesheetPeriod());
                    }
                    localDataLoaded = true;
                    // The current week's timesheet ID becomes the selected timesheet; it stays -1
                    // when none was set.
                    SelectedTimesheet = currentWeeksTimesheetID;
                }
                catch { }
                finally
                {
                    PELNELINGlobal.BypassErrorHandler(false);
                }
            }
        }

        /// <summary>
        /// The timesheet to open at login, from the InitialTimesheetPeriod preference (see
        /// SetTSCCurrentTimesheet); 0 when it is not a number.
        /// </summary>
        private int InitialTimesheetPeriod()
        {
            // Convert.ToInt32 turns a null string into 0. A non-numeric value throws and is
            // caught, which also gives 0.
            int initialPeriod = 0;
            try
            {
                initialPeriod = Convert.ToInt32(GetEmpprefOption((int)EmployeePreference.InitialTimesheetPeriod));
            }
            catch
            {
                initialPeriod = 0;
            }
            return initialPeriod;
        }

        /// <summary>
        /// With true, a user who is not connected (the connection failed after login) is
        /// connected for the work that follows, if the server can be reached; false takes such a
        /// temporary connection away again.
        /// </summary>
        public void AllowTemporaryConnect(bool allow)
        {
            // Connects only a user who is signed in but not connected, and only when the server
            // answers. For example, after a network drop, true reconnects and false later undoes
            // that.
            if (allow)
            {
                if (!connectedOnline && authenticated && Timesheets.TestServerConnect(true))
                {
                    connectedOnline = true;
                    allowConnectionSwitching = true;
                }
            }
            else if (allowConnectionSwitching)
            {
                // allowConnectionSwitching records that this method made the connection, so false
                // never disconnects a connection that Login made.
                connectedOnline = false;
                allowConnectionSwitching = false;
            }
        }

        /// <summary>
        /// Signs out on the server, then clears the signed-in user.
        /// </summary>
        public void Logout()
        {
            // The server is told only when connected; local state is cleared either way.
            if (connectedOnline)
            {
                PELNELINServerSQL.Logout();
            }
            LogoutUser();
        }

        /// <summary>
        /// Clears the signed-in user and what was loaded for them, so the next login starts afresh.
        /// </summary>
        public void LogoutUser()
        {
            // checkedServerUpdates is reset so the next login runs the server checks again.
            // connectedOnline and the cached login, user and system rows are left as they are.
            authenticated = false;
            validUsername = false;
            localDataLoaded = false;
            checkedServerUpdates = false;
            currentLoginStaffID = -1;
            currentTSStaffID = -1;
            currentWeeksTimesheetID = -1;
            selectedTimesheet = -1;
            selectedTimesheetStartDate = DateTime.MinValue;
            selectedTimesheetEndDate = DateTime.MinValue;
            selectedApprover = -1;
            currentEmpDefaultStateID = -1;
            timesheetRefreshRequired = false;
            newExpensesSelectedForApproval = "";
            serverEmpPrefsDS = null;
            expensesStatusesDS = null;
            expensesRejectReasonsDS = null;
            userRatesDs = null;
            rateStaffID = -1;
            e2LoginStaffID = -1;
            e2TSStaffID = -1;
        }

        /// <summary>
        /// Writes rows read from the server into the local table of that name, replacing rows with
        /// the same key. Only the columns the local table has are written.
        /// </summary>
        private int SaveLocalRows(string tableName, DataTable rows)
        {
            int saved = 0;
            DataSet tableInfo = PELNELINLocalSQL.SelectDataSet("pragma table_info(" + tableName + ")");
            if (rows == null || tableInfo == null || tableInfo.Tables.Count != 1)
            {
                return saved;
            }
            System.Collections.Generic.List<string> columns = new System.Collections.Generic.List<string>();
            foreach (DataRow column in tableInfo.Tables[0].Rows)
            {
                if (rows.Columns.Contains(column["name"].ToString()))
                {
                    columns.Add(column["name"].ToString());
                }
            }
            if (columns.Count == 0)
            {
                return saved;
            }
            // For example, server columns StaffID, OfficeID and Extra written into a local table
            // with StaffID and OfficeID give "insert or replace into T ([StaffID],[OfficeID])
            // values (?,?)".
            string insertSql = string.Format("insert or replace into {0} ([{1}]) values ({2})", tableName, string.Join("],[", columns), string.Join(",", System.Linq.Enumerable.Repeat("?", columns.Count)));
            foreach (DataRow row in rows.Rows)
            {
                object[] values = new object[columns.Count];
                for (int i = 0; i < columns.Count; i++)
                {
                    values[i] = row[columns[i]];
                }
                // Values are read from each row by the shared column names, in the same order as
                // the placeholders.
                saved += PELNELINLocalSQL.ExecuteNonQuery(insertSql, values);
            }
            return saved;
        }

        /// <summary>
        /// Runs one SQL batch that adjusts preference defaults on the server and reports schema
        /// facts in its first result set. DatabaseDependancyLevel ends at 0 when the refresh-key
        /// column is shorter than 128, at 2 when both per-diem checks are positive, and at 1
        /// otherwise.
        /// </summary>
        private void ApplyServerChangesForMobile()
        {
            // Login clears localDataLoaded before calling this, so every Login runs the checks.
            if (!checkedServerUpdates || !localDataLoaded)
            {
                Timesheets.Settings.DatabaseDependancyLevel = 1;
                string thesql = "UPDATE tblASTmastpref SET msp_default = '4,36,176,10,179,14,65,34' WHERE msp_id = 175 and msp_default not like '%,179,%' " +
                    "SELECT rdkeylen=ISNULL(COL_LENGTH('tblPELNELINRefreshDataKeys','RefreshDataKey'),0), " +
                    "perdiemspmods=(select count(*) from INFORMATION_SCHEMA.PARAMETERS where SPECIFIC_NAME = 'tsp_PELNELINMobileMap' AND PARAMETER_NAME = '@CallerID' AND EXISTS (select * from INFORMATION_SCHEMA.PARAMETERS where SPECIFIC_NAME = 'tsp_PELNELIN_EXP_ADD' AND PARAMETER_NAME = '@RouteID')),perdiemdbmods=(select count(*) from INFORMATION_SCHEMA.COLUMNS where TABLE_NAME = 'tblExpensePerDiem' AND COLUMN_NAME = 'PerDiemId') ," +
                    "EnableMapModsForCanadianExpenses=(select count(*) from tblPersonalSettings where [key] = 'MobileEnableMapModsForCanadianExpenses' and [Setting] = 'true') " +
                    "IF NOT EXISTS (select * from tblASTmastpref WHERE msp_id = 179) INSERT INTO tblASTmastpref (msp_id,msp_validation,msp_control_type,msp_required,msp_default,msp_entry_desc) VALUES (179,'<hide>','ULTRANUMERICEDITOR',0,'4','No. past T/S held locally (incl. client/job history)') " +
                    "UPDATE tblASTmastpref SET msp_entry_desc = 'Core time start (HH:MM)' WHERE msp_id = 65 and msp_entry_desc = 'Calendar view: Core time start (HH:MM)' " +
                    "UPDATE tblASTmastpref SET msp_entry_desc = 'Refresh master data on startup' WHERE msp_id = 34 and msp_entry_desc = 'Refresh master data on ASTEE startup'";
                // Marked before the query runs, so a query that returns nothing is not retried
                // this session.
                checkedServerUpdates = true;
                DataSet result = PELNELINServerSQL.SelectDataSet(thesql);
                if (result != null && result.Tables.Count > 0 && result.Tables[0].Rows.Count > 0 && result.Tables[0].Columns.Contains("rdkeylen"))
                {
                    // A column length below 128, for example 64, sets level 0, resets the computer
                    // name and domain used by later calls, shows the update message and clears the
                    // flag so the check runs again next time.
                    if (Convert.ToInt32(result.Tables[0].Rows[0]["rdkeylen"]) < 128)
                    {
                        databaseNeedsUpdate = true;
                        Timesheets.Settings.DatabaseDependancyLevel = 0;
                        Timesheets.Settings.ComputerName = "Iphone";
                        Timesheets.Settings.Domain = "";
                        envCOMPUTERNAME = Timesheets.Settings.ComputerName;
                        envUSERDOMAIN = Timesheets.Settings.Domain;
                        PELNELINGlobal.InfoMessage("ObraVex requires a database update as described in the release notes for version " + Timesheets.Settings.ApplicationVersion + "\n\nYou may continue working but you will get this warning message until the change has been applied.");
                        checkedServerUpdates = false;
                        return;
                    }
                    databaseNeedsUpdate = false;
                    // Level 2 needs both the procedure parameter check and the per-diem column
                    // check to be positive.
                    if (result.Tables[0].Columns.Contains("perdiemspmods") && result.Tables[0].Columns.Contains("perdiemdbmods") && Convert.ToInt32(result.Tables[0].Rows[0]["perdiemspmods"]) > 0 && Convert.ToInt32(result.Tables[0].Rows[0]["perdiemdbmods"]) > 0)
                    {
                        Timesheets.Settings.DatabaseDependancyLevel = 2;
                        if (result.Tables[0].Columns.Contains("EnableMapModsForCanadianExpenses") && Convert.ToInt32(result.Tables[0].Rows[0]["EnableMapModsForCanadianExpenses"]) == 1)
                        {
                            Timesheets.Settings.EnableMapModsForCanadianExpenses = true;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Runs a batch whose result sets come back in order: tables 0, 1 and 2 hold
        /// mobilebillingmods, loginonactivate and commentlength.
        /// </summary>
        private void ApplyServerChangesForBillApprove()
        {
            if (!checkedServerUpdates)
            {
                string thesql = "UPDATE tblASTmastpref SET msp_default = '4,36,176,10,179,14,65,34' WHERE msp_id = 175 and msp_default not like '%,179,%' " +
                     "IF (exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[ps_sdlc_tblDraftBills_SELECT_BillsInProgress]') and OBJECTPROPERTY(id, N'IsProcedure') = 1))  " +
                     " and (exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[tsp_PELNELINMobileBillApprove]') and OBJECTPROPERTY(id, N'IsProcedure') = 1))  SELECT mobilebillingmods='yes' ELSE SELECT mobilebillingmods='no' " +
                    "IF ISNULL((SELECT Setting FROM tblPersonalSettings WHERE [Key]='MBAForceLoginOnActivate' and StaffID=0),'0') = '1' SELECT loginonactivate='true' ELSE SELECT loginonactivate='false'  " +
                      "SELECT commentlength=ISNULL((SELECT syscolumns.prec FROM sysobjects INNER JOIN syscolumns ON sysobjects.id = syscolumns.id WHERE sysobjects.name = 'tblDraftBills' AND syscolumns.Name = 'Detail'),100) " +
                     "UPDATE tblASTmastpref SET msp_entry_desc = 'Refresh master data on startup' WHERE msp_id = 34 and msp_entry_desc = 'Refresh master data on ASTEE startup'";
                checkedServerUpdates = true;
                DataSet result = PELNELINServerSQL.SelectDataSet(thesql);
                if (result != null && result.Tables.Count > 0 && result.Tables[0].Rows.Count > 0)
                {
                    if (result.Tables[0].Columns.Contains("mobilebillingmods"))
                    {
                        // "no" means the billing procedures are missing on the server. The user is
                        // told, and the flag is cleared so the check runs again at the next login.
                        if (Convert.ToString(result.Tables[0].Rows[0]["mobilebillingmods"]) == "no")
                        {
                            databaseNeedsUpdate = true;
                            Timesheets.Settings.DatabaseDependancyLevel = 1;
                            PELNELINGlobal.InfoMessage("ObraVex requires a database update for Billing Approval as described in the release notes for version " + Timesheets.Settings.ApplicationVersion + "\n\nYou will not be able to use the application until the update has been applied.");
                            checkedServerUpdates = false;
                        }
                        else
                        {
                            databaseNeedsUpdate = false;
                        }
                    }
                    // The setting is only ever turned on here, never turned off.
                    if (result.Tables.Count > 1 && result.Tables[1].Columns.Contains("loginonactivate") && Convert.ToString(result.Tables[1].Rows[0]["loginonactivate"]).ToLower() == "true")
                    {
                        Timesheets.Settings.ForceLoginOnActivate = true;
                    }
                    if (result.Tables.Count > 2 && result.Tables[2].Columns.Contains("commentlength"))
                    {
                        int commentLength = Convert.ToInt32(result.Tables[2].Rows[0]["commentlength"]);
                        // Lengths under 100 leave MBACommentLength unchanged. The batch itself
                        // gives 100 when the column is not found.
                        if(commentLength > 99)
                        {
                            Timesheets.Settings.MBACommentLength = commentLength;
                        }
                    }
                }
            }
        }
    }
}
