/*
 * Validates a top-variants filter: the mode must be set, and outside count mode the threshold must
 * be a fraction from 0 to 1.
 */
using FluentValidation;
using valdetor.Engine.FilterAndCalculator.Filter.Variant;

namespace valdetor.FilterViews.Variant.TopVariants
{
    internal class FilterTopVariantsValidator : AbstractValidator<FilterTopVariants>
    {
        public FilterTopVariantsValidator()
        {
            RuleFor(f => f.FilterMode).NotEmpty();
            // Percent modes store the entry divided by 100, so 45 becomes 0.45 and passes, while
            // 1.2 fails; count thresholds skip this check.
            RuleFor(f => f.ThresholdValue).InclusiveBetween(0, 1).When(f => f.FilterMode != FilterTopVariantsModeEnum.VariantCount);
        }
    }
}
