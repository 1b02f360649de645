using System.Data;
using System.Diagnostics;
using System.Threading;

namespace valdetor.Engine.IO.Csv
{
    /// <summary>
    /// Reading a CSV file with the delimiter, encoding and culture of its CsvFileSettings: detecting the
    /// column types, and turning it into an event log with the column roles the settings name.
    /// </summary>
    public partial class CsvHelper
    {
        /// <summary>
        /// Loads the file as text and detects each column's type from up to maxIndexes sampled rows
        /// (0 = every row), then converts it to a typed table.
        /// </summary>
        public DetectColumnsResult DetectColumnTypesFromCsv(string csvFilename, CsvFileSettings settings, CancellationToken cancellationToken, int maxIndexes = 0)
        {
            var perfLogger = CsvHelperPerformanceLogger.IsEnabled ? new CsvHelperPerformanceLogger() : null;
            perfLogger?.StartPhase("LoadCsv");
            DataTable csvTable = LoadCsvToStringDataTable(csvFilename, 0, ToEncodingEtc(settings));
            perfLogger?.EndPhase($"{csvTable.Rows.Count} rows");
            cancellationToken.ThrowIfCancellationRequested();

            var result = DetectColumnTypes(csvTable, settings.CultureInfo, maxIndexes, cancellationToken, perfLogger);
            result.TotalRowCount = csvTable.Rows.Count;
            return result;
        }

        /// <summary>
        /// DetectColumnTypesFromCsv off the calling thread, with the given delimiter and encoding and
        /// the invariant culture.
        /// </summary>
        public Task<DetectColumnsResult> DetectColumnTypesFromCsvAsync(string csvFilename, string delimiter, System.Text.Encoding encoding, CancellationToken cancellationToken, int maxIndexes = 0)
        {
            var settings = new CsvFileSettings(delimiter, encoding, System.Globalization.CultureInfo.InvariantCulture);
            return Task.Run(() => DetectColumnTypesFromCsv(csvFilename, settings, cancellationToken, maxIndexes), cancellationToken);
        }

        /// <summary>
        /// DetectColumnTypesFromCsv off the calling thread, with the delimiter, encoding and culture of the settings.
        /// </summary>
        public Task<DetectColumnsResult> DetectColumnTypesFromCsvAsync(string csvFilename, CsvFileSettings settings, CancellationToken cancellationToken, int maxIndexes = 0)
        {
            return Task.Run(() => DetectColumnTypesFromCsv(csvFilename, settings, cancellationToken, maxIndexes), cancellationToken);
        }

        /// <summary>
        /// Builds the event log from the file, with the columns in settings.CsvColumns (detected from
        /// the file when the settings hold none) and the case, activity, time, resource and start time
        /// columns the settings name. A log without cases is an error.
        /// </summary>
        public ConvertCsvReturn ConvertCsvFileToEventLog(string csvFilename, CsvFileSettings settings, CancellationToken cancellationToken)
        {
            var result = new ConvertCsvReturn();
            var timer = Stopwatch.StartNew();

            DataTable csvTable = LoadCsvToStringDataTable(csvFilename, 0, ToEncodingEtc(settings));
            result.AddSpeedLog($"ConvertCsvFileToEventLog: loaded {csvTable.Rows.Count} rows - {timer.ElapsedMilliseconds} ms");
            cancellationToken.ThrowIfCancellationRequested();

            ColumnInfoList columnInfoList = settings.CsvColumns != null && settings.CsvColumns.Length > 0
                ? new ColumnInfoList { Data = settings.CsvColumns }
                : DetectColumnTypesWithoutVerification(csvTable, settings.CultureInfo);
            if (columnInfoList.Data.Length != csvTable.Columns.Count)
            {
                return result.AddErrorMessage($"The settings describe {columnInfoList.Data.Length} columns but the file has {csvTable.Columns.Count}.");
            }

            var typedResult = ConvertStringTableToTypedLogTable(csvTable, columnInfoList, settings.CultureInfo);
            if (typedResult.TypedLogTable == null)
            {
                return result.AddErrorMessage("Couldn't convert to typed data");
            }
            result.AddSpeedLog($"ConvertCsvFileToEventLog: typed table - {timer.ElapsedMilliseconds} ms");
            cancellationToken.ThrowIfCancellationRequested();

            var log = ConvertLogDataToSuperLog(typedResult.TypedLogTable, settings.CaseIdColumnName, settings.ActivityTimeColumnName, settings.ActivityColumnName,
                settings.ResourceColumnName, settings.StartTimeColumnName, null, false);
            result.AddSpeedLog($"ConvertCsvFileToEventLog: log - {timer.ElapsedMilliseconds} ms");

            if (log.CaseView.Rows.Count == 0)
            {
                return result.AddErrorMessage("File has no valid cases");
            }

            result.EventLog = log;
            result.Success = true;
            return result;
        }

        /// <summary>
        /// ConvertCsvFileToEventLog on a worker thread, so a page awaiting it stays responsive.
        /// </summary>
        public Task<ConvertCsvReturn> ConvertCsvFileToEventLogAsync(string csvFilename, CsvFileSettings settings, CancellationToken cancellationToken) =>
            Task.Run(() => ConvertCsvFileToEventLog(csvFilename, settings, cancellationToken), cancellationToken);

        private static CsvFileEncodingEtc ToEncodingEtc(CsvFileSettings settings) => new CsvFileEncodingEtc
        {
            DesiredDelimiter = settings.ColumnDelimiter,
            DesiredEncoding = settings.FileEncoding,
            DesiredCulture = settings.CultureInfo
        };
    }
}
