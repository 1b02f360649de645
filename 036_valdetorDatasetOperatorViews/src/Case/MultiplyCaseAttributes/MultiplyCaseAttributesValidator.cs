/*
 * Uses FluentValidation to require a new attribute name, at least one attribute name and a
 * constant that is not zero. Each rule stops at its first failure, and the editor collects all
 * messages.
 */
using FluentValidation;
using valdetor.Engine.Enrichment.Operators.Case.Math;

namespace valdetor.DatasetOperatorViews.Case.MultiplyCaseAttributes
{
    internal class MultiplyCaseAttributesValidator : AbstractValidator<OperatorMultiplyCaseAtributes>
    {
        public MultiplyCaseAttributesValidator()
        {
            RuleFor(f => f.NewAttributeName).Cascade(CascadeMode.Stop).NotEmpty();
            RuleFor(f => f.AttributeNames).Cascade(CascadeMode.Stop).NotEmpty();
            // NotEmpty treats a float's default value as empty, so a constant of 0 fails
            // validation.
            RuleFor(f => f.Constant).Cascade(CascadeMode.Stop).NotEmpty();
        }
    }
}
