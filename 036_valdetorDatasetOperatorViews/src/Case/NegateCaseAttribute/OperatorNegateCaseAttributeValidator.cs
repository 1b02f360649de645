/*
 * Requires both the source attribute name and the new attribute name to be non-null and non-empty,
 * stopping at the first failed check.
 */
using FluentValidation;
using valdetor.Engine.Enrichment;

namespace valdetor.DatasetOperatorViews.Case.NegateCaseAttribute
{
    public class OperatorNegateCaseAttributeValidator : AbstractValidator<OperatorNegateCaseAtribute>
    {
        public OperatorNegateCaseAttributeValidator()
        {
            RuleFor(f => f.AttributeName).Cascade(CascadeMode.Stop).NotNull().NotEmpty();
            RuleFor(f => f.NewAttributeName).Cascade(CascadeMode.Stop).NotNull().NotEmpty();
        }
    }
}
