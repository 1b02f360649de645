/*
 * Combines the activity-attribute selector with a case filter. For each case that passes
 * ConditionFilter and contains the chosen activity, the attribute value from that activity's first
 * or last event is written to a new calculated case attribute. Execute returns the log unchanged,
 * with no column added, when the event attribute is missing or when the filter throws or returns
 * null. Cases outside the filter or without the activity get no value, and so do matches whose
 * picked value is null. Settings round-trip as JSON, and IsAlreadyCalculated is true once the new
 * column exists.
 */
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.FilterAndCalculator.Filter.Attribute;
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
    public class OperatorSelectSpecificActivityAttributeOnCondition : IEnrichmentOperator
    {
        public OperatorSelectSpecificActivityAttributeOnCondition()
        {
            // Gives a fresh instance a filter object before settings are loaded.
            this.ConditionFilter = new FilterAttribute();
        }

        public string ActivityName { get; set; }

        public FirstOrLastEnum ActivityFirstOrLast { get; set; }

        public string ActivityAttributeName { get; set; }

        public FilterAttribute ConditionFilter { get; set; }

        public string NewAttributeName { get; set; }

        public string OperatorName => this.GetType().Name;

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            // A missing event attribute is not an error here; the operator does nothing.
            if (!log.EventTable.HasColumn(this.ActivityAttributeName))
            {
                return log;
            }

            SuperCaseView view;

            // Exceptions from the filter are caught and handled the same as a null view.
            try
            {
                view = this.ConditionFilter.Filter(log.CaseView);
                if (view == null)
                {
                    return log;
                }
            }
            catch
            {
                return log;
            }

            // Only cases in the filtered view that contain ActivityName at least once are visited.
            var cases = view.Rows.Where(c => (c.Events.Where(p => (p.Activity == this.ActivityName)).Any()));

            var selectedColumn = log.EventTable.GetColumn(this.ActivityAttributeName);

            // The column is registered even when no case qualifies, so it can exist with no values
            // set.
            log.CaseTable.AddColumnLater(this.NewAttributeName, selectedColumn.DataType, false, SuperColumnType.Calculated, new string[] { this.ActivityAttributeName }, new string[] { this.ActivityName }, this.NewAttributeName, selectedColumn.DisplayFormat);

            foreach (var caseRow in cases)
            {
                object activityValue = null;

                // Any value other than First selects the last matching event.
                if (this.ActivityFirstOrLast == FirstOrLastEnum.First)
                {
                    activityValue = caseRow.GetEventValueAsCaseValue(this.ActivityAttributeName, this.ActivityName, EventSelectionType.First);
                }
                else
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
            // These settings are read through OperatorSelectSpecificActivityAttributeOnCondition, so
            // ConditionFilter is loaded from text along with the other settings.
            var operatorSettings = JsonConvert.DeserializeObject<OperatorSelectSpecificActivityAttributeOnCondition>(text);

            this.ActivityAttributeName = operatorSettings.ActivityAttributeName;
            this.ActivityFirstOrLast = operatorSettings.ActivityFirstOrLast;
            this.ActivityName = operatorSettings.ActivityName;
            this.ConditionFilter = operatorSettings.ConditionFilter;

            this.NewAttributeName = operatorSettings.NewAttributeName;
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
