using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using NReco.Csv;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.IO.Csv
{
    /// <summary>
    /// Writing a log as CSV: one row per event (case columns, then event columns), or one row per
    /// case. Headers are the column names, so the file reads back with the same columns.
    /// </summary>
    public partial class CsvHelper
    {
        /// <summary>
        /// The text of a value in a CSV file: empty for null, dates as yyyy-MM-dd HH:mm:ss (with the
        /// fraction when there is one), numbers in the invariant culture, unless a culture is given.
        /// </summary>
        private static string ToCsvFileString(object value, CultureInfo dateTimeCulture = null, CultureInfo numberCulture = null)
        {
            switch (value)
            {
                case null:
                case System.DBNull:
                    return string.Empty;
                case string text:
                    return text;
                case System.DateTime date:
                    if (dateTimeCulture != null)
                        return date.ToString(dateTimeCulture);
                    return date.ToString(date.Ticks % System.TimeSpan.TicksPerSecond == 0 ? "yyyy-MM-dd HH:mm:ss" : "yyyy-MM-dd HH:mm:ss.fffffff", CultureInfo.InvariantCulture);
                case System.DateTimeOffset offset:
                    return dateTimeCulture != null ? offset.ToString(dateTimeCulture) : offset.ToString("yyyy-MM-dd HH:mm:sszzz", CultureInfo.InvariantCulture);
                case System.TimeSpan span:
                    return span.ToString("c", CultureInfo.InvariantCulture);
                case bool flag:
                    return flag ? "True" : "False";
                case System.IFormattable formattable:
                    return formattable.ToString(null, numberCulture ?? CultureInfo.InvariantCulture);
                default:
                    return value.ToString();
            }
        }

        private static bool IsWritten(SuperColumn column, bool saveDerived, bool saveCalculated) =>
            !column.Hidden && (saveDerived || !column.IsDerived) && (saveCalculated || !column.IsCalculated);

        private void WriteToCsvStream(SuperCaseView caseView, Stream stream, bool saveDerivedAttributes, bool saveCalculatedAttributes,
            CancellationToken cancellationToken, CultureInfo dateTimeCulture, CultureInfo numberCulture)
        {
            var caseColumns = caseView.CaseTable.ColumnList.Where(p => IsWritten(p, saveDerivedAttributes, saveCalculatedAttributes)).ToList();
            var eventColumns = caseView.CaseTable.Log.EventTable.ColumnList.Where(p => IsWritten(p, saveDerivedAttributes, saveCalculatedAttributes)).ToList();

            using (var writer = new StreamWriter(stream, new UTF8Encoding(false), 65536, leaveOpen: true))
            {
                var csvWriter = new CsvWriter(writer);
                foreach (var column in caseColumns)
                    csvWriter.WriteField(column.ColumnName);
                foreach (var column in eventColumns)
                    csvWriter.WriteField(column.ColumnName);
                csvWriter.NextRecord();

                foreach (var caseRow in caseView.Rows)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    foreach (var eventRow in caseRow.Events)
                    {
                        foreach (var column in caseColumns)
                            csvWriter.WriteField(ToCsvFileString((object)caseRow.GetValue(column.ColumnName), dateTimeCulture, numberCulture));
                        foreach (var column in eventColumns)
                            csvWriter.WriteField(ToCsvFileString((object)eventRow.GetValue(column.ColumnName), dateTimeCulture, numberCulture));
                        csvWriter.NextRecord();
                    }
                }
            }
        }

        private static void WriteCaseRowsToCsvStream(SuperCaseView caseView, Stream stream, bool includeCalculated)
        {
            var caseColumns = caseView.CaseTable.ColumnList.Where(p => IsWritten(p, true, includeCalculated)).ToList();

            using (var writer = new StreamWriter(stream, new UTF8Encoding(false), 65536, leaveOpen: true))
            {
                var csvWriter = new CsvWriter(writer);
                foreach (var column in caseColumns)
                    csvWriter.WriteField(column.ColumnName);
                csvWriter.NextRecord();

                foreach (var caseRow in caseView.Rows)
                {
                    foreach (var column in caseColumns)
                        csvWriter.WriteField(ToCsvFileString((object)caseRow.GetValue(column.ColumnName)));
                    csvWriter.NextRecord();
                }
            }
        }

        /// <summary>
        /// Writes a table as CSV: a header row of the column names, then one record per row, values
        /// written as <see cref="ToCsvFileString"/> does.
        /// </summary>
        public static void WriteTableToCsvFile(System.Data.DataTable table, string filename)
        {
            using (var writer = new StreamWriter(filename, false, new UTF8Encoding(false)))
            {
                var csvWriter = new CsvWriter(writer);
                foreach (System.Data.DataColumn column in table.Columns)
                    csvWriter.WriteField(column.ColumnName);
                csvWriter.NextRecord();

                foreach (System.Data.DataRow row in table.Rows)
                {
                    foreach (System.Data.DataColumn column in table.Columns)
                        csvWriter.WriteField(ToCsvFileString(row[column]));
                    csvWriter.NextRecord();
                }
            }
        }
    }
}
