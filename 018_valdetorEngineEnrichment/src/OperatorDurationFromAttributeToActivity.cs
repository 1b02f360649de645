using Newtonsoft.Json;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Calendar;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.Engine.Types;
using System;
using System.Collections.Generic;
using System.Linq;

#nullable enable

namespace valdetor.Engine.Enrichment
{
    /// <summary>
    /// Calculates the duration of an attribute, until the selected activity.
    /// </summary>
    public class OperatorDurationFromAttributeToActivity : IEnrichmentOperator
    {
        /// <summary>
        /// The attribute name from which you calculate the duration.
        /// </summary>
        public string AttributeName { get; set; }

        /// <summary>
        /// The new name of the attribute to be created.
        /// </summary>
        public string NewAttributeName { get; set; }

        /// <summary>
        /// The selected activity
        /// </summary>
        public string ActivityName { get; set; }

        /// <summary>
        /// Determines if we should use the first or last instance of the activity when calculating the duration.
        /// </summary>
        public FirstOrLastEnum ActivityFirstOrLast { get; set; }

        /// <summary>
        /// Returns the duration type, which time period we use to express the calculated duration.
        /// </summary>
        public TimeSpanDurationTypeEnum DurationType { get; set; } = TimeSpanDurationTypeEnum.TimeSpan;

        /// <summary>
        /// Allows the attribute to have calculated value in fractional parts. e.g. 1.5 hours
        /// </summary>
        public bool AllowFractionalPeriods { get; set; } = false;

        /// <summary>
        /// should the attribute start first in the duration, or the activity?
        /// </summary>
        public bool AttributeShouldComeFirst { get; set; } = true;

        /// <summary>
        /// null uses SuperLog global default, true/false overrides for this operator
        /// </summary>
        public bool? UseWorkingCalendar { get; set; } = null;

        /// <summary>
        /// Holds the filters used to create activity statistics over a subset of the case view
        /// </summary>
        [JsonIgnore]
        public SuperFilterList FilterList { get; set; } = new SuperFilterList();

        public string? FilterListSettings { get; set; } = null;

        [JsonIgnore]
        public string OperatorName { get { return GetType().Name; } }

        /// <summary>
        /// Executes the operator, this is where the column is added to the existing data table
        /// </summary>
        /// <param name="log">The existing log that contains the data table in the Model.</param>
        /// <param name="enrichmentBlockId">The unique Identifier for this enrichment block, used to make sure two enrichement operators with the same name can be ran on the same log.</param>
        /// <param name="executionSettings">The execution settings used to control the operator.</param>
        /// <returns>Returns the modified log date file.</returns>
        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            // Settings are checked before the log is touched, so a misconfigured operator fails
            // without adding a partial column.
            if (string.IsNullOrEmpty(NewAttributeName))
            {
                throw new EnrichmentErrorException("NewAttributeName is null");
            }

            if (string.IsNullOrEmpty(AttributeName))
            {
                throw new EnrichmentErrorException("AttributeName is null");
            }

            if (string.IsNullOrEmpty(ActivityName))
            {
                throw new EnrichmentErrorException("ActivityName is null");
            }

            // A missing source attribute is not an error: the log is returned unchanged and no
            // column is created, so later steps cannot assume the new column exists.
            if (!log.CaseTable.HasColumn(AttributeName))
            {
                return log;
            }

            // Checks the whole log, not only the case table, so the new name cannot shadow an
            // event column of the same name.
            if (log.HasColumn(NewAttributeName))
            {
                throw new EnrichmentErrorException("Column " + NewAttributeName + " is already a column in the log");
            }

            SuperCaseView filteredCaseView = log.CaseView;

            // With no filters the full case view is used; otherwise only the filtered cases get a
            // value and the rest keep the column's empty default.
            if (FilterList.List.Count > 0)
            {
                filteredCaseView = FilterList.Execute(log.CaseView);
            }

            CreateCaseAttribute(log, filteredCaseView);
            return log;
        }

