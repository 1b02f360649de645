/*
 * Builds a table that compares, for each category of one attribute, the cases that pass a
 * configurable attribute filter against all cases in that category. Calculate runs a frequency
 * calculator twice, once on the whole view and once on the filtered view, then joins the two
 * result tables by category label. ValidateAndSuggest works on a copy made by a settings
 * round-trip: it corrects the attribute name first, then the filter, and the filter step is
 * skipped once an error has been recorded. Settings are stored as a JSON array of two strings:
 * this object, then the filter's own settings. Public helpers return sub-views of the cases that
 * match one category, with or without the filter applied.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Attribute;
using valdetor.Engine.FilterAndCalculator.Helpers;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using Newtonsoft.Json;

namespace valdetor.Engine.FilterAndCalculator.Calculators.Advanced
{
    public class CalculatorCaseOutcomeByCategory : Calculator.CalculatorBase, ICalculator<CalculatorOutputBase>
    {
        public CalculatorCaseOutcomeByCategory()
        {
            // The filter is created once and the property has no setter, so LoadSettingsFromText
            // loads settings into this same instance rather than replacing it.
            this.AttributeFilter = new FilterAttribute();
        }

        /// <summary>
        /// Must be a non-empty column name that exists in the view's log, or Calculate returns a
        /// failed result instead of a table.
        /// </summary>
        public string AttributeName { get; set; }

        public FilterAttribute AttributeFilter { get; }

        public string ToEnglish(SuperCaseView caseView)
        {
            return null;
        }

        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            var retVal = new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.Success);

            // Round-tripping through the settings string gives an independent copy, so suggestions
            // are written to the copy and this instance's settings stay as they are.
            var suggestedOperator = new CalculatorCaseOutcomeByCategory();
            suggestedOperator.LoadSettingsFromText(SaveSettingsToString());

            // Order matters, because SuggestAttributeFilter does nothing once the name step has
            // put an error into retVal.
            SuggestAttributeName(caseView, suggestedOperator, retVal);
            SuggestAttributeFilter(caseView, suggestedOperator, retVal);

            retVal.SuggestedOperatorSettings = suggestedOperator.SaveSettingsToString();
            return retVal;
        }

        private void SuggestAttributeName(SuperCaseView caseView, CalculatorCaseOutcomeByCategory suggestedOperator, ValidationAndSuggestionReturn retVal)
        {
            // Candidates are the visible string, Int32, Double and Boolean columns, excluding the
            // case id column.
            var list = GetValidAttributeSuperColumns(caseView);
            var result = NameSuggestionHelper.SuggestColumn(AttributeName, list, "AttributeName");
            // On error the copy keeps the attribute name it was loaded with, and only retVal
            // records the failure.
            if (result.HasError)
            {
                retVal.ChangeResult(result.Result, result.ErrorMessage);
                return;
            }

            if (result.ValueWasChanged)
            {
                retVal.AddChangedText(result.SuggestionText);
            }

            suggestedOperator.AttributeName = result.SuggestedItem.ColumnName
                ?? throw new Exception("ColumnName can't be null here");
        }

        private void SuggestAttributeFilter(SuperCaseView caseView, CalculatorCaseOutcomeByCategory suggestedOperator, ValidationAndSuggestionReturn retVal)
        {
            if (retVal.HasError)
            {
                return;
            }

            // This is the copy's filter instance, so loading and suggestions here change the
            // copy's filter and leave this instance's filter unchanged.
            var filter = suggestedOperator.AttributeFilter;
            filter.LoadSettingsFromText(AttributeFilter.SaveSettingsToString());
            var filterRetVal = filter.ValidateAndSuggest(caseView);
            if (filterRetVal.HasError)
            {
                retVal.ChangeResult(filterRetVal.ValidationAndSuggestionResult, filterRetVal.ErrorMessage);
                return;
            }

            // The copy's filter is reloaded only when the filter reported changes, and its change
            // texts are then merged into this result.
            if (filterRetVal.ChangedList.Any())
            {
                var filterSuggestedOperator = filterRetVal.SuggestedOperatorSettings
                                              ?? throw new Exception("SuggestedOperatorSettings can't be null at this point");

                filter.LoadSettingsFromText(filterSuggestedOperator);

                retVal.AddChangedText(filterRetVal.ChangedList);
            }
        }

        public CalculatorOutputBase Calculate(SuperCaseView caseView)
        {
            // With invalid settings the output carries only the failed result and no table.
            var validResult = IsCaseViewValid(caseView);
            if (validResult.IsOk == false)
            {
                return new CalculatorOutputBase { Result = validResult };
            }

            var filteredCaseView = this.AttributeFilter.Filter(caseView);

            var calculator = new CalculatorFrequencyByAttribute() { ColumnName = this.AttributeName };

            // The same calculator runs on both views, so both tables use the same label form in
            // column 0 and the same CaseCount column, which lets FindRow match rows by label.
            var totalData = calculator.Calculate(caseView);
            var filteredData = calculator.Calculate(filteredCaseView);

            var totalTable = totalData.GetFirstTable();
            var filteredTable = filteredData.GetFirstTable();
            var table = new DataTable("CalculatorCaseOutcomeByCategory");

            table.Columns.Add("Category", typeof(string));
            table.Columns.Add("Percentage", typeof(double));
            table.Columns.Add("Count", typeof(long));
            table.Columns.Add("Total", typeof(long));

            // Rows are driven by the unfiltered table: a label that is not a string is skipped,
            // and a category with no row in the filtered table is left out rather than shown with
            // a count of 0.
            foreach (DataRow dataRow in totalTable.Rows)
            {
                if (dataRow[0] is string categoryValue)
                {
                    var filteredRow = FindRow(filteredTable, categoryValue);

                    if (filteredRow != null)
                    {
                        AddTableRow(table, dataRow, filteredRow);

                    }
                }
            }

            try
            {
                // Progress is reported once, at 100, after the table is built; an exception thrown
                // by a handler is logged so that the result is still returned.
                ProgressEvent?.Invoke(100);
            }
            catch (Exception error)
            {
                SuperLogging.Log.Error(error, error.Message ?? "");
            }

            return new CalculatorOutputBase("CalculatorCaseOutcomeByCategory", null, table);
        }

        private static void AddTableRow(DataTable table, DataRow row, DataRow filteredRow)
        {
            var value = row[0] as string;
            long count = 0;

            // A missing or DBNull count is treated as 0; the cast requires the cell to hold a
            // boxed long.
            if (row["CaseCount"] != null && row["CaseCount"] != DBNull.Value)
            {
                count = (long)row["CaseCount"];
            }

            long filteredCount = 0;

            if (filteredRow != null && filteredRow["CaseCount"] != null && filteredRow["CaseCount"] != DBNull.Value)
            {
                filteredCount = (long)filteredRow["CaseCount"];
            }

            var newRow = table.NewRow();
            newRow[0] = value;

            // Percentage is a ratio, not multiplied by 100: 3 filtered cases out of 12 gives 0.25.
            // When the total is 0 the cell stays DBNull, which avoids a division by zero.
            if (count > 0)
            {
                newRow[1] = (double)filteredCount / (double)count;
            }

            newRow[2] = filteredCount;
            newRow[3] = count;

            table.Rows.Add(newRow);
        }

        private static DataRow FindRow(DataTable table, string labelName)
        {
            // Finds the first row whose column 0 equals the label exactly, or returns null if none
            // does.
            var query = from p in table.AsEnumerable()
                where p.Field<string>(0) == labelName
                select p;

            return query.FirstOrDefault();
        }


        public event CalculateProgressChangedEventHandler ProgressEvent;

        /// <summary>
        /// HasColumn is checked first so that GetColumn is only called for a known name; both
        /// failures return a result with a message instead of throwing.
        /// </summary>
        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            var result = new CalculatorResult(false);

            if (string.IsNullOrEmpty(AttributeName))
            {
                result.AddErrorMessage("AttributeName must have a value");
                return result;
            }

            SuperColumn column = null;

            if (caseView.Log.HasColumn(AttributeName))
            {
                column = caseView.Log.GetColumn(AttributeName);
            }

            if (column == null)
            {
                result.AddErrorMessage($"{AttributeName} isn't a valid attribute");
                return result;
            }

            return new CalculatorResult(true);
        }


        public string SaveSettingsToString()
        {
            // The filter's settings are kept as their own string in the second element, and
            // LoadSettingsFromText reads them back from that element.
            var retVal = new string[] {
                ValdetorJson.SerializeObject( this ),
                AttributeFilter.SaveSettingsToString()
            };

            return ValdetorJson.SerializeObject(retVal);
        }

        public void LoadSettingsFromText(string text)
        {
            // Expects the two-element array written by SaveSettingsToString; the null check runs
            // before either element is read.
            var jsonStrings = JsonConvert.DeserializeObject<string[]>(text);

            ArgumentNullException.ThrowIfNull(jsonStrings, "jsonStrings");

            var op = JsonConvert.DeserializeObject<CalculatorCaseOutcomeByCategory>(jsonStrings[0]);

            // If the first element deserializes to null, neither the name nor the filter is
            // changed.
            if (op != null)
            {
                this.AttributeName = op.AttributeName;

                this.AttributeFilter.LoadSettingsFromText(jsonStrings[1]);
            }
        }


        /// <summary>
        /// Matches by comparing each value's ToString() with categoryValue. For a case-level column
        /// the case's own value is compared; otherwise a case matches if any of its events carries
        /// the value.
        /// </summary>
        public SuperCaseView GetCasesByCategoryValue(string categoryValue, SuperCaseView caseView)
        {
            IEnumerable<SuperCaseRow> superCaseRows = null;
            var column = caseView.Log.GetColumn(this.AttributeName);

            // Throws when GetColumn yields null for the configured name.
            ArgumentNullException.ThrowIfNull(column, "column");

            if (column.Source == SourceEnum.Case)
            {
                superCaseRows = caseView.Rows.Select(c => new { CaseRow = c, value = c.GetValue(this.AttributeName) })
                 .Where(a => a.value != null && (a.value.ToString() == categoryValue))
                 .Select(a => a.CaseRow);
            }
            else
            {
                superCaseRows = caseView.Rows.Select(c => new { CaseRow = c, value = c.GetValue(this.AttributeName) })
                .Where(a => a.CaseRow.Events.Where(e => e.GetValue(this.AttributeName) != null && (e.GetValue(this.AttributeName).ToString() == categoryValue)).Any())
                .Select(a => a.CaseRow);
            }

            return new SuperCaseView(caseView.CaseTable, superCaseRows);
        }

        /// <summary>
        /// Returns just the names of the columns that GetValidAttributeSuperColumns accepts.
        /// </summary>
        public static string[] GetValidAttributeNames(SuperCaseView caseView)
        {
            return GetValidAttributeSuperColumns(caseView).Select(p => p.ColumnName).ToArray();
        }

        public static SuperColumn[] GetValidAttributeSuperColumns(SuperCaseView caseView)
        {
            return caseView.Log.GetAllColumns().Where(column => ((column.DataType == TypeEnum.String)
                                                                 || (column.DataType == TypeEnum.Int32)
                                                                 || (column.DataType == TypeEnum.Double)
                                                                 || (column.DataType == TypeEnum.Boolean))
                                                                && column.Hidden == false
                                                                && column.ColumnName != caseView.CaseTable.Log.CaseTable.CaseIdColumnName).ToArray();
        }

        public SuperCaseView GetFilteredCategoryData(SuperCaseView caseView, object category)
        {
            ArgumentNullException.ThrowIfNull(AttributeName, nameof(AttributeName));

            var column = caseView.Log.GetColumn(AttributeName);
            if (column == null)
            {
                throw new ArgumentException($"AttributeName = [{AttributeName}] cannot be found");
            }

            // A null category falls back to the type of AttributeName, which is string, so a null
            // category passes this check only for string columns; for example, an Int32 column
            // with a string category throws here.
            var type = TypeHelper.GetTypeEnum(category?.GetType() ?? AttributeName.GetType());
            if (column.DataType != type)
            {
                throw new ArgumentException($"For category this data type was expected: {column.DataType}, but this type was passed in: {type}");
            }

            // The configured filter runs first and the equality filter second, so the result holds
            // only the cases that pass both for this category.
            var filtered = this.AttributeFilter.Filter(caseView);

            var filter = new FilterAttribute()
            {
                ColumnName = this.AttributeName,
                CompareMethod = CompareMethodEnum.Equal,
                CompareValue = category
            };

            return filter.Filter(filtered);
        }

        /// <summary>
        /// Applies the same checks as GetFilteredCategoryData but skips the configured filter, so
        /// it returns every case in the category.
        /// </summary>
        public SuperCaseView GetCategoryData(SuperCaseView caseView, object category)
        {
            ArgumentNullException.ThrowIfNull(AttributeName, nameof(AttributeName));

            var column = caseView.Log.GetColumn(AttributeName);
            if (column == null)
            {
                throw new ArgumentException($"AttributeName = [{AttributeName}] cannot be found");
            }

            // The same null fallback applies here: a null category is typed as string and must
            // match a string column.
            var type = TypeHelper.GetTypeEnum(category?.GetType() ?? AttributeName.GetType());
            if (column.DataType != type)
            {
                throw new ArgumentException($"For category this data type was expected: {column.DataType}, but this type was passed in: {type}");
            }

            var filter = new FilterAttribute()
            {
                ColumnName = this.AttributeName,
                CompareMethod = CompareMethodEnum.Equal,
                CompareValue = category
            };

            return filter.Filter(caseView);
        }
    }
}
