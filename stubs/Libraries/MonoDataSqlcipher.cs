// Stand-in for Mono.Data.Sqlcipher (the SQLCipher build of Mono.Data.Sqlite): it hands on to
// Microsoft.Data.Sqlite with the SQLite3 Multiple Ciphers native library (SQLite3MC.PCLRaw.bundle).
// SetPassword encrypts the file with the given password; "?" placeholders bind by position; the
// data adapter fills a DataSet with every result set. The app's own DllImport of "libsqlite.so"
// is pointed at the SQLite library that is loaded here.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Loader;
using System.Text;
using Ms = Microsoft.Data.Sqlite;

namespace Mono.Data.Sqlcipher
{
    public enum SQLiteConfig
    {
        Serialized = 3
    }

    /// <summary>
    /// Only Busy and Locked are named here; any other result code still comes through From and
    /// SetConfig as an unnamed value of this enum, where Mono.Data.Sqlite names every primary
    /// SQLite result code.
    /// </summary>
    public enum SQLiteErrorCode
    {
        Busy = 5,
        Locked = 6
    }

    public sealed class SqliteException : Exception
    {
        public SqliteException(SQLiteErrorCode errorCode, string message, Exception innerException)
            : base(message, innerException)
        {
            ErrorCode = errorCode;
        }

        public SQLiteErrorCode ErrorCode { get; private set; }

        internal static SqliteException From(Ms.SqliteException ex)
        {
            return new SqliteException((SQLiteErrorCode)(ex.SqliteErrorCode & 0xff), ex.Message, ex);
        }
    }

    public sealed class SqliteConnection : IDisposable
    {
        const string appSqliteLibrary = "libsqlite.so";
        static IntPtr loadedSqliteLibrary = IntPtr.Zero;

        readonly string connectionString;
        string password;
        Ms.SqliteConnection inner;

        static SqliteConnection()
        {
            SQLitePCL.Batteries_V2.Init();
            // The app calls sqlite3_shutdown/sqlite3_initialize through its own DllImport of
            // libsqlite.so; that name is resolved to the library loaded here.
            AssemblyLoadContext.GetLoadContext(typeof(SqliteConnection).Assembly).ResolvingUnmanagedDll += ResolveAppSqliteLibrary;
        }

        static IntPtr ResolveAppSqliteLibrary(Assembly assembly, string libraryName)
        {
            if (libraryName != appSqliteLibrary)
                return IntPtr.Zero;
            if (loadedSqliteLibrary == IntPtr.Zero)
                loadedSqliteLibrary = NativeLibrary.Load("sqlite3mc", typeof(SQLitePCL.SQLite3Provider_sqlite3mc).Assembly, null);
            return loadedSqliteLibrary;
        }

        public SqliteConnection(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public string ConnectionString
        {
            get { return connectionString; }
        }

        public ConnectionState State
        {
            get { return inner == null ? ConnectionState.Closed : inner.State; }
        }

        internal Ms.SqliteConnection Inner
        {
            get { return inner; }
        }

        public static void SetConfig(SQLiteConfig option)
        {
            int rc = SQLitePCL.raw.sqlite3_config((int)option);
            if (rc != SQLitePCL.raw.SQLITE_OK)
                throw new SqliteException((SQLiteErrorCode)rc, "SQLite error: sqlite3_config returned " + rc, null);
        }

        public void SetPassword(string password)
        {
            // Never throws and is read only when Open first builds the inner connection, so a
            // password set later, even after Close, is not used unless Dispose came in between;
            // Mono.Data.Sqlite instead throws when the password is set on an open connection.
            this.password = password;
        }

        public void Open()
        {
            if (inner == null)
                inner = new Ms.SqliteConnection(TranslateConnectionString());
            try
            {
                inner.Open();
            }
            catch (Ms.SqliteException ex)
            {
                throw SqliteException.From(ex);
            }
        }

        // Keywords of the Mono connection string that Microsoft.Data.Sqlite does not take:
        // Version (always 3) and Max Pool Size (its pool has no limit) are dropped.
        string TranslateConnectionString()
        {
            DbConnectionStringBuilder given = new DbConnectionStringBuilder();
            given.ConnectionString = connectionString;
            Ms.SqliteConnectionStringBuilder translated = new Ms.SqliteConnectionStringBuilder();
            foreach (string keyword in given.Keys)
            {
                string normalised = keyword.Replace(" ", "").ToLowerInvariant();
                if (normalised == "version" || normalised == "maxpoolsize")
                    continue;
                // A keyword that the Microsoft.Data.Sqlite builder does not know makes this
                // indexer throw ArgumentException, whereas Mono.Data.Sqlite ignores the
                // connection-string keywords it does not use.
                translated[keyword] = given[keyword];
            }
            // An in-memory database has no file to encrypt, and SQLite3MC refuses a key for it.
            if (password != null && translated.DataSource != ":memory:" && translated.DataSource != "")
                translated.Password = password;
            return translated.ConnectionString;
        }

        public SqliteTransaction BeginTransaction(IsolationLevel isolationLevel)
        {
            try
            {
                return new SqliteTransaction(inner.BeginTransaction(isolationLevel));
            }
            catch (Ms.SqliteException ex)
            {
                throw SqliteException.From(ex);
            }
        }

        public SqliteCommand CreateCommand()
        {
            return new SqliteCommand(null, this);
        }

        public void Close()
        {
            if (inner != null)
                inner.Close();
        }

        public void Dispose()
        {
            if (inner != null)
                inner.Dispose();
            inner = null;
        }
    }

