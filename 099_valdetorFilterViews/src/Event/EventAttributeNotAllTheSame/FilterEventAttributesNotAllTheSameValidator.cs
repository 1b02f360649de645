/*
 * Requires the filter's event column name to be filled; FluentValidation's NotEmpty rejects null,
 * empty and whitespace-only strings.
 */
using FluentValidation;
using valdetor.Engine.FilterAndCalculator.Filter;

namespace valdetor.FilterViews.Event.EventAttributeNotAllTheSame
{
    public class FilterEventAttributesNotAllTheSameValidator : AbstractValidator<FilterEventAttributesNotAllTheSame>
    {
        public FilterEventAttributesNotAllTheSameValidator()
        {
            RuleFor(f => f.EventColumnName).NotEmpty();
        }
    }
}
