/*
 * Rejects the operator unless its rule group name and activity names are both set and non-empty;
 * the editor shows each failure's message.
 */
using FluentValidation;
using valdetor.Engine.Enrichment;

namespace valdetor.DatasetOperatorViews.Case.ConformanceShouldNotExist
{
    internal class ConformanceShouldNotExistValidator : AbstractValidator<OperatorConformanceShouldNotExist>
    {
        public ConformanceShouldNotExistValidator()
        {
            // Stop cascade skips NotEmpty after NotNull fails, so a null value yields one message.
            RuleFor(x => x.RuleGroupName).Cascade(CascadeMode.Stop).NotNull().NotEmpty();
            RuleFor(x => x.ActivityNames).Cascade(CascadeMode.Stop).NotNull().NotEmpty();
        }
    }
}
