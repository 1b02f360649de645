using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.Types;
using valdetor.Engine.Model.Super;
using System.Text;
using NReco.Csv;
using System.Globalization;
using System.Threading;
using System.Dynamic;
using valdetor.SuperLogging;
using Newtonsoft.Json;

namespace valdetor.Engine.IO.Csv
{
    /// <summary>
    /// Helper class for reading and writing CSV files
    /// </summary>
    public partial class CsvHelper
    {
        /// <summary>
        /// Ensures all column names in a DetectColumnsResult are unique.
        /// Renames duplicates by adding a suffix (_2, _3, etc.)
        /// Call this before ConvertCsvFileToEventLog to prevent InternalCaseId duplicates.
        /// </summary>
        /// <param name="results">The detection results to process</param>
        public static void MakeColumnsUnique(DetectColumnsResult results)
        {
            // The reserved internal case id name must not be used
            var columnNames = new HashSet<string> { "InternalCaseId" };

            foreach (var info in results.ColumnInfoList.Data)
            {
                string originalName;
                if (info.ColumnName != null)
                {
                    originalName = info.ColumnName;
                }
                else
                {
                    // A null name is written back as "Unknown", so several unnamed columns come
                    // out as Unknown, Unknown_2 and so on.
                    originalName = "Unknown";
                    info.ColumnName = originalName;
                }
                var currentName = originalName;

                if (columnNames.Contains(currentName))
                {
                    int suffix = 2;
                    while (columnNames.Contains(currentName))
                    {
                        // Repeats get numbered from 2 and the first free name is kept, so Name,
                        // Name, Name become Name, Name_2, Name_3, and a column called
                        // InternalCaseId becomes InternalCaseId_2.
                        currentName = $"{originalName}_{suffix}";
                        suffix++;
                    }
                    // The rename goes through results by column index, not through info, and only
                    // when the name was already taken.
                    results.ChangeColumnName(info.ColumnIndex, currentName);
                }

                // Every kept name is recorded, including renamed ones, so a later column cannot
                // take a suffixed name already handed out.
                columnNames.Add(currentName);
            }
        }

        /// <summary>
        /// Loads a CSV file that has a fixed format, with the following columns:
        /// CaseId                  Required.  Used as the case ID
        /// ActivityName            Required.  Used as the activity
        /// ActivityTime            Required.  Used as the activity time
        /// Resource                Optional.  If included will be added as a resource
        /// ActivityStartTime       Optional.  If included will be used to calculate the activity duration
        /// </summary>
        /// <param name="csvFilename">The CSV file to be loaded</param>
        /// <returns></returns>
        public static ConvertCsvReturn LoadStandardCsv(string csvFilename)
        {
            // load the CSV file
            var settings = new CsvFileSettings(",", System.Text.Encoding.UTF8, System.Globalization.CultureInfo.InvariantCulture);

            var csvHelper = new CsvHelper();
            var detectResults = csvHelper.DetectColumnTypesFromCsv(csvFilename, settings, CancellationToken.None, 10000);

            // make sure all the required columns are there
            if (!detectResults.ColumnInfoList.Data.Any(p => p.ColumnName == "CaseId"))
            {
                // The required columns are checked in order, and the result names only the first
                // one that is missing.
                return new ConvertCsvReturn().AddErrorMessage("The CSV file does not have a column called CaseId");
            }
            if (!detectResults.ColumnInfoList.Data.Any(p => p.ColumnName == "ActivityName"))
            {
                return new ConvertCsvReturn().AddErrorMessage("The CSV file does not have a column called ActivityName");
            }
            if (!detectResults.ColumnInfoList.Data.Any(p => p.ColumnName == "ActivityTime"))
            {
                return new ConvertCsvReturn().AddErrorMessage("The CSV file does not have a column called ActivityTime");
            }

            // note, we do not know it detection has found the right columns, we need to redefine the column setup
            settings.CsvColumns = detectResults.ColumnInfoList.Data;
            // These names are fixed and must match the headers exactly, case included, as the
            // checks above already require.
            settings.CaseIdColumnName = "CaseId";
            settings.ActivityColumnName = "ActivityName";
            settings.ActivityTimeColumnName = "ActivityTime";                                    
            
            // The optional settings are only set when their column exists. Otherwise they keep the
            // values CsvFileSettings starts with.
            if (detectResults.ColumnInfoList.Data.Any(p => p.ColumnName == "Resource"))
            {
                settings.ResourceColumnName = "Resource";
            }
            if (detectResults.ColumnInfoList.Data.Any(p => p.ColumnName == "ActivityStartTime"))
            {
                settings.StartTimeColumnName = "ActivityStartTime";
            }

            // The conversion uses the column list found by detection, with the roles assigned
            // above.
            return csvHelper.ConvertCsvFileToEventLog(csvFilename, settings, CancellationToken.None);
        }

        /// <summary>
        /// Read only the column names from a CSV file (fast - doesn't parse data).
        /// </summary>
        /// <param name="eventLogFilename">The CSV filename to read columns from</param>
        /// <param name="columnDelimiter">Column delimiter</param>
        /// <returns>Array of column names in order</returns>
        public string[] ReadColumnNames(string eventLogFilename, string columnDelimiter = ",")
        {
            if (string.IsNullOrEmpty(eventLogFilename))
            {
                throw new ArgumentException("Filename cannot be null or empty", nameof(eventLogFilename));
            }

            if (!System.IO.File.Exists(eventLogFilename))
            {
                throw new System.IO.FileNotFoundException($"File not found: {eventLogFilename}");
            }

            try
            {
                using (var reader = GetStreamReader(eventLogFilename))
                {
                    // Only the first record is read, so the cost does not grow with file length.
                    var csvReader = new CsvReader(reader, columnDelimiter);

                    // Read only the first row (headers)
                    if (csvReader.Read())
                    {
                        var columnCount = csvReader.FieldsCount;
                        var columnNames = new string[columnCount];

                        for (int i = 0; i < columnCount; i++)
                        {
                            // A header made only of spaces is trimmed to empty and gets a
                            // generated name.
                            var name = csvReader[i]?.Trim() ?? string.Empty;
                            // Use generated name for empty headers to avoid duplicates
                            columnNames[i] = string.IsNullOrEmpty(name)
                                ? $"Column_{i + 1}"
                                : name;
                        }

                        // Handle duplicate column names - append numeric suffix
                        var seen = new HashSet<string>();
                        for (int i = 0; i < columnNames.Length; i++)
                        {
                            var baseName = columnNames[i];
                            var finalName = baseName;
                            int suffix = 1;
                            // Suffixes here start at 1, unlike MakeColumnsUnique, so headers A, A,
                            // A become A, A_1, A_2. A header that is already A_1 further on then
                            // becomes A_1_1.
                            while (seen.Contains(finalName))
                            {
                                finalName = $"{baseName}_{suffix}";
                                suffix++;
                            }
                            columnNames[i] = finalName;
                            seen.Add(finalName);
                        }

                        return columnNames;
                    }
                    else
                    {
                        // A file with no rows at all has no header to read.
                        throw new InvalidOperationException("CSV file is empty or could not be read");
                    }
                }
            }
            catch (Exception ex) when (ex is not ArgumentException && ex is not System.IO.FileNotFoundException && ex is not InvalidOperationException)
            {
                // Any other failure, such as an I/O or parse error, is wrapped so callers only
                // need to catch InvalidOperationException. The filter above lets this method's own
                // exceptions pass through unwrapped.
                throw new InvalidOperationException($"Error reading CSV file: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public CsvHelper()
        {
        }
    }
}
