/*
 * Adds a boolean case attribute telling whether the summed numeric values of one activity's events
 * reach a numeric target held on the case. Execute first checks that both source columns exist and
 * are numeric, and returns the log unchanged if not. It then registers the new column and fills it
 * per case, leaving cases whose target is null without a value. The four settings round-trip
 * through JSON, and IsAlreadyCalculated looks for the new column on the case table.
 */
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace valdetor.Engine.DatasetOperators.Attribute
{
    public class OperatorTrueIfFullyDone : IEnrichmentOperator
    {
        public string OperatorName { get { return GetType().Name; } }

        public string ExpectedCaseAttributeName { get; set; }
        public string ActivityNameToSum { get; set; }
        public string ActivityAttributeToSum { get; set; }
        public string NewAttributeName { get; set; }

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            // Any missing or non-numeric source column ends the run before the new column is
            // registered, so IsAlreadyCalculated still reports false afterwards.
            if (log.CaseTable.HasColumn(ExpectedCaseAttributeName) == false)
            {
                return log;
            }
            if (log.EventTable.HasColumn(ActivityAttributeToSum) == false)
            {
                return log;
            }
            if (log.CaseTable.GetColumn(ExpectedCaseAttributeName).IsNumeric() == false)
            {
                return log;
            }

            if (log.EventTable.GetColumn(ActivityAttributeToSum).IsNumeric() == false)
            {
                return log;
            }
            log.CaseTable.AddColumnLater(NewAttributeName, TypeEnum.Boolean, false, SuperColumnType.Derived, new string[] { ExpectedCaseAttributeName, ActivityAttributeToSum }, null, NewAttributeName, DisplayFormatEnum.Unknown);

            foreach (var caseRow in log.CaseView.Rows)
            {
                var expectedSum = caseRow.GetValue(ExpectedCaseAttributeName);

                if (expectedSum != null)
                {
                    // Only events of the configured activity with a non-null value count. The
                    // query is lazy, so Any and Sum each enumerate the case's events again.
                    var lineValues = caseRow.Events
                        .Select(e => new { e, value = e.GetValue(ActivityAttributeToSum) })
                        .Where(c => c.value != null && c.e.Activity == ActivityNameToSum)
                        .Select(c => (double)c.value);

                    bool isDone = false;

                    // A case with no matching values stays false whatever its target.
                    if ((lineValues.Any()))
                    {
                        // A positive target is met by reaching or exceeding it: target 100 with
                        // values 60 and 50 sums to 110, giving true. A zero or negative target is
                        // met by falling to or below it: target -50 with -30 and -25 sums to -55,
                        // giving true.
                        if (expectedSum > 0)
                        {
                            if (lineValues.Sum() >= expectedSum)
                            {
                                isDone = true;
                            }
                        }
                        else
                        {
                            if (lineValues.Sum() <= expectedSum)
                            {
                                isDone = true;
                            }
                        }
                    }

                    caseRow.SetValue(NewAttributeName, isDone);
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
            var loaded = JsonConvert.DeserializeObject<OperatorTrueIfFullyDone>(text);

            ExpectedCaseAttributeName = loaded.ExpectedCaseAttributeName;
            ActivityNameToSum = loaded.ActivityNameToSum;
            ActivityAttributeToSum = loaded.ActivityAttributeToSum;
            NewAttributeName = loaded.NewAttributeName;
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
