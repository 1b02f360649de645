/*
 * Rejects an activity-update operator unless all four edited fields are set. UseNullAsValue is not
 * checked.
 */
namespace valdetor.DatasetOperatorViews.Activity.Update
{
    using FluentValidation;
    using valdetor.Engine.Enrichment;

    internal class ActivityUpdateValidator : AbstractValidator<OperatorActivityUpdate>
    {
        public ActivityUpdateValidator()
        {
            // The stop cascade makes a null value report only its NotNull failure, not NotEmpty as
            // well.
            RuleFor(f => f.EventAttribute).Cascade(CascadeMode.Stop).NotNull().NotEmpty();
            RuleFor(f => f.UpdateActivity).Cascade(CascadeMode.Stop).NotNull().NotEmpty();
            RuleFor(f => f.ChangeActivities).Cascade(CascadeMode.Stop).NotNull().NotEmpty();
            RuleFor(f => f.NewActivityName).Cascade(CascadeMode.Stop).NotNull().NotEmpty();
        }
    }
}
