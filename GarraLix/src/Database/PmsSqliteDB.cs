/*
 * Runs SQL against one shared, SQLCipher-encrypted SQLite connection and one shared transaction,
 * all held in static fields used by every caller. Each Execute method calls BeginLocalCommands,
 * which creates the connection on first use, opens it and starts a transaction if none is open. It
 * then rewrites '?' placeholders into named parameters, records or logs the command, runs it, and
 * calls EndLocalCommands. That call commits, or rolls back once a SqliteException has been logged,
 * and closes the connection unless it is kept open. Failures are kept in static state read through
 * DBStatus and DBMessage, and are passed to an optional display delegate.
 * UserSqliteBeginTransaction and UserSqliteEndTransaction keep one transaction open across several
 * Execute calls.
 */
using System;
using System.IO;
using System.Data;
using System.Threading;

using Mono.Data.Sqlcipher;

namespace GarraLix.Database
{
    public class PmsSqliteDB
    {


        /// <summary>
        /// Last SqliteException passed to LogPmsSqliteLocalError. DBStatus, DBMessage and
        /// GetLastSqliteError read it back.
        /// </summary>
        static SqliteException lastSqliteError = null;
        /// <summary>
        /// Last command handed to TraceSqliteCommands. LastCommandToString uses it to rebuild the
        /// failing SQL for the error log.
        /// </summary>
        static SqliteCommand lastSqliteCommand = null;
        /// <summary>
        /// Stored as an int in PmsDBStatus. In this class only OK and SqliteError are ever
        /// assigned, by PmsResetStatus and LogPmsSqliteLocalError.
        /// </summary>
        enum LastDBStatus
        {
            OK,
            SqlServerError,
            SqliteError,
            SoapError
        }
        /// <summary>
        /// Stays SqliteError after a failure until PmsResetStatus is called, so later successful
        /// commands do not clear it.
        /// </summary>
        static int PmsDBStatus = (int)LastDBStatus.OK;
        /// <summary>
        /// A DateTime of zero ticks, the same value as DateTime.MinValue.
        /// </summary>
        public static DateTime PmsNullDate = new DateTime(0L);
        public static bool CalledFromWebService = false;
        /// <summary>
        /// When true, logged errors are not sent to errorMessageFunction, and commit or rollback
        /// failures in EndLocalCommands are swallowed.
        /// </summary>
        static bool bypassErrorHandler = false;
        static bool rollBackSqliteTransactionOnTimeout = true;    // whether or not to rollback on a timeout expiration
        static bool rollBackSqliteTransactionOnError = true;      // whether or not to rollback on a SQLite generated error
        /// <summary>
        /// Cleared whenever BeginLocalCommands starts a new transaction and set after a logged
        /// SqliteException. If rollBackSqliteTransactionOnError is also true, EndLocalCommands
        /// rolls back instead of committing.
        /// </summary>
        static bool SqliteErrorRollBack = true;
        /// <summary>
        /// The single connection shared by every command. It is created lazily and set back to null
        /// only by ForceCloseLocalConnection.
        /// </summary>
        static SqliteConnection mainLocalConnection = null;
        /// <summary>
        /// Compared case-insensitively with "YES" in CloseLocalConnection. Any other value closes
        /// the connection after each command batch.
        /// </summary>
        static string persistMainLocalConnect = "YES";
        /// <summary>
        /// The single open transaction. It is null between batches and after commit, rollback or a
        /// failed BeginTransaction.
        /// </summary>
        static SqliteTransaction mainLocalTransaction = null;
        /// <summary>
        /// True while a user transaction is open. EndLocalCommands then leaves the transaction
        /// running, so several Execute calls share it.
        /// </summary>
        static bool keepLocalTransacationGoing = false;
        /// <summary>
        /// Depth of nested UserSqliteBeginTransaction calls. Only the call that brings it back to
        /// zero ends the transaction.
        /// </summary>
        static int localTransactionNestingLevel = 0;

        /// <summary>
        /// Milliseconds to sleep after every CloseLocalConnection call; zero or less means no
        /// pause.
        /// </summary>
        static int SleepInterval = 0;
        static bool logSqlCommands = false;
        static String logSqliteFilename = "astsqlite.log";
        static String logSqlCommandsFilename = "";
        /// <summary>
        /// When true, TraceSqliteCommands always remembers the last command, so LastCommandToString
        /// has something to report.
        /// </summary>
        static bool logSqliteCommandsForExceptions = true;        // What is maintained in memory - the last sql command and parameters
        static bool logSqliteCommands = false;                    // What save in log
        /// <summary>
        /// With logSqliteCommands on, this suppresses writing each command. The command is only
        /// remembered and is written later by LogPmsSqliteLocalError when it fails.
        /// </summary>
        static bool onlyTraceErrors = false;
        /// <summary>
        /// Text form of the isolation level. ConvertToIsolationLevel reads it once, on the first
        /// BeginLocalCommands.
        /// </summary>
        public static string SqliteIsolationLevel = "READ_COMMITTED";
        static bool defaultIsolationLevelsSet = false;
        public static IsolationLevel defaultSqliteIsolationLevel = IsolationLevel.ReadCommitted;

        /// <summary>
        /// SQL run on the connection each time OpenLocalConnection actually opens it. Empty or null
        /// means nothing is run.
        /// </summary>
        static string SqliteConnectInit = "";

        public static bool connectionError = false;
        public static string connectionErrorMessage = "";
        /// <summary>
        /// When true, a non-SQLite failure while reopening the connection is recorded in
        /// connectionError but not displayed.
        /// </summary>
        public static bool workingOffline = true;
        /// <summary>
        /// Connection string used whenever a new shared connection is built. Changing it only takes
        /// effect after ForceCloseLocalConnection.
        /// </summary>
        public static string localConnect = "";
        /// <summary>
        /// Folder that Path.Combine joins with the log file name. When empty, the log file name is
        /// relative to the working directory.
        /// </summary>
        public static string localDataFolder = "";
        /// <summary>
        /// Key passed to SetPassword on each newly built shared connection, so the encrypted
        /// database file can be opened.
        /// </summary>
        static string passWord = "DB_PASSWORD_PLACEHOLDER";

