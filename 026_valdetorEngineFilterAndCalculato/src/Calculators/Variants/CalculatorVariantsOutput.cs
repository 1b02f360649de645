using System;
using System.Data;
using valdetor.Engine.FilterAndCalculator.Calculator;

namespace valdetor.Engine.FilterAndCalculator.Calculators.Variants;

/// <summary>
/// Result of the variant frequency calculator. The table holds one row per variant, and Variants
/// holds the same entries in the same descending-count order.
/// </summary>
public class CalculatorVariantsOutput : CalculatorOutputBase
{
    public VariantInfo[] Variants { get; set; }
    /// <summary>
    /// Constructor that sets other properties and output objects.
    /// </summary>
    public CalculatorVariantsOutput(String operatorName, DataTable table) : base(operatorName, null, table)
    {
    }

    public CalculatorVariantsOutput()
    {
    }
}
