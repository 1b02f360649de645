/*
 * Checks the settings of a value-over-time calculator before it is used.
 */
using FluentValidation;
using valdetor.Engine.FilterAndCalculator.Calculator.Advanced;
using valdetor.Engine.SuperMath;

namespace valdetor.CalculatorViews.Advanced.ValueOverTime
{
    public class CalculatorValueOverTimeValidator : AbstractValidator<CalculatorValueOverTime>
    {
        public CalculatorValueOverTimeValidator()
        {
            RuleFor(f => f.DateAttributeName).NotNull().NotEmpty();
            // Both bounds are allowed, so 0 and 1000 pass and 1001 fails.
            RuleFor(f => f.MaxTimePeriods).InclusiveBetween(0, 1000);
            // A value column is required only when an aggregate function is chosen. With None it
            // may be left empty.
            RuleFor(f => f.ValueColumnName).NotNull().NotEmpty().When(f => f.Function != EnumAggregateFunction.None);
        }
    }
}
