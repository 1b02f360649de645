/*
 * Rejects an operator whose RuleGroupName or ActivityNames is null or empty; CascadeMode.Stop
 * gives at most one message for each property.
 */
using FluentValidation;
using valdetor.Engine.Enrichment;

namespace valdetor.DatasetOperatorViews.Case.ConformanceRepeats
{
    internal class ConformanceDontAllowRepeatsValidator : AbstractValidator<OperatorConformanceDontAllowRepeats>
    {
        public ConformanceDontAllowRepeatsValidator()
        {
            RuleFor(x => x.RuleGroupName).Cascade(CascadeMode.Stop).NotNull().NotEmpty();
            RuleFor(x => x.ActivityNames).Cascade(CascadeMode.Stop).NotNull().NotEmpty();
        }
    }
}
