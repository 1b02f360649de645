/*
 * Fails a last-event frequency setup whose event column name is null, empty or whitespace.
 */
using FluentValidation;
using valdetor.Engine.FilterAndCalculator.Calculators.Frequency;

namespace valdetor.CalculatorViews.Frequency.CaseFrequencyByLastEvent
{
    public class CalculatorCaseFrequencyByLastEventValidator : AbstractValidator<CalculatorCaseFrequencyByLastEvent>
    {
        public CalculatorCaseFrequencyByLastEventValidator()
        {
            RuleFor(c => c.EventColumnName).NotEmpty();
        }
    }
}
