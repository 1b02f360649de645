/*
 * Measures how busy each category of a chosen attribute is over the span of the case view. For
 * each category it adds up the events' ActivityDuration and divides by the time between the
 * earliest and latest event. Calculate first runs IsCaseViewValid, then returns a three-column
 * DataTable with one row per category. AttributeName is the only setting: callers set it directly
 * or through LoadSettingsFromText. The static helpers list the columns that can be used as the
 * attribute, and GetCategoryData narrows a view to one category.
 */
using System.Data;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Calculators.Helpers;
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.FilterAndCalculator.Filter.Attribute;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.FilterAndCalculator.Filter;
using Newtonsoft.Json;

namespace valdetor.Engine.FilterAndCalculator.Calculators.Advanced
{
    public class CalculatorUtilization : CalculatorBase, ICalculator<CalculatorOutputBase>
    {
        /// <summary>
        /// Name of the log column whose values form the categories; it must be non-empty and exist
        /// in the log, or Calculate returns only an error result.
        /// </summary>
        public string AttributeName { get; set; }

        public string ToEnglish (SuperCaseView caseView)
        {
            return null;
        }

        public ValidationAndSuggestionReturn ValidateAndSuggest (SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }

        public CalculatorOutputBase Calculate (SuperCaseView caseView)
        {
            // When validation fails, the returned output carries just the result and no table.
            var result = IsCaseViewValid(caseView);

            if (! result.IsOk)
                return new CalculatorOutputBase
                {
                    Result = result
                };

            var resultTable = new DataTable("CalculatorUtilization");

            resultTable.Columns.Add("Category", typeof(string));
            resultTable.Columns.Add("Utilization", typeof(double));
            resultTable.Columns.Add("Total Active Time", typeof(System.TimeSpan));


			// With no events the table keeps its columns but has no rows, and it is still
			// returned.
			if (caseView.GetAllEvents().Any())
            {
                var min = caseView.GetAllEvents().Select(p => p.Time).Min();
                var max = caseView.GetAllEvents().Select(p => p.Time).Max();
                // The span from the earliest to the latest event is the denominator for every
                // category. For example, a 10 hour span (36000 s) and 7200 s of summed durations
                // give a utilization of 0.2. If all events share one time the span is zero, and
                // the double division yields Infinity, or NaN when the sum is also zero.
                var p = max - min;

                // If the column is null, no rows are added.
                var column = caseView.Log.GetColumn(AttributeName);
                if (column != null)
                {
                    // Case-level attributes are read from the event's case row. Events without a
                    // case are skipped, and a missing value becomes an empty-string category.
                    if (column.Source == SourceEnum.Case)
                    {
                        string attrName = AttributeName ?? string.Empty;
                        // Events whose ActivityDuration is null are dropped before grouping. Each
                        // group's durations are summed as seconds, and ToArray runs the whole
                        // query once before the loop.
                        foreach (var grp in caseView.GetAllEvents()
                            .Where(e => e.Case != null)
                            .Select(e => new { e, category = ((SuperRow)e.Case).GetValue(attrName)?.ToString() ?? string.Empty })
                            .Select(a => new { e = a.e, activityDuration = (object)((SuperRow)a.e).GetValue("ActivityDuration"), category = a.category })
                            .Where(a => a.activityDuration != null)
                            .Select(a => new { category = a.category, value = a.e })
                            .GroupBy(a => a.category, e => e.value)
                            .Select(grp => new { Category = grp.Key ?? string.Empty, DurationSeconds = grp.Sum(p => ((System.TimeSpan)((SuperRow)p).GetValue("ActivityDuration")).TotalSeconds) }).ToArray())
                        {
                            // The ratio uses the TotalSeconds of the converted TimeSpan rather
                            // than the raw sum, so the utilization and the displayed total come
                            // from the same value.
                            var totalTime = grp.DurationSeconds.SecondsToTimespanSafe();
                            var utilization = totalTime.TotalSeconds / p.TotalSeconds;
                            AddTableRow(resultTable, grp.Category, utilization, totalTime);
                        }
                    }
                    else
                    {
                        // For event-level columns the value is read from the event itself. A
                        // missing value becomes a null category here, whereas the attribute
                        // branch turns it into an empty string.
                        string attrName = AttributeName ?? string.Empty;
                        foreach (var grp in caseView.GetAllEvents()
                            .Select(e => new { e, category = ((SuperRow)e).GetValue(attrName)?.ToString() })
                            .Select(a => new { e = a.e, activityDuration = (object)((SuperRow)a.e).GetValue("ActivityDuration"), category = a.category })
                            .Where(a => a.activityDuration != null)
                            .Select(a => new { category = a.category, value = a.e })
                            .GroupBy(a => a.category, e => e.value)
                            .Select(grp => new { Category = grp.Key, DurationSeconds = grp.Sum(p => ((System.TimeSpan)((SuperRow)p).GetValue("ActivityDuration")).TotalSeconds) }).ToArray())
                        {
                            var totalTime = grp.DurationSeconds.SecondsToTimespanSafe();
                            var utilization = totalTime.TotalSeconds / p.TotalSeconds;
                            AddTableRow(resultTable, grp.Category, utilization, totalTime);
                        }
                    }
                }
            }

			try
            {
                // Progress is reported once, at 100, after all rows are built. An exception thrown
                // by a handler is logged and swallowed, so the result is still returned.
                ProgressEvent?.Invoke(100);
			}
			catch (System.Exception ex)
            {
                SuperLogging.Log.Error(ex, ex.Message ?? "");
			}

            var returnObject = new CalculatorOutputBase("CalculatorCaseOutcomeByCategory", null, resultTable);

            return returnObject;
        }

