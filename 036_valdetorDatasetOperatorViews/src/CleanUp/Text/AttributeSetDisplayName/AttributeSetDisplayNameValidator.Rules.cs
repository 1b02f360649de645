/*
 * Requires both the attribute name and the new display name to be set and non-empty. With Cascade
 * Stop, a null value reports only the NotNull failure instead of also failing NotEmpty.
 */
using FluentValidation;
using valdetor.Engine.Enrichment;

namespace valdetor.DatasetOperatorViews.CleanUp.Text.AttributeSetDisplayName
{
    internal partial class AttributeSetDisplayNameValidator : AbstractValidator<OperatorAttributeSetDiplayName>
    {
        public AttributeSetDisplayNameValidator()
        {
            RuleFor(f => f.AttributeName)
                .Cascade(CascadeMode.Stop)
                .NotNull()
                .NotEmpty();

            RuleFor(f => f.NewAttributeDisplayName)
                .Cascade(CascadeMode.Stop)
                .NotNull()
                .NotEmpty();
        }
    }
}
