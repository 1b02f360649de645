/*
 * Accepts a conformance-issue operator only if it has a rule name or a rule group name (or both)
 * and a filter list with at least one filter.
 */
using FluentValidation;
using valdetor.Engine.Enrichment;

namespace valdetor.DatasetOperatorViews.Conformance.ConformanceIssue
{
    internal class ConformanceIssueValidator : AbstractValidator<OperatorConformanceIssue>
    {
        public ConformanceIssueValidator()
        {
            // The group-name rule runs only when both names are empty, so its message speaks for
            // the pair; RuleName "X" with an empty group passes.
            When(f => string.IsNullOrEmpty(f.RuleName) && string.IsNullOrEmpty(f.RuleGroupName), () =>
            {
                RuleFor(f => f.RuleGroupName)
                    .NotNull().WithMessage("Either Rule Name or Rule Group Name, or both, should be entered")
                    .NotEmpty().WithMessage("Either Rule Name or Rule Group Name, or both, should be entered");
            });

            // Checked whatever the names are; an empty filter list fails with its own message.
            RuleFor(f => f.FilterList)
                .Must(f => f.List.Count > 0).WithMessage("Must have at least 1 filter");
        }
    }
}
