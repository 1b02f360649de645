/*
 * Turns a list of activity follow pairs into JSON table text. GenerateChatText builds a
 * three-column DataTable and fills it from UsedPairsList with the longest mean duration first. It
 * then passes the table to LlmDataTableHelper. Null pairs and pairs without edges get no row; each
 * other row shows "A -> B", the average duration and its case count.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Helpers.LLM;
using valdetor.Engine.Model.Follows;
using valdetor.Engine.SuperMath;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Performance
{
    public class PairPerformanceOutput : CalculatorOutputBase
    {
        public SuperFollowPair[] FollowPairs { get; set; }

        public List<SuperFollowPair> UsedPairsList { get; set; } = new List<SuperFollowPair>();

        public double CasePercentThreshold { get; set; } = 0.05;

        public override string GenerateChatText()
        {

            var returnTable = CreateTable();

            // A null list throws with the property name; an empty list yields a table with columns
            // and no rows.
            if (UsedPairsList == null)
                throw new ArgumentNullException("UsedPairsList");
            FillTable(UsedPairsList, returnTable);

            return LlmDataTableHelper.CreateJsonFromTable(returnTable);
        }

        /// <summary>
        /// AddRow sets cells by ColumnName, so a renamed column must change there too; captions are
        /// separate labels.
        /// </summary>
        private static DataTable CreateTable()
        {
            var table = new DataTable("Pair Performance")
            {
                Columns =
                {
                    new DataColumn()
                    {
                        ColumnName = "Activity Pair",
                        DataType = typeof(string),
                        Caption = "Activity Pair"
                    },
                    new DataColumn()
                    {
                        ColumnName = "Mean Duration",
                        DataType = typeof(TimeSpan),
                        Caption = "Average Duration"
                    },
                    new DataColumn()
                    {
                        ColumnName = "CaseCount",
                        DataType = typeof(int),
                        Caption = "Case Count"
                    }
                }

            };

            return table;
        }

        private void FillTable(List<SuperFollowPair> folowPairs, DataTable table)
        {
            // OrderByDescending is stable, so pairs with equal averages keep their list order.
            foreach (var pair in folowPairs.OrderByDescending(x => x.GetDurationValue(StatisticsCalculationType.Average)))
            {
                if (pair != null)
                {
                    AddRow(table, pair);
                }
            }
        }


        private void AddRow(DataTable table, SuperFollowPair pair)
        {
            // Pairs with EdgeCount 0 or below are skipped, so the table can have fewer rows than
            // the list.
            if (pair.EdgeCount > 0)
            {
                var caseCount = 0;
                var caseView = pair.GetCaseView();
                // CaseCount stays 0 when the pair has no case view.
                if (caseView != null)
                {
                    caseCount = caseView.Rows.Count;
                }

                var row = table.NewRow();
                var activity1Name = pair.Activity1;
                var activity2Name = pair.Activity2;
                var pairName = activity1Name + " -> " + activity2Name;

                row["Activity Pair"] = pairName;
                row["Mean Duration"] = pair.GetDurationValue(StatisticsCalculationType.Average);
                row["CaseCount"] = caseCount;
                table.Rows.Add(row);
            }
        }
    }
}
