/*
 * Validates an OperatorCaseRangeCategory. Both attribute names must be non-empty, which NotEmpty
 * also fails for null and whitespace-only strings. CategoryList must contain at least one item,
 * and a null or empty list reports the custom message.
 */
using System.Collections.Generic;
using valdetor.Engine.DatasetOperators.Attribute;
using valdetor.Engine.Enrichment.Operators.Lookup;
using FluentValidation;


namespace valdetor.DatasetOperatorViews.Case.CaseRangeCategory
{
    internal class CaseRangeCategoryValidator : AbstractValidator<OperatorCaseRangeCategory>
    {
        public CaseRangeCategoryValidator()
        {
            RuleFor(f => f.AttributeName)
                .Cascade(CascadeMode.Stop)
                .NotEmpty();

            RuleFor(f => f.NewAttributeName)
                .Cascade(CascadeMode.Stop)
                .NotEmpty();

            RuleFor(f => f.CategoryList)
                .Cascade(CascadeMode.Stop)
                .NotEmpty().WithMessage("List must have atleast 1 rule");
        }
    }
}