    public sealed class SqliteTransaction : IDisposable
    {
        internal SqliteTransaction(Ms.SqliteTransaction inner)
        {
            Inner = inner;
        }

        internal Ms.SqliteTransaction Inner { get; private set; }

        public void Commit()
        {
            try
            {
                Inner.Commit();
            }
            catch (Ms.SqliteException ex)
            {
                throw SqliteException.From(ex);
            }
        }

        public void Rollback()
        {
            try
            {
                Inner.Rollback();
            }
            catch (Ms.SqliteException ex)
            {
                throw SqliteException.From(ex);
            }
        }

        public void Dispose()
        {
            Inner.Dispose();
        }
    }

    public sealed class SqliteParameter
    {
        internal SqliteParameter(string parameterName, object value)
        {
            ParameterName = parameterName;
            Value = value;
            // DbType is DateTime for a DateTime value and Object for any other value, null
            // included, and it is not passed on when the command is bound; Mono.Data.Sqlite
            // derives it from the value's type, so a string gives String.
            DbType = value is DateTime ? DbType.DateTime : DbType.Object;
        }

        public string ParameterName { get; private set; }

        public object Value { get; private set; }

        public DbType DbType { get; private set; }
    }

    public sealed class SqliteParameterCollection
    {
        readonly List<SqliteParameter> parameters = new List<SqliteParameter>();

        public int Count
        {
            get { return parameters.Count; }
        }

        public SqliteParameter this[int index]
        {
            get { return parameters[index]; }
        }

        public SqliteParameter AddWithValue(string parameterName, object value)
        {
            SqliteParameter parameter = new SqliteParameter(parameterName, value);
            parameters.Add(parameter);
            return parameter;
        }
    }

    public sealed class SqliteCommand : IDisposable
    {
        readonly SqliteParameterCollection parameters = new SqliteParameterCollection();
        readonly SqliteTransaction transaction;

        public SqliteCommand(string commandText, SqliteConnection connection)
            : this(commandText, connection, null)
        {
        }

        public SqliteCommand(string commandText, SqliteConnection connection, SqliteTransaction transaction)
        {
            CommandText = commandText;
            Connection = connection;
            this.transaction = transaction;
            CommandType = CommandType.Text;
        }

        public string CommandText { get; set; }

        // Only kept: the app uses StoredProcedure as a marker for text it rewrote; SQLite runs text.
        public CommandType CommandType { get; set; }

        public SqliteConnection Connection { get; private set; }

        public SqliteParameterCollection Parameters
        {
            get { return parameters; }
        }

        public int ExecuteNonQuery()
        {
            using (Ms.SqliteCommand command = CreateInnerCommand())
            {
                try
                {
                    return command.ExecuteNonQuery();
                }
                catch (Ms.SqliteException ex)
                {
                    throw SqliteException.From(ex);
                }
            }
        }

        public object ExecuteScalar()
        {
            using (Ms.SqliteCommand command = CreateInnerCommand())
            {
                try
                {
                    return command.ExecuteScalar();
                }
                catch (Ms.SqliteException ex)
                {
                    throw SqliteException.From(ex);
                }
            }
        }

        /// <summary>
        /// Bare "?" placeholders bind by position: the n-th "?" outside quotes becomes "?n" and the
        /// n-th parameter is bound to it, whatever its name. Otherwise parameters bind by name.
        /// </summary>
        internal Ms.SqliteCommand CreateInnerCommand()
        {
            Ms.SqliteCommand command = Connection.Inner.CreateCommand();
            if (transaction != null && transaction.Inner.Connection != null)
                command.Transaction = transaction.Inner;
            int placeholders;
            command.CommandText = NumberPlaceholders(CommandText, out placeholders);
            for (int i = 0; i < parameters.Count; i++)
            {
                string name = placeholders > 0 ? "?" + (i + 1).ToString() : parameters[i].ParameterName;
                command.Parameters.AddWithValue(name, parameters[i].Value ?? DBNull.Value);
            }
            return command;
        }

