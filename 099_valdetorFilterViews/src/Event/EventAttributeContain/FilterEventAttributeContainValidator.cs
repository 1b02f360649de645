/*
 * FluentValidation rules for the filter: the column name and search text must be non-empty, and
 * their messages use the labels "Activity" and "Search Text". KeepSelected must not be null.
 */
using FluentValidation;
using valdetor.Engine.FilterAndCalculator.Filter.Event;

namespace valdetor.FilterViews.Event.EventAttributeContain
{
    public class FilterEventAttributeContainValidator : AbstractValidator<FilterEventAttributeContain>
    {
        public FilterEventAttributeContainValidator()
        {
            this.RuleFor(f => f.EventColumnName).NotEmpty().WithName("Activity");
            this.RuleFor(f => f.SearchForText).NotEmpty().WithName("Search Text");
            this.RuleFor(f => f.KeepSelected).NotNull();
        }
    }
}