        /// <summary>
        /// Receives either an exception object or a plain message string, depending on the caller.
        /// Its int result is passed back by ShowPmsErrorMessage.
        /// </summary>
        public delegate int showErrorMessageDelegate(object ex);
        public static showErrorMessageDelegate errorMessageFunction;

        /// <summary>
        /// Native SQLite entry points, used only by the static constructor to restart the library
        /// so its threading mode can be changed.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("libsqlite.so", EntryPoint="sqlite3_shutdown")]
        internal static extern int sqlite3_shutdown();
        [System.Runtime.InteropServices.DllImport("libsqlite.so", EntryPoint="sqlite3_initialize")]
        internal static extern int sqlite3_initialize();

        static bool sqlcipherLicenceInstalled = false;
        /// <summary>
        /// Runs before any member is used, so the serialized threading mode is requested before any
        /// connection exists.
        /// </summary>
        static PmsSqliteDB()
        {
            //first line in your constructor or somewhere in the app
            //http://forums.xamarin.com/discussion/22377/problems-with-xamarin-forms-setconfig-method
            try
            {
                // SQLite only accepts configuration while the native library is not initialized.
                // If it already is, this throws and the catch below restarts the library.
                Mono.Data.Sqlcipher.SqliteConnection.SetConfig(Mono.Data.Sqlcipher.SQLiteConfig.Serialized);
            }
            catch
            {
                //   See also the technical note:
                //https://www.sqlite.org/c3ref/initialize.html
                //   release sqlite
                try
                {
                    // Each step of the restart sequence (shutdown, configure, initialize) swallows
                    // its own failure, so the type always finishes loading even if the mode was
                    // not applied.
                    sqlite3_shutdown();
                }
                catch(Exception) { }
                //   try set config again (required for Android)
                try
                {
                    Mono.Data.Sqlcipher.SqliteConnection.SetConfig(Mono.Data.Sqlcipher.SQLiteConfig.Serialized);
                }
                catch(Exception) { }
                //   init sqlite3
                try
                {
                    sqlite3_initialize();
                }
                catch(Exception) { }
            }
        }

        public static void OldFormatParametersForQuery(SqliteCommand cmd, PmsIOInfo dat)
        {
            string ParameterName;
            for (int i = 0; i < dat.QueryArray.Count; i++)
            {
                ParameterName = string.Format("@p{0}", i + 1);
                cmd.Parameters.AddWithValue(ParameterName, dat.QueryArray[i]);
            }
        }

        public static void FormatParametersForQuery(SqliteCommand cmd, PmsIOInfo dat)
        {

            //   Was
            //   WHERE (eng_phone LIKE ?) AND (eng_removed = 0)"
            //
            //New format 
            //   WHERE (eng_phone LIKE ?@eng_phone@) AND (eng_removed = 0)"
            //
            //Or updateqabuf
            //   SET qab_outqty = isnull(qab_outqty, 0) + ? "
            //
            //New format 
            //   SET qab_outqty = isnull(qab_outqty, 0) + ?@qab_outqty@"

            System.Text.StringBuilder newSql = new System.Text.StringBuilder(cmd.CommandText.Length + dat.QueryArray.Count * 4);
            // qMarkPosn is the '?' being handled, lastPosn is the first character not yet copied
            // into newSql, and ParameterEndMarkPosn is the closing '@' of a named marker.
            int qMarkPosn = 0;
            int lastPosn = 0;
            int ParameterEndMarkPosn = 0;
            string ParameterName;
            for (int i = 0; i < dat.QueryArray.Count; i++)
            {
                // Default positional name. It stays in use if no placeholder is found, so surplus
                // values are still bound, for example as @p3 when the text has only two '?'.
                ParameterName = string.Format("@p{0}", i + 1);
                if (lastPosn < cmd.CommandText.Length)
                {
                    // Keeps scanning past '??' pairs until one real placeholder is consumed. It
                    // then breaks, so each QueryArray value uses exactly one placeholder.
                    while ((qMarkPosn = cmd.CommandText.IndexOf('?', lastPosn)) != -1)
                    {
                        // IndexOf("??") from this position returns this position only when the
                        // next character is also '?'.
                        if (qMarkPosn == cmd.CommandText.IndexOf("??", qMarkPosn))
                        {
                            //Just passon the double question mark
                            newSql.Append(cmd.CommandText.Substring(lastPosn, qMarkPosn - lastPosn + 1));
                            // Skips both question marks. The copied substring already ended with
                            // one '?', so for example "a??b" becomes "a?b".
                            lastPosn = qMarkPosn + 2;
                        }
                        else
                        {
                            // A '?' followed by '@' may start a named marker, but it is treated as
                            // one only if a closing '@' exists further on.
                            if (qMarkPosn == cmd.CommandText.IndexOf("?@", qMarkPosn))
                            {
                                //Look for the end parameter @ character
                                ParameterEndMarkPosn = cmd.CommandText.IndexOf("@", qMarkPosn + 2);
                                if (ParameterEndMarkPosn > qMarkPosn)
                                {
                                    //New format SQL command being used
                                    cmd.CommandType = CommandType.StoredProcedure;

                                    //Append all the characters before ?@parameter@ to stringbuilder
                                    if (qMarkPosn > lastPosn) { newSql.Append(cmd.CommandText.Substring(lastPosn, qMarkPosn - lastPosn)); }

                                    //Fetch the parameter name
                                    ParameterName = cmd.CommandText.Substring(qMarkPosn + 1, ParameterEndMarkPosn - qMarkPosn - 1);

                                    //update last posn
                                    lastPosn = ParameterEndMarkPosn + 1;
                                    // Leaves the scan for this value. The parameter is then bound
                                    // under the extracted name, e.g. "@eng_phone" for
                                    // "?@eng_phone@".
                                    break;
                                }
                            }

                            // Positional case, also reached by '?@' without a closing '@'. The
                            // text before the '?' is copied, then the '?' is replaced with the @pN
                            // name.
                            if (qMarkPosn > lastPosn)
                            {
                                newSql.Append(cmd.CommandText.Substring(lastPosn, qMarkPosn - lastPosn));
                            }
                            newSql.Append(ParameterName);
                            lastPosn = qMarkPosn + 1;
                            // One placeholder per value. Without this break, later '?' marks would
                            // all be given the same value's name.
                            break;

                        }
                    }
                }
                // Bound even when no placeholder was matched, so the parameter count always equals
                // QueryArray.Count.
                cmd.Parameters.AddWithValue(ParameterName, dat.QueryArray[i]);
            }
            // Copies whatever follows the last consumed placeholder, such as a trailing "AND
            // (eng_removed = 0)" clause.
            if (lastPosn < cmd.CommandText.Length)
            {
                newSql.Append(cmd.CommandText.Substring(lastPosn));
            }

            // Commands with only plain '?' placeholders keep their original text. They only gain
            // the @pN parameters added above.
            if (cmd.CommandType == CommandType.StoredProcedure) { cmd.CommandText = newSql.ToString(); }

        }



