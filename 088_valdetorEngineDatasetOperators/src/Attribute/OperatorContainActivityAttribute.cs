/*
 * Adds a string case attribute flagging whether a case contains a given activity. For each case,
 * it asks GetFirstOrLastActivity for the first event matching ActivityAttributeName and
 * ActivityAttributeValue. It writes TrueValue if one is found, otherwise FalseValue. Execute first
 * checks that the event attribute exists, then registers the case column before filling it, so
 * every case row receives one of the two strings.
 */
using System;
using System.Linq;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using Newtonsoft.Json;
using valdetor.Engine.Types;

namespace valdetor.Engine.DatasetOperators.Attribute
{
    public class OperatorContainActivityAttribute : IEnrichmentOperator
    {
        public string ActivityAttributeName { get; set; }

        public string ActivityAttributeValue { get; set; }

        public string NewAttributeName { get; set; }

        public string TrueValue { get; set; }

        public string FalseValue { get; set; }

        public string OperatorName => GetType().Name;

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            // Only the event table is searched, so a case-level column with this name still fails
            // the check below and throws.
            var attribute = log.EventTable.ColumnList.Where(p => p.ColumnName == this.ActivityAttributeName).FirstOrDefault();
            if (attribute == null)
            {
                throw new ArgumentException(this.ActivityAttributeName + " is no a valid Activity attribute");
            }

            var newColumn = log.CaseTable.AddColumnLater(NewAttributeName, TypeEnum.String, false, SuperColumnType.Calculated, new[] { ActivityAttributeName }, null, NewAttributeName, DisplayFormatEnum.Text);

            foreach (var caseRow in log.CaseView.Rows)
            {
                // Only found versus not found matters here, so asking for the first match gives
                // the same flag as asking for the last.
                var eventActivity = caseRow.GetFirstOrLastActivity(this.ActivityAttributeName, this.ActivityAttributeValue, EventSelectionType.First);

                if (eventActivity != null)
                {
                    caseRow.SetValue(NewAttributeName, this.TrueValue);
                }
                else
                {
                    caseRow.SetValue(NewAttributeName, this.FalseValue);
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
            // Settings are copied from a deserialized instance; any of the five missing in the
            // JSON become null on this one.
            var operatorData = JsonConvert.DeserializeObject<OperatorContainActivityAttribute>(text);
            this.ActivityAttributeName = operatorData!.ActivityAttributeName;
            this.ActivityAttributeValue = operatorData.ActivityAttributeValue;
            this.TrueValue = operatorData.TrueValue;
            this.FalseValue = operatorData.FalseValue;
            this.NewAttributeName = operatorData.NewAttributeName;
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
