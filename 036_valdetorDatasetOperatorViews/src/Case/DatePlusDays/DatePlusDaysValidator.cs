/*
 * Defines the rules for the date-plus-days operator: the attribute name, the add-days attribute
 * and the new attribute name must each be present and non-empty. With CascadeMode.Stop, a null
 * value reports only the NotNull failure, not the NotEmpty failure as well.
 */
using FluentValidation;
using valdetor.Engine.Enrichment;

namespace valdetor.DatasetOperatorViews.Case.DatePlusDays
{
    internal class DatePlusDaysValidator : AbstractValidator<OperatorDatePlusDays>
    {
        public DatePlusDaysValidator()
        {
            RuleFor(f => f.AttributeName).Cascade(CascadeMode.Stop).NotNull().NotEmpty();
            RuleFor(f => f.AttributeAddDays).Cascade(CascadeMode.Stop).NotNull().NotEmpty();
            RuleFor(f => f.NewAttributeName).Cascade(CascadeMode.Stop).NotNull().NotEmpty();
        }
    }
}
