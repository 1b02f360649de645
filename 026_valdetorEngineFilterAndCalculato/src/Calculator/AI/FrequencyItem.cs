/*
 * Holds one distinct column value together with how many rows carry it, its share of a total and
 * the case rows behind it, as FrequencyHelper produces them.
 */
#nullable enable
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.FilterAndCalculator.Calculator.AI
{
    public class FrequencyItem
    {
        public FrequencyItem() { }

        public FrequencyItem(object value, int count, double percent)
        {
            Value = value;
            Count = count;
            Percent = percent;
        }

        public object? Value { get; set; }

        public int StringIndex { get; set; }

        public int Count { get; set; }

        public double Percent { get; set; }

        public SuperCaseRow[]? Cases { get; set; }

        public int EventCount { get; internal set; }

        public SuperEventRow[]? Events { get; internal set; }
    }
}
