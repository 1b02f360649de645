/*
 * Requires both attribute names on the range-categories operator to be present. With Stop cascade,
 * a null name reports only the NotNull message, and an empty name reports the NotEmpty message.
 */
using FluentValidation;
using valdetor.Engine.Enrichment;

namespace valdetor.DatasetOperatorViews.Case.AttributeRangeCategories
{
    internal class AttributeRangeCategoriesValidator : AbstractValidator<OperatorAttributeRangeCategories>
    {
        public AttributeRangeCategoriesValidator()
        {
            RuleFor(f => f.AttributeName)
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
