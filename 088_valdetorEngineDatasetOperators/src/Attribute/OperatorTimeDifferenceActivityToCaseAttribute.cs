/*
 * Adds a case-level column with the time from a chosen occurrence of an activity to a date held in
 * a case attribute. Execute returns the log untouched if the case attribute is absent. Otherwise
 * it registers the output column and, for each case, reads the attribute and the activity time
 * from GetFirstOrLastActivityTime. It then applies the midnight date-only rule and writes the
 * difference in the DurationType unit. A missing value on either side produces null, and the
 * settings load from and save to JSON.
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
    /// Calculation the time difference a specific activity and another case attribute that is a time field.
    /// </summary>
    public class OperatorTimeDifferenceActivityToCaseAttribute : IEnrichmentOperator
    {
        public string ActivityName { get; set; }

        /// <summary>
        /// Selects which occurrence of ActivityName supplies the start time.
        /// </summary>
        public EventSelectionType ActivityFirstOrLast { get; set; }
        public string AttributeName { get; set; }

        public TimeSpanDurationTypeEnum DurationType { get; set; } = TimeSpanDurationTypeEnum.Day;

        public string NewAttributeName { get; set; }

        public string OperatorName => GetType().Name;

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            // Without the case attribute nothing is added, and the log comes back as it was.
            if (!log.CaseTable.HasColumn( AttributeName))
            {
                return log;
            }

            if (DurationType == TimeSpanDurationTypeEnum.TimeSpan)
            {
                log.CaseTable.AddColumnLater(NewAttributeName, TypeEnum.TimeSpan, false, SuperColumnType.Calculated, new []{AttributeName},
                    null, NewAttributeName, DisplayFormatEnum.TimeSpan);
            }
            else
            {
                // Numeric results are floats in a Single column, shown with the Number2 format;
                // Week is rounded before the cast.
                log.CaseTable.AddColumnLater(NewAttributeName, TypeEnum.Single, false, SuperColumnType.Calculated, new[] { AttributeName },
                    null, NewAttributeName, DisplayFormatEnum.Number2);
            }

            foreach (var row in log.CaseView.Rows)
            {
                // The as-cast yields null for anything that is not a DateTime, so such values
                // write null instead of throwing.
                DateTime? value2 = row.GetValue(AttributeName) as DateTime?;
                DateTime? value1 = row.GetFirstOrLastActivityTime(ActivityName, ActivityFirstOrLast);

                if (value1 != null && value2 != null)
                {
                    var first = value1.Value;
                    var second = value2.Value;

                    TimeSpan difference;

                    // The difference is attribute date minus activity time, positive when the
                    // attribute is later. If either is at midnight, only dates count: activity at
                    // 14:00 and attribute at 00:00 five days later give 5 days.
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
                            row.SetValue(NewAttributeName, (float)difference.TotalMinutes);
                            break;

                        case TimeSpanDurationTypeEnum.Hour:
                            row.SetValue(NewAttributeName, (float)difference.TotalHours);
                            break;

                        case TimeSpanDurationTypeEnum.Day:
                            row.SetValue(NewAttributeName, (float)difference.TotalDays);
                            break;

                        case TimeSpanDurationTypeEnum.Week:
                            // Halves round to even: 3.5 weeks gives 4 and 2.5 weeks gives 2.
                            row.SetValue(NewAttributeName, (float) Math.Round(difference.TotalDays / 7));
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
            return log.CaseTable.HasColumn( NewAttributeName);
        }

        public void LoadSettingsFromText(string text)
        {
            // Each setting is copied from a freshly deserialized instance, so fields absent from
            // the JSON keep that instance's defaults.
            var data =
                (OperatorTimeDifferenceActivityToCaseAttribute) JsonConvert.DeserializeObject(text, typeof(OperatorTimeDifferenceActivityToCaseAttribute));

            this.ActivityFirstOrLast = data.ActivityFirstOrLast;
            this.ActivityName = data.ActivityName;
            this.ActivityFirstOrLast = data.ActivityFirstOrLast;
            this.AttributeName = data.AttributeName;
            this.DurationType = data.DurationType;
            this.NewAttributeName = data.NewAttributeName;
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
