using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using valdetor.Engine.IO.Csv;

namespace valdetor.Engine.IO.SQLite
{
    /// <summary>
    /// One SQLite database file: opens (or creates) it and imports CSV files into tables, one table
    /// per file, named after the file, with the column types the CSV detection finds. Dates are
    /// stored as TimeFormat says: ISO 8601 text, or Unix seconds.
    /// </summary>
    public class SqLiteDatabaseHelper : IDisposable
    {
        public SqLiteDatabaseHelper(string databasePath)
        {
            DatabasePath = databasePath;
        }

        public string DatabasePath { get; }

        public SQLiteConnection Connection { get; private set; }

        public DateTimeFormatEnum TimeFormat { get; set; } = DateTimeFormatEnum.ISO8601;

        public static string CreateConnectionString(string databasePath)
        {
            return new SQLiteConnectionStringBuilder { DataSource = databasePath }.ToString();
        }

        /// <summary>Opens the database file, creating it when it does not exist.</summary>
        public void OpenOrCreateDatabase()
        {
            if (Connection != null)
                return;
            var directory = Path.GetDirectoryName(Path.GetFullPath(DatabasePath));
            if (!string.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);
            Connection = new SQLiteConnection(CreateConnectionString(DatabasePath));
            Connection.Open();
        }

        /// <summary>
        /// Imports a CSV file into a table named after the file (an existing table of that name is
        /// replaced). Never throws; a failure comes back in the result.
        /// </summary>
        public ImportCsvResult ImportCsvFile(string csvFilename)
        {
            var result = new ImportCsvResult();
            try
            {
                if (Connection == null)
                    return result.SetError("The database is not open: call OpenOrCreateDatabase first.");
                if (!File.Exists(csvFilename))
                    return result.SetError($"File not found: {csvFilename}");

                var settings = new CsvFileSettings(CsvHelper.DetectEncodingEtc(csvFilename));
                if (TimeFormat == DateTimeFormatEnum.DayFirst)
                    settings.CultureInfo = CultureInfo.GetCultureInfo("en-GB");

                var detect = new CsvHelper().DetectColumnTypesFromCsv(csvFilename, settings, CancellationToken.None);
                var columnInfos = detect.ColumnInfoList.Data;
                result.CsvDetectedColumns = columnInfos;
                result.AddOutputTextLine($"Read {detect.CsvDataTable.Rows.Count} rows and {columnInfos.Length} columns from {Path.GetFileName(csvFilename)}");

                result.LiteColumns = CreateLiteColumns(columnInfos);
                string tableName = SqLiteColumn.ConvertToValidSQLiteColumnName(Path.GetFileNameWithoutExtension(csvFilename));
                result.CreateTableSql = $"CREATE TABLE {SqLiteColumn.SurroundBy(tableName)} ("
                    + string.Join(", ", result.LiteColumns.Select(p => $"{p.ColumnNameWithBrackets} {p.DataType}")) + ");";

                using (var transaction = Connection.BeginTransaction())
                {
                    using (var drop = new SQLiteCommand($"DROP TABLE IF EXISTS {SqLiteColumn.SurroundBy(tableName)};", Connection, transaction))
                        drop.ExecuteNonQuery();
                    using (var create = new SQLiteCommand(result.CreateTableSql, Connection, transaction))
                        create.ExecuteNonQuery();

                    int inserted = InsertRows(tableName, result.LiteColumns, columnInfos, detect.CsvDataTable, settings.CultureInfo, transaction);
                    transaction.Commit();
                    result.AddOutputTextLine($"Inserted {inserted} rows into {tableName}");
                }

                result.Success = true;
                return result;
            }
            catch (Exception ex)
            {
                return result.SetException(ex, $"Couldn't import {csvFilename}: {ex.Message}");
            }
        }

        private static SqLiteColumn[] CreateLiteColumns(ColumnInfo[] columnInfos)
        {
            var usedNames = new HashSet<string>();
            var columns = new SqLiteColumn[columnInfos.Length];
            for (int i = 0; i < columnInfos.Length; i++)
            {
                Type type = columnInfos[i].GetDataType();
                string sqlType = type == typeof(bool) || type == typeof(int) || type == typeof(long) ? SqLiteColumn.INTEGER
                    : type == typeof(float) || type == typeof(double) ? SqLiteColumn.REAL
                    : type == typeof(DateTime) ? SqLiteColumn.DATETIME
                    : SqLiteColumn.TEXT;
                // Names that differ only in the characters SQLite cannot take get a numeric suffix.
                string name = columnInfos[i].ColumnName;
                for (int n = 2; !usedNames.Add(SqLiteColumn.ConvertToValidSQLiteColumnName(name)); n++)
                    name = columnInfos[i].ColumnName + "_" + n;
                columns[i] = new SqLiteColumn(name, type, sqlType);
            }
            return columns;
        }

        private int InsertRows(string tableName, SqLiteColumn[] columns, ColumnInfo[] columnInfos, DataTable csvTable, CultureInfo culture, SQLiteTransaction transaction)
        {
            var sql = new StringBuilder($"INSERT INTO {SqLiteColumn.SurroundBy(tableName)} (");
            sql.Append(string.Join(", ", columns.Select(p => p.ColumnNameWithBrackets)));
            sql.Append(") VALUES (").Append(string.Join(", ", columns.Select((p, i) => "@p" + i))).Append(");");

            using var command = new SQLiteCommand(sql.ToString(), Connection, transaction);
            var parameters = columns.Select((p, i) => new SQLiteParameter("@p" + i)).ToArray();
            command.Parameters.AddRange(parameters);
            int count = 0;
            foreach (DataRow row in csvTable.Rows)
            {
                for (int i = 0; i < columns.Length; i++)
                {
                    string text = row[i] as string;
                    object value = CsvHelper.ConvertFromString(text, columnInfos[i], culture);
                    parameters[i].Value = ToStoredValue(value) ?? DBNull.Value;
                }
                command.ExecuteNonQuery();
                count++;
            }
            return count;
        }

        private object ToStoredValue(object value)
        {
            switch (value)
            {
                case DateTime date when TimeFormat == DateTimeFormatEnum.UnixTime:
                    return new DateTimeOffset(DateTime.SpecifyKind(date, DateTimeKind.Utc)).ToUnixTimeSeconds();
                case DateTime date:
                    return date.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                case bool flag:
                    return flag ? 1L : 0L;
                default:
                    return value;
            }
        }

        public void Dispose()
        {
            Connection?.Dispose();
            Connection = null;
        }
    }
}