        private void CreateCaseAttribute(SuperLog log, SuperCaseView filteredCaseView)
        {
            ArgumentNullException.ThrowIfNull(NewAttributeName, "NewAttributeName");
            ArgumentNullException.ThrowIfNull(AttributeName, "AttributeName");
            ArgumentNullException.ThrowIfNull(ActivityName, "ActivityName");

            // The column type must match what GetDurationValue returns for the same settings:
            // TimeSpan for TimeSpan, float when fractions are allowed, otherwise int.
            if (DurationType == TimeSpanDurationTypeEnum.TimeSpan)
            {
                // Only the TimeSpan column records the activity as a dependency; the numeric
                // columns list the attribute alone.
                log.CaseTable.AddColumnLater(NewAttributeName, TypeEnum.TimeSpan, false, Model.SuperColumnType.Derived, new string[] { AttributeName }, new string[] { ActivityName }, NewAttributeName, DisplayFormatEnum.TimeSpan);
            }
            else if (AllowFractionalPeriods)
            {
                log.CaseTable.AddColumnLater(NewAttributeName, TypeEnum.Single, false, Model.SuperColumnType.Calculated, new string[] { AttributeName }, null, NewAttributeName, DisplayFormatEnum.Number2);
            }
            else
            {
                log.CaseTable.AddColumnLater(NewAttributeName, TypeEnum.Int32, false, Model.SuperColumnType.Calculated, new string[] { AttributeName }, null, NewAttributeName, DisplayFormatEnum.Number);
            }

            foreach (var row in filteredCaseView.Rows)
            {
                // A value that is not a DateTime becomes null here, and the case is skipped rather
                // than failing.
                var attributeValue = row.GetValue(AttributeName) as DateTime?;
                SuperEventRow? activityRow;
                if (ActivityFirstOrLast == FirstOrLastEnum.First)
                {
                    activityRow = row.GetFirstOrLastEvent(ActivityName, EventSelectionType.First);
                }
                else
                {
                    activityRow = row.GetFirstOrLastEvent(ActivityName, EventSelectionType.Last);
                }

                // Cases without the activity, or with an empty attribute, are left without a
                // value.
                if (activityRow != null && attributeValue.HasValue)
                {
                    TimeSpan? calulation;
                    // The argument order sets the sign: with the attribute first, an activity that
                    // happened before the attribute date gives the reverse order to the
                    // calculator.
                    if (AttributeShouldComeFirst)
                    {
                        // Passing UseWorkingCalendar lets the calculator fall back to the log
                        // default when it is null, so business hours apply only if a calendar step
                        // enabled them.
                        calulation = Model.Calendar.WorkingCalendarCalculator.CalculateDuration(attributeValue.Value, activityRow.TimeRaw, log, UseWorkingCalendar);
                    }
                    else
                    {
                        calulation = Model.Calendar.WorkingCalendarCalculator.CalculateDuration(activityRow.TimeRaw, attributeValue.Value, log, UseWorkingCalendar);
                    }

                    // The calculator can return no duration; such cases stay empty rather than
                    // getting zero.
                    if (calulation.HasValue)
                    {
                        dynamic value = GetDurationValue(DurationType, calulation.Value);
                        row.SetValue(NewAttributeName, value);
                    }
                }
            }
        }

        private object GetDurationValue(TimeSpanDurationTypeEnum durationType, TimeSpan calculatedDuration)
        {
            double? durationValue = null;
            // Switches on the DurationType property, not the durationType parameter; both carry
            // the same value at every call here.
            switch (DurationType)
            {
                case TimeSpanDurationTypeEnum.Seconds:
                    {
                        durationValue = calculatedDuration.TotalSeconds;
                        break;
                    }

                case TimeSpanDurationTypeEnum.Minutes:
                    {
                        durationValue = calculatedDuration.TotalMinutes;
                        break;
                    }

                case TimeSpanDurationTypeEnum.Hours:
                    {
                        durationValue = calculatedDuration.TotalHours;
                        break;
                    }

                case TimeSpanDurationTypeEnum.Days:
                    {
                        durationValue = calculatedDuration.TotalDays;
                        break;
                    }

                case TimeSpanDurationTypeEnum.Weeks:
                    {
                        durationValue = calculatedDuration.TotalDays / 7d;
                        break;
                    }

                // Months assume 365 days split into 12 equal parts, not real calendar months: 73
                // days gives 12 * 73 / 365 = 2.4 months.
                case TimeSpanDurationTypeEnum.CalendarMonths:
                    {
                        durationValue = 12d * (calculatedDuration.TotalDays) / 365d;
                        break;
                    }

                case TimeSpanDurationTypeEnum.Years:
                    {
                        // Years are fixed 365-day periods, so leap years are not counted: 730 days
                        // gives exactly 2.0.
                        durationValue = (calculatedDuration.TotalDays / 365d);
                        break;
                    }

                case TimeSpanDurationTypeEnum.TimeSpan:
                    {
                        return calculatedDuration;
                    }
            }

