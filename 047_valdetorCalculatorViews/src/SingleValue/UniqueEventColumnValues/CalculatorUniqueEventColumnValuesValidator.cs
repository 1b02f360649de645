/*
 * Declares the one rule for the unique-event-column-values calculator: its event column name must
 * not be null, empty or whitespace.
 */
using FluentValidation;

using valdetor.Engine.FilterAndCalculator.Calculators.SingleValue;

namespace valdetor.CalculatorViews.SingleValue.UniqueEventColumnValues
{
	public class CalculatorUniqueEventColumnValuesValidator : AbstractValidator<CalculatorUniqueEventColumnValues>
	{		
		public CalculatorUniqueEventColumnValuesValidator()
		{
			RuleFor(c => c.EventColumnName).NotEmpty();
		}
	}
}
