/*
 * For each case, events are walked in order while the latest value of CopyActivityAttribute seen
 * on any CopyActivities event is kept. That value is written into NewEventAttributeName on each
 * ActivityName event. The settings round-trip through JSON.
 */
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace valdetor.Engine.Enrichment
{
    public class OperatorActivityCopyLatestEventValue : IEnrichmentOperator
    {
        public string ActivityName { get; set; }

        public string NewEventAttributeName { get; set; }

        public string[] CopyActivities { get; set; }

        public string CopyActivityAttribute { get; set; }

        [JsonIgnore]
        public string OperatorName => GetType().Name;

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            if (ActivityName == null)
                throw new System.ArgumentNullException(nameof(ActivityName));
            if (NewEventAttributeName == null)
                throw new System.ArgumentNullException(nameof(NewEventAttributeName));
            if (CopyActivities == null || CopyActivities.Length == 0)
                throw new System.ArgumentNullException(nameof(CopyActivities));

            // The target column is created once, typed like the source column; a missing source
            // column throws here. CopyActivityAttribute is not checked above.
            if (!log.HasColumn(NewEventAttributeName))
            {
                SuperColumn column = log.GetColumn(CopyActivityAttribute);
                System.ArgumentNullException.ThrowIfNull(column);
                log.EventTable.AddColumnLater(NewEventAttributeName, column.DataType, false, SuperColumnType.Derived, new string[] { NewEventAttributeName }, new string[] { ActivityName }, NewEventAttributeName, Types.DisplayFormatEnum.Text);
            }

            foreach (var caseRow in log.CaseView.Rows)
            {
                // Reset per case so a value never carries over into the next case.
                dynamic value = null;
                foreach (var eventRow in caseRow.Events)
                {
                    // The copy check runs before the target check, so an event that is both kind
                    // receives its own value. With CopyActivities ["Approve"] and ActivityName
                    // "Pay", the sequence Approve(5), Pay, Approve(7), Pay gives the Pays 5 and 7.
                    if (CopyActivities.Contains(eventRow.Activity))
                    {
                        value = eventRow.GetValue(CopyActivityAttribute);
                    }
                    if (eventRow.Activity == ActivityName)
                    {
                        // A Pay before any Approve, or after an Approve whose value is null, is
                        // left untouched.
                        if (value != null)
                            eventRow.SetValue(NewEventAttributeName, value);
                    }
                }
            }
            return log;
        }

        /// <summary>
        /// Always reports not calculated, so the operator reruns every time.
        /// </summary>
        public bool IsAlreadyCalculated(SuperLog log) => false;

        public void LoadSettingsFromText(string text)
        {
            // Properties are copied only when deserialization yields an object; null leaves
            // current settings.
            var enrichmentOperator = JsonConvert.DeserializeObject<OperatorActivityCopyLatestEventValue>(text);
            if (enrichmentOperator != null)
            {
                ActivityName = enrichmentOperator.ActivityName;
                NewEventAttributeName = enrichmentOperator.NewEventAttributeName;
                CopyActivities = enrichmentOperator.CopyActivities;
                CopyActivityAttribute = enrichmentOperator.CopyActivityAttribute;
            }
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
