/*
 * Finds date values that lie far from the rest of their column, first in the case table and then
 * in the event table. For each non-system DateTime column it gathers every non-null value and asks
 * DateOutlierHelper for lower and upper bounds. It then walks the rows again and collects the
 * values that fall outside those bounds. Flagged items go into typed lists on the output and are
 * copied into two DataTables. Progress is raised once, at 100, after all work is done.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Newtonsoft.Json;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Helpers;
using valdetor.Engine.Types;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Advanced
{
    /// <summary>
    /// One flagged case value; the source row travels with it so consumers can reach the whole
    /// case.
    /// </summary>
    public record CaseOutlierItem(string CaseId, string ColumnName, DateTime DateValue, SuperCaseRow CaseRow);

    /// <summary>
    /// One flagged event value, carrying the owning case id and the event's activity and time
    /// alongside the row.
    /// </summary>
    public record EventOutlierItem(string CaseId, string ActivityName, DateTime ActivityTime, string ColumnName, DateTime DateValue, SuperEventRow EventRow);

    public class CalculatorDateOutliersOutput : CalculatorOutputBase
    {
        public List<CaseOutlierItem> CaseOutliers { get; set; } = new List<CaseOutlierItem>();
        public List<EventOutlierItem> EventOutliers { get; set; } = new List<EventOutlierItem>();
    }

    public class CalculatorDateOutliers : CalculatorBase, ICalculator<CalculatorOutputBase>
    {
        public event CalculateProgressChangedEventHandler ProgressEvent;

        public CalculatorOutputBase Calculate(SuperCaseView caseView)
        {
            var output = new CalculatorDateOutliersOutput();

            // Case column outliers
            foreach (var column in caseView.CaseTable.ColumnList.Where(c => c.DataType == TypeEnum.DateTime && c.ColumnType != SuperColumnType.System).ToList())
            {
                // A nameless column throws here, which stops the whole calculation instead of
                // skipping that column.
                ArgumentNullException.ThrowIfNull(column.ColumnName);
                // The as cast turns a missing or non-DateTime value into null, so such cells are
                // dropped before the bounds are computed.
                var dates = caseView.Rows.Select(row => new { row, value = row.GetValue(column.ColumnName!) as DateTime? }).Where(a => a.value.HasValue).Select(a => a.value!.Value).ToList();
                // A column with no date values is skipped, because the percentile step throws on
                // an empty list.
                if (dates.Count > 0)
                {
                    var bounds = DateOutlierHelper.GetDateOutlierBounds(dates);

                    foreach (var row in caseView.Rows)
                    {
                        var value = row.GetValue(column.ColumnName!) as DateTime?;
                        // Both comparisons are strict, so a value equal to a bound is not flagged;
                        // if every date is the same, the bounds collapse onto it and nothing is
                        // flagged.
                        if (value.HasValue && (value.Value < bounds.lower || value.Value > bounds.upper))
                        {
                            output.CaseOutliers.Add(new CaseOutlierItem(row.CaseIdString, column.ColumnName!, value.Value, row));
                        }
                    }
                }
            }

            // Case output table
            var caseTable = new DataTable("CaseDateOutliers");
            // Rows are added by position, so this column order must match the argument order in
            // the Rows.Add call below.
            caseTable.Columns.Add("Case Id", typeof(string));
            caseTable.Columns.Add("Attribute Name", typeof(string));
            caseTable.Columns.Add("Date Value", typeof(DateTime));
            foreach (var item in output.CaseOutliers)
            {
                caseTable.Rows.Add(item.CaseId, item.ColumnName, item.DateValue);
            }

            // Event column outliers
            foreach (var column in caseView.Log.EventTable.ColumnList.Where(c => c.DataType == TypeEnum.DateTime && c.ColumnType != SuperColumnType.System).ToList())
            {
                ArgumentNullException.ThrowIfNull(column.ColumnName);
                // Bounds are computed over every event in the view, so each event is judged
                // against all events rather than only its own case.
                var dates = caseView.GetAllEvents().Select(row => new { row, value = row.GetValue(column.ColumnName!) as DateTime? }).Where(a => a.value.HasValue).Select(a => a.value!.Value).ToList();
                if (dates.Count > 0)
                {
                    var bounds = DateOutlierHelper.GetDateOutlierBounds(dates);
                    foreach (var row in caseView.GetAllEvents())
                    {
                        var value = row.GetValue(column.ColumnName!) as DateTime?;
                        if (value.HasValue && (value.Value < bounds.lower || value.Value > bounds.upper))
                        {
                            // Events with no owning case are left out, because the item needs a
                            // case id.
                            if (row.Case != null)
                            {
                                output.EventOutliers.Add(new EventOutlierItem(row.Case.CaseIdString, row.Activity, row.Time, column.ColumnName!, value.Value, row));
                            }
                        }
                    }
                }
            }

            // Event output table
            var eventTable = new DataTable("EventDateOutliers");
            eventTable.Columns.Add("Case Id", typeof(string));
            eventTable.Columns.Add("ActivityName", typeof(string));
            eventTable.Columns.Add("ActivityTime", typeof(string));
            eventTable.Columns.Add("Attribute Name", typeof(string));
            eventTable.Columns.Add("Date Value", typeof(DateTime));
            foreach (var item in output.EventOutliers)
            {
                eventTable.Rows.Add(item.CaseId, item.ActivityName, item.ActivityTime, item.ColumnName, item.DateValue);
            }

            // Consumers receive the tables in this order: case outliers at index 0, event outliers
            // at index 1.
            output.Tables = new DataTable[] { caseTable, eventTable };

            ProgressEvent?.Invoke(100);

            return output;
        }

        /// <summary>
        /// Every case view is reported as valid.
        /// </summary>
        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            return new CalculatorResult(true);
        }

        public void LoadSettingsFromText(string text)
        {
        }

        public string SaveSettingsToString()
        {
            // The settings string is the JSON form of this calculator instance.
            return ValdetorJson.SerializeObject(this);
        }

        public string? ToEnglish(SuperCaseView caseView)
        {
            return "Find all date outliers in all case and event columns";
        }

        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            // Validation always succeeds and suggests the current serialized settings.
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.Success)
            {
                SuggestedOperatorSettings = SaveSettingsToString()
            };
        }
    }
}
