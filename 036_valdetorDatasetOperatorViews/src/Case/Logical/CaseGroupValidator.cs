/*
 * Requires the case-group operator's NewAttributepName to be set and non-blank; with a Stop
 * cascade, a null value yields only the NotNull error.
 */
using FluentValidation;
using valdetor.Engine.DatasetOperators.Attribute;

namespace valdetor.DatasetOperatorViews.Case.Logical;

internal class CaseGroupValidator : FluentValidation.AbstractValidator<valdetor.Engine.DatasetOperators.Attribute.OperatorCaseGroup>
{
    public CaseGroupValidator()
    {
        RuleFor(f => f.NewAttributepName)
            .Cascade(CascadeMode.Stop)
            .NotNull()
            .NotEmpty();
    }
}
