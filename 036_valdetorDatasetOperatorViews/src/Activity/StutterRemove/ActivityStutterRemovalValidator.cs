/*
 * Requires an activity name and a count column name that are neither null nor empty, and a
 * non-null must-follow-directly flag. The stop cascade gives at most one message for each
 * property.
 */
using FluentValidation;
using valdetor.Engine.Enrichment;

namespace valdetor.DatasetOperatorViews.Activity.StutterRemove
{
    public class ActivityStutterRemovalValidator : AbstractValidator<OperatorActivityStutterRemoval>
    {
        public ActivityStutterRemovalValidator()
        {
            RuleFor(f => f.ActivityName).Cascade(CascadeMode.Stop).NotNull().NotEmpty();
            RuleFor(f => f.CountColumnName).Cascade(CascadeMode.Stop).NotNull().NotEmpty();
            RuleFor(f => f.MustFollowDirectly).Cascade(CascadeMode.Stop).NotNull();
        }
    }
}
