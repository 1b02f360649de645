/*
 * FluentValidation rules for a rate-over-time calculator: a non-empty date attribute and an
 * attribute filter are always required, and a non-empty value column only when the aggregate
 * function is not Count.
 */
#nullable enable
using FluentValidation;
using valdetor.Engine.FilterAndCalculator.Calculators.Advanced;
using valdetor.Engine.FilterAndCalculator.Filter.Attribute;
using valdetor.Engine.SuperMath;

namespace valdetor.CalculatorViews.Advanced.RateOverTime
{
    public class CalculatorRateOverTimeValidator : AbstractValidator<CalculatorRateOverTime>
    {
        public CalculatorRateOverTimeValidator()
        {
            RuleFor(f => f.DateAttributeName)
                .NotNull().NotEmpty();
            RuleFor(f => f.ValueColumnName)
                .Cascade(CascadeMode.Stop)
                .NotNull().NotEmpty().When(f =>  f.Function != EnumAggregateFunction.Count);
            RuleFor(f => f.AttributeFilter)
                .NotNull();
        }
    }
}
