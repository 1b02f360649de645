using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Calendar;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.Engine.Enrichment
{
/// <summary>
/// This operator is used to calculate the duration between any two activities by selecting the activity name and if it's a first or
/// last occurrence.
/// </summary>
    public class OperatorDurationBetweenActivities : IEnrichmentOperator
    {
        /// <summary>
        /// Sentinel activity name that resolves to the first event of the case.
        /// </summary>
        public const string StartSentinel = "~Start~";

        /// <summary>
        /// Sentinel activity name that resolves to the last event of the case.
        /// </summary>
        public const string EndSentinel = "~End~";

        /// <summary>
        /// The operator name.  By default, it is the name of the class itself.  Having this pointed to the class itself makes
        /// it easier to refactor and not have to change the name in multiple places on the class.  When using Newtonsoft to serialize 
        /// and deserialize JSON this is ignored so it is not serialized with all of the settings.
        /// </summary>
        [JsonIgnore]
        public string OperatorName { get { return this.GetType().Name; } }

        /// <summary>
        /// This is the name of the first activity to base the calculation of duration.  This must be a name of an activity
        /// that exists in the event log.  
        /// </summary>
        public string FirstActivityName { get; set; }

        /// <summary>
        /// This indicates we should use the first or last event with the first activity name.  If first/last is 
        /// indicated, that means the first or last activity of that activity type for that case is used.
        /// </summary>
        public FirstOrLastEnum FirstActivityFirstOrLast { get; set; }

        /// <summary>
        /// The second activity make match the first, to make it easier to measure the time between two occurrences
        /// of the same activity.
        /// </summary>
        public string SecondActivityName { get; set; }

        /// <summary>
        /// This indicates we should use the first or last event with the second activity name.
        /// </summary>
        public FirstOrLastEnum SecondActivityFirstOrLast { get; set; }

        /// <summary>
        /// This is the name of the new attribute that we are going to create.  The duration (sla time) will be stored in this new attribute.  The name must be 
        /// unique and one that does not already exist in the log.
        /// </summary>
        public string NewAttributeName { get; set; }

        #region Multiple-Activity Support

        /// <summary>
        /// When true, uses FirstActivityNames/SecondActivityNames (OR-matching with first/last selection)
        /// instead of single FirstActivityName/SecondActivityName.
        /// </summary>
        public bool UseMultipleActivities { get; set; }

        /// <summary>
        /// Multiple activity names to match for the start event. Uses OR matching (matches any activity in the list).
        /// First/Last selection determines which event to use when multiple match.
        /// </summary>
        public string[] FirstActivityNames { get; set; }

        /// <summary>
        /// Multiple activity names to match for the end event. Uses OR matching (matches any activity in the list).
        /// First/Last selection determines which event to use when multiple match.
        /// </summary>
        public string[] SecondActivityNames { get; set; }

        #endregion // Multiple-Activity Support

        #region Working Calendar Support

        /// <summary>
        /// When true, uses the working calendar to calculate business hours only (excludes weekends, holidays, and off-hours).
        /// When false, uses calendar (24/7) duration.
        /// When null, defers to the project setting (Project.UseWorkingCalendarForDurations).
        /// </summary>
        public bool? UseWorkingCalendar { get; set; }

        #endregion // Working Calendar Support

        #region Operator Execute Function

        /// <summary>
        /// Runs the Duration BetweenActivities enrichment and returns the updated log.
        /// </summary>
        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            if (UseMultipleActivities)
            {
                return ExecuteMultipleActivities(log);
            }

            return ExecuteSingleActivity(log);
        }

        /// <summary>
        /// Executes with single activity names (original behavior).
        /// </summary>
        private SuperLog ExecuteSingleActivity(SuperLog log)
        {
            // Make sure we have selected activities, if not return without processing.
            if (string.IsNullOrEmpty(FirstActivityName))
            {
                return log;
            }

            if (string.IsNullOrEmpty(SecondActivityName))
            {
                return log;
            }

            // Sentinel activity names (~Start~/~End~) bypass the existence check
            var firstIsSentinel = FirstActivityName == StartSentinel || FirstActivityName == EndSentinel;
            var secondIsSentinel = SecondActivityName == StartSentinel || SecondActivityName == EndSentinel;

            if (!firstIsSentinel)
            {
                // Make sure the first selected attribute actually exists in the log
                if (!log.CaseView.GetAllEvents().Any(e => e.Activity == FirstActivityName))
                {
                    return log;
                }
            }

            if (!secondIsSentinel)
            {
                // Make sure the second selected attribute actually exists in the log
                if (!log.CaseView.GetAllEvents().Any(e => e.Activity == SecondActivityName))
                {
                    return log;
                }
            }

            if (NewAttributeName == null)
            {
                throw new ArgumentNullException(nameof(NewAttributeName));
            }

            // The two activity names are recorded as the source of the new attribute, and a
            // sentinel name is recorded as it stands.
            log.CaseTable.AddColumnLater(NewAttributeName, TypeEnum.TimeSpan, false, SuperColumnType.Calculated,
                new string[] { "ActivityTime" }, new string[] { FirstActivityName, SecondActivityName }, NewAttributeName,
                DisplayFormatEnum.TimeSpan);

            foreach (var caseRow in log.CaseView.Rows)
            {
                // Resolve activities - handles sentinel names (~Start~/~End~) via case boundaries
                var firstActivityRow = ResolveSingleEvent(caseRow, FirstActivityName, FirstActivityFirstOrLast);
                var secondActivityRow = ResolveSingleEvent(caseRow, SecondActivityName, SecondActivityFirstOrLast);

                // Both must resolve for this case
                if (firstActivityRow != null && secondActivityRow != null)
                {
                    // Use working calendar if enabled (business hours only), otherwise calendar duration
                    var sla = WorkingCalendarCalculator.CalculateDuration(
                        firstActivityRow.TimeRaw, secondActivityRow.TimeRaw, log, UseWorkingCalendar);
                    caseRow.SetValue(NewAttributeName, sla);
                }
                // Otherwise we leave this case alone
            }

            // Return back the complete updated log
            return log;
        }

        /// <summary>
        /// Executes with multiple activity names (OR-matching).
        /// </summary>
        private SuperLog ExecuteMultipleActivities(SuperLog log)
        {
            // Validate multi-activity settings
            if (FirstActivityNames == null || FirstActivityNames.Length == 0)
            {
                return log;
            }

            if (SecondActivityNames == null || SecondActivityNames.Length == 0)
            {
                return log;
            }

            // Default to First if not set
            var firstOrLast = FirstActivityFirstOrLast == default(FirstOrLastEnum)
                ? FirstOrLastEnum.First
                : FirstActivityFirstOrLast;

            var secondOrLast = SecondActivityFirstOrLast == default(FirstOrLastEnum)
                ? FirstOrLastEnum.Last
                : SecondActivityFirstOrLast;

            if (NewAttributeName == null)
            {
                throw new ArgumentNullException(nameof(NewAttributeName));
            }

            // Build array of source attributes for lineage tracking
            var allActivityNames = FirstActivityNames.Concat(SecondActivityNames).ToArray();
            log.CaseTable.AddColumnLater(NewAttributeName, TypeEnum.TimeSpan, false, SuperColumnType.Calculated,
                new string[] { "ActivityTime" }, allActivityNames, NewAttributeName,
                DisplayFormatEnum.TimeSpan);

            foreach (var caseRow in log.CaseView.Rows)
            {
                // Find matching events (OR-match: any activity in the list)
                var firstEvent = ResolveMultipleEvents(caseRow, FirstActivityNames, firstOrLast);
                var secondEvent = ResolveMultipleEvents(caseRow, SecondActivityNames, secondOrLast);

                // Both must resolve for this case
                if (firstEvent != null && secondEvent != null)
                {
                    var duration = WorkingCalendarCalculator.CalculateDuration(
                        firstEvent.TimeRaw, secondEvent.TimeRaw, log, UseWorkingCalendar);
                    caseRow.SetValue(NewAttributeName, duration);
                }
            }

            return log;
        }

        /// <summary>
        /// Resolves a single event from a case using activity name and First/Last selection.
        /// Handles sentinel activity names (~Start~/~End~) by returning case boundary events.
        /// </summary>
        private static SuperEventRow ResolveSingleEvent(SuperCaseRow caseRow, string activityName, FirstOrLastEnum firstOrLast)
        {
            // Handle sentinel activity names - resolve to case boundaries
            if (activityName == StartSentinel)
            {
                // These take the first and last event in the stored order of the case, not by
                // time, and they return null for a case with no events.
                return caseRow.Events.FirstOrDefault();
            }

            if (activityName == EndSentinel)
            {
                return caseRow.Events.LastOrDefault();
            }

            // Any value other than First, including None, selects the last occurrence.
            if (firstOrLast == FirstOrLastEnum.First)
            {
                return caseRow.GetFirstOrLastEvent(activityName, EventSelectionType.First);
            }

            return caseRow.GetFirstOrLastEvent(activityName, EventSelectionType.Last);
        }

        /// <summary>
        /// Resolves an event from a case by matching any activity name in the list.
        /// First/Last determines which event to select when multiple match.
        /// </summary>
        private static SuperEventRow ResolveMultipleEvents(SuperCaseRow caseRow, string[] activityNames, FirstOrLastEnum firstOrLast)
        {
            // Events are ordered by time here, not by their stored order; events with the same
            // time keep their stored order because OrderBy and OrderByDescending are stable.
            var matchingEvents = caseRow.Events.Where(e => activityNames.Contains(e.Activity));

            // Any value other than First, including None, selects the latest matching event.
            if (firstOrLast != FirstOrLastEnum.First)
            {
                return matchingEvents.OrderByDescending(e => e.TimeRaw).FirstOrDefault();
            }

            return matchingEvents.OrderBy(e => e.TimeRaw).FirstOrDefault();
        }

        /// <summary>
        /// Compute durations between two activities for each case using the activity selection configuration.
        /// DateTime to DateTime: full TimeSpan
        /// DateTime to Date or Date to Date: TimeSpan with time component = 0
        /// </summary>
        public static TimeSpan[] GetDurations(SuperCaseView caseView, string activityName1, FirstOrLastEnum firstOrLast1,
            string activityName2, FirstOrLastEnum firstOrLast2)
        {
            var results = new List<TimeSpan>();

            foreach (var caseRow in caseView.Rows)
            {
                // Find the first event
                SuperEventRow firstEvent;
                if (firstOrLast1 == FirstOrLastEnum.First)
                {
                    firstEvent = caseRow.GetFirstOrLastEvent(activityName1, EventSelectionType.First);
                }
                else
                {
                    firstEvent = caseRow.GetFirstOrLastEvent(activityName1, EventSelectionType.Last);
                }

                // Second event
                SuperEventRow secondEvent;
                if (firstOrLast2 == FirstOrLastEnum.First)
                {
                    secondEvent = caseRow.GetFirstOrLastEvent(activityName2, EventSelectionType.First);
                }
                else
                {
                    secondEvent = caseRow.GetFirstOrLastEvent(activityName2, EventSelectionType.Last);
                }

                if (firstEvent != null && secondEvent != null)
                {
                    // A time of exactly midnight on either event is treated as a date-only value,
                    // so both ends are cut to whole days. For example, 03-01 00:00 to 03-02 15:30
                    // gives 1 day, not 1 day 15:30.
                    if (firstEvent.TimeRaw.TimeOfDay == TimeSpan.Zero || secondEvent.TimeRaw.TimeOfDay == TimeSpan.Zero)
                    {
                        results.Add(secondEvent.TimeRaw.Date - firstEvent.TimeRaw.Date);
                    }
                    else
                    {
                        results.Add(secondEvent.TimeRaw - firstEvent.TimeRaw);
                    }
                }
            }

            return results.ToArray();
        }

        /// <summary>
        /// Checks to see if the current filter has already been calculated.  Return true if the attribute name being created is already present.
        /// </summary>
        /// <param name="log"></param>
        /// <returns></returns>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            return log.CaseTable.HasColumn(NewAttributeName);
        }

        #endregion // Operator Execute Function

        #region Load and Save Settings

        /// <summary>
        /// Instructs the enrichment operator to load all of the operator settings from the provided string.  Should be the string
        /// generated by the SaveSettingsToString function.
        /// </summary>
        /// <param name="text">The string holding the serialized settings to be loaded, generated from the SaveSettingsToString function.</param>
        public void LoadSettingsFromText(string text)
        {
            var loaded = JsonConvert.DeserializeObject<OperatorDurationBetweenActivities>(text);
            if (loaded != null)
            {
                this.FirstActivityName = loaded.FirstActivityName;
                this.FirstActivityFirstOrLast = loaded.FirstActivityFirstOrLast;
                this.SecondActivityName = loaded.SecondActivityName;
                this.SecondActivityFirstOrLast = loaded.SecondActivityFirstOrLast;
                this.NewAttributeName = loaded.NewAttributeName;
                this.UseWorkingCalendar = loaded.UseWorkingCalendar;
                this.UseMultipleActivities = loaded.UseMultipleActivities;
                this.FirstActivityNames = loaded.FirstActivityNames;
                this.SecondActivityNames = loaded.SecondActivityNames;
            }
        }

        /// <summary>
        /// Save the internal settings of this operator and return them as a string.  These can be loaded back into another identical
        /// enrichment operator to make it exact.
        /// </summary>
        /// <returns>This returns a multi-line string of text that can be loaded into another like operator</returns>
        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
        #endregion // Load and Save Settings
    }

    /// <summary>
    /// Used by the category step to label durations that fall from LowerRange, included, up to
    /// UpperRange, excluded.
    /// </summary>
    public class NamedDurationRange
    {
        public string Name { get; set; }

        public TimeSpan LowerRange { get; set; }
        public TimeSpan UpperRange { get; set; }
    }

    /// <summary>
    //  This operator is used to calculate the duration between any two activities by selecting the activity name and if it's a first or
    //  last occurrence.  This operator then creates a category attribute based on the operation of median and mad where it measures,
    //  fast, normal, slow and extreme values.
    /// </summary>
    public class OperatorDurationBetweenActivitiesWithCategory : IEnrichmentOperator
    {
        /// <summary>
        /// The operator name.  By default, it is the name of the class itself.  Having this pointed to the class itself makes
        /// it easier to refactor and not have to change the name in multiple places on the class.  When using Newtonsoft to serialize 
        /// and deserialize JSON this is ignored so it is not serialized with all of the settings.
        /// </summary>
        [JsonIgnore]
        public string OperatorName { get { return this.GetType().Name; } }

        /// <summary>
        /// This is the name of the first activity to base the calculation of duration.  This must be a name of an activity
        /// that exists in the event log.  
        /// </summary>
        public string FirstActivityName { get; set; }

        /// <summary>
        /// This indicates we should use the first or last event with the first activity name.  If first/last is 
        /// indicated, that means the first or last activity of that activity type for that case is used.
        /// </summary>
        public FirstOrLastEnum FirstActivityFirstOrLast { get; set; }

        /// <summary>
        /// The second activity make match the first, to make it easier to measure the time between two occurrences
        /// of the same activity.
        /// </summary>
        public string SecondActivityName { get; set; }

        /// <summary>
        /// This indicates we should use the first or last event with the second activity name.
        /// </summary>
        public FirstOrLastEnum SecondActivityFirstOrLast { get; set; }

        /// <summary>
        /// This is the name of the new attribute that we are going to create.  The duration (sla time) will be stored in this new attribute.  The name must be 
        /// unique and one that does not already exist in the log.
        /// </summary>
        public string NewAttributeName { get; set; }

        /// <summary>
        /// This indicates that we should automatically create a categorical attribute that will have values of
        /// Fast, normal, slow or extreme. 
        /// </summary>
        public bool AutoCategory { get; set; } = true;

        #region Working Calendar Support

        /// <summary>
        /// When true, uses the working calendar to calculate business hours only (excludes weekends, holidays, and off-hours).
        /// When false, uses calendar (24/7) duration.
        /// When null, defers to the project setting (Project.UseWorkingCalendarForDurations).
        /// </summary>
        public bool? UseWorkingCalendar { get; set; }

        #endregion // Working Calendar Support

        #region Operator Execute Function

        /// <summary>
        /// This excecute function is called by valdetor Studio when this enrichment is run.  It will use the
        /// settings for start and end activities as well as first or last to script each sla.  The returned
        /// SuperLog that is passed into this function is modified by this operator and the modified log is 
        /// then returned from this function for other process to use.
        /// </summary>
        /// <param name="log">The original SuperLog, which our operator will modify and then return.</param>
        /// <param name="enrichmentBlockId"></param>
        /// <param name="executionSettings"></param>
        /// <returns></returns>
        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            // This throws before the activities are checked, unlike the single duration operator,
            // which checks the activities first and returns quietly.
            if (this.NewAttributeName == null)
            {
                throw new ArgumentNullException("NewAttributeName == null");
            }

            // Make sure we have selected activities, if not return without processing.
            if (string.IsNullOrEmpty(FirstActivityName))
            {
                return log;
            }

            if (string.IsNullOrEmpty(SecondActivityName))
            {
                return log;
            }

            var durations = new List<TimeSpan>();
            var measuredCases = new List<SuperCaseRow>();

            log.CaseTable.AddColumnLater(NewAttributeName, TypeEnum.TimeSpan, false, SuperColumnType.Calculated,
                new string[] { "ActivityTime" }, new string[] { FirstActivityName, SecondActivityName }, NewAttributeName,
                DisplayFormatEnum.TimeSpan);

            // The category attribute name comes from the duration name, so a duration attribute
            // "Lead" gives "Lead - Category".
            var newCategoryColumnName = NewAttributeName + " - Category";
            log.CaseTable.AddColumnLater(newCategoryColumnName, TypeEnum.String, false, SuperColumnType.Calculated,
                new string[] { "ActivityTime" }, new string[] { FirstActivityName, SecondActivityName }, newCategoryColumnName,
                DisplayFormatEnum.TimeSpan);

            foreach (var caseRow in log.CaseView.Rows)
            {
                SuperEventRow firstActivityRow;
                SuperEventRow secondActivityRow;

                if (FirstActivityFirstOrLast == FirstOrLastEnum.First)
                {
                    firstActivityRow = caseRow.GetFirstOrLastEvent(FirstActivityName, EventSelectionType.First);
                }
                else
                {
                    firstActivityRow = caseRow.GetFirstOrLastEvent(FirstActivityName, EventSelectionType.Last);
                }

                if (SecondActivityFirstOrLast == FirstOrLastEnum.First)
                {
                    secondActivityRow = caseRow.GetFirstOrLastEvent(SecondActivityName, EventSelectionType.First);
                }
                else
                {
                    secondActivityRow = caseRow.GetFirstOrLastEvent(SecondActivityName, EventSelectionType.Last);
                }

                if (firstActivityRow != null && secondActivityRow != null)
                {
                    // Use working calendar if enabled (business hours only), otherwise calendar duration
                    var sla = WorkingCalendarCalculator.CalculateDuration(
                        firstActivityRow.TimeRaw, secondActivityRow.TimeRaw, log, UseWorkingCalendar);
                    caseRow.SetValue(NewAttributeName, sla);
                    // The two lists are filled together: durations holds only the durations that were
                    // actually computed and feeds the median and MAD, and measuredCases holds the cases
                    // that receive a category.
                    durations.Add(sla);
                    measuredCases.Add(caseRow);
                }
                // Otherwise we leave this case alone
            }

            // When no case has both events, both lists are empty; what Median and MAD return for
            // an empty list decides whether this step throws.
            var median = SuperMath.SuperStatistics.Median(durations);
            var mad = SuperMath.SuperStatistics.MAD(durations);

            var ranges = new List<NamedDurationRange>();

            // With a median of 10 h and a MAD of 2 h the bands are: Fast below 8 h, Normal from 8
            // h up to 12 h, Slow from 12 h up to 14 h, and Extreme from 14 h on.
            var normal = new NamedDurationRange() { Name = "Normal", LowerRange = median - mad, UpperRange = median + mad };
            ranges.Add(normal);

            // The lower bound is the most negative TimeSpan, so negative durations from reversed
            // events are labeled Fast.
            var fast = new NamedDurationRange() { Name = "Fast", LowerRange = -TimeSpan.MaxValue, UpperRange = median - mad };
            ranges.Add(fast);

            var slow = new NamedDurationRange() { Name = "Slow", LowerRange = median + mad, UpperRange = median + (2 * mad) };
            ranges.Add(slow);

            // Because every upper bound is exclusive, a duration exactly equal to
            // TimeSpan.MaxValue gets no category.
            var extreme = new NamedDurationRange() { Name = "Extreme", LowerRange = median + (2 * mad), UpperRange = TimeSpan.MaxValue };
            ranges.Add(extreme);

            foreach (var range in ranges)
            {
                // The duration is read back from the case rather than taken from durations, so it has
                // to be stored by SetValue first. When MAD is zero, the Normal and Slow bands are
                // empty and every duration at or above the median is labeled Extreme.
                foreach (var caseRow in from c in measuredCases
                                        let duration = c.GetValue(NewAttributeName) as TimeSpan?
                                        where duration.HasValue && duration.Value >= range.LowerRange && duration.Value < range.UpperRange
                                        select c)
                {
                    caseRow.SetValue(newCategoryColumnName, range.Name);
                }
            }

            // Return back the complete updated log
            return log;
        }

        /// <summary>
        /// Checks to see if the current filter has already been calculated.  Return true if the attribute name being created is already present.
        /// </summary>
        /// <param name="log"></param>
        /// <returns></returns>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            return log.CaseTable.HasColumn(NewAttributeName);
        }

        #endregion // Operator Execute Function

        #region Load and Save Settings

        /// <summary>
        /// Instructs the enrichment operator to load all of the operator settings from the provided string.  Should be the string
        /// generated by the SaveSettingsToString function.
        /// </summary>
        /// <param name="text">The string holding the serialized settings to be loaded, generated from the SaveSettingsToString function.</param>
        public void LoadSettingsFromText(string text)
        {
            var loaded = JsonConvert.DeserializeObject<OperatorDurationBetweenActivitiesWithCategory>(text);
            if (loaded != null)
            {
                this.FirstActivityName = loaded.FirstActivityName;
                this.FirstActivityFirstOrLast = loaded.FirstActivityFirstOrLast;
                this.SecondActivityName = loaded.SecondActivityName;
                this.SecondActivityFirstOrLast = loaded.SecondActivityFirstOrLast;
                this.NewAttributeName = loaded.NewAttributeName;
                // AutoCategory is saved and loaded, but Execute always creates the category
                // attribute whatever its value.
                this.AutoCategory = loaded.AutoCategory;
                this.UseWorkingCalendar = loaded.UseWorkingCalendar;
            }
        }

        /// <summary>
        /// Save the internal settings of this operator and return them as a string.  These can be loaded back into another identical
        /// enrichment operator to make it exact.
        /// </summary>
        /// <returns>This returns a multi-line string of text that can be loaded into another like operator</returns>
        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
        #endregion // #region LoadAndSaveSettings
    }
}
