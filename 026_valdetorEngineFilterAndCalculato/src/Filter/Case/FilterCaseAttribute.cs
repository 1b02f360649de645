/*
 * Filters a case view down to the rows whose value in one case column equals a configured value,
 * or, with KeepSelected false, to the rows whose value differs from it. Static helpers list the
 * column names and observed values a caller can choose from, picked by column type, visibility and
 * a frequency calculator. Filter looks up the column's language type and converts CaseValue to it.
 * It then copies the matching rows into a new view over the same case table. The three settings
 * round-trip as JSON, and Filter converts whatever value was loaded at the time it runs.
 */
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Types;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Linq;

namespace valdetor.Engine.FilterAndCalculator.Filter.Case
{
    public class FilterCaseAttribute : IFilter
    {
        public string CaseColumnName { get; set; } = string.Empty;

        /// <summary>
        /// Held as dynamic so that a value read back from JSON can be stored as-is. Filter converts
        /// it to the column's type when it runs.
        /// </summary>
        public dynamic CaseValue { get; set; }

        /// <summary>
        /// True keeps rows that match CaseValue, and false keeps every other row.
        /// </summary>
        public bool KeepSelected { get; set; }

        public FilterCaseAttribute(string caseColumnName, object caseValue, bool keepSelected = true)
        {
            CaseColumnName = caseColumnName;
            CaseValue = caseValue;
            KeepSelected = keepSelected;
        }

        /// <summary>
        /// Lets Newtonsoft create an instance and then set the properties in LoadSettingsFromText.
        /// </summary>
        public FilterCaseAttribute()
        {

        }

        /// <summary>
        /// Offers only String, Boolean, Guid and Int32 columns, and leaves out the case id column
        /// and hidden columns.
        /// </summary>
        public static string[] GetValidCaseColumns( SuperCaseView caseView)
        {
            return caseView.CaseTable.ColumnList
                .Where(column => ((column.DataType == TypeEnum.String) || (column.DataType == TypeEnum.Boolean) || (column.DataType == TypeEnum.Guid) || (column.DataType == TypeEnum.Int32)) && 
                (column.ColumnName != caseView.CaseTable.Log.CaseTable.CaseIdColumnName) && (!column.Hidden))
                .Select(column => column.ColumnName)
                .ToArray();
        }

        public static string[] GetValidCaseValues(SuperCaseView caseView, string caseColumnName)
        {
            ArgumentNullException.ThrowIfNull(caseColumnName);
            ArgumentNullException.ThrowIfNull(caseView);

            // The frequency calculator supplies the distinct values. The first column of its first
            // table is read as text, and null entries are dropped.
            var calc = new Calculators.CalculatorCaseFrequencyByCaseColumn(caseColumnName, 100);
            var calcOutput = calc.Calculate(caseView);
            if (calcOutput?.Tables == null || calcOutput.Tables.Length == 0)
            {
                throw new ValdetorEngineException("Calculate method returned no tables");
            }

            return calcOutput.Tables[0].AsEnumerable()
                .Select(row => row.Field<string>(0))
                .Where(s => s != null)
                .Select(s => s!)
                .ToArray();
        }

        public static Type GetValidCaseType(string caseColumnName, SuperCaseView caseView)
        {
            var column = caseView.CaseTable.GetColumn(caseColumnName);
            return column.GetLanguageType();
        }

        /// <summary>
        /// Throws for a null column name before the column lookup. Convert.ChangeType raises its
        /// own exception when the value cannot become the column's type.
        /// </summary>
        public static dynamic ConvertToValidType(string caseColumnName, dynamic caseValue, SuperCaseView caseView)
        {
            if (caseColumnName == null)
                throw new ArgumentNullException(nameof(caseColumnName));

            var type = caseView.CaseTable.GetColumn(caseColumnName).GetLanguageType();
            return Convert.ChangeType(caseValue, type);
        }

