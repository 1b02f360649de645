/*
 * Turns a relative period setting into a fixed start day and end day: the last N days, weeks,
 * months or years, optionally only completed ones. Both days are measured from the log's company
 * current time. The actual filtering is handed to FilterDateRange with the same activity, filter
 * type and remove flag. Settings round-trip through JSON, and no description or validation is
 * provided.
 */
using valdetor.SuperLogging;
using Newtonsoft.Json;
using System;
using valdetor.Engine;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.FilterAndCalculator.Filter.Event;
using valdetor.Types;
using valdetor.Types.Helpers;

namespace valdetor.Engine.FilterAndCalculator.Filter.Time
{
    public class FilterPeriod : IFilter
    {
        public event FilterProgressChangedEventHandler ProgressEvent;

        /// <summary>
        /// Defines what period type we use (Day, Week, Month or Year)
        /// </summary>
        public FilterPeriodEnum PeriodType { get; set; } = FilterPeriodEnum.PeriodMonth;

        /// <summary>
        /// Activity with which this filter should be applied
        /// </summary>
        public string ActivityName { get; set; } = string.Empty;

        /// <summary>
        /// Instatiates the FilterPeriod
        /// </summary>
        public FilterPeriod()
        {
        }

        /// <summary>
        /// Define how many periods we want to look back
        /// </summary>
        public int NumberOfPeriods { get; set; } = 0;

        /// <summary>
        /// Defines if only completed periods are taken into account
        /// </summary>
        public bool OnlyCompletedPeriods { get; set; } = false;

        /// <summary>
        /// Defines if we should remove (true) or keep (false) the cases found by the filter
        /// </summary>
        public bool RemoveFilter { get; set; } = false;

        /// <summary>
        /// Passed unchanged to FilterDateRange as its third constructor argument.
        /// </summary>
        public ETimeFilterType FilterType { get; set; }

        public string ToEnglish(SuperCaseView caseView)
        {
            return null;
        }

        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }

