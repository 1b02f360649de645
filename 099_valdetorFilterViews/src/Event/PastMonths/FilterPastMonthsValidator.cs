/*
 * Checks a past-months filter: its type must be set, and its month count must lie between 1 and
 * 1200 inclusive, so 0 or 1201 fail.
 */
using FluentValidation;
using valdetor.Engine.FilterAndCalculator.Filter.Event;

namespace valdetor.FilterViews.Event.PastMonths
{
  public class FilterPastMonthsValidator : AbstractValidator<FilterPastMonths>
  {
    public FilterPastMonthsValidator()
    {
      RuleFor( f => f.FilterType ).NotNull();
      RuleFor( f => f.NumberOfMonths ).InclusiveBetween( 1, 1200 ).WithName( "Number Of Months" );
    }
  }
}
