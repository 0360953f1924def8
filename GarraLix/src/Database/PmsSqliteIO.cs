/*
 * Wraps the static PmsSqliteDB helper as an IASTDataClient over a local SQLite file. The
 * constructor fills PmsSqliteDB's shared connection string and data folder once. After that, each
 * data method packs its statement and positional arguments into a PmsIOInfo and calls PmsSqliteDB
 * under one static lock. When the static hasLocalDatabase flag is false, those methods skip the
 * call and return null or 0, while the error accessors still read PmsSqliteDB's status.
 */
#region usings

using System;
using System.Data;
using GarraLix.Interfaces;
#endregion

namespace GarraLix.Database
{
    public class PmsSqliteIO : IASTDataClient 
    {
        #region constructor
        /// <summary>
        /// Only the first instance that finds localConnect empty sets it, so later instances reuse
        /// that database whatever name they pass. Only the file name part of sqliteFilename is kept
        /// and placed in the Personal folder, so data\pms.db and pms.db open the same file.
        /// </summary>
        public PmsSqliteIO(string sqliteFilename)
        {
            if (hasLocalDatabase)
            {
                if (PmsSqliteDB.localConnect == "")
                {
                  string sqliteFullPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                    System.IO.Path.GetFileName(sqliteFilename));
                     PmsSqliteDB.localConnect = string.Format("Data Source={0};Version=3;Pooling=True;Max Pool Size=100;", sqliteFullPath);
                    if (PmsSqliteDB.localDataFolder == "")
                    {
                        // If that directory does not exist, the folder is reset to empty, so later
                        // code sees no data folder.
                        PmsSqliteDB.localDataFolder = System.IO.Path.GetDirectoryName(sqliteFullPath);
                        if (! System.IO.Directory.Exists(PmsSqliteDB.localDataFolder))
                            PmsSqliteDB.localDataFolder = "";
                    }

                    bool dbExists = System.IO.File.Exists(PmsSqliteDB.localConnect);
                }
            }
        }
        #endregion

        #region local methods
        private DataSet ExecuteQuery(PmsIOInfo pmsInfo)
        {
            DataSet returnValue = null;
            if (hasLocalDatabase)
            {
                lock (locker)
                {
                    returnValue = PmsSqliteDB.ExecuteQuery(pmsInfo);  
                }
            }
            return returnValue;
        }

        #endregion

        #region IASTDataClient
        /// <summary>
        /// Static, so calls from all instances are serialized together, not just calls on one
        /// object.
        /// </summary>
        private static object locker = new object();

        public DataSet SelectDataSet(string selectStatement, params object[] list)
        {
            PmsIOInfo pmsInfo = new PmsIOInfo();
            pmsInfo.UserString1 = "";
            // The dataset name goes in UserString1 and the statement in UserString2, whereas
            // SelectScalar and ExecuteNonQuery put the statement itself in UserString1.
            pmsInfo.UserString2 = selectStatement;
            // Arguments are appended in call order; passing a null array explicitly makes
            // list.Length throw a NullReferenceException.
            for (int i = 0; i < list.Length; i++)
                pmsInfo.QueryArray.Add(list[i]);

            return this.ExecuteQuery(pmsInfo);
        }

        public DataSet SelectNamedDataSet(string datasetName, string selectStatement, params object[] list)
        {
            PmsIOInfo pmsInfo = new PmsIOInfo();
            pmsInfo.UserString1 = datasetName;
            pmsInfo.UserString2 = selectStatement;
            for (int i = 0; i < list.Length; i++)
                pmsInfo.QueryArray.Add(list[i]);

            return this.ExecuteQuery(pmsInfo);
        }

        public object SelectScalar(string selectStatement, params object[] list)
        {
            object returnValue = null;

            PmsIOInfo pmsInfo = new PmsIOInfo();
            pmsInfo.UserString1 = selectStatement;
            for (int i = 0; i < list.Length; i++)
                pmsInfo.QueryArray.Add(list[i]);
 
              if (hasLocalDatabase)
              {
                lock (locker)
                {
                    returnValue = PmsSqliteDB.ExecuteScalar(pmsInfo);
                }
              }
            return returnValue;
        }

        public int ExecuteNonQuery(string updateCommand, params object[] list)
        {

            int returnValue = 0;


                PmsIOInfo pmsInfo = new PmsIOInfo();
                pmsInfo.UserString1 = updateCommand;
                for (int i = 0; i < list.Length; i++)
                    pmsInfo.QueryArray.Add(list[i]);

                if (hasLocalDatabase)
                {
                lock (locker)
                {
                    returnValue = PmsSqliteDB.ExecuteNonQuery(pmsInfo);
                }
                }

            return returnValue;
        }

        public int GetNextnum(string tablename)
        {
            int returnValue = 0;

            if (hasLocalDatabase)
            {
                lock (locker)
                {
                    returnValue = PmsSqliteDB.GetNextnum(new PmsIOInfo(tablename));
                }
            }
            return returnValue;
        }
        public int GetTshdetailNextnum(int uniqueRef, int batchNumber)
        {
            int returnValue = 0;

            if (hasLocalDatabase)
            {
                lock (locker)
                {
                    returnValue = PmsSqliteDB.GetTshdetailNextnum(new PmsIOInfo(uniqueRef, batchNumber));
                }
            }
            return returnValue;
        }

        /// <summary>
        /// The lock is held only for the begin call, so other threads' statements can run between
        /// StartTransaction and EndTransaction against the same shared database.
        /// </summary>
        public int StartTransaction()
        {
            if (hasLocalDatabase)
            {
                lock (locker)
                {
                    return PmsSqliteDB.UserSqliteBeginTransaction();
                }
            }
            else
                return 0;
        }

        public int EndTransaction(bool rollBack)
        {
            if (hasLocalDatabase)
            {
                lock (locker)
                {
                    return PmsSqliteDB.UserSqliteEndTransaction(rollBack);
                }
            }
            else
                return 0;
        }

        /// <summary>
        /// The error members take neither the lock nor the hasLocalDatabase check, so they answer
        /// even when data calls are disabled.
        /// </summary>
        public int ErrorCode()
        {
            return PmsSqliteDB.DBStatus();
        }

        public string ErrorMessage()
        {
            return PmsSqliteDB.DBMessage();
        }

        public Exception ErrorException()
        {
            return PmsSqliteDB.GetLastSqliteError();
        }

        public void ErrorStatusReset()
        {
            PmsSqliteDB.PmsResetStatus();
        }

        public bool ErrorHandlerEnabled
        {
            // The value is inverted: setting ErrorHandlerEnabled to true passes false to
            // BypassErrorHandler.
            set { PmsSqliteDB.BypassErrorHandler(!value); }
        }
        #endregion

         #region writable properties
        /// <summary>
        /// Shared by all instances and true by default. Setting it false before construction skips
        /// connection setup, and at any time it makes every data method return null or 0.
        /// </summary>
        public static bool hasLocalDatabase = true;
        #endregion
    }
}
