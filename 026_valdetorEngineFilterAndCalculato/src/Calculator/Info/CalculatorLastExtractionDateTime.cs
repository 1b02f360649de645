/*
 * Returns the time of the log's last successful data extraction as a single value, converted into
 * the log's named time zone when one is set. Calculate passes DataExtractionLastSuccess and
 * TimeZoneName to a local helper, reports progress 100 and returns the time with no table.
 */
using System;
using System.Data;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Model.Super;
using valdetor.SuperLogging;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Info
{
    /// <summary>
    /// Shows the time of the last successful data extraction, converted to the dataset's time zone when one is set.
    /// </summary>
    public class CalculatorLastExtractionDateTime : CalculatorBase, ICalculator<CalculatorOutputBase>
    {
        public event CalculateProgressChangedEventHandler ProgressEvent;

        public string ToEnglish(SuperCaseView caseView)
        {
            return "Show the last successfull data extraction";
        }

        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }

        public CalculatorOutputBase Calculate(SuperCaseView caseView)
        {
            var log = caseView.Log;

            // A null time or an empty zone name returns the input unchanged. Otherwise the source
            // zone comes from the value's Kind, with Unspecified treated as local, and an id the
            // system does not know throws TimeZoneNotFoundException.
            DateTime? ConvertFromTimeZone(DateTime? convertTime, String timeZoneName)
            {
                if (convertTime == null || string.IsNullOrEmpty(timeZoneName))
                {
                    return convertTime;
                }

                var resultTime = TimeZoneInfo.ConvertTimeBySystemTimeZoneId((DateTime)convertTime, timeZoneName);

                return resultTime;
            }


            var time = ConvertFromTimeZone(log.DataExtractionLastSuccess, log.TimeZoneName);

            ProgressEvent?.Invoke(100);
            // The time goes in the second argument and the table is null; with no recorded
            // extraction, that value is null.
            return new CalculatorOutputBase("CalculatorLastExtractionDateTime", time, null);
        }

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

        /// <summary>
        /// Always valid, because only log-level values are read.
        /// </summary>
        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            return new CalculatorResult(true);
        }

        /// <summary>
        /// There are no settings, so the text is ignored, and saving returns an empty string.
        /// </summary>
        public void LoadSettingsFromText(string text)
        {
        }

        public string SaveSettingsToString()
        {
            return "";
        }
    }
}
