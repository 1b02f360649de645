/*
 * Writes, on events, the time between two date attributes of that same event, optionally only for
 * events of one activity. Execute registers an event-table column typed for DurationType. It then
 * walks each case and its events, reads both attributes, computes the difference and writes it in
 * the chosen unit, or null. ForceTimeDifference switches off the date-only rule that applies when
 * a time is midnight. IsAlreadyCalculated and the JSON load and save methods handle reruns and
 * settings.
 */
using System;
using System.Linq;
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
    /// Calculation the time difference between an attribute that contains a time and another attribute that contains a time as well.
    /// </summary>
    public class OperatorTimeDifferenceActivity : IEnrichmentOperator
    {
        public string ActivityAttributeNameFirst { get; set; }

        public string ActivityAttributeNameLast { get; set; }
        /// <summary>
        /// When true, the full time difference is kept even if one side is at midnight; when false,
        /// such pairs are compared by date only.
        /// </summary>
        public bool ForceTimeDifference { get; set; }

        /// <summary>
        /// Null or empty processes every event of a case. Otherwise only events whose Activity
        /// equals this name are processed, and other events get no value written.
        /// </summary>
        public string OnlySpecificActivityName { get; set; }

        public TimeSpanDurationTypeEnum DurationType { get; set; } = TimeSpanDurationTypeEnum.Day;

        public string NewAttributeName { get; set; }

        public string OperatorName => GetType().Name;

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            // TimeSpan gets a TimeSpan column; every other unit, Week included, gets a Single
            // column because the loop writes floats.
            if (DurationType == TimeSpanDurationTypeEnum.TimeSpan)
            {
                log.EventTable.AddColumnLater(NewAttributeName, TypeEnum.TimeSpan, false, SuperColumnType.Calculated, new[] {ActivityAttributeNameFirst, ActivityAttributeNameLast},
                    null, NewAttributeName, DisplayFormatEnum.TimeSpan);
            }
            else
            {
                log.EventTable.AddColumnLater(NewAttributeName, TypeEnum.Single, false, SuperColumnType.Calculated, new[] { ActivityAttributeNameFirst, ActivityAttributeNameLast },
                    null, NewAttributeName, DisplayFormatEnum.Number);
            }

            foreach (SuperCaseRow caseData in log.CaseView.Rows)
            {
                var events = caseData.GetEventArray();

                if (!string.IsNullOrEmpty(OnlySpecificActivityName))
                {
                    // The == comparison is ordinal and case-sensitive, so activity names must
                    // match exactly.
                    events = caseData.GetEventArray().Where(p => p.Activity == OnlySpecificActivityName).ToArray();
                }

                foreach (var  row in events)
                {
                    var value1 = row.GetValue(ActivityAttributeNameFirst);
                    var value2 = row.GetValue(ActivityAttributeNameLast);

                    // Either attribute null gives null; non-null values must be boxed DateTime or
                    // the casts throw.
                    if (value1 != null && value2 != null)
                    {
                        var first = (DateTime) value1;
                        var second = (DateTime) value2;

                        TimeSpan difference;

                        // Example with ForceTimeDifference false: 00:00 and 18:00 on the following
                        // day give 1 day; with it true they give 1.75 days. Negative results mean
                        // the second attribute is earlier.
                        if (first.TimeOfDay == TimeSpan.Zero || second.TimeOfDay == TimeSpan.Zero)
                        {
                            if (!ForceTimeDifference)
                            {
                                difference = second.Date - first.Date;
                            }
                            else
                            {
                                difference = (second - first);
                            }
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
                                // Unlike the other units, weeks are rounded, halves to even: 2.5
                                // weeks becomes 2 and 3.5 becomes 4.
                                row.SetValue(NewAttributeName, (float) Math.Round(difference.TotalDays / 7));
                                break;

                            case TimeSpanDurationTypeEnum.TimeSpan:
                                row.SetValue(NewAttributeName, (object) difference);
                                break;

                            // Any enum value not listed above writes null.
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
            // All settings, including ForceTimeDifference and OnlySpecificActivityName, are copied below.
            var data = (OperatorTimeDifferenceActivity) JsonConvert.DeserializeObject(text, typeof(OperatorTimeDifferenceActivity));

            this.ActivityAttributeNameFirst = data.ActivityAttributeNameFirst;
            this.ActivityAttributeNameLast = data.ActivityAttributeNameLast;
            this.DurationType = data.DurationType;
            this.NewAttributeName = data.NewAttributeName;
            this.ForceTimeDifference = data.ForceTimeDifference;
            this.OnlySpecificActivityName = data.OnlySpecificActivityName;
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
