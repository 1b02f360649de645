/*
 * Checks a FilterRemoveActivityIfSimilarTime before saving: both activities must be set and must
 * differ from each other.
 */
using FluentValidation;
using valdetor.Engine.FilterAndCalculator.Filter.Time;

namespace valdetor.FilterViews.Time.RemoveActivityIfSimilarTime
{
    public class FilterRemoveActivityIfSimilarTimeValidator : AbstractValidator<FilterRemoveActivityIfSimilarTime>
    {
        public FilterRemoveActivityIfSimilarTimeValidator()
        {
            RuleFor(x => x.DurationThreshold).Cascade(CascadeMode.Stop).NotNull();
            // Cascade Stop ends each property's chain at its first failure; with both set to A,
            // each property reports one NotEqual message.
            RuleFor(x => x.ActivityToRemove).Cascade(CascadeMode.Stop).NotNull().NotEmpty().NotEqual(c => c.ActivityToCompareTo);
            RuleFor(x => x.ActivityToCompareTo).Cascade(CascadeMode.Stop).NotNull().NotEmpty().NotEqual(c => c.ActivityToRemove); ;

        }
    }
}
