/*
 * Lifts one event attribute up to the case level. For each case containing a chosen activity, the
 * attribute value of that activity's first or last event becomes a new calculated case attribute.
 * Execute finds the qualifying cases, checks that the event attribute exists, registers the new
 * case column with the event column's type and format, then fills it. Cases without the activity,
 * and cases where the picked value is null, get no value written. Settings round-trip as JSON, and
 * IsAlreadyCalculated is true once the new column exists.
 */
using valdetor.Engine.EnrichmentAPI;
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
    public class OperatorSelectSpecificActivityAttribute : IEnrichmentOperator
    {
        public string ActivityName { get; set; }

        public FirstOrLastEnum ActivityFirstOrLast { get; set; }

        public string ActivityAttributeName { get; set; }

        public string NewAttributeName { get; set; }

        public string OperatorName => this.GetType().Name;

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            // Deferred query over the case view: a case qualifies when any of its events has an
            // Activity exactly equal to ActivityName.
            var cases = log.CaseView.Rows.Where(c => (c.Events.Where(p => (p.Activity == this.ActivityName)).Any()));

            var selectedColumn = log.EventTable.ColumnList.Where (p => (p.ColumnName == this.ActivityAttributeName)).FirstOrDefault();
            if (selectedColumn == null)
            {
                // Unlike the conditional variants, an unknown event attribute throws here instead
                // of returning the log.
                throw new ArgumentException(this.ActivityAttributeName + " is no a valid Activity attribute");
            }

            // Both the source attribute and the activity name are recorded as inputs of the new
            // column.
            log.CaseTable.AddColumnLater(this.NewAttributeName, selectedColumn.DataType, false, SuperColumnType.Calculated, new string[] { this.ActivityAttributeName }, new string[] { this.ActivityName }, this.NewAttributeName, selectedColumn.DisplayFormat);

            foreach (var caseRow in cases)
            {
                object activityValue;

                // Any value other than First, including Last, selects the last matching event.
                if (this.ActivityFirstOrLast == FirstOrLastEnum.First)
                {
                    activityValue = caseRow.GetEventValueAsCaseValue(this.ActivityAttributeName, this.ActivityName, EventSelectionType.First);
                } else
                {
                    activityValue = caseRow.GetEventValueAsCaseValue(this.ActivityAttributeName, this.ActivityName, EventSelectionType.Last);
                }
                
                if (activityValue != null)
                {
                    caseRow.SetValue(this.NewAttributeName, (dynamic)activityValue);
                }
            }

            return log;
        }

        public bool IsAlreadyCalculated(SuperLog log)
        {
            return log.CaseTable.HasColumn(this.NewAttributeName);
        }

        public void LoadSettingsFromText(string text)
        {
            var operatorSettings = JsonConvert.DeserializeObject<OperatorSelectSpecificActivityAttribute>(text);

            this.ActivityAttributeName = operatorSettings.ActivityAttributeName;
            this.ActivityFirstOrLast = operatorSettings.ActivityFirstOrLast;
            this.ActivityName = operatorSettings.ActivityName;

            this.NewAttributeName = operatorSettings.NewAttributeName;
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
