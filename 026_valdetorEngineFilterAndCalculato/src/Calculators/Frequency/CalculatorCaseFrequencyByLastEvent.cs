/*
 * Builds a frequency table of cases. Each case is keyed by the value that the configured event
 * column holds in its final event, and rows are sorted by descending count with each count's share
 * of all counted cases. Calculate checks its inputs, groups the cases with a LINQ query, fills a
 * three-column DataTable and then reports completion through ProgressEvent. EventColumnName is the
 * only setting, and SaveSettingsToString and LoadSettingsFromText round-trip it as JSON.
 * GetValidEventColumns lists the non-hidden Double and String event columns a caller can choose
 * from.
 */
using System;
using System.Data;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.Helpers;
using valdetor.SuperLogging;
using Newtonsoft.Json;
using model = valdetor.Engine.Model;

namespace valdetor.Engine.FilterAndCalculator.Calculators.Frequency
{
    /// <summary>
    /// Calculates a frequency distribution of cases based on the value of the given event column
    /// in the last event of each case. Returns a DataTable with columns: Value, Count, Percent.
    /// </summary>
    public class CalculatorCaseFrequencyByLastEvent : CalculatorBase, ICalculator<CalculatorOutputBase>
    {
        /// <summary>
        /// Name of the event column to evaluate in each case's last event.
        /// </summary>
        public string EventColumnName { get; set; }

        /// <summary>
        /// Use this when the column is known up front. The parameterless constructor leaves
        /// EventColumnName null, so Calculate throws until the name is set or loaded from settings.
        /// </summary>
        public CalculatorCaseFrequencyByLastEvent(string eventColumnName)
        {
            EventColumnName = eventColumnName;
        }

        public CalculatorCaseFrequencyByLastEvent()
        {
        }

        public event CalculateProgressChangedEventHandler ProgressEvent;

		/// <summary>
		/// Accepts every case view. The real checks happen in Calculate, which throws on a null
		/// view, a missing CaseTable or an unset column name.
		/// </summary>
		public CalculatorResult IsCaseViewValid(model.Super.SuperCaseView caseView)
		{
			return new CalculatorResult(BlockResultTypeEnum.Success);
		}

        public string ToEnglish(model.Super.SuperCaseView caseView)
		{
			return null;
		}

        public ValidationAndSuggestionReturn ValidateAndSuggest(model.Super.SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }

        /// <summary>
        /// Checks run in order: null view, then missing CaseTable, then a null or empty column
        /// name. Each one throws its own InvalidOperationException message.
        /// </summary>
        public CalculatorOutputBase Calculate(model.Super.SuperCaseView caseView)
        {
            if (caseView == null)
            {
                throw new InvalidOperationException(
                    "CalculatorCaseFrequencyByLastEvent cannot run: case view is null. " +
                    "Verify that the parent block executed successfully and emitted a populated case view.");
            }
            if (caseView.CaseTable == null)
            {
                throw new InvalidOperationException(
                    "CalculatorCaseFrequencyByLastEvent cannot run: case view has no CaseTable. " +
                    "The parent block emitted an incomplete case view - re-run the parent block and verify it produced data.");
            }
            if (string.IsNullOrEmpty(EventColumnName))
            {
                throw new InvalidOperationException(
                    "CalculatorCaseFrequencyByLastEvent cannot run: EventColumnName is not configured. " +
                    "Set EventColumnName to the activity column you want to group by.");
            }

            // Cases whose event array is null or empty are dropped before grouping, because Last()
            // needs at least one event. Cases whose last events hold the same value share a group.
            // The query is deferred, so Sum and OrderByDescending below each re-run it over
            // caseView.Rows.
            var frequency = from c in caseView.Rows
                            where c.Events != null && c.Events.Length > 0
                            group c by c.Events.Last().GetValue(EventColumnName)
                                into grp
                                select new { Value = grp.Key, Count = grp.Count() };

            var processMap = caseView.CaseTable.Log;

            var workDataTable = new DataTable("CaseFrequencyByLastEvent");
            workDataTable.Columns.Add("Value", typeof(object));
            workDataTable.Columns.Add("Count", typeof(long));
            workDataTable.Columns.Add("Percent", typeof(double));

            // Only counted cases are totalled, so skipped cases without events don't dilute the
            // shares. When no case qualifies, the loop below never runs and no division happens.
            var totalCount = frequency.Sum(p => p.Count);

            foreach (var item in frequency.OrderByDescending(p => p.Count))
            {
                var row = workDataTable.NewRow();
                // A null grouped value is written as DBNull, so cases with no value in the column
                // still get a row of their own.
                row["Value"] = item.Value != null ? item.Value : DBNull.Value;
                row["Count"] = item.Count;
                // Stored as a fraction rather than a percentage: 3 of 12 counted cases gives 0.25.
                row["Percent"] = (double)item.Count / totalCount;
                workDataTable.Rows.Add(row);
            }

            // Progress is reported once, at 100, after the table is full. An exception thrown by a
            // subscriber is logged and swallowed, so the table is still returned.
            try { ProgressEvent?.Invoke(100); } catch (Exception error) { Log.Error(error, error.Message ?? ""); }

            return new CalculatorOutputBase(this.GetType().Name ?? "", null, workDataTable);
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }

        public void LoadSettingsFromText(string text)
        {
            // Only EventColumnName is copied from the deserialized instance. If the text
            // deserializes to null, the current value stays.
            var result = JsonConvert.DeserializeObject<CalculatorCaseFrequencyByLastEvent>(text);
            if (result != null)
            {
                EventColumnName = result.EventColumnName;
            }
        }

        /// <summary>
        /// Gets the list of event table columns that this calculator can use. Accepts string
        /// (Text) and integer (Number) columns that are not hidden; excludes date, time,
        /// boolean, and list types.
        /// </summary>
        /// <param name="caseView">The case view whose event table columns to inspect.</param>
        /// <returns>The candidate event column names.</returns>
        public static string[] GetValidEventColumns(model.Super.SuperCaseView caseView)
        {
            // Unlike Calculate, this method throws ArgumentNullException naming the missing part.
            if (caseView == null)
            {
                throw new ArgumentNullException("caseView");
            }
            if (caseView.CaseTable == null)
            {
                throw new ArgumentNullException("caseView.CaseTable", "caseView.CaseTable is null");
            }
            // Keeps columns whose type is Double or String and that are not hidden, in ColumnList
            // order.
            return caseView.CaseTable.Log.EventTable.ColumnList
                .Where(column => (column.DataType == model.TypeEnum.Double || column.DataType == model.TypeEnum.String)
                                 && !column.Hidden)
                .Select(column => column.ColumnName)
                .ToArray();
        }

    }
}
