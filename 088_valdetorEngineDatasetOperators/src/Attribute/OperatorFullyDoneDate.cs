using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.FilterAndCalculator;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using valdetor.SuperLogging;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace valdetor.Engine.DatasetOperators.Attribute
{
    /// <summary>
    /// Enrichment operator that stamps a case with the time its named activity last occurred, but
    /// only once the summed event quantity reaches the expected amount.
    /// </summary>
    public class OperatorFullyDoneDate : IEnrichmentOperator
    {
        public string ExpectedCaseAttributeName { get; set; }

        public string ActivityNameToSum { get; set; }

        public string ActivityAttributeToSum { get; set; }

        public string NewAttributeName { get; set; }

        public string OperatorName
        {
            get
            {
                return GetType().Name;
            }
        }

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            // Each guard returns the log unchanged and without the new column, so
            // IsAlreadyCalculated stays false when a column is missing or non-numeric.
            if (!log.CaseTable.HasColumn(ExpectedCaseAttributeName))
                return log;
            if (!log.EventTable.HasColumn(ActivityAttributeToSum))
                return log;
            if (!log.CaseTable.GetColumn(ExpectedCaseAttributeName).IsNumeric())
                return log;
            if (!log.EventTable.GetColumn(ActivityAttributeToSum).IsNumeric())
                return log;

            log.CaseTable.AddColumnLater(NewAttributeName, TypeEnum.DateTime, false, SuperColumnType.Derived,
                [ExpectedCaseAttributeName, ActivityAttributeToSum], null, NewAttributeName, Types.DisplayFormatEnum.DateAndTime);

            foreach (var row in log.CaseView.Rows)
            {
                var expected = row.GetValue(ExpectedCaseAttributeName);
                if (expected != null)
                {
                    // Only events of the named activity with a non-null value are summed; an empty
                    // set sums to 0, so an expected value of 0 or less is already met.
                    var sum = row.Events.Select(e => new { e, value = e.GetValue(ActivityAttributeToSum) }).Where(c => c.value != null && c.e.Activity == ActivityNameToSum).Select(c => (double)c.value ).Sum();
                    // Example: expected 100 with quantities 40 and 60 gives 100, which is met; 40
                    // and 50 gives 90, which leaves the date unset.
                    if (sum >= expected)
                    {
                        // Uses the last occurrence of the activity, since that is the event that
                        // completes the amount.
                        var time = row.GetFirstOrLastActivityTime(ActivityNameToSum, EventSelectionType.Last);
                        // Cases that fall short, have a null expected value, or lack the activity
                        // keep no value in the new column.
                        if (time != null)
                            row.SetValue(NewAttributeName, time);
                    }

                }
            }
            return log;
        }

        public bool IsAlreadyCalculated(SuperLog log)
        {
            return log.CaseTable.HasColumn(NewAttributeName);
        }


        public void LoadSettingsFromText(string text)
        {
            var operatorData = JsonConvert.DeserializeObject<OperatorFullyDoneDate>(text);
            this.ExpectedCaseAttributeName = operatorData.ExpectedCaseAttributeName;
            this.ActivityNameToSum = operatorData.ActivityNameToSum;
            this.ActivityAttributeToSum = operatorData.ActivityAttributeToSum;
            this.NewAttributeName = operatorData.NewAttributeName;
        }


        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }

    }
}
