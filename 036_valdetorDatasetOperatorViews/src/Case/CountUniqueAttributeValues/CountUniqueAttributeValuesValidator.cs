/*
 * Defines the rules for the count-unique operator: the source attribute name and the new attribute
 * name must both be non-empty. CascadeMode.Stop limits each property to at most one message.
 */
using FluentValidation;
using valdetor.Engine.Enrichment;

namespace valdetor.DatasetOperatorViews.Case.CountUniqueAttributeValues
{
    internal class CountUniqueAttributeValuesValidator : AbstractValidator<OperatorCountUniqueAttributeValues>
    {
        public CountUniqueAttributeValuesValidator()
        {
            RuleFor(d => d.AttributeName).Cascade(CascadeMode.Stop).NotEmpty();
            RuleFor(d => d.NewAttributeName).Cascade(CascadeMode.Stop).NotEmpty();
        }
    }
}
