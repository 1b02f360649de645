/*
 * Requires a non-null, non-empty AttributeNames collection and a non-empty new attribute name,
 * stopping each rule at its first failure.
 */
using FluentValidation;
using valdetor.Engine.Enrichment;

namespace valdetor.DatasetOperatorViews.Case.Or_Case
{
    internal class OperatorOrCaseAttributesValidator : AbstractValidator<OperatorOrCaseAtributes>
    {
        public OperatorOrCaseAttributesValidator()
        {
            RuleFor(f => f.AttributeNames).Cascade(CascadeMode.Stop).NotNull().NotEmpty();
            RuleFor(f => f.NewAttributeName).Cascade(CascadeMode.Stop).NotNull().NotEmpty();
        }
    }
}
