/*
 * Validates a boolean count operator before it is accepted, requiring non-empty attribute names,
 * attribute type and new attribute name.
 */
using FluentValidation;
using valdetor.Engine.Enrichment;
using valdetor.Engine.Model.Super;

namespace valdetor.DatasetOperatorViews.Case.BooleanCount
{
    internal class BooleanCountValidator : AbstractValidator<OperatorBooleanCount>
    {
        public BooleanCountValidator()
        {
            RuleLevelCascadeMode = CascadeMode.Stop;
            this.RuleFor(f => f.AttributeNames).NotEmpty();
            this.RuleFor(f => f.AttributeType).NotEmpty();
            this.RuleFor(f => f.NewAttributeName).NotEmpty();
        }
    }
}
