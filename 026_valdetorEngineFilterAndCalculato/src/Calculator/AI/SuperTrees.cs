/*
 * Ranks column values by how strongly they go with an outcome, comparing a full case view with a
 * second view whose rows count as the outcome cases. Run builds frequency items for every input
 * column in both views. For each column it pairs the two views' items by value and turns the
 * counts into SingleStats. It returns all stats ordered by risk ratio, highest first, and raises
 * ProgressEvent with a rounded percent after each column. CreateTable and FillTable copy the stats
 * into a DataTable whose column names match those AddRowToTable writes. InputColumnNames must be
 * set before Run.
 */
#pragma warning disable CS0472
#nullable enable
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using valdetor.SuperLogging;

namespace valdetor.Engine.FilterAndCalculator.Calculator.AI
{
    public class SuperTrees
    {
        public string[]? InputColumnNames { get; set; }

        /// <summary>
        /// Passed to every FrequencyHelper. Each view applies the minimum against its own total, so
        /// a value can survive in the full view yet be dropped from the filtered one, which then
        /// reads as zero outcome cases.
        /// </summary>
        public double MinCasePercent { get; set; } = 0.001;

        public double MinCaseCount { get; set; }

        /// <summary>
        /// How much likelihood of outcome needs to increase for feature to be used.
        /// Otherwise, the feature is of little value and can be found also without ML.
        /// </summary>
        public double LikelihoodIncreaseThreshold { get; set; } = 1.01;

        /// <summary>
        /// How much outcome must be explained by the feature to be useful.
        /// </summary>
        public double PercentExplainedThreshold { get; set; } = 0.01;

        public string? OutcomeName { get; set; }

        public event CalculateProgressChangedEventHandler? ProgressEvent;

        /// <summary>
        /// The filtered view's row count is taken as the total number of outcome cases, and the
        /// filtered view's columns are looked up by the same names as the full view's.
        /// </summary>
        public IOrderedEnumerable<SingleStats> Run(
            SuperCaseView caseView,
            SuperCaseView filteredCaseView)
        {
            var speedLogger = new SpeedLogger("CalculatorDecisionTree");

            if (InputColumnNames == null) throw new ArgumentNullException(nameof(InputColumnNames));

            // Pre-build frequency caches once for all columns
            var allDataCache = BuildFrequencyCache(caseView, InputColumnNames);
            // Both caches are built before the loop, so all frequency work for both views finishes
            // before the first progress event is raised.
            var filteredCache = BuildFrequencyCache(filteredCaseView, InputColumnNames);

            var resultsList = new List<SingleStats>();

            var columnCount = 0;
            foreach (var columnName in InputColumnNames)
            {
                var stopwatch = Stopwatch.StartNew();

                // Use cached frequencies instead of computing them inside RunOne
                var results = RunOne(caseView, columnName, filteredCaseView, allDataCache, filteredCache);

                Console.WriteLine ($"RunOne({columnName}) - {stopwatch.ElapsedMilliseconds} ms");
                resultsList.AddRange(results);

                columnCount++;
                // With 3 columns, the first gives 33.33 + 0.5, which truncates to 33; the last
                // column always gives 100.
                var percent = (int)(0.5 + (100.00 * columnCount) / InputColumnNames.Length);
                ProgressEvent?.Invoke(percent);
            }

            Log.Debug(speedLogger.GetLogText("RunOne"));
            // The ordering runs lazily over resultsList and is stable, so equal risk ratios keep
            // their column order.
            return resultsList.OrderByDescending(p => p.RiskRatio);
        }

        /// <summary>
        /// One column is created for each value AddRowToTable writes. CaseView holds the child case
        /// view as a plain object and is flagged Hidden through ExtendedProperties.
        /// </summary>
        public static DataTable CreateTable()
        {
            var table = new DataTable("Main")
            {
                Columns =
                {
                    new DataColumn("Category", typeof(string)),
                    new DataColumn("RiskRatio", typeof(double)),
                    new DataColumn("FractionExplained", typeof(double))
                }
            };

            var column1 = new DataColumn("Likelihood", typeof(double));
            column1.Caption = "Likelihood of outcome for category";
            table.Columns.Add(column1);
            table.Columns.Add(new DataColumn("Priority", typeof(string)));
            table.Columns.Add(new DataColumn("IsUsed", typeof(bool)));
            table.Columns.Add(new DataColumn("Score", typeof(int)));
            table.Columns.Add(new DataColumn("CaseCountCategory", typeof(int)));
            table.Columns.Add(new DataColumn("CaseCountCategoryWithOutcome", typeof(int)));
            table.Columns.Add(new DataColumn("CategoryPercent", typeof(double)));
            table.Columns.Add(new DataColumn("CaseCountWithOutcomeForNonCategory", typeof(int)));
            table.Columns.Add(new DataColumn("CaseCountAllData", typeof(int)));
            table.Columns.Add(new DataColumn("CaseCountAllDataWithOutcome", typeof(int)));
            table.Columns.Add(new DataColumn("CaseCountAllDataWithoutOutcome", typeof(int)));

            var column = new DataColumn
            {
                ColumnName = "CaseView",
                DataType = typeof(object),
                Caption = "CaseView"
            };
            column.ExtendedProperties.Add("Hidden", true);
            table.Columns.Add(column);

            return table;
        }

        /// <summary>
        /// Rows are appended in enumeration order, so the table keeps Run's risk-ratio ordering.
        /// The table needs the column names CreateTable defines.
        /// </summary>
        public static void FillTable(DataTable table, IOrderedEnumerable<SingleStats> orderedStatsList)
        {
            foreach (var singleStats in orderedStatsList) AddRowToTable(table, singleStats);
        }

