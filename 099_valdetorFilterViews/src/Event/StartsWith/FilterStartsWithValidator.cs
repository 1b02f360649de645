/*
 * Requires a starts-with filter to have a column name and at least one value: null, "" or an empty
 * collection all fail.
 */
using FluentValidation;
using valdetor.Engine.FilterAndCalculator.Filter.Event;

namespace valdetor.FilterViews.Event.StartsWith
{
  public class FilterStartsWithValidator : AbstractValidator<FilterStartsWith>
  {
    public FilterStartsWithValidator()
    {
      RuleFor( f => f.ColumnName ).NotEmpty();
      RuleFor( f => f.ColumnValues ).NotEmpty();
    }
  }
}
