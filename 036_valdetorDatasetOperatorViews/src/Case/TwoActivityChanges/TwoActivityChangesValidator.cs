/*
 * Declares the rules that ValidateInputSettings checks: both activities, both selection types and
 * the event column list must be present. Each rule stops at its first failing check, so a null
 * value gives one message, not two.
 */
using FluentValidation;
using valdetor.Engine.Enrichment;
using valdetor.Engine.Model.Super;

namespace valdetor.DatasetOperatorViews.Case.TwoActivityChanges
{
    class TwoActivityChangesValidator : AbstractValidator<OperatorTwoActivityChanges>
    {
        public TwoActivityChangesValidator()
        {
            RuleFor(f => f.Activity1).Cascade(CascadeMode.Stop).NotNull().NotEmpty();
            // FluentValidation's NotEmpty on an enum fails for its default, zero value.
            RuleFor(f => f.Activity1Selection).Cascade(CascadeMode.Stop).NotNull().NotEmpty();

            RuleFor(f => f.Activity2).Cascade(CascadeMode.Stop).NotNull().NotEmpty();
            RuleFor(f => f.Activity2Selection).Cascade(CascadeMode.Stop).NotNull().NotEmpty();

            RuleFor(f => f.EventColumnNames).Cascade(CascadeMode.Stop).NotNull().NotEmpty();
            RuleFor(f => f.CreateActivities).Cascade(CascadeMode.Stop).NotNull();
        }
    }
}
