/*
 * Checks a FilterDate with FluentValidation: an Activity filter needs a non-empty ActivityName, an
 * Attribute filter needs a non-empty AttributeName, and at least one date selection must be set.
 */
using FluentValidation;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Date;

namespace valdetor.Studio.Blazor.FilterAndCalculatorComponents.FilterPeriod;

public class FilterDateValidator : AbstractValidator<FilterDate>
{
	public FilterDateValidator()
	{
		RuleFor(f => f.ActivityName)
			.NotNull()
			.NotEmpty()
			.When(f => f.FilterType == ETimeFilterType.Activity)
			.WithMessage("'Activity Value' must not be empty.");
		RuleFor(f => f.AttributeName)
			.NotNull()
			.NotEmpty()
			.When(f => f.FilterType == ETimeFilterType.Attribute)
			.WithMessage("'Attribute Value' must not be empty.");
		// With the next rule, this fails only when both selections are null; either one alone
		// passes.
		RuleFor(f => f.StartDateSelection)
			.NotNull()
			.When(f => f.EndDateSelection == null);
		RuleFor(f => f.EndDateSelection)
			.NotNull()
			.When(f => f.StartDateSelection == null);
	}
}
