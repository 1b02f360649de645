/*
 * Counts, for each string data column of the case table and of the event table, how many case rows
 * or events in a case view contain a search text. Each count is paired with a new case view that
 * holds just the matches. Calculate scans every case row once for each case column and every event
 * once for each event column, adds one result row per column, then sorts the rows by count with
 * the highest first. The sub-view rides along in an object column marked Hidden in its extended
 * properties. FindText and CaseSensitive are the only settings and are round-tripped as JSON.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using Newtonsoft.Json;


namespace valdetor.Engine.FilterAndCalculator.Calculator.Info
{
    /// <summary>
    /// Calculates how many cases or events have values in a column that contain a certain text. 
    /// 
    /// This calculator only works on string columns at this time.
    /// </summary>
    /// 
    public class CalculatorFindTextInAttributes : CalculatorBase, ICalculator<CalculatorOutputBase>
    {
        /// <summary>
        /// Raised only once, with 100, after the sorted table is built.
        /// </summary>
        public event CalculateProgressChangedEventHandler ProgressEvent;

        /// <summary>
        /// Required: Calculate throws InvalidOperationException when this is null or empty.
        /// </summary>
        public string FindText { get; set; }
        /// <summary>
        /// When false, both the value and the search text are lower-cased before comparing.
        /// </summary>
        public bool CaseSensitive { get; set; }

        public string ToEnglish(SuperCaseView caseView)
        {
            return $"Find {FindText} in any attributes";
        }

        public CalculatorOutputBase Calculate(SuperCaseView caseView)
        {
            // This check runs before any work, since an empty search string would match every
            // non-null value.
            if (string.IsNullOrEmpty(FindText))
            {
                throw new System.InvalidOperationException("FindText must have a value");
            }

            var resultTable = new DataTable("AttributeRowCounts");
            resultTable.Columns.Add(new DataColumn() { ColumnName = "AttributeName", DataType = typeof(string), Caption = "AttributeName" });
            resultTable.Columns.Add(new DataColumn() { ColumnName = "Type", DataType = typeof(string), Caption = "Type" });
            resultTable.Columns.Add(new DataColumn() { ColumnName = "RowCount", DataType = typeof(int), Caption = "RowCount" });

            // The matching sub-view is stored here as a plain object, with the Hidden extended
            // property set to true on the column.
            var caseViewHidden = new DataColumn() { ColumnName = "CaseView", DataType = typeof(object), Caption = "CaseView" };
            caseViewHidden.ExtendedProperties.Add("Hidden", true);
            resultTable.Columns.Add(caseViewHidden);


            // Only columns of type String that are Data columns are searched, and only their names
            // are kept.
            var stringAttributes = caseView.CaseTable.ColumnList.Where(c => c.DataType == TypeEnum.String && c.ColumnType == SuperColumnType.Data).Select(p => p.ColumnName).ToList();
            foreach (var attribute in stringAttributes)
            {
                // counter always ends equal to caseRows.Count.
                var caseRows = new List<SuperCaseRow>();
                int counter = 0;
                foreach (var row in caseView.Rows)
                {
                    if (attribute != null)
                    {
                        // "as string" yields null for a missing or non-string value, which
                        // ContainsFindText treats as no match.
                        var columnValue = row.GetValue(attribute) as string;
                        if (ContainsFindText(columnValue, FindText, CaseSensitive))
                        {
                            counter++;
                            caseRows.Add(row);
                        }
                    }
                }

                // The sub-view reuses the original case table with only the matching rows. A
                // column with no matches still gets a result row, with count 0 and an empty view.
                var newCaseView = new SuperCaseView(caseView.CaseTable, caseRows);

                var newRow = resultTable.NewRow();
                newRow["AttributeName"] = attribute;
                newRow["Type"] = "Case Attribute";
                newRow["RowCount"] = counter;
                newRow["CaseView"] = newCaseView;
                resultTable.Rows.Add(newRow);
            }

            var eventAttributes = caseView.Log.EventTable.ColumnList.Where(c => c.DataType == TypeEnum.String && c.ColumnType == SuperColumnType.Data).Select(p => p.ColumnName).ToList();

            foreach (var attribute in eventAttributes)
            {
                var eventRows = new List<SuperEventRow>();
                int counter = 0;
                // Events are counted one by one, so RowCount for an event attribute is a number of
                // events, not of cases.
                foreach (var row in caseView.GetAllEvents())
                {
                    if (attribute != null)
                    {
                        var columnValue = row.GetValue(attribute) as string;
                        if (ContainsFindText(columnValue, FindText, CaseSensitive))
                        {
                            counter++;
                            eventRows.Add(row);
                        }
                    }
                }

                var newCaseView = caseView.Log.GenerateCaseViewFromEventRows(eventRows, false);


                var newRow = resultTable.NewRow();
                newRow["AttributeName"] = attribute;
                newRow["Type"] = "Event Attribute";
                newRow["RowCount"] = counter;
                newRow["CaseView"] = newCaseView;
                resultTable.Rows.Add(newRow);
            }

            // CopyToDataTable throws on an empty sequence, so a table with no rows is cloned
            // instead. Counts of 3, 0 and 7 come out ordered 7, 3, 0.
            var testTable = resultTable.Rows.Count == 0 ? resultTable.Clone() : resultTable.AsEnumerable().OrderByDescending(r => r.Field<int>("RowCount")).CopyToDataTable();

            ProgressEvent?.Invoke(100);
            return new CalculatorOutputBase("CalculatorFindTextInAttributes", null, testTable);
        }

        /// <summary>
        /// A null value never matches. With CaseSensitive false, "Invoice" searched for "INV"
        /// becomes "invoice" and "inv" and matches; ToLower uses the current culture.
        /// </summary>
        private bool ContainsFindText(string? textValue, string findText, bool caseSensitive)
        {
            if (textValue == null)
            {
                return false;
            }

            if (caseSensitive == true)
            {
                return textValue.Contains(findText);
            }
            else
            {
                return textValue.ToLower().Contains(findText.ToLower());
            }
        }

        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            return new CalculatorResult(true);
        }

        public void LoadSettingsFromText(string text)
        {
            // The text is deserialized into a fresh instance of this class and only the two
            // settings are copied. A null result, such as from the text "null", leaves the current
            // values unchanged.
            var settings = JsonConvert.DeserializeObject<CalculatorFindTextInAttributes>(text);
            if (settings != null)
            {
                FindText = settings.FindText;
                CaseSensitive = settings.CaseSensitive;
            }
        }

        public string SaveSettingsToString()
        {
            // The whole instance is serialized; LoadSettingsFromText reads back only FindText and
            // CaseSensitive from it.
            return ValdetorJson.SerializeObject(this);
        }

        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }
    }
}
