/*
 * Holds app-wide static state and services for a mobile timesheet client: the server and local
 * SQLite connection objects, the current user, read-only flags, display fonts and colours, and
 * background-sync flags. The constructor creates the connections, builds the local database when
 * its schema is empty, checks its version, creates the user and calls LoginRetry, which also seeds
 * the counter that NextLocalSequenceNumber uses. Many static helpers assume the constructor has
 * run, because they use PELNELINLocalSQL, PELNELINServerSQL or CurrentUser directly. Other helpers
 * convert hours to and from the user's entry style, name and de-duplicate receipt images, mark
 * encrypted text and files with an "enc:" prefix, shift UTC to the device time zone through
 * Java.Util, and check whether the device is rooted.
 */
using System;
using System.Linq;
using System.Data;
using System.Xml;
using System.IO;

using GarraLix.Database;

namespace GarraLix.Services
{
    // CROSS PLATFORM BASE CLASS
    public class Timesheets
    {
        #region Public Festures

        /// <summary>
        /// Shared settings object; this class reads ServerURL, the billing format strings, the web
        /// service version and the connection timeout from it, and writes the web service version
        /// and the timeout back to it.
        /// </summary>
        public static MobileSettings Settings = new MobileSettings();
        public static int jobPagingCount = -1;
        public static string jobPagingColumn = "";
        public static int clientPagingCount = -1;
        public static string clientPagingColumn = "";

        /// <summary>
        /// Font sizes are kept as static fields so that one change applies wherever they are read.
        /// </summary>
        public static float FontSizeBody = 14;
        public static float FontSizeNavigation = 17;
        public static float FontSizePicker = 25;
        public static float FontSizeTimesheetHeaderDay = 13;
        public static float FontSizeTimesheetHeaderDate = 24;
        public static float FontSizeHeaderSmall = 10;
        public static float FontSizeHeaderMedium = 14;
        public static float FontSizeHeaderLarge = 24;
        public static float FontSizeBillingSmall = 10;
        public static float FontSizeBillingBody = 14;

        public static float androidEntryLabelScalingFactor = 1.0F;

        ///Colour of the estimated loss amount on the Quick billing screens, and in the utilisation timeline screen
        public static int ColorBALoss = 16711680;  //(255, 0, 0);

        ///Colour of the estimated profit amount on the Quick billing screens, and in the utilisation timeline screen
        public static int ColorBAProfit = 5753088; // (87, 201, 0);

        ///Background colour for the progress eg % complete bar on Quick billing screens, and in the utilisation timeline screen
        public static int ColorBAProgress = 255; // (0, 0, 255);

        ///Font colour for sub-total blue headings on the Quick billing screens, and in the utilisation timeline screen
        public static int ColorBASubheadingBlue = 2003199; // (30, 144, 255);

        ///Colour for the approve button on the Quick billing screens
        public static int ColorBAApprove = 65535; //(0, 255, 255);

        /// Font colour of units or hours displays
        public static int ColorBABlack = 0; // (0, 0, 0);

        /// Colour used for the left border and page title
        public static int ColorStarOrange = 16744448; // (255, 128, 0);

        /// Colour used for the left border and page title
        public static int ColorGreyButton = 8421504; // (128, 128, 128);

        /// Colour used for buttons on Utilisation page
        public static int ColorGreenButton = 4960075; // (75, 175, 75);

        /// Name of the local database file
        public static string LocalDatabaseName = "PELNELINLocal.sqlite3";
        /// URL for web server access
        public static string ServerServiceName = "";
        /// ONLY TO BE USED DURING DEVELOPMENT
        /// TO ERASE AND REBUILD LOCAL DATABASES
        public static bool EraseLocalDatabase = false;
        /// ONLY TO BE USED IN CONJUNCTION WITH EraseLocalDatabase
        /// TO RETAIN FAVORITE INFORMATION WHEN REBUILDING DATABASES
        public static bool RetainFavorites = false;

        /// <summary>
        /// LoginRetry passes these credentials to CurrentUser.Login on every attempt.
        /// </summary>
        public static string DefaultUserName = "demo";
        public static string DefaultPassword = "";
        public static bool workOffLine = false;
        public static bool networkReachable = true;
        public static bool showedInitialNetworkStatus = false;
        public static string internetNetworkConnection = "NOTSET";
        public static bool showNetworkStatusChange = false;

        /// As a general rule, all operations may be carried out offline
        /// Where outstanding transactions remain from offline operations, they are posted in the background
        /// as soon as the application reverts to online mode.
        /// Where it is not possible to post transactions offline, the workOffLine flag is set to false
        /// and the first attempt to successfully access a web server object will result in the flag being set to true.

        public static bool hasLoadedInitialTimesheets = false;

        /// <summary>
        /// The constructor sets this to 1000, 2000 and 3000 as it passes each stage. It is volatile
        /// so that a reader on another thread sees the latest value.
        /// </summary>
        public static volatile int progressID = 0;
        public static bool loginFormHasBeenCalled = false;
        /// try to detect new test runs by checking for changed username
        public static volatile bool aNewTest = true;

        /// <summary>
        /// Volatile so that background and UI threads see each other's changes to whether a sync is
        /// running.
        /// </summary>
        public static volatile bool BackgroundSyncIsRunning = false;
        /// <summary>
        /// Reason for the current background sync, kept in BackgoundSync below.
        /// </summary>
        public enum BackgroundSyncType
        {
            Unspecified,
            Initialize,
            User,
            RefreshData,
            Timesheet,
            General,
            AutomaticSync,
            ManualSync
        }
        /// <summary>
        /// Starts as Unspecified. It is volatile because it is shared across threads in the same
        /// way as BackgroundSyncIsRunning.
        /// </summary>
        public static volatile BackgroundSyncType BackgoundSync = BackgroundSyncType.Unspecified;

        ///Delegete signature that refreshes a page on completion of a background activity
        public delegate void BusyNotification();
        ///Delegate pointer will be set to the Refresh event handler on the current page
        ///For use if a sync is required due to changes from another page
        public static volatile BusyNotification NotifyWhenFinished = null;
        public static volatile string setBackgroundAccessToken = null;

