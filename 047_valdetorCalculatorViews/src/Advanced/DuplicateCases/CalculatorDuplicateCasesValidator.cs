/*
 * FluentValidation rules for the duplicate-cases calculator. ColumnNames must be non-null and
 * non-empty and hold at least two entries, and checking stops at the first failed rule. MaxRows
 * must be from 1 to 5000.
 */
using FluentValidation;
using valdetor.Engine.FilterAndCalculator.Calculator.Advanced;
using System.Linq;

namespace valdetor.CalculatorViews.Advanced.DuplicateCases
{
	internal class CalculatorDuplicateCasesValidator : AbstractValidator<CalculatorDuplicateCases>
	{
		#region Constructor
		public CalculatorDuplicateCasesValidator()
		{
			RuleFor(r => r.ColumnNames)
				.Cascade(CascadeMode.Stop)
				.NotNull()
				.NotEmpty()
				.Must(r => r.Count() >= 2)
				.WithMessage("Select minimum of 2 columns");

			RuleFor(r => r.MaxRows)
				.Must(r => r > 0 && r <= 5000)
				.WithMessage("MaxRows should be between 0 to 5000");
		}
		#endregion
	}
}
