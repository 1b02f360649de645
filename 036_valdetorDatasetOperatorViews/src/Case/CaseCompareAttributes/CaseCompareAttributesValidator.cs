/*
 * Requires both case column names and the new attribute name to be non-null and non-empty. With
 * CascadeMode.Stop, a null value reports only the NotNull failure and not an additional NotEmpty
 * failure.
 */
using valdetor.Engine.DatasetOperators.Attribute;
using FluentValidation;


namespace valdetor.DatasetOperatorViews.Case.CaseCompareAttributes
{
    internal class CaseCompareAttributesValidator : AbstractValidator<OperatorCaseCompareAttributes>
    {
        public CaseCompareAttributesValidator()
        {
            RuleFor(f => f.CaseColumnName1)
                .Cascade(CascadeMode.Stop)
                .NotNull()
                .NotEmpty();

            RuleFor(f => f.CaseColumnName2)
                .Cascade(CascadeMode.Stop)
                .NotNull()
                .NotEmpty();

            RuleFor(f => f.NewAttributeName)
                .Cascade(CascadeMode.Stop)
                .NotNull()
                .NotEmpty();
        }
    }
}
