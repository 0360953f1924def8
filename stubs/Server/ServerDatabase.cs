// Stand-in for the web service's database (MTDL): a SQLite file built from schema.sql and seed.sql,
// and the light translation of the T-SQL forms the client sends that SQLite lacks.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace Server
{
    public class ServerDatabase : IDisposable
    {
        private readonly SqliteConnection connection;
        public readonly object Lock = new object();

        public ServerDatabase(string dataFolder)
        {
            Directory.CreateDirectory(dataFolder);
            // The file is built from the schema and seed only when the folder has none (the seeded dates lie around
            // the day it is built); otherwise the server goes on with the data it kept.
            string fileName = Path.Combine(dataFolder, "server.sqlite3");
            bool built = File.Exists(fileName);
            connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = fileName, Pooling = false }.ToString());
            connection.Open();
            if (!built)
            {
                ExecuteScript(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")));
                ExecuteScript(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.sql")));
            }
            // The catalog views the client probes (INFORMATION_SCHEMA.PARAMETERS and .COLUMNS) are an
            // attached in-memory schema, filled from the procedures and from the tables of this file.
            ExecuteScript("ATTACH DATABASE ':memory:' AS INFORMATION_SCHEMA;" +
                "CREATE TABLE INFORMATION_SCHEMA.PARAMETERS (SPECIFIC_NAME TEXT, PARAMETER_NAME TEXT);" +
                "CREATE TABLE INFORMATION_SCHEMA.COLUMNS (TABLE_NAME TEXT, COLUMN_NAME TEXT);" +
                "INSERT INTO INFORMATION_SCHEMA.COLUMNS SELECT m.name, p.name FROM main.sqlite_master m, pragma_table_info(m.name) p WHERE m.type IN ('table','view');");
            foreach (var procedure in Procedures.All)
                foreach (string parameter in procedure.Value.Parameters)
                    Execute("INSERT INTO INFORMATION_SCHEMA.PARAMETERS VALUES (?,?)", procedure.Key, "@" + parameter);
        }

        public void Dispose()
        {
            connection.Dispose();
        }

        private void ExecuteScript(string script)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = script;
                command.ExecuteNonQuery();
            }
        }

        private SqliteCommand Command(string sql, object[] values)
        {
            var command = connection.CreateCommand();
            command.CommandText = Translate(sql, out int placeholders);
            // Values beyond the placeholders are ignored, as the client sometimes sends more.
            for (int i = 0; i < placeholders; i++)
                command.Parameters.AddWithValue("@p" + (i + 1), i < values.Length ? DbValue(values[i]) : DBNull.Value);
            return command;
        }

        private static object DbValue(object value)
        {
            if (value == null) return DBNull.Value;
            if (value is bool b) return b ? 1L : 0L;
            if (value is DateTime d) return d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            if (value is int i) return (long)i;
            // A decimal is bound as a double, so digits beyond a double's precision are lost,
            // unlike a T-SQL decimal column, which keeps them.
            if (value is decimal m) return (double)m;
            return value;
        }

        public int Execute(string sql, params object[] values)
        {
            lock (Lock)
            using (var command = Command(sql, values))
                return command.ExecuteNonQuery();
        }

        public object Scalar(string sql, params object[] values)
        {
            DataTable table = Query(sql, values);
            return table.Rows.Count > 0 && table.Columns.Count > 0 ? table.Rows[0][0] : null;
        }

        /// <summary>
        /// Runs a query. Column types follow the values: integers stay Int64, any fraction makes the
        /// column Double, text that reads as a date in a DATETIME column (or an expression) becomes DateTime.
        /// </summary>
        public DataTable Query(string sql, params object[] values)
        {
            lock (Lock)
            using (var command = Command(sql, values))
            using (var reader = command.ExecuteReader())
            {
                var names = new List<string>();
                var declared = new List<string>();
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    names.Add(reader.GetName(i));
                    string type = "";
                    try { type = reader.GetDataTypeName(i); } catch { }
                    declared.Add(type ?? "");
                }
                var rows = new List<object[]>();
                while (reader.Read())
                {
                    var row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    rows.Add(row);
                }
                var table = new DataTable();
                for (int i = 0; i < names.Count; i++)
                {
                    var columnValues = rows.Select(r => r[i]).Where(v => v != null && v != DBNull.Value).ToList();
                    Type type = typeof(string);
                    // Column types are inferred from the values that come back, not taken from the
                    // schema as in a T-SQL database: a decimal column whose values are all whole
                    // numbers arrives as Int64, a column with no non-null values arrives as String
                    // (or DateTime when its declared type names DATE), and the same query can give
                    // different column types on different data.
                    if (columnValues.Count > 0 && columnValues.All(v => v is long)) type = typeof(long);
                    else if (columnValues.Count > 0 && columnValues.All(v => v is long || v is double)) type = typeof(double);
                    else if (columnValues.Count > 0 && columnValues.All(v => v is string s && DatePattern.IsMatch(s))
                             && (declared[i].ToUpperInvariant().Contains("DATE") || declared[i] == "" || declared[i].ToUpperInvariant() == "TEXT"))
                        type = typeof(DateTime);
                    else if (declared[i].ToUpperInvariant().Contains("DATE") && columnValues.Count == 0) type = typeof(DateTime);
                    string name = names[i];
                    for (int n = 1; table.Columns.Contains(name); n++) name = names[i] + n;
                    table.Columns.Add(name, type);
                }
                foreach (var row in rows)
                {
                    var dataRow = table.NewRow();
                    for (int i = 0; i < row.Length; i++)
                    {
                        object v = row[i];
                        if (v == null || v == DBNull.Value) dataRow[i] = DBNull.Value;
                        else if (table.Columns[i].DataType == typeof(DateTime)) dataRow[i] = DateTime.Parse((string)v, CultureInfo.InvariantCulture);
                        else if (table.Columns[i].DataType == typeof(string) && v is byte[] bytes) dataRow[i] = Convert.ToBase64String(bytes);
                        else dataRow[i] = Convert.ChangeType(v, table.Columns[i].DataType, CultureInfo.InvariantCulture);
                    }
                    table.Rows.Add(dataRow);
                }
                return table;
            }
        }

        private static readonly Regex DatePattern = new Regex(@"^\d{4}-\d{2}-\d{2}([ T]\d{2}:\d{2}(:\d{2}(\.\d+)?)?)?$");

        /// <summary>
        /// Rewrites the client's SQL for SQLite: '?' to @p1..@pN ('??' is a literal '?'), ISNULL to IFNULL,
        /// TOP (n) to LIMIT n, the select-list form [alias]=expr to expr AS [alias], N'..' literals, dbo.
        /// and GETDATE().
        /// </summary>
        public static string Translate(string sql, out int placeholders)
        {
            var text = new StringBuilder();
            placeholders = 0;
            bool inString = false;
            for (int i = 0; i < sql.Length; i++)
            {
                char c = sql[i];
                if (c == '\'') inString = !inString;
                if (!inString && c == '?')
                {
                    if (i + 1 < sql.Length && sql[i + 1] == '?') { text.Append('?'); i++; continue; }
                    text.Append("@p").Append(++placeholders);
                    continue;
                }
                if (!inString && (c == 'N' || c == 'n') && i + 1 < sql.Length && sql[i + 1] == '\'' && (i == 0 || !char.IsLetterOrDigit(sql[i - 1]) && sql[i - 1] != '_'))
                    continue;
                text.Append(c);
            }
            string result = text.ToString();
            result = Regex.Replace(result, @"\bISNULL\s*\(", "IFNULL(", RegexOptions.IgnoreCase);
            result = Regex.Replace(result, @"\bGETDATE\s*\(\s*\)", "datetime('now','localtime')", RegexOptions.IgnoreCase);
            result = Regex.Replace(result, @"\bdbo\.", "", RegexOptions.IgnoreCase);
            // Only a TOP that opens the statement becomes LIMIT; a TOP inside a subquery, after
            // WITH or in a later statement stays as written, and SQLite rejects it, whereas T-SQL
            // accepts TOP in any SELECT.
            var top = Regex.Match(result, @"^\s*select\s+(distinct\s+)?top\s*\(?\s*(\d+)\s*\)?\s+", RegexOptions.IgnoreCase);
            if (top.Success)
                result = "select " + top.Groups[1].Value + result.Substring(top.Length).TrimEnd().TrimEnd(';') + " LIMIT " + top.Groups[2].Value;
            return AliasAssignments(result);
        }

        private static string AliasAssignments(string sql)
        {
            var select = Regex.Match(sql, @"^\s*select\s+(distinct\s+)?", RegexOptions.IgnoreCase);
            if (!select.Success) return sql;
            int start = select.Length, depth = 0, end = -1;
            bool inString = false;
            var items = new List<string>();
            int itemStart = start;
            for (int i = start; i < sql.Length && end < 0; i++)
            {
                char c = sql[i];
                if (c == '\'') inString = !inString;
                if (inString) continue;
                if (c == '(') depth++;
                else if (c == ')') depth--;
                else if (depth == 0 && c == ',') { items.Add(sql.Substring(itemStart, i - itemStart)); itemStart = i + 1; }
                else if (depth == 0 && Regex.IsMatch(sql.Substring(i), @"^\sfrom\s", RegexOptions.IgnoreCase)) end = i;
            }
            if (end < 0) end = sql.Length;
            items.Add(sql.Substring(itemStart, end - itemStart));
            bool changed = false;
            for (int i = 0; i < items.Count; i++)
            {
                var m = Regex.Match(items[i], @"^\s*(\[[^\]]+\]|[A-Za-z_]\w*)\s*=(?!=)\s*(.+?)\s*$", RegexOptions.Singleline);
                if (m.Success) { items[i] = " " + m.Groups[2].Value + " AS " + m.Groups[1].Value; changed = true; }
            }
            return changed ? sql.Substring(0, start) + string.Join(",", items) + sql.Substring(end) : sql;
        }
    }
}
