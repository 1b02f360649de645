using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Model.Follows;
using valdetor.Engine.FilterAndCalculator.Calculators;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.ProcessMap;
using valdetor.SuperLogging;
using valdetor.Engine.Helpers;
using valdetor.Engine.SuperMath;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Performance
{
    /// <summary>
    /// CalculatorPairPerformance computes the time between pairs of directly following activities.
    /// </summary>
    public class CalculatorPairPerformance : CalculatorBase, ICalculator<PairPerformanceOutput>
    {
        /// <summary>
        /// Column name for the count value.
        /// </summary>
        public const string CountColumnName = "Count";

        /// <summary>
        /// Column name used to provide the case count value.
        /// </summary>
        public const string CaseCountColumnName = "CaseCount";

        /// <summary>
        /// Column name for the case percent.
        /// </summary>
        public const string CasePercentColumnName = "CasePercent";

        /// <summary>
        /// Column name used to hold the duration maximum value.
        /// </summary>
        public const string MaxColumnName = "Max Duration";

        /// <summary>
        /// Column name for the mean duration.
        /// </summary>
        public const string MeanColumnName = "Mean Duration";

        /// <summary>
        /// Column name for the median duration.
        /// </summary>
        public const string MedianColumnName = "Median Duration";

        /// <summary>
        /// Column name for the standard deviation of the duration.
        /// </summary>
        public const string StdevColumnName = "Stdev Duration";

        /// <summary>
        /// Column name used to hold the sum of the duration.
        /// </summary>
        public const string SumColumnName = "Sum Duration";

        /// <summary>
        /// Column name used to hold the MAD value.
        /// </summary>
        public const string MADColumnName = "MAD Duration";

        /// <summary>
        /// Event raised as progress is made executing the calculator.
        /// </summary>
        public event CalculateProgressChangedEventHandler ProgressEvent;

        /// <summary>
        /// Determines whether the provided case view is valid for this calculator.
        /// </summary>
        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            // Every case view is accepted, so Calculate never leaves early through the validity
            // check.
            return new CalculatorResult(BlockResultTypeEnum.Success);
        }

        /// <summary>
        /// Return the English description of the calculator.
        /// </summary>
        public string ToEnglish(SuperCaseView caseView)
        {
            string answer = "show time between activities";
            // The threshold is mentioned only when it differs from the 0.05 default; this exact
            // comparison works because the default is assigned the same literal.
            if (CasePercentThreshold != 0.05)
            {
                answer = answer + " using frequency threshold " + valdetor.Engine.Model.English.ModelToEnglishHelper.ShowPercent(CasePercentThreshold, 0);
            }

            return answer;
        }

        /// <summary>
        /// Gets the settings for this calculator
        /// </summary>
        /// <returns>The settings for this block</returns>
        public string SaveSettingsToString()
        {
            // The whole calculator object is serialized, but LoadSettingsFromText reads back only
            // StatisticsType and CasePercentThreshold.
            string answer = ValdetorJson.SerializeObject(this);
            return answer;
        }

        /// <summary>
        /// Sets the settings for this block
        /// </summary>
        /// <param name="text">The settings</param>
        public void LoadSettingsFromText(string text)
        {
            CalculatorPairPerformance settings = JsonConvert.DeserializeObject<CalculatorPairPerformance>(text);
            // When the text deserializes to null, the current settings are left unchanged.
            if (settings != null)
            {
                StatisticsType = settings.StatisticsType;
                CasePercentThreshold = settings.CasePercentThreshold;
            }
        }

        /// <summary>
        /// Returns true if the calculator was able to provide a suggestion for the settings.
        /// </summary>
        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            var results = new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.Success);
            // The suggestion is simply the current settings, so validation always succeeds.
            results.SuggestedOperatorSettings = SaveSettingsToString();
            return results;
        }

        /// <summary>
        /// Gets or sets the threshold of cases that should be included in the total before being removed. 
        /// This is a value from 0 to 1, a percent how many cases contain the activity
        /// </summary>
        public double CasePercentThreshold { get; set; } = 0.05;

        /// <summary>
        /// Gets or sets The type of calculation
        /// </summary>
        public StatisticsCalculationType StatisticsType { get; set; } = StatisticsCalculationType.Mean;

        /// <summary>
        /// Calculates the data.
        /// </summary>
        /// <param name="caseView">The input case view.</param>
        /// <returns></returns>
        public PairPerformanceOutput Calculate(SuperCaseView caseView)
        {
            if (caseView == null)
            {
                throw new InvalidOperationException(
                    "CalculatorPairPerformance cannot run: case view is null. Verify that the parent block executed successfully and emitted a populated case view.");
            }

            try
            {
                var answer = new PairPerformanceOutput
                {
                    CasePercentThreshold = CasePercentThreshold
                };

                CalculatorResult validator = IsCaseViewValid(caseView);

                if (validator.IsOk == false)
                {
                    answer.Result = validator;
                    return answer;
                }

                var miner = new SuperFuzzyMiner();
                // The miner is created only so its list progress is passed on through
                // ProgressEvent; this method calls nothing else on it.
                miner.CreateListProgressChanged += Miner_CreateListProgressChanged;

                DataTable table = CreatePairPerformanceTable();

                ArgumentNullException.ThrowIfNull(caseView.DirectFollowMatrix);
                // The pair list is filled before FillTable runs because FillTable reads it from
                // the output object rather than from the case view.
                answer.FollowPairs = caseView.DirectFollowMatrix.GetFollowPairs(true, 1);

                ArgumentNullException.ThrowIfNull(answer.FollowPairs, "output.FollowPairs");
                FillTable(answer, caseView, table);

                var stopWatchtime = Stopwatch.StartNew();

                // The matrix uses only the StatisticsType chosen here, while the pair table always
                // fills every statistic; both apply the same CasePercentThreshold.
                var tableMatrix = CreateMatrixTable(caseView, StatisticsType, CasePercentThreshold);

                Console.WriteLine($"CreateMatrixTable: {stopWatchtime.ElapsedMilliseconds} ms");

                try
                {
                    // A throwing progress handler is only logged, so a failing subscriber cannot
                    // discard tables that were already built.
                    ProgressEvent?.Invoke(100);
                }
                catch (Exception error)
                {
                    // Can't raise an event in a test environment. It is OK
                    Log.Error(error, error.Message ?? "");
                }

                // The pair table comes first and the matrix second; consumers index Tables by this
                // position. The error path returns only the pair table.
                var tables = new DataTable[2] { table, tableMatrix };
                answer.Tables = tables;
                return answer;
            }
            catch (Exception error)
            {
                Log.Error(error, "CalculatorPairPerformance.Calculate exception: " + error.Message);
                // Any exception while building the tables is logged and turned into an output with
                // a failed result and one empty pair table, so callers get a result object instead
                // of an exception. A null case view is the one case that throws, since that check
                // sits before the try.
                return EmptyResultWithError("CalculatorPairPerformance.Calculate - System Error", error);
            }
        }

        private void Miner_CreateListProgressChanged(ProgressChangedEventArgs e)
        {
            // A null event argument is ignored so no progress value is reported for it.
            if (e != null)
                ProgressEvent?.Invoke(e.ProgressPercentage);
        }

        /// <summary>
        /// Creates a statistics matrix table from the case view and statistics calculation type using a one-pass approach
        /// </summary>
        /// <param name="caseView">The case view.</param>
        /// <param name="statisticsCalculationType">The calculation type for duration matrix</param>
        /// <param name="casePercentThreshold">The case percent threshold to filter out infrequent activities</param>
        /// <returns>The matrix table computed</returns>
        public static DataTable CreateMatrixTable(SuperCaseView caseView, StatisticsCalculationType statisticsCalculationType, double casePercentThreshold)
        {
            var followMatrix = caseView.DirectFollowMatrix;

            if (followMatrix == null)
            {
                // With no follow matrix, an empty matrix table is returned that has no columns at
                // all, not even Activity.
                return new DataTable("TimeBetweenActivitiesMatrix");
            }

            var listOfActivities = followMatrix.ActivityNames;
            var totalCaseCount = caseView.Rows.Count;
            var filteredActivities = new List<string>();

            // Filter out activities using the same method that will be used during pair computation
            // This ensures consistency between what's computed and what's displayed
            foreach (var activity in listOfActivities)
            {
                // An activity gets a row and columns only if at least one pair touching it, in
                // either direction, passes the threshold; this uses the same strict comparison as
                // the cells below, so every cell that gets a value has a row and a column to land
                // in.
                bool includeActivity = IncludeActivity(listOfActivities, activity, casePercentThreshold, followMatrix, totalCaseCount);
                if (includeActivity)
                {
                    filteredActivities.Add(activity);
                }
            }

            // Create table with filtered activities only
            DataTable table = new DataTable("TimeBetweenActivitiesMatrix");
            table.Columns.Add(new DataColumn
            {
                ColumnName = "Activity",
                DataType = typeof(string),
                Caption = "Activity"
            });

            // Add columns only for filtered activities
            foreach (var activity in filteredActivities)
            {
                table.Columns.Add(new DataColumn
                {
                    ColumnName = activity,
                    DataType = typeof(TimeSpan),
                    Caption = activity
                });

                table.Columns.Add(new DataColumn
                {
                    ColumnName = activity + "_Count",
                    DataType = typeof(object),
                    Caption = activity + "_Count"
                });

                // The hidden _CaseView column carries the pair's case view alongside each duration
                // cell; the matching _Count column is typed object because it is assigned
                // EdgeCount as it stands.
                var caseViewColumn = new DataColumn
                {
                    ColumnName = activity + "_CaseView",
                    DataType = typeof(object)
                };
                caseViewColumn.ExtendedProperties.Add("Hidden", true);
                table.Columns.Add(caseViewColumn);
            }

            // With no cases, percentages cannot be formed, so only the column layout is returned;
            // all shares are zero then, so no activity passes the filter above and only the
            // Activity column is present.
            if (totalCaseCount == 0)
                return table;

            // Create rows only for filtered activities (rows = filtered, columns = filtered)
            foreach (var activity1 in filteredActivities)
            {
                var row = table.NewRow();
                row["Activity"] = activity1;

                foreach (var activity2 in filteredActivities)
                {
                    if (activity1 != null && activity2 != null)
                    {
                        var followPair = followMatrix.GetFollowPair(activity1, activity2);

                        // When no pair exists for this ordered combination, the cell is left as
                        // DBNull rather than set to a zero duration.
                        if (followPair == null)
                        {
                            continue;
                        }

                        var pairCaseView = followPair.GetCaseView();
                        var caseCount = 0;

                        if (pairCaseView != null)
                        {
                            caseCount = pairCaseView.Rows.Count;
                        }
                        // Compute percentage of cases for this pair
                        var percent = totalCaseCount != 0 ? (double)caseCount / (double)totalCaseCount : 0.0; ;

                        // A pair can be left out here even when both of its activities were kept,
                        // because each activity may have passed through a different partner; such
                        // cells stay DBNull.
                        if (percent > casePercentThreshold)
                        {
                            // If the retured time is not null.
                            var duration = followPair.GetDurationValue(statisticsCalculationType);
                            // A null duration leaves all three cells for this pair empty, so the
                            // value, count and case view columns stay in step.
                            if (duration != null)
                            {
                                row[activity2] = duration;
                                row[activity2 + "_CaseView"] = followPair.GetCaseView();
                                row[activity2 + "_Count"] = followPair.EdgeCount;
                            }
                        }
                    }
                }

                table.Rows.Add(row);
            }
            return table;
        }
        private static bool IncludeActivity(string[] listOfActivities, string activityName, double casePercentThreshold, SuperFollowsMatrix matrix,
            int totalCaseCount)
        {
            // Check if activity has any follow pairs above threshold
            foreach (var other in listOfActivities)
            {
                // Check both directions for robustness
                if (IsPairAboveThreshold(activityName, other, matrix, totalCaseCount, casePercentThreshold))
                {
                    return true;
                }
                if (IsPairAboveThreshold(other, activityName, matrix, totalCaseCount, casePercentThreshold))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Check if a specific follow pair meets the case percentage threshold.
        /// </summary>
        private static bool IsPairAboveThreshold(string activity1, string activity2, SuperFollowsMatrix matrix,
            int totalCaseCount, double casePercentThreshold)
        {
            var pair = matrix.GetFollowPair(activity1, activity2);
            if (pair != null)
            {
                var caseView = pair.GetCaseView();
                var caseCount = caseView?.Rows.Count ?? 0;
                var casePercent = totalCaseCount != 0 ? (double)caseCount / totalCaseCount : 0;

                return casePercent > casePercentThreshold;
            }
            return false;
        }

        private void FillTable(PairPerformanceOutput output, SuperCaseView caseView, DataTable table)
        {
            var follows = output.FollowPairs;
            ArgumentNullException.ThrowIfNull(follows, "allFolowPairs");

            foreach (var pair in follows)
            {
                if (pair == null)
                    continue;

                var usedPair = AddRowIfAboveThreshold(caseView, table, pair);
                if (usedPair != null)
                {
                    // UsedPairsList holds exactly the pairs that produced a row, in the order
                    // GetFollowPairs returned them.
                    output.UsedPairsList.Add(usedPair);
                }
            }
        }

        private SuperFollowPair AddRowIfAboveThreshold(SuperCaseView caseView, DataTable table, SuperFollowPair pair)
        {
            // Validate inputs
            if (pair == null || caseView == null)
            {
                return null;
            }

            // If there are no cases, we cannot compute percentages safely
            var totalCaseCount = caseView.Rows.Count;
            if (totalCaseCount == 0)
            {
                return null;
            }

            // Pairs with an EdgeCount of zero or less are never added as rows, whatever their case
            // share.
            if (pair.EdgeCount > 0)
            {
                // Compute percentage of cases for this pair
                var caseViewForPair = pair.GetCaseView();
                var caseCount = 0;
                if (caseViewForPair != null)
                {
                    caseCount = caseViewForPair.Rows.Count;
                }
                // totalCaseCount is known to be above zero here, so the division cannot be by
                // zero; a pair with no case view counts as zero cases and is therefore never kept.
                var percent = (double)caseCount / (double)totalCaseCount;

                // Filter on threshold
                if (percent > CasePercentThreshold)
                {
                    var row = table.NewRow();

                    var a1 = pair.Activity1;
                    var a2 = pair.Activity2;

                    // The pair label joins the two names with a hyphen, so names that already
                    // contain hyphens can give labels that look alike; Activity1 and Activity2
                    // keep the exact names apart.
                    row["Activity Pair"] = a1 + "-" + a2;
                    row["Activity1"] = a1;
                    row["Activity2"] = a2;

                    row[CountColumnName] = pair.EdgeCount;
                    row[CaseCountColumnName] = caseCount;
                    row[CasePercentColumnName] = percent;

                    // Calculate all statistics
                    row[MeanColumnName] = pair.GetDurationValue(StatisticsCalculationType.Mean);
                    row[MedianColumnName] = pair.GetDurationValue(StatisticsCalculationType.Median);
                    row[MaxColumnName] = pair.GetDurationValue(StatisticsCalculationType.Max);
                    row[StdevColumnName] = pair.GetDurationValue(StatisticsCalculationType.StdDev);
                    row[SumColumnName] = pair.GetDurationValue(StatisticsCalculationType.Sum);
                    row[MADColumnName] = pair.GetDurationValue(StatisticsCalculationType.Mad);

                    row["CaseView"] = caseViewForPair;

                    table.Rows.Add(row);
                    return pair;
                }
            }
            return null;
        }

        private PairPerformanceOutput EmptyResultWithError(string errorMessage, Exception exception = null)
        {
            DataTable table = CreatePairPerformanceTable();
            var tables = new DataTable[1] { table };

            var emptyCalculatorOutput = new PairPerformanceOutput
            {
                OperatorName = GetType().Name ?? "",
                Tables = tables,
                Result = new CalculatorResult(false),
                RemovedCaseView = null,
                FollowPairs = null
            };

            // Add error message
            emptyCalculatorOutput.Result.AddErrorMessage(errorMessage);
            emptyCalculatorOutput.Result.Exception = exception;

            return emptyCalculatorOutput;
        }

        private static DataTable CreatePairPerformanceTable()
        {
            DataTable answer = new DataTable("Pair Performance")
            {
                Columns =
                {
                    new DataColumn
                    {
                        ColumnName = "Activity Pair",
                        DataType = typeof(string),
                        Caption = "Activity Pair"
                    },
                    new DataColumn
                    {
                        ColumnName = "Activity1",
                        DataType = typeof(string),
                        Caption = "Activity 1"
                    },
                    new DataColumn
                    {
                        ColumnName = "Activity2",
                        DataType = typeof(string),
                        Caption = "Activity 2"
                    },
                    new DataColumn
                    {
                        ColumnName = CountColumnName,
                        DataType = typeof(int),
                        Caption = CountColumnName
                    },
                    new DataColumn
                    {
                        ColumnName = CaseCountColumnName,
                        DataType = typeof(int),
                        Caption = "Case Count"
                    },
                    new DataColumn
                    {
                        ColumnName = CasePercentColumnName,
                        DataType = typeof(double),
                        Caption = "Case Percent"
                    },
                    new DataColumn
                    {
                        ColumnName = MaxColumnName,
                        DataType = typeof(TimeSpan),
                        Caption = "Maximum Duration"
                    },
                    new DataColumn
                    {
                        ColumnName = MeanColumnName,
                        DataType = typeof(TimeSpan),
                        Caption = MeanColumnName
                    },
                    new DataColumn
                    {
                        ColumnName = MedianColumnName,
                        DataType = typeof(TimeSpan),
                        Caption = MedianColumnName
                    },
                    new DataColumn
                    {
                        ColumnName = StdevColumnName,
                        DataType = typeof(TimeSpan),
                        Caption = StdevColumnName
                    },
                    new DataColumn
                    {
                        ColumnName = SumColumnName,
                        DataType = typeof(TimeSpan),
                        Caption = "Total Duration"
                    },
                    new DataColumn
                    {
                        ColumnName = MADColumnName,
                        DataType = typeof(TimeSpan),
                        Caption = "Median Absolute Deviation"
                    }
                }
            };
            // The CaseView column is marked Hidden through ExtendedProperties; it holds the pair's
            // case view for drill-down rather than a value to display.
            var caseViewColumn = new DataColumn
            {
                ColumnName = "CaseView",
                DataType = typeof(object),
                Caption = "CaseView"
            };
            caseViewColumn.ExtendedProperties.Add("Hidden", true);
            answer.Columns.Add(caseViewColumn);
            return answer;
        }
    }
}
