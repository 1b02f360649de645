/*
 * Checks a variant-frequency filter's bounds as fractions from 0 to 1 inclusive, reported to users
 * as percents, with the minimum not above the maximum.
 */
using FluentValidation;
using Filter = valdetor.Engine.FilterAndCalculator.Filter.Variant.FilterVariantFrequency;

namespace valdetor.FilterViews.Variant.VariantFrequency
{
	internal class FilterVariantFrequencyValidator : AbstractValidator<Filter>
	{
		public FilterVariantFrequencyValidator()
		{
            RuleFor(f => f.MinimumPercent)
                .InclusiveBetween(0, 1)
                .WithMessage("Minimum Percent should be between 0 to 100")
                .Must((f, value) => value <= f.MaximumPercent)
                .WithMessage("Minimum Percent should be less than or equal to Maximum Percent");
            RuleFor(f => f.MaximumPercent)
                .InclusiveBetween(0, 1)
                .WithMessage("Maximum Percent should be between 0 to 100");
        }
	}
}
