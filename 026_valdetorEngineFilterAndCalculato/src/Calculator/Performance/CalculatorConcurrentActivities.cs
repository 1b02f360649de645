using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Newtonsoft.Json;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.English;
using valdetor.Engine.Model.Super;
using valdetor.SuperLogging;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Performance
{
    /// <summary>
    /// Finds pairs of activities whose events run at the same time inside a case. Overlap is
    /// checked on start/end intervals when the log has start times, and on equal timestamps
    /// otherwise.
    /// </summary>
    public class CalculatorConcurrentActivities : CalculatorBase, ICalculator<ConcurrentActivitiesOutput>
    {
        /// <summary>
        /// Column name for concurrency count (union of A-before-B and B-before-A)
        /// </summary>
        public const string ConcurrencyCountColumnName = "Concurrency Count";

        /// <summary>
        /// Column name for count of cases that exhibit the concurrent behavior
        /// </summary>
        public const string CaseCountColumnName = "Case Count";

        /// <summary>
        /// Column name for percentage of cases that exhibit the concurrent behavior
        /// </summary>
        public const string CasePercentColumnName = "Case Percent";

        /// <summary>
        /// Minimal percent of cases where a concurrently running activity must be present to be shown
        /// </summary>
        public double MinCasePercentThreshold { get; set; } = 0.05;

        /// <summary>
        /// If true, self-loops (e.g., A followed by A) are counted as concurrent behavior
        /// </summary>
        public bool IncludeSelfLoops { get; set; } = true;

        public event CalculateProgressChangedEventHandler ProgressEvent;

        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            if (caseView == null)
            {
                return new CalculatorResult(BlockResultTypeEnum.Error)
                    .AddErrorMessage("Case view cannot be null");
            }

            if (caseView.Log == null)
            {
                return new CalculatorResult(BlockResultTypeEnum.Error)
                    .AddErrorMessage("Case view log cannot be null");
            }

            if (caseView.Rows == null)
            {
                return new CalculatorResult(BlockResultTypeEnum.Error)
                    .AddErrorMessage("Case view rows cannot be null");
            }

            return new CalculatorResult(BlockResultTypeEnum.Success);
        }

        public string ToEnglish(SuperCaseView caseView)
        {
            var explanation = "show activities that run concurrently";

            // The threshold is only mentioned in the text when it differs from the 0.05 default.
            if (MinCasePercentThreshold != 0.05)
            {
                explanation += $" using frequency threshold {ModelToEnglishHelper.ShowPercent(MinCasePercentThreshold, 0)}";
            }

            if (!IncludeSelfLoops)
            {
                explanation += " (excluding self-loops)";
            }

            return explanation;
        }

        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            // This will not be used for concurrent activities detection since it requires statistical analysis
            // across the entire dataset, not individual case suggestions
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.Success)
            {
                SuggestedOperatorSettings = SaveSettingsToString()
            };
        }

        public ConcurrentActivitiesOutput Calculate(SuperCaseView caseView)
        {
            try
            {
                // Validation
                var validation = IsCaseViewValid(caseView);
                if (!validation.IsOk)
                {
                    // Returns an error output rather than throwing, so callers always receive both
                    // tables.
                    return CreateErrorOutput(validation.GetFullMessage().TrimEnd() ?? "Invalid case view");
                }

                var output = new ConcurrentActivitiesOutput()
                {
                    CasePercentThreshold = MinCasePercentThreshold,
                    OperatorName = GetType().Name,
                    Result = new valdetor.Engine.FilterAndCalculator.Calculators.CalculatorResult(BlockResultTypeEnum.Success)
                };

                int totalCaseCount = caseView.Rows.Count;

                // Handle empty case view
                if (totalCaseCount == 0)
                {
                    // Both tables are still returned with their normal schemas, so consumers can
                    // rely on there being two tables.
                    output.Tables = new[] { CreateConcurrencyTable(), CreateEmptyMatrixTable() };
                    output.Result.AddMessage("No cases in the dataset");
                    return output;
                }

                bool hasStartTime = caseView.Log.HasActivityStartTime;

                // Dictionary to store concurrency data:
                // Key: (ActivityA, ActivityB) - canonical ordering where A <= B alphabetically
                // Value: (ConcurrencyCount, CaseCount)
                var concurrencyData = new Dictionary<ValueTuple<string, string>, ValueTuple<int, int>>();

                int processedCases = 0;

                // Iterate over all cases and their events
                foreach (var caseRow in caseView.Rows)
                {
                    // A failing case is logged and skipped. The cases already counted are kept and
                    // processing continues with the rest.
                    try
                    {
                        ProcessCase(caseRow, hasStartTime, concurrencyData);
                    }
                    catch (Exception caseEx)
                    {
                        Log.Warning($"Error processing case: {caseEx.Message}");
                    }

                    processedCases++;
                    // Progress is reported only on every 1000th case, so small logs only see the
                    // final 100.
                    ReportProgress(processedCases, totalCaseCount);
                }

                // Create and fill output tables
                var concurrencyTable = CreateConcurrencyTable();
                FillConcurrencyTable(concurrencyTable, concurrencyData, totalCaseCount, output);

                var matrixTable = CreateMatrixTable(concurrencyData, totalCaseCount);

                ReportProgress(100);

                output.Tables = new[] { concurrencyTable, matrixTable };

                if (output.ConcurrentPairs.Count == 0)
                {
                    var message = hasStartTime
                        ? "No overlapping activities found in the dataset"
                        : "No activities with same timestamp found in the dataset";
                    output.Result.AddMessage(message);
                }
                else
                {
                    output.Result.AddMessage($"Found {output.ConcurrentPairs.Count} concurrent activity pairs");
                }

                return output;
            }
            catch (Exception ex)
            {
                // Any other failure becomes an error output, so Calculate does not throw.
                Log.Error(ex, $"CalculatorConcurrentActivities.Calculate exception: {ex.Message}");
                return CreateErrorOutput($"System Error: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Processes a single case and updates the concurrency data dictionary
        /// </summary>
        private void ProcessCase(
            SuperCaseRow caseRow,
            bool hasStartTime,
            Dictionary<ValueTuple<string, string>, ValueTuple<int, int>> concurrencyData)
        {
            if (caseRow == null)
                return;

            var events = caseRow.Events;
            // A single event cannot overlap with anything.
            if (events == null || events.Length < 2)
                return; // Need at least 2 events to have concurrent activities

            // Track which pairs we've seen in this case to count case-level occurrence
            var pairsInThisCase = new HashSet<ValueTuple<string, string>>();

            // Compare every pair of events in this case (O(n²) comparison)
            for (int i = 0; i < events.Length; i++)
            {
                var event1 = events[i];
                if (event1 == null)
                    continue;

                var activity1 = event1.Activity;
                if (string.IsNullOrEmpty(activity1))
                    continue;

                // Starting at i + 1 compares each unordered event pair once, and never compares an
                // event with itself. Equal activities on two different events are self-loops.
                for (int j = i + 1; j < events.Length; j++)
                {
                    var event2 = events[j];
                    if (event2 == null)
                        continue;

                    var activity2 = event2.Activity;
                    if (string.IsNullOrEmpty(activity2))
                        continue;

                    // Skip self-loops unless they are included
                    if (!IncludeSelfLoops && activity1 == activity2)
                        continue;

                    if (!EventsOverlap(event1, event2, hasStartTime))
                        continue;

                    // Create canonical pair key (alphabetical ordering to avoid duplicate pairs)
                    var pairKey = string.Compare(activity1, activity2, StringComparison.Ordinal) <= 0
                        ? (activity1, activity2)
                        : (activity2, activity1);

                    // Initialize or update concurrency count
                    if (!concurrencyData.ContainsKey(pairKey))
                    {
                        concurrencyData[pairKey] = (0, 0); // (concurrencyCount, caseCount)
                    }

                    var (concurrencyCount, _) = concurrencyData[pairKey];
                    // Counts every overlapping event pair. Three events of A and B that all
                    // overlap each other give 2 for (A,B) and 1 for (A,A) when self-loops are
                    // included.
                    concurrencyData[pairKey] = (concurrencyCount + 1, concurrencyData[pairKey].Item2);

                    // Mark that this pair was found in this case
                    pairsInThisCase.Add(pairKey);
                }
            }

            // Now update case counts for pairs that were found in this case
            foreach (var pairKey in pairsInThisCase)
            {
                var (concurrencyCount, caseCount) = concurrencyData[pairKey];
                concurrencyData[pairKey] = (concurrencyCount, caseCount + 1);
            }
        }

        /// <summary>
        /// Reports progress to the event handler
        /// </summary>
        private void ReportProgress(int processedCases, int totalCaseCount)
        {
            if (processedCases % 1000 == 0) // Progress reporting every 1000 cases
            {
                // Example: 2000 of 8000 cases gives 25.
                int progressPercent = totalCaseCount > 0
                    ? (int)((processedCases * 100.0) / totalCaseCount)
                    : 0;
                ReportProgress(progressPercent);
            }
        }

        /// <summary>
        /// Fires the progress event safely with exception handling
        /// </summary>
        private void ReportProgress(int progressPercent)
        {
            try
            {
                // Exceptions from subscribers are swallowed so that a faulty listener cannot stop
                // the calculation.
                ProgressEvent?.Invoke(progressPercent);
            }
            catch (Exception progressEx)
            {
                Log.Warning($"Progress event error: {progressEx.Message}");
                // Ignore progress event failures - don't let them break the main calculation
            }
        }

        /// <summary>
        /// Determines if two events overlap in their execution window.
        /// If start time is available, checks time interval overlap. Otherwise, checks timestamp equality.
        /// </summary>
        private static bool EventsOverlap(SuperEventRow e1, SuperEventRow e2, bool hasStartTime)
        {
            // Interval test needs both start times; otherwise falls back to timestamp equality
            // even in logs with start times. Bounds are strict, so intervals that only touch (end1
            // == start2) do not count.
            if (hasStartTime && e1.StartTime.HasValue && e2.StartTime.HasValue)
            {
                // Time intervals overlap if:
                // start1 < end2 AND start2 < end1
                return e1.StartTime.Value < e2.Time && e2.StartTime.Value < e1.Time;
            }

            // Fall back to timestamp equality if no start time available
            return e1.Time == e2.Time;
        }

        /// <summary>
        /// Creates the concurrency table schema
        /// </summary>
        private static DataTable CreateConcurrencyTable()
        {
            return new DataTable("Concurrent Activities")
            {
                Columns =
                {
                    new DataColumn() { ColumnName = "Activity Pair", DataType = typeof(string), Caption = "Activity Pair" },
                    new DataColumn() { ColumnName = "Activity1", DataType = typeof(string), Caption = "Activity 1" },
                    new DataColumn() { ColumnName = "Activity2", DataType = typeof(string), Caption = "Activity 2" },
                    new DataColumn() { ColumnName = ConcurrencyCountColumnName, DataType = typeof(int), Caption = ConcurrencyCountColumnName },
                    new DataColumn() { ColumnName = CaseCountColumnName, DataType = typeof(int), Caption = CaseCountColumnName },
                    new DataColumn() { ColumnName = CasePercentColumnName, DataType = typeof(double), Caption = CasePercentColumnName }
                }
            };
        }

        /// <summary>
        /// Fills the concurrency table with discovered activity pairs
        /// </summary>
        private void FillConcurrencyTable(
            DataTable table,
            Dictionary<ValueTuple<string, string>, ValueTuple<int, int>> concurrencyData,
            int totalCaseCount,
            ConcurrentActivitiesOutput output)
        {
            if (concurrencyData == null || concurrencyData.Count == 0)
                return;

            // Same ordering as the output table sorts by: case count, then concurrency count,
            // descending.
            foreach (var kvp in concurrencyData.OrderByDescending(x => x.Value.Item2).ThenByDescending(x => x.Value.Item1))
            {
                var (activity1, activity2) = kvp.Key;
                var (concurrencyCount, caseCount) = kvp.Value;

                // Calculate percentage
                double casePercent = totalCaseCount > 0 ? (double)caseCount / totalCaseCount : 0.0;

                // Apply threshold filter
                if (casePercent < MinCasePercentThreshold)
                    continue;

                // Add row to DataTable
                var row = table.NewRow();
                row["Activity Pair"] = $"{activity1} <-> {activity2}";
                row["Activity1"] = activity1;
                row["Activity2"] = activity2;
                row[ConcurrencyCountColumnName] = concurrencyCount;
                row[CaseCountColumnName] = caseCount;
                row[CasePercentColumnName] = casePercent;
                table.Rows.Add(row);

                // Add to output object for chat
                output.ConcurrentPairs.Add(new ValueTuple<string, string, int, int, double>(
                    activity1,
                    activity2,
                    concurrencyCount,
                    caseCount,
                    casePercent
                ));
            }
        }

        /// <summary>
        /// Creates an empty matrix table (returned when no data is available)
        /// </summary>
        private static DataTable CreateEmptyMatrixTable()
        {
            return new DataTable("ConcurrencyMatrix")
            {
                Columns =
                {
                    new DataColumn() { ColumnName = "Activity", DataType = typeof(string), Caption = "Activity" }
                }
            };
        }

        /// <summary>
        /// Creates a matrix visualization table showing all pairwise concurrency relationships
        /// This creates an NxN heatmap-ready matrix where N is the number of unique activities
        /// </summary>
        private DataTable CreateMatrixTable(
            Dictionary<ValueTuple<string, string>, ValueTuple<int, int>> concurrencyData,
            int totalCaseCount)
        {
            if (concurrencyData == null || concurrencyData.Count == 0)
                return CreateEmptyMatrixTable();

            // Collect unique activities that meet the threshold
            var uniqueActivities = new HashSet<string>();
            foreach (var kvp in concurrencyData)
            {
                double casePercent = totalCaseCount > 0 ? (double)kvp.Value.Item2 / totalCaseCount : 0.0;
                if (casePercent >= MinCasePercentThreshold)
                {
                    if (!string.IsNullOrEmpty(kvp.Key.Item1))
                        uniqueActivities.Add(kvp.Key.Item1);
                    if (!string.IsNullOrEmpty(kvp.Key.Item2))
                        uniqueActivities.Add(kvp.Key.Item2);
                }
            }

            if (uniqueActivities.Count == 0)
                return CreateEmptyMatrixTable();

            // Sort activities alphabetically for consistent ordering
            var sortedActivities = uniqueActivities.OrderBy(x => x).ToList();

            // Create matrix table: first column is activity name, subsequent columns are frequencies
            var matrixTable = new DataTable("ConcurrencyMatrix");
            matrixTable.Columns.Add(new DataColumn() { ColumnName = "Activity", DataType = typeof(string), Caption = "Activity" });

            // Add columns for each activity
            foreach (var activity in sortedActivities)
            {
                // The activity names become column names, so an activity called "Activity" clashes
                // with the first column and makes Add throw.
                matrixTable.Columns.Add(new DataColumn()
                {
                    ColumnName = activity,
                    DataType = typeof(int),
                    Caption = activity
                });
            }

            // Build matrix rows
            foreach (var activity1 in sortedActivities)
            {
                var row = matrixTable.NewRow();
                row["Activity"] = activity1;

                // Initialize all cells to 0
                foreach (var activity2 in sortedActivities)
                {
                    row[activity2] = 0;
                }

                // Fill in concurrency counts
                foreach (var activity2 in sortedActivities)
                {
                    // The key is symmetric, so the matrix is mirrored: cell (A,B) equals cell
                    // (B,A).
                    var pairKey = string.Compare(activity1, activity2, StringComparison.Ordinal) <= 0
                        ? (activity1, activity2)
                        : (activity2, activity1);

                    if (concurrencyData.TryGetValue(pairKey, out var pairData))
                    {
                        double casePercent = totalCaseCount > 0 ? (double)pairData.Item2 / totalCaseCount : 0.0;
                        // The threshold is checked per pair. Activities that are both shown but
                        // whose own pair is below the threshold keep 0.
                        if (casePercent >= MinCasePercentThreshold)
                        {
                            // Cells hold case counts, not concurrency counts.
                            row[activity2] = pairData.Item2; // Show case count by default
                        }
                    }
                }

                matrixTable.Rows.Add(row);
            }

            return matrixTable;
        }

        /// <summary>
        /// Creates an error output object
        /// </summary>
        private ConcurrentActivitiesOutput CreateErrorOutput(string errorMessage, Exception exception = null)
        {
            // The error output has the same two-table shape as a normal result.
            var errorTable = CreateConcurrencyTable();
            var output = new ConcurrentActivitiesOutput
            {
                OperatorName = GetType().Name,
                Tables = new[] { errorTable, CreateEmptyMatrixTable() },
                Result = new CalculatorResult(BlockResultTypeEnum.Error),
                RemovedCaseView = null,
                ConcurrentPairs = new List<ValueTuple<string, string, int, int, double>>()
            };

            output.Result.AddErrorMessage(errorMessage);
            if (exception != null)
                output.Result.Exception = exception;

            return output;
        }

        /// <summary>
        /// Serializes the calculator settings to JSON
        /// </summary>
        public string SaveSettingsToString()
        {
            try
            {
                return ValdetorJson.SerializeObject(this);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error serializing calculator settings");
                // A failed serialization returns an empty JSON object instead of throwing.
                return "{}";
            }
        }

        /// <summary>
        /// Deserializes calculator settings from JSON
        /// </summary>
        public void LoadSettingsFromText(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return;

            try
            {
                // Only the threshold and the self-loop flag are taken from the text. Bad JSON is
                // logged and the current values are kept.
                var settings = JsonConvert.DeserializeObject<CalculatorConcurrentActivities>(text);
                if (settings != null)
                {
                    MinCasePercentThreshold = settings.MinCasePercentThreshold;
                    IncludeSelfLoops = settings.IncludeSelfLoops;

                    // Validate threshold range
                    if (MinCasePercentThreshold < 0.0)
                        MinCasePercentThreshold = 0.0;
                    else if (MinCasePercentThreshold > 1.0)
                        MinCasePercentThreshold = 1.0;
                }
            }
            catch (Exception ex)
            {
                Log.Warning($"Error loading calculator settings, using defaults: {ex.Message}");
            }
        }
    }
}