        static string NumberPlaceholders(string text, out int placeholders)
        {
            placeholders = 0;
            StringBuilder numbered = new StringBuilder(text.Length + 16);
            char quote = '\0';
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                numbered.Append(c);
                if (quote != '\0')
                {
                    if (c == quote)
                        quote = '\0';
                }
                else if (c == '\'' || c == '"')
                    quote = c;
                else if (c == '[')
                    quote = ']';
                else if (c == '?' && (i + 1 >= text.Length || !char.IsDigit(text[i + 1])))
                    numbered.Append(++placeholders);
            }
            return numbered.ToString();
        }

        public void Dispose()
        {
        }
    }

    public sealed class SqliteDataAdapter : IDisposable
    {
        public SqliteCommand SelectCommand { get; set; }

        public int Fill(DataSet dataSet)
        {
            return Fill(dataSet, "Table");
        }

        /// <summary>
        /// Adds one table per result set, named srcTable, srcTable1, srcTable2, ... Columns take
        /// their .NET type from the declared column type; a column whose values do not convert
        /// keeps the values as SQLite returned them.
        /// </summary>
        public int Fill(DataSet dataSet, string srcTable)
        {
            int rows = 0;
            using (Ms.SqliteCommand command = SelectCommand.CreateInnerCommand())
            {
                try
                {
                    using (Ms.SqliteDataReader reader = command.ExecuteReader())
                    {
                        int resultSet = 0;
                        do
                        {
                            string tableName = resultSet == 0 ? srcTable : srcTable + resultSet.ToString();
                            DataTable table = dataSet.Tables.Contains(tableName) ? dataSet.Tables[tableName] : dataSet.Tables.Add(tableName);
                            rows += FillTable(table, reader);
                            resultSet++;
                        } while (reader.NextResult());
                    }
                }
                catch (Ms.SqliteException ex)
                {
                    throw SqliteException.From(ex);
                }
            }
            return rows;
        }

        static int FillTable(DataTable table, Ms.SqliteDataReader reader)
        {
            int fieldCount = reader.FieldCount;
            string[] declaredTypes = new string[fieldCount];
            for (int column = 0; column < fieldCount; column++)
            {
                try
                {
                    declaredTypes[column] = reader.GetDataTypeName(column);
                }
                catch (Exception)
                {
                }
            }
            List<object[]> values = new List<object[]>();
            while (reader.Read())
            {
                object[] row = new object[fieldCount];
                reader.GetValues(row);
                values.Add(row);
            }
            for (int column = 0; column < fieldCount; column++)
            {
                Type type = DeclaredType(declaredTypes[column]);
                if (type == null || !ConvertColumn(values, column, type))
                    type = typeof(object);
                string name = reader.GetName(column);
                for (int suffix = 1; table.Columns.Contains(name) && table.Columns[name].Ordinal <= column; suffix++)
                    name = reader.GetName(column) + suffix.ToString();
                if (!table.Columns.Contains(name))
                    table.Columns.Add(name, type);
            }
            table.BeginLoadData();
            foreach (object[] row in values)
                table.LoadDataRow(row, true);
            table.EndLoadData();
            return values.Count;
        }

        static Type DeclaredType(string declared)
        {
            string name = (declared ?? "").ToUpperInvariant();
            if (name.Contains("INT")) return typeof(long);
            if (name.Contains("CHAR") || name.Contains("TEXT") || name.Contains("CLOB")) return typeof(string);
            if (name.Contains("DATE") || name.Contains("TIME")) return typeof(DateTime);
            if (name.Contains("REAL") || name.Contains("FLOA") || name.Contains("DOUB")) return typeof(double);
            if (name.Contains("DEC") || name.Contains("NUMERIC") || name.Contains("MONEY")) return typeof(decimal);
            if (name.Contains("BOOL") || name.Contains("BIT")) return typeof(bool);
            return null; // BLOB included: the provider also names an undeclared column of an empty result BLOB, so the column takes any value
        }

        static bool ConvertColumn(List<object[]> values, int column, Type type)
        {
            object[] converted = new object[values.Count];
            for (int i = 0; i < values.Count; i++)
            {
                object value = values[i][column];
                if (value == DBNull.Value || value.GetType() == type)
                    converted[i] = value;
                else if (value is byte[])
                    return false;
                else
                {
                    try
                    {
                        converted[i] = Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
            }
            for (int i = 0; i < values.Count; i++)
                values[i][column] = converted[i];
            return true;
        }

        public void Dispose()
        {
        }
    }
}
