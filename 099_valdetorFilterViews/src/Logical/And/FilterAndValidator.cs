/*
 * Validator for FilterAnd that declares no rules, so every instance passes.
 */
using FluentValidation;
using valdetor.Engine.FilterAndCalculator.Filter.Logical;

namespace valdetor.FilterViews.Logical.And
{
    internal class FilterAndValidator : AbstractValidator<FilterAnd>
    {
        public FilterAndValidator()
        {
        }
    }
}
