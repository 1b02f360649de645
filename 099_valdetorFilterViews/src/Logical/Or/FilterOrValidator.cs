/*
 * Validator for FilterOr that declares no rules, so every instance passes.
 */
using FluentValidation;
using valdetor.Engine.FilterAndCalculator.Filter.Logical;

namespace valdetor.FilterViews.Logical.Or
{
    internal class FilterOrValidator : AbstractValidator<FilterOr>
    {
        public FilterOrValidator()
        {
        }
    }
}