        /// <summary>
        /// Fills a DataSet from the query held in UserString2. A non-empty UserString1 becomes the
        /// table name. A SqliteException during Fill is logged; any other exception is traced and
        /// marks the transaction for rollback. Either way a failure returns an empty DataSet.
        /// </summary>
        public static DataSet ExecuteQuery(object pmsInfo)
        {
            PmsIOInfo dIO = (PmsIOInfo)pmsInfo;
            // UserString2 holds the SQL text. Here UserString1 is the table name, unlike
            // ExecuteScalar and ExecuteNonQuery, where UserString1 is the SQL.
            SqliteCommand myCommand = BeginLocalCommands(dIO.UserString2);
            myCommand.CommandType = CommandType.Text;
            // With no values to bind, the text is run as written and no placeholder rewriting
            // takes place.
            if (dIO.QueryArray.Count > 0)
            {
                FormatParametersForQuery(myCommand, dIO);
            }

            // Called before execution so that, if Fill fails, LastCommandToString can report this
            // command.
            TraceSqliteCommands(myCommand);

            SqliteDataAdapter myAdapter = new SqliteDataAdapter();
            myAdapter.SelectCommand = myCommand;
            DataSet retDataSet = new DataSet();

            try
            {
                if (dIO.UserString1.Length > 0)
                    myAdapter.Fill(retDataSet, dIO.UserString1);
                else
                    myAdapter.Fill(retDataSet);
            }            
            catch (SqliteException ex)
            {
                // Logging the error also sets SqliteErrorRollBack when a rollback flag is on. The
                // EndLocalCommands call in finally then rolls back instead of committing.
                PmsSqliteDB.LogPmsSqliteLocalError(ex);
            }
            catch (Exception ex)
            {
                // Forces the rollback flag directly for non-SQLite failures, which
                // LogPmsSqliteLocalError would not see.
                SqliteErrorRollBack = true;
                TraceError(ex.Message, ex.HResult);
            }
            finally
            {
                // Runs on success and failure alike, so the transaction is committed or rolled
                // back before the DataSet, possibly empty, is returned.
                PmsSqliteDB.EndLocalCommands();
            }
            return retDataSet;
        }

        /// <summary>
        /// Returns the first column of the first row, or null when a SqliteException is caught and
        /// logged. Other exceptions propagate after the transaction has been ended.
        /// </summary>
        public static object ExecuteScalar(object pmsInfo)
        {
            PmsIOInfo dIO = (PmsIOInfo)pmsInfo;
            SqliteCommand myCommand = BeginLocalCommands(dIO.UserString1);
            myCommand.CommandType = CommandType.Text;
            if (dIO.QueryArray.Count > 0)
            {
                FormatParametersForQuery(myCommand, dIO);
            }
            TraceSqliteCommands(myCommand);

            object retValue = null;
            try
            {
                retValue = myCommand.ExecuteScalar();
            }
            catch (SqliteException ex)
            {
                PmsSqliteDB.LogPmsSqliteLocalError(ex);
            }
            finally
            {
                // Without this, the shared transaction would stay open after a failed scalar
                // query.
                PmsSqliteDB.EndLocalCommands();
            }
            return retValue;
        }

        /// <summary>
        /// Returns the affected row count, or 0 if a SqliteException was caught, which callers
        /// cannot tell apart from "no rows". Other exceptions propagate after EndLocalCommands.
        /// </summary>
        public static int ExecuteNonQuery(object pmsInfo)
        {
            PmsIOInfo dIO = (PmsIOInfo)pmsInfo;
            SqliteCommand myCommand = BeginLocalCommands(dIO.UserString1);
            myCommand.CommandType = CommandType.Text;
            if (dIO.QueryArray.Count > 0)
            {
                FormatParametersForQuery(myCommand, dIO);
            }
            TraceSqliteCommands(myCommand);

            int retValue = 0;
            try
            {
                retValue = myCommand.ExecuteNonQuery();
            }
            catch (SqliteException ex)
            {
                PmsSqliteDB.LogPmsSqliteLocalError(ex);
            }
            finally
            {
                EndLocalCommands();
            }
            return retValue;
        }

        /// <summary>
        /// Returns 0 for every input without touching the database.
        /// </summary>
        public static int GetNextnum(object pmsInfo)
        {
            return 0;
        }
        

