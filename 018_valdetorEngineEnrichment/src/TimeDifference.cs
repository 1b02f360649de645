/*
 * Computes, for every case, the time between two date attributes or the company's current date,
 * and stores it in a new calculated case attribute. Execute returns the log untouched when any
 * name is empty or a named column is absent. It then registers the target column with a type
 * matching the chosen unit: TimeSpan, Double for fractional periods, or Int32 otherwise. Each
 * row's duration comes from WorkingCalendarCalculator, which is given UseWorkingCalendar, and is
 * converted to the selected unit. Settings are saved and loaded as JSON through the same public
 * properties.
 */
using System;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Calendar;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.Engine.Types;
using Newtonsoft.Json;

namespace valdetor.Engine.Enrichment
{
    public class TimeDifference : IEnrichmentOperator
    {
        /// <summary>
        /// Sentinel attribute name. When either attribute name equals it, the value comes from
        /// log.GetCompanyCurrentDate() instead of a column, and the column-existence check is
        /// skipped.
        /// </summary>
        public const string CurrentDateName = "~~UseCurrentDate~~";

        [JsonIgnore]
        public string OperatorName => GetType().Name;

        public string AttributeNameFirst { get; set; }

        public string AttributeNameLast { get; set; }

        /// <summary>
        /// TimeSpan keeps the raw duration; every other unit turns it into a number.
        /// </summary>
        public TimeSpanDurationTypeEnum DurationType { get; set; } = TimeSpanDurationTypeEnum.Days;

        /// <summary>
        /// Decides both the registered column type and whether stored numbers keep their fraction.
        /// </summary>
        public bool AllowFractionalPeriods { get; set; }

        public string NewAttributeName { get; set; }

        /// <summary>
        /// When true, calculates duration using only working time per the case's Working Calendar.
        /// When false, calculates wall-clock duration.
        /// </summary>
        public bool? UseWorkingCalendar { get; set; }

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            // Missing configuration is not treated as an error: each of these checks returns the
            // log unchanged without adding any column.
            if (string.IsNullOrEmpty(NewAttributeName))
            {
                // we don't need to calculate this, no name to calculate
                return log;
            }

            if (string.IsNullOrEmpty(AttributeNameFirst))
            {
                // we don't need to calculate this, no first date
                return log;
            }

            if (string.IsNullOrEmpty(AttributeNameLast))
            {
                // we don't need to calculate this, no end date
                return log;
            }

            // The sentinel never names a real column, so existence is checked only for real
            // attribute names.
            if (AttributeNameFirst != CurrentDateName)
            {
                if (!log.HasColumn(AttributeNameFirst))
                {
                    // this date could not be found
                    return log;
                }
            }

            if (AttributeNameLast != CurrentDateName)
            {
                if (!log.HasColumn(AttributeNameLast))
                {
                    // this date could not be found
                    return log;
                }
            }

            // The column is registered before the row loop so SetValue has a target, with both
            // source attributes listed as its dependencies.
            if (DurationType == TimeSpanDurationTypeEnum.TimeSpan)
            {
                log.CaseTable.AddColumnLater(NewAttributeName,
                                                    TypeEnum.TimeSpan,
                                                    false,
                                                    SuperColumnType.Calculated,
                                                    new string[] { AttributeNameFirst, AttributeNameLast },
                                             null,
                                                    NewAttributeName, valdetor.Engine.Types.DisplayFormatEnum.TimeSpan);
            }
            else
            {
                // we should allow fractional periods
                if (AllowFractionalPeriods)
                {
                    log.CaseTable.AddColumnLater(NewAttributeName,
                                                    TypeEnum.Double,
                                                    false,
                                                    SuperColumnType.Calculated,
                                                    new string[] { AttributeNameFirst, AttributeNameLast },
                                                    null,
                                                    NewAttributeName,
                                                    valdetor.Engine.Types.DisplayFormatEnum.Number2);
                }
                else
                {
                    // we should round to an integer
                    log.CaseTable.AddColumnLater(NewAttributeName,
                                                    TypeEnum.Int32,
                                                    false,
                                                    SuperColumnType.Calculated,
                                                    new string[] { AttributeNameFirst, AttributeNameLast },
                                                    null,
                                                    NewAttributeName,
                                                    valdetor.Engine.Types.DisplayFormatEnum.Number);
                }
            }

