/*
 * Fails validation when the operator's ConformanceRules is null or has no items.
 */
using FluentValidation;
using valdetor.Engine.Enrichment;

namespace valdetor.DatasetOperatorViews.Case.ConformanceRules
{
    public class ConformanceRulesValidator : AbstractValidator<OperatorConformanceRules>
    {
        public ConformanceRulesValidator()
        {
            RuleFor(f => f.ConformanceRules).NotNull().NotEmpty();
        }
    }
}
