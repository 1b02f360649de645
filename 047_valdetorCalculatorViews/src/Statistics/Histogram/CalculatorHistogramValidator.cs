using FluentValidation;
using valdetor.Engine.FilterAndCalculator.Calculators.Statistics;
using valdetor.Engine.SuperMath;

namespace valdetor.CalculatorViews.Statistics.Histogram
{
    /// <summary>
    /// Rules checked before saving a histogram calculator.
    /// </summary>
    public class CalculatorHistogramValidator : AbstractValidator<CalculatorHistogram>
    {
        public CalculatorHistogramValidator()
        {
            RuleFor(c => c.ColumnName).NotEmpty();
            // The value attribute is required only where the function reads values; the calculator
            // counts cases or events, or takes no function, without one.
            RuleFor(f => f.ValueColumnName).Cascade(CascadeMode.Stop).NotNull().NotEmpty().When(f => f.Function is not (EnumAggregateFunction.None or EnumAggregateFunction.Count or EnumAggregateFunction.CaseCount or EnumAggregateFunction.EventCount));
            // Equal minimum and maximum pass, despite the message saying greater; checked only in
            // Manual mode.
            RuleFor(c => c.MaxValue).GreaterThanOrEqualTo(c => c.MinValue).WithMessage("Max Value must be greater than Min Value").When(c => c.CalculationMode == CalculationModeEnum.Manual);
        }
    }
}
