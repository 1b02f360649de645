/*
 * Sets FluentValidation rules for decision tree calculator settings; each rule reports its own
 * error, and several apply only under stated conditions.
 */
using FluentValidation;

namespace valdetor.CalculatorViews.AI.DecisionTree
{
	/// <summary>
	/// Class CalculatorDecisionTreeValidator.
	/// Validator for CalculatorDecisionTree.
	/// </summary>
	/// <seealso cref="AbstractValidator{T}" />
	public class CalculatorDecisionTreeValidator : AbstractValidator<valdetor.Engine.FilterAndCalculator.Calculator.AI.CalculatorDecisionTree>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="CalculatorDecisionTreeValidator" /> class.
		/// </summary>
		public CalculatorDecisionTreeValidator()
		{
			// Input columns are only required when AutoInput is false; with the Stop cascade, a
			// null list yields only the NotNull error, not NotEmpty as well.
			RuleFor(f => f.InputColumnNames).Cascade(CascadeMode.Stop).NotNull().NotEmpty().When(f => f.AutoInput == false);

			// This check is skipped when the filter list holds entries; a null or empty list needs
			// at least one filter.
			RuleFor(f => f.NumberOfFilters).GreaterThanOrEqualTo(1).When(x => x.FilterList == null || x.FilterList.List.Count < 1);

			// Values are fractions, so 0.25 passes as 25% while 25 fails.
			RuleFor(f => f.MinPercent).InclusiveBetween(0, 1.0).WithMessage("Min Percent should be between 0 - 100%");

			RuleFor(f => f.MinCaseCount).GreaterThanOrEqualTo(0);
			RuleFor(f => f.PercentExplainedThreshold).InclusiveBetween(0, 1.0).WithMessage("Percent Explained Threshold should be between 0 - 100%");
			RuleFor(f => f.CategoryPercentThreshold).InclusiveBetween(0, 1.0).WithMessage("Category Percent Threshold should be between 0 - 100%");
			RuleFor(f => f.MaximumRootCauses).InclusiveBetween(1, 5000);
		}
	}
}
