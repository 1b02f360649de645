/*
 * Requires at least one attribute name to group by and a non-blank new attribute name; with a Stop
 * cascade, a null value yields only the NotNull error.
 */
using FluentValidation;
using valdetor.Engine.Enrichment.Operators.Case.GroupByAttribute;

namespace valdetor.DatasetOperatorViews.Case.GroupCount;

public class OperatorGroupCountValidator : AbstractValidator<OperatorGroupCount>
{
    public OperatorGroupCountValidator()
    {

        RuleFor(f => f.AttributeNames)
            .Cascade(CascadeMode.Stop)
            .NotNull()
            .NotEmpty();

        RuleFor(f => f.NewAttributeName)
            .Cascade(CascadeMode.Stop)
            .NotNull()
            .NotEmpty();
    }
}
