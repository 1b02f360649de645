/*
 * Requires a non-empty attribute name and original text, and a new text that is non-empty and
 * differs from the original text. Stop cascading means an empty new text reports only the
 * emptiness failure.
 */
using FluentValidation;
using valdetor.Engine.Enrichment;

namespace valdetor.DatasetOperatorViews.CleanUp.Text.Replace
{
    /// <summary>
    /// Wrapper class to validate the Replace Attribute Text Operator
    /// </summary>
    internal class ReplaceAttributeTextValidator : AbstractValidator<ReplaceAttributeText>
    {
        public ReplaceAttributeTextValidator()
        {
            RuleFor(f => f.AttributeName).Cascade(CascadeMode.Stop).NotEmpty();
            RuleFor(f => f.OriginalText).Cascade(CascadeMode.Stop).NotEmpty();
            RuleFor(f => f.NewText).Cascade(CascadeMode.Stop).NotEmpty().NotEqual(c => c.OriginalText);
        }
    }
}