        /// <summary>
        /// Values are written by column position, so they must follow the order in which the
        /// columns were added: Category, Utilization, Total Active Time.
        /// </summary>
        private static void AddTableRow(DataTable table, string category, double utilization, System.TimeSpan totalTime)
        {
            DataRow row = table.NewRow();
            row[0] = category;
            row[1] = utilization;
            row[2] = totalTime;
            table.Rows.Add(row);
        }

        public event CalculateProgressChangedEventHandler ProgressEvent;

        /// <summary>
        /// Returns a failed result with one message on the first problem found. HasColumn is
        /// checked before GetColumn, so an unknown name leaves the column null and reports it as
        /// invalid.
        /// </summary>
        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            var result = new CalculatorResult(false);

            if (string.IsNullOrEmpty (AttributeName))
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
                result.AddErrorMessage(AttributeName + " isn't a valid attribute");
                return result;
            }

            return new CalculatorResult(true);


        }

        public string SaveSettingsToString()
        {
            // Serializes the whole calculator, but only AttributeName is read back by
            // LoadSettingsFromText.
            return ValdetorJson.SerializeObject(this);
        }

        public void LoadSettingsFromText(string text)
        {
			// When the text deserializes to null, the current AttributeName is kept.
			var definition = JsonConvert.DeserializeObject<CalculatorUtilization>(text);
			if (definition != null)
			{
                AttributeName = definition.AttributeName;

			}
        }

        /// <summary>
        /// Eligible columns are visible string, date-time, Int32 or double columns other than the
        /// case id column; this predicate must stay the same as the one in
        /// GetValidAttributeSuperColumns.
        /// </summary>
        public static string[] GetValidAttributeNames(SuperCaseView caseView)
        {
            return caseView.Log.GetAllColumns().Where(column =>
            {
                if (column.DataType == TypeEnum.String || column.DataType == TypeEnum.DateTime || column.DataType == TypeEnum.Int32 || column.DataType == TypeEnum.Double)
                {
                    if (!column.Hidden && column.ColumnName != caseView.CaseTable.Log.CaseTable.CaseIdColumnName)
                        return true;

                }
                return false;
            }).Select(column => column.ColumnName).ToArray();
        }

        /// <summary>
        /// Same selection as GetValidAttributeNames, but returns the column objects instead of
        /// their names.
        /// </summary>
        public static SuperColumn[] GetValidAttributeSuperColumns(SuperCaseView caseView)
        {
            return caseView.Log.GetAllColumns().Where(column =>
            {
                if (column.DataType == TypeEnum.String || column.DataType == TypeEnum.DateTime || column.DataType == TypeEnum.Int32 || column.DataType == TypeEnum.Double)
                {
                    if (!column.Hidden && column.ColumnName != caseView.CaseTable.Log.CaseTable.CaseIdColumnName)
                        return true;

                }
                return false;
            }).ToArray();
        }

        /// <summary>
        /// Builds an equality filter on AttributeName, so passing a category from the result table
        /// gives the part of the view that the row was computed from.
        /// </summary>
        public SuperCaseView GetCategoryData(SuperCaseView caseView, object category)
        {
            var filter = new FilterAttribute
            {
                ColumnName = AttributeName,
                CompareMethod = CompareMethodEnum.Equal,
                CompareValue = category
            };

            return filter.Filter(caseView);
        }
    }
}
