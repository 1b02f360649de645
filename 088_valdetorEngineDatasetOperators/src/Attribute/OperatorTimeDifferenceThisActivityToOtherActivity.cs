/*
 * Writes, on selected events, the time from a chosen occurrence of another activity in the same
 * case to a date attribute on each such event. For each case, Execute selects the source events
 * and gets the reference time from GetFirstOrLastActivityTime. For each source event it then
 * subtracts that reference from the event's attribute, using the midnight date-only rule. TimeSpan
 * results are stored directly, while other units go through GetTimeValueByType and are stored as
 * float. The output column is on the event table, which IsAlreadyCalculated checks.
 */
using Microsoft.CSharp;
using Newtonsoft.Json;
using System;
using System.Dynamic;
using System.Linq;
using valdetor.Engine.Enrichment;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.Engine.Types;

namespace valdetor.Engine.DatasetOperators.Attribute
{
    /// <summary>
    ///Calculates the time between an activity with a specific date and time attribute and another activity with that
    ///same time attribute and returns the difference in the units that you specify.
    /// </summary>
    public class OperatorTimeDifferenceThisActivityToOtherActivity : IEnrichmentOperator
    {
        public string ThisActivityAttributeName { get; set; }

        /// <summary>
        /// Null or empty selects every event whose activity is not ActivityNameOther; otherwise
        /// only events with exactly this activity name are selected.
        /// </summary>
        public string ThisActivityName { get; set; }

        public string ActivityOtherAttributeName { get; set; }

        public string ActivityNameOther { get; set; }

        /// <summary>
        /// Chooses which occurrence of ActivityNameOther gives the reference time.
        /// </summary>
        public EventSelectionType ActivityOtherType { get; set; }
        public TimeSpanDurationTypeEnum DurationType { get; set; } = TimeSpanDurationTypeEnum.Day;

        public string NewAttributeName { get; set; }

        public string OperatorName => GetType().Name;

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            if (DurationType == TimeSpanDurationTypeEnum.TimeSpan)
            {
                // The column type follows the value written: TimeSpan, or Single for the float
                // results.
                log.EventTable.AddColumnLater(NewAttributeName, TypeEnum.TimeSpan, false, SuperColumnType.Calculated, null,
                    null, NewAttributeName, DisplayFormatEnum.TimeSpan);
            }
            else
            {
                log.EventTable.AddColumnLater(NewAttributeName, TypeEnum.Single, false, SuperColumnType.Calculated, null,
                    null, NewAttributeName, DisplayFormatEnum.Number);
            }

            foreach (var row in log.CaseView.Rows)
            {
                SuperEventRow[] activitiesFrom;

                if (string.IsNullOrEmpty(ThisActivityName))
                {
                    activitiesFrom = row.Events.Where(e => e.Activity != this.ActivityNameOther).ToArray();
                }
                else
                {
                    activitiesFrom = row.Events.Where(e => e.Activity == this.ThisActivityName).ToArray();
                }

                // Reference time, read once per case and shared by all of that case's source
                // events.
                DateTime? dateTo = row.GetFirstOrLastActivityTime(ActivityNameOther, ActivityOtherType);

                // If the other activity has no time in this case, none of the case's events get a
                // value written here.
                if (dateTo.HasValue)
                {
                    foreach (var eventRow in activitiesFrom)
                    {
                        // The as-cast turns a missing or non-DateTime attribute into null, which
                        // writes null for that event.
                        var value2 = eventRow.GetValue(ThisActivityAttributeName) as DateTime?;

                        if (value2.HasValue)
                        {
                            // The reference is the first operand, so the result is event time
                            // minus reference time, positive when the event is later. Example:
                            // reference 08:00 and event 20:00 the same day give 12 hours. A
                            // reference at 00:00 and an event at 20:00 the same day give zero,
                            // because the midnight makes the comparison date-only.
                            var first = dateTo.Value;
                            var second = value2.Value;

                            TimeSpan difference;

                            if (first.TimeOfDay == TimeSpan.Zero || second.TimeOfDay == TimeSpan.Zero)
                            {
                                difference = second.Date - first.Date;
                            }
                            else
                            {
                                difference = (second - first);
                            }

                            if (DurationType == TimeSpanDurationTypeEnum.TimeSpan)
                            {
                                eventRow.SetValue(NewAttributeName, (object) difference);
                            }
                            else
                            {
                                // Unit conversion is handed to GetTimeValueByType, and its result
                                // is stored as a nullable float.
                                var time = difference.GetTimeValueByType(DurationType);
                                eventRow.SetValue(NewAttributeName, (object) (float?) time);
                            }
                        }
                        else
                        {
                            eventRow.SetValue(NewAttributeName, null);
                        }
                    }
                }
            }

            return log;
        }

        public bool IsAlreadyCalculated(SuperLog log)
        {
            // Checks the event table, where this operator writes its column.
            return log.EventTable.HasColumn(NewAttributeName);
        }

        public void LoadSettingsFromText(string text)
        {
            var data =
                (OperatorTimeDifferenceThisActivityToOtherActivity)
                    JsonConvert.DeserializeObject(text, typeof(OperatorTimeDifferenceThisActivityToOtherActivity));

            // ThisActivityName is copied below together with the other settings.
            this.ThisActivityAttributeName = data.ThisActivityAttributeName;
            this.ThisActivityName = data.ThisActivityName;
            this.ActivityOtherAttributeName = data.ActivityOtherAttributeName;
            this.ActivityNameOther = data.ActivityNameOther;
            this.ActivityOtherType = data.ActivityOtherType;
            this.DurationType = data.DurationType;
            this.NewAttributeName = data.NewAttributeName;
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
