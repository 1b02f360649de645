/*
 * Checks the calculator before it is accepted. The group-by attribute name must not be null, empty
 * or whitespace, and the day threshold must be non-null.
 */
using FluentValidation;
using valdetor.Engine.FilterAndCalculator.Calculators.Durations;

namespace valdetor.CalculatorViews.Durations.CaseDurationAboveThresholdGroupByAttribute
{
    public class CalculatorCaseDurationAboveThresholdGroupByAttributeValidator : AbstractValidator<CalculatorCaseDurationAboveThresholdGroupByAttribute>
    {
        public CalculatorCaseDurationAboveThresholdGroupByAttributeValidator()
        {
            RuleFor(c => c.GroupByAttributeName).NotEmpty();
            RuleFor(c => c.DurationThresholdInDays).NotNull();
        }
    }
}
