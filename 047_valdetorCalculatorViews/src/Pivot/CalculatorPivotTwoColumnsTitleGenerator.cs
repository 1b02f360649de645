/*
 * Builds a one-line title for a two-column pivot calculator by joining the column names that are
 * set with the aggregate function's display name. For example, columns "A" and "B" with no value
 * column give "Breakdown by A and B - " followed by the function's display name.
 */
using valdetor.BlockViews;
using valdetor.Engine.FilterAndCalculator.Calculators.Pivot;
using valdetor.Shared.Extensions;
using System.Linq;
using System.Text;

namespace valdetor.CalculatorViews.Pivot
{
    public class CalculatorPivotTwoColumnsTitleGenerator : ITitleGenerator
    {
        private readonly CalculatorPivotTwoColumns Calculator;

        public CalculatorPivotTwoColumnsTitleGenerator(CalculatorPivotTwoColumns calculator)
        {
            Calculator = calculator;
        }

        public string GenerateTitle()
        {
            // A missing calculator yields a null title, not an empty string.
            if (Calculator == null)
            {
                return null;
            }
            var stringBuilder = new StringBuilder();
            stringBuilder.Append("Breakdown by");
            if (Calculator.ColumnName1 != null)
            {
                stringBuilder.Append($" {Calculator.ColumnName1}");
            }

            if (Calculator.ColumnName2 != null)
            {
                stringBuilder.Append($" and {Calculator.ColumnName2}");
            }
            // The function part is always appended, so a calculator with neither column set still
            // yields "Breakdown by - " plus the display name.
            stringBuilder.Append($" - {Calculator.Function.GetDisplayName()}");
            if (Calculator.ValueColumnName != null)
            {
                stringBuilder.Append($" of {Calculator.ValueColumnName}");
            }
            return stringBuilder.ToString();
        }
    }
}
