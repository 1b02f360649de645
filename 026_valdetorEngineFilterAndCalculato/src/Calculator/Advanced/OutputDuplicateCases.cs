/*
 * Calculator output that passes its name and an optional table to the base, always with a null
 * middle argument, and adds an optional FilteredRows array.
 */
using System.Data;
using valdetor.Engine.FilterAndCalculator.Calculators;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Advanced
{
    public class OutputDuplicateCases : CalculatorOutputBase
    {
        public OutputDuplicateCases(string? operatorName)
            : base(operatorName, null, null)
        {
        }

        public OutputDuplicateCases(string? operatorName, DataTable? table)
            : base(operatorName, null, table)
        {
        }

        public FilteredRows[]? FilteredRows { get; set; }
    }
}
