/*
 * Plain holder pairing a Year and a SubYear with an untyped Value.
 */
namespace valdetor.Engine.FilterAndCalculator.Calculator.Advanced
{
    public class ValueItem
    {
        public int Year { get; set; }

        public int SubYear { get; set; }

        public object Value { get; set; }
    }
}
