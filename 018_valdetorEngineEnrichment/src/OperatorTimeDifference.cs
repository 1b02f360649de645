using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Calendar;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.Engine.Types;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.Engine.Enrichment
{
    /// <summary>
    /// <para>
    /// Calculate the difference between a fixed activity and the company, or enterprise datetime
    /// </para>
    /// <para>
    /// The calculation will subtract the activity from the company current time. Depending on the first or last instance of the activity.
    /// This will result in the time gone by that has happened because of the activity happening previously
    /// </para>
    /// </summary>
    public class OperatorTimeDifferenceFromActivityToCurrentTime : IEnrichmentOperator
    {
        /// <summary>
        /// <para>
        /// The name of the activity we are looking for in each case to select the date time
        /// </para>
        /// <para>
        /// The selection of the first or last activity instance is done based on EventSelection
        /// </para>
        /// </summary>
        public string ActivityName { get; set; }

        /// <summary>
        /// <para>
        /// If true the activity time will be the start time, or latest time. And the calculation will be performed from this time to the company current time
        /// </para>
        /// <para>
        /// If false, the activity time will be the end time, and the calculation will be performed from the company Now to the time of the activity
        /// </para>
        /// </summary>
        public bool ActivityTimeAsLastTime { get; set; }

        /// <summary>
        /// <para>
        /// If the activity, and/or the calculation are performed on duration that are a combination of a start event and and end event, please provide the required calculation here
        /// </para>
        /// <para>
        /// The EventSelection on selects the start or end time, where this enrichment operator allows you to use the more common end to start calculation
        /// </para>
        /// </summary>
        public EventSelectionType EventSelection { get; set; }

        /// <summary>
        /// <para>
        /// Specify the unit we would like the time between to be recorded in, if no unit is specified TimeSpanDurationTypeEnum.duration is used
        /// </para>
        /// </summary>
        public TimeSpanDurationTypeEnum DurationType { get; set; } = TimeSpanDurationTypeEnum.duration;

        /// <summary>
        /// <para>
        /// If the Duration Type is not TimeSpan, allow fractional values to be saved in the calculation, so that float time difference values is returned.
        /// If false, only integer values will be calculated and saved.
        /// </para>
        /// </summary>
        public bool AllowFractionalPeriods { get; set; }

        /// <summary>
        /// <para>
        /// Specify if Project Calendar should be applied for the calculation or not.
        /// If not specified will will use default value from Project Calendar
        /// </para>
        /// </summary>
        public bool? UseWorkingCalendar { get; set; }

        /// <summary>
        /// <para>
        /// The name of the new Case Attribute where the date time difference is added
        /// </para>
        /// <para>
        /// If the DurationType is specified as TimeSpan, this attribute will be a timespan, otherwise it will be the integer or float that is specified in the DurationType.
        /// </para>
        /// </summary>
        public string NewAttributeName { get; set; }

        /// <summary>
        /// The Operator Name, used for debugging purposes to trace the log. This is automatically specified and should not be adjusted.
        /// </summary>
        public string OperatorName
        {
            get
            {
                return GetType().Name;
            }
        }

        /// <summary>
        /// <para>
        /// Execute the log enrichment rule and return the adjusted log
        /// </para>
        /// </summary>
        /// <param name="log">The log that will be enriched</param>
        /// <param name="executionSettings">The engine execution settings that are providing additional resource references</param>
        /// <returns>The enriched log</returns>
        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            // An activity name is required; without one there is nothing to look up, so the log is
            // returned unchanged and no column is added.
            if (string.IsNullOrWhiteSpace(ActivityName))
            {
                return log;
            }

            // Without a target attribute name no column can be created, so the operator does
            // nothing rather than failing.
            if (string.IsNullOrWhiteSpace(NewAttributeName))
            {
                return log;
            }

            // If no case contains the activity the column is not added at all, so the attribute is
            // absent from the log rather than present and empty for every case.
            if (!log.CaseView.DoesActivityExist(ActivityName))
            {
                return log;
            }

            // The column type follows the unit: a TimeSpan for duration, float32 when fractions
            // are allowed, otherwise int32. The value written below must match this type, so both
            // branches have to change together.
            if (DurationType == TimeSpanDurationTypeEnum.duration)
            {
                // The activity name is recorded as the dependency of the new column, in the slot
                // after the attribute dependencies, which stay null here.
                log.CaseTable.AddColumnLater(NewAttributeName, TypeEnum.TimeSpan, false, SuperColumnType.Derived, null, [ActivityName], NewAttributeName, DisplayFormatEnum.TimeSpan);
            }
            else if (AllowFractionalPeriods)
            {
                log.CaseTable.AddColumnLater(NewAttributeName, TypeEnum.Single, false, SuperColumnType.Derived, null, [ActivityName], NewAttributeName, DisplayFormatEnum.Number2);
            }
            else
            {
                log.CaseTable.AddColumnLater(NewAttributeName, TypeEnum.Int32, false, SuperColumnType.Derived, null, [ActivityName], NewAttributeName, DisplayFormatEnum.Number);
            }

            // Every case row gets a value or an explicit null, so a rerun overwrites stale values
            // from a previous calculation.
            foreach (var caseRow in log.CaseView.Rows)
            {
                DateTime? dateTo = null;
                // Any selection other than firstEvent, including lastEvent, uses the latest
                // occurrence of the activity.
                if (EventSelection == EventSelectionType.First)
                {
                    dateTo = caseRow.GetFirstActivityTime(ActivityName);
                }
                else
                {
                    dateTo = caseRow.GetLatestActivityTime(ActivityName);
                }

                if (dateTo.HasValue)
                {
                    DateTime firstDate;
                    DateTime secondDate;

                    // The order decides the sign. With ActivityTimeAsLastTime the company current
                    // time comes first and the activity time second; otherwise the activity time
                    // comes first. Swapping the two flips the sign of the result.
                    if (ActivityTimeAsLastTime)
                    {
                        // Company current time is read again for every case, not once before the
                        // loop.
                        firstDate = log.GetCompanyCurrentDateTime();
                        secondDate = dateTo.Value;
                    }
                    else
                    {
                        firstDate = dateTo.Value;
                        secondDate = log.GetCompanyCurrentDateTime();
                    }

                    // When UseWorkingCalendar is null the calculator decides whether the working
                    // calendar applies. With the calendar on, the span counts working time only,
                    // so day, week, month and year values are in working time too.
                    TimeSpan timeSpan = WorkingCalendarCalculator.CalculateDuration(firstDate, secondDate, log, UseWorkingCalendar);

                    if (DurationType == TimeSpanDurationTypeEnum.duration)
                    {
                        caseRow.SetValue(NewAttributeName, timeSpan);
                    }
                    else
                    {
                        double result = 0;

                        switch (DurationType)
                        {
                            case TimeSpanDurationTypeEnum.seconds:
                                result = timeSpan.TotalSeconds;
                                break;

                            case TimeSpanDurationTypeEnum.minutes:
                                result = timeSpan.TotalMinutes;
                                break;

                            case TimeSpanDurationTypeEnum.hours:
                                result = timeSpan.TotalHours;
                                break;

                            case TimeSpanDurationTypeEnum.days:
                                result = timeSpan.TotalDays;
                                break;

                            case TimeSpanDurationTypeEnum.weeks:
                                // Weeks are rounded to whole weeks only when fractions are not
                                // allowed. For example, 10 days gives Math.Round(1.43) = 1, and 11
                                // days gives Math.Round(1.57) = 2.
                                result = AllowFractionalPeriods ? timeSpan.TotalDays / 7 : Math.Round(timeSpan.TotalDays / 7);
                                break;

                            case TimeSpanDurationTypeEnum.months:
                                // A month is taken as 30.44 days on average. For example, 91.32
                                // days gives 3.0 months.
                                result = timeSpan.TotalDays / 30.44;
                                break;

                            case TimeSpanDurationTypeEnum.years:
                                // A year is 365.25 days to allow for leap years. For example,
                                // 730.5 days gives 2.0 years.
                                result = timeSpan.TotalDays / 365.25;
                                break;
                        }
                        // Only units listed in the switch are converted. Any other enum value
                        // leaves result at 0.
                        if (AllowFractionalPeriods)
                        {
                            caseRow.SetValue(NewAttributeName, (float)result);
                        }
                        else
                        {
                            // Whole-number output rounds to the nearest value; Math.Round uses
                            // banker's rounding, so 2.5 days becomes 2. The operator for case
                            // attributes truncates instead, so the two give different integers for
                            // the same span.
                            caseRow.SetValue(NewAttributeName, (int)Math.Round(result));
                        }
                    }
                }
                else
                {
                    // A case without the activity gets an explicit null, so it does not keep an
                    // old value.
                    caseRow.SetValue(NewAttributeName, null);
                }
            }
            return log;
        }

        /// <summary>
        /// This method takes the case view as a parameter, and will provide the values that are valid for the  field.
        /// This is used by the UI to create a selection box to pick the available times to calculate from
        /// </summary>
        /// <param name="caseView">The case view</param>
        public static string[] GetValidActivityNames(SuperCaseView caseView)
        {
            // The UI offers display names, and Execute matches ActivityName against these same
            // names.
            return caseView.GetAllActivityDisplayNames();
        }

        /// <summary>
        /// This method will provide the process list pulldown box with the list of duration values that are valid to be used as a difference time calculation unit
        /// </summary>
        public static TimeSpanDurationTypeEnum[] GetValidDurationTypes()
        {
            // Duration is listed last even though it is this operator's default unit.
            var result = new List<TimeSpanDurationTypeEnum>
            {
                TimeSpanDurationTypeEnum.days,
                TimeSpanDurationTypeEnum.hours,
                TimeSpanDurationTypeEnum.minutes,
                TimeSpanDurationTypeEnum.seconds,
                TimeSpanDurationTypeEnum.weeks,
                TimeSpanDurationTypeEnum.months,
                TimeSpanDurationTypeEnum.years,
                TimeSpanDurationTypeEnum.duration
            };
            return result.ToArray();
        }

        /// <summary>
        /// Return the valid list of event selections supported by this enrichment operator
        /// </summary>
        /// <returns>An array of valid selection enums</returns>
        public static EventSelectionType[] EventSelections()
        {
            var result = new List<EventSelectionType>
            {
                EventSelectionType.First,
                EventSelectionType.Last
            };
            return result.ToArray();
        }

        /// <summary>
        /// Check if this operator has already run on the specified log. Used by the UI to determine the state of this operator
        /// </summary>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            // This only tests that the column exists. It does not check whether the values are
            // current or were computed with the present settings.
            return log.CaseTable.HasColumn(NewAttributeName);
        }

        /// <summary>
        /// Load the settings of this enrichment operator from a text value
        /// </summary>
        /// <param name="text">The text that contains the serialized inforamtion for this enrichment operator</param>
        public void LoadSettingsFromText(string text)
        {
            // Settings are copied field by field, so any new property must also be added here or
            // it is lost on load. When deserializing gives null, the current settings stay as they
            // are.
            var data = JsonConvert.DeserializeObject<OperatorTimeDifferenceFromActivityToCurrentTime>(text);
            if (data != null)
            {
                ActivityName = data.ActivityName;
                ActivityTimeAsLastTime = data.ActivityTimeAsLastTime;
                EventSelection = data.EventSelection;
                DurationType = data.DurationType;
                NewAttributeName = data.NewAttributeName;
                AllowFractionalPeriods = data.AllowFractionalPeriods;
                UseWorkingCalendar = data.UseWorkingCalendar;
            }
        }

        /// <summary>
        /// Save the settings of this enrichment operator to a text value
        /// </summary>
        /// <returns>A text value that can be used to store the settings in the database or a file.</returns>
        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }

    /// <summary>
    /// Calculate the difference between a fixed case time stamp attribute, and the company, or enterprise datetime
    /// </summary>
    public class OperatorTimeDifferenceFromCurrentTime : IEnrichmentOperator
    {
        /// <summary>
        /// <para>
        /// The name of the case attribute of type date that is the date we would like to subtract from the company current time
        /// </para>
        /// <para>
        /// Note this calculation will subtract this attribute from the company current time. This will result in a positive value if the attribute value is before the current date time
        /// </para>
        /// </summary>
        public string AttributeName { get; set; }

        /// <summary>
        /// <para>
        /// If true the attribute value is the start time, or last time. And the calculation will be performed from this time to the company current time
        /// </para>
        /// <para>
        /// If false, the attribute is likely a due date, and the calculation will be performed from the company Now to the due date time
        /// </para>
        /// </summary>
        public bool AttributeValueAsLastTime { get; set; }

        /// <summary>
        /// <para>
        /// Specify the unit we would like the time between to be recorded in, if no unit is specified DurationTypeEnum.days is used
        /// </para>
        /// </summary>
        public TimeSpanDurationTypeEnum DurationType { get; set; } = TimeSpanDurationTypeEnum.days;

        /// <summary>
        /// <para>
        /// If the Duration Type is not TimeSpan, allow fractional values to be saved in the calculation, so that float time difference values is returned.
        /// If false, only integer values will be calculated and saved.
        /// </para>
        /// </summary>
        public bool AllowFractionalPeriods { get; set; }

        /// <summary>
        /// <para>
        /// The name of the new Case Attribute where the date time difference is added
        /// </para>
        /// <para>
        /// If the DurationType is specified as TimeSpan, this attribute will be a timespan, otherwise it will be the integer or float that is specified in the DurationType.
        /// </para>
        /// </summary>
        public string NewAttributeName { get; set; }

        /// <summary>
        /// Specify if Project Calendar should be applied for the calculation or not.
        /// If not specified will will use default value from Project Calendar
        /// </summary>
        public bool? UseWorkingCalendar { get; set; }

        /// <summary>
        /// The Operator Name, used for debugging purposes to trace the log. This is automatically specified and should not be adjusted.
        /// </summary>
        public string OperatorName { get { return GetType().Name; } }

        /// <summary>
        /// <para>
        /// Execute the log enrichment rule and return the adjusted log
        /// </para>
        /// </summary>
        /// <param name="log">The log that will be enriched</param>
        /// <param name="executionSettings">The engine execution settings that are providing additional resource references</param>
        /// <returns>The enriched log</returns>
        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            // This operator checks for the source attribute on the log before checking the target
            // name. Any failed check returns the log unchanged.
            if (string.IsNullOrWhiteSpace(AttributeName))
            {
                return log;
            }

            if (!log.HasColumn(AttributeName))
            {
                return log;
            }

            if (string.IsNullOrWhiteSpace(NewAttributeName))
            {
                return log;
            }

            if (DurationType == TimeSpanDurationTypeEnum.duration)
            {
                // Here the source attribute is passed as the attribute dependency and the activity
                // slot is null, the reverse of the activity-based operator.
                log.CaseTable.AddColumnLater(NewAttributeName, TypeEnum.TimeSpan, false, SuperColumnType.Derived, [AttributeName], null, NewAttributeName, DisplayFormatEnum.TimeSpan);
            }
            else if (AllowFractionalPeriods)
            {
                log.CaseTable.AddColumnLater(NewAttributeName, TypeEnum.Single, false, SuperColumnType.Derived, [AttributeName], null, NewAttributeName, DisplayFormatEnum.Number2);
            }
            else
            {
                log.CaseTable.AddColumnLater(NewAttributeName, TypeEnum.Int32, false, SuperColumnType.Derived, [AttributeName], null, NewAttributeName, DisplayFormatEnum.Number);
            }

            foreach (var caseRow in log.CaseView.Rows)
            {
                // A value that is not a DateTime, or is missing, becomes null, and the case then
                // gets a null result.
                var dateTo = caseRow.GetValue(AttributeName) as DateTime?;

                if (dateTo.HasValue)
                {
                    DateTime firstDate;
                    DateTime secondDate;

                    // With AttributeValueAsLastTime the company current time comes first, so the
                    // sign of the result depends on this flag together with whether the date lies
                    // in the past or the future.
                    if (AttributeValueAsLastTime)
                    {
                        firstDate = log.GetCompanyCurrentDateTime();
                        secondDate = dateTo.Value;
                    }
                    else
                    {
                        firstDate = dateTo.Value;
                        secondDate = log.GetCompanyCurrentDateTime();
                    }

                    TimeSpan timeSpan = WorkingCalendarCalculator.CalculateDuration(firstDate, secondDate, log, UseWorkingCalendar);

                    if (DurationType == TimeSpanDurationTypeEnum.duration)
                    {
                        caseRow.SetValue(NewAttributeName, timeSpan);
                    }
                    else
                    {
                        double result = 0;

                        switch (DurationType)
                        {
                            case TimeSpanDurationTypeEnum.seconds:
                                result = timeSpan.TotalSeconds;
                                break;

                            case TimeSpanDurationTypeEnum.minutes:
                                result = timeSpan.TotalMinutes;
                                break;

                            case TimeSpanDurationTypeEnum.hours:
                                result = timeSpan.TotalHours;
                                break;

                            case TimeSpanDurationTypeEnum.days:
                                result = timeSpan.TotalDays;
                                break;

                            case TimeSpanDurationTypeEnum.weeks:
                                // Weeks are rounded when fractions are not allowed. For example,
                                // 17 days gives Math.Round(2.43) = 2.
                                result = AllowFractionalPeriods ? timeSpan.TotalDays / 7 : Math.Round(timeSpan.TotalDays / 7);
                                break;

                            case TimeSpanDurationTypeEnum.months:
                                result = timeSpan.TotalDays / 30.44;
                                break;

                            case TimeSpanDurationTypeEnum.years:
                                result = timeSpan.TotalDays / 365.25;
                                break;
                        }
                        if (AllowFractionalPeriods)
                        {
                            caseRow.SetValue(NewAttributeName, (float)result);
                        }
                        else
                        {
                            // The cast truncates toward zero, so 2.9 days gives 2 and -2.9 gives
                            // -2. This is unlike the rounding in the activity-based operator.
                            caseRow.SetValue(NewAttributeName, (int)result);
                        }
                    }
                }
                else
                {
                    caseRow.SetValue(NewAttributeName, null);
                }
            }
            return log;
        }

        /// <summary>
        /// This method takes the case view as a parameter, and will provide the values that are valid for the  field.
        /// This is used by the UI to create a selection box to pick the available times to calculate from
        /// </summary>
        /// <param name="caseView">The case view</param>
        public static string[] GetValidAttributeName(SuperCaseView caseView)
        {
            // Only visible dateTime columns are offered, since Execute only uses values that cast
            // to DateTime.
            return caseView.CaseTable.ColumnList.Where(column => column.DataType == TypeEnum.DateTime && !column.Hidden).Select(column => column.ColumnName).ToArray();
        }

        /// <summary>
        /// This method will provide the process list pulldown box with the list of duration values that are valid to be used as a difference time calculation unit
        /// </summary>
        public static TimeSpanDurationTypeEnum[] GetValidDurationTypes()
        {
            var result = new List<TimeSpanDurationTypeEnum>
            {
                TimeSpanDurationTypeEnum.days,
                TimeSpanDurationTypeEnum.hours,
                TimeSpanDurationTypeEnum.minutes,
                TimeSpanDurationTypeEnum.seconds,
                TimeSpanDurationTypeEnum.weeks,
                TimeSpanDurationTypeEnum.months,
                TimeSpanDurationTypeEnum.years,
                TimeSpanDurationTypeEnum.duration
            };
            return result.ToArray();
        }

        /// <summary>
        /// Check if this operator has already run on the specified log. Used by the UI to determine the state of this operator
        /// </summary>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            return log.CaseTable.HasColumn(NewAttributeName);
        }

        /// <summary>
        /// Load the settings of this enrichment operator from a text value
        /// </summary>
        /// <param name="text">The text that contains the serialized inforamtion for this enrichment operator</param>
        public void LoadSettingsFromText(string text)
        {
            var data = JsonConvert.DeserializeObject<OperatorTimeDifferenceFromCurrentTime>(text);
            if (data != null)
            {
                AttributeName = data.AttributeName;
                AttributeValueAsLastTime = data.AttributeValueAsLastTime;
                DurationType = data.DurationType;
                NewAttributeName = data.NewAttributeName;
                AllowFractionalPeriods = data.AllowFractionalPeriods;
                UseWorkingCalendar = data.UseWorkingCalendar;
            }
        }

        /// <summary>
        /// Save the settings of this enrichment operator to a text value
        /// </summary>
        /// <returns>A text value that can be used to store the settings in the database or a file.</returns>
        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }

    /// <summary>
    /// Enriches the case attribute list with a new calculation that adds days to a given date for each case
    /// </summary>
    public class OperatorDatePlusDays : IEnrichmentOperator
    {
        /// <summary>
        /// <para>
        /// The name of the case attribute we will be adding days to
        /// </para>
        /// </summary>
        public string AttributeName { get; set; }

        /// <summary>
        /// <para>
        /// The name of the attribute that contains the number of days that should be added to the date
        /// </para>
        /// </summary>
        public string AttributeAddDays { get; set; }

        /// <summary>
        /// <para>
        /// The new column we will be added with the new date calculated
        /// </para>
        /// </summary>
        public string NewAttributeName { get; set; }

        /// <summary>
        /// The Operator Name, used for debugging purposes to trace the log. This is automatically specified and should not be adjusted.
        /// </summary>
        [JsonIgnore]
        public string OperatorName
        {
            get
            {
                return GetType().Name;
            }
        }

        /// <summary>
        /// <para>
        /// Execute the log enrichment rule and return the adjusted log
        /// </para>
        /// </summary>
        /// <param name="log">The log that will be enriched</param>
        /// <param name="executionSettings">The engine execution settings that are providing additional resource references</param>
        /// <returns>The enriched log</returns>
        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            if (string.IsNullOrEmpty(AttributeName)) { return log; }
            if (string.IsNullOrEmpty(AttributeAddDays)) { return log; }
            if (string.IsNullOrEmpty(NewAttributeName)) { return log; }

            // The result column is added with no source dependencies, unlike the other operators.
            log.CaseTable.AddColumnLater(NewAttributeName, TypeEnum.DateTime, false, SuperColumnType.Derived, null, null, NewAttributeName, DisplayFormatEnum.ShortDate);

            foreach (var caseRow in log.CaseView.Rows)
            {
                DateTime? dateTo = caseRow.GetValue(AttributeName) as DateTime?;
                // The day count is read as dynamic because the column may be int32, int64, float32
                // or float64. AddDays(double) is bound at run time, so a value such as 1.5 adds 36
                // hours.
                dynamic addDays = caseRow.GetValue(AttributeAddDays);

                // When either input is missing, nothing is written and the case keeps whatever
                // value it already had; it is not set to null.
                if (dateTo.HasValue && addDays != null)
                {
                    // The dynamic call fails at run time if the attribute holds a type that cannot
                    // convert to double. A result outside the DateTime range throws
                    // ArgumentOutOfRangeException.
                    caseRow.SetValue(NewAttributeName, dateTo.Value.AddDays(addDays));
                }
            }
            return log;
        }

        /// <summary>
        /// This method takes the case view as a parameter, and will provide the values that are valid for the  field.
        /// This is used by the UI to create a selection box to pick the available times to calculate from
        /// </summary>
        /// <param name="caseView">The case view</param>
        public static string[] GetValidAttributeName(SuperCaseView caseView)
        {
            return caseView.CaseTable.ColumnList.Where(column => column.DataType == TypeEnum.DateTime && !column.Hidden).Select(column => column.ColumnName).ToArray();
        }

        /// <summary>
        /// This method takes the case view as a parameter, and will provide the numeric attributes that are valid to hold the number of days.
        /// This is used by the UI to create a selection box to pick the number of days to add
        /// </summary>
        /// <param name="caseView">The case view</param>
        public static string[] GetValidAttributeAddDays(SuperCaseView caseView)
        {
            // Only numeric, visible columns are offered, because Execute passes the value straight
            // to AddDays.
            return caseView.CaseTable.ColumnList.Where(column => (column.DataType == TypeEnum.Double || column.DataType == TypeEnum.Single || column.DataType == TypeEnum.Int32 || column.DataType == TypeEnum.Int64) && !column.Hidden).Select(column => column.ColumnName).ToArray();
        }

        /// <summary>
        /// Check if this operator has already run on the specified log. Used by the UI to determine the state of this operator
        /// </summary>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            return log.CaseTable.HasColumn(NewAttributeName);
        }

        /// <summary>
        /// Load the settings of this enrichment operator from a text value
        /// </summary>
        /// <param name="text">The text that contains the serialized inforamtion for this enrichment operator</param>
        public void LoadSettingsFromText(string text)
        {
            // AttributeName, AttributeAddDays and NewAttributeName are the only settings copied
            // over.
            var data = JsonConvert.DeserializeObject<OperatorDatePlusDays>(text);
            if (data != null)
            {
                AttributeName = data.AttributeName;
                AttributeAddDays = data.AttributeAddDays;
                NewAttributeName = data.NewAttributeName;
            }
        }

        /// <summary>
        /// Save the settings of this enrichment operator to a text value
        /// </summary>
        /// <returns>A text value that can be used to store the settings in the database or a file.</returns>
        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
