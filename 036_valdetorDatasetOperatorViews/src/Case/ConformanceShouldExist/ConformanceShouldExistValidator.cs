/*
 * Validates the conformance operator: it needs a rule group name and at least one activity name.
 */
using FluentValidation;
using valdetor.Engine.Enrichment;

namespace valdetor.DatasetOperatorViews.Case.ConformanceShouldExist
{
    internal class ConformanceShouldExistValidator : AbstractValidator<OperatorConformanceShouldExist>
    {
        public ConformanceShouldExistValidator()
        {
            // CascadeMode.Stop gives a null value only the NotNull error, not both errors.
            RuleFor(x => x.RuleGroupName).Cascade(CascadeMode.Stop).NotNull().NotEmpty();
            RuleFor(x => x.ActivityNames).Cascade(CascadeMode.Stop).NotNull().NotEmpty();
        }
    }
}
