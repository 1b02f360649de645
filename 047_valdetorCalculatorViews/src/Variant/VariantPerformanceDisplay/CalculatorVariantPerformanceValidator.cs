/*
 * Defines FluentValidation rules for the variant performance settings, which the editor checks on
 * every load.
 */
using FluentValidation;
using valdetor.Engine.FilterAndCalculator.Calculator.Variants;

namespace valdetor.CalculatorViews.Variant.VariantPerformanceDisplay
{
    public class CalculatorVariantPerformanceValidator : AbstractValidator<CalculatorVariantPerformance>
    {
        public CalculatorVariantPerformanceValidator()
        {
            // Bounds are inclusive, so 1 and 100 pass while 0 or 101 fail.
            RuleFor(c => c.MaxVariants)
                .NotNull()
                .NotEmpty()
                .InclusiveBetween(1, 100);

            RuleFor(c => c.MinCaseCount)
                .NotNull()
                .NotEmpty()
                .GreaterThanOrEqualTo(0);
        }
    }
}
