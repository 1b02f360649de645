/*
 * Adds a case-level column with the time from a chosen occurrence of one activity to a chosen
 * occurrence of another in the same case. For each case row, Execute asks
 * GetFirstOrLastActivityTime for both times, using each activity's EventSelectionType. It then
 * applies the midnight date-only rule and writes the difference in the DurationType unit. A case
 * lacking either time gets null. IsAlreadyCalculated checks the case table for the output column,
 * and the settings load from and save to JSON.
 */
using System;
using valdetor.Engine.Enrichment;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.Engine.Types;
using Microsoft.CSharp;
using Newtonsoft.Json;
using System.Dynamic;
using valdetor.Engine.Helpers;

namespace valdetor.Engine.DatasetOperators.Attribute
{
    /// <summary>
    /// Calculation the time difference a specific activity and another activity inside of a case
    /// </summary>
    public class OperatorTimeDifferenceActivityToActivity : IEnrichmentOperator
    {
        public string ActivityNameFirst { get; set; }
        /// <summary>
        /// Passed with ActivityNameFirst to GetFirstOrLastActivityTime to pick which occurrence
        /// supplies the start time.
        /// </summary>
        public EventSelectionType ActivityFirstType { get; set; }

        public string ActivityNameSecond { get; set; }
        public EventSelectionType ActivitySecondType { get; set; }

        public TimeSpanDurationTypeEnum DurationType { get; set; } = TimeSpanDurationTypeEnum.Day;

        public string NewAttributeName { get; set; }

        public string OperatorName => GetType().Name;

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            if (DurationType == TimeSpanDurationTypeEnum.TimeSpan)
            {
                // Passes null for source columns; both times come from events rather than case
                // attributes.
                log.CaseTable.AddColumnLater(NewAttributeName, TypeEnum.TimeSpan, false, SuperColumnType.Calculated, null,
                    null, NewAttributeName, DisplayFormatEnum.TimeSpan);
            }
            else
            {
                log.CaseTable.AddColumnLater(NewAttributeName, TypeEnum.Single, false, SuperColumnType.Calculated, null,
                    null, NewAttributeName, DisplayFormatEnum.Number);
            }

            foreach (var row in log.CaseView.Rows)
            {
                DateTime? value2 = row.GetFirstOrLastActivityTime(ActivityNameSecond, ActivitySecondType);
                DateTime? value1 = row.GetFirstOrLastActivityTime(ActivityNameFirst, ActivityFirstType);

                // A case where either activity yields no time gets null.
                if (value1 != null && value2 != null)
                {
                    var first = value1.Value;
                    var second = value2.Value;

                    TimeSpan difference;

                    // Date-only when either time is midnight. Example: first at 00:00 and second
                    // at 09:00 three days later gives 3 days, not 3.375. The result is negative
                    // when the second activity happened earlier.
                    if (first.TimeOfDay == TimeSpan.Zero || second.TimeOfDay == TimeSpan.Zero)
                    {
                        difference = second.Date - first.Date;
                    }
                    else
                    {
                        difference = (second - first);
                    }

                    switch (DurationType)
                    {
                        case TimeSpanDurationTypeEnum.Second:
                            row.SetValue(NewAttributeName, (float) difference.TotalSeconds);
                            break;

                        case TimeSpanDurationTypeEnum.Minute:
                            row.SetValue(NewAttributeName, (float) difference.TotalMinutes);
                            break;

                        case TimeSpanDurationTypeEnum.Hour:
                            row.SetValue(NewAttributeName, (float) difference.TotalHours);
                            break;

                        case TimeSpanDurationTypeEnum.Day:
                            row.SetValue(NewAttributeName, (float) difference.TotalDays);
                            break;

                        case TimeSpanDurationTypeEnum.Week:
                            // Unlike the other units, weeks are rounded, halves to even; 20 days
                            // is about 2.857 weeks and gives 3.
                            row.SetValue(NewAttributeName, (float) Math.Round(difference.TotalDays/7));
                            break;

                        case TimeSpanDurationTypeEnum.TimeSpan:
                            row.SetValue(NewAttributeName, (object) difference);
                            break;

                        // Enum values not listed above write null.
                        default:
                            row.SetValue(NewAttributeName, null);
                            break;
                    }
                }
                else
                {
                    row.SetValue(NewAttributeName, null);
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
            // Deserializes into a new instance and copies each setting, so fields missing from the
            // JSON fall back to defaults such as Day.
            var data =
                (OperatorTimeDifferenceActivityToActivity)
                JsonConvert.DeserializeObject(text, typeof (OperatorTimeDifferenceActivityToActivity));

            this.ActivityNameFirst = data.ActivityNameFirst;
            this.ActivityFirstType = data.ActivityFirstType;
            this.ActivityNameSecond = data.ActivityNameSecond;
            this.ActivitySecondType = data.ActivitySecondType;
            this.DurationType = data.DurationType;
            this.NewAttributeName = data.NewAttributeName;
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
