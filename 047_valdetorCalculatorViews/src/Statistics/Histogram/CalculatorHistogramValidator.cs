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
            // The value attribute is required unless the function is Count, where it is not used.
            RuleFor(f => f.ValueColumnName).Cascade(CascadeMode.Stop).NotNull().NotEmpty().When(f => f.Function != EnumAggregateFunction.Count);
            // Equal minimum and maximum pass, despite the message saying greater; checked only in
            // Manual mode.
            RuleFor(c => c.MaxValue).GreaterThanOrEqualTo(c => c.MinValue).WithMessage("Max Value must be greater than Min Value").When(c => c.CalculationMode == CalculationModeEnum.Manual);
        }
    }
}
