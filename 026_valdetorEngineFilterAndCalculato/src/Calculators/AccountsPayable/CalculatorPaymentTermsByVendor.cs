/*
 * Builds a two-level tree of payment terms, each holding its vendors, with values aggregated from
 * a case view by sum, max or row count, then compacts it and flattens it into a two-column table.
 * Calculate either pivots the real rows or, when the view is null, generates random sample data.
 * It then blanks null or empty names, compacts the tree with a 0.01 combine percentage and the
 * MaxNodes limit, converts it to a table and reports 100 percent progress. PivotOnData groups rows
 * by the terms column and then by the vendor column, using the Function setting. CompactTree
 * applies a top-nodes-plus-Other rule recursively at every level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Standards.AccountsPayable;
using valdetor.Types;
using valdetor.SuperLogging;
using valdetor.Engine.SuperMath;
using valdetor.Engine.Types;

namespace valdetor.Engine.FilterAndCalculator.Calculators.AccountsPayable
{
    public class CalculatorPaymentTermsByVendor : CalculatorBase, ICalculator<CalculatorTreeLevelOutput>
    {
        
        /// <summary>
        /// The first level groups by payment terms and the second by vendor. ValueColumnName
        /// supplies the amount used by Sum and Max.
        /// </summary>
        private readonly string ColumnName1 = AccountsPayableStandardAttributes.PaymentTerms.EventName;
        private readonly string ColumnName2 = AccountsPayableStandardAttributes.Vendor.EventName;
        private readonly string ValueColumnName = AccountsPayableStandardAttributes.TotalAmountValue.EventName;
        /// <summary>
        /// Chooses the aggregation used in PivotOnData, with Sum as the default. Any value other
        /// than Count, Sum or Max makes PivotOnData throw NotSupportedException.
        /// </summary>
        public EnumAggregateFunction Function { get; set; } = EnumAggregateFunction.Sum;
        /// <summary>
        /// The upper bound on nodes kept per level during compaction.
        /// </summary>
        public int MaxNodes { get; set; } = 20;

        public string ToEnglish(SuperCaseView caseView)
        {
            return null;
        }

        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }

        public CalculatorTreeLevelOutput Calculate(SuperCaseView caseView)
        {
            var output = new CalculatorTreeLevelOutput();
            // A null view produces 13 payment groups, each with 210 vendors holding random values,
            // instead of real data.
            if (caseView == null)
            {
                output.TreeData = CreateTreeData(13, 210);
            }
            else
            {
                output.TreeData = PivotOnData(caseView);
            }

            // Blank names are set before compaction so that the table conversion does not see null
            // or empty labels.
            output.TreeData.ChangeNullOrEmptyToBlank();

            output.TreeData = output.TreeData.CreateCompactTree(
                0.01,
                MaxNodes);

            var table = output.TreeData.ConvertToDataTableTwoColumns(
                ColumnName1,
                ColumnName2);
            output.Tables = new[] { table };

            // An exception from a progress subscriber is logged and not rethrown, so the computed
            // output is still returned.
            try
            {
                ProgressEvent?.Invoke(100);
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message ?? "");
            }
            return output;
        }

        /// <summary>
        /// Compact Tree to show top only.
        /// </summary>
        /// <param name="treeData"></param>
        /// <param name="combinePercentage"></param>
        /// <param name="maxNodes"></param>
        /// <returns></returns>
        private TreeList CompactTree(
            TreeDataItem[] treeData,
            double combinePercentage,
            int maxNodes)
        {
            // otherValue is the share of the total that the kept nodes must reach. For example, a
            // total of 1000 with combinePercentage 0.01 gives 990, so nodes are taken largest
            // first until their running sum reaches 990 or maxNodes nodes are kept.
            var total = treeData.Sum(p => p.Value);
            var otherValue = (1.0 - combinePercentage) * total;

            var newTreeData = new TreeList();
            TreeDataItem other = new TreeDataItem();
            other.Name = "Other";
            other.Value = 0;

            var runningTotal = 0.0;
            foreach (var node in treeData.OrderByDescending(p => p.Value))
            {
                // Once either limit is reached, each remaining positive node is folded into Other
                // along with its children. Remaining nodes of zero or less are dropped.
                if (newTreeData.List.Count < maxNodes && runningTotal < otherValue)
                {
                    newTreeData.Add(node);
                    runningTotal += node.Value;
                }
                else if (node.Value > 0)
                {
                    other.Value += node.Value;
                    runningTotal += node.Value;
                    if (node.Children != null)
                    {
                        other.AddChildren(node.Children);
                    }
                }
            }

            // Other is appended only when it gathered a positive value, and its accumulated
            // children are merged first.
            if (other.Value > 0)
            {
                if (other.Children != null)
                {
                    other.CombineChildren();
                }

                newTreeData.Add(other);
            }

            // The same rules are applied recursively to the children of every kept node, including
            // Other.
            foreach (var node in newTreeData.List)
            {
                if (node.Children != null)
                {
                    node.Children = CompactTree(node.Children, combinePercentage, maxNodes).ToArray();
                }
            }

            return newTreeData;
        }

        private TreeList PivotOnData(SuperCaseView caseView)
        {
            IEnumerable<TreeDataItem> treeData;
            switch (Function)
            {
                // Count keeps every row whose payment terms value is not null and counts rows per
                // term and per vendor within that term. The amount column is not consulted.
                case EnumAggregateFunction.Count:
                    treeData = caseView.Rows
                        .Where(c => c.GetValue(ColumnName1) != null)
                        .GroupBy((c) => c.GetValue(ColumnName1))
                        .Select(mainGroup => new TreeDataItem
                        {
                            Name = mainGroup.Key,
                            Value = mainGroup.Count(),
                            Children = mainGroup.GroupBy(mg => mg.GetValue(ColumnName2))
                                .Select(subGroup => new TreeDataItem
                                {
                                    Name = subGroup.Key,
                                    Value = subGroup.Count()
                                })
                                .ToArray()
                        });
                    break;

                // Sum and Max skip rows that have missing terms or a missing or non-positive
                // amount. As a result, a term whose amounts are all zero or negative does not
                // appear at all.
                case EnumAggregateFunction.Sum:
                    treeData = caseView.Rows
                        .Where(c => c.GetValue(ColumnName1) != null && c.GetValue(ValueColumnName) != null && (double) c.GetValue(ValueColumnName) > 0)
                        .GroupBy((c) => c.GetValue(ColumnName1))
                        .Select(mainGroup => new TreeDataItem
                        {
                            Name = mainGroup.Key,
                            Value = mainGroup.Sum(p => (double) p.GetValue(ValueColumnName)),
                            Children = mainGroup.GroupBy(mg => mg.GetValue(ColumnName2))
                                .Select(subGroup => new TreeDataItem
                                {
                                    Name = subGroup.Key,
                                    Value = subGroup.Sum(p => (double) p.GetValue(ValueColumnName))
                                })
                                .ToArray()
                        });
                    break;

                case EnumAggregateFunction.Max:
                    treeData = caseView.Rows
                        .Where(c => c.GetValue(ColumnName1) != null && c.GetValue(ValueColumnName) != null && (double) c.GetValue(ValueColumnName) > 0)
                        .GroupBy((c) => c.GetValue(ColumnName1))
                        .Select(mainGroup => new TreeDataItem
                        {
                            Name = mainGroup.Key,
                            Value = mainGroup.Max(p => (double) p.GetValue(ValueColumnName)),
                            Children = mainGroup.GroupBy(mg => mg.GetValue(ColumnName2))
                                .Select(subGroup => new TreeDataItem
                                {
                                    Name = subGroup.Key,
                                    Value = subGroup.Max(p => (double) p.GetValue(ValueColumnName))
                                })
                                .ToArray()
                        });
                    break;

                default:
                    throw new NotSupportedException($"Aggregate function {Function} is not supported.");
            }

            // ToArray runs the deferred LINQ query here, so the grouping is evaluated once.
            var treeDataItems = new TreeList(treeData.ToArray());
            return treeDataItems;
        }

        private static TreeList CreateTreeData(int payments, int vendors)
        {
            var treeList = new TreeList();
            var r = new Random();
            for (var p = 0; p < payments; p++)
            {
                var pay = new TreeDataItem { Name = $"Pay_{p + 1:0}" };
                treeList.Add(pay);
                var childList = new List<TreeDataItem>();
                for (var v = 0; v < vendors; v++)
                {
                    // Payment and vendor names are numbered from 1, and each vendor value is
                    // random in the range 0 up to 100.
                    childList.Add(new TreeDataItem { Name = $"Vendor_{v + 1:0}", Value = 100.0 * r.NextDouble() });
                }

                pay.Children = childList.ToArray();
            }

            return treeList;
        }

        public event CalculateProgressChangedEventHandler ProgressEvent;

        /// <summary>
        /// Every case view is accepted, including null, which Calculate handles with sample data.
        /// </summary>
        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            return new CalculatorResult(true);
        }

        public void LoadSettingsFromText(string text) { }

        /// <summary>
        /// Serializes the calculator instance itself with ValdetorJson.
        /// </summary>
        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
