/*
 * Turns the rows of a super case view into per-case records and derives capacity-report chart data
 * from them. Compute checks the config and works out which activities mark entry into and exit
 * from the resource. It then calls ExtractCases to build one CaseData per kept row and shares the
 * case list, a by-resource grouping, a by-date grouping, the sorted resource list and the weekday
 * list among the chart methods. Each chart method sets or appends to its own part of the
 * CapacityReportOutput, and the per-resource lists built by those methods follow the order of
 * output.Resources. Step durations are kept per case in the order of config.Steps and summarised
 * with Percentile, which interpolates linearly between ranks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.Model.Super;

namespace valdetor.Studio.ActionSteps.AIReports.CapacityReport
{
    /// <summary>
    /// Extracts per-case data from a super case view and computes the report charts.
    /// </summary>
    public class CapacityReportComputer
    {
        /// <summary>
        /// Validates the config, extracts cases and runs every chart computation into a fresh
        /// output; when no row survives extraction it returns early, with TotalCases set to zero
        /// and every other field left at the output's defaults.
        /// </summary>
        public CapacityReportOutput Compute(SuperCaseView caseView, CapacityReportConfig config)
        {
            ArgumentNullException.ThrowIfNull(caseView);
            ArgumentNullException.ThrowIfNull(config);

            // A null or empty resource column is rejected before any row is read, since cases are
            // grouped by the resource this column names.
            if (string.IsNullOrEmpty(config.ResourceColumnName))
            {
                throw new ArgumentException("ResourceColumnName is required", nameof(config));
            }

            // At least one step is needed because the default entry and exit activities are taken
            // from the first and last step.
            if (config.Steps.Count == 0)
            {
                throw new ArgumentException("At least one process step is required", nameof(config));
            }

            var output = new CapacityReportOutput();

            // Determine the start and end activity names for the journey
            string inResourceActivity = config.InResourceActivityName ?? config.Steps[0].FromActivityName;
            // Without explicit overrides the journey runs from the first step's start activity to
            // the last step's end activity; for steps A to B and B to C, a case is in the resource
            // from its first A event to its first C event.
            string outResourceActivity = config.OutResourceActivityName
                ?? config.Steps[config.Steps.Count - 1].ToActivityName;

            // Extract per-case data
            var cases = ExtractCases(caseView, config, inResourceActivity, outResourceActivity);
            // Counts cases kept after the resource filter, including those that lack an entry or
            // exit time.
            output.TotalCases = cases.Count;

            if (cases.Count == 0)
            {
                return output;
            }

            // Build weekday set
            var allDates = cases.Where(c => c.InResourceTime.HasValue)
                .Select(c => c.InResourceTime!.Value.Date)
                .Distinct()
                .OrderBy(d => d)
                .ToList();

            // Dates come only from entry times, so a day on which no case entered the resource
            // appears in neither list; weekends are removed by DayOfWeek.
            var weekdays = allDates.Where(d => d.DayOfWeek != DayOfWeek.Saturday
                                            && d.DayOfWeek != DayOfWeek.Sunday).ToList();

            // Clamped to one so the per-weekday rates never divide by zero; ten cases all entering
            // on a Saturday give TotalWeekdays 1 and CasesPerWeekday 10, while the utilization
            // denominator still uses the real weekday count of zero.
            output.TotalWeekdays = Math.Max(weekdays.Count, 1);

            if (allDates.Count > 0)
            {
                // Built with the current culture from the first and last entry dates, with the
                // year shown only after the end date.
                output.DateRangeDisplay = $"{allDates[0]:d MMM} - {allDates[allDates.Count - 1]:d MMM yyyy}";
            }

            // Pre-compute resource list
            var resourceSet = new SortedSet<string>(cases.Where(c => c.Resource != null).Select(c => c.Resource!));
            // The SortedSet removes duplicates and orders names with the default string comparer;
            // this order fixes each resource's index in the per-resource lists of the output, and
            // cases with no resource are left out.
            output.Resources = resourceSet.ToList();
            // Display names are produced in the same order, so index i in both lists refers to the
            // same resource.
            output.ResourceDisplayNames = output.Resources.Select(r => config.FormatResourceName(r)).ToList();
            output.TotalResources = output.Resources.Count;

            // Pre-compute date-resource groupings
            var casesByResource = cases.GroupBy(c => c.Resource ?? "").ToDictionary(g => g.Key, g => g.ToList());
            // Cases without an entry time are left out of this by-date grouping, while the
            // by-resource grouping above keeps every case, putting those with a null resource
            // under the empty-string key.
            var casesByDate = cases.Where(c => c.InResourceTime.HasValue)
                .GroupBy(c => c.InResourceTime!.Value.Date)
                .ToDictionary(g => g.Key, g => g.ToList());

            // Compute all chart data
            ComputeKpis(output, cases, config);
            ComputeStepDurations(output, cases, config);
            ComputeStepByResourceHeatmap(output, cases, config);
            ComputeStepHistograms(output, cases, config);
            // Has to run before ComputeSummaryTable, which looks up each resource's utilization in
            // the list filled here.
            ComputeResourceUtilization(output, cases, casesByResource, weekdays, config);
            ComputeConcurrentUsage(output, casesByDate, weekdays, allDates, config);
            ComputeResourceByHourOccupancy(output, casesByDate, weekdays, config);
            ComputeCaseVolumePatterns(output, cases, config);
            ComputeCategorySpecialtyMix(output, cases, casesByResource, config);
            ComputeDailyResourceData(output, casesByDate, allDates, config);
            ComputeSummaryTable(output, cases, casesByResource, config);

            return output;
        }

        /// <summary>
        /// Builds one CaseData per row whose resource passes the filter, recording the first time
        /// of each activity in the row's event order and turning each configured step into a
        /// duration in minutes.
        /// </summary>
        private static List<CaseData> ExtractCases(
            SuperCaseView caseView,
            CapacityReportConfig config,
            string inResourceActivity,
            string outResourceActivity)
        {
            var result = new List<CaseData>();

            foreach (var caseRow in caseView.Rows)
            {
                // Build a dictionary of activity name -> first event time for quick lookup
                var activityTimes = new Dictionary<string, DateTime>();
                foreach (var evt in caseRow.Events)
                {
                    // Only the first listed event of each activity is kept, so later repeats are
                    // ignored; events without an activity are skipped.
                    if (evt.Activity != null && !activityTimes.ContainsKey(evt.Activity))
                    {
                        activityTimes[evt.Activity] = evt.Time;
                    }
                }

                // Extract resource name
                var resource = GetCaseAttribute(caseRow, config.ResourceColumnName);

                // Apply resource filter
                if (config.ResourceFilter != null && config.ResourceFilter.Count > 0)
                {
                    // With a non-empty filter, rows whose resource is missing or not listed are
                    // dropped and never counted; a null or empty filter keeps every row, including
                    // rows without a resource.
                    if (resource == null || !config.ResourceFilter.Contains(resource))
                    {
                        continue;
                    }
                }

                // Category and specialty are read only when their columns are configured; entry
                // and exit times stay null when the case never reached those activities.
                var caseData = new CaseData
                {
                    Resource = resource,
                    Category = config.CategoryColumnName != null
                        ? GetCaseAttribute(caseRow, config.CategoryColumnName) : null,
                    Specialty = config.SpecialtyColumnName != null
                        ? GetCaseAttribute(caseRow, config.SpecialtyColumnName) : null,
                    InResourceTime = activityTimes.TryGetValue(inResourceActivity, out var inTime) ? inTime : null,
                    OutResourceTime = activityTimes.TryGetValue(outResourceActivity, out var outTime) ? outTime : null,
                };

                // Compute step durations
                foreach (var step in config.Steps)
                {
                    bool hasFrom = activityTimes.TryGetValue(step.FromActivityName, out var fromTime);
                    bool hasTo = activityTimes.TryGetValue(step.ToActivityName, out var toTime);

                    double? duration = null;
                    // A step gets a duration only when both of its activities occurred and the end
                    // is not before the start; a start at 09:10 and an end at 09:55 give 45
                    // minutes, while a reversed pair gives null and stays out of every step
                    // statistic.
                    if (hasFrom && hasTo)
                    {
                        var diff = (toTime - fromTime).TotalMinutes;
                        if (diff >= 0)
                        {
                            duration = diff;
                        }
                    }

                    // One entry is added per step, null included, so StepDurations[i] lines up
                    // with config.Steps[i] and the index lookups in the chart methods stay in
                    // range.
                    caseData.StepDurations.Add(duration);
                }

                result.Add(caseData);
            }

            return result;
        }

        // ===== KPI CARDS =====

        private static void ComputeKpis(CapacityReportOutput output, List<CaseData> cases, CapacityReportConfig config)
        {
            // Divides all cases, weekend ones included, by the clamped weekday count; 120 cases
            // over 20 weekdays give 6.
            output.CasesPerWeekday = (double)output.TotalCases / output.TotalWeekdays;

            // Average case duration (in-resource to out-resource)
            var durations = cases
                .Where(c => c.InResourceTime.HasValue && c.OutResourceTime.HasValue)
                .Select(c => (c.OutResourceTime!.Value - c.InResourceTime!.Value).TotalMinutes)
                .Where(d => d >= 0)
                .ToList();

            // Only cases with both times and a non-negative span count here; with none, the
            // average is 0.
            output.AverageCaseDurationMinutes = durations.Count > 0 ? durations.Average() : 0;
            // The same spans are summed and turned into hours, so spans of 90 and 150 minutes give
            // 4 hours.
            output.TotalResourceHours = durations.Sum() / 60.0;

            // Elective % (if category column available)
            if (config.CategoryColumnName != null)
            {
                var categoryCases = cases.Where(c => c.Category != null).ToList();
                if (categoryCases.Count > 0)
                {
                    // OrderByDescending keeps the original order for equal counts, so a tie goes
                    // to the category met first among the cases; uncategorised cases are outside
                    // the denominator, so 30 of 40 categorised cases give 75.
                    var mostCommon = categoryCases.GroupBy(c => c.Category!).OrderByDescending(g => g.Count()).First();
                    output.ElectivePercent = (double)mostCommon.Count() / categoryCases.Count * 100;
                }
            }

            // Step KPIs with medians
            for (int i = 0; i < config.Steps.Count; i++)
            {
                int stepIndex = i; // local copy for closure
                var durations2 = cases
                    .Select(c => c.StepDurations[stepIndex])
                    .Where(v => v.HasValue)
                    .Select(v => v!.Value)
                    .ToList();

                // Median over the cases that have a valid duration for this step; a step that no
                // case completed reports 0.
                output.StepKpis.Add(new StepKpi
                {
                    Label = config.Steps[i].Label,
                    MedianMinutes = Median(durations2),
                });
            }
        }

        // ===== STEP DURATIONS =====

        private static void ComputeStepDurations(CapacityReportOutput output, List<CaseData> cases, CapacityReportConfig config)
        {
            for (int i = 0; i < config.Steps.Count; i++)
            {
                int stepIndex = i;
                var durations = cases
                    .Select(c => c.StepDurations[stepIndex])
                    .Where(v => v.HasValue)
                    .Select(v => v!.Value)
                    .ToList();

                // Count is the number of cases with a valid duration for the step, so the
                // statistics of a rarely completed step rest on a small sample; with Count 0 every
                // statistic is 0.
                output.StepDurations.Add(new StepDurationSummary
                {
                    Label = config.Steps[i].Label,
                    Color = config.Steps[i].Color,
                    Median = Median(durations),
                    Mean = durations.Count > 0 ? durations.Average() : 0,
                    P25 = Percentile(durations, 25),
                    P75 = Percentile(durations, 75),
                    P90 = Percentile(durations, 90),
                    Count = durations.Count,
                });
            }
        }

        // ===== STEP BY RESOURCE HEATMAP =====

        private static void ComputeStepByResourceHeatmap(CapacityReportOutput output, List<CaseData> cases, CapacityReportConfig config)
        {
            // One row per resource in output.Resources order and one column per step; a resource
            // with no duration for a step gets 0 in that cell.
            foreach (var resource in output.Resources)
            {
                // The full case list is scanned again for each resource.
                var resourceCases = cases.Where(c => c.Resource == resource).ToList();
                var medians = new List<double>();

                for (int stepIdx = 0; stepIdx < config.Steps.Count; stepIdx++)
                {
                    int idx = stepIdx;
                    var durations = resourceCases
                        .Select(c => c.StepDurations[idx])
                        .Where(v => v.HasValue)
                        .Select(v => v!.Value)
                        .ToList();

                    medians.Add(Median(durations));
                }

                output.StepByResourceMedians.Add(medians);
            }
        }

        // ===== STEP HISTOGRAMS =====

        private static void ComputeStepHistograms(CapacityReportOutput output, List<CaseData> cases, CapacityReportConfig config)
        {
            for (int i = 0; i < config.Steps.Count; i++)
            {
                int stepIndex = i;
                var allValues = cases
                    .Select(c => c.StepDurations[stepIndex])
                    .Where(v => v.HasValue)
                    .Select(v => v!.Value)
                    .ToList();

                // Values keeps the unsorted raw durations of every case that has this step, for
                // the chart to bin; median, mean and P90 come from the same values.
                output.StepHistograms.Add(new StepHistogramData
                {
                    Label = config.Steps[i].Label,
                    Color = config.Steps[i].Color,
                    Values = allValues,
                    Median = Median(allValues),
                    Mean = allValues.Count > 0 ? allValues.Average() : 0,
                    P90 = Percentile(allValues, 90),
                });
            }
        }

        // ===== RESOURCE UTILIZATION =====

        private static void ComputeResourceUtilization(
            CapacityReportOutput output,
            List<CaseData> cases,
            Dictionary<string, List<CaseData>> casesByResource,
            List<DateTime> weekdays,
            CapacityReportConfig config)
        {
            // The length of the operating day, so 08:00 to 18:00 gives 600 minutes, and with 20
            // weekdays each resource has 12,000 available minutes.
            double operatingDayMinutes = (config.OperatingDayEnd - config.OperatingDayStart).TotalMinutes;
            // Uses the real weekday count rather than the clamped TotalWeekdays, so with no
            // weekdays the available time is 0 and every utilization becomes 0 through the guard
            // below.
            double totalAvailableMinutes = weekdays.Count * operatingDayMinutes;
            double totalUtilization = 0;
            int countWithUtilization = 0;

            foreach (var resource in output.Resources)
            {
                var resCases = casesByResource.GetValueOrDefault(resource) ?? new List<CaseData>();
                // Busy time sums every span with both times for the resource on any day; 6,000
                // busy minutes against 12,000 available give 50 percent, and results above 100 are
                // not capped.
                double totalBusyMinutes = resCases
                    .Where(c => c.InResourceTime.HasValue && c.OutResourceTime.HasValue)
                    .Sum(c => (c.OutResourceTime!.Value - c.InResourceTime!.Value).TotalMinutes);

                double utilization = totalAvailableMinutes > 0
                    ? totalBusyMinutes / totalAvailableMinutes * 100 : 0;

                output.ResourceUtilizations.Add(new ResourceUtilization
                {
                    ResourceName = resource,
                    UtilizationPercent = utilization,
                    CasesPerWeekday = (double)resCases.Count / output.TotalWeekdays,
                    TotalCases = resCases.Count,
                });

                totalUtilization += utilization;
                countWithUtilization++;
            }

            // The overall figure is the plain mean of the per-resource percentages, so a resource
            // with few cases weighs as much as a busy one; 40 and 80 give 60.
            output.OverallUtilizationPercent = countWithUtilization > 0
                ? totalUtilization / countWithUtilization : 0;
        }

        // ===== CONCURRENT USAGE =====

        private static void ComputeConcurrentUsage(
            CapacityReportOutput output,
            Dictionary<DateTime, List<CaseData>> casesByDate,
            List<DateTime> weekdays,
            List<DateTime> allDates,
            CapacityReportConfig config)
        {
            // 288 bins of five minutes cover the 1,440 minutes of a day, and the label loop below
            // yields 00:00 to 23:55 in the same order.
            int numBins = 288; // 5-min bins over 24h

            // Generate time-of-day labels
            var labels = new List<string>(numBins);
            for (int i = 0; i < 1440; i += 5)
            {
                labels.Add($"{i / 60:D2}:{i % 60:D2}");
            }
            output.TimeOfDayLabels = labels;

            // Compute occupancy for each date
            var dailyOccupancy = new Dictionary<DateTime, double[]>();

            // Every date with at least one entry gets an occupancy row, weekends included.
            foreach (var date in allDates)
            {
                var dayCases = casesByDate.GetValueOrDefault(date) ?? new List<CaseData>();
                var occupancy = new double[numBins];

                for (int bin = 0; bin < numBins; bin++)
                {
                    var binTime = date.AddMinutes(bin * 5);
                    // A case occupies a bin when it entered at or before the bin's start and left
                    // after it, so a case from 09:00 to 09:10 counts in the 09:00 and 09:05 bins
                    // but not in 09:10; cases come only from their entry date's group, so time
                    // after midnight is not added to the next day.
                    occupancy[bin] = dayCases.Count(c =>
                        c.InResourceTime.HasValue && c.OutResourceTime.HasValue
                        && c.InResourceTime.Value <= binTime && binTime < c.OutResourceTime.Value);
                }

                dailyOccupancy[date] = occupancy;
            }

            // Build daily traces
            var dayNames = new[] { "Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat" };
            foreach (var date in allDates)
            {
                bool isWeekend = date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday;
                // The label is the short day name followed by month and day, the same form used
                // for the daily resource data.
                output.DailyUsageTraces.Add(new DailyUsageTrace
                {
                    DateLabel = $"{dayNames[(int)date.DayOfWeek]} {date:MM-dd}",
                    Values = dailyOccupancy[date].ToList(),
                    IsWeekend = isWeekend,
                });
            }

            // Compute average and p90 across weekdays
            var avgOccupancy = new double[numBins];
            var p90Occupancy = new double[numBins];

            for (int bin = 0; bin < numBins; bin++)
            {
                // Weekdays are taken from allDates, so each lookup finds a row; the average and
                // P90 span weekdays only, leaving weekend traces out.
                var weekdayValues = weekdays
                    .Where(d => dailyOccupancy.ContainsKey(d))
                    .Select(d => dailyOccupancy[d][bin])
                    .ToList();

                // With no weekdays both series stay all zeros.
                if (weekdayValues.Count > 0)
                {
                    avgOccupancy[bin] = weekdayValues.Average();
                    p90Occupancy[bin] = Percentile(weekdayValues, 90);
                }
            }

            output.ConcurrentUsageAverage = avgOccupancy.ToList();
            output.ConcurrentUsageP90 = p90Occupancy.ToList();
        }

        // ===== RESOURCE BY HOUR OCCUPANCY =====

        private static void ComputeResourceByHourOccupancy(
            CapacityReportOutput output,
            Dictionary<DateTime, List<CaseData>> casesByDate,
            List<DateTime> weekdays,
            CapacityReportConfig config)
        {
            // For each resource and clock hour, the share of weekdays on which that resource had
            // any case overlapping the hour; 15 active days out of 20 weekdays give 75.
            foreach (var resource in output.Resources)
            {
                var hourlyOccupancy = new List<double>(24);

                for (int hour = 0; hour < 24; hour++)
                {
                    int activeDays = 0;
                    int totalDays = 0;

                    foreach (var date in weekdays)
                    {
                        totalDays++;
                        var dayCases = casesByDate.GetValueOrDefault(date) ?? new List<CaseData>();
                        var resCases = dayCases.Where(c => c.Resource == resource).ToList();

                        var hourStart = date.AddHours(hour);
                        var hourEnd = hourStart.AddHours(1);

                        // Overlap is strict at both ends, so a case ending exactly at 10:00 does
                        // not mark the 10:00 hour, and a case crossing midnight counts only on its
                        // entry date.
                        bool hasActivity = resCases.Any(c =>
                            c.InResourceTime.HasValue && c.OutResourceTime.HasValue
                            && c.InResourceTime.Value < hourEnd && c.OutResourceTime.Value > hourStart);

                        if (hasActivity) activeDays++;
                    }

                    // totalDays equals the weekday count, so with no weekdays every hour reports
                    // 0.
                    hourlyOccupancy.Add(totalDays > 0 ? (double)activeDays / totalDays * 100 : 0);
                }

                output.ResourceByHourOccupancy.Add(hourlyOccupancy);
            }
        }

        // ===== CASE VOLUME PATTERNS =====

        private static void ComputeCaseVolumePatterns(CapacityReportOutput output, List<CaseData> cases, CapacityReportConfig config)
        {
            // By day of week
            foreach (var c in cases)
            {
                if (c.InResourceTime.HasValue)
                {
                    // Indexed by the integer value of DayOfWeek, where Sunday is 0 and Saturday is
                    // 6.
                    output.CasesByDayOfWeek[(int)c.InResourceTime.Value.DayOfWeek]++;
                }
            }

            // By hour, optionally by category
            if (config.CategoryColumnName != null)
            {
                // Cases without a category go under Unknown, and every category gets its 24
                // counters before counting, so a category seen only on cases without an entry time
                // still has an all-zero row.
                var categories = cases.Select(c => c.Category ?? "Unknown").Distinct().ToList();
                foreach (var cat in categories)
                {
                    output.CasesByHourByCategory[cat] = new int[24];
                }

                foreach (var c in cases)
                {
                    if (c.InResourceTime.HasValue)
                    {
                        var cat = c.Category ?? "Unknown";
                        // The slot is the clock hour of the entry time, 0 to 23.
                        output.CasesByHourByCategory[cat][c.InResourceTime.Value.Hour]++;
                    }
                }
            }
            else
            {
                var hourCounts = new int[24];
                foreach (var c in cases)
                {
                    if (c.InResourceTime.HasValue)
                    {
                        hourCounts[c.InResourceTime.Value.Hour]++;
                    }
                }
                // Without a category column a single All series holds the hourly counts.
                output.CasesByHourByCategory["All"] = hourCounts;
            }
        }

        // ===== CATEGORY & SPECIALTY MIX =====

        private static void ComputeCategorySpecialtyMix(
            CapacityReportOutput output,
            List<CaseData> cases,
            Dictionary<string, List<CaseData>> casesByResource,
            CapacityReportConfig config)
        {
            // Category mix per resource
            if (config.CategoryColumnName != null)
            {
                // For each category, a list of case counts aligned with output.Resources; cases
                // with no resource fall into no slot, so the counts across resources can be lower
                // than the category's total.
                var categories = cases.Select(c => c.Category ?? "Unknown").Distinct().ToList();
                foreach (var cat in categories)
                {
                    var mix = output.Resources.Select(r =>
                    {
                        var resCases = casesByResource.GetValueOrDefault(r) ?? new List<CaseData>();
                        return resCases.Count(c => (c.Category ?? "Unknown") == cat);
                    }).ToList();
                    output.CategoryMixByResource[cat] = mix;
                }
            }

            // Specialty mix (top N)
            if (config.SpecialtyColumnName != null)
            {
                // Keeps the eight specialties with the most cases, ignoring cases without a
                // specialty; equal counts keep first-seen order, so which specialty takes a tied
                // last place depends on row order.
                var topSpecialties = cases
                    .Where(c => c.Specialty != null)
                    .GroupBy(c => c.Specialty!)
                    .OrderByDescending(g => g.Count())
                    .Take(8)
                    .Select(g => g.Key)
                    .ToList();

                foreach (var spec in topSpecialties)
                {
                    var mix = output.Resources.Select(r =>
                    {
                        var resCases = casesByResource.GetValueOrDefault(r) ?? new List<CaseData>();
                        return resCases.Count(c => c.Specialty == spec);
                    }).ToList();
                    // Each list is aligned with output.Resources, with 0 for resources that had no
                    // case of this specialty.
                    output.SpecialtyMixByResource[spec] = mix;
                }
            }
        }

        // ===== DAILY RESOURCE DATA =====

        private static void ComputeDailyResourceData(
            CapacityReportOutput output,
            Dictionary<DateTime, List<CaseData>> casesByDate,
            List<DateTime> allDates,
            CapacityReportConfig config)
        {
            var dayNames = new[] { "Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat" };

            foreach (var date in allDates)
            {
                var dayCases = casesByDate.GetValueOrDefault(date) ?? new List<CaseData>();
                // Sums the spans of all resources for the date in minutes, each case credited
                // wholly to its entry date, and the hours below come from this total.
                double totalMinutes = dayCases
                    .Where(c => c.InResourceTime.HasValue && c.OutResourceTime.HasValue)
                    .Sum(c => (c.OutResourceTime!.Value - c.InResourceTime!.Value).TotalMinutes);

                // Counts per resource in output.Resources order; cases with no resource fall into
                // no slot.
                var caseCountPerResource = output.Resources.Select(r =>
                    dayCases.Count(c => c.Resource == r)).ToList();

                output.DailyResourceData.Add(new DailyResourceData
                {
                    DateLabel = $"{dayNames[(int)date.DayOfWeek]} {date:MM-dd}",
                    DateString = date.ToString("yyyy-MM-dd"),
                    ResourceHours = totalMinutes / 60.0,
                    IsWeekend = date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday,
                    CasesPerResource = caseCountPerResource,
                });
            }
        }

        // ===== SUMMARY TABLE =====

        private static void ComputeSummaryTable(
            CapacityReportOutput output,
            List<CaseData> cases,
            Dictionary<string, List<CaseData>> casesByResource,
            CapacityReportConfig config)
        {
            foreach (var resource in output.Resources)
            {
                var resCases = casesByResource.GetValueOrDefault(resource) ?? new List<CaseData>();

                var stepMedians = new List<double>();
                for (int i = 0; i < config.Steps.Count; i++)
                {
                    int stepIndex = i;
                    var durations = resCases
                        .Select(c => c.StepDurations[stepIndex])
                        .Where(v => v.HasValue)
                        .Select(v => v!.Value)
                        .ToList();
                    // Uses the same per-resource step medians as the heatmap, so a summary row
                    // matches that resource's heatmap row.
                    stepMedians.Add(Median(durations));
                }

                // Matched by name against the list from ComputeResourceUtilization; a missing
                // entry shows 0.
                var util = output.ResourceUtilizations.FirstOrDefault(u => u.ResourceName == resource);

                // TotalJourneyMedian adds the step medians, so medians of 10, 45 and 5 give 60; it
                // is not the median of any case's whole journey, and steps without data add 0.
                output.ResourceSummaryRows.Add(new ResourceSummaryRow
                {
                    ResourceName = resource,
                    CaseCount = resCases.Count,
                    UtilizationPercent = util?.UtilizationPercent ?? 0,
                    StepMedians = stepMedians,
                    TotalJourneyMedian = stepMedians.Sum(),
                });
            }
        }

        // ===== UTILITY METHODS =====

        private static double Median(List<double> data) => Percentile(data, 50);

        /// <summary>
        /// Linear interpolation between closest ranks, with 0 for empty input; for 10, 20, 30 and
        /// 40 at p of 90 the index is 3 times 0.9, which is 2.7, giving 30 times 0.3 plus 40 times
        /// 0.7, which is 37, and at p of 50 the result is 25.
        /// </summary>
        internal static double Percentile(List<double> data, double p)
        {
            if (data.Count == 0) return 0;

            // Sorting into a new list leaves the order of the caller's list untouched, which
            // matters for the histogram Values passed in by reference.
            var sorted = data.OrderBy(x => x).ToList();
            double index = (sorted.Count - 1) * (p / 100.0);
            int lower = (int)Math.Floor(index);
            int upper = (int)Math.Ceiling(index);

            // A whole-number index, such as the median of three values landing on index 1, returns
            // that element directly.
            if (lower == upper) return sorted[lower];
            return sorted[lower] * (upper - index) + sorted[upper] * (index - lower);
        }

        /// <summary>
        /// Looks up the column on the case first and then on the first event; a row without events
        /// gives null, and so does a non-string value on the event.
        /// </summary>
        internal static string? GetCaseAttribute(SuperCaseRow caseRow, string columnName)
        {
            // Try as case attribute first
            var value = caseRow.GetString(columnName);
            if (value != null) return value;

            // Try from first event if available
            if (caseRow.Events.Length > 0)
            {
                return caseRow.Events[0].GetValue(columnName) as string;
            }

            return null;
        }

        /// <summary>
        /// Internal per-case data extracted from the super case view.
        /// </summary>
        private class CaseData
        {
            public string? Resource { get; set; }
            public string? Category { get; set; }
            public string? Specialty { get; set; }
            /// <summary>
            /// First occurrences of the entry and exit activities, or null when the case has none.
            /// </summary>
            public DateTime? InResourceTime { get; set; }
            public DateTime? OutResourceTime { get; set; }
            /// <summary>
            /// One entry per configured step in config order, null where the step could not be
            /// measured.
            /// </summary>
            public List<double?> StepDurations { get; set; } = new();
        }
    }
}
