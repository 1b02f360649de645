/*
 * FluentValidation rules for the pair performance calculator: the threshold fraction must lie
 * within 0 to 1 inclusive, which the editor presents as 0 to 100.
 */
namespace valdetor.CalculatorViews.Performance
{
    using valdetor.Engine.FilterAndCalculator.Calculator.Performance;
    using FluentValidation;
    using valdetor.Types.Formatters;

    internal class CalculatorPairPerformanceValidator : AbstractValidator<CalculatorPairPerformance>
    {
        public CalculatorPairPerformanceValidator()
        {
            // Stop cascade ends checking at the first failed rule. The message belongs to the
            // range rule, so 1.0 passes and 1.01 fails.
            RuleFor(f => f.CasePercentThreshold)
                .Cascade(CascadeMode.Stop)
                .NotNull()
                .InclusiveBetween(0.0, 1)
                .WithMessage("Case Percent Threshold must be 0 to 100");
        } // CalculatorPairPerformanceValidator()
    } // CalculatorPairPerformanceValidator
}
