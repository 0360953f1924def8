/*
 * Holds process-wide hooks that let a host application supply its own error display, login form
 * and background-task routine, plus per-instance database status and connection settings. The Set
 * methods store delegates in static fields, and the matching Show or Start methods call them. When
 * no delegate is registered, the calls return -1 or do nothing, so callers still run without a
 * user interface. The config and server-connection methods return fixed values, and the
 * replication and local-database flags are static, so all instances share them.
 */
using System;
using System.IO;

namespace GarraLix.Services
{
    public class PELNELINGlobal
    {
        static bool bypassErrorHandler = false;
        public static bool hasLocalDatabase = true;
        static bool gblnReplication = false;
        public bool connectionError;
        public string connectionErrorMessage;

        private enum LastDBStatus
        {
            OK = 0,
            SqlServerError = 1,
            OleDbError = 2,
            SoapError = 3
        }

        private int PmsDBStatus;
        public string ConnectionType = "WEBAPI";

        public PELNELINGlobal()
        {

        }

        public PELNELINGlobal(bool isWebApplication)
        {
            IsTypeOfwebApplication = isWebApplication;
        }


        public bool IsTypeOfwebApplication = true;
        /// <summary>
        /// Index 0 is empty so a month number 1 to 12 indexes directly, e.g. monthName[3] is "MAR".
        /// </summary>
        private string[] monthName = { "", "JAN", "FEB", "MAR", "APR", "MAY", "JUN", "JUL", "AUG", "SEP", "OCT", "NOV", "DEC" };
        public string WebConnect = "";


        public delegate int showErrorMessageDelegate(object ex);
        public delegate int showLoginDelegate();
        public delegate void showLongRunningBackgroundTaskDelegate();

        /// <summary>
        /// These are static, so one registration serves every instance and every caller of the
        /// static Show methods.
        /// </summary>
        public static showErrorMessageDelegate errorMessageFunction = null;
        public static showLoginDelegate loginFunction = null;
        public static showLongRunningBackgroundTaskDelegate longRunningBackgroundTask = null;

        public static void SetErrorMessageDisplay(showErrorMessageDelegate functionName)
        {
            errorMessageFunction = functionName;
        }

        public static void SetLoginDisplay(showLoginDelegate functionName)
        {
            loginFunction = functionName;
        }

        public static void SetLongRunningBackgroundTask(showLongRunningBackgroundTaskDelegate functionName)
        {
            longRunningBackgroundTask = functionName;
        }


        public static void BypassErrorHandler(bool bypassStatus)
        {
            bypassErrorHandler = bypassStatus;
        }

        public static void InfoMessage(string message)
        {
            // Tags the message with a fixed prefix and sends it through the same error display as
            // real exceptions; the handler's return value is discarded.
            ShowPmsErrorMessage(new ApplicationException("ASTEE:" + message));
        }

        public static int ShowPmsErrorMessage(object ex)
        {
            // Returns -1 when no handler is registered; otherwise it passes on whatever the
            // handler returns.
            if (errorMessageFunction == null)
            {
                return -1;
            }
            return errorMessageFunction(ex);
        }

        public static int ShowLoginForm()
        {
            if (loginFunction == null)
            {
                return -1;
            }
            return loginFunction();
        }

        public static void StartLongRunningBackoundTask()
        {
            // Does nothing when none is registered; the delegate runs synchronously on the
            // caller's thread.
            if (longRunningBackgroundTask != null)
            {
                longRunningBackgroundTask();
            }
        }

        public int DBStatus()
        {
            // Only OK yields 0. SoapError and every unmatched code give -1, e.g. a status of 2
            // matches no case and returns -1.
            int s = -1;
            switch (PmsDBStatus)
            {
                case (int)LastDBStatus.OK:
                    s = (int)LastDBStatus.OK;
                    break;
                case (int)LastDBStatus.SoapError:
                    s = -1;
                    break;
            }
            return s;
        }

        public string DBMessage()
        {
            // OK gives an empty string, and every other status, the three error codes included,
            // keeps "Unknown".
            string s = "Unknown";
            switch (PmsDBStatus)
            {
                case (int)LastDBStatus.OK:
                    s = "";
                    break;
                case (int)LastDBStatus.SqlServerError:
                    break;
                case (int)LastDBStatus.OleDbError:
                    break;
                case (int)LastDBStatus.SoapError:
                    break;
            }
            return s;
        }

        static string appFolder = null;

        public static string GetFullPmsPath(string fileName)
        {
            // Resolved once and cached in the static field. The value kept is the Personal folder,
            // e.g. "a.ini" becomes that folder combined with "a.ini".
            if (appFolder == null)
            {
                appFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                appFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            return Path.Combine(appFolder, fileName);
        }

        public static void SetPmsConfig(string sectionName, string paramName, string paramValue)
        {
        }

        public static string GetPmsConfig(string sectionName, string paramName, string defaultValue)
        {
            // Ignores section and parameter and always echoes the caller's default.
            return defaultValue;
        }

        public static int SetActiveServerConnection(string newServerName, string newDatabaseName, bool forceNewConnection)
        {
            // Returns -1 for any input; the two-argument overload below forwards here with
            // forceNewConnection false, so it also returns -1.
            return -1;
        }

        public static int GetActiveServerConnectionId()
        {
            return 0;
        }

        public static int SetActiveServerConnection(string newServerName, string newDatabaseName)
        {
            return SetActiveServerConnection(newServerName, newDatabaseName, false);
        }

        public static void SetActiveServerConnection(int intNum)
        {
        }

        public static void UseReplication(bool value)
        {
            // Static, so the setting applies to all instances alike.
            gblnReplication = value;
        }

        public static bool UsingReplication()
        {
            return gblnReplication;
        }

        public static void ResetActiveServerConnection()
        {
        }
        public static bool HasLocalDatabase()
        {
            // Reads the public static field, which callers may also change directly.
            return hasLocalDatabase;
        }
    }
}
