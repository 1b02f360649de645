/*
 * Defines the validation rules for a case representative attribute operator, requiring the event
 * column, new attribute name, activity names and event selection to be set.
 */
using FluentValidation;
using valdetor.Engine.Enrichment;
using valdetor.Engine.Model.Super;

namespace valdetor.DatasetOperatorViews.Case.RepresentativeAttribute
{
    internal class CaseRepresentativeAttributeValidator : AbstractValidator<CaseRepresentativeAttribute>
    {
        public CaseRepresentativeAttributeValidator()
        {
            // Cascade stop skips NotEmpty once NotNull fails, so a null value produces a single
            // message.
            RuleFor(f => f.EventColumnName).Cascade(CascadeMode.Stop).NotNull().NotEmpty();
            RuleFor(f => f.NewAttributeName).Cascade(CascadeMode.Stop).NotNull().NotEmpty();
            RuleFor(f => f.CaseRepresentativeActivityNames).Cascade(CascadeMode.Stop).NotNull().NotEmpty();
            // For the enum, NotEmpty rejects its default value.
            RuleFor(f => f.CaseRepresentativeEventSelection).Cascade(CascadeMode.Stop).NotNull().NotEmpty();
        }
    }
}
