using FluentValidation;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Time;

namespace valdetor.FilterViews.Time.Period
{
    /// <summary>
    /// This class represents a validator for FilterPeriod objects.
    /// </summary>
    public class FilterPeriodValidator : AbstractValidator<FilterPeriod>
    {
        /// <summary>
        /// Constructs a new instance of FilterPeriodValidator.
        /// </summary>
        public FilterPeriodValidator()
        {
            // Both bounds are inclusive: 0 and 1201 fail, 1 and 1200 pass.
            RuleFor(f => f.NumberOfPeriods)
                .InclusiveBetween(1, 1200)
                .WithName("Number Of Periods");
            
            RuleFor(f => f.FilterType)
                .NotNull();
            
            RuleFor(f => f.PeriodType)
                .NotNull();
            
            // Required only when filtering by activity. Null or empty fails then and is ignored
            // for other types.
            RuleFor(f => f.ActivityName)
                .NotEmpty()
                .When(f => f.FilterType == ETimeFilterType.Activity);
        }
    }
}
