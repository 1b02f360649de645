/*
 * Plain data record for one column value, with counts of cases with and without it and the total.
 */
namespace valdetor.Engine.FilterAndCalculator.Calculator.AI
{
    public class CalculatorDecisionTreeOutputItem
    {
        public string ColumnName { get; set; }
        public string ColumnValue { get; set; }
        public int CasesWithValue { get; set; }
        public int CasesWithoutValue { get; set; }
        public int TotalCaseCount { get; set; }
    }
}
