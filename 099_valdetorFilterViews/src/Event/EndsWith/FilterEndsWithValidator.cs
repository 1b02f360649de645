/*
 * Uses FluentValidation so that a FilterEndsWith passes only when both its column name and its
 * column values are non-empty.
 */
using FluentValidation;
using valdetor.Engine.FilterAndCalculator.Filter.Event;

namespace valdetor.FilterViews.Event.EndsWith
{
    public class FilterEndsWithValidator : AbstractValidator<FilterEndsWith>
    {
        public FilterEndsWithValidator()
        {
            RuleFor(f => f.ColumnName).NotEmpty();
            // NotEmpty rejects null, default and empty values.
            RuleFor(f => f.ColumnValues).NotEmpty();
        }

    }
}
