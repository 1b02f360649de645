/*
 * Carries the concurrent activity pairs found by the calculator and turns them into chat text.
 * GenerateChatText builds a four-column table from ConcurrentPairs, fills it in sorted order and
 * hands it to LlmDataTableHelper to produce JSON. An empty or null list yields a fixed sentence,
 * and any exception is logged and replaced by a fixed error sentence.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Helpers.LLM;
using valdetor.SuperLogging;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Performance
{
    public class ConcurrentActivitiesOutput : CalculatorOutputBase
    {
        /// <summary>
        /// Each tuple holds, in order, the two activity names, the concurrency count, the case
        /// count and the case percent as a fraction of all cases (0.25 for 25%); FillTable reads
        /// them by Item1 to Item5, so the order matters.
        /// </summary>
        public List<ValueTuple<string, string, int, int, double>> ConcurrentPairs { get; set; } = new List<ValueTuple<string, string, int, int, double>>();

        /// <summary>
        /// Stored as a fraction, so 0.05 means five percent of cases.
        /// </summary>
        public double CasePercentThreshold { get; set; } = 0.05; // Default 5%

        public override string GenerateChatText()
        {
            try
            {
                if (ConcurrentPairs == null || ConcurrentPairs.Count == 0)
                {
                    return "No concurrent activities found in the dataset.";
                }

                var dataTable = CreateTable();
                FillTable(dataTable);

                return LlmDataTableHelper.CreateJsonFromTable(dataTable);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error generating chat text for concurrent activities");
                return "Error generating concurrent activities summary.";
            }
        }

        private DataTable CreateTable()
        {
            return new DataTable("Concurrent Activities")
            {
                Columns =
            {
                new DataColumn() { ColumnName = "Activity Pair", DataType = typeof(string), Caption = "Activity Pair" },
                new DataColumn() { ColumnName = "Concurrency Count", DataType = typeof(int), Caption = "Concurrency Count" },
                new DataColumn() { ColumnName = "Case Count", DataType = typeof(int), Caption = "Case Count" },
                new DataColumn() { ColumnName = "Case Percent", DataType = typeof(double), Caption = "Case Percent" }
            }
            };
        }

        private void FillTable(DataTable table)
        {
            if (ConcurrentPairs == null)
                return;

            // Sorting here makes the output independent of list order: pairs with case counts 3
            // and 7 come out as 7 then 3, and equal case counts are ordered by concurrency count,
            // highest first.
            foreach (var pair in ConcurrentPairs.OrderByDescending(x => x.Item4).ThenByDescending(x => x.Item3))
            {
                var row = table.NewRow();
                // A null activity name is shown as "(unknown)" instead of an empty side of the
                // pair.
                row["Activity Pair"] = $"{pair.Item1 ?? "(unknown)"} <-> {pair.Item2 ?? "(unknown)"}";
                row["Concurrency Count"] = pair.Item3;
                row["Case Count"] = pair.Item4;
                row["Case Percent"] = pair.Item5;
                table.Rows.Add(row);
            }
        }
    }
}
