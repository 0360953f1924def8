// Stand-in for the web service's stored procedures: each tsp_... the client calls, written from its callers
// (what they pass, which columns they read back), over the tables of schema.sql.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Server
{
    public class Procedure
    {
        /// <summary>Parameter names in the order the callers pass them (used for literal arguments and the catalog).</summary>
        public string[] Parameters;
        public Func<Call, List<DataTable>> Run;

        public Procedure(string[] parameters, Func<Call, List<DataTable>> run)
        {
            Parameters = parameters;
            Run = run;
        }
    }

    /// <summary>One procedure call: its named values, the signed-in user and the database.</summary>
    public class Call
    {
        public string Name;
        public Procedure Procedure;
        public Dictionary<string, object> Values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        public SignedInUser User;
        public ServerDatabase Db;
        public int RowsAffected;

        public object this[string name] => Values.TryGetValue(name, out object value) ? value : null;
        public bool Has(string name) => Values.ContainsKey(name) && Values[name] != null;
        public int Int(string name, int otherwise = 0) => Has(name) && int.TryParse(Convert.ToString(this[name], CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out int v) ? v : (Has(name) && double.TryParse(Convert.ToString(this[name], CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out double d) ? (int)d : otherwise);
        public double Number(string name) => Has(name) ? Convert.ToDouble(this[name], CultureInfo.InvariantCulture) : 0;
        public string Text(string name) => Has(name) ? Convert.ToString(this[name], CultureInfo.InvariantCulture) : "";

        /// <summary>A date the client sent as "yyyy-MM-dd HH:mm:ss" (or another culture's time separator).</summary>
        public DateTime? Date(string name)
        {
            if (!Has(name)) return null;
            string text = Text(name);
            string[] formats = { "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH.mm.ss", "yyyy-MM-dd'T'HH:mm:ss", "yyyy-MM-dd" };
            if (DateTime.TryParseExact(text, formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date)) return date;
            return DateTime.Parse(text, CultureInfo.InvariantCulture);
        }
    }

    public static class Procedures
    {
        /// <summary>The maps web service's base address, handed to the app in the map Config reply.</summary>
        public static string MapsBaseAddress = "";

        public static DataTable Row(params (string Name, object Value)[] columns)
        {
            var table = new DataTable();
            foreach (var column in columns)
                table.Columns.Add(column.Name, column.Value == null || column.Value == DBNull.Value ? typeof(string) : column.Value.GetType());
            table.Rows.Add(columns.Select(c => c.Value ?? DBNull.Value).ToArray());
            return table;
        }

        private static List<DataTable> Tables(params DataTable[] tables) => tables.ToList();
        private static List<DataTable> Scalar(object value) => Tables(Row(("Value", value)));

        /// <summary>
        /// Recognises a procedure call: "proc ?@Name@?@Name@..." with the values in order, "exec proc",
        /// a bare procedure name, or "proc 'literal',0". Returns null for any other SQL.
        /// </summary>
        public static Call Parse(string sql, List<object> values, SignedInUser user, ServerDatabase db)
        {
            var call = new Call { User = user, Db = db };
            int mark = sql.IndexOf("?@", StringComparison.Ordinal);
            if (mark >= 0)
            {
                call.Name = Regex.Replace(sql.Substring(0, mark).Trim(), @"^exec(ute)?\s+", "", RegexOptions.IgnoreCase);
                int i = 0;
                foreach (Match parameter in Regex.Matches(sql.Substring(mark), @"\?@(\w+)@"))
                {
                    call.Values[parameter.Groups[1].Value] = i < values.Count ? values[i] : null;
                    i++;
                }
            }
            else
            {
                var match = Regex.Match(sql, @"^\s*(?:exec(?:ute)?\s+)?((?:tsp|ps)_\w+)\s*(.*?)\s*;?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                if (!match.Success) return null;
                call.Name = match.Groups[1].Value;
                var literals = Regex.Matches(match.Groups[2].Value, @"'((?:[^']|'')*)'|(-?\d+(?:\.\d+)?)|(NULL)", RegexOptions.IgnoreCase);
                if (All.TryGetValue(call.Name, out Procedure declared))
                    for (int i = 0; i < literals.Count && i < declared.Parameters.Length; i++)
                        call.Values[declared.Parameters[i]] = literals[i].Groups[1].Success ? literals[i].Groups[1].Value.Replace("''", "'")
                            : literals[i].Groups[2].Success ? (object)long.Parse(literals[i].Groups[2].Value, CultureInfo.InvariantCulture) : null;
            }
            if (!All.TryGetValue(call.Name, out call.Procedure))
                throw new InvalidOperationException("Could not find stored procedure '" + call.Name + "'.");
            return call;
        }

        /// <summary>
        /// The two T-SQL batches the client sends at sign-in (schema checks with IF/ELSE): answered from the
        /// catalog of this service. Returns null for any other SQL.
        /// </summary>
        public static List<DataTable> Batch(string sql, ServerDatabase db, SignedInUser user)
        {
            int staffID = user == null ? 0 : user.StaffID;
            if (sql.Contains("rdkeylen"))
            {
                db.Execute("UPDATE tblASTmastpref SET msp_default = '4,36,176,10,179,14,65,34' WHERE msp_id = 175 and msp_default not like '%,179,%'");
                db.Execute("INSERT OR IGNORE INTO tblASTmastpref (msp_id,msp_validation,msp_control_type,msp_required,msp_default,msp_entry_desc) VALUES (179,'<hide>','ULTRANUMERICEDITOR',0,'4','No. past T/S held locally (incl. client/job history)')");
                // The settings are the staff member's own where set (StaffID), else the firm's (StaffID 0); a staff
                // member's MobilePerDiemMods 'false' keeps the earlier expense forms for them.
                const string setting = "(select Setting from tblPersonalSettings where [Key] = ? and StaffID in (0, ?) order by StaffID desc limit 1)";
                return Tables(db.Query("SELECT 128 AS rdkeylen, " +
                    "(select count(*) from INFORMATION_SCHEMA.PARAMETERS where SPECIFIC_NAME = 'tsp_PELNELINMobileMap' AND PARAMETER_NAME = '@CallerID' AND EXISTS (select * from INFORMATION_SCHEMA.PARAMETERS where SPECIFIC_NAME = 'tsp_PELNELIN_EXP_ADD' AND PARAMETER_NAME = '@RouteID') " +
                    "AND ifnull(" + setting + ", 'true') = 'true') AS perdiemspmods, " +
                    "(select count(*) from INFORMATION_SCHEMA.COLUMNS where TABLE_NAME = 'tblExpensePerDiem' AND COLUMN_NAME = 'PerDiemId') AS perdiemdbmods, " +
                    "case when ifnull(" + setting + ", 'false') = 'true' then 1 else 0 end AS EnableMapModsForCanadianExpenses",
                    "MobilePerDiemMods", staffID, "MobileEnableMapModsForCanadianExpenses", staffID));
            }
            if (sql.Contains("mobilebillingmods"))
            {
                bool billing = All.ContainsKey("ps_sdlc_tblDraftBills_SELECT_BillsInProgress") && All.ContainsKey("tsp_PELNELINMobileBillApprove");
                return Tables(Row(("mobilebillingmods", billing ? "yes" : "no")),
                    db.Query("SELECT CASE WHEN IFNULL((SELECT Setting FROM tblPersonalSettings WHERE [Key]='MBAForceLoginOnActivate' and StaffID=0),'0') = '1' THEN 'true' ELSE 'false' END AS loginonactivate"),
                    Row(("commentlength", 255L)));
            }
            return null;
        }

        private static readonly string[] ExpenseColumns = { "Units", "ExpenseRate", "ExpenseID", "CountryID", "ProvinceID", "CurrencyID", "CurrencyAmount", "ExpenseCurrencyID",
            "ExpenseAmount", "ExpenseGross", "ExpenseTax1", "ExpenseTax2", "ExpenseNet", "HomeRate", "HomeAmount", "HomeGross", "HomeTax1", "HomeTax2", "HomeNet", "FunctionalRate",
            "FunctionalAmount", "GrossAmount", "Tax1", "Tax2", "NetAmount", "MarkupAmount", "RepaidAdjust", "WipAmount", "ExpenseWIP", "TaxType1", "TaxType2", "NetExpense",
            "FunctionalTaxPaid", "FunctionalRecapture", "Reference", "Supplier", "ReceiptFile", "GLCodeID", "ExpenseAnalysisItemID", "GL_Dimension1ID", "GL_Dimension2ID", "RouteID", "CalculatedUnits" };

        private static readonly string[] ExpenseAddParameters = new[] { "WIPID", "ClientID", "JobID", "ChargeAcID", "ChargeTypeID", "StageID", "PostedByStaffID", "StaffID", "Date", "TSDay",
            "PostingDate", "Detail", "RateType", "ParentWIPID", "StartDateTime", "WIPStatusID", "WIPRejectionID" }.Concat(ExpenseColumns.Take(34)).Concat(new[] { "Reference", "Supplier",
            "ReceiptFile", "GLCodeID", "ExpenseAnalysisItemID", "GL_Dimension1ID", "GL_Dimension2ID", "PerDiemIDList", "RouteID", "CalculatedUnits", "Submitted" }).Distinct().ToArray();

        public static readonly Dictionary<string, Procedure> All = new Dictionary<string, Procedure>(StringComparer.OrdinalIgnoreCase)
        {
            ["tsp_PELNELINLogonV2"] = new Procedure(new[] { "StaffRef", "WindowsUser", "UserDomainName", "ComputerName" }, c => Tables(Logon(c.Db, "s.StaffRef = ?", c.Text("StaffRef")))),
            ["tsp_PELNELINSystemDetails"] = new Procedure(new string[0], c => Tables(SystemDetails(c))),
            ["tsp_PELNELINBanner"] = new Procedure(new[] { "AppID", "AppStage", "UserID", "UsersAppVersion" }, Banner),
            ["tsp_PELNELINStaffDetails"] = new Procedure(new[] { "StaffID" }, c => Tables(StaffDetails(c.Db, c.Int("StaffID")))),
            ["tsp_PELNELINServerTimesheetSync"] = new Procedure(new[] { "TSStaffID", "LoginStaffID", "TimesheetID", "BypassUpdateableStatusCheck", "CurrentExpenseSubmitRequired", "ExpensesEnabled", "ShowStateColumns", "ReverseIandE", "LocalDBID" }, ServerTimesheetSync),
            ["tsp_PELNELINInsertTimeLine"] = new Procedure(new[] { "ClientID", "JobID", "ChargeAcID", "ChargeTypeID", "StageID", "Units", "ChargeControlID", "PostedByStaffID", "StaffID", "Date", "TSDay", "PostingDate", "Detail", "RateType", "Rate", "CostRate", "ParentWIPID", "Imported", "StartDateTime", "StateID", "CreatedByApplicationID" }, InsertTimeLine),
            ["tsp_PELNELINUpdateTimeLine"] = new Procedure(new[] { "WIPID", "WIPIDs", "ClientID", "JobID", "ChargeAcID", "ChargeTypeID", "StageID", "Units", "PostedByStaffID", "StaffID", "Date", "TSDay", "PostingDate", "Detail", "RateType", "Rate", "CostRate", "ParentWIPID", "StartDateTime", "StateID", "CreatedByApplicationID" }, UpdateTimeLine),
            ["tsp_PELNELINDeleteTimeLine"] = new Procedure(new[] { "WIPID" }, DeleteTimeLine),
            ["tsp_PELNELIN_EXP_ADD"] = new Procedure(ExpenseAddParameters, ExpenseAdd),
            ["tsp_PELNELIN_EXP_DELETE"] = new Procedure(new[] { "WIPID" }, DeleteTimeLine),
            ["tsp_PELNELINTimesheetDetails"] = new Procedure(new[] { "StaffID", "LoginStaffID", "StartDate", "EndDate", "ExpensesEnabled" }, TimesheetDetails),
            ["tsp_PELNELINExpenseApprovalStatus"] = new Procedure(new[] { "StaffID", "LoginStaffID" }, c => Tables(c.Db.Query(
                "select WIPID, Approved, Submitted, WIPStatusID, WIPLastStatusProcessedByID, WIPStatusAssignedToID, WIPRejectionID from tblWip where StaffID = ? and ChargeTypeID in (5,25)", c.Int("StaffID")))),
            ["tsp_PELNELINTimesheetApproval"] = new Procedure(new[] { "Action", "StaffID", "LoginStaffID", "PeriodStart", "PeriodEnd", "MinimumTime", "WIPList" }, TimesheetApproval),
            ["tsp_PELNELINPortfolioData"] = new Procedure(new[] { "StaffID", "ClientIDs", "JobIDs" }, PortfolioData),
            ["tsp_PELNELINTaskData"] = new Procedure(new[] { "StaffID", "JobID", "ChargeTypeID", "StageID" }, c => Tables(c.Db.Query(
                "select ChargeAcID as sa_no, Description as sa_desc from PELNELINChargeAccs where ChargeTypeID = ? and ifnull(Hide,0) = 0 " +
                "and (not exists (select * from PELNELINChargeAcJobType t where t.ChargeAcID = PELNELINChargeAccs.ChargeAcID) " +
                "or ChargeAcID in (select ChargeAcID from PELNELINChargeAcJobType where JobTypeID = (select job_TypeID from PELNELINJobs where job_JobID = ?))) order by Description",
                c.Int("ChargeTypeID", 4), c.Int("JobID")))),
            ["tsp_PELNELIN_EXP_RecallSubmit"] = new Procedure(new[] { "WIPID", "StaffID", "UserID" }, RecallSubmit),
            ["tsp_PELNELINTimesheetPeriods"] = new Procedure(new[] { "StaffID", "LoginStaffID" }, TimesheetPeriods),
            ["tsp_PELNELINPeriods"] = new Procedure(new[] { "StaffID", "StartDate", "EndDate" }, c => Tables(c.Db.Query(
                "select p.[Date] as PeriodEnd, ifnull((select datetime(max(q.[Date]), '+1 day') from tblTSCPeriods q where q.[Date] < p.[Date]), datetime(p.[Date], '-6 days')) as FirstDate " +
                "from tblTSCPeriods p where p.[Date] between ? and ? order by p.[Date]", c.Date("StartDate"), c.Date("EndDate")))),
            ["tsp_PELNELINGetPeriodMinimumTime"] = new Procedure(new[] { "StaffID", "currentDay", "DateSelected" }, PeriodMinimumTime),
            ["tsp_PELNELINLoadMasterData"] = new Procedure(new[] { "PELNELINTable", "StaffID", "Version" }, c => Tables(MasterData(c, c.Text("PELNELINTable"), c.Int("StaffID")))),
            ["tsp_PELNELINRefreshLocalData"] = new Procedure(new[] { "StaffID", "Office", "Option", "LoginStaffID" }, RefreshLocalData),
            ["tsp_PELNELINIdentityUtil"] = new Procedure(new[] { "Option", "Email" }, IdentityUtil),
            ["tsp_PELNELINValidateDetails"] = new Procedure(new[] { "StaffID", "TSStaffID", "PeriodStart", "PeriodEnd", "wiptrans" }, c => Tables(Row(("Errors", "")))),
            ["tsp_PELNELINUserDefinedExcelHeadersAndFooters"] = new Procedure(new[] { "Type", "StaffID", "LoginStaffID", "StartDate", "EndDate" }, c => Tables(new DataTable())),
            ["tsp_PELNELINTimesheetControl"] = new Procedure(new[] { "StaffID", "TSStaffID", "PeriodStart", "PeriodEnd", "TimesheetView" },
                c => Tables(Row(("LockdownActivated", 0L), ("LockdownDate", new DateTime(1900, 1, 1)), ("LockdownDisableGridEntry", 0L), ("LockdownTooltip", "")))),
            ["tsp_PELNELINExpenseUtil"] = new Procedure(new[] { "Function", "StaffID", "JobID", "LoginID", "ExpenseID", "Amount", "CountryID", "Version" }, ExpenseUtil),
            ["tsp_astexpenseutil"] = new Procedure(new[] { "function", "staffid", "jobid", "loginid", "version" }, c => Tables(GLCodes(c.Db, c.Int("jobid")))),
            ["tsp_PELNELINMobileMap"] = new Procedure(new[] { "option", "LoginStaffID", "RouteID", "Description", "DistanceInMetres", "RoundTrip", "CallerID", "StringParameter", "Default", "Home", "Office", "Favourite" }, MobileMap),
            ["tsp_PELNELINClientSearch"] = new Procedure(new[] { "StaffID", "TSStaffID", "UserWhere", "MaxRowsToReturn", "PreviousLastPagingColumn" },
                c => Search(c, "SearchName", "tblClient.SearchName", "select tblClient.ClientID as [tblClient.ClientID], tblClient.SearchName as SearchName, tblClient.ClientRef as ClientRef from tblClient where tblClient.ClientID <> 0 and tblClient.Suspended = 0")),
            ["tsp_PELNELINJobSearch"] = new Procedure(new[] { "StaffID", "TSStaffID", "UserWhere", "MaxRowsToReturn", "PreviousLastPagingColumn" },
                c => Search(c, "tblJob.Name", "tblJob.Name", "select tblJob.JobID as JobID, tblJob.Name as [tblJob.Name], tblJob.JobRef as JobRef, tblJob.ClientID as ClientID from tblJob join tblClient on tblClient.ClientID = tblJob.ClientID where tblJob.JobID <> 0 and tblJob.Suspended = 0")),
            ["tsp_PELNELINMobileBillApprove"] = new Procedure(new[] { "option", "LoginStaffID", "DraftBillID", "Stage", "NextStageForStaffID", "Detail", "LedgerID", "ClientID" }, MobileBillApprove),
            ["ps_sdlc_tblDraftBills_SELECT_BillsInProgress"] = new Procedure(new string[0], c => Tables(c.Db.Query("select * from tblDraftBills"))),
            ["tsp_PELNELIN_EXP_Approvers"] = new Procedure(new[] { "LoginStaffID", "StaffID", "ApproveLevel", "ExpenseStatusID", "Where", "WIPIDList" }, ExpenseApprovers),
            ["tsp_PELNELINReplace"] = new Procedure(new string[0], c => Tables(c.Db.Query("select * from tblReplace"))),
        };

        #region Sign-in and settings

        private static DataTable Logon(ServerDatabase db, string where, object value)
        {
            return db.Query("select s.StaffRef as PELNELINLogin, s.StaffID, s.[Password], s.PrivPostTime, s.PrivNoLimit, s.PrivApproveTime, s.PrivHideRate, s.PrivHideAmount, " +
                "d.Forename, d.Surname, d.LastApproved, d.TSCApplies as TSCapplies, s.WorkgroupID, s.ClientIDSelect, s.JobIDSelect, s.StaffIDSelect, s.ClientBasis, s.ClientPattern, " +
                "s.JobBasis, s.JobPattern, s.StaffBasis, s.StaffPattern, s.ClientView, s.JobView, s.HideTSToolbarButton, s.ShowSummaryGrid, s.CurrentUserPartnerID, " +
                "s.CurrentUserManagerID, s.CurrentUserSupervisorID, s.CurrentUserEntityID, s.PDFPreview, d.StartDate, d.LeaveDate, s.GreyOffline, s.SkipSyncPrompt, " +
                "s.PrivRemoteTS, s.AutoOpenOnline, s.ExitOnlineDflt, s.LastTS, s.DayFormat, s.PostDirectToJob, s.PrivPostExpense, s.PrivApproveExpense, " +
                "s.DisableNonChargeable, s.PrivEditUnitRate, s.PrivConfidential, s.PrivAllowNegativeTime, s.AllowQRCodeGeneration " +
                "from tblStaff s join PELNELINUserDetails d on d.StaffID = s.StaffID where " + where, value);
        }

        /// <summary>The firm's settings; a staff member's personal settings named after a column override it.</summary>
        private static DataTable SystemDetails(Call c)
        {
            DataTable system = c.Db.Query("select * from PELNELINSystem");
            if (c.User != null && system.Rows.Count == 1)
                foreach (DataRow setting in c.Db.Query("select [Key], Setting from tblPersonalSettings where StaffID = ?", c.User.StaffID).Rows)
                    if (system.Columns.Contains(Convert.ToString(setting["Key"])))
                    {
                        DataColumn column = system.Columns[Convert.ToString(setting["Key"])];
                        system.Rows[0][column] = Convert.ChangeType(setting["Setting"], column.DataType, CultureInfo.InvariantCulture);
                    }
            return system;
        }

        private static List<DataTable> Banner(Call c)
        {
            DataTable banner = c.Db.Query("select Status, Title, Message from tblBanner where AppID = ?", c.Text("AppID"));
            return Tables(banner.Rows.Count > 0 ? banner : Row(("Status", 0L), ("Title", ""), ("Message", "")));
        }

        private static DataTable StaffDetails(ServerDatabase db, int staffID)
        {
            return db.Query("select d.*, (select max(r.TimeSheetDate) from tblReadyToApprove r where r.StaffID = d.StaffID) as ReadyToApproveDate, s.MaxHours " +
                "from PELNELINUserDetails d join tblStaff s on s.StaffID = d.StaffID where d.StaffID = ?", staffID);
        }

        private static List<DataTable> IdentityUtil(Call c)
        {
            DataTable staff = c.Db.Query("select 0 as ErrorStatus, StaffRef from tblStaff where Email = ? collate nocase", c.Text("Email"));
            if (c.Text("Option") == "Get" && staff.Rows.Count == 1) return Tables(staff);
            return Tables(Row(("ErrorStatus", 1L), ("StaffRef", "")));
        }

        private static List<DataTable> RefreshLocalData(Call c)
        {
            if (c.Text("Option").ToLowerInvariant() == "empprefs")
                c.RowsAffected = c.Db.Execute("insert or ignore into tblEmpprefs (epp_emp_no, epp_off_no, epp_msp_id, epp_value, epp_label) select ?, ?, msp_id, msp_default, ' ' from tblASTmastpref",
                    c.Int("LoginStaffID"), c.Int("Office"));
            return Tables();
        }

        #endregion

        #region Master data

        /// <summary>
        /// Rows shaped like the device's table of the same name. Tables kept per staff member are filtered by
        /// StaffID; the time and expense tables are made from the posted WIP.
        /// </summary>
        private static DataTable MasterData(Call c, string table, int staffID)
        {
            ServerDatabase db = c.Db;
            switch (table.ToLowerInvariant())
            {
                case "astptochargeaccs": return db.Query("select ChargeAcID, IsPTO from PELNELINChargeAccs where IsPTO = 1");
                case "astsftchargeaccs": return db.Query("select ChargeAcID, 0 as SFT from PELNELINChargeAccs where 0");
                case "logindata": return Logon(db, "s.StaffID = ?", staffID);
                case "pelnelinsystem": return SystemDetails(c);
                case "pelnelinuserdetails":
                case "pelnelinuserrates": return db.Query("select * from " + table + " where StaffID = ?", staffID);
                case "pelnelinauthority": return db.Query("select a.* from PELNELINAuthority a join tblStaff s on s.StaffRef = a.StaffRef where s.StaffID = ?", staffID);
                case "pelnelinloginrestrictions": return db.Query("select * from PELNELINLoginRestrictions where LoginStaffID = ?", staffID);
                case "mastpref": return db.Query("select * from tblASTmastpref");
                case "mastopts": return db.Query("select * from tblASTmastopts");
                case "empprefs": return db.Query("select * from tblEmpprefs where epp_emp_no = ?", staffID);
                case "pelnelinexpensesstatuses": return db.Query("select ExpenseStatusID, Status, Description, Submitted, WIPApproved, ClaimApproved, Rejection from tblExpensesStatuses");
                case "pelnelinjobhistory":
                    return db.Query("select distinct w.StaffID as jh_StaffID, j.job_OfficeID as jh_OfficeID, w.JobID as jh_JobID, 'T' as jh_Type, 0 as jh_UseJSR " +
                        "from tblWip w join PELNELINJobs j on j.job_JobID = w.JobID where w.StaffID = ?", staffID);
                case "pelnelinclienthistory":
                    return db.Query("select distinct w.StaffID as ch_StaffID, c.cl_OfficeID as ch_OfficeID, w.ClientID as ch_ClientID, 'T' as ch_Type " +
                        "from tblWip w join PELNELINClients c on c.cl_ClientID = w.ClientID where w.StaffID = ?", staffID);
                case "pelnelintimetrans": return TimeTrans(db, "w.StaffID = ?", staffID);
                case "astwipexpenses": return db.Query("select e.* from tblWIPExpenses e join tblWip w on w.WIPID = e.WIPID where w.StaffID = ?", staffID);
                case "astwipexpenseperdiem": return db.Query("select p.* from tblWIPExpensePerDiem p join tblWip w on w.WIPID = p.WIPID where w.StaffID = ?", staffID);
                case "pelnelintimesheetnote": return db.Query("select StaffID, [Date], Notes, 0 as ModifiedOffline from tblPELNELINTimesheetNote where StaffID = ?", staffID);
            }
            if (Convert.ToInt32(db.Scalar("select count(*) from sqlite_master where type = 'table' and name = ? collate nocase", table)) != 1)
                throw new InvalidOperationException("Unknown master data table " + table);
            return db.Query("select * from [" + table + "]");
        }

        /// <summary>Posted WIP as rows of the device's PELNELINTimeTrans.</summary>
        public static DataTable TimeTrans(ServerDatabase db, string where, params object[] values)
        {
            return db.Query("select w.WIPID as tt_WIPID, w.StaffID as tt_StaffID, w.[Date] as tt_Date, w.TSDay as tt_TSDay, w.ClientID as tt_ClientID, w.JobID as tt_JobID, " +
                "w.ChargeAcID as tt_ChargeAcID, w.StageID as tt_StageID, w.Rate as tt_Rate, w.Units as tt_Units, w.Amount as tt_Amount, w.NonChargeable as tt_NonChargeable, " +
                "w.Detail as tt_Detail, w.RateType as tt_RateType, w.Approved as tt_Approved, w.ChargeTypeID as tt_ChargeTypeID, " +
                "0 as tt_Status, 0 as tt_CreatedOffline, 0 as tt_ModifiedOffline, " +
                "w.ParentWIPID as tt_ParentWIPID, w.PostingDate as tt_PostingDate, w.StateID as tt_StateID, w.CCImportID as tt_CCImportID, w.Submitted as tt_Submitted, " +
                "w.SubmittedByID as tt_SubmittedByID, w.StartDateTime as tt_StartDateTime, w.WIPStatusID as tt_WIPStatusID, w.WIPLastStatusProcessedByID as tt_WIPLastStatusProcessedByID, " +
                "w.WIPStatusAssignedToID as tt_WIPStatusAssignedToID, w.WIPRejectionID as tt_WIPRejectionID, '' as tt_ErrorMessage " +
                "from tblWip w where " + where + " order by w.TSDay, w.WIPID", values);
        }

        private static List<DataTable> ExpenseUtil(Call c)
        {
            switch (c.Text("Function"))
            {
                case "GetCountryCurrencies":
                    return Tables(c.Db.Query("select cc.CountryID, c.CurrencyID, c.CurrencyName, c.CurrencySymbol, c.FloatingRate, c.DecimalPlaces, cc.Hide " +
                        "from PELNELINCountryCurrencies cc join PELNELINCurrency c on c.CurrencyID = cc.CurrencyID where cc.CountryID = ? order by c.CurrencyID", c.Int("CountryID")));
                case "ExpensesForJob":
                case "CCExpensesForJob":
                    return Tables(c.Db.Query("select * from PELNELINExpenses where ifnull(Hide,0) = 0 order by ExpenseDesc"));
                case "CurrentClaimPeriod":
                    // No claim periods are kept: the claim has no fixed dates.
                    return Tables(Row(("PeriodStart", null), ("PeriodEnd", null)));
                case "GetReceiptRequired":
                    object required = c.Db.Scalar("select case when (select ExpenseReceiptsAlwaysRequired from PELNELINSystem) = 1 then 1 " +
                        "when ExpenseReceiptsThreshold is not null and ? >= ExpenseReceiptsThreshold then 1 else 0 end from PELNELINExpenses where ExpenseID = ?",
                        c.Number("Amount"), c.Int("ExpenseID"));
                    return Scalar(required ?? 0L);
            }
            throw new InvalidOperationException("Unknown function " + c.Text("Function"));
        }

        private static DataTable GLCodes(ServerDatabase db, int jobID)
        {
            if (jobID == 0)
                return db.Query("select GLCodeID, Description, Code, IsChargeableExp, IsNonChargeableExp from ASTGLCodes where IsNonChargeableExp = 1 and NominalID = 0 order by Description");
            return db.Query("select GLCodeID, Description, Code, IsChargeableExp, IsNonChargeableExp from ASTGLCodes gl1 where exists (select * from PELNELINJobs where job_JobID = ? and " +
                "((gl1.IsChargeableExp = 1 and job_NonChargeable = 0 and gl1.NominalID > 0 and gl1.NominalID = job_ContNominalID) or " +
                "(gl1.IsNonChargeableExp = 1 and job_NonChargeable = 1 and (gl1.NominalID = 0 or gl1.NominalID = job_ContNominalID)))) order by Description", jobID);
        }

        /// <summary>Paged search: the first call (MaxRowsToReturn -1) gets the paging settings. UserWhere is the client's filter text.</summary>
        private static List<DataTable> Search(Call c, string pagingColumn, string pagingExpression, string select)
        {
            int maxRows = c.Int("MaxRowsToReturn", -1);
            if (maxRows < 0) return Tables(Row(("PagingCount", 50L), ("PagingColumn", pagingColumn)));
            string userWhere = c.Text("UserWhere");
            if (userWhere.Contains(';')) throw new InvalidOperationException("Invalid search filter.");
            string sql = select + (userWhere.Trim().Length > 0 ? " and (" + userWhere + ")" : "") + " and " + pagingExpression + " > ? order by " + pagingExpression + " limit ?";
            return Tables(c.Db.Query(sql, c.Text("PreviousLastPagingColumn"), maxRows));
        }

        private static List<DataTable> ExpenseApprovers(Call c)
        {
            string where = c.Text("Where");
            if (where.Contains(';')) throw new InvalidOperationException("Invalid filter.");
            return Tables(c.Db.Query("select * from (select s.StaffID, s.StaffRef, d.Forename, d.Surname from tblStaff s join PELNELINUserDetails d on d.StaffID = s.StaffID " +
                "where s.PrivApproveExpense = 1 and s.StaffID <> ?)" + (where.Trim().Length > 0 ? " where " + where : "") + " order by Surname, Forename", c.Int("StaffID")));
        }

        private static List<DataTable> MobileBillApprove(Call c)
        {
            if (c.Text("option") == "BillsToApprove")
                return Tables(c.Db.Query("select * from tblDraftBills where StaffID = ?", c.Int("LoginStaffID")), Row(("ReturnCode", 0L), ("Message", "")));
            return Tables(Row(("ReturnCode", 0L), ("Message", "OK")));
        }

        #endregion

        #region Time

        private static int TimesheetID(DateTime periodEnd, int staffID) => (periodEnd.Year % 100) * 10000000 + periodEnd.DayOfYear * 10000 + staffID;

        /// <summary>
        /// The timesheet user's entries for the device: time dated in the range and, with expenses on, expenses
        /// dated in the range or not yet approved (table 0, as PELNELINTimeTrans), and their expense rows
        /// (table 1, as ASTWIPExpenses).
        /// </summary>
        private static List<DataTable> TimesheetDetails(Call c)
        {
            DateTime from = (c.Date("StartDate") ?? DateTime.Today).Date, to = (c.Date("EndDate") ?? DateTime.Today).Date.AddDays(1).AddSeconds(-1);
            bool expenses = c.Int("ExpensesEnabled") != 0;
            const string entries = "w.StaffID = ? and ((w.ChargeTypeID in (4,24) and w.[Date] between ? and ?) or (? = 1 and w.ChargeTypeID in (5,25) and (w.[Date] between ? and ? or w.Approved = 0)))";
            object[] values = { c.Int("StaffID"), from, to, expenses ? 1 : 0, from, to };
            DataTable time = TimeTrans(c.Db, entries, values);
            if (!expenses) return Tables(time);
            return Tables(time, c.Db.Query("select e.* from tblWIPExpenses e join tblWip w on w.WIPID = e.WIPID where " + entries, values));
        }

        /// <summary>
        /// submit / recall: the timesheet user's period waits for approval, or no longer; approve (an approver):
        /// the period's time is approved and becomes the last approved period; approveNonTSC (an approver): the
        /// entries listed, one a line, the WIPID last. Errors is "" when done.
        /// </summary>
        private static List<DataTable> TimesheetApproval(Call c)
        {
            int staffID = c.Int("StaffID"), loginStaffID = c.Int("LoginStaffID");
            DateTime periodEnd = (c.Date("PeriodEnd") ?? DateTime.Today).Date, periodStart = (c.Date("PeriodStart") ?? periodEnd).Date;
            object lastApprovedValue = c.Db.Scalar("select LastApproved from PELNELINUserDetails where StaffID = ?", staffID);
            DateTime lastApproved = lastApprovedValue is DateTime d ? d : DateTime.MinValue;
            bool approver = Convert.ToInt32(c.Db.Scalar("select count(*) from tblStaff where StaffID = ? and PrivApproveTime > 0", loginStaffID) ?? 0L) > 0;
            bool expenseApprover = Convert.ToInt32(c.Db.Scalar("select count(*) from tblStaff where StaffID = ? and PrivApproveExpense > 0", loginStaffID) ?? 0L) > 0;
            const string periodTime = " where StaffID = ? and ChargeTypeID in (4,24) and [Date] between ? and ?";
            object[] period = { staffID, periodStart, periodEnd.AddDays(1).AddSeconds(-1) };
            string errors = "";
            switch (c.Text("Action"))
            {
                case "submit":
                    if (periodEnd <= lastApproved) errors = "The timesheet has already been approved.";
                    else
                    {
                        c.Db.Execute("insert or ignore into tblReadyToApprove (StaffID, TimeSheetDate) values (?,?)", staffID, periodEnd);
                        c.Db.Execute("update tblWip set Submitted = 1, SubmittedByID = ?" + periodTime, new object[] { loginStaffID }.Concat(period).ToArray());
                    }
                    break;
                case "recall":
                    if (periodEnd <= lastApproved) errors = "The timesheet has already been approved.";
                    else if (c.Db.Execute("delete from tblReadyToApprove where StaffID = ? and TimeSheetDate = ?", staffID, periodEnd) == 0) errors = "The timesheet has not been submitted.";
                    else c.Db.Execute("update tblWip set Submitted = 0, SubmittedByID = 0" + periodTime, period);
                    break;
                case "approve":
                    if (!approver) errors = "You are not allowed to approve timesheets.";
                    else if (periodEnd <= lastApproved) errors = "The timesheet has already been approved.";
                    else
                    {
                        c.Db.Execute("update tblWip set Approved = 1, Submitted = 1" + periodTime, period);
                        c.Db.Execute("delete from tblReadyToApprove where StaffID = ? and TimeSheetDate <= ?", staffID, periodEnd);
                        c.Db.Execute("update PELNELINUserDetails set LastApproved = ? where StaffID = ?", periodEnd, staffID);
                    }
                    break;
                case "approveNonTSC":
                    if (!approver && !expenseApprover) errors = "You are not allowed to approve entries.";
                    else
                        foreach (string line in c.Text("WIPList").Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            string wipID = line.Split(';').LastOrDefault(field => field.Trim().Length > 0);
                            if (!long.TryParse(wipID, out long id)) continue;
                            c.Db.Execute("update tblWip set Approved = 1, WIPLastStatusProcessedByID = ? where WIPID = ?", loginStaffID, id);
                            c.Db.Execute("update tblWIPExpenses set ApprovedBy = ?, ExpenseStatusID = 3 where WIPID = ?", loginStaffID, id);
                        }
                    break;
                default:
                    errors = "Unknown action " + c.Text("Action");
                    break;
            }
            return Tables(Row(("Errors", errors)));
        }

        /// <summary>Clients (table 0) and jobs (table 1) to add: "SINGLE" jobs means the clients with all their jobs, else the jobs with their clients.</summary>
        private static List<DataTable> PortfolioData(Call c)
        {
            string Ids(string name) => string.Join(",", c.Text(name).Split(',').Select(id => long.TryParse(id.Trim(), out long v) ? v.ToString(CultureInfo.InvariantCulture) : null).Where(id => id != null).DefaultIfEmpty("-1"));
            if (c.Text("JobIDs") == "SINGLE")
                return Tables(c.Db.Query("select * from PELNELINClients where cl_ClientID in (" + Ids("ClientIDs") + ")"),
                    c.Db.Query("select * from PELNELINJobs where job_ClientID in (" + Ids("ClientIDs") + ")"));
            return Tables(c.Db.Query("select * from PELNELINClients where cl_ClientID in (select job_ClientID from PELNELINJobs where job_JobID in (" + Ids("JobIDs") + "))"),
                c.Db.Query("select * from PELNELINJobs where job_JobID in (" + Ids("JobIDs") + ")"));
        }

        /// <summary>The staff member's charge-out rate (by rate type 1-6) and cost rate on a day.</summary>
        private static (double Rate, double CostRate) Rates(ServerDatabase db, int staffID, DateTime day, int rateType)
        {
            if (rateType < 1 || rateType > 6) rateType = 1;
            DataTable rates = db.Query("select Rate" + rateType + " as Rate, CostRate from PELNELINUserRates where StaffID = ? and RateDate <= ? order by RateDate desc limit 1", staffID, day);
            if (rates.Rows.Count == 0) return (0, 0);
            return (rates.Rows[0]["Rate"] == DBNull.Value ? 0 : Convert.ToDouble(rates.Rows[0]["Rate"]), rates.Rows[0]["CostRate"] == DBNull.Value ? 0 : Convert.ToDouble(rates.Rows[0]["CostRate"]));
        }

        private static object[] WipValues(Call c)
        {
            DateTime day = c.Date("TSDay") ?? c.Date("Date") ?? DateTime.Today;
            var (rate, costRate) = Rates(c.Db, c.Int("StaffID"), day, c.Int("RateType", 1));
            if (c.Has("Rate")) rate = c.Number("Rate");
            if (c.Has("CostRate")) costRate = c.Number("CostRate");
            int nonChargeable = Convert.ToInt32(c.Db.Scalar("select job_NonChargeable from PELNELINJobs where job_JobID = ?", c.Int("JobID")) ?? 0L);
            return new object[] { c.Int("StaffID"), c.Int("ClientID"), c.Int("JobID"), c.Int("ChargeAcID"), c.Int("ChargeTypeID", 4), c.Int("StageID"),
                c.Date("Date"), c.Date("TSDay"), c.Date("PostingDate") ?? DateTime.Now, c.Number("Units"), rate, costRate, Math.Round(c.Number("Units") * rate, 2), nonChargeable,
                c.Text("Detail"), c.Int("RateType", 1), c.Int("ParentWIPID"), c.Date("StartDateTime"), c.Int("StateID"), c.Int("PostedByStaffID"), c.Int("CreatedByApplicationID") };
        }

        private const string WipColumns = "StaffID, ClientID, JobID, ChargeAcID, ChargeTypeID, StageID, [Date], TSDay, PostingDate, Units, Rate, CostRate, Amount, NonChargeable, Detail, RateType, ParentWIPID, StartDateTime, StateID, PostedByStaffID, CreatedByApplicationID";

        /// <summary>Posts a time line; the scalar reply is the new WIPID.</summary>
        private static List<DataTable> InsertTimeLine(Call c)
        {
            object[] values = WipValues(c).Concat(new object[] { c.Int("ChargeControlID"), c.Int("Imported") }).ToArray();
            return Scalar(c.Db.Scalar("insert into tblWip (" + WipColumns + ", ChargeControlID, Imported) values (?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?) returning WIPID", values));
        }

        /// <summary>
        /// Adds an expense (WIPID 0: a new WIP line and its expense row) or replaces one (its WIPID), with its
        /// per diem choices. The scalar reply is the WIPID, or the reason it was refused.
        /// </summary>
        private static List<DataTable> ExpenseAdd(Call c)
        {
            long wipID = c.Int("WIPID");
            if (wipID > 0)
            {
                string refused = Updateable(c.Db, (int)wipID);
                if (refused != null) return Scalar(refused);
            }
            object[] wip = { c.Int("StaffID"), c.Int("ClientID"), c.Int("JobID"), c.Int("ChargeAcID"), c.Int("ChargeTypeID", 5), c.Int("StageID"), c.Date("Date"), c.Date("TSDay") ?? c.Date("Date"),
                c.Date("PostingDate") ?? DateTime.Now, c.Number("Units"), c.Number("ExpenseRate"), 0.0, c.Number("WipAmount"), 0, c.Text("Detail"), c.Int("RateType", 1), c.Int("ParentWIPID"),
                c.Date("StartDateTime"), 0, c.Int("PostedByStaffID"), 4 };
            if (wipID > 0)
            {
                string assignments = string.Join(", ", WipColumns.Split(',').Select(column => column.Trim() + " = ?"));
                c.Db.Execute("update tblWip set " + assignments + ", WIPStatusID = ?, WIPRejectionID = ? where WIPID = ?", wip.Concat(new object[] { c.Int("WIPStatusID"), c.Int("WIPRejectionID"), wipID }).ToArray());
                c.Db.Execute("update tblWip set Submitted = ifnull((select Submitted from tblExpensesStatuses where ExpenseStatusID = ?), 0) where WIPID = ?", c.Int("WIPStatusID"), wipID);
            }
            else
            {
                wipID = Convert.ToInt64(c.Db.Scalar("insert into tblWip (" + WipColumns + ", WIPStatusID, WIPRejectionID) values (?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?) returning WIPID",
                    wip.Concat(new object[] { c.Int("WIPStatusID"), c.Int("WIPRejectionID") }).ToArray()));
                c.Db.Execute("update tblWip set Submitted = ifnull((select Submitted from tblExpensesStatuses where ExpenseStatusID = ?), 0) where WIPID = ?", c.Int("WIPStatusID"), wipID);
            }
            if (c.Has("Submitted")) c.Db.Execute("update tblWip set Submitted = ? where WIPID = ?", c.Int("Submitted"), wipID);
            c.Db.Execute("delete from tblWIPExpenses where WIPID = ?", wipID);
            c.Db.Execute("insert into tblWIPExpenses (WIPID, ExpenseStatusID, " + string.Join(", ", ExpenseColumns.Select(column => "[" + column + "]")) + ") values (?,?," +
                string.Join(",", ExpenseColumns.Select(column => "?")) + ")",
                new object[] { wipID, c.Int("WIPStatusID") }.Concat(ExpenseColumns.Select(column => column == "ReceiptFile" ? System.IO.Path.GetFileName(c.Text(column)) : c[column])).ToArray());
            c.Db.Execute("delete from tblWIPExpensePerDiem where WIPID = ?", wipID);
            foreach (string perDiemID in c.Text("PerDiemIDList").Split(',', StringSplitOptions.RemoveEmptyEntries))
                c.Db.Execute("insert or ignore into tblWIPExpensePerDiem (WIPID, PerDiemID) values (?,?)", wipID, int.Parse(perDiemID.Trim(), CultureInfo.InvariantCulture));
            return Scalar(wipID);
        }

        private static string Updateable(ServerDatabase db, int wipID)
        {
            DataTable wip = db.Query("select Approved from tblWip where WIPID = ?", wipID);
            if (wip.Rows.Count == 0) return "The entry no longer exists on the server.";
            if (Convert.ToInt32(wip.Rows[0]["Approved"]) == 1) return "The entry has been approved and cannot be changed.";
            return null;
        }

        /// <summary>Changes a time line; the scalar reply is "OK" or the reason it was refused.</summary>
        private static List<DataTable> UpdateTimeLine(Call c)
        {
            string refused = Updateable(c.Db, c.Int("WIPID"));
            if (refused != null) return Scalar(refused);
            string assignments = string.Join(", ", WipColumns.Split(',').Select(column => column.Trim() + " = ?"));
            c.Db.Execute("update tblWip set " + assignments + " where WIPID = ?", WipValues(c).Concat(new object[] { c.Int("WIPID") }).ToArray());
            return Scalar("OK");
        }

        private static List<DataTable> DeleteTimeLine(Call c)
        {
            int wipID = c.Int("WIPID");
            string refused = Updateable(c.Db, wipID);
            if (refused != null && c.Db.Scalar("select WIPID from tblWip where WIPID = ?", wipID) != null) return Scalar(refused);
            c.Db.Execute("delete from tblWIPExpensePerDiem where WIPID = ?", wipID);
            c.Db.Execute("delete from tblWIPExpenses where WIPID = ?", wipID);
            c.Db.Execute("delete from tblWip where WIPID = ?", wipID);
            return Scalar("OK");
        }

        /// <summary>Takes a submitted expense back to draft; an empty reply means it was recalled.</summary>
        private static List<DataTable> RecallSubmit(Call c)
        {
            int wipID = c.Int("WIPID");
            string refused = Updateable(c.Db, wipID);
            if (refused != null) return Scalar(refused);
            c.Db.Execute("update tblWip set Submitted = 0, SubmittedByID = 0, WIPStatusID = 0 where WIPID = ?", wipID);
            c.Db.Execute("update tblWIPExpenses set ExpenseStatusID = 1 where WIPID = ?", wipID);
            return Scalar("");
        }

        /// <summary>Weekly periods from four weeks before the last approved one to the system's advance periods ahead (no local database).</summary>
        private static List<DataTable> TimesheetPeriods(Call c)
        {
            int staffID = c.Int("StaffID");
            DataTable details = StaffDetails(c.Db, staffID);
            DataTable system = c.Db.Query("select PeriodDay, AdvancePeriod from PELNELINSystem");
            int advance = system.Rows.Count > 0 ? Convert.ToInt32(system.Rows[0]["AdvancePeriod"]) : 4;
            DateTime lastApproved = details.Rows.Count > 0 && details.Rows[0]["LastApproved"] != DBNull.Value ? (DateTime)details.Rows[0]["LastApproved"] : DateTime.Today.AddDays(-14);
            var periods = new DataTable();
            periods.Columns.Add("TimesheetID", typeof(long));
            periods.Columns.Add("PeriodStart", typeof(DateTime));
            periods.Columns.Add("PeriodEnd", typeof(DateTime));
            DateTime end = lastApproved.Date.AddDays(-28);
            while (end.DayOfWeek != DayOfWeek.Sunday) end = end.AddDays(1);
            for (; end <= DateTime.Today.AddDays(7 * advance); end = end.AddDays(7))
            {
                int id = TimesheetID(end, staffID);
                periods.Rows.Add((long)id, end.AddDays(-6), end);
                c.Db.Execute("insert or ignore into tblPELNELINTimesheet (tsh_unique_ref, tsh_emp_no, tsh_period_no, tsh_period_start, tsh_period_end, tsh_status, tsh_minimum_time, tsh_entered_time) values (?,?,?,?,?,?,?,?)",
                    id, staffID, 2, end.AddDays(-6), end, end <= lastApproved ? 3 : 0, 0.0, 0.0);
            }
            return Tables(periods);
        }

        /// <summary>
        /// One row, a column per day from currentDay to DateSelected (both included), with the time the staff member is
        /// expected to work that day: their daily hours on weekdays within their employment, none at weekends
        /// or on their jurisdiction's public holidays.
        /// </summary>
        private static List<DataTable> PeriodMinimumTime(Call c)
        {
            int staffID = c.Int("StaffID");
            DataTable staff = c.Db.Query("select s.DailyHours, d.StartDate, d.LeaveDate, d.JurisdictionID from tblStaff s join PELNELINUserDetails d on d.StaffID = s.StaffID where s.StaffID = ?", staffID);
            var table = new DataTable();
            var row = new List<object>();
            DateTime from = (c.Date("currentDay") ?? DateTime.Today).Date, to = (c.Date("DateSelected") ?? from.AddDays(6)).Date;
            for (DateTime day = from; day <= to; day = day.AddDays(1))
            {
                double hours = 0;
                if (staff.Rows.Count == 1 && day.DayOfWeek != DayOfWeek.Saturday && day.DayOfWeek != DayOfWeek.Sunday
                    && !(staff.Rows[0]["StartDate"] is DateTime start && day < start.Date) && !(staff.Rows[0]["LeaveDate"] is DateTime leave && day > leave.Date)
                    && c.Db.Scalar("select PublicHolidayID from PELNELINPublicHolidays where JurisdictionID = ? and HolidayDate = ?", staff.Rows[0]["JurisdictionID"], day) == null)
                    hours = Convert.ToDouble(staff.Rows[0]["DailyHours"]);
                table.Columns.Add("Day" + (table.Columns.Count + 1), typeof(double));
                row.Add(hours);
            }
            table.Rows.Add(row.ToArray());
            return Tables(table);
        }

        /// <summary>
        /// No-local-database sync: the device's changed rows in tblPELNELINTimeTrans (its LocalDBID) are posted
        /// to, changed in or deleted from the WIP, and the mirror rows are marked in step.
        /// </summary>
        private static List<DataTable> ServerTimesheetSync(Call c)
        {
            int localDBID = c.Int("LocalDBID"), staffID = c.Int("TSStaffID"), updated = 0;
            foreach (DataRow row in c.Db.Query("select * from tblPELNELINTimeTrans where tt_LocalDBID = ? and tt_StaffID = ? and tt_ModifiedOffline <> 0", localDBID, staffID).Rows)
            {
                long wipID = Convert.ToInt64(row["tt_WIPID"]);
                object[] values = { row["tt_StaffID"], row["tt_ClientID"], row["tt_JobID"], row["tt_ChargeAcID"], row["tt_ChargeTypeID"], row["tt_StageID"], row["tt_Date"], row["tt_TSDay"],
                    row["tt_PostingDate"], row["tt_Units"], row["tt_Rate"], 0.0, row["tt_Amount"], row["tt_NonChargeable"], row["tt_Detail"], row["tt_RateType"], row["tt_ParentWIPID"],
                    row["tt_StartDateTime"], row["tt_StateID"], c.Int("LoginStaffID"), 4 };
                if (Convert.ToInt32(row["tt_Status"]) == 20)
                {
                    if (wipID > 0 && Updateable(c.Db, (int)wipID) == null) c.Db.Execute("delete from tblWip where WIPID = ?", wipID);
                    c.Db.Execute("delete from tblPELNELINTimeTrans where tt_LocalDBID = ? and tt_WIPID = ?", localDBID, wipID);
                }
                else if (wipID <= 0 || Convert.ToInt32(row["tt_CreatedOffline"]) > 0)
                {
                    object newID = c.Db.Scalar("insert into tblWip (" + WipColumns + ") values (?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?) returning WIPID", values);
                    c.Db.Execute("update tblPELNELINTimeTrans set tt_WIPID = ?, tt_CreatedOffline = 0, tt_ModifiedOffline = 0 where tt_LocalDBID = ? and tt_WIPID = ?", newID, localDBID, wipID);
                }
                else if (Updateable(c.Db, (int)wipID) == null)
                {
                    string assignments = string.Join(", ", WipColumns.Split(',').Select(column => column.Trim() + " = ?"));
                    c.Db.Execute("update tblWip set " + assignments + " where WIPID = ?", values.Concat(new object[] { wipID }).ToArray());
                    c.Db.Execute("update tblPELNELINTimeTrans set tt_ModifiedOffline = 0 where tt_LocalDBID = ? and tt_WIPID = ?", localDBID, wipID);
                }
                updated++;
            }
            DataTable timesheet = c.Db.Query("select tsh_period_start, tsh_period_end from tblPELNELINTimesheet where tsh_unique_ref = ?", c.Int("TimesheetID"));
            DataTable details = StaffDetails(c.Db, staffID);
            return Tables(Row(("NewExpenseWIPIDList", ""), ("UpdateableCheckError", ""), ("RecordsUpdated", (long)updated),
                ("PeriodStart", timesheet.Rows.Count > 0 ? timesheet.Rows[0][0] : DBNull.Value), ("PeriodEnd", timesheet.Rows.Count > 0 ? timesheet.Rows[0][1] : DBNull.Value),
                ("LastApproved", details.Rows.Count > 0 ? details.Rows[0]["LastApproved"] : DBNull.Value)));
        }

        #endregion

        #region Maps

        private static List<DataTable> MobileMap(Call c)
        {
            int staffID = c.Int("LoginStaffID");
            switch (c.Text("option"))
            {
                case "Config":
                    DataTable config = c.Db.Query("select APIKey, LocationCount, AutocompleteCount, Metric, ? as APIBaseURL from tblMapConfig", MapsBaseAddress);
                    return Tables(config, c.Db.Query("select CountryCode from tblMapCountries"));
                case "GetRoute":
                    return Tables(c.Db.Query("select RouteID, Description, DistanceInMetres, RoundTrip from tblMapRoutes where RouteID = ? and StaffID = ?", c.Int("RouteID"), staffID),
                        c.Db.Query("select a.Address from tblMapRouteAddresses a join tblMapRoutes r on r.RouteID = a.RouteID where a.RouteID = ? and r.StaffID = ? order by a.Seq", c.Int("RouteID"), staffID));
                case "SaveRoute":
                    {
                        // The stops come as "~address~^^" one after another.
                        string[] addresses = Regex.Matches(c.Text("StringParameter"), @"~(.*?)~\^\^").Select(m => m.Groups[1].Value).ToArray();
                        long routeID = c.Int("RouteID");
                        if (routeID > 0 && c.Db.Scalar("select RouteID from tblMapRoutes where RouteID = ? and StaffID = ?", routeID, staffID) != null)
                            c.Db.Execute("update tblMapRoutes set Description = ?, DistanceInMetres = ?, RoundTrip = ?, CallerID = ? where RouteID = ?",
                                c.Text("Description"), c.Int("DistanceInMetres"), c.Int("RoundTrip"), c.Int("CallerID"), routeID);
                        else
                            routeID = Convert.ToInt64(c.Db.Scalar("insert into tblMapRoutes (StaffID, Description, DistanceInMetres, RoundTrip, CallerID) values (?,?,?,?,?) returning RouteID",
                                staffID, c.Text("Description"), c.Int("DistanceInMetres"), c.Int("RoundTrip"), c.Int("CallerID")));
                        c.Db.Execute("delete from tblMapRouteAddresses where RouteID = ?", routeID);
                        for (int i = 0; i < addresses.Length; i++)
                            c.Db.Execute("insert into tblMapRouteAddresses (RouteID, Seq, Address) values (?,?,?)", routeID, i + 1, addresses[i]);
                        return Scalar(routeID);
                    }
                case "GetLocation":
                    {
                        const string columns = "select LocationID, Address, Description, Home, Office, [Default], Favourite from tblMapLocations where StaffID = ?";
                        if (c.Int("Default") == 1) return Tables(c.Db.Query(columns + " and [Default] = 1", staffID));
                        if (c.Text("StringParameter").Length > 0) return Tables(c.Db.Query(columns + " and Address = ?", staffID, c.Text("StringParameter")));
                        return Tables(c.Db.Query(columns + " order by Description, Address", staffID));
                    }
                case "SaveLocation":
                    {
                        if (c.Int("Default") == 1) c.Db.Execute("update tblMapLocations set [Default] = 0 where StaffID = ?", staffID);
                        object locationID = c.Db.Scalar("select LocationID from tblMapLocations where StaffID = ? and Address = ?", staffID, c.Text("StringParameter"));
                        if (locationID != null)
                            c.Db.Execute("update tblMapLocations set Description = ?, Home = ?, Office = ?, [Default] = ?, Favourite = ? where LocationID = ?",
                                c.Text("Description"), c.Int("Home"), c.Int("Office"), c.Int("Default"), c.Int("Favourite"), locationID);
                        else
                            locationID = c.Db.Scalar("insert into tblMapLocations (StaffID, Address, Description, Home, Office, [Default], Favourite) values (?,?,?,?,?,?,?) returning LocationID",
                                staffID, c.Text("StringParameter"), c.Text("Description"), c.Int("Home"), c.Int("Office"), c.Int("Default"), c.Int("Favourite"));
                        return Scalar(locationID);
                    }
            }
            throw new InvalidOperationException("Unknown option " + c.Text("option"));
        }

        #endregion
    }
}