            if (durationValue.HasValue)
            {
                if (AllowFractionalPeriods)
                {
                    // The float cast keeps about seven significant digits, which loses sub-second
                    // detail on long durations in seconds.
                    return (float)durationValue.Value;
                }
                // The int cast truncates toward zero, so 1.9 hours becomes 1 and -1.9 becomes -1;
                // large second counts can overflow the int range.
                return (int)durationValue.Value;
            }
            // Reached only for a DurationType with no case above.
            throw new ArgumentOutOfRangeException("calculatedDuration");
        }

        /// <summary>
        /// The duration types GetDurationValue converts to.
        /// </summary>
        public static TimeSpanDurationTypeEnum[] GetValidDurationTypes()
        {
            return new[] { TimeSpanDurationTypeEnum.TimeSpan, TimeSpanDurationTypeEnum.Seconds, TimeSpanDurationTypeEnum.Minutes, TimeSpanDurationTypeEnum.Hours, TimeSpanDurationTypeEnum.Days, TimeSpanDurationTypeEnum.Weeks, TimeSpanDurationTypeEnum.CalendarMonths, TimeSpanDurationTypeEnum.Years };
        }

        /// <summary>
        /// Provides a listing of all valid attribute names that can be used on this enrichment.
        /// </summary>
        /// <param name="caseView">The case view used to find the valid attribute list.</param>
        /// <returns>A listing of attribute names that can be used as the AttributeName property.</returns>
        public static string[] GetValidAttributeName(SuperCaseView caseView)
        {
            // Only visible DateTime case columns are offered, matching the DateTime read in
            // CreateCaseAttribute.
            return caseView.CaseTable.ColumnList.Where(p => (p.DataType == valdetor.Engine.Model.TypeEnum.DateTime) && !p.Hidden).Select(column => column.ColumnName).ToArray();
        }

        /// <summary>
        /// Determines if the enrichment is already in the log.
        /// </summary>
        /// <param name="log">The log to check for the enrichment.</param>
        /// <returns>true if the enrichment already exists, false otherwise.</returns>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            return log.CaseTable.HasColumn(NewAttributeName);
        }

        /// <summary>
        /// The method to load the settings from a string. The text to load the settings from provided as input parameter.
        /// </summary>
        /// <param name="text">The json as text to load the operator settings from.</param>
        public void LoadSettingsFromText(string text)
        {
            // Properties are copied one by one from a separate instance, so the filters are loaded
            // into this operator's own FilterList and not replaced.
            var loadedSettings = Newtonsoft.Json.JsonConvert.DeserializeObject<OperatorDurationFromAttributeToActivity>(text);
            if (loadedSettings != null)
            {
                this.AttributeName = loadedSettings.AttributeName;
                this.ActivityName = loadedSettings.ActivityName;
                this.ActivityFirstOrLast = loadedSettings.ActivityFirstOrLast;
                this.NewAttributeName = loadedSettings.NewAttributeName;
                this.DurationType = loadedSettings.DurationType;
                this.AllowFractionalPeriods = loadedSettings.AllowFractionalPeriods;
                this.AttributeShouldComeFirst = loadedSettings.AttributeShouldComeFirst;
                this.UseWorkingCalendar = loadedSettings.UseWorkingCalendar;
                // Filters are kept as nested JSON text because FilterList itself is excluded from
                // serialization.
                if (loadedSettings.FilterListSettings != null)
                {
                    FilterList.LoadSettingsFromText(loadedSettings.FilterListSettings);
                }
            }
        }

        /// <summary>
        /// The method to save the settings from the operator into string. The text is returned as operator output parameter.
        /// </summary>
        /// <returns>Returns the Json string presentation of the settings applied to this calculators.filter.</returns>
        public string SaveSettingsToString()
        {
            // The filter text is refreshed before serializing so the saved JSON matches the
            // filters now in use.
            FilterListSettings = FilterList.SaveSettingsToString();
            return ValdetorJson.SerializeObject(this);
        }
    }
}
