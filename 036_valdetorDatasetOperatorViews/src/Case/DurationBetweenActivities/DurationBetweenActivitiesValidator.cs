/*
 * Requires the two activity names, their first-or-last choices and the new attribute name to be
 * set on an OperatorDurationBetweenActivities.
 */
using FluentValidation;
using valdetor.Engine.Enrichment;

namespace valdetor.DatasetOperatorViews.Case.DurationBetweenActivities
{
    internal class DurationBetweenActivitiesValidator : AbstractValidator<OperatorDurationBetweenActivities>
    {
        public DurationBetweenActivitiesValidator()
        {
            // CascadeMode.Stop ends each rule at its first failure, so a null value gives one
            // message rather than two.
            RuleFor(f => f.FirstActivityName).Cascade(CascadeMode.Stop).NotNull().NotEmpty();
            RuleFor(f => f.FirstActivityFirstOrLast).Cascade(CascadeMode.Stop).NotNull().NotEmpty();
            RuleFor(f => f.SecondActivityName).Cascade(CascadeMode.Stop).NotNull().NotEmpty();
            RuleFor(f => f.SecondActivityFirstOrLast).Cascade(CascadeMode.Stop).NotNull().NotEmpty();
            RuleFor(f => f.NewAttributeName).Cascade(CascadeMode.Stop).NotNull().NotEmpty();
        }
    }
}
