/*
 * Creates, drops and upgrades the schema of the local SQLite database reached through
 * PmsSqliteDB.localConnect, and records the schema number in a version table. SmartLocalBuild
 * issues one CREATE TABLE per table, after an optional SmartLocalDelete, and two integer flags
 * keep the client-and-job group and the preference group out of both the drop and the create.
 * CheckLocalDBVersion reads the stored number and walks it forward one step at a time from 26 to
 * localDBVersion. It then returns an empty string, rebuilds a database stored below version 4 when
 * connectedOnline is true, or returns NEEDSREBUILD. The methods call one another: a build may
 * delete, a delete that keeps a group first runs the check with connectedOnline false, and that
 * check can rebuild only when connectedOnline is true, so the chain ends there. Each method opens
 * its own PmsSqliteIO on the same local connection, and the database itself is the only state
 * shared between calls.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;

namespace GarraLix.Database
{
    /// <summary>
    /// Every member is static, so the class is used without an instance. Between calls it carries
    /// nothing but the localDBVersion number; all other state lives in the tables themselves.
    /// </summary>
    class LocalDatabase
    {
        /// <summary>
        /// This is the schema version the code expects. SmartLocalBuild writes it into
        /// PELNELINLocalDBVersion, and CheckLocalDBVersion compares the stored value against it. When a
        /// table or column changes, raise this number, change the CREATE statement in
        /// SmartLocalBuild, and add a matching step at the end of CheckLocalDBVersion that moves
        /// the previous version to the new one. If this number is raised without a matching step,
        /// every upgraded database stops one step short and is reported as NEEDSREBUILD.
        /// </summary>
        private static int localDBVersion = 35;

        /// <summary>
        /// Creates the whole schema and then records localDBVersion. A nonzero retainPortfolio
        /// skips creating PELNELINClients, PELNELINJobs, PELNELINJobHistory and PELNELINClientHistory. A nonzero
        /// retainPreferences skips creating mastpref, mastopts and empprefs. Those tables must
        /// therefore already exist, because they are kept and not rebuilt. When dropTables is true,
        /// SmartLocalDelete runs first with the same two flags, so the same groups are kept on both
        /// the drop side and the create side. With dropTables false, every CREATE TABLE runs
        /// against whatever already exists. The method returns 0 whenever it builds.
        /// </summary>
        static public int SmartLocalBuild(int retainPortfolio, int retainPreferences, bool dropTables)
        {
            // buildLocal is set to 1 here, so the branch below runs on every call and the method
            // ends by returning 0.
            int buildLocal = 1;
            // Every text column is declared TEXT, and a length written after it, such as TEXT
            // (50), is accepted by SQLite but not enforced. A longer value is therefore stored
            // whole and is neither cut nor rejected.
            const string stringType = "TEXT";
            // foreignKey holds the column type FLOAT together with the comma that ends a column
            // definition. A line that appends it must not add a comma of its own. For example,
            // "tt_Rate " followed by foreignKey gives "tt_Rate FLOAT,", which leaves the statement
            // ready for the next column or for the closing constraint.
            const string foreignKey = "FLOAT,";


            System.Text.StringBuilder sql_string = new System.Text.StringBuilder();
            // This one PmsSqliteIO runs every statement of the build, from the first CREATE TABLE
            // through to the final write of the version row.
            var objSQLiteIO = new PmsSqliteIO(PmsSqliteDB.localConnect);

            if (buildLocal != 0)
            {
                if (dropTables)
                {
                    // The drop runs with the same two flags, so a kept group is neither dropped
                    // there nor created below. When either flag is nonzero, SmartLocalDelete first
                    // runs CheckLocalDBVersion with connectedOnline false before it drops
                    // anything.
                    SmartLocalDelete(retainPortfolio, retainPreferences);
                }
                // Each table is built in a fresh StringBuilder, so none of the previous
                // statement's text carries into the next one.
                sql_string = new StringBuilder();
                // Time entries, one row per tt_WIPID. The status and offline columns default to 0,
                // so an INSERT that leaves them out stores 0. Integer columns without a default,
                // such as tt_ClientID or tt_JobID, are stored as NULL when omitted.
                sql_string.Append("CREATE TABLE [PELNELINTimeTrans] (");
                sql_string.Append("tt_WIPID integer NOT NULL, ");
                sql_string.Append("tt_StaffID integer, ");
                sql_string.Append("tt_Date DATETIME, ");
                sql_string.Append("tt_TSDay DATETIME, ");
                sql_string.Append("tt_ClientID integer , ");
                sql_string.Append("tt_JobID integer, ");
                sql_string.Append("tt_ChargeAcID integer, ");
                sql_string.Append("tt_StageID integer, ");
                // tt_Rate, tt_Units and tt_Amount each take their type and trailing comma from
                // foreignKey, so no comma is appended between them. In SQLite, FLOAT gives these
                // columns real affinity.
                sql_string.Append("tt_Rate ");
                sql_string.Append(foreignKey);
                sql_string.Append("tt_Units ");
                sql_string.Append(foreignKey);
                sql_string.Append("tt_Amount ");
                sql_string.Append(foreignKey);
                sql_string.Append("tt_NonChargeable integer, ");
                sql_string.Append("tt_Detail ");
                sql_string.Append(stringType);
                // stringType carries no comma, so one is appended here after tt_Detail. Without it
                // the next column definition would run straight on from TEXT, and SQLite would
                // reject the whole CREATE TABLE.
                sql_string.Append(",");  
                sql_string.Append("tt_RateType integer, ");
                sql_string.Append("tt_Approved integer, ");
                sql_string.Append("tt_ChargeTypeID integer, ");
                sql_string.Append("tt_Status integer DEFAULT 0, ");
                sql_string.Append("tt_CreatedOffline integer DEFAULT 0, ");
                sql_string.Append("tt_ModifiedOffline integer DEFAULT 0, ");
                sql_string.Append("tt_ParentWIPID integer DEFAULT 0, ");
                sql_string.Append("tt_PostingDate DATETIME, ");
                sql_string.Append("tt_StateID integer, ");
                sql_string.Append("tt_CCImportID integer DEFAULT 0, ");
                sql_string.Append("tt_Submitted integer DEFAULT 0, ");
                sql_string.Append("tt_SubmittedByID integer DEFAULT 0, ");
                sql_string.Append("tt_StartDateTime DATETIME, ");
                // The four tt_WIP status columns also reach older databases through the step from
                // 26 to 27 in CheckLocalDBVersion, which adds them with the same DEFAULT 0. The
                // two definitions need to stay alike so that upgraded and fresh databases match.
                sql_string.Append("tt_WIPStatusID integer DEFAULT 0, ");
                sql_string.Append("tt_WIPLastStatusProcessedByID integer DEFAULT 0, ");
                sql_string.Append("tt_WIPStatusAssignedToID integer DEFAULT 0, ");
                sql_string.Append("tt_WIPRejectionID integer DEFAULT 0, ");
                // tt_ErrorMessage is added to older databases by the step from 29 to 30 in
                // CheckLocalDBVersion as a plain TEXT column. A change to its type here needs the
                // same change in that step.
                sql_string.Append("tt_ErrorMessage ");
                sql_string.Append(stringType);
                sql_string.Append(","); 
                // The key constraint comes after the last column, and its second closing
                // parenthesis also closes the column list of the CREATE TABLE.
                sql_string.Append("CONSTRAINT PKTimeTrans PRIMARY KEY (tt_WIPID))");
                // The statement runs as soon as it is built. With dropTables false and the table
                // already present, SQLite refuses a CREATE TABLE that has no IF NOT EXISTS; how
                // that refusal reaches the caller depends on PmsSqliteIO, and this method does not
                // look at the result.
                objSQLiteIO.ExecuteNonQuery(sql_string.ToString());

                sql_string = new StringBuilder();
                // Caption text is keyed by the pair Category and Name, so the same Name can appear
                // once in each category but only once within it.
                sql_string.Append("CREATE TABLE [PELNELINCaptions] (");
                sql_string.Append("[Category] ");
                sql_string.Append(stringType);
                sql_string.Append(" (50),");
                sql_string.Append("[Name] ");
                sql_string.Append(stringType);
                sql_string.Append(" (50),");
                sql_string.Append("Caption ");
                sql_string.Append(stringType);
                sql_string.Append(",");
                sql_string.Append("CONSTRAINT PKCaptions PRIMARY KEY ([Category],[Name]))");
                objSQLiteIO.ExecuteNonQuery(sql_string.ToString());

                sql_string = new StringBuilder();
                // This allows at most one note per StaffID and Date, because both columns form the
                // key. ModifiedOffline is NOT NULL with default 0, so a note inserted without it
                // counts as not modified offline.
                sql_string.Append("CREATE TABLE [PELNELINTimesheetNote] (");
                sql_string.Append("[StaffID] integer DEFAULT 0 NOT NULL, ");
                sql_string.Append("[Date] DATETIME, ");
                sql_string.Append("Notes ");
                sql_string.Append(stringType);
                sql_string.Append(",");
                sql_string.Append("[ModifiedOffline] integer DEFAULT 0 NOT NULL, ");
                sql_string.Append("CONSTRAINT PKTimesheetNote PRIMARY KEY ([StaffID],[Date]))");
                objSQLiteIO.ExecuteNonQuery(sql_string.ToString());

                sql_string = new StringBuilder();
                // The version table has one column and no key, so the schema alone does not stop a
                // second row. The build and each step in CheckLocalDBVersion keep it at one row by
                // updating first and inserting only when the UPDATE touched nothing.
                sql_string.Append("CREATE TABLE [PELNELINLocalDBVersion] (");
                sql_string.Append("[Version] integer DEFAULT 0 NOT NULL ");
                sql_string.Append(")");
                objSQLiteIO.ExecuteNonQuery(sql_string.ToString());

                sql_string = new StringBuilder();
                // Charge accounts keyed by ChargeAcID. EnforceRate is the only flag here that is
                // NOT NULL with a default of 0. The other flags, such as Hide, Confidential and
                // IsPTO, have no default and are NULL when an insert leaves them out.
                sql_string.Append("CREATE TABLE [PELNELINChargeAccs] (");
                sql_string.Append("[ChargeAcID] integer NOT NULL, ");
                sql_string.Append("[Code] ");
                sql_string.Append(stringType);
                sql_string.Append(" (10),");
                sql_string.Append("[Description] ");
                sql_string.Append(stringType);
                sql_string.Append(" (40),");
                sql_string.Append("[DefaultRate] integer, ");
                sql_string.Append("[Hide] integer, ");
                sql_string.Append("[ChargeTypeID] integer, ");
                sql_string.Append("[OverrideJobRate] integer, ");
                sql_string.Append("[Confidential] integer, ");
                sql_string.Append("[AllowNegativeTime] integer, ");
                sql_string.Append("[IsPTO] integer, ");
                sql_string.Append("[EnforceRate] integer DEFAULT 0 NOT NULL, ");
                sql_string.Append("CONSTRAINT PKChargeAccs PRIMARY KEY ([ChargeAcID]))");
                objSQLiteIO.ExecuteNonQuery(sql_string.ToString());

                sql_string = new StringBuilder();
                sql_string.Append("CREATE TABLE [PELNELINChargeAcJobType] (");
                sql_string.Append("[ChargeAcID] integer NOT NULL, ");
                sql_string.Append("[JobTypeID] integer NOT NULL, ");
                // The key on this link table puts JobTypeID first, so each charge account can be
                // linked once to each job type. Lookups that start from a job type can use the key
                // directly.
                sql_string.Append("CONSTRAINT PKChargeAcJobType PRIMARY KEY ([JobTypeID],[ChargeAcID]))");
                objSQLiteIO.ExecuteNonQuery(sql_string.ToString());

                sql_string = new StringBuilder();
                // The key cannot serve a search on ChargeAcID alone because that column comes
                // second, so this separate index covers lookups by charge account. SQLite drops an
                // index together with its table, so SmartLocalDelete needs no step of its own for
                // it.
                sql_string.Append("CREATE INDEX PELNELINChargeAcJobType_ChargeAcID_Index ON PELNELINChargeAcJobType (ChargeAcID)");
                objSQLiteIO.ExecuteNonQuery(sql_string.ToString());

                sql_string = new StringBuilder();
                // PELNELINPartner, PELNELINManager and PELNELINSupervisor share one layout: their
                // own ID as the key, a StaffID defaulting to 0, a name, an email and a Suspended
                // flag defaulting to 0. A change to one of the three is likely to be wanted in the
                // other two.
                sql_string.Append("CREATE TABLE [PELNELINPartner] (");
                sql_string.Append("[PartnerID] integer NOT NULL, ");
                sql_string.Append("[StaffID] integer DEFAULT 0 NOT NULL, ");
                sql_string.Append("[PartnerName] ");
                sql_string.Append(stringType);
                sql_string.Append(" (50),");
                sql_string.Append("[Email] ");
                sql_string.Append(stringType);
                sql_string.Append(" (50),");
                sql_string.Append("[Suspended] integer DEFAULT 0 NOT NULL, ");
                sql_string.Append("CONSTRAINT PKPartner PRIMARY KEY ([PartnerID]))");
                objSQLiteIO.ExecuteNonQuery(sql_string.ToString());

                sql_string = new StringBuilder();
                sql_string.Append("CREATE TABLE [PELNELINManager] (");
                sql_string.Append("[ManagerID] integer NOT NULL, ");
                sql_string.Append("[StaffID] integer DEFAULT 0 NOT NULL, ");
                sql_string.Append("[ManagerName] ");
                sql_string.Append(stringType);
                sql_string.Append(" (50),");
                sql_string.Append("[Email] ");
                sql_string.Append(stringType);
                sql_string.Append(" (50),");
                sql_string.Append("[Suspended] integer DEFAULT 0 NOT NULL, ");
                sql_string.Append("CONSTRAINT PKManager PRIMARY KEY ([ManagerID]))");
                objSQLiteIO.ExecuteNonQuery(sql_string.ToString());

                sql_string = new StringBuilder();
                sql_string.Append("CREATE TABLE [PELNELINSupervisor] (");
                sql_string.Append("[SupervisorID] integer NOT NULL, ");
                sql_string.Append("[StaffID] integer DEFAULT 0 NOT NULL, ");
                sql_string.Append("[SupervisorName] ");
                sql_string.Append(stringType);
                sql_string.Append(" (50),");
                sql_string.Append("[Email] ");
                sql_string.Append(stringType);
                sql_string.Append(" (50),");
                sql_string.Append("[Suspended] integer DEFAULT 0 NOT NULL, ");
                sql_string.Append("CONSTRAINT PKSupervisor PRIMARY KEY ([SupervisorID]))");
                objSQLiteIO.ExecuteNonQuery(sql_string.ToString());

                sql_string = new StringBuilder();
                // Stages are keyed by StageID alone. JobID defaults to 0, and DateComplete has no
                // default, so it is NULL until a completion date is stored.
                sql_string.Append("CREATE TABLE [PELNELINStage] (");
                sql_string.Append("[StageID] integer NOT NULL, ");
                sql_string.Append("[JobID] integer DEFAULT 0 NOT NULL, ");
                sql_string.Append("[Description] ");
                sql_string.Append(stringType);
                sql_string.Append(" (50),");
                sql_string.Append("[DateComplete] DATETIME, ");
                sql_string.Append("CONSTRAINT PKStage PRIMARY KEY ([StageID]))");
                objSQLiteIO.ExecuteNonQuery(sql_string.ToString());

                sql_string = new StringBuilder();
                // No primary key is declared here, so the same StaffRef and Authority pair can be
                // stored more than once. Granted is NOT NULL with default 0.
                sql_string.Append("CREATE TABLE [PELNELINAuthority] (");
                sql_string.Append("[StaffRef] ");
                sql_string.Append(stringType);
                sql_string.Append(" (30),");
                sql_string.Append("Granted integer DEFAULT 0 NOT NULL,");
                sql_string.Append("[Authority] ");
                sql_string.Append(stringType);
                sql_string.Append(" (255) )");
                objSQLiteIO.ExecuteNonQuery(sql_string.ToString());

                // The portfolio tables are created only when they are not being kept. They go in
                // reference order: PELNELINClients first, then PELNELINJobs, which points at PELNELINClients,
                // then the two history tables, which point at PELNELINJobs and PELNELINClients. Keep this
                // order if tables are added to the group.
                if (retainPortfolio == 0)
                {
                    sql_string = new StringBuilder();
                    // Clients are keyed by office and client ID together, so the same cl_ClientID
                    // can exist once in each office. cl_ClientRef is required, while cl_UniqueID
                    // and cl_ClientName may be NULL.
                    sql_string.Append("CREATE TABLE [PELNELINClients] (");
                    sql_string.Append("cl_OfficeID integer DEFAULT 0 NOT NULL,");
                    sql_string.Append("cl_ClientID integer NOT NULL,");
                    sql_string.Append("cl_UniqueID ");
                    sql_string.Append(stringType);
                    sql_string.Append(" (16),");
                    sql_string.Append("cl_ClientRef ");
                    sql_string.Append(stringType);
                    sql_string.Append(" (30) NOT NULL,");
                    sql_string.Append("cl_ClientName ");
                    sql_string.Append(stringType);
                    sql_string.Append(" (66),");
                    sql_string.Append("cl_PartnerID integer DEFAULT 0 NOT NULL,");
                    sql_string.Append("cl_ManagerID integer DEFAULT 0 NOT NULL,");
                    sql_string.Append("cl_Suspended integer DEFAULT 0 NOT NULL,");
                    sql_string.Append("CONSTRAINT PKClients PRIMARY KEY (cl_OfficeID,cl_ClientID))");
                    objSQLiteIO.ExecuteNonQuery(sql_string.ToString());

                    sql_string = new StringBuilder();
                    sql_string.Append("CREATE TABLE [PELNELINJobs] (");
                    sql_string.Append("job_OfficeID integer DEFAULT 0 NOT NULL,");
                    sql_string.Append("job_JobID integer NOT NULL,");
                    sql_string.Append("job_UniqueID ");
                    sql_string.Append(stringType);
                    sql_string.Append(" (16),");
                    sql_string.Append("job_JobRef ");
                    sql_string.Append(stringType);
                    sql_string.Append(" (30),");
                    sql_string.Append("job_JobName ");
                    sql_string.Append(stringType);
                    sql_string.Append(" (50),");
                    sql_string.Append("job_ClientID integer NOT NULL,");
                    sql_string.Append("job_NonChargeable integer DEFAULT 0 NOT NULL,");
                    sql_string.Append("job_DefaultRate integer DEFAULT 0 NOT NULL,");
                    sql_string.Append("job_DefaultChargeAcID integer DEFAULT 0 NOT NULL,");
                    sql_string.Append("job_PartnerID integer DEFAULT 0 NOT NULL,");
                    sql_string.Append("job_ManagerID integer DEFAULT 0 NOT NULL,");
                    sql_string.Append("job_SupervisorID integer DEFAULT 0 NOT NULL,");
                    sql_string.Append("job_Suspended integer DEFAULT 0 NOT NULL,");
                    sql_string.Append("job_DefaultStateID integer DEFAULT 0 NOT NULL,");
                    sql_string.Append("job_TypeID integer DEFAULT 0 NOT NULL,");
                    sql_string.Append("job_ContNominalID integer DEFAULT 0 NOT NULL,");
                    // Jobs use the same office-scoped key as clients: job_JobID is unique only
                    // together with job_OfficeID. Most job settings are NOT NULL with default 0,
                    // so a job row never holds NULL in them.
                    sql_string.Append("CONSTRAINT PKJobs PRIMARY KEY (job_OfficeID,job_JobID),");
                    // The foreign key ties each job to the client with the same office and client
                    // ID, which is why PELNELINClients has to exist first. SQLite checks this key
                    // only when foreign key enforcement is switched on for the connection.
                    sql_string.Append("CONSTRAINT FK_Jobs_PELNELINClients_ref FOREIGN KEY (job_OfficeID,job_ClientID) REFERENCES PELNELINClients (cl_OfficeID,cl_ClientID))");
                    objSQLiteIO.ExecuteNonQuery(sql_string.ToString());

                    sql_string = new StringBuilder();
                    // Job history has one row per staff member, office, job and one-character
                    // type, so a staff member can hold one row of each type for the same job.
                    // jh_UseJSR defaults to 0.
                    sql_string.Append("CREATE TABLE [PELNELINJobHistory] (");
                    sql_string.Append("jh_StaffID integer NOT NULL,");
                    sql_string.Append("jh_OfficeID integer NOT NULL,");
                    sql_string.Append("jh_JobID integer NOT NULL,");
                    sql_string.Append("jh_Type ");
                    sql_string.Append(stringType);
                    sql_string.Append(" (1) NOT NULL,");
                    sql_string.Append("jh_UseJSR integer DEFAULT 0 NOT NULL,");
                    sql_string.Append("CONSTRAINT PKJobHistory PRIMARY KEY (jh_StaffID,jh_OfficeID,jh_JobID,jh_Type),");
                    // The history rows point at a job through the office and job pair, matching
                    // the two-column key of PELNELINJobs. This is why SmartLocalDelete drops this
                    // table before PELNELINJobs.
                    sql_string.Append("CONSTRAINT FK_jh_PELNELINJobs_ref FOREIGN KEY (jh_OfficeID,jh_JobID) REFERENCES PELNELINJobs (job_OfficeID,job_JobID))");
                    objSQLiteIO.ExecuteNonQuery(sql_string.ToString());

                    sql_string = new StringBuilder();
                    sql_string.Append("CREATE TABLE [PELNELINClientHistory] (");
                    sql_string.Append("ch_StaffID integer NOT NULL,");
                    sql_string.Append("ch_OfficeID integer DEFAULT 0 NOT NULL,");
                    sql_string.Append("ch_ClientID integer NOT NULL,");
                    sql_string.Append("ch_Type ");
                    sql_string.Append(stringType);
                    sql_string.Append(" (1) NOT NULL,");
                    sql_string.Append("CONSTRAINT PKClientHistory PRIMARY KEY (ch_StaffID,ch_OfficeID,ch_ClientID,ch_Type),");
                    // The client history mirrors the job history. It is keyed by staff, office,
                    // client and a one-character type, and it references PELNELINClients through the
                    // office and client pair.
                    sql_string.Append("CONSTRAINT FK_ch_PELNELINClients_ref FOREIGN KEY (ch_OfficeID,ch_ClientID) REFERENCES PELNELINClients (cl_OfficeID,cl_ClientID))");
                    objSQLiteIO.ExecuteNonQuery(sql_string.ToString());
                }

                sql_string = new StringBuilder();
                // Login settings are stored as plain integer columns with no defaults, so an
                // omitted setting is NULL. DisableNonChargeable is the exception: it is NOT NULL
                // with default 0. Password is a TEXT column like the name fields, and its length
                // of 25 is not enforced.
                sql_string.Append("CREATE TABLE [logindata] (");
                sql_string.Append("PELNELINLogin ");
                sql_string.Append(stringType);
                sql_string.Append(" (20) NOT NULL, ");
                sql_string.Append("StaffID integer, ");
                sql_string.Append("[Password] ");
                sql_string.Append(stringType);
                sql_string.Append(" (25), ");
                sql_string.Append("PrivPostTime integer, ");
                sql_string.Append("PrivNoLimit integer, ");
                sql_string.Append("PrivApproveTime integer, ");
                sql_string.Append("PrivHideRate integer, ");
                sql_string.Append("PrivHideAmount integer, ");
                sql_string.Append("Forename ");
                sql_string.Append(stringType);
                sql_string.Append(" (20), ");
                sql_string.Append("Surname ");
                sql_string.Append(stringType);
                sql_string.Append(" (25), ");
                sql_string.Append("LastApproved DATETIME, ");
                sql_string.Append("TSCapplies integer, ");
                sql_string.Append("WorkgroupID integer, ");
                sql_string.Append("ClientIDSelect integer, ");
                sql_string.Append("JobIDSelect integer, ");
                sql_string.Append("StaffIDSelect integer, ");
                sql_string.Append("ClientBasis integer, ");
                sql_string.Append("ClientPattern integer, ");
                sql_string.Append("JobBasis integer, ");
                sql_string.Append("JobPattern integer, ");
                sql_string.Append("StaffBasis integer, ");
                sql_string.Append("StaffPattern integer, ");
                sql_string.Append("ClientView integer, ");
                sql_string.Append("JobView integer, ");
                sql_string.Append("HideTSToolbarButton integer, ");
                sql_string.Append("ShowSummaryGrid integer, ");
                sql_string.Append("CurrentUserPartnerID integer, ");
                sql_string.Append("CurrentUserManagerID integer, ");
                sql_string.Append("CurrentUserSupervisorID integer, ");
                sql_string.Append("CurrentUserEntityID integer, ");
                sql_string.Append("PDFPreview integer, ");
                sql_string.Append("StartDate DATETIME, ");
                sql_string.Append("LeaveDate DATETIME, ");
                sql_string.Append("GreyOffline integer, ");
                sql_string.Append("SkipSyncPrompt integer, ");
                sql_string.Append("PrivRemoteTS integer, ");
                sql_string.Append("AutoOpenOnline integer, ");
                sql_string.Append("ExitOnlineDflt integer, ");
                sql_string.Append("LastTS ");
                sql_string.Append(stringType);
                sql_string.Append(" (50), ");
                sql_string.Append("DayFormat integer, ");
                sql_string.Append("PostDirectToJob integer, ");
                sql_string.Append("PrivPostExpense integer, ");
                sql_string.Append("PrivApproveExpense integer, ");
                sql_string.Append("DisableNonChargeable integer DEFAULT 0 NOT NULL, ");
                sql_string.Append("PrivEditUnitRate integer, ");
                sql_string.Append("PrivConfidential integer, ");
                sql_string.Append("PrivAllowNegativeTime integer, ");
                // There is one row per login name. PELNELINLogin is the key, while StaffID is neither
                // unique nor required here.
                sql_string.Append("CONSTRAINT PKlogindata PRIMARY KEY (PELNELINLogin))");
                objSQLiteIO.ExecuteNonQuery(sql_string.ToString());

                sql_string = new StringBuilder();
                // One row per StaffID. Most ID columns are NOT NULL with default 0, but
                // HomeCountryID defaults to 1. A row inserted without that column therefore points
                // at country 1, not country 0.
                sql_string.Append("CREATE TABLE [PELNELINUserDetails] (");
                sql_string.Append("StaffID integer DEFAULT 0 NOT NULL, ");
                sql_string.Append("TSCApplies integer DEFAULT 0 NOT NULL, ");
                sql_string.Append("JobTitleID integer DEFAULT 0 NOT NULL, ");
                sql_string.Append("StaffTypeID integer DEFAULT 0 NOT NULL, ");
                sql_string.Append("DeptID integer DEFAULT 0 NOT NULL, ");
                sql_string.Append("WorkgroupID integer DEFAULT 0 NOT NULL, ");
                sql_string.Append("JurisdictionID integer DEFAULT 0 NOT NULL, ");
                sql_string.Append("NominalID integer DEFAULT 0 NOT NULL, ");
                sql_string.Append("OfficeID integer DEFAULT 0 NOT NULL, ");
                sql_string.Append("LastApproved DATETIME, ");
                sql_string.Append("StartDate DATETIME, ");
                sql_string.Append("LeaveDate DATETIME, ");
                sql_string.Append("StaffRef ");
                sql_string.Append(stringType);
                sql_string.Append(" (30) , ");
                sql_string.Append("Forename ");
                sql_string.Append(stringType);
                sql_string.Append(" (50) , ");
                sql_string.Append("Surname ");
                sql_string.Append(stringType);
                sql_string.Append(" (50) , ");
                sql_string.Append("Email ");
                sql_string.Append(stringType);
                sql_string.Append(" (50) , ");
                sql_string.Append("JobTitle ");
                sql_string.Append(stringType);
                sql_string.Append(" (50) , ");
                sql_string.Append("StaffTypeDescription ");
                sql_string.Append(stringType);
                sql_string.Append(" (50) , ");
                sql_string.Append("OfficeName ");
                sql_string.Append(stringType);
                sql_string.Append(" (50) , ");
                sql_string.Append("Department ");
                sql_string.Append(stringType);
                sql_string.Append(" (50) , ");
                sql_string.Append("WorkgroupName ");
                sql_string.Append(stringType);
                sql_string.Append(" (50) , ");
                sql_string.Append("Jurisdiction ");
                sql_string.Append(stringType);
                sql_string.Append(" (50) , ");
                sql_string.Append("NominalDescription ");
                sql_string.Append(stringType);
                sql_string.Append(" (50) , ");
                sql_string.Append("DefaultStateID integer DEFAULT 0 NOT NULL, ");
                sql_string.Append("TimesheetCurrencyID integer DEFAULT 0 NOT NULL, ");
                sql_string.Append("HomeCurrencyID integer DEFAULT 0 NOT NULL, ");
                sql_string.Append("LastClaimPeriodID integer DEFAULT 0 NOT NULL, ");
                sql_string.Append("HomeCountryID integer DEFAULT 1 NOT NULL, ");
                sql_string.Append("ExpenseReceiptsPath ");
                sql_string.Append(stringType);
                sql_string.Append(" (255) , ");
                // ProvinceID reaches older databases through the step from 26 to 27, and the two
                // GL_Dimension columns through the step from 32 to 33. The declarations there use
                // the same defaults as here, and both places have to change together.
                sql_string.Append("ProvinceID integer DEFAULT 0 NOT NULL, ");
                sql_string.Append("GL_Dimension1ID integer DEFAULT 0, ");
                sql_string.Append("GL_Dimension2ID integer DEFAULT 0, ");
                sql_string.Append("CONSTRAINT PKUserDetails PRIMARY KEY (StaffID))");
                objSQLiteIO.ExecuteNonQuery(sql_string.ToString());

                sql_string = new StringBuilder();
                // Rates are keyed by StaffID and RateDate, so one staff member can hold several
                // dated rate sets, one per date. RateDate is NOT NULL. CostRate and Rate1 to Rate6
                // are FLOAT through foreignKey, whose comma leaves the statement ready for the
                // constraint.
                sql_string.Append("CREATE TABLE [PELNELINUserRates] (");
                sql_string.Append("StaffID integer DEFAULT 0 NOT NULL, ");
                sql_string.Append("RateDate DATETIME NOT NULL, ");
                sql_string.Append("CostRate ");
                sql_string.Append(foreignKey);
                sql_string.Append("Rate1 ");
                sql_string.Append(foreignKey);
                sql_string.Append("Rate2 ");
                sql_string.Append(foreignKey);
                sql_string.Append("Rate3 ");
                sql_string.Append(foreignKey);
                sql_string.Append("Rate4 ");
                sql_string.Append(foreignKey);
                sql_string.Append("Rate5 ");
                sql_string.Append(foreignKey);
                sql_string.Append("Rate6 ");
                sql_string.Append(foreignKey);
                sql_string.Append("CONSTRAINT PKUserRates PRIMARY KEY (StaffID,RateDate))");
                objSQLiteIO.ExecuteNonQuery(sql_string.ToString());

                sql_string = new StringBuilder();
                // No primary key is declared, so the schema does not limit this table to one row.
                // Almost every option is NOT NULL with a default, so a partial INSERT still fills
                // them all. SpecifiedUnits defaults to 1, not 0.
                sql_string.Append("CREATE TABLE [PELNELINSystem] (");
                sql_string.Append("FirmID integer DEFAULT 0 NOT NULL, ");
                sql_string.Append("PeriodID integer DEFAULT 0 NOT NULL, ");
                sql_string.Append("PeriodDay integer DEFAULT 0 NOT NULL, ");
                sql_string.Append("AdvancePeriod integer DEFAULT 0 NOT NULL, ");
                sql_string.Append("TimeUnitID integer DEFAULT 0 NOT NULL, ");
                sql_string.Append("SpecifiedUnits integer DEFAULT 1 NOT NULL, ");
                sql_string.Append("DisableTSRateEdit integer DEFAULT 0 NOT NULL, ");
                sql_string.Append("Name ");
                sql_string.Append(stringType);
                sql_string.Append(" (50) , ");
                sql_string.Append("Rate1Alias ");
                sql_string.Append(stringType);
                sql_string.Append(" (50) , ");
                sql_string.Append("Rate2Alias ");
                sql_string.Append(stringType);
                sql_string.Append(" (50) , ");
                sql_string.Append("Rate3Alias ");
                sql_string.Append(stringType);
                sql_string.Append(" (50) , ");
                sql_string.Append("Rate4Alias ");
                sql_string.Append(stringType);
                sql_string.Append(" (50) , ");
                sql_string.Append("Rate5Alias ");
                sql_string.Append(stringType);
                sql_string.Append(" (50) , ");
                sql_string.Append("Rate6Alias ");
                sql_string.Append(stringType);
                sql_string.Append(" (50) , ");
                sql_string.Append("StateWithholdingTax integer DEFAULT 0 NOT NULL, ");
                sql_string.Append("ShowStateColumns integer DEFAULT 0 NOT NULL, ");
                sql_string.Append("BespokeOption2 integer DEFAULT 0 NOT NULL, ");
                sql_string.Append("BespokeOption3 integer DEFAULT 0 NOT NULL, ");
                sql_string.Append("[EnableExpenses] integer DEFAULT 0 NOT NULL, ");
                sql_string.Append("[RepaidLeeway] integer DEFAULT 0 NOT NULL, ");
                sql_string.Append("[BackDatedPosting] integer DEFAULT 0 NOT NULL, ");
                sql_string.Append("[FutureDatedPosting] integer DEFAULT 0 NOT NULL, ");
                sql_string.Append("[FuturePostsInClaim] integer DEFAULT 0 NOT NULL, ");
                sql_string.Append("[NoClaimApproval] integer DEFAULT 0 NOT NULL, ");
                sql_string.Append("[HideNTG] integer DEFAULT 0 NOT NULL, ");
                sql_string.Append("[RechargeDefault] integer DEFAULT 0 NOT NULL, ");
                sql_string.Append("[NoDeadlines] integer DEFAULT 0 NOT NULL, ");
                sql_string.Append("[UseTSOwner] integer DEFAULT 0 NOT NULL, ");
                sql_string.Append("[NoEditVAT] integer DEFAULT 0 NOT NULL, ");
                sql_string.Append("[NoEditRate] integer DEFAULT 0 NOT NULL, ");
                sql_string.Append("[JobPlanning] integer DEFAULT 0 NOT NULL, ");
                sql_string.Append("[PostToUnapprovedPlan] integer DEFAULT 0 NOT NULL, ");
                sql_string.Append("[MultiCurrency] integer DEFAULT 0 NOT NULL, ");
                sql_string.Append("[MultiSalesTax] integer DEFAULT 0 NOT NULL, ");
                sql_string.Append("[EntityClientSecure] integer DEFAULT 0 NOT NULL, ");
                sql_string.Append("[ProvinceID] integer DEFAULT 0 NOT NULL, ");
                sql_string.Append("[IncurredIsPostedDate] integer DEFAULT 0 NOT NULL, ");
                sql_string.Append("[HideHelp] integer DEFAULT 0 NOT NULL, ");
                sql_string.Append("[ClassicBrianLook] integer DEFAULT 0 NOT NULL, ");
                sql_string.Append("[TASRules] integer DEFAULT 0 NOT NULL, ");
                sql_string.Append("[UseLedgerProvince] integer DEFAULT 0 NOT NULL, ");
                sql_string.Append("[ExpenseSubmit] integer DEFAULT 0 NOT NULL, ");
                // This TEXT column is appended together with its comma in one call. Unlike the
                // integer options around it, it has no default, so it stays NULL until a value is
                // written.
                sql_string.Append("[ExpenseExcludeExtensions] " + stringType + ",");
                sql_string.Append("[ExpenseReceiptsAlwaysRequired] integer DEFAULT 0 NOT NULL, ");
                // BespokeOption4 to 6 and CanadianExpensesStyle arrive in older databases through
                // the step from 26 to 27. ExpenseStatusApprovals arrives through the step from 29
                // to 30, and the last two options through the step from 32 to 33, each with
                // DEFAULT 0 NOT NULL as here.
                sql_string.Append("BespokeOption4 integer DEFAULT 0 NOT NULL, ");
                sql_string.Append("BespokeOption5 integer DEFAULT 0 NOT NULL, ");
                sql_string.Append("BespokeOption6 integer DEFAULT 0 NOT NULL, ");
                sql_string.Append("CanadianExpensesStyle integer DEFAULT 0 NOT NULL, ");
                sql_string.Append("ExpenseStatusApprovals integer DEFAULT 0 NOT NULL, ");
                sql_string.Append("UseMultiLevelExpenseAnalysis integer DEFAULT 0 NOT NULL, ");
                // With no table constraint after it, the last column closes the statement directly
                // with ')'.
                sql_string.Append("ShowGLDimensionsInExpenseApproval integer DEFAULT 0 NOT NULL ) ");
                objSQLiteIO.ExecuteNonQuery(sql_string.ToString());

                sql_string = new StringBuilder();
                // Expense codes are keyed by exp_code. The flags are one-character TEXT, and
                // exp_unit_rate and exp_due_staff are FLOAT through foreignKey. The leading spaces
                // in some fragments are only whitespace in the SQL.
                sql_string.Append("CREATE TABLE [expenses] (");
                sql_string.Append("exp_code integer NOT NULL,");
                sql_string.Append("exp_desc ");
                sql_string.Append(stringType);
                sql_string.Append(" (50),");
                sql_string.Append("exp_vat_code integer,");
                sql_string.Append("exp_qty_flag ");
                sql_string.Append(stringType);
                sql_string.Append(" (1),");
                sql_string.Append(" exp_unit_rate ");
                sql_string.Append(foreignKey);
                sql_string.Append(" exp_due_staff ");
                sql_string.Append(foreignKey);
                sql_string.Append("exp_mileage_flag ");
                sql_string.Append(stringType);
                sql_string.Append(" (1),");
                sql_string.Append("exp_voucher_reqd ");
                sql_string.Append(stringType);
                sql_string.Append(" (1),");
                sql_string.Append("exp_category integer,");
                sql_string.Append("exp_inp_vatc integer,");
                sql_string.Append("CONSTRAINT exp_code PRIMARY KEY (exp_code))");
                objSQLiteIO.ExecuteNonQuery(sql_string.ToString());

                sql_string = new StringBuilder();
                sql_string = new StringBuilder();
                // This system table has no primary key, so nothing in the schema limits it to one
                // row. The statement has no constraint clause; the last column, sys_nat_office_no,
                // closes it with ')'.
                sql_string.Append("CREATE TABLE [lsystem] (");
                sql_string.Append("sys_tm_ind ");
                sql_string.Append(stringType);
                sql_string.Append(" (1),");
                sql_string.Append("sys_wkly_mnth ");
                sql_string.Append(stringType);
                sql_string.Append(" (1),");
                sql_string.Append(" sys_stnd_units ");
                sql_string.Append(foreignKey);
                sql_string.Append("sys_stmt_add ");
                sql_string.Append(stringType);
                sql_string.Append(" (1),");
                sql_string.Append("sys_print_cred ");
                sql_string.Append(stringType);
                sql_string.Append(" (1),");
                sql_string.Append("sys_last_journal integer,");
                sql_string.Append("sys_last_fee integer,");
                sql_string.Append("sys_last_cred integer,");
                sql_string.Append("sys_last_cash integer,");
                sql_string.Append("sys_cl_mask ");
                sql_string.Append(stringType);
                sql_string.Append(" (10),");
                sql_string.Append("sys_tl_cur_dt DATETIME,");
                sql_string.Append("sys_fl_cur_dt DATETIME,");
                sql_string.Append("sys_tl_period integer,");
                sql_string.Append("sys_fl_period integer,");
                sql_string.Append("sys_day_page integer,");
                sql_string.Append("sys_day_trans integer,");
                sql_string.Append("sys_batch integer,");
                sql_string.Append("sys_td_period integer,");
                sql_string.Append("sys_tl_per_st DATETIME,");
                sql_string.Append("sys_tl_per_end DATETIME,");
                sql_string.Append("sys_fl_per_st DATETIME,");
                sql_string.Append("sys_fl_per_end DATETIME,");
                sql_string.Append("sys_td_per_st DATETIME,");
                sql_string.Append("sys_td_per_end DATETIME,");
                sql_string.Append("sys_nom_dept ");
                sql_string.Append(stringType);
                sql_string.Append(" (1),");
                sql_string.Append("sys_name ");
                sql_string.Append(stringType);
                sql_string.Append(" (40),");
                sql_string.Append("sys_add1 ");
                sql_string.Append(stringType);
                sql_string.Append(" (30),");
                sql_string.Append("sys_add2 ");
                sql_string.Append(stringType);
                sql_string.Append(" (30),");
                sql_string.Append("sys_add3 ");
                sql_string.Append(stringType);
                sql_string.Append(" (30),");
                sql_string.Append("sys_add4 ");
                sql_string.Append(stringType);
                sql_string.Append(" (30),");
                sql_string.Append("sys_postcode ");
                sql_string.Append(stringType);
                sql_string.Append(" (30),");
                sql_string.Append("sys_no_per_td integer,");
                sql_string.Append("sys_no_per_fl integer,");
                sql_string.Append("sys_no_per_tl integer,");
                sql_string.Append("v003 integer,");
                sql_string.Append("sys_flag_1 ");
                sql_string.Append(stringType);
                sql_string.Append(" (1),");
                sql_string.Append("sys_flag_2 ");
                sql_string.Append(stringType);
                sql_string.Append(" (1),");
                sql_string.Append("sys_flag_3 ");
                sql_string.Append(stringType);
                sql_string.Append(" (1),");
                sql_string.Append("sys_flag_4 integer,");
                sql_string.Append("sys_office_no integer,");
                sql_string.Append("sys_nat_office_no integer)");
                objSQLiteIO.ExecuteNonQuery(sql_string.ToString());

                sql_string = new StringBuilder();
                // Timesheets are keyed by tsh_unique_ref. The group, status and batch columns
                // default to 0, while tsh_emp_no and the period columns have no default.
                // tsh_minimum_time and tsh_entered_time are FLOAT through foreignKey.
                sql_string.Append("CREATE TABLE [PELNELINTimesheet] (");
                sql_string.Append("tsh_unique_ref integer NOT NULL,");
                sql_string.Append("tsh_emp_no integer,");
                sql_string.Append("tsh_group_dept integer DEFAULT 0,");
                sql_string.Append("tsh_group_no integer DEFAULT 0,");
                sql_string.Append("tsh_period_no integer,");
                sql_string.Append("tsh_staff_cat integer DEFAULT 0,");
                sql_string.Append("tsh_period_start DATETIME,");
                sql_string.Append("tsh_period_end DATETIME,");
                sql_string.Append("tsh_status integer DEFAULT 0,");
                sql_string.Append("tsh_next_batch integer DEFAULT 0,");
                sql_string.Append(" tsh_minimum_time ");
                sql_string.Append(foreignKey);
                sql_string.Append(" tsh_entered_time ");
                sql_string.Append(foreignKey);
                sql_string.Append("CONSTRAINT PKTimesheet PRIMARY KEY (tsh_unique_ref))");
                objSQLiteIO.ExecuteNonQuery(sql_string.ToString());

                sql_string = new StringBuilder();
                // States are keyed by StateID, and Hide defaults to 0. The next table links jobs
                // to states, one row per js_JobID and js_StateID pair, so a job can carry several
                // states but each state only once.
                sql_string.Append("CREATE TABLE [PELNELINState] (");
                sql_string.Append("StateID integer NOT NULL,");
                sql_string.Append("Code ");
                sql_string.Append(stringType);
                sql_string.Append(" (10),");
                sql_string.Append("Description ");
                sql_string.Append(stringType);
                sql_string.Append(" (100),");
                sql_string.Append("Hide integer DEFAULT 0,");
                sql_string.Append("CONSTRAINT PKASTState PRIMARY KEY (StateID))");
                objSQLiteIO.ExecuteNonQuery(sql_string.ToString());

                sql_string = new StringBuilder();
                sql_string.Append("CREATE TABLE [PELNELINJobState] (");
                sql_string.Append("js_JobID integer NOT NULL,");
                sql_string.Append("js_StateID integer NOT NULL,");
                sql_string.Append("CONSTRAINT PKASTJobState PRIMARY KEY (js_JobID, js_StateID))");
                objSQLiteIO.ExecuteNonQuery(sql_string.ToString());

                sql_string = new StringBuilder();
                // Nominal accounts are keyed by NominalID. Description is TEXT with no length
                // given, followed by an explicit comma because stringType has none.
                sql_string.Append("CREATE TABLE [PELNELINNominalAccs] (");
                sql_string.Append("NominalID integer NOT NULL,");
                sql_string.Append("Code ");
                sql_string.Append(stringType);
                sql_string.Append(" (10),");
                sql_string.Append("Description ");
                sql_string.Append(stringType);
                sql_string.Append(",");
                sql_string.Append("Hide integer DEFAULT 0,");
                sql_string.Append("CONSTRAINT PKASTNominal PRIMARY KEY (NominalID))");
                objSQLiteIO.ExecuteNonQuery(sql_string.ToString());

                // When the preference group is not kept, mastpref is created first, because
                // mastopts and empprefs both declare foreign keys on its msp_id. SmartLocalDelete
                // drops the three tables in the reverse order.
                if (retainPreferences == 0)
                {
                    sql_string = new StringBuilder();
                    sql_string.Append("CREATE TABLE [mastpref] (");
                    sql_string.Append("msp_id integer NOT NULL,");
                    sql_string.Append("msp_validation ");
                    sql_string.Append(stringType);
                    sql_string.Append(" (50),");
                    sql_string.Append("msp_control_type ");
                    sql_string.Append(stringType);
                    sql_string.Append(" (20),");
                    sql_string.Append("msp_required integer,");
                    sql_string.Append("msp_default ");
                    sql_string.Append(stringType);
                    sql_string.Append(" (100),");
                    sql_string.Append("msp_entry_desc ");
                    sql_string.Append(stringType);
                    sql_string.Append(" (100),");
                    sql_string.Append("CONSTRAINT PK_mastpref PRIMARY KEY (msp_id))");
                    objSQLiteIO.ExecuteNonQuery(sql_string.ToString());

                    sql_string = new StringBuilder();
                    // Options belong to a mastpref entry through mso_msp_id. The key on mso_msp_id
                    // and mso_id lets the same option ID repeat under different preferences, and
                    // mso_disp_seq holds a display order.
                    sql_string.Append("CREATE TABLE [mastopts] (");
                    sql_string.Append("mso_msp_id integer NOT NULL,");
                    sql_string.Append("mso_id integer NOT NULL,");
                    sql_string.Append("mso_disp_seq integer,");
                    sql_string.Append("mso_option_desc ");
                    sql_string.Append(stringType);
                    sql_string.Append(" (100),");
                    sql_string.Append("mso_value ");
                    sql_string.Append(stringType);
                    sql_string.Append(" (100),");
                    sql_string.Append("CONSTRAINT PK_mastopts PRIMARY KEY (mso_msp_id,mso_id), ");
                    sql_string.Append("CONSTRAINT FK_mastopts_mastpref FOREIGN KEY (mso_msp_id) REFERENCES mastpref (msp_id) )");
                    objSQLiteIO.ExecuteNonQuery(sql_string.ToString());

                    sql_string = new StringBuilder();
                    // Each employee and office pair holds at most one value per preference,
                    // because all three IDs form the key. epp_label has no default and may be
                    // NULL.
                    sql_string.Append("CREATE TABLE [empprefs] (");
                    sql_string.Append("epp_emp_no integer NOT NULL,");
                    sql_string.Append("epp_off_no integer NOT NULL,");
                    sql_string.Append("epp_msp_id integer NOT NULL,");
                    sql_string.Append("epp_value ");
                    sql_string.Append(stringType);
                    sql_string.Append(" (100),");
                    sql_string.Append("epp_label ");
                    sql_string.Append(stringType);
                    sql_string.Append(" (150),");
                    sql_string.Append("CONSTRAINT PK_empprefs PRIMARY KEY (epp_emp_no,epp_off_no,epp_msp_id), ");
                    sql_string.Append("CONSTRAINT FK_empprefs_mastpref FOREIGN KEY (epp_msp_id) REFERENCES mastpref (msp_id) )");
                    objSQLiteIO.ExecuteNonQuery(sql_string.ToString());
                }

                sql_string = new StringBuilder();
                // Each FLOAT column here is written as its name plus foreignKey, which brings its
                // own comma, while the integer and text columns write their comma out. The type of
                // a column is changed by swapping foreignKey for an explicit type with a comma.
                sql_string.Append("CREATE TABLE [ASTWIPExpenses](");
                sql_string.Append("[WIPID] integer NOT NULL,");
                sql_string.Append("[TaxType1] integer,");
                sql_string.Append("[Tax1] " + foreignKey);
                sql_string.Append("[CurrencyID] integer,");
                sql_string.Append("[CurrencyAmount] " + foreignKey);
                sql_string.Append("[ExpenseID] integer,");
                sql_string.Append("[Supplier] " + stringType + " (50),");
                sql_string.Append("[ProvinceID] integer,");
                sql_string.Append("[TaxType2] integer,");
                sql_string.Append("[Tax2] " + foreignKey);
                sql_string.Append("[GrossAmount] " + foreignKey);
                sql_string.Append("[NetExpense] integer,");
                sql_string.Append("[ExpenseRate] " + foreignKey);
                sql_string.Append("[ExpenseAmount] " + foreignKey);
                sql_string.Append("[ExpenseGross] " + foreignKey);
                sql_string.Append("[ExpenseTax1] " + foreignKey);
                sql_string.Append("[ExpenseTax2] " + foreignKey);
                sql_string.Append("[ExpenseNet] " + foreignKey);
                sql_string.Append("[HomeRate] " + foreignKey);
                sql_string.Append("[HomeAmount] " + foreignKey);
                sql_string.Append("[HomeGross] " + foreignKey);
                sql_string.Append("[HomeTax1] " + foreignKey);
                sql_string.Append("[HomeTax2] " + foreignKey);
                sql_string.Append("[HomeNet] " + foreignKey);
                sql_string.Append("[FunctionalAmount] " + foreignKey);
                sql_string.Append("[NetAmount] " + foreignKey);
                sql_string.Append("[MarkupAmount] " + foreignKey);
                sql_string.Append("[RepaidAdjust] " + foreignKey);
                sql_string.Append("[ClaimPeriodID] integer,");
                sql_string.Append("[ClaimApprovedByID] integer,");
                sql_string.Append("[CountryID] integer,");
                sql_string.Append("[ExpenseCurrencyID] integer,");
                sql_string.Append("[Reference] " + stringType + " (12),");
                sql_string.Append("[ErrorStatus] integer,");
                sql_string.Append("[Units] " + foreignKey);
                sql_string.Append("[ApprovedBy] integer,");
                sql_string.Append("[ExpenseWIP] " + foreignKey);
                sql_string.Append("[FunctionalRate] " + foreignKey);
                sql_string.Append("[WipAmount] " + foreignKey);
                sql_string.Append("[ReceiptFile] " + stringType + " (255),");
                // FunctionalTaxPaid, FunctionalRecapture and GLCodeID come in through the step
                // from 26 to 27. The next three columns come in through the step from 32 to 33,
                // and RouteID and CalculatedUnits through the step from 33 to 34. Those ALTER
                // statements and these columns need to stay alike.
                sql_string.Append("[FunctionalTaxPaid] " + foreignKey);
                sql_string.Append("[FunctionalRecapture] " + foreignKey);
                sql_string.Append("[GLCodeID] integer DEFAULT 0, ");
                sql_string.Append("[ExpenseAnalysisItemID] integer DEFAULT 0, ");
                sql_string.Append("[GL_Dimension1ID] integer DEFAULT 0, ");
                sql_string.Append("[GL_Dimension2ID] integer DEFAULT 0, ");
                sql_string.Append("[RouteID] integer DEFAULT 0, ");
                sql_string.Append("[CalculatedUnits] " + foreignKey);
                // There is one expense row per WIPID. This uses the same ID space as the time
                // entries in PELNELINTimeTrans, so an expense entry is keyed by its WIP ID.
                sql_string.Append("CONSTRAINT [PK_ASTWIPExpenses] PRIMARY KEY ([WIPID] ) )");
                objSQLiteIO.ExecuteNonQuery(sql_string.ToString());

                sql_string = new StringBuilder();
                // Currencies are keyed by CurrencyID. FloatingRate and DecimalPlaces have no
                // default and are NULL when an insert leaves them out.
                sql_string.Append("CREATE TABLE [PELNELINCurrency](");
                sql_string.Append("[CurrencyID] integer NOT NULL,");
                sql_string.Append("[CurrencyName] " + stringType + " (25),");
                sql_string.Append("[CurrencySymbol] " + stringType + " (5),");
                sql_string.Append("[FloatingRate] integer,");
                sql_string.Append("[DecimalPlaces] integer,");
                sql_string.Append("CONSTRAINT [PK_PELNELINCurrency] PRIMARY KEY ([CurrencyID]) )");
                objSQLiteIO.ExecuteNonQuery(sql_string.ToString());

                sql_string = new StringBuilder();
                // Expense types are keyed by ExpenseID, and the rate, tax and markup amounts are
                // FLOAT through foreignKey. Hide, NonChargeable and the other early flags have no
                // default, while the flags from OverrideRateCurrency on default to 0.
                sql_string.Append("CREATE TABLE [PELNELINExpenses](");
                sql_string.Append("[ExpenseID] integer NOT NULL,");
                sql_string.Append("[ExpenseDesc] " + stringType + "(50),");
                sql_string.Append("[ExpenseRate] " + foreignKey);
                sql_string.Append("[IsUnitRate] integer,");
                sql_string.Append("[UnitDesc] " + stringType + "(50),");
                sql_string.Append("[ChargeAcID] integer,");
                sql_string.Append("[Tax] " + foreignKey);
                sql_string.Append("[NonChargeable] integer,");
                sql_string.Append("[TaxType1] integer,");
                sql_string.Append("[ForceDetails] integer,");
                sql_string.Append("[Hide] integer,");
                sql_string.Append("[RechargeType] integer,");
                sql_string.Append("[Markup] " + foreignKey);
                sql_string.Append("[BackOfficeType] integer,");
                sql_string.Append("[EditUnitRate] integer,");
                sql_string.Append("[OverrideRateCurrency] integer DEFAULT 0,");
                sql_string.Append("[OverrideDP] integer DEFAULT 0,");
                // The columns from TaxFactoringApplies to the end reach older databases through
                // the steps from 26, 28, 30, 32 and 34 in CheckLocalDBVersion. A column added here
                // also needs its own step there.
                sql_string.Append("[TaxFactoringApplies] integer DEFAULT 0,");
                sql_string.Append("[RecapturingApplies] integer DEFAULT 0,");
                sql_string.Append("[DisableTaxEditing] integer DEFAULT 0,");
                sql_string.Append("[Tooltip] " + stringType + "(255),");
                sql_string.Append("[Lvl1ID] integer DEFAULT 0,");
                sql_string.Append("[Lvl2ID] integer DEFAULT 0,");
                sql_string.Append("[Lvl3ID] integer DEFAULT 0,");
                sql_string.Append("[Lvl4ID] integer DEFAULT 0,");
                sql_string.Append("[Lvl5ID] integer DEFAULT 0,");
                sql_string.Append("[ExpenseAnalysisID] integer DEFAULT 0,");
                sql_string.Append("[PerDiemExpense] integer DEFAULT 0,");
                sql_string.Append("[UseMaps] integer DEFAULT 0,");
                // ExpenseReceiptsThreshold is the last column, and the comma in foreignKey is what
                // separates it from the key constraint. The step from 34 to 35 adds it to older
                // databases without that comma.
                sql_string.Append("[ExpenseReceiptsThreshold] " + foreignKey);
                sql_string.Append("CONSTRAINT [PK_PELNELINExpenses] PRIMARY KEY ([ExpenseID]))");
                objSQLiteIO.ExecuteNonQuery(sql_string.ToString());

                sql_string = new StringBuilder();
                // Countries are keyed by CountryID. CountryName is written as explicitly
                // NULL-able; TaxRules, DefaultCurrencyID and Hide have no default.
                sql_string.Append("CREATE TABLE [PELNELINCountries](");
                sql_string.Append("[CountryID] integer NOT NULL,");
                sql_string.Append("[CountryName] " + stringType + " (100) NULL,");
                sql_string.Append("[TaxRules] integer,");
                sql_string.Append("[DefaultCurrencyID] integer,");
                sql_string.Append("[Hide] integer,");
                sql_string.Append("CONSTRAINT [PK_PELNELINCountries] PRIMARY KEY ([CountryID]))");
                objSQLiteIO.ExecuteNonQuery(sql_string.ToString());

                sql_string = new StringBuilder();
                // The key on CountryID and CurrencyID allows each currency once per country, and
                // Hide is stored for each pair.
                sql_string.Append("CREATE TABLE [PELNELINCountryCurrencies](");
                sql_string.Append("[CountryID] integer NOT NULL,");
                sql_string.Append("[CurrencyID] integer NOT NULL,");
                sql_string.Append("[Hide] integer,");
                sql_string.Append("CONSTRAINT [PK_PELNELINCountryCurrencies] PRIMARY KEY ([CountryID],[CurrencyID]))");
                objSQLiteIO.ExecuteNonQuery(sql_string.ToString());

                sql_string = new StringBuilder();
                // Per-country tax settings for an expense type, one row per ExpenseID and
                // CountryID. UnitRate, Markup and OverrideRate are FLOAT through foreignKey.
                sql_string.Append("CREATE TABLE [PELNELINExpensesVAT](");
                sql_string.Append("[ExpenseID] integer NOT NULL,");
                sql_string.Append("[CountryID] integer NOT NULL,");
                sql_string.Append("[TaxID] integer NULL,");
                sql_string.Append("[UnitRate] " + foreignKey);
                sql_string.Append("[Markup] " + foreignKey);
                sql_string.Append("[Overridden] integer NULL,");
                sql_string.Append("[OverrideRate] " + foreignKey);
                sql_string.Append("CONSTRAINT [PK_tblExpensesVAT] PRIMARY KEY ([ExpenseID] ,[CountryID]))");
                objSQLiteIO.ExecuteNonQuery(sql_string.ToString());

                sql_string = new StringBuilder();
                // Tax codes are keyed by VATID. Rate is FLOAT through foreignKey, and ProvinceID
                // and CountryID have no default.
                sql_string.Append("CREATE TABLE [ASTVAT](");
                sql_string.Append("[VATID] integer NOT NULL,");
                sql_string.Append("[Desc] " + stringType + "(30) NULL,");
                sql_string.Append("[Rate] " + foreignKey);
                sql_string.Append("[ProvinceID] integer,");
                sql_string.Append("[CountryID] integer,");
                sql_string.Append("[DefaultRate] integer,");
                sql_string.Append("CONSTRAINT [PK_tblVAT] PRIMARY KEY ([VATID]))");
                objSQLiteIO.ExecuteNonQuery(sql_string.ToString());

                sql_string = new StringBuilder();
                sql_string.Append("CREATE TABLE [PELNELINProvince](");
                sql_string.Append("[ProvinceID] integer NOT NULL,");
                sql_string.Append("[Province] " + stringType + "(25) NULL,");
                sql_string.Append("[SalesTaxRule] integer NULL,");
                // The constraint is named PK_ASTVAT while the table is PELNELINProvince. Constraint
                // names only have to be unique within their own table, so this does not clash with
                // the key on ASTVAT.
                sql_string.Append("CONSTRAINT [PK_ASTVAT] PRIMARY KEY ([ProvinceID]))");
                objSQLiteIO.ExecuteNonQuery(sql_string.ToString());

                sql_string = new StringBuilder();
                // One refresh record per StaffID and Key, both required. RefreshedTimeStamp is
                // held as TEXT, not DATETIME, so it keeps whatever text form is written to it.
                sql_string.Append("CREATE TABLE [PELNELINRefresh](");
                sql_string.Append("[StaffID] integer NOT NULL,");
                sql_string.Append("[Key] " + stringType + "(30) NOT NULL,");
                sql_string.Append("[RefreshedTimeStamp] " + stringType + "(30) NULL,");
                sql_string.Append("CONSTRAINT [PK_PELNELINRefresh] PRIMARY KEY ([StaffID],[Key]))");
                objSQLiteIO.ExecuteNonQuery(sql_string.ToString());

                sql_string = new StringBuilder();
                // The key covers the login and timesheet staff IDs but not RestrictionID, so each
                // login holds exactly one restriction per timesheet staff member.
                sql_string.Append("CREATE TABLE [PELNELINLoginRestrictions](");
                sql_string.Append("[LoginStaffID] integer NOT NULL,");
                sql_string.Append("[TimesheetStaffID] integer NOT NULL,");
                sql_string.Append("[RestrictionID] integer NOT NULL,");
                sql_string.Append("CONSTRAINT [PK_PELNELINLoginRestrictions] PRIMARY KEY ([LoginStaffID],[TimesheetStaffID]))");
                objSQLiteIO.ExecuteNonQuery(sql_string.ToString());

                sql_string = new StringBuilder();
                // Holidays are keyed by PublicHolidayID alone, and JurisdictionID is required.
                // Hours is FLOAT through foreignKey.
                sql_string.Append("CREATE TABLE [PELNELINPublicHolidays](");
                sql_string.Append("[PublicHolidayID] integer NOT NULL,");
                sql_string.Append("[JurisdictionID] integer NOT NULL,");
                sql_string.Append("[HolidayDate] DATETIME NULL,");
                sql_string.Append("[Holiday] " + stringType + "(50) NULL,");
                sql_string.Append("[Hours] " + foreignKey);
                sql_string.Append("[StartTime] integer NULL,");
                sql_string.Append("[ChargeAcID] integer NULL,");
                sql_string.Append("CONSTRAINT [PK_PELNELINPublicHolidays] PRIMARY KEY ([PublicHolidayID]))");
                objSQLiteIO.ExecuteNonQuery(sql_string.ToString());

                sql_string = new StringBuilder();
                // This table, the two that follow and ASTVATRates are also created by the step
                // from 26 to 27 in CheckLocalDBVersion with the same text. An edit to one
                // definition needs the same edit in the other.
                sql_string.Append("CREATE TABLE [PELNELINExpensesRejectionReasons](");
                sql_string.Append("[ExpenseRejectionID] integer NOT NULL,");
                sql_string.Append("[RejectionReason] " + stringType + "(100) NULL,");
                sql_string.Append("CONSTRAINT [PK_PELNELINExpensesRejectionReasons] PRIMARY KEY ([ExpenseRejectionID]))");
                objSQLiteIO.ExecuteNonQuery(sql_string.ToString());

                sql_string = new StringBuilder();
                // Deductible percentages are dated per expense. ApplyDate is part of the key, so
                // each expense holds one percentage for each apply date.
                sql_string.Append("CREATE TABLE [PELNELINExpensesVATDeductible](");
                sql_string.Append("[ExpenseID] integer NOT NULL,");
                sql_string.Append("[ApplyDate] DATETIME,");
                sql_string.Append("[PercentDeductible] " + foreignKey);
                sql_string.Append("CONSTRAINT [PK_PELNELINExpensesVATDeductible] PRIMARY KEY ([ExpenseID],[ApplyDate]))");
                objSQLiteIO.ExecuteNonQuery(sql_string.ToString());

                sql_string = new StringBuilder();
                // Recapture percentages are held per expense, province and apply date, all three
                // forming the key.
                sql_string.Append("CREATE TABLE [PELNELINExpensesRecaptureRate](");
                sql_string.Append("[ExpenseID] integer NOT NULL,");
                sql_string.Append("[ProvinceID] integer NOT NULL,");
                sql_string.Append("[ApplyDate] DATETIME,");
                sql_string.Append("[PercentRecapture] " + foreignKey);
                sql_string.Append("CONSTRAINT [PK_PELNELINExpensesRecaptureRate] PRIMARY KEY ([ExpenseID],[ProvinceID],[ApplyDate]))");
                objSQLiteIO.ExecuteNonQuery(sql_string.ToString());

                sql_string = new StringBuilder();
                // Tax rates are keyed by rate type, province, tax code and apply date, so one code
                // can carry a dated history of rates in each province.
                sql_string.Append("CREATE TABLE [ASTVATRates](");
                sql_string.Append("[RateTypeID] integer NOT NULL,");
                sql_string.Append("[ProvinceID] integer NOT NULL,");
                sql_string.Append("[VATID] integer NOT NULL,");
                sql_string.Append("[ApplyDate] DATETIME,");
                sql_string.Append("[Rate] " + foreignKey);
                sql_string.Append("CONSTRAINT [PK_ASTVATRates] PRIMARY KEY ([RateTypeID],[ProvinceID],[VATID],[ApplyDate]))");
                objSQLiteIO.ExecuteNonQuery(sql_string.ToString());

                sql_string = new StringBuilder();
                // The step from 26 to 27 creates this table without NominalID, and the step from
                // 27 to 28 then adds NominalID as NOT NULL with default 0. A fresh build declares
                // it here as a plain integer.
                sql_string.Append("CREATE TABLE [ASTGLCodes](");
                sql_string.Append("[GLCodeID] integer NOT NULL,");
                sql_string.Append("[Code] " + stringType + "(50),");
                sql_string.Append("[Description] " + stringType + "(255),");
                sql_string.Append("[IsChargeableExp] integer,");
                sql_string.Append("[NominalID] integer,");
                sql_string.Append("[IsNonChargeableExp] integer,");
                sql_string.Append("CONSTRAINT [PK_ASTGLCodes] PRIMARY KEY ([GLCodeID]))");
                objSQLiteIO.ExecuteNonQuery(sql_string.ToString());

                sql_string = new StringBuilder();
                // Expense statuses are keyed by ExpenseStatusID, with Submitted, WIPApproved,
                // ClaimApproved and Rejection as integer columns that have no default.
                sql_string.Append("CREATE TABLE [PELNELINExpensesStatuses](");
                sql_string.Append("[ExpenseStatusID] integer NOT NULL,");
                sql_string.Append("[Status] integer,");
                sql_string.Append("[Description] " + stringType + "(50),");
                sql_string.Append("[Submitted] integer,");
                sql_string.Append("[WIPApproved] integer,");
                sql_string.Append("[ClaimApproved] integer,");
                sql_string.Append("[Rejection] integer,");
                sql_string.Append("CONSTRAINT [PK_PELNELINExpensesStatuses] PRIMARY KEY ([ExpenseStatusID]))");
                objSQLiteIO.ExecuteNonQuery(sql_string.ToString());

                sql_string = new StringBuilder();
                // One receipt row per WipID. The step from 31 to 32 creates the same table for
                // older databases.
                sql_string.Append("CREATE TABLE [PELNELINReceipts](");
                sql_string.Append("[WipID] integer NOT NULL,");
                sql_string.Append("[Status] integer,");
                sql_string.Append("[Filename] " + stringType + "(250),");
                sql_string.Append("[OriginalWipID] integer,");
                sql_string.Append("CONSTRAINT [PK_PELNELINReceipts] PRIMARY KEY ([WipID]))");
                objSQLiteIO.ExecuteNonQuery(sql_string.ToString());

                sql_string = new StringBuilder();
                // This table and the five after it are also created by the step from 32 to 33 in
                // CheckLocalDBVersion with matching text. They are keyed here by the pair Lvl and
                // LvlID.
                sql_string.Append("CREATE TABLE [PELNELINExpenseLvl](");
                sql_string.Append("[Lvl] integer NOT NULL,");
                sql_string.Append("[LvlID] integer NOT NULL,");
                sql_string.Append("[Description] " + stringType + "(255),");
                sql_string.Append("CONSTRAINT [PK_PELNELINExpenseLvl] PRIMARY KEY ([Lvl],[LvlID]))");
                objSQLiteIO.ExecuteNonQuery(sql_string.ToString());


                sql_string = new StringBuilder();
                // Per-diem items are keyed by PerDiemID alone. ExpenseID is required, and Value is
                // FLOAT through foreignKey.
                sql_string.Append("CREATE TABLE [PELNELINExpensePerDiem](");
                sql_string.Append("[PerDiemID] integer NOT NULL,");
                sql_string.Append("[ExpenseID] integer NOT NULL,");
                sql_string.Append("[LabelText] " + stringType + "(50),");
                sql_string.Append("[Value] " + foreignKey);
                sql_string.Append("CONSTRAINT [PK_PELNELINExpensePerDiem] PRIMARY KEY ([PerDiemID]))");
                objSQLiteIO.ExecuteNonQuery(sql_string.ToString());


                sql_string = new StringBuilder();
                // This links WIP entries to per-diem items. The two-column key lets one WIPID
                // carry several items, each item only once.
                sql_string.Append("CREATE TABLE [ASTWIPExpensePerDiem](");
                sql_string.Append("[WIPID] integer NOT NULL,");
                sql_string.Append("[PerDiemID] integer NOT NULL,");
                sql_string.Append("CONSTRAINT [PK_ASTWIPExpensePerDiem] PRIMARY KEY ([WIPID],[PerDiemID]))");
                objSQLiteIO.ExecuteNonQuery(sql_string.ToString());

                sql_string = new StringBuilder();
                sql_string.Append("CREATE TABLE [PELNELINExpenseAnalysis](");
                sql_string.Append("[AnalysisID] integer NOT NULL,");
                sql_string.Append("[AnalysisName] " + stringType + "(255),");
                sql_string.Append("[Hide] integer DEFAULT 0,");
                sql_string.Append("CONSTRAINT [PK_PELNELINExpenseAnalysis] PRIMARY KEY ([AnalysisID]))");
                objSQLiteIO.ExecuteNonQuery(sql_string.ToString());

                sql_string = new StringBuilder();
                // Analysis items are keyed by AnalysisItemID and carry a required AnalysisID.
                // ValidFrom and ValidTo have no default, so either one may be NULL.
                sql_string.Append("CREATE TABLE [PELNELINExpenseAnalysisItem](");
                sql_string.Append("[AnalysisItemID] integer NOT NULL,");
                sql_string.Append("[AnalysisID] integer NOT NULL,");
                sql_string.Append("[AnalysisItemName] " + stringType + "(255),");
                sql_string.Append("[AnalysisItemCode] integer DEFAULT 0,");
                sql_string.Append("[Hide] integer DEFAULT 0,");
                sql_string.Append("ValidFrom DATETIME, ");
                sql_string.Append("ValidTo DATETIME, ");
                sql_string.Append("CONSTRAINT [PK_PELNELINExpenseAnalysisItem] PRIMARY KEY ([AnalysisItemID]))");
                objSQLiteIO.ExecuteNonQuery(sql_string.ToString());

                sql_string = new StringBuilder();
                // GL dimension names are keyed by the pair GLDimension and GLDimensionID, so the
                // same ID can appear once in each dimension.
                sql_string.Append("CREATE TABLE [ASTGLDimension](");
                sql_string.Append("[GLDimension] integer NOT NULL,");
                sql_string.Append("[GLDimensionID] integer NOT NULL,");
                sql_string.Append("[GLDimensionName] " + stringType + "(255),");
                sql_string.Append("CONSTRAINT [PK_ASTGLDimension] PRIMARY KEY ([GLDimension],[GLDimensionID]))");
                objSQLiteIO.ExecuteNonQuery(sql_string.ToString());

                // PELNELINLocalDBVersion holds a single row. The UPDATE changes it if it is already
                // there. If zero rows are affected, the table is empty, for example right after
                // the CREATE above, so the row is inserted. This way a rebuild never leaves two
                // version rows.
                if (objSQLiteIO.ExecuteNonQuery("UPDATE PELNELINLocalDBVersion SET Version = ?", localDBVersion) == 0)
                {
                    // This runs only when the UPDATE matched no row, which is the case right after
                    // the CREATE above. Here the version is passed as a parameter, while the steps
                    // in CheckLocalDBVersion write their numbers as literals.
                    objSQLiteIO.ExecuteNonQuery("INSERT INTO PELNELINLocalDBVersion (Version) values (?)", localDBVersion);
                }
                
                // The method returns 0 once every statement has been issued. It does not look at
                // the results of the individual CREATE or version statements.
                return 0;
            }
            return -1;
        }

        /// <summary>
        /// Drops one table with a plain DROP TABLE and no IF EXISTS, so SQLite fails the statement
        /// when the table is missing. The name is concatenated into the SQL without quoting, so it
        /// must be a bare identifier like the fixed names SmartLocalDelete passes. SQLite removes a
        /// table's indexes along with it.
        /// </summary>
        static void DropTable(string tableName)
        {
            System.Text.StringBuilder sql_string = new System.Text.StringBuilder();
            
            sql_string.Append("DROP TABLE ");
            sql_string.Append(tableName);

            // Each call opens its own PmsSqliteIO on the local connection instead of using an
            // instance from the caller.
            var objSQLiteIO = new PmsSqliteIO(PmsSqliteDB.localConnect);

            objSQLiteIO.ExecuteNonQuery(sql_string.ToString());
        }

        public static void InsertMasterData()
        {
        }
        public static void InsertMasterData(int employee, int office)
        {
        }

        /// <summary>
        /// Issues a DROP for every table, except the client-and-job group when retainPortfolio is
        /// nonzero and the preference group when retainPreferences is nonzero.
        /// PELNELINLocalDBVersion is always dropped, so the stored version is gone until
        /// SmartLocalBuild recreates the table and writes localDBVersion.
        /// </summary>
        static public bool SmartLocalDelete(int retainPortfolio, int retainPreferences)
        {
            // deleteLocal is set to 1 here, so the drops below run on every call.
            int deleteLocal = 1;
            System.Data.DataSet objDataSet = new System.Data.DataSet();
            System.Text.StringBuilder sql_string = new System.Text.StringBuilder();
            var objSQLiteIO = new PmsSqliteIO(PmsSqliteDB.localConnect);
            
            if (deleteLocal != 0)
            {
                // When either group is kept, the version check runs first with connectedOnline
                // false. That applies any pending steps against the existing tables, and with
                // false it can only return a status, never call SmartLocalBuild. A build that
                // called this method is therefore not entered a second time. The returned string
                // is not used here.
                if (retainPortfolio != 0 || retainPreferences != 0)
                {
                    CheckLocalDBVersion(false);
                }


                // Error handling on this method's PmsSqliteIO is switched off for the drops and
                // switched back on once they have all been issued.
                objSQLiteIO.ErrorHandlerEnabled = false;
                if (retainPortfolio == 0)
                {
                    // Tables that reference others are dropped first: the two history tables, then
                    // PELNELINJobs, then PELNELINClients. This is the reverse of the order in which they are
                    // created.
                    DropTable("PELNELINJobHistory");
                    // Both history tables point into PELNELINJobs or PELNELINClients, so they are
                    // dropped before the tables they reference, and PELNELINJobs goes before
                    // PELNELINClients for the same reason.
                    DropTable("PELNELINClientHistory");
                    DropTable("PELNELINJobs");
                    DropTable("PELNELINClients");
                }

                // Each table that SmartLocalBuild creates outside the two kept groups has a
                // DropTable here. A table added to the build needs a matching DropTable, or a
                // rebuild with dropTables true meets the old table when it issues its CREATE
                // TABLE.
                DropTable("PELNELINTimeTrans");
                DropTable("logindata");
                DropTable("expenses");
                DropTable("PELNELINTimesheet");
                // PELNELINChargeAcJobType is dropped before PELNELINChargeAccs, and its ChargeAcID
                // index goes with it.
                DropTable("PELNELINChargeAcJobType");
                DropTable("PELNELINChargeAccs");
                DropTable("PELNELINPartner");
                DropTable("PELNELINManager");
                DropTable("PELNELINSupervisor");
                DropTable("PELNELINUserDetails");
                DropTable("PELNELINUserRates");
                DropTable("PELNELINStage");
                DropTable("lsystem");
                DropTable("PELNELINLocalDBVersion");
                DropTable("PELNELINCaptions");
                DropTable("PELNELINTimesheetNote");
                DropTable("PELNELINSystem");
                DropTable("PELNELINAuthority");
                DropTable("PELNELINState");
                DropTable("PELNELINJobState");
                DropTable("ASTWIPExpenses");
                DropTable("PELNELINCurrency");
                DropTable("PELNELINExpenses");
                DropTable("PELNELINExpenseLvl");
                DropTable("PELNELINExpensePerDiem");
                DropTable("ASTWIPExpensePerDiem");
                DropTable("PELNELINExpenseAnalysis");
                DropTable("PELNELINExpenseAnalysisItem");
                DropTable("ASTGLDimension");
                DropTable("PELNELINCountries");
                DropTable("PELNELINCountryCurrencies");
                DropTable("PELNELINExpensesVAT");
                DropTable("ASTVAT");
                DropTable("PELNELINProvince");
                DropTable("PELNELINRefresh");
                DropTable("PELNELINLoginRestrictions");
                DropTable("PELNELINPublicHolidays");
                DropTable("PELNELINNominalAccs");
                DropTable("PELNELINExpensesRejectionReasons");
                DropTable("PELNELINExpensesVATDeductible");
                DropTable("PELNELINExpensesRecaptureRate");
                DropTable("ASTVATRates");
                DropTable("ASTGLCodes");
                DropTable("PELNELINExpensesStatuses");
                DropTable("PELNELINReceipts");
                if (retainPreferences == 0)
                {
                    // Children first: empprefs and mastopts both reference mastpref, so mastpref
                    // is dropped last in this group.
                    DropTable("empprefs");
                    DropTable("mastopts");
                    DropTable("mastpref");
                }

                objSQLiteIO.ErrorHandlerEnabled = true;
            }
            // deleteLocal is always 1, so this returns true. The value does not reflect whether
            // any single DROP succeeded.
            return deleteLocal == 0 ? false : true;

        }

        // This method checks to make sure that the local database scheme is the required version
        // If it is, great - no work to do. However, if it's not a then a migration has to be run to bring it to the correct version.
        static public string CheckLocalDBVersion(bool connectedOnline)
        {
            // retVal is never changed, so callers get the empty string whenever the final version
            // matches localDBVersion, whether it matched at once or after the steps.
            string retVal = "";
            const string stringType = "TEXT";
            const string foreignKey = "FLOAT,";
            // The NoComma forms are used with ALTER TABLE ADD COLUMN, which takes a single column
            // definition, so a trailing comma there would be a syntax error. The comma forms serve
            // the CREATE TABLE bodies in the steps.
            const string foreignKeyNoComma = "FLOAT";
            const string stringTypeNoComma = "TEXT";

            var objSQLiteIO = new PmsSqliteIO(PmsSqliteDB.localConnect);
            // Error handling is off from here on, including while the version is read, and is
            // switched back on just before the final decision.
            objSQLiteIO.ErrorHandlerEnabled = false;
            System.Text.StringBuilder sql_string = new System.Text.StringBuilder();
            int actualDBVersion = 0;
            int result = 0;

            // When no value comes back, actualDBVersion stays 0. That falls into the below-4 case
            // and is handled by the rebuild decision at the end.
            object sqlResult = objSQLiteIO.SelectScalar("SELECT Version FROM PELNELINLocalDBVersion");

            if (sqlResult != null)
            {
                // Convert.ToInt32 accepts whatever numeric type the provider returns for the
                // integer column, so the comparisons below work on a plain int.
                actualDBVersion = Convert.ToInt32(sqlResult);
            }
           

            // No step is needed when the numbers already agree. For example, a stored 35 against a
            // localDBVersion of 35 returns the empty string at once.
            if (actualDBVersion == localDBVersion)
            {
                return "";
            }

            bool rebuildFromScratch = false;

            // Stored versions from 4 upward set rebuildFromScratch before any step runs, and that
            // flag then makes the end of the method report NEEDSREBUILD even when online if the
            // steps fall short. Versions 4 to 25 match no step and so always end that way, as does
            // any number above localDBVersion, such as 36. Versions 0 to 3 leave the flag false.
            if (actualDBVersion >= 4)
            {
                rebuildFromScratch = true;
                // The steps are separate if blocks, not else-if, and each one tests the value the
                // previous block may have just raised. A single call therefore walks a database
                // from 26 through every step to 35. A step that does not raise the value stops the
                // walk there, and anything thrown inside the try is caught, keeping the last
                // version reached.
                try
                {
                    // The step from 26 to 27 adds columns to PELNELINUserDetails, PELNELINSystem,
                    // PELNELINTimeTrans, ASTWIPExpenses and PELNELINExpenses, then creates six
                    // tables with text matching SmartLocalBuild. The one exception is ASTGLCodes,
                    // which gets NominalID only in the next step.
                    if (actualDBVersion == 26)
                    {
                        // Each ALTER or UPDATE result is stored in result and overwritten by the
                        // next statement. Only the row count of the version write decides whether
                        // a step counts as done. In SQLite, ADD COLUMN fails for a column that
                        // already exists, and a NOT NULL column needs a non-null default, which is
                        // why these carry DEFAULT 0.
                        result = objSQLiteIO.ExecuteNonQuery("ALTER TABLE PELNELINUserDetails ADD COLUMN [ProvinceID] integer DEFAULT 0 NOT NULL", new object[] { });
                        result = objSQLiteIO.ExecuteNonQuery("UPDATE PELNELINUserDetails SET [ProvinceID] = 0 WHERE [ProvinceID] IS NULL", new object[] { });

                        result = objSQLiteIO.ExecuteNonQuery("ALTER TABLE PELNELINSystem ADD COLUMN [BespokeOption4] integer DEFAULT 0 NOT NULL", new object[] { });
                        result = objSQLiteIO.ExecuteNonQuery("ALTER TABLE PELNELINSystem ADD COLUMN [BespokeOption5] integer DEFAULT 0 NOT NULL", new object[] { });
                        result = objSQLiteIO.ExecuteNonQuery("ALTER TABLE PELNELINSystem ADD COLUMN [BespokeOption6] integer DEFAULT 0 NOT NULL", new object[] { });
                        result = objSQLiteIO.ExecuteNonQuery("ALTER TABLE PELNELINSystem ADD COLUMN [CanadianExpensesStyle] integer DEFAULT 0 NOT NULL", new object[] { });
                        result = objSQLiteIO.ExecuteNonQuery("UPDATE PELNELINSystem SET BespokeOption4 = 0, BespokeOption5 = 0, BespokeOption6 = 0, CanadianExpensesStyle = 0 WHERE CanadianExpensesStyle IS NULL", new object[] { });

                        result = objSQLiteIO.ExecuteNonQuery("ALTER TABLE PELNELINTimeTrans ADD COLUMN tt_WIPStatusID integer DEFAULT 0", new object[] { });
                        result = objSQLiteIO.ExecuteNonQuery("ALTER TABLE PELNELINTimeTrans ADD COLUMN tt_WIPLastStatusProcessedByID integer DEFAULT 0", new object[] { });
                        result = objSQLiteIO.ExecuteNonQuery("ALTER TABLE PELNELINTimeTrans ADD COLUMN tt_WIPStatusAssignedToID integer DEFAULT 0", new object[] { });
                        result = objSQLiteIO.ExecuteNonQuery("ALTER TABLE PELNELINTimeTrans ADD COLUMN tt_WIPRejectionID integer DEFAULT 0", new object[] { });
                        result = objSQLiteIO.ExecuteNonQuery("UPDATE PELNELINTimeTrans SET tt_WIPStatusID = 0, tt_WIPLastStatusProcessedByID = 0, tt_WIPStatusAssignedToID = 0, tt_WIPRejectionID = 0 WHERE tt_WIPRejectionID IS NULL");

                        result = objSQLiteIO.ExecuteNonQuery("ALTER TABLE ASTWIPExpenses ADD COLUMN FunctionalTaxPaid " + foreignKeyNoComma);
                        result = objSQLiteIO.ExecuteNonQuery("ALTER TABLE ASTWIPExpenses ADD COLUMN FunctionalRecapture " + foreignKeyNoComma);
                        result = objSQLiteIO.ExecuteNonQuery("ALTER TABLE ASTWIPExpenses ADD COLUMN GLCodeID integer DEFAULT 0");

                        result = objSQLiteIO.ExecuteNonQuery("ALTER TABLE PELNELINExpenses ADD COLUMN [TaxFactoringApplies] integer DEFAULT 0");
                        result = objSQLiteIO.ExecuteNonQuery("ALTER TABLE PELNELINExpenses ADD COLUMN [RecapturingApplies] integer DEFAULT 0");
                        result = objSQLiteIO.ExecuteNonQuery("UPDATE PELNELINExpenses SET TaxFactoringApplies = 0, RecapturingApplies = 0 WHERE RecapturingApplies IS NULL");

                        sql_string = new StringBuilder();
                        sql_string.Append("CREATE TABLE [PELNELINExpensesRejectionReasons](");
                        sql_string.Append("[ExpenseRejectionID] integer NOT NULL,");
                        sql_string.Append("[RejectionReason] " + stringType + "(100) NULL,");
                        sql_string.Append("CONSTRAINT [PK_PELNELINExpensesRejectionReasons] PRIMARY KEY ([ExpenseRejectionID]))");
                        objSQLiteIO.ExecuteNonQuery(sql_string.ToString());

                        sql_string = new StringBuilder();
                        sql_string.Append("CREATE TABLE [PELNELINExpensesVATDeductible](");
                        sql_string.Append("[ExpenseID] integer NOT NULL,");
                        sql_string.Append("[ApplyDate] DATETIME,");
                        sql_string.Append("[PercentDeductible] " + foreignKey);
                        sql_string.Append("CONSTRAINT [PK_PELNELINExpensesVATDeductible] PRIMARY KEY ([ExpenseID],[ApplyDate]))");
                        objSQLiteIO.ExecuteNonQuery(sql_string.ToString());

                        sql_string = new StringBuilder();
                        sql_string.Append("CREATE TABLE [PELNELINExpensesRecaptureRate](");
                        sql_string.Append("[ExpenseID] integer NOT NULL,");
                        sql_string.Append("[ProvinceID] integer NOT NULL,");
                        sql_string.Append("[ApplyDate] DATETIME,");
                        sql_string.Append("[PercentRecapture] " + foreignKey);
                        sql_string.Append("CONSTRAINT [PK_PELNELINExpensesRecaptureRate] PRIMARY KEY ([ExpenseID],[ProvinceID],[ApplyDate]))");
                        objSQLiteIO.ExecuteNonQuery(sql_string.ToString());

                        sql_string = new StringBuilder();
                        sql_string.Append("CREATE TABLE [ASTVATRates](");
                        sql_string.Append("[RateTypeID] integer NOT NULL,");
                        sql_string.Append("[ProvinceID] integer NOT NULL,");
                        sql_string.Append("[VATID] integer NOT NULL,");
                        sql_string.Append("[ApplyDate] DATETIME,");
                        sql_string.Append("[Rate] " + foreignKey);
                        sql_string.Append("CONSTRAINT [PK_ASTVATRates] PRIMARY KEY ([RateTypeID],[ProvinceID],[VATID],[ApplyDate]))");
                        objSQLiteIO.ExecuteNonQuery(sql_string.ToString());

                        sql_string = new StringBuilder();
                        sql_string.Append("CREATE TABLE [ASTGLCodes](");
                        sql_string.Append("[GLCodeID] integer NOT NULL,");
                        sql_string.Append("[Code] " + stringType + "(50),");
                        sql_string.Append("[Description] " + stringType + "(255),");
                        sql_string.Append("[IsChargeableExp] integer,");
                        sql_string.Append("[IsNonChargeableExp] integer,");
                        sql_string.Append("CONSTRAINT [PK_ASTGLCodes] PRIMARY KEY ([GLCodeID]))");
                        objSQLiteIO.ExecuteNonQuery(sql_string.ToString());

                        sql_string = new StringBuilder();
                        sql_string.Append("CREATE TABLE [PELNELINExpensesStatuses](");
                        sql_string.Append("[ExpenseStatusID] integer NOT NULL,");
                        sql_string.Append("[Status] integer,");
                        sql_string.Append("[Description] " + stringType + "(50),");
                        sql_string.Append("[Submitted] integer,");
                        sql_string.Append("[WIPApproved] integer,");
                        sql_string.Append("[ClaimApproved] integer,");
                        sql_string.Append("[Rejection] integer,");
                        sql_string.Append("CONSTRAINT [PK_PELNELINExpensesStatuses] PRIMARY KEY ([ExpenseStatusID]))");
                        objSQLiteIO.ExecuteNonQuery(sql_string.ToString());


                        // The step is recorded by updating the version row, or by inserting one
                        // when the UPDATE touched nothing. result ends as 1 only when exactly one
                        // row was written, and only then is actualDBVersion raised. With two
                        // version rows the UPDATE returns 2, so the walk stops at 26 and the
                        // method reports NEEDSREBUILD.
                        result = objSQLiteIO.ExecuteNonQuery("UPDATE PELNELINLocalDBVersion SET Version = 27");
                        if (result == 0)
                        {
                            result = objSQLiteIO.ExecuteNonQuery("INSERT INTO PELNELINLocalDBVersion (Version) values (27)"); /* first time */
                        }
                        if (result == 1)
                        {
                            // Scheme change has happened successfully, so bump local version up to 27
                            actualDBVersion = 27;
                        }
                    }
                    // Adds NominalID to the ASTGLCodes table created in the previous step, as NOT
                    // NULL with default 0 so that rows already there receive 0.
                    if (actualDBVersion == 27)
                    {
                        result = objSQLiteIO.ExecuteNonQuery("ALTER TABLE ASTGLCodes ADD COLUMN [NominalID] integer DEFAULT 0 NOT NULL");
                        result = objSQLiteIO.ExecuteNonQuery("UPDATE ASTGLCodes SET [NominalID] = 0 WHERE [NominalID] IS NULL");

                        result = objSQLiteIO.ExecuteNonQuery("UPDATE PELNELINLocalDBVersion SET Version = 28");
                        if (result == 0)
                        {
                            result = objSQLiteIO.ExecuteNonQuery("INSERT INTO PELNELINLocalDBVersion (Version) values (28)"); /* first time */
                        }
                        if (result == 1)
                        {
                            // Scheme change has happened successfully, so bump local version up to 28
                            actualDBVersion = 28;
                        }
                    }
                    // Adds DisableTaxEditing to PELNELINExpenses with default 0, then records
                    // version 29 in the same update-or-insert way.
                    if (actualDBVersion == 28)
                    {
                        result = objSQLiteIO.ExecuteNonQuery("ALTER TABLE PELNELINExpenses ADD COLUMN [DisableTaxEditing] integer DEFAULT 0");
                        result = objSQLiteIO.ExecuteNonQuery("UPDATE PELNELINExpenses SET DisableTaxEditing = 0 WHERE DisableTaxEditing IS NULL");

                        result = objSQLiteIO.ExecuteNonQuery("UPDATE PELNELINLocalDBVersion SET Version = 29");
                        if (result == 0)
                        {
                            result = objSQLiteIO.ExecuteNonQuery("INSERT INTO PELNELINLocalDBVersion (Version) values (29)"); /* first time */
                        }
                        if (result == 1)
                        {
                            // Scheme change has happened successfully, so bump local version up to 29
                            actualDBVersion = 29;
                        }
                    }
                    // Adds the ExpenseStatusApprovals option to PELNELINSystem and the
                    // tt_ErrorMessage text column to PELNELINTimeTrans. stringTypeNoComma is used
                    // there because the column definition ends the statement.
                    if (actualDBVersion == 29)
                    {
                        result = objSQLiteIO.ExecuteNonQuery("ALTER TABLE PELNELINSystem ADD COLUMN [ExpenseStatusApprovals] integer DEFAULT 0 NOT NULL");
                        result = objSQLiteIO.ExecuteNonQuery("UPDATE PELNELINSystem SET ExpenseStatusApprovals = 0 WHERE ExpenseStatusApprovals IS NULL");

                        result = objSQLiteIO.ExecuteNonQuery("ALTER TABLE PELNELINTimeTrans ADD COLUMN [tt_ErrorMessage] " + stringTypeNoComma);

                        result = objSQLiteIO.ExecuteNonQuery("UPDATE PELNELINLocalDBVersion SET Version = 30");
                        if (result == 0)
                        {
                            result = objSQLiteIO.ExecuteNonQuery("INSERT INTO PELNELINLocalDBVersion (Version) values (30)"); /* first time */
                        }
                        if (result == 1)
                        {
                            // Scheme change has happened successfully, so bump local version up to 30
                            actualDBVersion = 30;
                        }
                    }
                    // Adds Tooltip as TEXT with a length of 255 to PELNELINExpenses, matching the
                    // declaration in SmartLocalBuild, and records version 31.
                    if (actualDBVersion == 30)
                    {
                        result = objSQLiteIO.ExecuteNonQuery("ALTER TABLE PELNELINExpenses ADD COLUMN [Tooltip] " + stringType + "(255) ");
                        result = objSQLiteIO.ExecuteNonQuery("UPDATE PELNELINExpenses SET Tooltip = '''' WHERE Tooltip IS NULL");

                        result = objSQLiteIO.ExecuteNonQuery("UPDATE PELNELINLocalDBVersion SET Version = 31");
                        if (result == 0)
                        {
                            result = objSQLiteIO.ExecuteNonQuery("INSERT INTO PELNELINLocalDBVersion (Version) values (31)"); /* first time */
                        }
                        if (result == 1)
                        {
                            // Scheme change has happened successfully, so bump local version up to 31
                            actualDBVersion = 31;
                        }
                    }
                    if (actualDBVersion == 31)
                    {
                        sql_string = new StringBuilder();
                        // This step only creates PELNELINReceipts. No existing table changes shape
                        // between versions 31 and 32.
                        sql_string.Append("CREATE TABLE [PELNELINReceipts](");
                        sql_string.Append("[WipID] integer NOT NULL,");
                        sql_string.Append("[Status] integer,");
                        sql_string.Append("[Filename] " + stringType + "(250),");
                        sql_string.Append("[OriginalWipID] integer,");
                        sql_string.Append("CONSTRAINT [PK_PELNELINReceipts] PRIMARY KEY ([WipID]))");
                        objSQLiteIO.ExecuteNonQuery(sql_string.ToString());

                        result = objSQLiteIO.ExecuteNonQuery("UPDATE PELNELINLocalDBVersion SET Version = 32");
                        if (result == 0)
                        {
                            result = objSQLiteIO.ExecuteNonQuery("INSERT INTO PELNELINLocalDBVersion (Version) values (32)"); /* first time */
                        }
                        if (result == 1)
                        {
                            // Scheme change has happened successfully, so bump local version up to 32
                            actualDBVersion = 32;
                        }
                    }
                    // The largest step: eight columns on PELNELINExpenses, three on
                    // ASTWIPExpenses, two each on PELNELINUserDetails and PELNELINSystem, and six
                    // new tables, all matching the definitions in SmartLocalBuild.
                    if (actualDBVersion == 32)
                    {
                        result = objSQLiteIO.ExecuteNonQuery("ALTER TABLE PELNELINExpenses ADD COLUMN [Lvl1ID] integer DEFAULT 0");
                        result = objSQLiteIO.ExecuteNonQuery("ALTER TABLE PELNELINExpenses ADD COLUMN [Lvl2ID] integer DEFAULT 0");
                        result = objSQLiteIO.ExecuteNonQuery("ALTER TABLE PELNELINExpenses ADD COLUMN [Lvl3ID] integer DEFAULT 0");
                        result = objSQLiteIO.ExecuteNonQuery("ALTER TABLE PELNELINExpenses ADD COLUMN [Lvl4ID] integer DEFAULT 0");
                        result = objSQLiteIO.ExecuteNonQuery("ALTER TABLE PELNELINExpenses ADD COLUMN [Lvl5ID] integer DEFAULT 0");
                        result = objSQLiteIO.ExecuteNonQuery("ALTER TABLE PELNELINExpenses ADD COLUMN [ExpenseAnalysisID] integer DEFAULT 0");

                        result = objSQLiteIO.ExecuteNonQuery("ALTER TABLE PELNELINExpenses ADD COLUMN [PerDiemExpense] integer DEFAULT 0");
                        result = objSQLiteIO.ExecuteNonQuery("ALTER TABLE PELNELINExpenses ADD COLUMN [UseMaps] integer DEFAULT 0");
                        result = objSQLiteIO.ExecuteNonQuery("UPDATE PELNELINExpenses SET Lvl1ID = 0,Lvl2ID = 0,Lvl3ID = 0,Lvl4ID = 0,Lvl5ID = 0,ExpenseAnalysisID = 0,PerDiemExpense = 0,UseMaps = 0 WHERE Lvl1ID IS NULL AND UseMaps IS NULL");

                        result = objSQLiteIO.ExecuteNonQuery("ALTER TABLE ASTWIPExpenses ADD COLUMN ExpenseAnalysisItemID integer DEFAULT 0");
                        result = objSQLiteIO.ExecuteNonQuery("ALTER TABLE ASTWIPExpenses ADD COLUMN GL_Dimension1ID integer DEFAULT 0");
                        result = objSQLiteIO.ExecuteNonQuery("ALTER TABLE ASTWIPExpenses ADD COLUMN GL_Dimension2ID integer DEFAULT 0");

                        result = objSQLiteIO.ExecuteNonQuery("ALTER TABLE PELNELINUserDetails ADD COLUMN GL_Dimension1ID integer DEFAULT 0 ");
                        result = objSQLiteIO.ExecuteNonQuery("ALTER TABLE PELNELINUserDetails ADD COLUMN GL_Dimension2ID integer DEFAULT 0 ");

                        // The two PELNELINSystem columns are NOT NULL, so the DEFAULT 0 given here is
                        // what lets SQLite add them to rows that already exist.
                        result = objSQLiteIO.ExecuteNonQuery("ALTER TABLE PELNELINSystem ADD COLUMN UseMultiLevelExpenseAnalysis integer DEFAULT 0 NOT NULL ");
                        result = objSQLiteIO.ExecuteNonQuery("ALTER TABLE PELNELINSystem ADD COLUMN ShowGLDimensionsInExpenseApproval integer DEFAULT 0 NOT NULL ");

                        sql_string = new StringBuilder();
                        sql_string.Append("CREATE TABLE [PELNELINExpenseLvl](");
                        sql_string.Append("[Lvl] integer NOT NULL,");
                        sql_string.Append("[LvlID] integer NOT NULL,");
                        sql_string.Append("[Description] " + stringType + "(255),");
                        sql_string.Append("CONSTRAINT [PK_PELNELINExpenseLvl] PRIMARY KEY ([Lvl],[LvlID]))");
                        objSQLiteIO.ExecuteNonQuery(sql_string.ToString());


                        sql_string = new StringBuilder();
                        sql_string.Append("CREATE TABLE [PELNELINExpensePerDiem](");
                        sql_string.Append("[PerDiemID] integer NOT NULL,");
                        sql_string.Append("[ExpenseID] integer NOT NULL,");
                        sql_string.Append("[LabelText] " + stringType + "(50),");
                        sql_string.Append("[Value] " + foreignKey);
                        sql_string.Append("CONSTRAINT [PK_PELNELINExpensePerDiem] PRIMARY KEY ([PerDiemID]))");
                        objSQLiteIO.ExecuteNonQuery(sql_string.ToString());


                        sql_string = new StringBuilder();
                        sql_string.Append("CREATE TABLE [ASTWIPExpensePerDiem](");
                        sql_string.Append("[WIPID] integer NOT NULL,");
                        sql_string.Append("[PerDiemID] integer NOT NULL,");
                        sql_string.Append("CONSTRAINT [PK_ASTWIPExpensePerDiem] PRIMARY KEY ([WIPID],[PerDiemID]))");
                        objSQLiteIO.ExecuteNonQuery(sql_string.ToString());

                        sql_string = new StringBuilder();
                        sql_string.Append("CREATE TABLE [PELNELINExpenseAnalysis](");
                        sql_string.Append("[AnalysisID] integer NOT NULL,");
                        sql_string.Append("[AnalysisName] " + stringType + "(255),");
                        sql_string.Append("[Hide] integer DEFAULT 0,");
                        sql_string.Append("CONSTRAINT [PK_PELNELINExpenseAnalysis] PRIMARY KEY ([AnalysisID]))");
                        objSQLiteIO.ExecuteNonQuery(sql_string.ToString());

                        sql_string = new StringBuilder();
                        sql_string.Append("CREATE TABLE [PELNELINExpenseAnalysisItem](");
                        sql_string.Append("[AnalysisItemID] integer NOT NULL,");
                        sql_string.Append("[AnalysisID] integer NOT NULL,");
                        sql_string.Append("[AnalysisItemName] " + stringType + "(255),");
                        sql_string.Append("[AnalysisItemCode] integer DEFAULT 0,");
                        sql_string.Append("[Hide] integer DEFAULT 0,");
                        sql_string.Append("ValidFrom DATETIME, ");
                        sql_string.Append("ValidTo DATETIME, ");
                        sql_string.Append("CONSTRAINT [PK_PELNELINExpenseAnalysisItem] PRIMARY KEY ([AnalysisItemID]))");
                        objSQLiteIO.ExecuteNonQuery(sql_string.ToString());

                        sql_string = new StringBuilder();
                        sql_string.Append("CREATE TABLE [ASTGLDimension](");
                        sql_string.Append("[GLDimension] integer NOT NULL,");
                        sql_string.Append("[GLDimensionID] integer NOT NULL,");
                        sql_string.Append("[GLDimensionName] " + stringType + "(255),");
                        sql_string.Append("CONSTRAINT [PK_ASTGLDimension] PRIMARY KEY ([GLDimension],[GLDimensionID]))");
                        objSQLiteIO.ExecuteNonQuery(sql_string.ToString());


                        result = objSQLiteIO.ExecuteNonQuery("UPDATE PELNELINLocalDBVersion SET Version = 33");
                        if (result == 0)
                        {
                            result = objSQLiteIO.ExecuteNonQuery("INSERT INTO PELNELINLocalDBVersion (Version) values (33)"); /* first time */
                        }
                        if (result == 1)
                        {
                            // Scheme change has happened successfully, so bump local version up to 33
                            actualDBVersion = 33;
                        }
                    }
                    // Adds RouteID with default 0 and CalculatedUnits as FLOAT to ASTWIPExpenses.
                    // foreignKeyNoComma supplies the type without the comma that ADD COLUMN cannot
                    // take.
                    if (actualDBVersion == 33)
                    {
                        result = objSQLiteIO.ExecuteNonQuery("ALTER TABLE ASTWIPExpenses ADD COLUMN RouteID integer DEFAULT 0");
                        result = objSQLiteIO.ExecuteNonQuery("ALTER TABLE ASTWIPExpenses ADD COLUMN CalculatedUnits " + foreignKeyNoComma);

                        result = objSQLiteIO.ExecuteNonQuery("UPDATE PELNELINLocalDBVersion SET Version = 34");
                        if (result == 0)
                        {
                            result = objSQLiteIO.ExecuteNonQuery("INSERT INTO PELNELINLocalDBVersion (Version) values (34)"); /* first time */
                        }
                        if (result == 1)
                        {
                            // Scheme change has happened successfully, so bump local version up to 34
                            actualDBVersion = 34;
                        }
                    }
                    // Adds ExpenseReceiptsThreshold as FLOAT to PELNELINExpenses. This step ends
                    // at 35, the current localDBVersion, so a database that reaches it passes the
                    // check below and the method returns the empty retVal.
                    if (actualDBVersion == 34)
                    {
                        result = objSQLiteIO.ExecuteNonQuery("ALTER TABLE PELNELINExpenses ADD COLUMN ExpenseReceiptsThreshold " + foreignKeyNoComma);

                        result = objSQLiteIO.ExecuteNonQuery("UPDATE PELNELINLocalDBVersion SET Version = 35");
                        if (result == 0)
                        {
                            result = objSQLiteIO.ExecuteNonQuery("INSERT INTO PELNELINLocalDBVersion (Version) values (35)"); /* first time */
                        }
                        if (result == 1)
                        {
                            // Scheme change has happened successfully, so bump local version up to 35
                            actualDBVersion = 35;
                        }
                    }
                }
                catch
                {
                    // don't fail out here - just ignore the error
                }
            }
            // Error handling is back on before the decision, so a rebuild started below runs with
            // it enabled.
            objSQLiteIO.ErrorHandlerEnabled = true;

            if (actualDBVersion != localDBVersion)
            {      // the version does not match, therefore the scheme should be rebuilt
                // Traces: stored 2 and online leaves rebuildFromScratch false, so SmartLocalBuild
                // runs and REBUILT is returned. Stored 20 and online sets it true, so NEEDSREBUILD
                // is returned. Stored 2 and offline also returns NEEDSREBUILD, since only an
                // online call may rebuild.
                if (connectedOnline && !rebuildFromScratch)
                {  // only do automatically if connected online
                    // The rebuild keeps both the client-and-job and the preference tables and
                    // drops the rest first. Inside it, SmartLocalDelete calls this method again
                    // with connectedOnline false. The stored version is still below 4 at that
                    // point, so that inner call just returns NEEDSREBUILD, and the drops and
                    // creates go ahead.
                    LocalDatabase.SmartLocalBuild(1, 1, true);
                    return "REBUILT";
                }
                else
                {
                    return "NEEDSREBUILD";
                }
            }
            // Reached only when the version matches after the steps, so the value is always the
            // empty string.
            return retVal;
        }

    }
}