        /// <summary>
        /// Increments tsb_next_seq for the batch identified by UserInt1 and UserInt2, then returns
        /// the value it held before the increment. For example, 41 becomes 42 and 41 is returned.
        /// It returns -1 if no row matched the update or a non-lock SqliteException occurred.
        /// </summary>
        public static int GetTshdetailNextnum(object pmsInfo)
        {
            int PmsReturnStatus = 0;
            PmsIOInfo dIO = (PmsIOInfo)pmsInfo;
            int RetValue = 0;
            int i = 0;
            int sqlSuccess = 0;

            // Both keys are built from the integer fields only, so no parameters are bound. The
            // update runs first so that the row is changed within the shared transaction before
            // its new value is read back.
            string KeyString1 = "update tshbatch set tsb_next_seq = tsb_next_seq + 1 where tsb_unique_ref = " + dIO.UserInt1.ToString() + " and tsb_batch_no = " + dIO.UserInt2.ToString();
            string KeyString2 = "select tsb_next_seq from tshbatch where tsb_unique_ref = " + dIO.UserInt1.ToString() + " and tsb_batch_no = " + dIO.UserInt2.ToString();

            // Opens the shared connection and transaction once. The same command object is reused
            // for both statements by swapping its CommandText.
            SqliteCommand myCommand = BeginLocalCommands(KeyString1);
            myCommand.CommandType = CommandType.Text;
            TraceSqliteCommands(myCommand);

            // Outer loop: repeats until a sequence value or -1 is produced. After a lock-timeout
            // message it starts another round of up to ten attempts.
            while (PmsReturnStatus == 0)
            {

                try
                {
                    // Inner loop: up to ten attempts at the update while the table reports Locked.
                    while ((PmsReturnStatus == 0) && (i < 10))
                    {
                        try
                        {
                            myCommand.CommandText = KeyString1;
                            sqlSuccess = myCommand.ExecuteNonQuery();
                            // Zero affected rows means the batch row does not exist, so -1 is
                            // returned without reading.
                            if (sqlSuccess == 0)
                            {
                                PmsReturnStatus = -1;
                                break;
                            }
                        }
                        catch (SqliteException ex)
                        {
                            // Only a Locked error is retried. Any other SqliteException is
                            // rethrown to the outer catch, which logs it and sets -1.
                            if (ex.ErrorCode != SQLiteErrorCode.Locked)
                            {
                                throw;
                            }
                            sqlSuccess = 0;
                        }
                        // Exactly one updated row means the increment succeeded, so the new value
                        // can be read back.
                        if (sqlSuccess == 1)
                        {
                            myCommand.CommandText = KeyString2;
                            // ExecuteScalar returns the incremented value. Subtracting 1 gives the
                            // number this caller has reserved.
                            PmsReturnStatus = Convert.ToInt32(myCommand.ExecuteScalar()) - 1;
                        }
                        else
                        {
                            i++;
                            // After the tenth locked attempt (i reaches 10), the user is told
                            // through the error display delegate, and the outer loop then retries.
                            if (i > 9)
                            {
                                throw new ApplicationException("Another user has locked the tshbatch table for timesheet key '" + dIO.UserInt1.ToString() + "'.\nPlease investigate and then press OK to continue.");
                            }
                        }
                    } // end while   
                    // Reached only when the inner loop exits normally, so the next outer pass gets
                    // a fresh ten attempts.
                    i = 0;
                }
                catch (SqliteException ex)
                {
                    // A Locked error here, for example from the read-back, leaves the status at 0,
                    // so the outer loop tries again.
                    if (ex.ErrorCode != SQLiteErrorCode.Locked)
                    {
                        PmsReturnStatus = -1;
                        PmsSqliteDB.LogPmsSqliteLocalError(ex);
                    }
                }
                catch (ApplicationException ex)
                {
                    // The lock message is shown and the loop continues. The inner loop is skipped
                    // once, because i is still 10, then i is reset to 0.
                    PmsSqliteDB.ShowPmsErrorMessage(ex);
                }
                finally
                {
                    // The transaction is only ended once a result is known, so retries stay inside
                    // the same transaction.
                    if (PmsReturnStatus != 0)
                    {
                        EndLocalCommands();
                    }
                }
            }   // While loop to cope with timeouts
            RetValue = PmsReturnStatus;
            return RetValue;
        }




        /// <summary>
        /// Registers the callback used by ShowPmsErrorMessage and LogPmsSqliteLocalError. Passing
        /// null disables error display.
        /// </summary>
        public static void SetErrorMessageDisplay(PmsSqliteDB.showErrorMessageDelegate functionName)
        {
            errorMessageFunction = functionName;
        }

        /// <summary>
        /// Affects both error display and commit failure handling. See bypassErrorHandler.
        /// </summary>
        public static void BypassErrorHandler(bool bypassStatus)
        {
            bypassErrorHandler = bypassStatus;
        }

        /// <summary>
        /// Sets both rollback flags together. LogPmsSqliteLocalError requests a rollback if either
        /// is true, but EndLocalCommands only acts on the error flag.
        /// </summary>
        public static void RollbackOnError(bool rollbackStatus)
        {
            rollBackSqliteTransactionOnTimeout = rollbackStatus;
            rollBackSqliteTransactionOnError = rollbackStatus;
        }

        /// <summary>
        /// Wraps the text in an ApplicationException with a fixed prefix and routes it through the
        /// same display callback as errors.
        /// </summary>
        public static void InfoMessage(string message)
        {
            PmsSqliteDB.ShowPmsErrorMessage(new ApplicationException("ASTEE:" + message));
        }

        /// <summary>
        /// Returns -1 when no callback is registered. Otherwise it returns the callback's own
        /// result.
        /// </summary>
        public static int ShowPmsErrorMessage(object ex)
        {
            if (errorMessageFunction == null)
            {
                return -1;
            }
            else
            {
                return errorMessageFunction(ex);
            }
        }

