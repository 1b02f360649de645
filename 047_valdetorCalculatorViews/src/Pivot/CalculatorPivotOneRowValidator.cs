/*
 * Rejects a one-row pivot calculator whose CategoryColumnNames is null or empty, through a single
 * FluentValidation rule set up in the constructor.
 */
using FluentValidation;
using valdetor.Engine.FilterAndCalculator.Calculator.PivotOneRow;

namespace valdetor.CalculatorViews.Pivot
{
    public class CalculatorPivotOneRowValidator : AbstractValidator<CalculatorPivotOneRow>
    {
        public CalculatorPivotOneRowValidator() {
            RuleFor(c => c.CategoryColumnNames).NotEmpty();
        }

    }
}
