/*
 * Checks a follows filter. The attribute and both activity names must be neither null nor empty,
 * with CascadeMode.Stop so a null yields one error rather than two, and a follow method must be
 * set.
 */
using FluentValidation;
using valdetor.Engine.FilterAndCalculator.Filter.Follows;

namespace valdetor.FilterViews.Follows.Follows
{
  public class FilterFollowsValidator : AbstractValidator<FilterFollows>
  {
    public FilterFollowsValidator()
    {
      RuleFor( f => f.AttributeName ).Cascade( CascadeMode.Stop ).NotNull().NotEmpty();
      RuleFor( f => f.ActivityFirst ).Cascade( CascadeMode.Stop ).NotNull().NotEmpty();
      RuleFor( f => f.ActivityFollows ).Cascade( CascadeMode.Stop ).NotNull().NotEmpty();
      RuleFor( f => f.FollowMethod ).NotNull();
    }
  }
}