        /// <summary>
        /// Returns 0 when no error has been recorded, and the SQLite error code after a logged
        /// SqliteException. It returns -1 for any other status.
        /// </summary>
        public static int DBStatus()
        {
            int RetValue = -1;
            switch (PmsDBStatus)
            {
                case (int)LastDBStatus.OK:
                    {
                        RetValue = 0;
                        break;
                    }
                case (int)LastDBStatus.SqliteError:
                    {
                        // lastSqliteError is always set in the same call that sets the SqliteError
                        // status, so it is not null here.
                        RetValue = Convert.ToInt32(lastSqliteError.ErrorCode);
                        break;
                    }
                case (int)LastDBStatus.SoapError:
                    {
                        RetValue = -1;
                        break;
                    }
            }
            return RetValue;
        }
        /// <summary>
        /// Returns an empty string when no error is recorded and the last SQLite message after a
        /// failure. Other statuses give "Unknown".
        /// </summary>
        public static string DBMessage()
        {
            string RetValue = "Unknown";
            switch (PmsDBStatus)
            {
                case (int)LastDBStatus.OK:
                    {
                        RetValue = "";
                        break;
                    }
                case (int)LastDBStatus.SqliteError:
                    {
                        RetValue = lastSqliteError.Message;
                        break;
                    }
            }
            return RetValue;
        }
        /// <summary>
        /// Central failure handler. It records the error and status, requests a rollback, shows the
        /// message unless bypassed, and writes the failing command to the log when command logging
        /// is on.
        /// </summary>
        public static void LogPmsSqliteLocalError(SqliteException ex)
        {
            lastSqliteError = ex;

            PmsDBStatus = (int)LastDBStatus.SqliteError;

            // Only requests the rollback. The actual rollback happens in the next EndLocalCommands
            // that ends the transaction.
            if (rollBackSqliteTransactionOnError || rollBackSqliteTransactionOnTimeout)
            {
                SqliteErrorRollBack = true;
            }

            // Passes the message string, not the exception, to the callback, unlike
            // ShowPmsErrorMessage.
            if (errorMessageFunction != null)
            {
                if (!bypassErrorHandler)
                {
                    errorMessageFunction(ex.Message);
                }
            }

            if (logSqliteCommands)
            {
                // In errors-only mode the failing command was remembered but never written.
                // Briefly clearing the flag makes TraceSqliteCommands write it to the log before
                // the error entry.
                if (onlyTraceErrors)
                {
                    //Turn off tracing and then turn back on for the last command
                    onlyTraceErrors = false;
                    TraceSqliteCommands(lastSqliteCommand);
                    onlyTraceErrors = true;
                }
                // Both branches write the same entry, but a deliberately bypassed error is
                // labelled as ignored so it is not mistaken for a real failure.
                if (bypassErrorHandler)
                {
                    TraceError(string.Format("  Application is deliberately ignoring the following error.\n  {0}\n{1} ", ex.Message, LastCommandToString()), Convert.ToInt32(ex.ErrorCode));
                }
                else
                {
                    TraceError(string.Format("{0}\n{1} ", ex.Message, LastCommandToString()), Convert.ToInt32(ex.ErrorCode));
                }
            }

        }

