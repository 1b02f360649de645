/*
 * Validates a shift-activity-time operator. The activity name must be non-empty. Shift hours must
 * be nonzero and within -24 to 24 inclusive; with Cascade Stop, a value of 0 reports only the
 * NotEqual failure.
 */
using FluentValidation;
using valdetor.Engine.Enrichment;

namespace valdetor.DatasetOperatorViews.CleanUp.ShiftActivityTime
{
    internal class ShiftActivityTimeValidator : AbstractValidator<OperatorShiftActivityTime>
    {
        public ShiftActivityTimeValidator()
        {
            RuleFor(f => f.ActivityName)
                .Cascade(CascadeMode.Stop)
                .NotEmpty();

            RuleFor(f => f.ShiftHours)
                .Cascade(CascadeMode.Stop)
                .NotEqual(0)
                .InclusiveBetween(-24, 24);
        }
    }
}
