/*
 * Measures how many cases occupy each resource across the day, from the time of a chosen in
 * activity to the time of a chosen out activity in each case. Calculate first reduces each case
 * row to one interval with its resource. Rows that lack either activity or a resource value, or
 * whose interval does not move forward, are dropped. Everything else is derived from that list:
 * per-day counts sampled at fixed minute bins, a weekday average and 90th percentile per bin,
 * per-resource utilization against operating hours, a resource-by-hour presence matrix and daily
 * peaks. The settings properties must be set, directly or through LoadSettingsFromText, before
 * Calculate runs.
 */
using Newtonsoft.Json;
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.Helpers;
using valdetor.Engine.FilterAndCalculator.Calculators.Durations.MultiStep;
using valdetor.Engine.Model.Super;
using valdetor.SuperLogging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace valdetor.Engine.FilterAndCalculator.Calculators.Advanced.OccupancyOverTime
{
    public class CalculatorOccupancyOverTime : CalculatorBase, ICalculator<CalculatorOccupancyOverTimeOutput>
    {
        public string InActivityName { get; set; } = string.Empty;
        public string OutActivityName { get; set; } = string.Empty;
        public string ResourceColumnName { get; set; } = string.Empty;
        /// <summary>
        /// Minutes per sample bin; occupancy is read only at the start of each bin, so a shorter
        /// bin catches shorter stays.
        /// </summary>
        public int BinSizeMinutes { get; set; } = 5;
        /// <summary>
        /// Daily capacity used in the utilization denominator, e.g. 8 hours gives 480 minutes per
        /// weekday.
        /// </summary>
        public double OperatingHoursPerDay { get; set; } = 8.0;
        /// <summary>
        /// When null or empty, every resource is kept; otherwise only resource values found in this
        /// list are kept.
        /// </summary>
        public List<string> ResourceFilter { get; set; }
        /// <summary>
        /// Trailing text stripped from resource names for display only; the raw names still key all
        /// grouping.
        /// </summary>
        public string ResourceDisplaySuffix { get; set; }

        public event CalculateProgressChangedEventHandler ProgressEvent;

        /// <summary>
        /// One case reduced to its resource and its in and out times; Calculate keeps only those
        /// whose OutTime is later than InTime.
        /// </summary>
        private class OccupancyCase
        {
            public string Resource { get; set; } = string.Empty;
            public DateTime InTime { get; set; }
            public DateTime OutTime { get; set; }
        }

        public CalculatorOccupancyOverTimeOutput Calculate(SuperCaseView caseView)
        {
            ArgumentNullException.ThrowIfNull(caseView);

            var output = new CalculatorOccupancyOverTimeOutput { OperatorName = "CalculatorOccupancyOverTime" };

            if (caseView.Rows.Count == 0)
                return output;

            // --- Step 1: Extract (In, Out) pairs per case ---
            var cases = new List<OccupancyCase>();
            foreach (var caseRow in caseView.Rows)
            {
                // Maps each activity to the time of its first occurrence in the row's event order,
                // so a repeated in or out activity uses that first event.
                var activityTimeLookup = BuildActivityTimeLookup(caseRow);
                // Rows whose resource value comes back null are skipped before any timing is
                // checked.
                var resource = CalculatorMultiStepDuration.GetCaseOrEventAttribute(caseRow, ResourceColumnName);
                if (resource == null)
                    continue;

                if (ResourceFilter != null && ResourceFilter.Count > 0 && !ResourceFilter.Contains(resource))
                    continue;

                if (!activityTimeLookup.TryGetValue(InActivityName, out var inTime))
                    continue;
                if (!activityTimeLookup.TryGetValue(OutActivityName, out var outTime))
                    continue;
                // Zero-length or reversed intervals are dropped, so each kept case has a positive
                // duration.
                if (outTime <= inTime)
                    continue;

                cases.Add(new OccupancyCase { Resource = resource, InTime = inTime, OutTime = outTime });
            }

            output.TotalCases = cases.Count;
            if (cases.Count == 0)
                return output;

            // --- Step 2: Build resource list and time bins ---
            var allResources = new SortedSet<string>(cases.Select(c => c.Resource));
            output.Resources = allResources.ToList();
            output.ResourceDisplayNames = output.Resources
                .Select(FormatDisplayName)
                .ToList();

            // Collect all weekdays in data range
            var allDates = cases.Select(c => c.InTime.Date).Distinct().OrderBy(d => d).ToList();
            // Only dates on which some case starts are considered, so weekdays with no activity
            // count toward neither averages nor utilization.
            var weekdays = allDates.Where(d => d.DayOfWeek != DayOfWeek.Saturday && d.DayOfWeek != DayOfWeek.Sunday).ToList();
            // Floored at 1 so CasesPerWeekday stays finite when every case falls on a weekend; the
            // raw weekdays.Count is still used for utilization and the hour matrix.
            output.TotalWeekdays = Math.Max(weekdays.Count, 1);

            // Group cases by date
            var casesByDate = cases.GroupBy(c => c.InTime.Date).ToDictionary(g => g.Key, g => g.ToList());

            // Group cases by resource
            var casesByResource = cases.GroupBy(c => c.Resource).ToDictionary(g => g.Key, g => g.ToList());

            int binsPerDay = 1440 / BinSizeMinutes; // e.g. 288 bins for 5-min bins
            output.TimeBinLabels = new List<string>(binsPerDay);
            // Labels step by the same bin size, so with 5-minute bins, bin 100 is labelled 08:20.
            for (int m = 0; m < 1440; m += BinSizeMinutes)
                output.TimeBinLabels.Add($"{m / 60:D2}:{m % 60:D2}");

            // --- Step 3: Per-day time binning) ---
            var dailyOccupancy = new Dictionary<DateTime, double[]>();
            var dayNames = new[] { "Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat" };

            foreach (var date in allDates)
            {
                if (!casesByDate.TryGetValue(date, out var dayCases))
                    continue;

                var counts = new double[binsPerDay];
                for (int i = 0; i < binsPerDay; i++)
                {
                    var binTime = date.AddMinutes(i * BinSizeMinutes);
                    // Each bin is sampled at its start instant with a half-open test: a case from
                    // 08:17 to 08:20 counts in the 08:15 bin but not in the 08:20 bin.
                    counts[i] = dayCases.Count(c => c.InTime <= binTime && binTime < c.OutTime);
                }
                dailyOccupancy[date] = counts;

                // Weekend days still get a trace, flagged so a consumer can separate them.
                bool isWeekend = date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday;
                output.DailyTraces.Add(new DailyOccupancyTrace
                {
                    DateLabel = $"{dayNames[(int)date.DayOfWeek]} {date:MM-dd}",
                    Values = counts.ToList(),
                    IsWeekend = isWeekend
                });
            }

            // --- Step 4: Aggregate weekday summary per bin ---
            var avgArr = new double[binsPerDay];
            var p90Arr = new double[binsPerDay];

            for (int i = 0; i < binsPerDay; i++)
            {
                // Weekend days are left out, and the values are sorted ascending because
                // Percentile reads them as an ordered list.
                var vals = weekdays
                    .Where(d => dailyOccupancy.ContainsKey(d))
                    .Select(d => dailyOccupancy[d][i])
                    .OrderBy(v => v)
                    .ToList();

                // A bin with no weekday data keeps its 0 default in both arrays.
                if (vals.Count > 0)
                {
                    avgArr[i] = vals.Average();
                    p90Arr[i] = Percentile(vals, 90);
                }
            }

            output.WeekdayAverage = avgArr.ToList();
            output.WeekdayP90 = p90Arr.ToList();

            // --- Step 5: Resource utilization ---
            double totalMinutesInWeekdays = weekdays.Count * OperatingHoursPerDay * 60.0;
            double utilSum = 0;

            foreach (var resource in output.Resources)
            {
                if (!casesByResource.TryGetValue(resource, out var resCases))
                    continue;

                double busyMinutes = resCases.Sum(c => (c.OutTime - c.InTime).TotalMinutes);
                // With no weekdays, the denominator is 0 and utilization is reported as 0.
                double utilPct = totalMinutesInWeekdays > 0 ? busyMinutes / totalMinutesInWeekdays * 100.0 : 0;

                output.ResourceUtilizations.Add(new ResourceUtilizationResult
                {
                    ResourceName = resource,
                    DisplayName = FormatDisplayName(resource),
                    UtilizationPercent = utilPct,
                    CasesPerWeekday = (double)resCases.Count / output.TotalWeekdays,
                    TotalCases = resCases.Count
                });
                utilSum += utilPct;
            }

            // Unweighted mean of the per-resource percentages, so a resource with few cases weighs
            // as much as a busy one.
            output.OverallUtilizationPercent = output.Resources.Count > 0 ? utilSum / output.Resources.Count : 0;

            // --- Step 6: Concurrency indicators ---
            // Resource-Hour Occupation Matrix
            foreach (var resource in output.Resources)
            {
                var row = new List<double>(24);
                for (int hour = 0; hour < 24; hour++)
                {
                    int weekdayDaysCounted = 0;

                    foreach (var date in weekdays)
                    {
                        if (!casesByDate.TryGetValue(date, out var dayCases))
                            continue;

                        var hourStart = date.AddHours(hour);
                        var hourEnd = hourStart.AddHours(1);

                        // Check if any instance of this resource is active during this hour
                        if (dayCases.Any(c => c.Resource == resource && c.InTime < hourEnd && c.OutTime > hourStart))
                        {
                            weekdayDaysCounted++;
                        }
                    }

                    // Share of weekdays with any presence in that hour, e.g. active in hour 9 on 3
                    // of 4 weekdays gives 75.
                    row.Add(weekdays.Count > 0 ? (double)weekdayDaysCounted / weekdays.Count * 100.0 : 0);
                }
                output.ResourceByHourMatrix.Add(row);
            }

            // Daily peaks
            foreach (var date in allDates)
            {
                if (!dailyOccupancy.TryGetValue(date, out var counts))
                    continue;

                // Bin counts are whole numbers held as doubles, so the cast loses nothing; a
                // sampled peak can miss overlaps shorter than one bin.
                int peak = (int)counts.Max();
                bool isWeekend = date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday;

                output.DailyPeaks.Add(new DailyPeakResult
                {
                    DateLabel = $"{dayNames[(int)date.DayOfWeek]} {date:MM-dd}",
                    PeakCount = peak,
                    IsWeekend = isWeekend
                });

                // MaxConcurrent spans all days, weekends included, while AveragePeakConcurrent
                // below uses weekday peaks only.
                if (peak > output.MaxConcurrent)
                    output.MaxConcurrent = peak;
            }

            var weekdayPeaks = output.DailyPeaks.Where(p => !p.IsWeekend).Select(p => (double)p.PeakCount).ToList();
            output.AveragePeakConcurrent = weekdayPeaks.Count > 0 ? weekdayPeaks.Average() : 0;

            // --- Step 7: Build output DataTable ---
            output.Tables = new DataTable[] { BuildSummaryTable(output) };

            // Progress is reported once, as 100, and only on a full run; the early returns raise
            // nothing.
            RaiseProgress();
            return output;
        }

        private static Dictionary<string, DateTime> BuildActivityTimeLookup(SuperCaseRow caseRow)
        {
            var lookup = new Dictionary<string, DateTime>();
            foreach (var evt in caseRow.Events)
            {
                var activityName = evt.Activity;
                if (activityName == null)
                    continue;
                // Keeps the first event's time when an activity repeats.
                if (!lookup.ContainsKey(activityName))
                    lookup[activityName] = evt.Time;
            }
            return lookup;
        }

        private string FormatDisplayName(string name)
        {
            // Example: with suffix "-unit", "Bay 3-unit" displays as "Bay 3"; names without the
            // suffix pass through unchanged.
            if (ResourceDisplaySuffix != null && name.EndsWith(ResourceDisplaySuffix))
                return name.Substring(0, name.Length - ResourceDisplaySuffix.Length);
            return name;
        }

        private static double Percentile(List<double> sorted, double p)
        {
            if (sorted.Count == 0) return 0;
            // Linear interpolation between ranks: for 10 values at p = 90, idx = 8.1, giving
            // sorted[8] * 0.9 + sorted[9] * 0.1.
            double idx = (sorted.Count - 1) * (p / 100.0);
            int lower = (int)Math.Floor(idx);
            int upper = (int)Math.Ceiling(idx);
            // An exact integer index, such as a single value or idx 0, returns that element
            // directly.
            if (lower == upper) return sorted[lower];
            return sorted[lower] * (upper - idx) + sorted[upper] * (idx - lower);
        }

        private static DataTable BuildSummaryTable(CalculatorOccupancyOverTimeOutput output)
        {
            var dt = new DataTable("Occupancy Summary");
            dt.Columns.Add("Resource", typeof(string));
            dt.Columns.Add("Cases", typeof(int));
            dt.Columns.Add("Cases/Weekday", typeof(double));
            dt.Columns.Add("Utilization %", typeof(double));

            foreach (var res in output.ResourceUtilizations)
            {
                var row = dt.NewRow();
                row["Resource"] = res.DisplayName;
                row["Cases"] = res.TotalCases;
                // Rounding happens only in the table; the output object keeps full precision.
                row["Cases/Weekday"] = Math.Round(res.CasesPerWeekday, 1);
                row["Utilization %"] = Math.Round(res.UtilizationPercent, 1);
                dt.Rows.Add(row);
            }
            return dt;
        }

        /// <summary>
        /// Always succeeds; the settings checks are in ValidateAndSuggest.
        /// </summary>
        public CalculatorResult IsCaseViewValid(SuperCaseView caseView) =>
            new CalculatorResult(BlockResultTypeEnum.Success);

        public string ToEnglish(SuperCaseView caseView) =>
            $"Show occupancy over time between {InActivityName} and {OutActivityName} by {ResourceColumnName}";

        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            // Checks run in order and only the first missing setting is reported.
            if (string.IsNullOrEmpty(InActivityName))
                return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.InvalidSettings, "InActivityName is required");
            if (string.IsNullOrEmpty(OutActivityName))
                return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.InvalidSettings, "OutActivityName is required");
            if (string.IsNullOrEmpty(ResourceColumnName))
                return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.InvalidSettings, "ResourceColumnName is required");
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.Success);
        }

        /// <summary>
        /// LoadSettingsFromText reads this text back into the settings properties.
        /// </summary>
        public string SaveSettingsToString() => ValdetorJson.SerializeObject(this);

        public void LoadSettingsFromText(string text)
        {
            // Deserializes into a fresh instance and copies back only the settings properties, so
            // ProgressEvent subscribers on this instance stay attached.
            var values = JsonConvert.DeserializeObject<CalculatorOccupancyOverTime>(text);
            if (values == null)
                throw new ArgumentException("Failed to deserialize CalculatorOccupancyOverTime settings");
            InActivityName = values.InActivityName;
            OutActivityName = values.OutActivityName;
            ResourceColumnName = values.ResourceColumnName;
            BinSizeMinutes = values.BinSizeMinutes;
            ResourceFilter = values.ResourceFilter;
            OperatingHoursPerDay = values.OperatingHoursPerDay;
            ResourceDisplaySuffix = values.ResourceDisplaySuffix;
        }

        private void RaiseProgress()
        {
            // Handler exceptions are logged instead of rethrown, so a failing subscriber does not
            // stop Calculate from returning its output.
            try { ProgressEvent?.Invoke(100); }
            catch (Exception ex) { Log.Error(ex, ex.Message); }
        }
    }
}