        //http://stackoverflow.com/questions/11112299/how-to-set-sqlcipher-setconfig-sqlitedatareader-not-closed
        private static void SqlCipherLicenceCode()
        {
            if (!sqlcipherLicenceInstalled)
            {
                using (var connection = new SqliteConnection("data source=:memory:"))
                {
                    connection.SetPassword("discard");
                    connection.Open();
                    using (var cmd = connection.CreateCommand())
                    {
                        cmd.CommandText = "PRAGMA cipher_license = 'SQLCIPHER_LICENSE_KEY_PLACEHOLDER'";
                        cmd.ExecuteScalar();
                        sqlcipherLicenceInstalled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the shared connection on first use but does not open it. Callers get the same
        /// instance BeginLocalCommands uses.
        /// </summary>
        public static SqliteConnection GetLocalConnection()
        {
            if (mainLocalConnection == null)
            {
                SqlCipherLicenceCode();

                mainLocalConnection = new SqliteConnection(localConnect);
                mainLocalConnection.SetPassword(passWord);
            }
            return mainLocalConnection;
        }

        /// <summary>
        /// Opening is skipped when the connection is already open. An Open failure propagates, but
        /// licence and init-SQL failures after opening are swallowed.
        /// </summary>
        public static void OpenLocalConnection(SqliteConnection cnn)
        {
            if (cnn.State != ConnectionState.Open)
            {
                cnn.Open();
                try
                {
                    SqlCipherLicenceCode();
                    // Init SQL runs only when this call actually opened the connection, so it runs
                    // once per open and not once per command.
                    if (SqliteConnectInit != null && SqliteConnectInit != "")
                    {
                        SqliteCommand initCommand = new SqliteCommand(SqliteConnectInit, cnn);
                        initCommand.CommandType = CommandType.Text;
                        initCommand.ExecuteNonQuery();
                    }
                }
                catch{}
            }
        }

        /// <summary>
        /// Must be paired with EndLocalCommands. Builds and opens the shared connection if needed,
        /// starts a transaction if none is active, and returns a command bound to both.
        /// </summary>
        public static SqliteCommand BeginLocalCommands(string sqlcmd)
        {
            if (mainLocalConnection == null)
            {
                SqlCipherLicenceCode();

                mainLocalConnection = new SqliteConnection(localConnect);
                mainLocalConnection.SetPassword(passWord);
            }
            OpenLocalConnection(mainLocalConnection);

            try
            {
                // Isolation level text is converted on the first call only, before the first
                // transaction is begun.
                if (!defaultIsolationLevelsSet)
                {
                    SetDefaultIsolationLevels();
                }
                if (mainLocalTransaction == null)
                {
                    // An existing transaction, for example one kept open by
                    // UserSqliteBeginTransaction, is reused, so commands run inside it.
                    mainLocalTransaction = mainLocalConnection.BeginTransaction(defaultSqliteIsolationLevel);
                    // A new transaction starts with no pending error, so an earlier failure cannot
                    // force this one to roll back.
                    SqliteErrorRollBack = false;

                }
            }
            catch
            {
                // If the transaction could not be begun, the command is returned without a
                // transaction. A closed connection gets one reopen attempt.
                mainLocalTransaction = null;
                if (mainLocalConnection.State == ConnectionState.Closed)
                {
                    try
                    {
                        mainLocalConnection.Open();
                    }
                    catch (SqliteException ex)
                    {
                        connectionError = true;
                        connectionErrorMessage = ex.Message;
                        PmsSqliteDB.LogPmsSqliteLocalError(ex);
                    }
                    catch (Exception ex)
                    {
                        connectionError = true;
                        connectionErrorMessage = ex.Message;
                        // Only SQLite failures are logged. Other failures are recorded and shown
                        // only when not working offline.
                        if (!workingOffline)
                        {
                            PmsSqliteDB.ShowPmsErrorMessage(ex);
                        }
                    }
                }
            }

            // The transaction may be null here after a failure, so the command then runs outside
            // any transaction.
            return new SqliteCommand(sqlcmd, mainLocalConnection, mainLocalTransaction);

        }


        public static void EndLocalCommands()
        {
            EndLocalCommands(false);
        }

        /// <summary>
        /// Commits, or rolls back when asked to or when a SqliteException was logged during the
        /// transaction. It does nothing while a user transaction is being kept open, and always
        /// calls CloseLocalConnection.
        /// </summary>
        public static void EndLocalCommands(bool rollBack)
        {

            // While a user transaction is open, each Execute call leaves the transaction running.
            // UserSqliteEndTransaction later calls this with keepLocalTransacationGoing cleared.
            if ((mainLocalTransaction != null) && (keepLocalTransacationGoing == false))
            {
                // A logged error overrides a requested commit, so work from a failed batch is
                // never committed while this flag is on.
                if (SqliteErrorRollBack && rollBackSqliteTransactionOnError)
                {
                    rollBack = true;       /* must roll back if error */
                }

                // When bypassing, commit or rollback failures are swallowed, and the transaction
                // reference is cleared only if the call returns.
                if (bypassErrorHandler)
                {
                    try
                    {
                        if (rollBack)
                        {
                            mainLocalTransaction.Rollback();
                        }
                        else
                        {
                            mainLocalTransaction.Commit();
                        }
                        mainLocalTransaction = null;
                    }
                    catch
                    {

                    }
                }
                else
                {
                    try
                    {
                        if (rollBack)
                        {
                            mainLocalTransaction.Rollback();
                        }
                        else
                        {
                            mainLocalTransaction.Commit();
                        }
                        mainLocalTransaction = null;
                    }
                    catch (SqliteException ex)
                    {
                        // A failed commit or rollback is logged and the transaction reference
                        // dropped, so the next BeginLocalCommands starts a fresh one.
                        LogPmsSqliteLocalError(ex);
                        mainLocalTransaction = null;
                    }
                }
            }
            // Runs even when no transaction was ended, so the optional close and sleep happen
            // after every batch.
            CloseLocalConnection(mainLocalConnection);
        }

        public static void CloseLocalConnection(SqliteConnection cnn)
        {

            // The connection is kept open when persistence is "YES", so the next
            // BeginLocalCommands skips reopening and rerunning the init SQL.
            if ((persistMainLocalConnect.ToUpper() != "YES") && (cnn.State == ConnectionState.Open))
            {
                cnn.Close();
            }

            if (SleepInterval > 0)
            {
                System.Threading.Thread.Sleep(SleepInterval);
            }
        }

        /// <summary>
        /// Closes the shared connection and drops it, so the next command builds a new one with the
        /// current localConnect. Any open transaction reference is dropped with it.
        /// </summary>
        public static void ForceCloseLocalConnection()
        {

            // Safe to call when no connection exists yet. It only clears the references.
            if (mainLocalConnection != null)
            {
                if (mainLocalConnection.State == ConnectionState.Open)
                {
                    mainLocalConnection.Close();
                }
            }
            // The transaction is dropped without Commit or Rollback, so its fate is whatever
            // closing the connection does.
            mainLocalTransaction = null;
            mainLocalConnection = null;
        }



        /// <summary>
        /// Writes only when a command-logging flag is on. The message goes to the console and is
        /// appended to the log file with a timestamp and code, and any I/O failure is ignored.
        /// </summary>
        public static void TraceError(string message, int code)
        {
            if (logSqlCommands || logSqliteCommands)
            {
                Console.WriteLine(message);
                try
                {
                    // Recomputed on each call, so a change to localDataFolder takes effect on the
                    // next log write.
                    logSqlCommandsFilename = Path.Combine(localDataFolder, logSqliteFilename);
                    // The length check skips writing when the combined path is a single character
                    // or empty.
                    if ((logSqlCommandsFilename != null) && (logSqlCommandsFilename.Length > 1))
                    {
                        using (StreamWriter file = File.AppendText(logSqlCommandsFilename))
                        {
                            try
                            {
                                file.WriteLine("{0} {1} **Error**: ({2}) {3}", DateTime.Now.ToLongTimeString(), DateTime.Now.ToLongDateString(), code, message);
                                file.WriteLine("-------------------------------");
                            }
                            catch
                            {
                            }
                            finally
                            {
                                file.Flush();
                                file.Close();
                            }
                        }
                    }
                }
                catch
                {
                }

            }
        }

        /// <summary>
        /// Always remembers the command when exception logging is on. It also appends the command,
        /// its connection string and its parameters to the log file, unless only errors are traced.
        /// </summary>
        public static void TraceSqliteCommands(SqliteCommand cmd)
        {
            if (logSqliteCommandsForExceptions)
            {
                lastSqliteCommand = cmd;
            }

            if (logSqliteCommands)
            {
                try
                {
                    logSqlCommandsFilename = Path.Combine(localDataFolder, logSqliteFilename);
                    if ((logSqlCommandsFilename != null) && (logSqlCommandsFilename.Length > 1))
                    {
                        // In errors-only mode nothing is written yet. LogPmsSqliteLocalError
                        // writes this command if it later fails.
                        if (onlyTraceErrors)
                        {
                            lastSqliteCommand = cmd;
                        }
                        else
                        {
                            using (StreamWriter file = File.AppendText(logSqlCommandsFilename))
                            {
                                try
                                {
                                    file.WriteLine("-------------------------------");
                                    file.WriteLine("{0} {1} {2}", DateTime.Now.ToLongTimeString(), DateTime.Now.ToLongDateString(), cmd.Connection.ConnectionString);
                                    file.WriteLine("  :{0}", cmd.CommandText);
                                    for (int i = 0; i < cmd.Parameters.Count; i++)
                                    {
                                        try
                                        {
                                            if (i == 0)
                                            {
                                                file.WriteLine("  :Parameters");
                                            }
                                            // A parameter whose value is null throws on ToString.
                                            // The per-parameter catch skips that line so the
                                            // others are still logged.
                                            file.WriteLine("  :{0}\t{1}\t{2}", i, cmd.Parameters[i].ParameterName, cmd.Parameters[i].Value.ToString());
                                        }
                                        catch{}
                                    }
                                }
                                catch{}
                                finally
                                {
                                    file.Flush();
                                    file.Close();
                                }
                            }
                        }
                    }
                }
                catch
                {
                }
            }
        }


        /// <summary>
        /// Formats as two-digit day, abbreviated month name and four-digit year, using the current
        /// culture's month names. A fixed lowest date is returned if formatting throws.
        /// </summary>
        private static string DBDateTime(DateTime date)
        {
            string RetValue = "01-jan-0001";
            try
            {
                RetValue = date.ToString("dd-MMM-yyyy");
            }
// ReSharper disable once EmptyGeneralCatchClause
            catch
            {
                RetValue = "01-JAN-0001";
            }
            return RetValue;
        }

        /// <summary>
        /// Returns an empty string unless a command was remembered. Otherwise it lists the
        /// command's text and parameters and adds a "TSQL format" version with the values shown in
        /// place.
        /// </summary>
        public static string LastCommandToString()
        {
            string retValue = "";
            string TsqlFormat = "";

            if (logSqliteCommandsForExceptions)
            {
                if (lastSqliteCommand != null)
                {
                    try
                    {
                        retValue = "Last command details";

                        retValue += string.Format("\r\n{0} {1} {2}", DateTime.Now.ToLongTimeString(), DateTime.Now.ToLongDateString(), lastSqliteCommand.Connection.ConnectionString);

                        retValue += string.Format("\r\n  :{0}", lastSqliteCommand.CommandText);
                        // The TSQL section starts as the raw command text and is then extended or
                        // rewritten per parameter below.
                        TsqlFormat = lastSqliteCommand.CommandText;
                        // k counts down from the last parameter, so substitution runs from the
                        // last name to the first. For example @p10 is replaced before @p1, which
                        // would otherwise also match the start of "@p10".
                        int k = lastSqliteCommand.Parameters.Count;
                        for (int i = 0; i < lastSqliteCommand.Parameters.Count; i++)
                        {
                            try
                            {
                                // Named-marker commands get "name='value'" lines appended after
                                // the text, separated by commas. Positional ones have their values
                                // substituted into the text.
                                if (lastSqliteCommand.CommandType == CommandType.StoredProcedure)
                                {
                                    if (i == 0)
                                    {
                                        retValue += string.Format("\r\n  :Parameters");
                                    }
                                    else
                                    {
                                        TsqlFormat += ",";
                                    }
                                    retValue += string.Format("\r\n  :{0}\t{1}\t{2}", i, lastSqliteCommand.Parameters[i].ParameterName, lastSqliteCommand.Parameters[i].Value.ToString());
                                    if (lastSqliteCommand.Parameters[i].DbType == DbType.DateTime)
                                    {
                                        try
                                        {
                                            // DateTime values are shown with DBDateTime. If
                                            // conversion fails, the catch falls through to the
                                            // plain ToString form below.
                                            TsqlFormat += string.Format("\r\n  {0}='{1}'", lastSqliteCommand.Parameters[i].ParameterName, DBDateTime(Convert.ToDateTime(lastSqliteCommand.Parameters[i].Value)));		
                                            continue;
                                        }
// ReSharper disable once EmptyGeneralCatchClause
                                        catch
                                        {}
                                        TsqlFormat += string.Format("\r\n  {0}='{1}'", lastSqliteCommand.Parameters[i].ParameterName, lastSqliteCommand.Parameters[i].Value.ToString());		
                                    }
                                    else
                                    {
                                        TsqlFormat += string.Format("\r\n  {0}='{1}'", lastSqliteCommand.Parameters[i].ParameterName, lastSqliteCommand.Parameters[i].Value.ToString());		
                                    }
                                }
                                else
                                {
                                    // Decremented before use, so the first pass uses the last
                                    // parameter. With three parameters, i = 0, 1, 2 uses k = 2, 1,
                                    // 0.
                                    k--;
                                    if (i == 0)
                                    {
                                        retValue += string.Format("\r\n  :Parameters");
                                    }
                                    retValue += string.Format("\r\n  :{0}\t{1}\t{2}", i, lastSqliteCommand.Parameters[i].ParameterName, lastSqliteCommand.Parameters[i].Value.ToString());
                                    if (lastSqliteCommand.Parameters[k].DbType == DbType.DateTime)
                                    {
                                        try
                                        {
                                            // Replace substitutes every occurrence of the name, so
                                            // a parameter used twice in the text gets its value in
                                            // both places.
                                            TsqlFormat = TsqlFormat.Replace(lastSqliteCommand.Parameters[k].ParameterName, string.Format("'{0}'", DBDateTime(Convert.ToDateTime(lastSqliteCommand.Parameters[k].Value))));
                                            continue;
                                        }
// ReSharper disable once EmptyGeneralCatchClause
                                        catch
                                        {}
                                        TsqlFormat = TsqlFormat.Replace(lastSqliteCommand.Parameters[k].ParameterName, string.Format("'{0}'", lastSqliteCommand.Parameters[k].Value.ToString()));		
                                    }
                                    else
                                    {
                                        TsqlFormat = TsqlFormat.Replace(lastSqliteCommand.Parameters[k].ParameterName, string.Format("'{0}'", lastSqliteCommand.Parameters[k].Value.ToString()));		
                                    }		
                                }

                            }
// ReSharper disable once EmptyGeneralCatchClause
                            catch
                            {
                                //Let other parameters be shown
                            }
                        }
                    }
// ReSharper disable once EmptyGeneralCatchClause
                    catch
                    {
                        //Return what has been put in so far
                    }
                    finally
                    {
                        // Runs even if building failed part way, so the caller always gets the
                        // text collected so far plus the TSQL section.
                        retValue = retValue + "\r\nTSQL format\r\n" + TsqlFormat + "\r\n";
                    }
                }
            }
            return retValue;
        }

        /// <summary>
        /// Accepts names in any case, with spaces or underscores, plus short synonyms such as
        /// "DIRTY". A numeric string is cast to the enum, for example "4096" gives ReadCommitted.
        /// Null, empty or unparseable text gives ReadCommitted.
        /// </summary>
        public static IsolationLevel ConvertToIsolationLevel(string value) {

            IsolationLevel RetValue = IsolationLevel.ReadCommitted;

            try
            {
                if (value != null && value != "")
                {
                    // Removing spaces and underscores makes "READ_COMMITTED", "read committed" and
                    // "ReadCommitted" all match the first case.
                    switch (value.Replace(" ", "").Replace("_", "").ToUpper())
                    {
                        case "READCOMMITTED":
                        case "COMMITTED":
                            RetValue = IsolationLevel.ReadCommitted;
                            break;
                        case "READUNCOMMITTED":
                        case "UNCOMMITTED":
                        case "DIRTYREAD":
                        case "DIRTY":
                            //Definition: Volatile data can be read and modified, and new data can be added during the transaction.
                            RetValue = IsolationLevel.ReadUncommitted;
                            break;
                        case "REPEATABLEREAD":
                        case "REPEATABLE":
                            //Definition: Volatile data can be read but not modified during the transaction. New data can be added during the transaction.
                            RetValue = IsolationLevel.RepeatableRead;
                            break;
                        case "SERIALIZABLE":
                            //Definition: Volatile data can be read but not modified, and no new data can be added during the transaction.
                            RetValue = IsolationLevel.Serializable;
                            break;
                        case "CHAOS":
                            RetValue = IsolationLevel.Chaos;
                            break;
                        case "UNSPECIFIED":
                            RetValue = IsolationLevel.Unspecified;
                            break;
                        case "SNAPSHOT":
                            //Definition: Volatile data can be read but not modified during the transaction. Before modifying the data, it verifies if another transaction has changed the data after it was initially read; if the data has been updated, an error is raised. This allows a higher level of data consistency than ReadUncommitted or ReadCommitted, yet reduces the occurrences of blocking situations as compared to RepeatableRead or Serializable. 
                            RetValue = IsolationLevel.Snapshot;
                            break;
                        default:
                            // Unrecognised text is tried as an integer. A non-numeric string
                            // throws here, and the catch falls back to ReadCommitted.
                            RetValue = ((IsolationLevel)Convert.ToInt32(value));
                            break;
                    }
                }
            }
// ReSharper disable once EmptyGeneralCatchClause
            catch
            {
                RetValue = IsolationLevel.ReadCommitted;
            }
            return RetValue;
        }

        /// <summary>
        /// Runs the conversion at most once. Later changes to SqliteIsolationLevel do not affect
        /// defaultSqliteIsolationLevel once the flag is set.
        /// </summary>
        public static void SetDefaultIsolationLevels()
        {
           if (!defaultIsolationLevelsSet)
           {
               defaultIsolationLevelsSet = true;
               defaultSqliteIsolationLevel = ConvertToIsolationLevel(SqliteIsolationLevel);
           }


        }

        public static SqliteException GetLastSqliteError()
        {
            return lastSqliteError;
        }

        public static void PmsResetStatus()
        {
            PmsDBStatus = (int)LastDBStatus.OK;
        }

        
        /// <summary>
        /// Starts no database transaction itself. It raises the nesting level and stops
        /// EndLocalCommands from ending the shared transaction, which the next BeginLocalCommands
        /// opens. Always returns 0.
        /// </summary>
        public static int UserSqliteBeginTransaction()
        {
            int PmsReturnStatus = 0;
            keepLocalTransacationGoing = true;
            localTransactionNestingLevel++;
            return PmsReturnStatus;
        }

        /// <summary>
        /// Returns the nesting level left after this call. Only the call that reaches zero commits
        /// or rolls back. For example, two begins followed by ends return 1, then 0 and end the
        /// transaction. A call at level 0 does nothing.
        /// </summary>
        public static int UserSqliteEndTransaction(bool rollBack)
        {
            int PmsReturnStatus = 0;
            if (localTransactionNestingLevel > 0)
            {
                localTransactionNestingLevel--;
                PmsReturnStatus = localTransactionNestingLevel;
                // A SqliteException logged anywhere inside the user transaction still forces a
                // rollback here, even when rollBack is false, if rollBackSqliteTransactionOnError
                // is on.
                if (localTransactionNestingLevel < 1)
                {
                    keepLocalTransacationGoing = false;
                    EndLocalCommands(rollBack);
                }
            }
            return PmsReturnStatus;
        }
    } // class PmsSqliteDB
}