        /// <summary>
        /// Lowest tt_WIPID in the local time table, seeded by LoginRetry. NextLocalSequenceNumber
        /// lowers it by one on each call, so each locally created row gets a negative ID below
        /// every existing one.
        /// </summary>
        private static int MinimumWIPID = 0;

        /// <summary>
        /// Created by the constructor. Some helpers check it for null first, while SystemDetails,
        /// GetUniqueReceipt and the unit styles of the hour conversions use it directly.
        /// </summary>
        public static PELNELINUser CurrentUser = null;
        public static ValidateEntry TimeLineEntry = null;
        public static int lastTimesheetFullyValidated = -1;
        public static bool TSCReadOnly = false;
        /// <summary>
        /// Backing field shared by CurrentEntryIsReadOnly and CurrentExpenseEntryIsReadOnly, so
        /// setting either property changes what both return.
        /// </summary>
        private static bool currentEntryIsReadOnly = false;
        public static bool TimeTargetReached = true;
        /// <summary>
        /// When true, the setters of both entry properties store true whatever value they are
        /// given.
        /// </summary>
        private static bool allCurrentEntriesAreReadOnly = false;

        public static bool DataUpdated = false;

        /// Connection object for accessing the web server
        public static PmsServerIO PELNELINServerSQL = null;

        /// Connection object for accessing the local tablet database
        public static PmsSqliteIO PELNELINLocalSQL = null;

        /// Local copy of the captions available on this server
        public static Captions PELNELINCaptions = null;

        /// <summary>
        /// Empty until the ExpensesFolder getter first builds and caches the path.
        /// </summary>
        private static string expensesFolder = "";
        /// <summary>
        /// The ExpensesFolder getter replaces this with "DROIDRCPT" on first access, so every name
        /// built after that carries the Android prefix.
        /// </summary>
        private static string expenseFilenamePrefix = "IOSRCPT";

        /// Expense charge types (tt_ChargeTypeID): 25 is an expense on a job, 5 an expense with no job.
        public const int CHARGEABLE = 25;
        public const int NON_CHARGEABLE = 5;

        /// <summary>
        /// Values of tt_status. Rows above 2 are pushed to the server by the sync; 20 marks a
        /// deleted row.
        /// </summary>
        public enum TimesheetStatusEnum
        {
            SentToServer = 3,
            ApprovedSubmitted = 19,
            Deleted = 20
        }

        public static string QRCodeGenerationInfo = "QR Code image has been generated but NOT saved anywhere. You should now either email it or screen capture it & distribute.";

        /// <summary>
        /// The conversion methods below switch on these int values through
        /// CurrentUser.TimeEntryStyle: 1, 3 and 4 each have their own case, and 0, 2 or any other
        /// value falls to the default hours-and-minutes handling.
        /// </summary>
        public enum TimeStyle
        {
            ///Regular decimal fraction of hours, eg 7.25
            DecimalHours = 0,
            ///Integer hours and minutes, eg 7:15
            HoursAndMinutes = 1,
            ///Time unit - either all integer or 2 decimal places if 15 min units, eg 7.25
            Units = 2,
            ///Lornelia format eg 725
            Standard = 3,
            ///Unit with no decimal points
            IntegerUnits = 4
        }

        /// <summary>
        /// The value given to the setter is only a request. A user without PrivPostTime, or
        /// AllCurrentEntriesAreReadOnly being true, forces true. Example: setting false while the
        /// global flag is true still stores true.
        /// </summary>
        public static bool CurrentEntryIsReadOnly
        {
            get
            {
                return Timesheets.currentEntryIsReadOnly;
            }
            set
            {
                // With no user, the privilege check is skipped and only the global flag and the
                // value decide.
                if ((CurrentUser != null) && (!CurrentUser.PrivPostTime))
                {
                    Timesheets.currentEntryIsReadOnly = true;
                }
                else
                    if (Timesheets.allCurrentEntriesAreReadOnly)
                    {
                        Timesheets.currentEntryIsReadOnly = true;
                    }
                    else
                        Timesheets.currentEntryIsReadOnly = value;
            }
        }

        /// <summary>
        /// Same rules as CurrentEntryIsReadOnly but gated by PrivUpdateExpenses. It writes the same
        /// backing field, so whichever property was set last decides the value both return.
        /// </summary>
        public static bool CurrentExpenseEntryIsReadOnly
        {
            get
            {
                return currentEntryIsReadOnly;
            }
            set
            {
                if ((CurrentUser != null) && (!CurrentUser.PrivUpdateExpenses))
                {
                    currentEntryIsReadOnly = true;
                } else
                    if (allCurrentEntriesAreReadOnly)
                    {
                        currentEntryIsReadOnly = true;
                    } else
                        currentEntryIsReadOnly = value;
            }
        }

        /// <summary>
        /// Setting this does not change currentEntryIsReadOnly. It only takes effect the next time
        /// either entry property is set.
        /// </summary>
        public static bool AllCurrentEntriesAreReadOnly
        {
            get
            {
                return allCurrentEntriesAreReadOnly;
            }
            set
            {
                allCurrentEntriesAreReadOnly = value;
            }
        }

        /// <summary>
        /// Setup order matters: the connections come first, then the optional erase, the build of
        /// an empty schema, the version check, and finally the user and its login, since LoginRetry
        /// needs CurrentUser and the local database.
        /// </summary>
        public Timesheets()
        {
            PmsServerIO.WebServerServiceName = ServerServiceName;
            PELNELINServerSQL = new PmsServerIO();
            // Progress checkpoint after the server connection object exists.
            progressID = 1000;
            PELNELINLocalSQL = new PmsSqliteIO(Timesheets.LocalDatabaseName);
            PELNELINCaptions = new Captions();
            // Erasing here runs before the schema check, so a hard clear that leaves no tables is
            // rebuilt straight after.
            if (Timesheets.EraseLocalDatabase)
            {
                ClearLocalDatabase();
            }
            // sqlite_master lists every table, index and view; an empty result means a fresh
            // database file with no schema.
            DataSet ds1 = PELNELINLocalSQL.SelectDataSet("select * from sqlite_master", new object[] { });
            progressID = 2000;
            if ((ds1 != null) && (ds1.Tables.Count == 1) && (ds1.Tables[0].Rows.Count == 0))
            {
                LocalDatabase.SmartLocalBuild(0, 0, false);  // Equivalent of a hard error
                ds1 = PELNELINLocalSQL.SelectDataSet("select * from sqlite_master", new object[] { });
            }
            // Runs after any build so that the version check sees the final schema.
            LocalDatabase.CheckLocalDBVersion(false);
            progressID = 3000;
            // The user object must exist before LoginRetry, which calls Login on it.
            CurrentUser = new PELNELINUser();
            LoginRetry();
        }

