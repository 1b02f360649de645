/*
 * Requires both activity names and a severity, and reports that a rule name or rule group name is
 * needed when both are null or empty.
 */
using FluentValidation;
using valdetor.Engine.Enrichment;

namespace valdetor.DatasetOperatorViews.Case.ConformanceActivityOrder
{
    public class ConformanceActivityOrderValidator: AbstractValidator<OperatorConformanceActivityOrder>
    {
        public ConformanceActivityOrderValidator()
        {
            RuleFor(f => f.ActivityName1).Cascade(CascadeMode.Stop).NotNull();
            RuleFor(f => f.ActivityName2).Cascade(CascadeMode.Stop).NotNull();         
            RuleFor(f => f.Severity).Cascade(CascadeMode.Stop).NotNull();

            When(f => string.IsNullOrEmpty(f.RuleName) && string.IsNullOrEmpty(f.RuleGroupName), () =>
            {
                // WithMessage applies only to NotEmpty: a null group name fails NotNull with its
                // default message and stops there, while an empty string gets the custom text.
                RuleFor(f => f.RuleGroupName).Cascade(CascadeMode.Stop).NotNull().NotEmpty().WithMessage(
                    "Either Rule Name or Rule Group Name, or both, should be entered");
            });
        }
    }
}
