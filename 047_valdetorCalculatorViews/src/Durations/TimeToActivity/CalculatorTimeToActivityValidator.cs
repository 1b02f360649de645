/*
 * Requires a non-empty column name, a non-empty end activity value and a non-null selection type
 * before the editor accepts the settings.
 */
using FluentValidation;
using valdetor.Engine.FilterAndCalculator.Calculators.Durations;

namespace valdetor.CalculatorViews.Durations.TimeToActivity
{
    public class CalculatorTimeToActivityValidator : AbstractValidator<CalculatorTimeToActivity>
    {
        public CalculatorTimeToActivityValidator()
        {
            RuleFor(c => c.ColumnName).NotEmpty();
            RuleFor(c => c.EventValue).NotEmpty();
            RuleFor(c => c.SelectionType).NotNull();
        }
    }
}
