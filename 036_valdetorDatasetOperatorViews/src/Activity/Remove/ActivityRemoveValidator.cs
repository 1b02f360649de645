/*
 * Requires the remove-activity name to be neither null nor empty, and the stop cascade reports
 * only the first check that fails.
 */
using FluentValidation;
using valdetor.Engine.Enrichment;

namespace valdetor.DatasetOperatorViews.Activity.Remove
{
    internal class ActivityRemoveValidator : AbstractValidator<OperatorActivityRemove>
    {
        public ActivityRemoveValidator()
        {
            RuleFor(f => f.RemoveActivity).Cascade(CascadeMode.Stop).NotNull().NotEmpty();
        }
    }
}
