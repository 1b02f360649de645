/*
 * Fails a case-column frequency setup whose column name is null, empty or whitespace, or whose
 * MaxRows is 0 or negative.
 */
using FluentValidation;
using valdetor.Engine.FilterAndCalculator.Calculators;

namespace valdetor.CalculatorViews.Frequency.CaseFrequencyByCaseColumn
{
    public class CalculatorCaseFrequencyByCaseColumnValidator : AbstractValidator<CalculatorCaseFrequencyByCaseColumn>
    {
        public CalculatorCaseFrequencyByCaseColumnValidator()
        {
            RuleFor(c => c.CaseColumnName).NotEmpty();
            RuleFor(c => c.MaxRows).GreaterThan(0);
        }
    }
}
