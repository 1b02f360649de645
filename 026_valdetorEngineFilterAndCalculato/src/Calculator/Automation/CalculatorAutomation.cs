/*
 * Ranks the activities of a case view by an automation score and returns them as a table.
 * Calculate groups all events by activity and looks up each activity's estimated cost in the log's
 * activity info list. With a cost, the score is cost times event count divided by the view's row
 * count; without one, it is events per row. The scored items are sorted in descending order into
 * the DataTable built by CreateTable. Settings play no part: loading ignores its text and saving
 * returns an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.Model.Super;
using valdetor.Engine.FilterAndCalculator.Calculators;
using System.Data;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Automation
{
    public class CalculatorAutomation : CalculatorBase, ICalculator<CalculatorOutputBase>
    {
        /// <summary>
        /// Raised once, with 100, at the end of a non-empty calculation; the empty-view path
        /// returns without raising it.
        /// </summary>
        public event CalculateProgressChangedEventHandler ProgressEvent;

        public string ToEnglish(SuperCaseView caseView)
        {
            return "show automation opportunities";
        }

        /// <summary>
        /// The settings portion is not supported.
        /// </summary>
        /// <param name="caseView"></param>
        /// <returns></returns>
        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            // Always reports success; the suggested settings are the empty string from
            // SaveSettingsToString.
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.Success)
            {
                SuggestedOperatorSettings = this.SaveSettingsToString()
            };
        }
        /// <summary>
        /// The calculator reads only the cases and events of the view, so any view will do;
        /// a missing view is an error.
        /// </summary>
        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            var result = new CalculatorResult(caseView != null);
            if (caseView == null)
                result.MessageList.Add("No case view to calculate on.");
            return result;
        }

        /// <summary>
        /// Returns the automation score per activity based on the CaseView
        /// </summary>
        /// 
        /// <param name="caseView"></param>
        /// <returns></returns>
        public CalculatorOutputBase Calculate(SuperCaseView caseView)
        {
            var dataTable = CreateTable();
            // An empty view returns the table with all columns and no rows, which also keeps the
            // divisions below from using a zero row count.
            if (caseView.Rows.Count == 0)
            {
                return new CalculatorOutputBase(nameof(CalculatorAutomation), new CalculatorResult(true), dataTable);
            }

            // Count is the number of events per distinct Activity across the whole view.
            var query =
                    from e in caseView.GetAllEvents()
                    group e by e.Activity into grp
                    select new
                    {
                        Activity = grp.Key,
                        Count = grp.Count()
                    };
            var activityCounts = query.ToArray();
            var items = new List<AutomationActivityInfo>();
            
            foreach (var x in activityCounts)
            {
                var p = new AutomationActivityInfo()
                {
                    Activity = x.Activity,
                    EventCount = x.Count,
                    AutomationScore = 0,
                    TotalCost = 0
                };
                items.Add(p);

                // Get the Cost of that activity

                double? costInSeconds = null;
                // A missing info entry and an info without EstimatedCost both leave the cost null,
                // so the activity takes the count-only branch.
                SuperActivityInfo info = caseView.Log.ActivityInfoList.FindInfo(p.Activity);
                if (info != null)
                {
                    if (info.EstimatedCost.HasValue)
                    {
                        costInSeconds = info.EstimatedCost.Value;
                    }
                }                
                
                if (costInSeconds.HasValue)
                {
                    // The score here is based on the cost of the activity per event
                    p.TotalCost = x.Count * costInSeconds.Value;
                    // Equals TotalCost divided by the row count; for example, 10 events at cost 30
                    // over 5 rows give TotalCost 300 and score 60.
                    p.AutomationScore = (costInSeconds.Value * p.EventCount) / caseView.Rows.Count ;
                }
                else
                {
                    // The cast avoids integer division: 3 events over 2 rows score 1.5, not 1.
                    // TotalCost stays 0 here.
                    p.AutomationScore = (double)p.EventCount / caseView.Rows.Count;
                }
            }
            // Highest score first; OrderByDescending is stable, so ties keep their grouping order.
            foreach (var p in items.OrderByDescending(p => p.AutomationScore).ToList())
            {
                var row = dataTable.NewRow();
                row["Activity"] = p.Activity;
                row["EventCount"] = p.EventCount;
                row["AutomationScore"] = p.AutomationScore;
                row["TotalCost"] = p.TotalCost;
                dataTable.Rows.Add(row);
            }

            ProgressEvent?.Invoke(100);

            return new CalculatorOutputBase(nameof(CalculatorAutomation), new CalculatorResult(true), dataTable);
        }

        private DataTable CreateTable()
        {
            var table = new DataTable();

            AddColumn(table, "Activity", typeof(string), "Activity");
            AddColumn(table, "AutomationScore", typeof(double), "Automation Score");
            AddColumn(table, "EventCount", typeof(Int64), "Activity Count");
            AddColumn(table, "TotalCost", typeof(double), "TotalCost");

            return table;
        }

        private static void AddColumn(DataTable dataTable, string columnName, Type type, string displayName)
        {
            // Columns.Add returns the new column so its caption can be set; rows are filled by
            // column name, while the caption is the display text.
            var addColumn = dataTable.Columns.Add(columnName, type);
            addColumn.Caption = displayName;
        }

        /// <summary>
        /// The text is ignored; the calculator has no settings to restore.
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
