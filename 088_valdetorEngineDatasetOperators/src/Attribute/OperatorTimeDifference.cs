/*
 * Adds a case-level column holding the time between two date attributes of each case, where either
 * side may instead be the log's current date. Execute first returns the log unchanged if a named
 * source column is absent. It then registers the output column with a type matching DurationType
 * and AllowFractionalPeriods. Next it walks the case rows, reads or substitutes the two dates,
 * computes their difference and writes it in the chosen unit. IsAlreadyCalculated looks for the
 * output column, and the settings travel as JSON through LoadSettingsFromText and
 * SaveSettingsToString.
 */
using Microsoft.CSharp;
using Newtonsoft.Json;
using System;
using System.Dynamic;
using valdetor.Engine.Enrichment;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.Engine.Types;

namespace valdetor.Engine.DatasetOperators.Attribute
{
    public class OperatorTimeDifference : IEnrichmentOperator
    {
        /// <summary>
        /// Sentinel that may stand in AttributeNameFirst or AttributeNameLast; that side then reads
        /// log.GetCompanyCurrentDate() for each row and skips the column existence check.
        /// </summary>
        public const string CurrentDateName = "~~UseCurrentDate~~";

        public string AttributeNameFirst { get; set; }

        public string AttributeNameLast { get; set; }

        /// <summary>
        /// Unit of the result: TimeSpan writes the raw difference, and every other unit writes a
        /// number. It defaults to Day, and a JSON text without this field keeps that default on
        /// load.
        /// </summary>
        public TimeSpanDurationTypeEnum DurationType { get; set; } = TimeSpanDurationTypeEnum.Day;

        /// <summary>
        /// Only affects numeric units: true writes a float, and false writes an int truncated
        /// toward zero, so 5.9 hours becomes 5.
        /// </summary>
        public bool AllowFractionalPeriods { get; set; }

        public string NewAttributeName { get; set; }

        public string OperatorName => GetType().Name;

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            // A missing source column ends the operator with no output column added; the sentinel
            // bypasses the check because it is not a column.
            if (AttributeNameFirst != CurrentDateName && !log.HasColumn( AttributeNameFirst))
            {
                return log;
            }

            if (AttributeNameLast != CurrentDateName && !log.HasColumn( AttributeNameLast))
            {
                return log;
            }

            // The column type must match what the loop writes: TimeSpan, Single for the float
            // branch, or Int32 for the int branch.
            if (DurationType == TimeSpanDurationTypeEnum.TimeSpan)
            {
                log.CaseTable.AddColumnLater(NewAttributeName, TypeEnum.TimeSpan, false, SuperColumnType.Calculated, new[] { AttributeNameFirst, AttributeNameLast },
                    null, NewAttributeName, DisplayFormatEnum.TimeSpan);
            }
            else if (AllowFractionalPeriods)
            {
                log.CaseTable.AddColumnLater(NewAttributeName, TypeEnum.Single, false, SuperColumnType.Calculated, new[] { AttributeNameFirst, AttributeNameLast },
                    null, NewAttributeName, DisplayFormatEnum.Number2);
            }
            else
            {
                log.CaseTable.AddColumnLater(NewAttributeName, TypeEnum.Int32, false, SuperColumnType.Calculated, new[] { AttributeNameFirst, AttributeNameLast },
                    null, NewAttributeName, DisplayFormatEnum.Number);
            }

            foreach (var row in log.CaseView.Rows)
            {
                object value1;

                if (AttributeNameFirst == CurrentDateName)
                {
                    // Called inside the loop, so each row makes its own call.
                    value1 = log.GetCompanyCurrentDate();
                }
                else
                {
                    value1 = row.GetValue(AttributeNameFirst);
                }

                object value2;

                if (AttributeNameLast == CurrentDateName)
                {
                    value2 = log.GetCompanyCurrentDate();
                }
                else
                {
                    value2 = row.GetValue(AttributeNameLast);
                }

                // Either side null writes null rather than a number; non-null values must be boxed
                // DateTime or the casts throw.
                if (value1 != null && value2 != null)
                {
                    var first = (DateTime) value1;
                    var second = (DateTime) value2;

                    TimeSpan difference;

                    // If either time sits at exactly midnight, both are treated as date-only.
                    // Example: 00:00 one day and 15:30 two days later give exactly 2 days instead
                    // of about 2.65. The result is negative when the second date is earlier.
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
                        row.SetValue(NewAttributeName, (object) difference);
                    }
                    else
                    {
                        // Stays 0 for any enum value the switch does not list, so such a unit
                        // writes 0 rather than null.
                        var timeValue = 0.0;

                        switch (DurationType)
                        {
                            case TimeSpanDurationTypeEnum.Second:
                                timeValue = difference.TotalSeconds;
                                break;

                            case TimeSpanDurationTypeEnum.Minute:
                                timeValue = difference.TotalMinutes;
                                break;

                            case TimeSpanDurationTypeEnum.Hour:
                                timeValue = difference.TotalHours;
                                break;

                            case TimeSpanDurationTypeEnum.Day:
                                timeValue = difference.TotalDays;
                                break;

                            // Midpoints round to even: 17.5 days is 2.5 weeks and becomes 2, while
                            // 24.5 days is 3.5 weeks and becomes 4.
                            case TimeSpanDurationTypeEnum.Week:
                                // Weeks are rounded to whole weeks only when fractional periods
                                // are off. Example: 10 days gives 10 / 7 = 1.43, rounded to 1.
                                timeValue = AllowFractionalPeriods ? difference.TotalDays / 7 : Math.Round(difference.TotalDays / 7);
                                break;
                        }

                        if (AllowFractionalPeriods)
                        {
                            row.SetValue(NewAttributeName, (float) timeValue);
                        }
                        else
                        {
                            // The cast truncates toward zero, so -1.5 days becomes -1 and 2.9 days
                            // becomes 2.
                            row.SetValue(NewAttributeName, (int) timeValue);
                        }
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
            // Checks the case table, where Execute writes its column.
            return log.CaseTable.HasColumn( NewAttributeName);
        }

        public void LoadSettingsFromText(string text)
        {
            // AllowFractionalPeriods is copied below along with the other settings.
            var data = (OperatorTimeDifference) JsonConvert.DeserializeObject(text, typeof(OperatorTimeDifference));

            // Settings are deserialized into a fresh instance and copied onto this one, so the
            // live object keeps its identity. Fields absent from the JSON take the fresh
            // instance's defaults, such as Day for DurationType.
            this.AttributeNameFirst = data.AttributeNameFirst;
            this.AttributeNameLast = data.AttributeNameLast;
            this.DurationType = data.DurationType;
            this.AllowFractionalPeriods = data.AllowFractionalPeriods;
            this.NewAttributeName = data.NewAttributeName;
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
