/*
 * Requires the hide operator's AttributeName to be non-null and non-empty. With the Stop cascade,
 * a null name yields only the NotNull message.
 */
namespace valdetor.DatasetOperatorViews.CleanUp.Attribute.HideAttribute
{
    using System;
    using FluentValidation;
    using valdetor.Engine.Enrichment;

    public class HideAttributeValidator : AbstractValidator<HideAttribute>
    {
        public HideAttributeValidator()
        {
            this.RuleFor(f => f.AttributeName)
                .Cascade(CascadeMode.Stop)
                .NotNull()
                .NotEmpty();
        }
    }
}