        /// <summary>
        /// Rebuilds the local database, soft when RetainFavorites is set and hard otherwise, then
        /// reports every table that still holds rows and deletes the visible files in the receipts
        /// folder. It returns the report, which is empty when all tables but the version table are
        /// empty. On any exception it returns only the exception message.
        /// </summary>
        public static string ClearLocalDatabase()
        {
            string rtv = "";
            try
            {
                // Creates the connection when it does not exist yet, so the method works even if
                // no Timesheets instance has been built.
                if (PELNELINLocalSQL == null)
                {
                    PELNELINLocalSQL = new PmsSqliteIO(Timesheets.LocalDatabaseName);
                }
                if (Timesheets.RetainFavorites)
                {
                    LocalDatabase.SmartLocalBuild(1, 1, true);   // Soft clear
                } else
                    LocalDatabase.SmartLocalBuild(0, 0, true);  // Hard clear
                DataSet ds1 = PELNELINLocalSQL.SelectDataSet("select * from sqlite_master", new object[] { });
                // Same empty-schema rule as in the constructor: if the clear left no tables, a
                // full build follows.
                if ((ds1 != null) && (ds1.Tables.Count == 1) && (ds1.Tables[0].Rows.Count == 0))
                {
                    LocalDatabase.SmartLocalBuild(0, 0, false);  // Equivalent of a hard error
                    ds1 = PELNELINLocalSQL.SelectDataSet("select * from sqlite_master", new object[] { });
                }
                if ((ds1 != null) && (ds1.Tables.Count == 1) && (ds1.Tables[0].Rows.Count > 0))
                {
                    foreach (DataRow dr in ds1.Tables[0].Rows)
                    {
                        // In sqlite_master, column 0 is the object type and column 2 is tbl_name,
                        // so only tables are counted and indexes are skipped.
                        if (dr[0].ToString() == "table")
                        {
                            // The table name is formatted into the SQL text because identifiers
                            // cannot be passed as query parameters.
                            int rows = Convert.ToInt32(PELNELINLocalSQL.SelectScalar(string.Format("select count(*) from {0}", dr[2]), new object[] { }));
                            // Rows in the version table are expected to survive a clear, so they
                            // are not reported.
                            if ((rows > 0) && (dr[2].ToString().ToLower() != "pelnelinlocaldbversion"))
                            {
                                // Only the wording changes: 1 row gives "name Has 1 record" and 3
                                // rows give "name Has 3 records", each on a new line.
                                if (rows > 1)
                                {
                                    rtv += string.Format("\r\n{0} Has {1} records", dr[2].ToString(), rows);
                                }
                                else
                                    rtv += string.Format("\r\n{0} Has {1} record", dr[2].ToString(), rows);
                            }
                        }
                    }
                }

                // Clear receipts folder
                foreach (string file in System.IO.Directory.GetFileSystemEntries(ExpensesFolder))
                {
                    // Hidden or system entries are kept. File.Exists is false for directories, so
                    // subfolders are not deleted either.
                    if ((((Convert.ToInt32(File.GetAttributes(file))) & Convert.ToInt32(System.IO.FileAttributes.Hidden | System.IO.FileAttributes.System)) == 0) && System.IO.File.Exists(file))
                    {
                        System.IO.File.Delete(file);
                    }
                }
            }
            catch (Exception exc)
            {
                // The message replaces any partial report, and receipt files not yet reached stay
                // in place.
                rtv = exc.Message;
            }
            return rtv;
        }

