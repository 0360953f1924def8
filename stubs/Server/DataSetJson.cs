// Stand-in for the web service's reply serialiser: DataSet JSON in the shape the client's Newtonsoft
// reader takes ({"Table":[{"Column":value,...}],...}), dates without a zone, fractions with a decimal point.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;

namespace Server
{
    public static class DataSetJson
    {
        /// <summary>Result sets as a DataSet: the first named after tableName (as DataAdapter.Fill names them), else Table, Table1, ...</summary>
        public static string Write(List<DataTable> tables, string tableName)
        {
            string baseName = string.IsNullOrEmpty(tableName) ? "Table" : tableName;
            using (var stream = new MemoryStream())
            {
                using (var writer = new Utf8JsonWriter(stream))
                {
                    writer.WriteStartObject();
                    for (int t = 0; t < tables.Count; t++)
                    {
                        writer.WritePropertyName(t == 0 ? baseName : baseName + t);
                        writer.WriteStartArray();
                        // The reader types a column by its first value, and a null makes it text; so a
                        // column's leading nulls are left out and it comes in with its first value.
                        DataTable table = tables[t];
                        int[] firstValue = new int[table.Columns.Count];
                        for (int c = 0; c < table.Columns.Count; c++)
                        {
                            int r = 0;
                            while (r < table.Rows.Count && table.Rows[r][c] == DBNull.Value) r++;
                            firstValue[c] = r < table.Rows.Count ? r : 0;
                        }
                        for (int r = 0; r < table.Rows.Count; r++)
                        {
                            writer.WriteStartObject();
                            for (int c = 0; c < table.Columns.Count; c++)
                            {
                                if (r < firstValue[c]) continue;
                                writer.WritePropertyName(table.Columns[c].ColumnName);
                                WriteValue(writer, table.Rows[r][c], table.Columns[c].DataType);
                            }
                            writer.WriteEndObject();
                        }
                        writer.WriteEndArray();
                    }
                    writer.WriteEndObject();
                }
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        /// <summary>A single value as the scalar reply: a JSON value, or null.</summary>
        public static string Scalar(object value)
        {
            using (var stream = new MemoryStream())
            {
                using (var writer = new Utf8JsonWriter(stream))
                    WriteValue(writer, value, value == null ? typeof(string) : value.GetType());
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        private static void WriteValue(Utf8JsonWriter writer, object value, Type type)
        {
            if (value == null || value == DBNull.Value) writer.WriteNullValue();
            else if (value is DateTime date) writer.WriteStringValue(date.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture));
            else if (type == typeof(double) || value is double || value is float || value is decimal)
            {
                // 8 is written 8.0 so the client's reader keeps the whole column Double.
                string text = Convert.ToDouble(value, CultureInfo.InvariantCulture).ToString("R", CultureInfo.InvariantCulture);
                if (text.IndexOfAny(new[] { '.', 'E', 'e', 'N', 'I' }) < 0) text += ".0";
                writer.WriteRawValue(text);
            }
            else if (value is long || value is int || value is short || value is byte) writer.WriteNumberValue(Convert.ToInt64(value));
            else if (value is bool b) writer.WriteBooleanValue(b);
            else writer.WriteStringValue(Convert.ToString(value, CultureInfo.InvariantCulture));
        }
    }
}
