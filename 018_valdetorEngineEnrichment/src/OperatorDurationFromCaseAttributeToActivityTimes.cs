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
    /// For a dataset with individual activity times, calculate the time from a case attribute for each activity
    /// </summary>
    public class OperatorDurationFromCaseAttributeToActivityTimes : IEnrichmentOperator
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
        /// should the attribute start first in the duration, or the event?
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
            // ActivityName is not checked here because this step uses every event of the case, not
            // one chosen activity.
            if (string.IsNullOrEmpty(NewAttributeName))
            {
                throw new EnrichmentErrorException("NewAttributeName is null");
            }

            if (string.IsNullOrEmpty(AttributeName))
            {
                throw new EnrichmentErrorException("AttributeName is null");
            }

            // A missing source attribute returns the log unchanged, with no column added.
            if (!log.CaseTable.HasColumn(AttributeName))
            {
                return log;
            }

            // Checked against the whole log because the new column goes into the event table while
            // the source is a case attribute.
            if (log.HasColumn(NewAttributeName))
            {
                throw new EnrichmentErrorException("Column " + NewAttributeName + " is already a column in the log");
            }

            SuperCaseView filteredCaseView = log.CaseView;

            // Only events of cases in the filtered view get a value; the rest stay empty.
            if (FilterList.List.Count > 0)
            {
                filteredCaseView = FilterList.Execute(log.CaseView);
            }

            CreateEventAttribute(log, filteredCaseView);
            return log;
        }

        private void CreateEventAttribute(SuperLog log, SuperCaseView filteredCaseView)
        {
            ArgumentNullException.ThrowIfNull(NewAttributeName, "NewAttributeName");
            ArgumentNullException.ThrowIfNull(AttributeName, "AttributeName");

            // The column goes on the event table, one value per event, and its type must match
            // what GetDurationValue returns.
            if (DurationType == TimeSpanDurationTypeEnum.TimeSpan)
            {
                log.EventTable.AddColumnLater(NewAttributeName, TypeEnum.TimeSpan, false, Model.SuperColumnType.Derived, new string[] { AttributeName }, null, NewAttributeName, DisplayFormatEnum.TimeSpan);
            }
            else if (AllowFractionalPeriods)
            {
                log.EventTable.AddColumnLater(NewAttributeName, TypeEnum.Single, false, Model.SuperColumnType.Calculated, new string[] { AttributeName }, null, NewAttributeName, DisplayFormatEnum.Number2);
            }
            else
            {
                log.EventTable.AddColumnLater(NewAttributeName, TypeEnum.Int32, false, Model.SuperColumnType.Calculated, new string[] { AttributeName }, null, NewAttributeName, DisplayFormatEnum.Number);
            }

            foreach (var row in filteredCaseView.Rows)
            {
                // A case value that is not a DateTime becomes null and all events of that case are
                // skipped.
                var attributeValue = row.GetValue(AttributeName) as DateTime?;

                if (attributeValue.HasValue)
                {
                    // Every event gets a value; ActivityName and ActivityFirstOrLast are loaded
                    // and saved but never read in this step.
                    foreach (var eventRow in row.Events)
                    {
                        // The result is used as a plain TimeSpan, so every event in a case with a
                        // date attribute always gets a value.
                        TimeSpan calulation;
                        // With the attribute first, events before the attribute date give the
                        // reverse order to the calculator.
                        if (AttributeShouldComeFirst)
                        {
                            calulation = Model.Calendar.WorkingCalendarCalculator.CalculateDuration(attributeValue.Value, eventRow.TimeRaw, log, UseWorkingCalendar);
                        }
                        else
                        {
                            calulation = Model.Calendar.WorkingCalendarCalculator.CalculateDuration(eventRow.TimeRaw, attributeValue.Value, log, UseWorkingCalendar);
                        }

                        dynamic value = GetDurationValue(DurationType, calulation);
                        eventRow.SetValue(NewAttributeName, value);
                    }
                }
            }
        }

        private object GetDurationValue(TimeSpanDurationTypeEnum durationType, TimeSpan calculatedDuration)
        {
            double? durationValue = null;
            // Switches on the DurationType property; every call passes that same value as the
            // parameter.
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

                // Months are 1/12 of a 365-day year: 36.5 days gives 1.2 months.
                case TimeSpanDurationTypeEnum.CalendarMonths:
                    {
                        durationValue = 12d * (calculatedDuration.TotalDays) / 365d;
                        break;
                    }

                case TimeSpanDurationTypeEnum.Years:
                    {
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
                    return (float)durationValue.Value;
                }
                // Truncates toward zero: 2.7 days becomes 2 when fractions are not allowed.
                return (int)durationValue.Value;
            }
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
            // Only visible DateTime case columns are offered, matching the DateTime read per case.
            return caseView.CaseTable.ColumnList.Where(p => (p.DataType == valdetor.Engine.Model.TypeEnum.DateTime) && !p.Hidden).Select(column => column.ColumnName).ToArray();
        }

        /// <summary>
        /// Determines if the enrichment is already in the log.
        /// </summary>
        /// <param name="log">The log to check for the enrichment.</param>
        /// <returns>true if the enrichment already exists, false otherwise.</returns>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            // The new column lives on the event table, so this checks the event table for the name.
            return log.EventTable.HasColumn(NewAttributeName);
        }

        /// <summary>
        /// The method to load the settings from a string. The text to load the settings from provided as input parameter.
        /// </summary>
        /// <param name="text">The json as text to load the operator settings from.</param>
        public void LoadSettingsFromText(string text)
        {
            var loadedSettings = Newtonsoft.Json.JsonConvert.DeserializeObject<OperatorDurationFromCaseAttributeToActivityTimes>(text);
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
                // Filters arrive as nested JSON text because FilterList is excluded from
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
            // The filter text is refreshed first so the saved JSON reflects the current filters.
            FilterListSettings = FilterList.SaveSettingsToString();
            return ValdetorJson.SerializeObject(this);
        }
    }
}
