/*
 * Validates the case attribute filter: the column name must be non-empty, but the case value only
 * must be non-null, so an empty blank-value choice passes.
 */
using FluentValidation;
using valdetor.Engine.FilterAndCalculator.Filter.Case;

namespace valdetor.FilterViews.Case.CasesWithAttribute
{
    public class FilterCasesWithAttibuteValidator: AbstractValidator<FilterCaseAttribute>
    {
        public FilterCasesWithAttibuteValidator()
        {
            RuleFor(f => f.CaseColumnName).NotEmpty();
            RuleFor(f => f.CaseValue).NotNull();
            RuleFor(f => f.KeepSelected).NotNull();
        }


    }
}