        /// <summary>
        /// Reports a row count for every table, including empty ones and the version table, shows
        /// the report through InfoMessage and returns it. When the schema is empty it runs a build
        /// first.
        /// </summary>
        public static string CountLocalDatabaseRows()
        {
            string rtv = "";
            try
            {
                if (PELNELINLocalSQL == null)
                {
                    PELNELINLocalSQL = new PmsSqliteIO(Timesheets.LocalDatabaseName);
                }
                DataSet ds1 = PELNELINLocalSQL.SelectDataSet("select * from sqlite_master", new object[] { });
                if ((ds1 != null) && (ds1.Tables.Count == 1) && (ds1.Tables[0].Rows.Count == 0))
                {
                    LocalDatabase.SmartLocalBuild(0, 0, false);  // Allow a very soft clear
                    ds1 = PELNELINLocalSQL.SelectDataSet("select * from sqlite_master", new object[] { });
                }
                if ((ds1 != null) && (ds1.Tables.Count == 1) && (ds1.Tables[0].Rows.Count > 0))
                {
                    foreach (DataRow dr in ds1.Tables[0].Rows)
                    {
                        if (dr[0].ToString() == "table")
                        {
                            int rows = Convert.ToInt32(PELNELINLocalSQL.SelectScalar(string.Format("select count(*) from {0}", dr[2]),
                                            new object[] { }));
                            // count(*) is never negative, so every table gets a line here.
                            if (rows >= 0)
                            {
                                rtv += string.Format("\r\n{0} Has {1} records", dr[2].ToString(), rows);
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                rtv = exc.Message;
            }
            // Shown in every case, even when the text is an exception message or empty.
            PELNELINGlobal.InfoMessage(rtv);
            return rtv;
        }

        #endregion



        // ANDROID-ONLY SERVICES

        #region Android Specifics

        /// Returns the local receipts folder,
        /// In setting up the folder for the first time, it also sets expenseFilenamePrefix
        /// This allows recognition of
        /// Expense receipts entered using the mobile device camera
        public static string ExpensesFolder
        {
            // Resolves to a "Receipts" folder under the Personal special folder, creates it if it
            // is missing, and caches the path in expensesFolder for later calls.
            get
            {
                if (expensesFolder == "")
                {
                    string folderName = "Receipts";
                    string pictures = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                    // Setting the prefix here means any filename built after the first folder
                    // access uses it.
                    expenseFilenamePrefix = "DROIDRCPT";
                    expensesFolder = System.IO.Path.Combine(pictures, folderName);
                    if (!System.IO.Directory.Exists(expensesFolder))
                    {
                        // expensesFolder is already set at this point, so reading ExpensesFolder
                        // again returns the cached path and does not come back to this branch.
                        System.IO.Directory.CreateDirectory(ExpensesFolder);
                    }
                }
                return expensesFolder;
            }
        }

        /// Checks if an identical duplicate of the filename exists, and deletes it
        /// If a duplicate exists, the filename of the first usage is returned
        public static string GetUniqueReceipt(string ReceiptFileName)
        {
            // Compares the new receipt with each other visible file whose extension is not
            // excluded. Files of equal length are compared byte by byte, and on the first full
            // match the new file is deleted and the matching path returned. Without a match the
            // input path comes back unchanged.
            string rtv = ReceiptFileName;
            byte[] currentFile = null;
            // The new file is read only once, and only when a candidate of the same size turns up.
            bool currentFileRead = false;

            FileInfo currentInfo = new FileInfo(ReceiptFileName);

            foreach (string file in Directory.GetFileSystemEntries(ExpensesFolder))
            {
                // Matching is on the exact path string, so the receipt is never compared with
                // itself.
                if (ReceiptFileName != file)
                {
                    // Files for which CurrentUser.ExcludeFileExtension(0, file) returns true are
                    // not compared; this needs CurrentUser to be set.
                    if ((((Convert.ToInt32(File.GetAttributes(file))) & Convert.ToInt32(System.IO.FileAttributes.Hidden | System.IO.FileAttributes.System)) == 0)
                        && (!Timesheets.CurrentUser.ExcludeFileExtension(0, file)))
                    {
                        FileInfo info = new FileInfo(file);

                        if (currentInfo.Length == info.Length)
                        {
                            if (!currentFileRead)
                            {
                                currentFileRead = true;
                                currentFile = File.ReadAllBytes(ReceiptFileName);
                            }
                            byte[] compareFile = File.ReadAllBytes(file);
                            int index = 0;
                            // Stops at the first differing byte. Both arrays have the same length,
                            // so the index stays within range.
                            while ((index < currentInfo.Length) && (currentFile[index] == compareFile[index]))
                            {
                                index++;
                            }
                            if (index == currentInfo.Length)
                            {
                                // The duplicate just added is removed and the earlier copy is
                                // kept; break stops the scan at the first match.
                                File.Delete(ReceiptFileName);
                                rtv = file;
                                break;
                            }
                        }
                    }
                }
            }
            return rtv;
        }

        /// <summary>
        /// Defaults the extension to .jpg.
        /// </summary>
        public static string GetReceiptImageFilename()
        {
            return GetReceiptImageFilename(".jpg");
        }

        /// Creates a unique filename to use for receipt image storage
        /// appends a sequence number if required
        public static string GetReceiptImageFilename(string extension)
        {
            // Builds names of the form PREFIX_<yyyyMMddHHmmss><suffix><extension>. The timestamp
            // is taken once, so only the suffix changes: no suffix first, then _0, _1 and so on,
            // because i is post-incremented, until a name that does not exist is found.
            int i = 0;
            string strI = "";
            string datePart = DateTime.Now.ToString("yyyyMMddHHmmss");
            string filename = "";
            while (true)
            {
                // Arguments are evaluated left to right, so ExpensesFolder runs and sets
                // expenseFilenamePrefix before the prefix is read into the name.
                filename = System.IO.Path.Combine(ExpensesFolder,
                                    String.Format("{0}_{1}{2}{3}", expenseFilenamePrefix, datePart, strI, extension));
                if (!System.IO.File.Exists(filename))
                {
                    break;
                }
                else
                    strI = String.Format("_{0}", i++);
            }
            return filename;
        }

        #endregion



        // CROSS-PLATFORM SERVICES

        #region General

        public static object SystemDetails(string column)
        {
            // Indexes the user's SystemDetails by column name; CurrentUser must be set.
            return CurrentUser.SystemDetails[column];
        }

        /// <summary>
        /// Does nothing when ServerURL is empty. After a login that authenticates and with a local
        /// database present, it seeds MinimumWIPID and creates a new TimeLineEntry.
        /// </summary>
        public static void LoginRetry()
        {
            if (!System.String.IsNullOrEmpty(Timesheets.Settings.ServerURL))
            {
                CurrentUser.Login(DefaultUserName, DefaultPassword, "mobile");
                if (PELNELINGlobal.hasLocalDatabase && CurrentUser.UserAuthenticated)
                {
                    try
                    {
                        // Any failure, such as a result that Convert.ToInt32 cannot convert, falls
                        // back to 0.
                        MinimumWIPID = Convert.ToInt32(PELNELINLocalSQL.SelectScalar("Select min(tt_WIPID) from PELNELINTimeTrans", new object[] { }));
                    }
                    catch
                    {
                        MinimumWIPID = 0;
                    }
                    TimeLineEntry = new ValidateEntry();
                }
            }
        }

        // Start timing IDs at -1 to differentiate them from
        // Rows checked out of Lornelia
        public static int NextLocalSequenceNumber()
        {
            // Keep local sequence numbers negative
            if (MinimumWIPID >= 0)
            {
                // When no negative IDs exist yet, the count restarts at zero so the first local ID
                // is -1. Example: a minimum of 57 gives -1, and a minimum of -4 gives -5.
                MinimumWIPID = 0;
            }
            // Stores the new value and returns it, so the next call goes one lower.
            return MinimumWIPID = MinimumWIPID - 1;
        }

        /// <summary>
        /// Formats with an empty default, so a zero hours-and-minutes result shows as blank.
        /// </summary>
        public static string DecimalHoursToString(object hours)
        {
            return DecimalHoursToString(hours, "");
        }

        public static string DecimalHoursToString(object hours, string defaultRtv)
        {
            // With no user, the default hours-and-minutes style applies.
            int timeStyle = 0; 
            if (CurrentUser != null)
            {
                timeStyle = CurrentUser.TimeEntryStyle;
            }
            return DecimalHoursToString(hours, defaultRtv, timeStyle);
        }

        /// <summary>
        /// Formats hours in the given entry style. Values that cannot be converted count as 0, and
        /// the sign is split off and put back as a "-" prefix. Example: -1.5 in the default style
        /// gives "-01:30".
        /// </summary>
        public static string DecimalHoursToString(object hours, string defaultRtv, int timeEntryStyle)
        {
            string rtv = defaultRtv;
            try
            {
                decimal d;
                try
                {
                    d = Convert.ToDecimal(hours);
                }
                catch
                {
                    d = 0;
                }
                string signSymbol = "";
                if (d < 0)
                {
                    signSymbol = "-";
                    d = Math.Abs(d);
                }

                switch (timeEntryStyle)
                {
                    case 1: // UnitsandMinutes
                        // Converts hours to minutes and then to time units with two decimals.
                        // Example: 1.5 hours with a 15-minute unit gives 90 / 15 = "6.00".
                        rtv = String.Format("{0}{1:f}", signSymbol, System.Math.Round(d * 60, 2) / CurrentUser.TimeUnitInMinutes);
                        break;
                    case 3: // Standard
                        // Plain decimal hours with two places, e.g. 7.25 gives "7.25".
                        rtv = String.Format("{0}{1:f}", signSymbol, d);
                        break;
                    case 4: // IntegerUnits
                        // Whole units; Convert.ToInt32 rounds a decimal to the nearest integer,
                        // with halves going to the even value. Example: 1.6 hours with 15-minute
                        // units gives 96 / 15 = 6.4, so "6".
                        rtv = String.Format("{0}{1}", signSymbol, Convert.ToInt32(d * 60 / CurrentUser.TimeUnitInMinutes));
                        break;
                    default:
                        // Rounding to two places before truncating keeps near-whole values from
                        // losing an hour. Example: 7.999 rounds to 8.00, so i is 8 and j is
                        // truncate(-0.06) = 0, giving "08:00".
                        int i = Convert.ToInt32(decimal.Truncate(decimal.Round(d, 2)));
                        int j = Convert.ToInt32(decimal.Truncate(decimal.Round((d - i) * 60, 2)));
                        if ((i == 0) && (j == 0))
                        {
                            rtv = defaultRtv;
                        }
                        else
                            rtv = String.Format("{0}{1:#00:00}", signSymbol, i * 100 + j);
                        break;
                }
            }
            catch
            {
                // Any exception, such as a null CurrentUser in a unit style, returns defaultRtv.
                rtv = defaultRtv;
            }
            return rtv;
        }

        /// <summary>
        /// Same as DecimalHoursToString, but zero hours show as "00:00" instead of blank.
        /// </summary>
        public static string TotalHoursToString(object hours)
        {
            return DecimalHoursToString(hours, "00:00");
        }

        /// <summary>
        /// Parses user input into decimal hours according to the current entry style. Value must
        /// not be null, as its ToString is called. Characters other than digits, ':', '-' and '.'
        /// are dropped. Text that still fails Convert.ToDecimal or Convert.ToInt32, such as
        /// "1.2.3", throws to the caller.
        /// </summary>
        public static decimal StringToDecimalHours(object Value)
        {
            int timeStyle = 0;
            if (CurrentUser != null)
            {
                timeStyle = CurrentUser.TimeEntryStyle;
            }
            string ValidCharacters = "0123456789:-.";
            int sign = 1;
            string StrValue = "";
            for (int i = 0; i < Value.ToString().Length; i++)
            {
                if (ValidCharacters.IndexOf(Value.ToString()[i]) >= 0)
                {
                    StrValue = StrValue + Value.ToString().Substring(i, 1);
                }
            }
            string[] values;
            // A '-' anywhere in the text makes the whole result negative, e.g. "7-:15" parses like
            // "-7:15".
            if (StrValue.IndexOf("-") != -1)
            {
                sign = -1;
                values = StrValue.Replace("-", "").Split(":".ToCharArray());
            }
            else
                values = StrValue.Split(":".ToCharArray());
            if (values.Length != 0)
            {
                // Empty parts count as zero, so ":30" reads as 0:30 and "7:" as 7:0.
                if (values[0] == "")
                {
                    values[0] = "0";
                }
            }

            if (values.Length > 1)
            {
                if (values[1] == "")
                {
                    values[1] = "0";
                }
            }

            // Input that reduces to a single "0" part, including empty or all-invalid text,
            // returns 0 before the style is looked at.
            if ((values == null) || (values.Length < 2)  && (values[0] == "0"))
            {
                return 0;
            }
            switch (timeStyle)
            {
                case 1: // UnitsandMinutes
                    if (values.Length == 1)
                    {
                        StrValue = values[0];
                    }
                    else
                        StrValue = values[0] + "." + values[1];
                    // The entry is in time units, with a colon read as a decimal point. Example:
                    // with 15-minute units, "6" gives 6 * 15 / 60 = 1.5 hours, and "6:30" is read
                    // as 6.30 units.
                    return Convert.ToDecimal(Convert.ToDecimal(StrValue) * CurrentUser.TimeUnitInMinutes / 60) * sign;
                case 3: // Standard
                    if (values.Length == 1)
                    {
                        StrValue = values[0];
                    }
                    else
                        StrValue = values[0] + "." + values[1];
                    // Decimal hours, with a colon read as a decimal point, so "7:25" gives 7.25.
                    return Convert.ToDecimal(StrValue) * sign;
                case 4: // IntegerUnits
                    // Only the part before any colon counts, and it must be a whole number: "6"
                    // with 15-minute units gives 1.5 hours.
                    return Convert.ToDecimal(Convert.ToDecimal(Convert.ToInt32(values[0])) * CurrentUser.TimeUnitInMinutes / 60) * sign;
                default:
                    if (values.Length == 1)
                    {
                        return Convert.ToDecimal(Convert.ToDecimal(values[0]) * sign);
                    }
                    else
                        return Convert.ToDecimal(((Convert.ToDecimal(values[0]) + Convert.ToDecimal(values[1]) / Convert.ToDecimal(60)) * sign));
            }
        }

        /// <summary>
        /// Plain test; a 401 response then shows the login form.
        /// </summary>
        public static bool TestServerConnect()
        {
            return TestServerConnect(false);
        }

        /// <summary>
        /// Returns true when the server answers a count of tblFirm rows greater than zero. It only
        /// tries when the device is online and ServerURL is set. While the web service version is
        /// unknown (-1), it first probes GETMAXREQUESTLENGTH to learn the version and whether
        /// encrypted queries are supported. On failure it drops PELNELINServerSQL, so the next
        /// caller creates a new one.
        /// </summary>
        public static bool TestServerConnect(bool IsWebServiceReachable)
        {
            bool rtv = false;
            if ((PELNELINUser.DeviceIsOnline) && (!string.IsNullOrEmpty(Timesheets.Settings.ServerURL)))
            {
                try
                {
                    if (PELNELINServerSQL == null)
                    {
                        PELNELINServerSQL = new PmsServerIO();
                    }
                    if (Timesheets.Settings.WebServiceVersionNumber == -1)
                    {
                        // Tries encrypted queries first. If the reply has the expected one-row
                        // VersionNumber shape, the mode the version supports is kept.
                        PmsServerIO.useEncryptedQueries = true;
                        System.Data.DataSet ds1 = PELNELINServerSQL.ReceiptsHTTPClient("GETMAXREQUESTLENGTH", 0);
                        if ((ds1 != null) && (ds1.Tables.Count == 1) && (ds1.Tables[0].Rows.Count == 1) && (ds1.Tables[0].Columns.Contains("VersionNumber")))
                        {
                            Timesheets.Settings.WebServiceVersion = Convert.ToString(ds1.Tables[0].Rows[0]["VersionNumber"]);
                            PmsServerIO.useEncryptedQueries = Timesheets.Settings.WebServiceSupportsEncryptedQueries;
                        }
                        else
                        {
                            // Falls back to plain queries and probes again.
                            PmsServerIO.useEncryptedQueries = false;
                            ds1 = PELNELINServerSQL.ReceiptsHTTPClient("GETMAXREQUESTLENGTH", 0);
                            if ((ds1 != null) && (ds1.Tables.Count == 1) && (ds1.Tables[0].Rows.Count == 1) && (ds1.Tables[0].Columns.Contains("VersionNumber")))
                            {
                                Timesheets.Settings.WebServiceVersion = Convert.ToString(ds1.Tables[0].Rows[0]["VersionNumber"]);
                                PmsServerIO.useEncryptedQueries = Timesheets.Settings.WebServiceSupportsEncryptedQueries;
                            }
                        }
                    }
                    if (Convert.ToInt32(PELNELINServerSQL.SelectScalarWithTimeout("SELECT count(*) FROM tblFirm", Timesheets.Settings.TestConnectionTimeout, new object[] { })) > 0)
                    {
                        if (Timesheets.Settings.WebServiceVersionNumber == -1)
                        {
                            // The version can still be unknown when both probes failed, so it is
                            // probed once more now that the connection has worked.
                            System.Data.DataSet ds1 = PELNELINServerSQL.ReceiptsHTTPClient("GETMAXREQUESTLENGTH", 0);
                            if ((ds1 != null) && (ds1.Tables.Count == 1) && (ds1.Tables[0].Rows.Count == 1) && (ds1.Tables[0].Columns.Contains("VersionNumber")))
                            {
                                Timesheets.Settings.WebServiceVersion = Convert.ToString(ds1.Tables[0].Rows[0]["VersionNumber"]);
                                PmsServerIO.useEncryptedQueries = Timesheets.Settings.WebServiceSupportsEncryptedQueries;
                            }
                        }
                        rtv = true;
                    }
                    else
                    {
                        // A 401 marks the user unauthorised. The login form appears only when the
                        // caller has not said that the web service is reachable, and that flag
                        // also becomes the return value.
                        if (PmsServerIO.httpErrorCode == 401)    // E.G. Login/Password Expired
                        {
                            PELNELINUser.UserAuthorised = false;
                            rtv = IsWebServiceReachable;
                            if (!rtv)   // If we don't have a good connection, then login seems rather confused
                            {
                                PELNELINGlobal.ShowLoginForm();
                            }
                        }
                        PELNELINServerSQL = null;
                    }
                }
                catch (Exception exc)
                {
                    try
                    {
                        // The inner try absorbs any error from reading the message, for example
                        // when there is no InnerException.
                        if ((exc.InnerException.Message.ToLower().Contains("timed out"))
                            || (exc.InnerException.Message.ToLower().Contains("canceled")))
                        {
                            // Retries only before a local database exists and while the timeout is
                            // between 1 and 59. The added 60 seconds is stored in Settings and
                            // lifts it past 59, so there is at most one retry: 10 becomes 70 and
                            // the next timeout fails normally.
                            if ((!PELNELINGlobal.hasLocalDatabase) && (Timesheets.Settings.TestConnectionTimeout > 0) && (Timesheets.Settings.TestConnectionTimeout < 60))
                            {
                                Timesheets.Settings.TestConnectionTimeout = Timesheets.Settings.TestConnectionTimeout + 60;
                                return TestServerConnect(IsWebServiceReachable);
                            }
                        }
                    }
                    catch
                    {
                    }
                    // Resets the web connections before dropping the object, so the next attempt
                    // starts fresh.
                    PELNELINServerSQL.ResetWebServiceConnections();
                    PELNELINServerSQL = null;
                    rtv = false;
                }
            }
            return rtv;
        }

        /// Simple Test to determine if generation of QR Codes is available for properties/actions
        public static bool AllowQRCodeGeneration()
        {
            // False unless a user exists, is authenticated and is connected online; only then is
            // the user's own permission returned.
            bool rtv = false;
            if ((Timesheets.CurrentUser != null)
                && (Timesheets.CurrentUser.UserAuthenticated)
                && (Timesheets.CurrentUser.ConnectedOnline))
            {
                rtv = Timesheets.CurrentUser.AllowQRCodeGeneration;
            }
            return rtv;
        }

        /// Looks up the staff reference for an email address
        public static string GetStaffRef(string email)
        {
            // Returns the StaffRef only when the procedure returns exactly one table with one row
            // and an ErrorStatus of 0; otherwise it returns an empty string.
            string rtv = "";
            if (PELNELINServerSQL == null)
            {
                // Creates the server connection when TestServerConnect or a failed test has left
                // it null.
                PELNELINServerSQL = new PmsServerIO();
            }
            DataSet ds = PELNELINServerSQL.SelectDataSet("tsp_PELNELINIdentityUtil ?@Option@?@Email@",
                            new object[] { "Get", email });
            if ((ds != null) && (ds.Tables.Count == 1)
                && (ds.Tables[0].Rows.Count == 1)
                && (Convert.ToInt32(ds.Tables[0].Rows[0]["ErrorStatus"]) == 0))
            {
                rtv = ds.Tables[0].Rows[0]["StaffRef"].ToString();
            }
            return rtv;
        }

        /// <summary>
        /// Same as the two-argument form with no row.
        /// </summary>
        public static void debugCheck(int progress)
        {
            debugCheck(progress, null);
        }

        /// <summary>
        /// Only codes from 75000 upward are checked, and codes with no matching case print nothing.
        /// Debug.WriteLine writes only in builds compiled with DEBUG.
        /// </summary>
        public static void debugCheck(int progress, System.Data.DataRow dr)
        {
            // More debug messages
            if (progress >= 75000)
            {
                switch (progress)
                {
                    case 75500:
                        System.Diagnostics.Debug.WriteLine("Prior to Estimate View Instantiation");
                        break;

                    case 75510:
                        System.Diagnostics.Debug.WriteLine("After Instantiating an Estimate View");
                        break;
                    
                    case 76000:
                        System.Diagnostics.Debug.WriteLine("Transfer Up of First Timelog done offline");
                        break;

                    case 76010:
                        System.Diagnostics.Debug.WriteLine("Transfer Down of P&R Data");
                        break;

                    case 76020:
                        System.Diagnostics.Debug.WriteLine("Transfer Down of Report Text");
                        break;

                    case 76100:
                        System.Diagnostics.Debug.WriteLine("Transfer Down of Total Timesheets");
                        break;

                    case 76200:
                        System.Diagnostics.Debug.WriteLine("Transfer Up of Timelogs from OTHER Disciplines");
                        break;

                    case 76300:
                        System.Diagnostics.Debug.WriteLine("Transfer Down of P&R Data for other Disciplines");
                        break;

                    case 76400:
                        System.Diagnostics.Debug.WriteLine("Transfer Down of Location Data");
                        break;

                    case 76500:
                        System.Diagnostics.Debug.WriteLine("Transfer Up Timelogs from the Entire Firm");
                        break;

                    case 76600:
                        System.Diagnostics.Debug.WriteLine("Transfer Down of P&R Data for the entire firm");
                        break;

                    case 76700:
                        System.Diagnostics.Debug.WriteLine("Transfer Down of OPEN Job list");
                        break;
                }
            }
        }
        #endregion



        // ANDROID-ONLY CONVERTER METHODS

        #region Convertors

        public static int Red(int colorCode)
        {
            // Colours are packed as 0xRRGGBB ints. The byte casts keep the low eight bits after
            // each shift, so ColorBAProfit 5753088 gives Red 87, Green 201 and Blue 0.
            return ((Byte)(colorCode >> 16) & 0xFF);
        }

        public static int Green(int colorCode)
        {
            return ((Byte)(colorCode >> 8) & 0xFF);
        }
        
        public static int Blue(int colorCode)
        {
            return (Byte)(colorCode & 0xFF);
        }
        
        #endregion



        // CROSS-PLATFORM FORMATTING & ENCRYPTION/DECRYPTION

        #region Formatting

        // *** Quick Billing Charts ***
        /// Format styles are defined in the mobileSettings.xml file for each field according to the current rdnType billing structure
        /// Example ={0,-7:#0.0}hrs

        public static string FormatBillingAmount(object amount)
        {
            // Wraps the format from settings in a composite placeholder: a BillingAmountFormat of
            // "#0.0" builds "{0:#0.0}", so an amount of 3 shows as "3.0". A malformed setting
            // makes string.Format throw.
            return string.Format(string.Format("{0}{1}{2}", "{0:", Settings.BillingAmountFormat, "}"), amount);
        }

        public static string FormatSignedBillingAmount(object amount)
        {
            // Same wrapping as FormatBillingAmount, using the signed format from settings.
            return string.Format(string.Format("{0}{1}{2}", "{0:", Settings.BillingSignedAmountFormat, "}"), amount);
        }

        public static string FormatBillingCurrency(object amount)
        {
            // Same wrapping, using the currency format from settings.
            return string.Format(string.Format("{0}{1}{2}", "{0:", Settings.BillingCurrencyFormat, "}"), amount);
        }

        #endregion

        #region Encryption & Decryption

        /// <summary>
        /// One shared PmsCrypt instance serves every encrypt and decrypt call in this class.
        /// </summary>
        private static PmsCrypt crypt = new PmsCrypt();
        /// <summary>
        /// Passed to every Encrypt and Decrypt call, so text from GetEncrypted can only be read
        /// back with this same value.
        /// </summary>
        private static string encryptionPassphrase = "ENCRYPTION_PASSPHRASE_PLACEHOLDER";

        public static string GetDecrypted(string data)
        {
            // Only text starting with "enc:" is decrypted, after the prefix is removed; anything
            // else, including null, comes back unchanged, so plain and encrypted values can be
            // stored side by side. The length check keeps Substring from throwing on short
            // strings.
            if (!string.IsNullOrEmpty(data) && data.Length > 3 && data.Substring(0, 4) == "enc:")
            {
                return crypt.Decrypt(data.Substring(4), encryptionPassphrase);
            }
            return data;
        }

        public static string GetEncrypted(string data)
        {
            // Null or empty text comes back as it is. There is no check for an existing prefix, so
            // text that is already encrypted gets encrypted again.
            return string.IsNullOrEmpty(data) ? data : "enc:" + crypt.Encrypt(data, encryptionPassphrase);
        }

        /// <summary>
        /// Copies the source over the destination when the paths differ, then replaces the
        /// destination with "enc:" plus the encrypted Base64 of its bytes. Any exception is
        /// swallowed; a failure after the copy leaves a plain copy at the destination.
        /// </summary>
        public static void EncryptFile(string sourceFilename, string destinationFilename)
        {
            try
            {
                if (sourceFilename != destinationFilename)
                {
                    File.Copy(sourceFilename, destinationFilename, true);
                }
                string dataIn = Convert.ToBase64String(File.ReadAllBytes(destinationFilename));

                string encData = GetEncrypted(dataIn);
                File.WriteAllText(destinationFilename, encData);
            }
            catch (Exception)
            {
                return;
            }
        }

        /// <summary>
        /// Reverse of EncryptFile: copies the file, then decrypts it back to raw bytes if it starts
        /// with "enc:". A destination without the prefix stays a plain copy, and exceptions are
        /// swallowed.
        /// </summary>
        public static void DecryptFile(string sourceFilename, string destinationFilename)
        {
            try
            {
                if (sourceFilename != destinationFilename)
                {
                    File.Copy(sourceFilename, destinationFilename, true);
                }

                string encData = File.ReadAllText(destinationFilename);
                if (!string.IsNullOrEmpty(encData) && encData.Length > 3 && encData.Substring(0, 4) == "enc:")
                {
                    string dataIn = GetDecrypted(encData);
                    File.WriteAllBytes(destinationFilename, Convert.FromBase64String(dataIn));
                }
            }
            catch (Exception)
            {
                return;
            }
        }

        /// <summary>
        /// Encrypts the file in place; the copy step is skipped because both paths match.
        /// </summary>
        public static void EncryptFile(string sourceFilename)
        {
            EncryptFile(sourceFilename, sourceFilename);
        }

        /// <summary>
        /// Decrypts the file in place.
        /// </summary>
        public static void DecryptFile(string sourceFilename)
        {
            DecryptFile(sourceFilename, sourceFilename);
        }

        /// <summary>
        /// Returns the file's contents as Base64 in either case: decrypted text for an "enc:" file,
        /// or the raw bytes encoded for a plain one. Read errors are not caught.
        /// </summary>
        public static string B64DecryptedFile(string sourceFilename)
        {
            string encData = File.ReadAllText(sourceFilename);
            if (!string.IsNullOrEmpty(encData) && encData.Length > 3 && encData.Substring(0, 4) == "enc:")
            {
                return GetDecrypted(encData);
            }
            return Convert.ToBase64String(File.ReadAllBytes(sourceFilename));
        }
        #endregion

        #region Time Zones & Dates

        /*
        For local database
        Now = DateTime.ToUniversalTime();
        Time = DateTime.ToUniversalTime()

        For the web server
        Now = TimesheetDateTime.GetLocalTimezoneTime();
        Date = TimesheetDateTime.GetLocalTimezoneDate();
        Time = TimesheetDateTime.ConvertUTCToLocalTimeZone(DateTime.ToUniversalTime());

        For non-service users
        Date (Only) = DateTime
        */

        public static DateTime GetLocalTimezoneTime()
        {
            // Current device-zone wall-clock time, derived from UTC.
            return ConvertUTCToLocalTimeZone(DateTime.UtcNow);
        }

        public static DateTime GetLocalTimezoneDate()
        {
            return ConvertUTCToLocalTimeZone(DateTime.UtcNow).Date;
        }

        /// <summary>
        /// Shifts a UTC instant by the device's default Java zone offset. The result has Kind Utc
        /// even though it holds local wall-clock time, so it must not be converted again.
        /// </summary>
        public static DateTime ConvertUTCToLocalTimeZone(DateTime dateTimeUtc)
        {
            Java.Util.TimeZone tzCur = Java.Util.TimeZone.GetTimeZone("UTC");
            Java.Util.TimeZone tzNew = Java.Util.TimeZone.Default;
            return NativeDateToDateTime(ConvertTimeZone(DateTimeToNativeDate(dateTimeUtc), tzCur, tzNew));
        }

        /*
         * Helper method to convert DateTime to Date
         */
        public static Java.Util.Date DateTimeToNativeDate(DateTime date)
        {
            // Java Dates count milliseconds from the Unix epoch. ToUniversalTime treats an
            // Unspecified DateTime as local time before the subtraction.
            return new Java.Util.Date((long)date.ToUniversalTime().Subtract(new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc)).TotalMilliseconds);
        }

        /*
         * Helper method to convert Date to DateTime
         */
        public static DateTime NativeDateToDateTime(Java.Util.Date date)
        {
            // Inverse of DateTimeToNativeDate; the result always has Kind Utc.
            return new DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc).Add(TimeSpan.FromMilliseconds(date.Time));
        }

        /*
         * Converts a date to Java Util Date in another time zone
         */
        public static Java.Util.Date ConvertTimeZone(Java.Util.Date date, Java.Util.TimeZone fromTZ, Java.Util.TimeZone toTZ)
        {
            // Moves the instant by the difference between the two zones' offsets, each including
            // DST only if that zone is in daylight time at the given instant. Example: UTC to a
            // zone with a one-hour raw offset during DST adds 7,200,000 ms.
            long fromTZDst = 0;
            if (fromTZ.InDaylightTime(date))
            {
                fromTZDst = fromTZ.DSTSavings;
            }
            long fromTZOffset = fromTZ.RawOffset + fromTZDst;

            long toTZDst = 0;
            if (toTZ.InDaylightTime(date))
            {
                toTZDst = toTZ.DSTSavings;
            }
            long toTZOffset = toTZ.RawOffset + toTZDst;

            return new Java.Util.Date(date.Time + (toTZOffset - fromTZOffset));
        }

        #endregion

        #region Root Detection

        // Check for these superuser extensions
        // /system/bin/su
        // /system/xbin/su
        public static bool isRooted()
        {
            // Three checks run in order and the first positive one returns true: test-keys in the
            // build tags, then the Superuser.apk file, then finding su with which.
            string Tags = Android.OS.Build.Tags;
            if ((Tags != null) && (Tags.Contains("test-keys")))
            {
                return true;
            }

            // check if /system/app/Superuser.apk is present
            try
            {
                if (File.Exists("/system/app/Superuser.apk"))
                {
                    return true;
                }
            }
            catch (Exception)
            {
            }
            // Only reached when the first two checks found nothing.
            return CanExecuteCommand("/system/xbin/which su");
        }

        private static bool CanExecuteCommand(string command)
        {
            try
            {
                // which exits with 0 only when it finds the program, so success means su is there.
                return Java.Lang.Runtime.GetRuntime().Exec(command).WaitFor() == 0;
            }
            catch (Exception)
            {
                // A command that cannot be started counts as not rooted.
                return false;
            }
        }

        #endregion
    }
}
