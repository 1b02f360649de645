/*
 * Defines the rules ValidateInputSettings applies to the calculator before its settings count as
 * valid.
 */
using FluentValidation;
using valdetor.Engine.FilterAndCalculator.Calculator.Performance;

namespace valdetor.CalculatorViews.Performance.ResourcePerformanceVsConformance
{
    internal class CalculatorResourcePerformanceVsConformanceValidator : AbstractValidator<CalculatorResourcePerformanceVsConformance>
    {
        public CalculatorResourcePerformanceVsConformanceValidator()
        {
            RuleFor(x => x.ResourceColumnName).NotEmpty();
            RuleFor(x => x.PerformanceColumnName).NotEmpty();
            // For an enum property, FluentValidation's NotEmpty rejects the default value (and
            // null, if the property is nullable).
            RuleFor(x => x.PerformanceAggregationMethod).NotEmpty();
            RuleFor(x => x.TimespanAggregateDurationType).NotEmpty();
            // The bounds are inclusive at the top only: 0 fails, 1 and 10000 pass, and 10001
            // fails.
            RuleFor(x => x.MaxGroups).GreaterThan(0).LessThanOrEqualTo(10000);
            RuleFor(x => x.MinimumCaseCount).GreaterThan(0);
        }
    }
}