        public SuperCaseView Filter(SuperCaseView caseView)
        {
            if (caseView == null) throw new ArgumentNullException(nameof(caseView));

            if (caseView.Rows.Count == 0)
                return caseView;

            // Only the calendar day of the current time is used, so every range below is built
            // from whole days.
            DateTime nowTime = caseView.Log.GetCompanyCurrentDateTime();
            var today = nowTime.Date;

            // Both bounds start at today, so a PeriodType not handled in the switch yields a range
            // of just today.
            DateTime endDate = today, startDate = today;
            switch (PeriodType)
            {
                case FilterPeriodEnum.PeriodDay:
                    endDate = today;
                    // Today counts as the first period, so with 3 periods the range runs from two
                    // days ago through today. With 0 periods the start lands one day after the
                    // end.
                    startDate = endDate.AddDays(-NumberOfPeriods).AddDays(1);
                    break;
                case FilterPeriodEnum.PeriodWeek:
                    var x = today;
                    if (OnlyCompletedPeriods)
                    {
                        // Completed weeks end on Sunday: the end steps back one day at a time to
                        // the most recent Sunday, or stays at today if today is Sunday.
                        if (x.DayOfWeek == DayOfWeek.Sunday)
                        {
                            endDate = x;
                        }
                        else
                        {
                            endDate = x;
                            while (endDate.DayOfWeek != DayOfWeek.Sunday)
                            {
                                endDate = endDate.AddDays(-1);
                            }
                        }
                        // With 2 periods this spans 14 days, starting on the Monday 13 days before
                        // that Sunday.
                        startDate = endDate.AddDays(-7 * NumberOfPeriods + 1);
                    }
                    else
                    {
						endDate = today;
						// Open weeks are 7 days per period ending today, whatever the weekday.
						startDate = endDate.AddDays(-7 * NumberOfPeriods + 1);
					}
                    break;
                case FilterPeriodEnum.PeriodMonth:
                    var y = today;
                    if (OnlyCompletedPeriods)
                    {
                        var thisMonthStart = new DateTime(y.Year, y.Month, 1);
                        // If tomorrow falls in another month, today is the month's last day, so
                        // the current month counts as completed and is included.
                        if (y.Month != y.AddDays(1).Month)
                        {
                            endDate = y;
                            // With 3 periods the range starts on the first day of the month two
                            // months back, covering three whole months.
                            startDate = thisMonthStart.AddMonths(-(NumberOfPeriods - 1));
                        }
                        else
                        {
                            // Completed months end with the previous month, unless today is the
                            // last day of this one, and reach back NumberOfPeriods months.
                            endDate = thisMonthStart.AddDays(-1);
                            // For example, in month 5 with 3 periods the end is the last day of
                            // month 4 and the start is the first day of month 2.
                            startDate = new DateTime(endDate.Year, endDate.Month, 1).AddMonths(-(NumberOfPeriods - 1));
                        }
                    }
                    else
                    {
	                    endDate = today;
	                    // Open months: with 1 period the start is one month back plus a day, so
	                    // the range is one month long and includes today.
	                    startDate = endDate.AddMonths(-NumberOfPeriods).AddDays(1);
                    }
                    break;
                case FilterPeriodEnum.PeriodYear:
                    var z = today;
                    if (OnlyCompletedPeriods)
                    {
                        // As with months, the current year counts as completed only on its last
                        // day; otherwise the range ends on the last day of the previous year.
                        if (z.Year != z.AddDays(1).Year)
                        {
                            endDate = z;
                        }
                        else
                        {
                            var thisYearStart = new DateTime(z.Year, 1, 1);
                            endDate = thisYearStart.AddDays(-1);
                        }
                        // Starts on the first day of the year NumberOfPeriods - 1 years before the
                        // end year, so 2 periods cover two whole calendar years.
                        startDate = new DateTime(endDate.Year - (NumberOfPeriods - 1), 1, 1);
                    }
                    else
                    {
	                    endDate = z;
	                    // Open years reach N years back plus a day and end today.
	                    startDate = endDate.AddYears(-NumberOfPeriods).AddDays(1);
                    }
                    break;
            }

            Log.Information($"FilterPeriod calling FilterDateRange({startDate},{endDate},{FilterType}), ActivityName = {ActivityName}, RemoveFilter: {RemoveFilter}");

            // FilterDateRange receives only the start and end days; how it treats the end day and
            // FilterType is decided by that class.
            return new FilterDateRange(startDate, endDate, FilterType) { ActivityName = ActivityName, RemoveFilter = RemoveFilter }.Filter(caseView);
        }

        public string SaveSettingsToString()
        {
            return Engine.Helpers.ValdetorJson.SerializeObject(this);
        }

        public void LoadSettingsFromText(string text)
        {
            // Unlike FilterDeadline, a null result here throws ValdetorEngineException instead of
            // keeping the current settings.
            var operatorToLoad = JsonConvert.DeserializeObject<FilterPeriod>(text);
            if (operatorToLoad == null)
                throw new ValdetorEngineException("Failed to deserialize FilterPeriod settings");

            ActivityName = operatorToLoad.ActivityName;
            FilterType = operatorToLoad.FilterType;
            NumberOfPeriods = operatorToLoad.NumberOfPeriods;
            OnlyCompletedPeriods = operatorToLoad.OnlyCompletedPeriods;
            RemoveFilter = operatorToLoad.RemoveFilter;
            PeriodType = operatorToLoad.PeriodType;
        }

        /// <summary>
        /// As in FilterDeadline, caps the value at 100 and logs handler exceptions instead of
        /// letting them reach the caller.
        /// </summary>
        public void SafelyFireProgressEvent(int percent)
        {
            try
            {
                if (percent > 100)
                    percent = 100;

                ProgressEvent?.Invoke(this, percent);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message ?? "");
            }
        }
    }
}