            foreach (var row in log.CaseView.Rows)
            {
                object firstDate;
                if (AttributeNameFirst == CurrentDateName)
                {
                    // The current date is fetched per row, once for each side that uses the
                    // sentinel.
                    firstDate = log.GetCompanyCurrentDate();
                }
                else
                {
                    firstDate = row.GetValue(AttributeNameFirst);
                }

                object secondDate;
                if (AttributeNameLast == CurrentDateName)
                {
                    secondDate = log.GetCompanyCurrentDate();
                }
                else
                {
                    secondDate = row.GetValue(AttributeNameLast);
                }
                
                if (firstDate != null && secondDate != null)
                {
                    // Both values must be DateTime; the explicit cast throws InvalidCastException
                    // for any other stored type.
                    var first = (DateTime)firstDate;
                    var last = (DateTime)secondDate;
                    // The duration is computed from first to last, with the log and the nullable
                    // UseWorkingCalendar flag passed through.
                    var timeSpan = WorkingCalendarCalculator.CalculateDuration(first, last, log, UseWorkingCalendar);

                    if (DurationType == TimeSpanDurationTypeEnum.TimeSpan)
                    {
                        row.SetValue(NewAttributeName, timeSpan);
                    }
                    else
                    {
                        // result stays 0 for any unit not matched by a case below.
                        double result = 0;
                        switch (DurationType)
                        {
                            case TimeSpanDurationTypeEnum.Seconds:
                                result = timeSpan.TotalSeconds;
                                break;

                            case TimeSpanDurationTypeEnum.Minutes:
                                result = timeSpan.TotalMinutes;
                                break;

                            case TimeSpanDurationTypeEnum.Hours:
                                result = timeSpan.TotalHours;
                                break;

                            case TimeSpanDurationTypeEnum.Days:
                                result = timeSpan.TotalDays;
                                break;

                            case TimeSpanDurationTypeEnum.Weeks:
                                // Weeks are rounded to the nearest whole week only when
                                // fractions are not allowed; with fractions 10 days gives 1.43.
                                result = AllowFractionalPeriods ? timeSpan.TotalDays / 7 : Math.Round(timeSpan.TotalDays / 7);
                                break;
                        }

                        // Fractional results are stored as float. Otherwise the int cast drops the
                        // fraction, so 2.9 days becomes 2 and -2.9 becomes -2; weeks were already
                        // rounded above.
                        if (AllowFractionalPeriods)
                        {
                            // we should allow fractional periods
                            row.SetValue(NewAttributeName, (float)result);
                        }
                        else
                        {
                            // we should round to an integer
                            row.SetValue(NewAttributeName, (int)result);
                        }
                    }
                }
                else
                {
                    // A missing date writes null instead of skipping the row, so no earlier value
                    // is left in place.
                    row.SetValue(NewAttributeName, null);
                }
            }

            return log;
        }

        public bool IsAlreadyCalculated(SuperLog log)
        {
            // Reports done whenever the case table has a column with this name, regardless of what
            // created it.
            if (log.CaseTable.HasColumn(NewAttributeName))
            {
                return true;
            }

            return false;
        }

        public void LoadSettingsFromText(string text)
        {
            var operatorCalculateTimeDifference = JsonConvert.DeserializeObject<TimeDifference>(text);

            // A null deserialization result leaves every setting unchanged. UseWorkingCalendar is
            // copied as nullable, so an absent value stays null.
            if (operatorCalculateTimeDifference != null)
            {
                AttributeNameFirst = operatorCalculateTimeDifference.AttributeNameFirst;
                AttributeNameLast = operatorCalculateTimeDifference.AttributeNameLast;
                DurationType = operatorCalculateTimeDifference.DurationType;
                AllowFractionalPeriods = operatorCalculateTimeDifference.AllowFractionalPeriods;
                NewAttributeName = operatorCalculateTimeDifference.NewAttributeName;

                UseWorkingCalendar = operatorCalculateTimeDifference.UseWorkingCalendar;
            }
        }

        public string SaveSettingsToString()
        {
            // Serializes this instance directly; LoadSettingsFromText reads the same shape back
            // with JsonConvert.
            return ValdetorJson.SerializeObject(this);
        }
    }
}
