/*
 * Validation rules for CalculatorCaseStage that reject a null or empty TimeColumnName.
 */
using FluentValidation;
using valdetor.Engine.FilterAndCalculator.Calculator.Performance;

namespace valdetor.CalculatorViews.Performance.CaseStage
{
    public class CalculatorCaseStageValidator : AbstractValidator<CalculatorCaseStage>
    {
        public CalculatorCaseStageValidator()
        {
            RuleFor(f => f.TimeColumnName)
                .NotNull()
                .NotEmpty();
        }
    }
}
