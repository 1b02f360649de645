using FluentValidation;

namespace valdetor.FilterViews.Time.RemoveActivityIfSameDay {
  using Engine.FilterAndCalculator.Filter.Time;

  /// <summary>
  /// Validator for the Filter FilterRemoveActivityIfSameDay
  /// </summary>
  public class FilterRemoveActivityIfSameDayValidator : AbstractValidator<FilterRemoveActivityIfSameDay> {

    /// <summary>
    /// Constructs and defines the validation rules for the Filter FilterRemoveActivityIfSameDay
    /// </summary>
    public FilterRemoveActivityIfSameDayValidator() {
      // With CascadeMode.Stop a null value reports only the NotNull error, not NotEmpty as well.
      // Both activities must be chosen.
      RuleFor( x => x.ActivityToCompareTo )
          .Cascade( CascadeMode.Stop )
          .NotNull()
          .NotEmpty();
      RuleFor( x => x.ActivityToRemove )
          .Cascade( CascadeMode.Stop )
          .NotNull()
          .NotEmpty();
    }
  }
}