        public string ToEnglish(SuperCaseView caseView)
        {
            return null;
        }

        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }

        public SuperCaseView Filter(SuperCaseView caseView)
        {
            ArgumentNullException.ThrowIfNull(caseView);

            // An empty view is returned as the same instance rather than as a new view.
            if (caseView.Rows.Count == 0)
                return caseView;

            var output = new SuperCaseView(caseView.CaseTable);
            var type = caseView.CaseTable.GetColumn(CaseColumnName).GetLanguageType();

            // A null or empty CaseValue selects missing values. For string columns, a null cell
            // and an empty string both count as missing, so "" matches both.
            if (CaseValue is null || (CaseValue is string s && string.IsNullOrEmpty(s)))
            {
                if (type == typeof(string))
                {
                    if (KeepSelected)
                    {
                        var valid = caseView.Rows.Where(c => string.IsNullOrEmpty(c.GetValue(CaseColumnName)?.ToString()));
                        output.Rows.AddRange(valid.ToArray());
                    }
                    else
                    {
                        var valid = caseView.Rows.Where(c => !string.IsNullOrEmpty(c.GetValue(CaseColumnName)?.ToString()));
                        output.Rows.AddRange(valid.ToArray());
                    }

                }
                else
                {
                    // For non-string columns only a null cell counts as missing. For example,
                    // KeepSelected false on an Int32 column keeps every row that has a number.
                    if (KeepSelected)
                    {
                        var valid = caseView.Rows.Where(c => c.GetValue(CaseColumnName) == null);
                        output.Rows.AddRange(valid.ToArray());
                    }
                    else
                    {
                        var valid = caseView.Rows.Where(c => c.GetValue(CaseColumnName) != null);
                        output.Rows.AddRange(valid.ToArray());
                    }
                }
            }
            else
            {
                // Guid text is parsed explicitly because Convert.ChangeType cannot turn a string
                // into a Guid. Other values, such as an integer read from JSON, go through
                // ChangeType to reach the column's type.
                var checkValue = (type == typeof(Guid) && CaseValue is string guidText) ? (object)Guid.Parse(guidText) : Convert.ChangeType(CaseValue, type);
                if (KeepSelected)
                {
                    var valid = caseView.Rows.Where(c => c.GetValue(CaseColumnName) == checkValue);
                    output.Rows.AddRange(valid.ToArray());
                }
                else
                {
                    var valid = caseView.Rows.Where(c => c.GetValue(CaseColumnName) != checkValue);
                    output.Rows.AddRange(valid.ToArray());
                }
            }

            return output;
        }

        public string SaveSettingsToString()
        {
            // Serializes this object's public properties, which is the form that
            // LoadSettingsFromText reads back.
            return ValdetorJson.SerializeObject(this);
        }

        public void LoadSettingsFromText(string text)
        {
            // Malformed JSON makes Newtonsoft throw, and a null result throws
            // ValdetorEngineException. The current settings change only after parsing succeeds, and
            // all three are then copied together.
            var parse = JsonConvert.DeserializeObject<FilterCaseAttribute>(text) ?? throw new ValdetorEngineException("Failed to deserialize FilterCaseAttribute settings");
            CaseColumnName = parse.CaseColumnName;
            CaseValue = parse.CaseValue;
            KeepSelected = parse.KeepSelected;
        }

        public event FilterProgressChangedEventHandler ProgressEvent;
        /// <summary>
        /// Clamps only from above, so 150 is reported as 100 while negative values pass through
        /// unchanged.
        /// </summary>
        public void SafelyFireProgressEvent(int percent)
        {
            try
            {
                if (percent > 100)
                    percent = 100;

                ProgressEvent?.Invoke(this, percent);
            }
            catch (System.Exception exception)
            {
                // Logs any exception thrown by a subscriber and swallows it, so a failing handler
                // never stops the caller.
                SuperLogging.Log.Error(exception, exception.Message ?? "");
            }
        }
    }
}
