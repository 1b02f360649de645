/*
 * Requires both small-ends factors to be strictly between 0 and 1, so 0 or 1 fails while 0.1
 * passes.
 */
using FluentValidation;
using valdetor.Engine.FilterAndCalculator.Filter.Advanced;

namespace valdetor.FilterViews.Advanced.SmallEnds
{
    internal class FilterSmallEndsValidator : AbstractValidator<FilterSmallEnds>
    {
        public FilterSmallEndsValidator()
        {
            this.RuleFor(f => f.StartFactor).GreaterThan(0).LessThan(1);
            this.RuleFor(f => f.EndFactor).GreaterThan(0).LessThan(1);
        }
    }
}
