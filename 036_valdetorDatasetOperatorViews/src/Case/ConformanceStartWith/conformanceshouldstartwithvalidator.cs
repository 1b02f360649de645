/*
 * Requires the operator's rule name and column values to be non-null and non-empty. Each rule
 * stops at its first failure, so a null value produces one error.
 */
using FluentValidation;
using valdetor.Engine.Enrichment;

namespace valdetor.DatasetOperatorViews.Case.ConformanceStartWith
{
    internal class ConformanceShouldStartWithValidator : AbstractValidator<OperatorConformanceShouldStartWith>
    {
        public ConformanceShouldStartWithValidator()
        {
            //Rule for RuleName
            RuleFor(x => x.RuleName).Cascade(CascadeMode.Stop).NotNull().NotEmpty();

            //Rule for Column Values
            RuleFor(x => x.ColumnValues).Cascade(CascadeMode.Stop).NotNull().NotEmpty();

        }
    }
}
