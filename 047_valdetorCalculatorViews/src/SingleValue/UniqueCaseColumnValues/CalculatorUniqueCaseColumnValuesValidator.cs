/*
 * Declares the one rule for the unique-case-column-values calculator: its case column name must
 * not be null, empty or whitespace.
 */
using FluentValidation;

using valdetor.Engine.FilterAndCalculator.Calculators.SingleValue;

namespace valdetor.CalculatorViews.SingleValue.UniqueCaseColumnValues
{
	public class CalculatorUniqueCaseColumnValuesValidator : AbstractValidator<CalculatorUniqueCaseColumnValues>
	{		
		public CalculatorUniqueCaseColumnValuesValidator()
		{
			RuleFor(c => c.CaseColumnName).NotEmpty();
		}
	}
}
