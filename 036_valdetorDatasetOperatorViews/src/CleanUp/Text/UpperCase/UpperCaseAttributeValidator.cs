/*
 * Accepts an upper-case operator only when its AttributeName is neither null nor empty.
 */
using FluentValidation;

namespace valdetor.DatasetOperatorViews.CleanUp.Text.UpperCase
{
    internal class UpperCaseAttributeValidator : AbstractValidator<valdetor.Engine.Enrichment.UpperCaseAttribute>
    {
        public UpperCaseAttributeValidator()
        {
            RuleFor(x => x.AttributeName).NotNull().NotEmpty();
        }
    }
}
