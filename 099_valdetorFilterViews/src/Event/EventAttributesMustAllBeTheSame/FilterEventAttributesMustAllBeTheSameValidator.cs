/*
 * The column name must be non-empty; it is the only setting the editor for this filter collects.
 */
using FluentValidation;
using valdetor.Engine.FilterAndCalculator.Filter;

namespace valdetor.FilterViews.Event.EventAttributesMustAllBeTheSame
{
    public class FilterEventAttributesMustAllBeTheSameValidator : AbstractValidator<FilterEventAttributesMustAllBeTheSame>
    {
        public FilterEventAttributesMustAllBeTheSameValidator()
        {
            RuleFor(f => f.EventColumnName).NotEmpty();
        }
    }
}
