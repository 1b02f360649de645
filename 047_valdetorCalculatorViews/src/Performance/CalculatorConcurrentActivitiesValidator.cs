/*
 * Requires MinCasePercentThreshold to lie between 0.0 and 1.0 inclusive, with an error message
 * phrased in percent to match the editor's display.
 */
namespace valdetor.CalculatorViews.Performance
{
using FluentValidation;
using valdetor.Engine.FilterAndCalculator.Calculator.Performance;

internal class CalculatorConcurrentActivitiesValidator : AbstractValidator<CalculatorConcurrentActivities>
    {
        public CalculatorConcurrentActivitiesValidator()
        {
            RuleFor(c => c.MinCasePercentThreshold).Cascade(CascadeMode.Stop).NotNull()
                .InclusiveBetween(0.0, 1.0).WithMessage("Case Percent Threshold must be between 0 and 100%");
        }
    }
}
