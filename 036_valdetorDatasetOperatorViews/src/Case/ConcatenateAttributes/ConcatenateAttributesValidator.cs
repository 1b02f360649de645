/*
 * Rejects an attribute-concatenation operator unless it has at least one selected attribute name
 * and a new attribute name that is not null, empty or whitespace.
 */
using FluentValidation;
using valdetor.Engine.Enrichment;

namespace valdetor.DatasetOperatorViews.Case.ConcatenateAttributes
{
    public class ConcatenateAttributesValidator: AbstractValidator<OperatorConcatenateAttributes>
    {
        public ConcatenateAttributesValidator()
        {
            RuleLevelCascadeMode = CascadeMode.Stop;

            RuleFor(f => f.AttributeNames).Cascade(CascadeMode.Stop).NotEmpty();
            
            RuleFor(f => f.NewAttributeName).Cascade(CascadeMode.Stop).NotEmpty();          
        }
    }
}
