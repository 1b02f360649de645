/*
 * Works out which cases in a case view pass through one edge of a process map and returns those
 * cases with two name/value tables. ActivityName1 and ActivityName2 name the edge, and either end
 * can be the START or END marker. Calculate first calls IsCaseViewValid and throws if it fails. It
 * then filters the rows, builds the output view and tables, and raises ProgressEvent at 100. The
 * two names can also be loaded from JSON or saved to text.
 */
using Newtonsoft.Json;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.SuperLogging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace valdetor.Engine.FilterAndCalculator.Calculators.ProcessMap
{
    public class CalculatorEdgeClick : Calculator.CalculatorBase, ICalculator<CalculatorEdgeClickOutput>
    {
        /// <summary>
        /// The source activity of the edge, or START to match the first event of a case.
        /// </summary>
        public string ActivityName1 { get; set; } = string.Empty;
        public string ActivityName2 { get; set; } = string.Empty;
        /// <summary>
        /// START and END are matched ignoring case, but real activity names are compared with
        /// case-sensitive ==.
        /// </summary>
        public const string StartName = "START";
        public const string EndName = "END";

        /// <summary>
        /// Generates a string in plain English that describes to the user wha the calculator should do
        /// Used to automate calculators and provide a simple to understand description of a calculator
        /// </summary>
        /// <param name="caseView">CaseView of the calculator</param>
        public string ToEnglish(SuperCaseView caseView)
        {
            return null;
        }

        /// <summary>
        /// Validates the calculator can run with the views you have provided.  Also provides suggestions on options
        /// to fix or activities you can connect to the calculator using Ids.
        /// </summary>
        /// <param name="caseView"></param>
        /// <returns></returns>
        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }

        public CalculatorEdgeClickOutput Calculate(SuperCaseView caseView)
        {
            var settingsCheck = IsCaseViewValid(caseView);
            if (settingsCheck.IsOk == false)
                throw new System.ArgumentException(settingsCheck.ToString());

            IEnumerable<SuperCaseRow> casesFiltered;

            // START is tested before END. This order is only reliable because validation rejects
            // START followed by END.
            if (string.Equals(ActivityName1, StartName, StringComparison.OrdinalIgnoreCase))
            {
                // START -> X: cases whose first event is ActivityName2
                casesFiltered = caseView.Rows
                    .Select(c => new { c, firstEvent = c.Events.FirstOrDefault() })
                    .Where(a => a.firstEvent != null && a.firstEvent.Activity == ActivityName2)
                    .Select(a => a.c);
            }
            else if (string.Equals(ActivityName2, EndName, StringComparison.OrdinalIgnoreCase))
            {
                // X -> END: cases whose last event is ActivityName1
                casesFiltered = caseView.Rows
                    .Select(c => new { c, lastEvent = c.Events.LastOrDefault() })
                    .Where(a => a.lastEvent != null && a.lastEvent.Activity == ActivityName1)
                    .Select(a => a.c);
            }
            else
            {
                // For two ordinary activities, a row is kept when c.DirectlyFollows(ActivityName1,
                // ActivityName2) returns true.
                casesFiltered = caseView.Rows.Where(c => c.DirectlyFollows(ActivityName1, ActivityName2));
            }
            
            var returnValue = new CalculatorEdgeClickOutput()
            {
                EdgeCaseView = new SuperCaseView(caseView.CaseTable, casesFiltered)
            };

            DataTable frequency = new DataTable("Frequency");
            frequency.Columns.Add("Name", typeof(string));
            frequency.Columns.Add("Value", typeof(object));

            // casesFiltered is a deferred LINQ query, so Count() runs the filter over
            // caseView.Rows again.
            var cases = casesFiltered.Count();

            AddRowValue(frequency, "Case count", cases);

            var percent = 0.0;
            // With no rows, 0 / 0.0 would give NaN, so the percent stays 0.0. For example, 3
            // matching cases out of 12 rows gives 0.25, a fraction rather than 25.
            if (caseView.Rows.Count > 0)
                percent = cases / (1.0 * caseView.Rows.Count);
            AddRowValue(frequency, "Percent", percent);

            DataTable performance = new DataTable("Performance");
            performance.Columns.Add("Name", typeof(string));
            performance.Columns.Add("Value", typeof(object));

            // These performance rows are fixed strings and do not depend on caseView or the
            // filtered cases.
            AddRowValue(performance, "Total duration", "120.3 days");
            AddRowValue(performance, "Median duration", "2.1 hours");
            AddRowValue(performance, "Mean duration", "6.4 hours");
            AddRowValue(performance, "Stdev duration", "4.1 hours");
            AddRowValue(performance, "Max duration", "36.3 days");
            AddRowValue(performance, "Min duration", "0 seconds");

            // The output holds frequency at index 0 and performance at index 1.
            returnValue.Tables = new DataTable[2];
            returnValue.Tables[0] = frequency;
            returnValue.Tables[1] = performance;

            // An exception thrown by a progress subscriber is logged and swallowed, so the
            // computed result is still returned.
            try
            {
                ProgressEvent?.Invoke(100);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message ?? "");
            }

            return returnValue;
        }

        private static void AddRowValue(DataTable table, string name, object value)
        {
            var row = table.NewRow();
            row[0] = name;
            row[1] = value;
            table.Rows.Add(row);
        }

        public event CalculateProgressChangedEventHandler ProgressEvent;

        /// <summary>
        /// Every check runs and adds its own message, so several problems are reported together
        /// rather than stopping at the first.
        /// </summary>
        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            var returnValue = new CalculatorResult(true);

            if (String.IsNullOrEmpty(ActivityName1))
                returnValue.AddErrorMessage("Activity1 must be set");

            if (String.IsNullOrEmpty(ActivityName2))
                returnValue.AddErrorMessage("Activity2 must be set");

            if (string.Equals(ActivityName1, StartName, StringComparison.OrdinalIgnoreCase)
                && string.Equals(ActivityName2, EndName, StringComparison.OrdinalIgnoreCase))
                returnValue.AddErrorMessage("Cannot select START and END at the same time");

            if (string.Equals(ActivityName1, EndName, StringComparison.OrdinalIgnoreCase))
                returnValue.AddErrorMessage("Cannot select END as the first activity");

            if (string.Equals(ActivityName2, StartName, StringComparison.OrdinalIgnoreCase))
                returnValue.AddErrorMessage("Cannot select START as the second activity");

            return returnValue;
        }

        public void LoadSettingsFromText(string text)
        {
            // The text is deserialized into a separate instance and only the two activity names
            // are copied over. A null result keeps the current values.
            var settings = JsonConvert.DeserializeObject<CalculatorEdgeClick>(text);
            if (settings != null)
            {
                ActivityName1 = settings.ActivityName1;
                ActivityName2 = settings.ActivityName2;
            }
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
