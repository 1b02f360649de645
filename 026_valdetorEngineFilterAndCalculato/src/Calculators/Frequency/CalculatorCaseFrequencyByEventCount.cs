/*
 * Counts how many rows of a case view share each event count and returns the result as a
 * DataTable. Each row holds the count value, the number of case rows with it, and that number as a
 * fraction of all rows. Rows are ordered from most to least frequent. After the table is filled, a
 * single progress value of 100 is raised, and any exception a handler throws is logged rather than
 * passed on. The table is wrapped in an output named after the runtime class.
 */
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.Model.Super;
using valdetor.SuperLogging;
using System.Data;
using System.Linq;

namespace valdetor.Engine.FilterAndCalculator.Calculators.Frequency
{
    public class CalculatorCaseFrequencyByEventCount : CalculatorBase, ICalculator<CalculatorOutputBase>
    {
        #region Events
        public event CalculateProgressChangedEventHandler ProgressEvent;
        #endregion

        /// <summary>
        /// Default constructor.  Uses default options.
        /// </summary>
        public CalculatorCaseFrequencyByEventCount()
        {

        }

        #region Implementation of ICalculator
        public CalculatorResult IsCaseViewValid(valdetor.Engine.Model.Super.SuperCaseView caseView)
        {
            return new CalculatorResult(BlockResultTypeEnum.Success);
        }
        public string ToEnglish(SuperCaseView caseView)
        {
            return null;
        }
        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }

        public CalculatorOutputBase Calculate(valdetor.Engine.Model.Super.SuperCaseView caseView)
        {
            // The grouping is deferred, so it runs again each time it is enumerated: once for the
            // Sum and once for the ordered loop.
            var dictionary = caseView.Rows.GroupBy(c => c.EventCount).Select(grp => new { Value = grp.Key, Count = grp.Count() });

            var log = caseView.CaseTable.Log;

            var table = new DataTable();
            table.Columns.Add("Value", typeof(int));
            table.Columns.Add("Count", typeof(long));
            table.Columns.Add("Percent", typeof(double));

            // This equals the number of case rows. With no rows the loop body never runs, so the
            // division below cannot see a zero total.
            var totalCount = dictionary.Sum(p => p.Count);

            var orderedCounts = from c in dictionary orderby c.Count descending select c;

            foreach (var item in orderedCounts)
            {
                var row = table.NewRow();
                row["Value"] = item.Value;
                row["Count"] = item.Count;
                // Stored as a fraction from 0 to 1, not multiplied by 100; for example, 3 rows out
                // of 12 gives 0.25.
                row["Percent"] = (double)item.Count / (double)totalCount;

                table.Rows.Add(row);
            }

            try
            {
                // A failing subscriber is caught and logged here so it cannot abort a calculation
                // whose table is already built.
                ProgressEvent?.Invoke(100);
            }
            catch (System.Exception ex)
            {
                Log.Error(ex, ex.Message ?? "");
            }
            
            CalculatorOutputBase output = new CalculatorOutputBase(this.GetType().Name ?? "", null, table);
            return output;
        }

        public string SaveSettingsToString()
        {
            return string.Empty;
        }
        public void LoadSettingsFromText(string text)
        {
        }
        #endregion
    }
}
