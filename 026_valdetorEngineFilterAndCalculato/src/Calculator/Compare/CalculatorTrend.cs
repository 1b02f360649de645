using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Helpers;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Linq;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Compare
{
    public class CalculatorTrend : CalculatorBase, ICalculator<CalculatorTrendOutput>
    {
        public TrendTypeEnum TrendType { get; set; } = TrendTypeEnum.SingleValue;

        [JsonIgnore]
        public SuperFilterList FilterList1 { get; set; } = new SuperFilterList();

        [JsonIgnore]
        public SuperFilterList FilterList2 { get; set; } = new SuperFilterList();

        public string FilterListSettings1 { get; set; }

        public string FilterListSettings2 { get; set; }

        public string TrendGroupName1 { get; set; } = "Group 1";

        public string TrendGroupName2 { get; set; } = "Group 2";

        public EnumAggregateFunction Function { get; set; } = EnumAggregateFunction.Count;

        public string ValueColumnName { get; set; }

        public TimeSpanDurationTypeEnum TimespanAggregateDurationType { get; set; } = TimeSpanDurationTypeEnum.TotalHours;

        public EventSelectionType ActivitySelection { get; set; } = EventSelectionType.AllEvents;

        public string ValueActivityName { get; set; }

        public bool IsIncreaseGood { get; set; } = true;

        public string BreakdownAttributeName { get; set; }

        public event CalculateProgressChangedEventHandler ProgressEvent;

        public string ToEnglish(SuperCaseView caseView)
        {
            return null;
        }

        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }

        public CalculatorTrendOutput Calculate(SuperCaseView caseView)
        {
            if (caseView == null)
                throw new System.InvalidOperationException(
                    "CalculatorTrend cannot run: case view is null. Verify that the parent block executed successfully and emitted a populated case view.");

            if (caseView.Log == null)
                throw new System.InvalidOperationException(
                    "CalculatorTrend cannot run: case view has no Log reference. The parent block emitted an incomplete case view - re-run the parent block and verify it produced data.");

            if (FilterList1 == null)
            {
                throw new Exception("FilterList1 is null");
            }
            if (FilterList2 == null)
            {
                throw new Exception("FilterList2 is null");
            }

            // Only Count and CountDistinct can run without a value column. Every other function
            // needs a column name, although a name the log lacks is not rejected here and leaves
            // the value column null.
            if (Function != EnumAggregateFunction.Count && Function != EnumAggregateFunction.CountDistinct && ValueColumnName == null)
            {
                throw new Exception("ValueColumnName is null");
            }

            var trendOutput = new CalculatorTrendOutput();

            if (TrendType == TrendTypeEnum.SingleValue)
            {
                SingleTrendOutput(caseView, trendOutput);
            }
            else
            {
                MultiTrendOutput(caseView, trendOutput);
            }

            // Progress is reported as 100 only after both groups are aggregated. No intermediate
            // progress is raised.
            ProgressEvent?.Invoke(100);

            // Exactly one table is produced. Its shape follows TrendType: four label/value rows
            // for a single value, or one row per category for a breakdown.
            var outputTable = CreateTable(trendOutput, TrendType);
            trendOutput.Tables = new DataTable[] { outputTable };

            return trendOutput;
        }

        private void SingleTrendOutput(SuperCaseView caseView, CalculatorTrendOutput trendOutput)
        {
            SuperColumn valueColumn = null;
            // A configured name that the log does not contain leaves valueColumn null rather than
            // failing. The aggregation helper then receives no column.
            if (ValueColumnName != null && caseView.Log.HasColumn(ValueColumnName))
            {
                valueColumn = caseView.Log.GetColumn(ValueColumnName);
            }

            // Both filter lists run against the same incoming view, so the two groups are
            // independent and may overlap. For example, group 1 may be a current period and group
            // 2 a previous one.
            var caseView1 = FilterList1.Execute(caseView);
            var caseView2 = FilterList2.Execute(caseView);

            //one Trend value per case view

            AggregationHelper aggregationHelper = new AggregationHelper
            {
                Function = Function,
                ActivitySelection = ActivitySelection,
                ValueActivityName = ValueActivityName,
                ValueColumn = valueColumn,
                TimespanAggregateDurationType = TimespanAggregateDurationType
            };

            // The item is always assigned just above, so the null check that follows always
            // passes.
            trendOutput.SingleTrendItem = new TrendValues();

            if (trendOutput.SingleTrendItem != null)
            {
                trendOutput.SingleTrendItem.AggregateValue1 = aggregationHelper.AggregateData(caseView1.Rows);
                trendOutput.SingleTrendItem.CaseView1 = caseView1;

                trendOutput.SingleTrendItem.AggregateValue2 = aggregationHelper.AggregateData(caseView2.Rows);
                trendOutput.SingleTrendItem.CaseView2 = caseView2;
            }
        }

        private void MultiTrendOutput(SuperCaseView caseView, CalculatorTrendOutput trendOutput)
        {
            SuperColumn valueColumn = null;
            if (ValueColumnName != null && caseView.Log.HasColumn(ValueColumnName))
            {
                valueColumn = caseView.Log.GetColumn(ValueColumnName);
            }

            var caseView1 = FilterList1.Execute(caseView);
            var caseView2 = FilterList2.Execute(caseView);

            AggregationHelper agHelper = new AggregationHelper
            {
                Function = Function,
                ActivitySelection = ActivitySelection,
                ValueActivityName = ValueActivityName,
                ValueColumn = valueColumn,
                TimespanAggregateDurationType = TimespanAggregateDurationType
            };
            //get groups for current period
            var groups1 = caseView1.Rows
                        .Select(c => new { c, breakDownValue = c.GetValue(BreakdownAttributeName) as string })
                        .Where(a => a.breakDownValue != null)
                        .GroupBy(a => a.breakDownValue, a => a.c)
                        .Select(grp => new TrendValues()
                        {
                             Name = grp.Key,
                             CaseView1 = new SuperCaseView(caseView.CaseTable, grp.ToArray()),
                             AggregateValue1 = agHelper.AggregateData(grp.ToList())
                        });
            //get groups for previous period
            var groups2 = caseView2.Rows
                        .Select(c => new { c, breakDownValue = c.GetValue(BreakdownAttributeName) as string })
                        .Where(a => a.breakDownValue != null)
                        .GroupBy(a => a.breakDownValue, a => a.c)
                        .Select(grp => new TrendValues()
                        {
                            Name = grp.Key,
                            CaseView2 = new SuperCaseView(caseView.CaseTable, grp.ToArray()),
                            AggregateValue2 = agHelper.AggregateData(grp.ToList())
                        });

            // Every category seen in either group appears exactly once, so a category present in
            // only one group still gets a row. Union already removes duplicates, so the Distinct
            // call has no further effect.
            var allNames = groups1.Select(x => x.Name)
                        .Union(groups2.Select(x => x.Name))
                        .Distinct()
                        .ToList();

            // Full outer join built from two left joins keyed on the category name. A side with no
            // cases for that category gets an aggregate of 0 and a null case view. For example, a
            // category with 5 cases in group 1 and none in group 2 yields AggregateValue1 = 5 and
            // AggregateValue2 = 0.
            var joined = allNames.GroupJoin(
              groups1,
              name => name,
              v1 => v1.Name,
              (name, v1Group) => new
              {
                  name, v1Group
              }
            ).SelectMany(
              a => a.v1Group.DefaultIfEmpty(),
              (a, v1Left) => new
              {
                  nameGroup = a, v1Left
              }
            ).GroupJoin(
              groups2,
              a => a.nameGroup.name,
              v2 => v2.Name,
              (a, v2Group) => new
              {
                  left = a, v2Group
              }
            ).SelectMany(
              a => a.v2Group.DefaultIfEmpty(),
              (a, v2Left) => new TrendValues()
              {
                  Name = a.left.nameGroup.name,
                  AggregateValue1 = a.left.v1Left == null ? 0 : a.left.v1Left.AggregateValue1,
                  CaseView1 = a.left.v1Left?.CaseView1,
                  AggregateValue2 = v2Left == null ? 0 : v2Left.AggregateValue2,
                  CaseView2 = v2Left?.CaseView2,
              }
            );

            // Items sort by Change so the most favourable movement comes first. When an increase
            // is good, the largest positive change leads; otherwise the largest decrease leads.
            if (IsIncreaseGood)
            {
                trendOutput.MultipleTrendItems = joined.OrderByDescending(p => p.Change).ToList();
            }
            else
            {
                trendOutput.MultipleTrendItems = joined.OrderBy(p => p.Change).ToList();
            }
        }

        private DataTable CreateTable(CalculatorTrendOutput trendOutput, TrendTypeEnum trendType)
        {
            DataTable table = new DataTable("ComparePeriods");

            if (trendType == TrendTypeEnum.SingleValue)
            {
                AddColumn(table, "Name", typeof(string), "Name");
                AddColumn(table, "Value", typeof(double), "Value");

                if (trendOutput.SingleTrendItem != null)
                {
                    var item = trendOutput.SingleTrendItem;
                    AddSingleValueRow(table, TrendGroupName1, item.AggregateValue1);
                    AddSingleValueRow(table, TrendGroupName2, item.AggregateValue2);
                    // Change and PercentChange are computed by TrendValues. Here they are only
                    // copied into rows, in the fixed order group 1, group 2, change, percent
                    // change.
                    AddSingleValueRow(table, "Change", item.Change);
                    AddSingleValueRow(table, "Percent Change", item.PercentChange);
                }
            }
            else
            {
                AddColumn(table, "Name", typeof(string), "Name");
                // The group names double as column names. A DataTable rejects duplicate column
                // names, so the two group names must differ from each other and from "Name",
                // "Change" and "Percent Change".
                AddColumn(table, TrendGroupName1, typeof(double), TrendGroupName1);
                AddColumn(table, TrendGroupName2, typeof(double), TrendGroupName2);
                AddColumn(table, "Change", typeof(double), "Change");
                AddColumn(table, "Percent Change", typeof(double), "Percent Change");

                if (trendOutput.MultipleTrendItems != null)
                {
                    foreach (var item in trendOutput.MultipleTrendItems)
                    {
                        AddMultiValueRow(table, item);
                    }
                }
            }

            return table;
        }

        private void AddMultiValueRow(DataTable table, TrendValues item)
        {
            if (item != null)
            {
                AddMultiValueRow(table, item.Name, item.AggregateValue1, item.AggregateValue2, item.Change, item.PercentChange);
            }
        }

        private void AddMultiValueRow(DataTable table, string name, double value1, double value2, double change, double percentChange)
        {
            var row = table.NewRow();
            // A null name leaves the Name cell as DBNull instead of a string. The numeric cells
            // are written by position, so they must match the column order added in CreateTable.
            if (name != null)
            {
                row[0] = name;
            }
            row[1] = value1;
            row[2] = value2;
            row[3] = change;
            row[4] = percentChange;
            table.Rows.Add(row);
        }

        private static void AddSingleValueRow(DataTable table, string name, double value)
        {
            var row = table.NewRow();
            row[0] = name;
            row[1] = value;
            table.Rows.Add(row);
        }

        private static void AddColumn(DataTable dataTable, string columnName, Type type, string displayName)
        {
            dataTable.Columns.Add(columnName, type).Caption = displayName;
        }

        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            return new CalculatorResult(true);
        }


        /// <summary>
        /// Only visible numeric or duration columns qualify as value columns. This list must stay
        /// in step with GetValidValueSuperColumns, which applies the same filter but returns the
        /// columns themselves.
        /// </summary>
        public static string[] GetValidValueColumns(SuperCaseView caseView)
        {
            return caseView.Log.GetAllColumns().Where(column =>
                (column.DataType == TypeEnum.Decimal ||
                 column.DataType == TypeEnum.Integer ||
                 column.DataType == TypeEnum.Duration ||
                 column.DataType == TypeEnum.TruncatedDuration ||
                 column.DataType == TypeEnum.Currency)
                && column.Hidden == false)
                .Select(column => column.ColumnName).ToArray();
        }

        public static SuperColumn[] GetValidValueSuperColumns(SuperCaseView caseView)
        {
            return caseView.Log.GetAllColumns().Where(column =>
                (column.DataType == TypeEnum.Decimal ||
                 column.DataType == TypeEnum.Integer ||
                 column.DataType == TypeEnum.Duration ||
                 column.DataType == TypeEnum.TruncatedDuration ||
                 column.DataType == TypeEnum.Currency)
                && column.Hidden == false).ToArray();
        }

        /// <summary>
        /// Breakdown candidates are visible string case attributes, excluding the case id column.
        /// The id column is left out because it would give one category per case.
        /// </summary>
        public static string[] GetValidBreakdownAttributeNames(SuperCaseView caseView)
        {
            return caseView.CaseTable.ColumnList.Where(column => column.DataType == TypeEnum.String &&
                column.Hidden == false && column.ColumnName != caseView.CaseTable.CaseIdColumnName).Select(column => column.ColumnName).ToArray();
        }

        public static SuperColumn[] GetValidBreakdownAttributeSuperColumns(SuperCaseView caseView)
        {
            return caseView.CaseTable.ColumnList.Where(column => column.DataType == TypeEnum.String &&
                column.Hidden == false && column.ColumnName != caseView.CaseTable.CaseIdColumnName).ToArray();
        }

        public void LoadSettingsFromText(string text)
        {
            // FilterList1 and FilterList2 are marked JsonIgnore, so the filters travel as the
            // nested strings FilterListSettings1 and FilterListSettings2. A null nested string
            // leaves the current filter list untouched.
            CalculatorTrend settings = JsonConvert.DeserializeObject<CalculatorTrend>(text);

            if (settings != null)
            {
                if (settings.FilterListSettings1 != null)
                {
                    FilterList1.LoadSettingsFromText(settings.FilterListSettings1);
                }
                if (settings.FilterListSettings2 != null)
                {
                    FilterList2.LoadSettingsFromText(settings.FilterListSettings2);
                }
                // These fields are copied even when absent from the text. An absent field takes
                // the deserialized instance's default, for example Count, "Group 1" or
                // IsIncreaseGood = true, and overwrites the current value.
                Function = settings.Function;
                ValueColumnName = settings.ValueColumnName;
                TimespanAggregateDurationType = settings.TimespanAggregateDurationType;

                ValueActivityName = settings.ValueActivityName;
                ActivitySelection = settings.ActivitySelection;
                IsIncreaseGood = settings.IsIncreaseGood;
                TrendGroupName1 = settings.TrendGroupName1;
                TrendGroupName2 = settings.TrendGroupName2;
                TrendType = settings.TrendType;
                BreakdownAttributeName = settings.BreakdownAttributeName;
            }
        }

        public string SaveSettingsToString()
        {
            // The filter strings must be refreshed before serializing. Otherwise the JSON would
            // carry stale or null filter settings, because the filter lists themselves are never
            // serialized.
            FilterListSettings1 = FilterList1.SaveSettingsToString();
            FilterListSettings2 = FilterList2.SaveSettingsToString();
            return ValdetorJson.SerializeObject(this);
        }
    }
}
