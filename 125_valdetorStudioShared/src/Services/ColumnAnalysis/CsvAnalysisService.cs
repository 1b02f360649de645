/*
 * Inspects a CSV file without importing it. It checks that the file exists, asks CsvHelper to
 * detect the encoding and delimiter, and then runs column-type detection over a limited number of
 * rows using those settings. The detected column info is mapped into DetectedColumn records, and
 * up to five rows of the returned table are copied as string arrays for preview. A missing file, a
 * detection error or a thrown exception is reported as a CsvAnalysisResult with HasError set
 * instead of being thrown, so callers must check that flag before reading Columns or SampleRows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using valdetor.Engine.IO.Csv;

namespace valdetor.Studio.Shared.Services.ColumnAnalysis
{
    /// <summary>
    /// Service for analyzing CSV files during file analysis phase
    /// Detects column types and prepares metadata without importing data
    /// </summary>
    public class CsvAnalysisService
    {
        #region Dependencies

        private readonly ILogger<CsvAnalysisService> _logger;

        #endregion

        #region Constructor

        public CsvAnalysisService(ILogger<CsvAnalysisService> logger)
        {
            _logger = logger;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Analyzes a CSV file and detects column metadata
        /// </summary>
        public async Task<CsvAnalysisResult> AnalyzeCsvAsync(string csvFilePath, CancellationToken cancellationToken, int sampleRowCount = 10000)
        {
            _logger.LogInformation("Starting CSV analysis for {FilePath}", csvFilePath);

            try
            {
                // A missing path returns an error result before any detection or encoding work
                // runs.
                if (!File.Exists(csvFilePath))
                {
                    return new CsvAnalysisResult
                    {
                        HasError = true,
                        ErrorMessage = "CSV file not found"
                    };
                }

                // Detect encoding and delimiter
                var encodingResult = CsvHelper.DetectEncodingEtc(csvFilePath);
                // When no encoding was detected, the log shows "UTF-8", which matches the UTF-8
                // fallback passed to detection below.
                _logger.LogInformation("Detected encoding: {Encoding}, delimiter: {Delimiter}",
                    encodingResult.DetectedEncoding?.EncodingName ?? "UTF-8",
                    encodingResult.DetectedDelimiter);

                // Create CSV helper and detect column types
                var csvHelper = new CsvHelper();

                // Perform detection with sample row count for faster analysis
                var detectResult = await csvHelper.DetectColumnTypesFromCsvAsync(
                    csvFilePath,
                    encodingResult.DetectedDelimiter,
                    encodingResult.DetectedEncoding ?? System.Text.Encoding.UTF8,
                    cancellationToken,
                    sampleRowCount);

                // A detection failure is passed on through the result's ErrorMessage rather than
                // thrown.
                if (detectResult.HasError)
                {
                    _logger.LogError("CSV analysis failed: {Error}", detectResult.ErrorMessage);
                    return new CsvAnalysisResult
                    {
                        HasError = true,
                        ErrorMessage = detectResult.ErrorMessage
                    };
                }

                // Convert ColumnInfo to DetectedColumn
                var columns = new List<DetectedColumn>();
                foreach (var colInfo in detectResult.ColumnInfoList.Data)
                {
                    // A column with a null name gets a positional name, so index 3 becomes
                    // "Column3". The detected type enum is stored as its name string, and
                    // ColumnFormat is carried over as DateTimeFormat.
                    columns.Add(new DetectedColumn
                    {
                        Name = colInfo.ColumnName ?? $"Column{colInfo.ColumnIndex}",
                        DetectedType = colInfo.DetectedColumnType.ToString(),
                        DateTimeFormat = colInfo.ColumnFormat,
                        NullCount = colInfo.NullCount,
                        ErrorCount = colInfo.ErrorCount,
                        RowCount = colInfo.RowCount
                    });
                }

                // Extract sample rows
                var sampleRows = new List<string[]>();
                if (detectResult.CsvDataTable != null)
                {
                    // The preview is capped at five rows whatever sampleRowCount is: a table with
                    // two rows yields two arrays, and one with 500 rows yields five.
                    var rowsToSample = Math.Min(5, detectResult.CsvDataTable.Rows.Count);
                    for (int i = 0; i < rowsToSample; i++)
                    {
                        var row = detectResult.CsvDataTable.Rows[i];
                        var values = new string[detectResult.CsvDataTable.Columns.Count];
                        for (int j = 0; j < detectResult.CsvDataTable.Columns.Count; j++)
                        {
                            // A null cell becomes an empty string, so each array holds one
                            // non-null string per table column.
                            values[j] = row[j]?.ToString() ?? "";
                        }
                        sampleRows.Add(values);
                    }
                }

                // The logged and returned TotalRowCount comes from detection, not from the number
                // of sample rows copied above.
                _logger.LogInformation("CSV analysis complete: {ColumnCount} columns, {RowCount} total rows",
                    columns.Count, detectResult.TotalRowCount);

                return new CsvAnalysisResult
                {
                    Columns = columns,
                    SampleRows = sampleRows,
                    TotalRowCount = detectResult.TotalRowCount,
                    HasError = false
                };
            }
            catch (Exception ex)
            {
                // Any exception, including cancellation raised through the token, is logged and
                // turned into an error result carrying the exception's message instead of being
                // rethrown.
                _logger.LogError(ex, "Error analyzing CSV file {FilePath}", csvFilePath);
                return new CsvAnalysisResult
                {
                    HasError = true,
                    ErrorMessage = ex.Message
                };
            }
        }

        #endregion
    }
}
