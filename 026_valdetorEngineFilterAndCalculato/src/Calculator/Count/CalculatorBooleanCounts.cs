/*
 * Counts, for each boolean case column, how many cases in the view hold true and what fraction of
 * the view's cases that is. Columns come from the log's case table, optionally narrowed by
 * ColumnNames. For each column a SuperCaseView of just the true cases is built and stored in the
 * row, so callers can drill into those cases. Everything goes into one table inside a
 * CalculatorOutputBase, and progress is reported as 100 once at the end.
 */
using System.Linq;
using System.Text.Json.Serialization;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using Newtonsoft.Json;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Count
{
    public class CalculatorBooleanCounts : CalculatorBase, ICalculator<CalculatorOutputBase>
    {
        /// <summary>
        /// Null selects every boolean case column. An empty array selects none, which gives an
        /// empty table.
        /// </summary>
        public string[] ColumnNames { get; set; }

        public event CalculateProgressChangedEventHandler ProgressEvent;

        public string ToEnglish(SuperCaseView caseView)
        {
            return null;
        }

        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }

        public CalculatorOutputBase Calculate(SuperCaseView caseView)
        {
            var resultTable = new System.Data.DataTable("CountByPeriod");
            resultTable.Columns.Add(new System.Data.DataColumn() { ColumnName = "ColumnName", DataType = typeof(string), Caption = "Column Name" });
            resultTable.Columns.Add(new System.Data.DataColumn() { ColumnName = "CaseCount", DataType = typeof(int), Caption = "Case Count" });
            resultTable.Columns.Add(new System.Data.DataColumn() { ColumnName = "CasePercent", DataType = typeof(double), Caption = "Case Percent" });
            var casesColumn = new System.Data.DataColumn() { ColumnName = "CaseView", DataType = typeof(object), Caption = "CaseView" };
            // The per-row SuperCaseView goes in this column, flagged through the "Hidden" extended
            // property.
            casesColumn.ExtendedProperties.Add("Hidden", true);
            resultTable.Columns.Add(casesColumn);

            SuperColumn[] booleanColumns;

            // Names that do not match a boolean column are silently skipped. Output order follows
            // the case table's column list, not the order of ColumnNames.
            if (ColumnNames != null)
                booleanColumns = caseView.Log.CaseTable.ColumnList.Where((column) => column.DataType == TypeEnum.Boolean && ColumnNames.Contains(column.ColumnName)).ToArray();
            else
                booleanColumns = caseView.Log.CaseTable.ColumnList.Where((column) => column.DataType == TypeEnum.Boolean).ToArray();

            {
                if (booleanColumns.Length > 0)
                {
                    // CasePercent is a fraction, not a percentage: 25 true cases out of 200 gives
                    // 0.125. With an empty view the division is 0.0/0.0, which gives NaN.
                    var populationCount = caseView.Rows.Count;

                    foreach (var column in booleanColumns)
                    {
                        var row = resultTable.NewRow();
                        var booleanColumnName = column.ColumnName;

                        // DisplayName only labels the row; values are still read by ColumnName.
                        if (column.DisplayName != null)
                            booleanColumnName = column.DisplayName;

                        // If both names are null, the row is still added at the end, but with no
                        // values set.
                        if (booleanColumnName != null)
                        {
                            // The "as bool?" cast turns nulls and non-boolean values into null, so
                            // only a stored true counts.
                            var caseRows = caseView.Rows.Select((c) => new { c, boolValue = c.GetValue(column.ColumnName) as bool? })
                                .Where(a => a.boolValue != null && ((bool)a.boolValue == true))
                                .Select(a => a.c).ToArray();

                            var caseViewFiltered = new SuperCaseView(caseView.CaseTable, caseRows);
                            
                            row["ColumnName"] = booleanColumnName;
                            row["CaseCount"] = caseViewFiltered.Rows.Count;
                            row["CasePercent"] = (double)caseViewFiltered.Rows.Count / (double)populationCount;
                            row["CaseView"] = caseViewFiltered;
                        }


                        resultTable.Rows.Add(row);
                    }
                }
            }


            var result = new CalculatorOutputBase()
            {
                Tables = [resultTable]
            };

            ProgressEvent?.Invoke(percentComplete: 100);
            return result;
        }

        /// <summary>
        /// Lists the boolean columns of the view's case table, which are the candidates for
        /// ColumnNames.
        /// </summary>
        public SuperColumn[] GetValidColumns(SuperCaseView caseView)
        {
            return caseView.CaseTable.ColumnList.Where((column) => column.DataType == TypeEnum.Boolean).ToArray();
        }

        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            var result = new CalculatorResult(true);

            return result;
        }

        public void LoadSettingsFromText(string text)
        {
            // Only ColumnNames is copied back. If deserialization yields null, the current setting
            // is kept.
            var calculator = JsonConvert.DeserializeObject<CalculatorBooleanCounts>(text);

            if (calculator != null)
            {
                this.ColumnNames = calculator.ColumnNames;
            }
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
