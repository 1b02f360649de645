/*
 * Adds an event attribute holding the idle gap between each event's timestamp and the end time of
 * the event before it in the same case. For each case in the case view, it walks the event array
 * in order and carries the previous row forward. The end time is read from the column named by
 * ActivityAttributeEndTimeName.
 */
using valdetor.Engine.Enrichment;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using Newtonsoft.Json;
using System;

namespace valdetor.Engine.DatasetOperators.Attribute
{
    public class OperatorIdleTimeBetweenActivities : IEnrichmentOperator
    {
        public String ActivityAttributeEndTimeName { get; set; }
        public String NewAttributeName { get; set; }

        #region IEnrichmentOperator

        public String OperatorName
        {
            get
            {
                return GetType().Name;
            }
        }

        public SuperLog Execute(Model.Super.SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            log.EventTable.AddColumnLater(NewAttributeName,
                                    TypeEnum.TimeSpan,
                                    false,
                                    SuperColumnType.Data,
                                    new string[] { "ActivityTime" },
                                    null,
                                    NewAttributeName,
                                    DisplayFormatEnum.TimeSpan);

            foreach (var caseRow in log.CaseView.Rows)
            {
                // Index 0 is read without checking EventCount, so each case is expected to have at
                // least one event.
                var eventRows = caseRow.GetEventArray();
                int events = caseRow.EventCount;
                //set the first value to 0
                eventRows[0].SetValue(NewAttributeName, TimeSpan.Zero);

                var previousRow = eventRows[0];
                // On the first pass, previousRow is the first event itself, so its value becomes
                // its own Time minus its own end time, clamped as below. This replaces the zero
                // written above.
                for (int i = 0; i < events; i++)
                {
                    var eventRow = eventRows[i];
                    // The as-cast yields null when the end time is missing or is not a DateTime,
                    // and that event then gets a null gap.
                    var previousEnd = previousRow.GetValue(ActivityAttributeEndTimeName) as DateTime?;
                    if (previousEnd != null)
                    {
                        var difference = eventRow.Time - previousEnd;
                        // Overlaps are clamped to zero: with a previous end of 10:00, a start of
                        // 10:15 gives 15 minutes and a start of 09:50 gives zero.
                        if (difference > TimeSpan.Zero)
                        {
                            eventRow.SetValue(NewAttributeName, difference);
                        }
                        else
                        {
                            eventRow.SetValue(NewAttributeName, TimeSpan.Zero);
                        }
                    }
                    else
                    {
                        eventRow.SetValue(NewAttributeName, null);
                    }

                    // This becomes event i, so the next iteration measures from this event's end.
                    previousRow = caseRow.GetEventArray()[i];
                }
            }

            return log;
        }

        public Boolean IsAlreadyCalculated(SuperLog log)
        {
            return log.EventTable.HasColumn(NewAttributeName);
        }

        public void LoadSettingsFromText(string text)
        {
            var operators = JsonConvert.DeserializeObject<OperatorIdleTimeBetweenActivities>(text);
            ActivityAttributeEndTimeName = operators.ActivityAttributeEndTimeName;
            NewAttributeName = operators.NewAttributeName;
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }

        #endregion
    }
}
