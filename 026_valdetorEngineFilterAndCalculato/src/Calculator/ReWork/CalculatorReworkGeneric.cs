/*
 * Measures rework per activity: for each activity in a case view it counts how often the activity
 * occurs in each case, and treats every occurrence after the first as a repetition. Calculate
 * builds two lookups up front, one with per-activity occurrence counts per case and one with each
 * case's duration. It then passes them to CalculateActivityReworkStats once per activity, adding
 * every result to the output list and adding only activities that repeat somewhere to a display
 * table. Added time is estimated by comparing the mean duration of cases that contain the activity
 * exactly twice with cases that contain it exactly once.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Helpers.LLM;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.SuperLogging;

namespace valdetor.Engine.FilterAndCalculator.Calculator.ReWork
{
    /// <summary>
    /// Per-activity result; the time fields are derived from AverageRepetitionsPerCase and
    /// AverageAddedTimePerRepetition in CalculateActivityReworkStats, and they stay zero when no
    /// case repeats the activity.
    /// </summary>
    public class ActivityReworkStats
    {
        public string Activity { get; set; } = null!;

        public int NumberOfCasesWithRepetitions { get; set; }

        public double AverageRepetitionsPerCase { get; set; }

        public TimeSpan AverageAddedTimePerRepetition { get; set; }

        /// <summary>
        /// Average repetitions per case times average added time per repetition, giving the
        /// estimated extra time in a typical case that repeats the activity.
        /// </summary>
        public TimeSpan TotalAddedTimePerCase { get; set; }

        /// <summary>
        /// TotalAddedTimePerCase scaled by NumberOfCasesWithRepetitions.
        /// </summary>
        public TimeSpan TotalAddedTimeForAll { get; set; }

        /// <summary>
        /// View holding only the cases that repeat the activity; it is left unset when no case
        /// does.
        /// </summary>
        public SuperCaseView CaseView { get; set; } = null!;
    }

    public class CaseRowWithCountsAndDuration
    {
        public TimeSpan Duration { get; set; }

        public int ActivityCount { get; set; }

        public SuperCaseRow CaseRow { get; set; } = null!;
    }

    /// <summary>
    /// Output whose chat text carries only the activity name, the repeat-case count and the
    /// per-case added time, a reduced form of the seven-column table that Calculate attaches.
    /// </summary>
    public class CalculatorOutputReworkGeneric : CalculatorOutputBase
    {
        public List<ActivityReworkStats> ReworkStatsList { get; set; } = new List<ActivityReworkStats>();

        public override string GenerateChatText()
        {
            var tables = CreateRepeatedActivitiesTables();

            // Activities with no repeating case are dropped, and the rest are listed with the
            // activity repeated in the most cases first.
            foreach (var stats in ReworkStatsList.Where(p => p.NumberOfCasesWithRepetitions > 0).OrderByDescending(p => p.NumberOfCasesWithRepetitions))
            {
                AddRow(stats, tables);
            }

            return LlmDataTableHelper.CreateJsonFromTable(tables);
        }

        private static DataTable CreateRepeatedActivitiesTables()
        {
            var table = new DataTable("Repeated Activities")
            {
                Columns =
                {
                    new DataColumn { ColumnName = "Activity", DataType = typeof(string), Caption = "Activity" },
                    new DataColumn { ColumnName = "NumberOfCasesWithRepetitions", DataType = typeof(int), Caption = "Number of Cases With Repetitions" },
                    new DataColumn { ColumnName = "TotalAddedTimePerCase", DataType = typeof(TimeSpan), Caption = "Average Added Time by Activity Repetitions to a Case" }
                }
            };
            return table;
        }

        private static void AddRow(ActivityReworkStats stats, DataTable table)
        {
            var newRow = table.NewRow();
            // Values are set by position, so this order must match the column order in
            // CreateRepeatedActivitiesTables.
            newRow[0] = stats.Activity;
            newRow[1] = stats.NumberOfCasesWithRepetitions;
            newRow[2] = stats.TotalAddedTimePerCase;

            table.Rows.Add(newRow);
        }
    }

    public class CalculatorReworkGeneric : CalculatorBase, ICalculator<CalculatorOutputReworkGeneric>
    {
        public event CalculateProgressChangedEventHandler ProgressEvent = null!;

        /// <summary>
        /// Accepts any case view, so the early return in Calculate is not taken with this
        /// implementation.
        /// </summary>
        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            return new CalculatorResult(BlockResultTypeEnum.Success);
        }

        public string ToEnglish(SuperCaseView caseView)
        {
            return null!;
        }

        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }

        public CalculatorOutputReworkGeneric Calculate(SuperCaseView caseView)
        {
            var table = new CalculatorOutputReworkGeneric();

            var result = IsCaseViewValid(caseView);
            if (!result.IsOk)
            {
                table.Result = result;
                return table;
            }

            var repeatedActivitiesTable = CreateRepeatedActivitiesTables();

            var activities = caseView.GetAllActivities(false);

            // Both lookups are built once over all cases, so the per-activity loop neither rescans
            // events nor recomputes durations for each activity.
            var activityCountLookup = BuildActivityCountLookup(caseView);
            var durationCache = BuildCaseDurationCache(caseView);

            foreach (var activity in activities)
            {
                // An activity with no entry in the lookup gets an empty map, which yields zero
                // repeat cases and zero times.
                var caseRowsForActivity = activityCountLookup.GetValueOrDefault(activity, new Dictionary<SuperCaseRow, int>());
                var activityReworkStatRow = CalculateActivityReworkStats(caseView, activity, caseRowsForActivity, durationCache);
                table.ReworkStatsList.Add(activityReworkStatRow);

                // Every activity goes into ReworkStatsList, but only those repeated in at least
                // one case become table rows.
                if (activityReworkStatRow.NumberOfCasesWithRepetitions > 0)
                {
                    AddRow(activityReworkStatRow, repeatedActivitiesTable);
                }
            }

            // A failing progress handler is logged rather than propagated, so the computed result
            // is still returned.
            try
            {
                ProgressEvent?.Invoke(100);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message ?? "");
            }

            table.Tables = new DataTable[] { repeatedActivitiesTable };

            return table;
        }

        private static DataTable CreateRepeatedActivitiesTables()
        {
            var table = new DataTable("Repeated Activities")
            {
                Columns =
                {
                    new DataColumn { ColumnName = "Activity", DataType = typeof(string), Caption = "Activity" },
                    new DataColumn { ColumnName = "NumberOfCasesWithRepetitions", DataType = typeof(int), Caption = "Number of Cases With Repetitions" },
                    new DataColumn { ColumnName = "AverageRepetitionsPerCase", DataType = typeof(double), Caption = "Average Repetitions Per Case" },
                    new DataColumn { ColumnName = "AverageAddedTimePerRepetition", DataType = typeof(TimeSpan), Caption = "Average Added Time Per Repetition" },
                    new DataColumn { ColumnName = "TotalAddedTimePerCase", DataType = typeof(TimeSpan), Caption = "Total Added Time Per Case" },
                    new DataColumn { ColumnName = "TotalAddedTimeForAll", DataType = typeof(TimeSpan), Caption = "Total Added Time" },
                    new DataColumn { ColumnName = "CaseView", DataType = typeof(object), Caption = "CaseView" },
                }
            };

            // The column carries a SuperCaseView object per row, and the Hidden extended property
            // marks it as not meant for display.
            var caseViewColumn = table.Columns["CaseView"]!;
            caseViewColumn.ExtendedProperties.Add("Hidden", true);

            return table;
        }

        private static void AddRow(ActivityReworkStats stats, DataTable table)
        {
            var newRow = table.NewRow();
            // Positional assignment: the order must match the seven columns created above.
            newRow[0] = stats.Activity;
            newRow[1] = stats.NumberOfCasesWithRepetitions;
            newRow[2] = stats.AverageRepetitionsPerCase;
            newRow[3] = stats.AverageAddedTimePerRepetition;
            newRow[4] = stats.TotalAddedTimePerCase;
            newRow[5] = stats.TotalAddedTimeForAll;
            newRow[6] = stats.CaseView;

            table.Rows.Add(newRow);
        }

        /// <summary>
        /// Maps activity name to a per-case occurrence count; for example, a case with events X, Y,
        /// X gives X -&gt; {case: 2} and Y -&gt; {case: 1}. Cases without the activity have no
        /// entry, so they count neither as once nor as repeated.
        /// </summary>
        private static Dictionary<string, Dictionary<SuperCaseRow, int>> BuildActivityCountLookup(SuperCaseView caseView)
        {
            var lookup = new Dictionary<string, Dictionary<SuperCaseRow, int>>();

            foreach (var caseRow in caseView.Rows)
            {
                foreach (var eventRow in caseRow.Events)
                {
                    var activityName = eventRow.Activity;

                    if (!lookup.ContainsKey(activityName))
                    {
                        lookup[activityName] = new Dictionary<SuperCaseRow, int>();
                    }

                    if (!lookup[activityName].ContainsKey(caseRow))
                    {
                        lookup[activityName][caseRow] = 0;
                    }

                    lookup[activityName][caseRow]++;
                }
            }

            return lookup;
        }

        /// <summary>
        /// Calls GetCaseDuration once per case, and every case in the view gets an entry, so
        /// CalculateActivityReworkStats can index the cache directly.
        /// </summary>
        private static Dictionary<SuperCaseRow, TimeSpan> BuildCaseDurationCache(SuperCaseView caseView)
        {
            var cache = new Dictionary<SuperCaseRow, TimeSpan>();

            foreach (var caseRow in caseView.Rows)
            {
                cache[caseRow] = caseRow.GetCaseDuration();
            }

            return cache;
        }

        /// <summary>
        /// Example: case A has the activity once and lasts 10 h, case B twice and lasts 14 h, case
        /// C three times and lasts 20 h. Repetitions are [1, 2], so two cases repeat and the
        /// average is 1.5. Added time per repetition is 14 h - 10 h = 4 h, giving 6 h per case and
        /// 12 h for all.
        /// </summary>
        private static ActivityReworkStats CalculateActivityReworkStats(SuperCaseView caseView, string activityName, Dictionary<SuperCaseRow, int> activityCounts, Dictionary<SuperCaseRow, TimeSpan> durationCache)
        {
            var resultRow = new ActivityReworkStats();
            resultRow.Activity = activityName;

            var onceDurations = new List<TimeSpan>();
            var twiceDurations = new List<TimeSpan>();
            var repetitionCounts = new List<int>();
            var casesWithRepetitions = new List<SuperCaseRow>();

            foreach (var pair in activityCounts)
            {
                var caseRow = pair.Key;
                var count = pair.Value;

                var duration = durationCache[caseRow];

                // Only counts of exactly one and exactly two feed the added-time estimate; cases
                // with three or more occurrences affect the repetition figures but not the
                // duration comparison.
                if (count == 1)
                {
                    onceDurations.Add(duration);
                }
                else if (count == 2)
                {
                    twiceDurations.Add(duration);
                }

                if (count > 1)
                {
                    // Repetitions are occurrences beyond the first, so a count of 3 adds 2.
                    repetitionCounts.Add(count - 1);
                    casesWithRepetitions.Add(caseRow);
                }
            }

            resultRow.NumberOfCasesWithRepetitions = casesWithRepetitions.Count;

            if (resultRow.NumberOfCasesWithRepetitions > 0)
            {
                resultRow.AverageRepetitionsPerCase = SuperStatistics.Mean(repetitionCounts.ToArray());
                resultRow.AverageAddedTimePerRepetition = CalculateAverageAddedTimePerRepetition(onceDurations, twiceDurations);
                // Wraps the repeating cases in a new view over the same case table.
                resultRow.CaseView = new SuperCaseView(caseView.CaseTable, casesWithRepetitions);
            }
            else
            {
                resultRow.AverageRepetitionsPerCase = 0;
                resultRow.AverageAddedTimePerRepetition = TimeSpan.Zero;
            }
            // With no repeat cases both factors are zero, so both totals come out as zero.
            resultRow.TotalAddedTimePerCase = resultRow.AverageRepetitionsPerCase * resultRow.AverageAddedTimePerRepetition;
            resultRow.TotalAddedTimeForAll = resultRow.NumberOfCasesWithRepetitions * resultRow.AverageRepetitionsPerCase * resultRow.AverageAddedTimePerRepetition;

            return resultRow;
        }

        private static TimeSpan CalculateAverageAddedTimePerRepetition(List<TimeSpan> onceDurations, List<TimeSpan> twiceDurations)
        {
            // When no case has the activity exactly once, there is no baseline and no added time is
            // estimated; when none has it exactly twice, that mean falls back to zero.
            if (onceDurations.Count == 0)
            {
                return TimeSpan.Zero;
            }

            var averageOnce = SuperStatistics.Mean(onceDurations.ToArray());

            var averageTwice = twiceDurations.Count > 0
                ? SuperStatistics.Mean(twiceDurations.ToArray())
                : TimeSpan.Zero;

            // Example: a once-mean of 10 h and a twice-mean of 14 h gives 4 h; if the twice-cases
            // are shorter, the negative difference is clamped to zero below.
            var averageAddedTimePerRepetition = averageTwice - averageOnce;

            if (averageAddedTimePerRepetition < TimeSpan.Zero)
            {
                return TimeSpan.Zero;
            }

            return averageAddedTimePerRepetition;
        }

        public string SaveSettingsToString()
        {
            // Returns an empty string because there are no settings; LoadSettingsFromText ignores
            // its input to match.
            return "";
        }

        public void LoadSettingsFromText(string text)
        {
            // No-op: this calculator has no settings.
        }
    }
}
