/*
 * Fails a first-event frequency setup whose event column name is null, empty or whitespace.
 */
using FluentValidation;
using valdetor.Engine.FilterAndCalculator.Calculators;

namespace valdetor.CalculatorViews.Frequency.CaseFrequencyByFirstEvent
{
    public class CalculatorCaseFrequencyByFirstEventValidator : AbstractValidator<CalculatorCaseFrequencyByFirstEvent>
    {
        public CalculatorCaseFrequencyByFirstEventValidator()
        {
            RuleFor(c => c.EventColumnName).NotEmpty();
        }
    }
}
