/*
 * Requires a non-empty AttributeName and a MaxLength above zero. The Stop cascade reports one
 * failure per property: a MaxLength of 0 fails NotEmpty only, while -5 passes NotEmpty and fails
 * GreaterThan.
 */
namespace valdetor.DatasetOperatorViews.CleanUp.Attribute.LimitString
{
    using FluentValidation;
    using valdetor.Engine.Enrichment;

    internal class LimitStringLengthValidator : AbstractValidator<LimitStringLength>
    {
        public LimitStringLengthValidator()
        {
            this.RuleFor(f => f.AttributeName)
                .Cascade(CascadeMode.Stop)
                .NotNull()
                .NotEmpty();

            this.RuleFor(f => f.MaxLength)
                .Cascade(CascadeMode.Stop)
                .NotNull()
                .NotEmpty()
                .GreaterThan(0);
        }
    }
}
