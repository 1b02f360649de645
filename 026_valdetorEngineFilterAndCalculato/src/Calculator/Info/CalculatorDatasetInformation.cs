/*
 * Builds a two-column Name and Value table of dataset-level metadata read from the log behind a
 * case view: attribute versions, process and currency names, time zone settings, key column names,
 * transformer details, notes and extraction timing. Calculate adds the rows in a fixed order
 * through AddRow, which logs and drops any row that fails instead of stopping the whole table.
 * Missing text is mostly shown as "Unknown" or as an empty string. The extraction version comes
 * from the first case row, so that row appears only when the view has cases.
 */
using System;
using System.Data;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Model.Super;
using valdetor.SuperLogging;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Info
{
    /// <summary>
    /// Produces a data table showing dataset-level metadata such as version, data extraction timestamp, and elapsed hours since last extraction.
    /// </summary>
    public class CalculatorDatasetInformation : CalculatorBase, ICalculator<CalculatorOutputBase>
    {
        public event CalculateProgressChangedEventHandler ProgressEvent;

        public string ToEnglish(SuperCaseView caseView)
        {
            return "show dataset information";
        }

        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }

        public CalculatorOutputBase Calculate(SuperCaseView caseView)
        {
            var resultTable = new DataTable("CalculatorDatasetInformation");
            resultTable.Columns.Add("Name", typeof(string));
            // Value has no explicit type, which DataTable treats as a string column, so every
            // value, including the bool passed for IsLocalTime, is stored as text.
            resultTable.Columns.Add("Value");

            string datasetVersion = "Unknown";
            // A null version is shown as "Unknown".
            if (caseView.Log.DerivedAttributeVersion != null)
            {
                datasetVersion = caseView.Log.DerivedAttributeVersion;
            }
            AddRow(resultTable, "Derived Attribute Version", datasetVersion);

            // The extraction version is read only from the first case row, so an empty view skips
            // this row. A value that is not a string also shows "Unknown", because "as string"
            // yields null for it.
            if (caseView.Rows.Count > 0)
            {
                object version = caseView.Rows[0].GetValue("ExtractionVersion");
                string extractionVersion = version as string;
                if (extractionVersion == null)
                {
                    extractionVersion = "Unknown";
                }
                AddRow(resultTable, "Extraction Version", extractionVersion);
            }

            var log = caseView.Log;
            // These two versions are passed without the "Unknown" fallback that the rows below
            // use.
            AddRow(resultTable, "ProcessAttributeVersion", log.ProcessAttributeVersion);
            AddRow(resultTable, "EngineAttributeVersion", log.EngineAttributeVersion);
            AddRow(resultTable, "ProcessName", log.ProcessName ?? "Unknown");
            AddRow(resultTable, "ProcessDisplayName", log.ProcessDisplayName ?? "Unknown");
            AddRow(resultTable, "BaseCurrency", log.BaseCurrency ?? "Unknown");
            AddRow(resultTable, "TimeZoneName", log.TimeZoneName ?? "Unknown");
            AddRow(resultTable, "IsLocalTime", log.IsLocalTime);
            // For nullable and enum values, interpolation gives their text, or an empty string
            // when the value is null.
            AddRow(resultTable, "FreezeCurrentDateTime", $"{log.FreezeCurrentDateTime}");
            AddRow(resultTable, "Current Time", $"{log.GetCompanyCurrentDateTime()}");
            AddRow(resultTable, "CaseId", log.CaseTable.CaseIdColumnName ?? "Unknown");
            AddRow(resultTable, "Activity", log.EventTable.ActivityColumnName ?? "Unknown");
            AddRow(resultTable, "Start Time", log.EventTable.TimeColumnName ?? "Unknown");
            AddRow(resultTable, "End Time", log.EventTable.StartTimeColumnName ?? "Unknown");
            AddRow(resultTable, "Resource", log.EventTable.ResourceColumnName ?? "Unknown");
            AddRow(resultTable, "ExpectedOrder", log.EventTable.ExpectedOrderColumnName ?? "Unknown");
            AddRow(resultTable, "UseDateOnlySorting", $"{log.UseDateOnlySorting}");
            AddRow(resultTable, "TransformerFilename", log.TransformerFilename ?? "");
            AddRow(resultTable, "TransformerVersion", log.TransformerVersion ?? "");
            AddRow(resultTable, "Order Event Algorithm", $"{log.OrderEventAlgorithm}");
            AddRow(resultTable, "Last successful data extraction", $"{log.DataExtractionLastSuccess}");
            AddRow(resultTable, "Etl Notes", log.EtlNotes ?? "");
            AddRow(resultTable, "Notes", log.Notes ?? "");
            AddRow(resultTable, "Description", log.Description ?? "");

            // The hours stay null when no successful extraction is recorded, and the "0.0" format
            // then produces an empty string; 90 minutes ago gives 1.5 and shows "1.5".
            double? hoursSinceExtraction = null;
            if (log.DataExtractionLastSuccess.HasValue)
            {
                // The stored time is subtracted from UtcNow without any conversion, and DateTime
                // subtraction ignores Kind, so the gap is measured as if the stored time were UTC.
                hoursSinceExtraction = (DateTime.UtcNow - log.DataExtractionLastSuccess.Value).TotalHours;
            }
            AddRow(resultTable, "Hours since last extraction", $"{hoursSinceExtraction:0.0}");

            ProgressEvent?.Invoke(100);
            return new CalculatorOutputBase("CalculatorDatasetInformation", null, resultTable);
        }

        /// <summary>
        /// Any exception while adding a row is logged with its own message, and only that row is
        /// lost; the rows after it are still added.
        /// </summary>
        private static void AddRow(DataTable table, string name, object value)
        {
            try
            {
                var row = table.NewRow();
                row["Name"] = name;
                row["Value"] = value;
                table.Rows.Add(row);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
            }
        }

        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            return new CalculatorResult(true);
        }

        public void LoadSettingsFromText(string text)
        {
        }

        public string SaveSettingsToString()
        {
            return "";
        }
    }
}
