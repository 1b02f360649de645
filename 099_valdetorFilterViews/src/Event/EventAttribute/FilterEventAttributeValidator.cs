/*
 * FluentValidation rules for the event-attribute filter: the column name must be non-empty, while
 * an empty-string EventValue (the blank choice) passes NotNull.
 */
using FluentValidation;
using valdetor.Engine.FilterAndCalculator.Filter.Event;

namespace valdetor.FilterViews.Event.EventAttribute
{
    public class FilterEventAttributeValidator : AbstractValidator<FilterEventAttribute>
    {
        public FilterEventAttributeValidator()
        {
            RuleFor(f => f.EventColumnName).NotEmpty();
            RuleFor(f => f.EventValue).NotNull();
            RuleFor(f => f.KeepSelected).NotNull();
        }
    }
}
