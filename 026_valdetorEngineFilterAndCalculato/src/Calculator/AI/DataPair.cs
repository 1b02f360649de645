/*
 * Plain data holder pairing a column name with a value and a flag for whether a filter uses it.
 */
namespace valdetor.Engine.FilterAndCalculator.Calculator.AI
{
    using valdetor.Engine.FilterAndCalculator.Calculators;
    using Newtonsoft.Json;

    public class DataPair
    {
        public string ColumnName { get; set; }

        public bool IsUsedInFilter { get; set; }

        public object ColumnValue { get; set; }
    }
}