        private static void AddRowToTable(DataTable table, SingleStats stats)
        {
            var row = table.NewRow();
            row["CaseCountAllData"] = stats.CaseCountAllData;
            row["CaseCountAllDataWithOutcome"] = stats.CaseCountAllDataWithOutcome;
            row["CaseCountAllDataWithoutOutcome"] = stats.CaseCountAllDataWithoutOutcome;
            row["CaseCountCategory"] = stats.CaseCountCategory;
            row["CaseCountCategoryWithOutcome"] = stats.CaseCountCategoryWithOutcome;
            row["Likelihood"] = stats.Likelihood;
            row["CategoryPercent"] = stats.CategoryPercent;
            row["FractionExplained"] = stats.FractionExplained;
            row["Category"] = stats.Category;
            row["CaseCountWithOutcomeForNonCategory"] = stats.CaseCountWithOutcomeForNonCategory;
            row["RiskRatio"] = stats.RiskRatio;
            row["Priority"] = stats.Priority;
            row["IsUsed"] = stats.IsUsed;
            row["CaseView"] = stats.CaseView;
            row["Score"] = stats.Score;
            table.Rows.Add(row);
        }

        /// <summary>
        /// Pre-builds the frequency items of every column once.
        /// </summary>
        private Dictionary<string, FrequencyItem[]> BuildFrequencyCache(SuperCaseView caseView, string[] columnNames)
        {
            // Keyed by column name; a name listed twice is computed again and overwrites its
            // entry, while Run still processes it twice and adds duplicate stats.
            var cache = new Dictionary<string, FrequencyItem[]>();
            foreach (var columnName in columnNames)
            {
                var frequencyHelper = new FrequencyHelper
                {
                    ColumnName = columnName,
                    MinCasePercent = MinCasePercent,
                    MinCaseCount = MinCaseCount
                };
                // Calculate throws for a name missing from the log or for an Int32, Single or
                // TimeSpan column, so one such name aborts the whole Run.
                cache[columnName] = frequencyHelper.Calculate(caseView);
            }
            return cache;
        }

        private List<SingleStats> RunOne(
            SuperCaseView caseView,
            string columnName,
            SuperCaseView filteredCaseView,
            Dictionary<string, FrequencyItem[]> frequencyCache,
            Dictionary<string, FrequencyItem[]> filteredFrequencyCache)
        {
            var column = caseView.Log.GetColumn(columnName);

            // Retrieve cached frequencies instead of computing them
            var allColumnFrequencies = frequencyCache.GetValueOrDefault(columnName, Array.Empty<FrequencyItem>());
            var filteredColumnFrequencies = filteredFrequencyCache.GetValueOrDefault(columnName, Array.Empty<FrequencyItem>());

            ArgumentNullException.ThrowIfNull(column, nameof(column));
            var resultList = new List<SingleStats>();

            // Values dropped by the minimum count in the full view produce no stats at all.
            if (allColumnFrequencies.Length == 0)
                return resultList;

            var allCount = caseView.Rows.Count;
            // The filtered view's row count becomes CaseCountAllDataWithOutcome for every value of
            // this column.
            var allOneCount = filteredCaseView.Rows.Count;

            if (allColumnFrequencies != null)
            {
                foreach (var frequencyItem in allColumnFrequencies)
                {
                    if (frequencyItem != null)
                    {
                        // Query cached filtered frequencies instead of computing
                        var filteredItem = filteredColumnFrequencies
                            .Where(p => (dynamic?)p.Value == (dynamic?)frequencyItem.Value)
                            .FirstOrDefault();

                        // A value absent from the filtered cache gets an outcome count of 0,
                        // giving a likelihood and RiskRatio of 0.
                        var stats = GetStatsFromFrequencyItem(frequencyItem, filteredItem, allOneCount, allCount);

                        if (stats != null)
                        {
                            // The category text is the column name and value joined by a colon and
                            // a space.
                            stats.Category = string.Format("{0}: {1}", columnName, frequencyItem.Value);
                            stats.FilterName = OutcomeName;
                            stats.ColumnName = columnName;
                            stats.ColumnDisplayName = column.DisplayName;
                            stats.ColumnValue = frequencyItem.Value;

                            if (frequencyItem.Cases != null)
                            {
                                // The child view wraps only the cases carrying this value, over
                                // the parent's case table.
                                var childView = new SuperCaseView(caseView.CaseTable, frequencyItem.Cases);
                                stats.CaseView = childView;
                            }
                            resultList.Add(stats);
                        }
                    }
                }
            }

            return resultList;
        }

        /// <summary>
        /// Returns null when the item has no Cases array, and RunOne then skips that value.
        /// </summary>
        private SingleStats? GetStatsFromFrequencyItem(FrequencyItem frequencyItem, FrequencyItem? outcomeItem, int allOneCount, int allCount)
        {
            if (frequencyItem.Cases != null)
            {
                var outcome = outcomeItem != null
                    ? outcomeItem.Count
                    : 0;

                var stats = new SingleStats
                {
                    CaseCountCategoryWithOutcome = outcome,
                    CaseCountCategory = frequencyItem.Count,
                    CaseCountAllDataWithOutcome = allOneCount,
                    CaseCountAllData = allCount
                };

                // Calculate IsUsed based on risk ratio and fraction explained
                stats.IsUsed = (stats.RiskRatio >= LikelihoodIncreaseThreshold && stats.FractionExplained >= PercentExplainedThreshold);

                return stats;
            }
            return null;
        }
    }
}
#pragma warning restore CS0472
