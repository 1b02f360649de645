/*
 * Checks a FilterRanges whose percentages are fractions: both must lie between 0 and 1 inclusive,
 * and upper must be strictly above lower.
 */
using FluentValidation;
using valdetor.Engine.FilterAndCalculator.Filter.Advanced;

namespace valdetor.FilterViews.Advanced.Ranges
{
    internal class FilterRangesValidator : AbstractValidator<FilterRanges>
    {
        public FilterRangesValidator()
        {
            this.RuleFor(f => f.LowerRangePercent).GreaterThanOrEqualTo(0).LessThanOrEqualTo(1);
            this.RuleFor(f => f.UpperRangePercent).GreaterThanOrEqualTo(0).LessThanOrEqualTo(1);
            // Equal bounds fail, so lower 0.3 with upper 0.3 is rejected with this message.
            this.RuleFor(f => f.UpperRangePercent).GreaterThan(f => f.LowerRangePercent).WithMessage("Upper Range Percent must be greater than Lower Range Percent");
            this.RuleFor(f => f.ERangeType).NotNull();
        }
    }
}
