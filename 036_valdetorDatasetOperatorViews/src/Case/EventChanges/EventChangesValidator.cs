/*
 * Declares one rule for each of the four boolean flags on OperatorEventChanges; CascadeMode.Stop
 * halts a rule at its first failure, and the editor displays each failure's message.
 */
using FluentValidation;
using valdetor.Engine.Enrichment;

namespace valdetor.DatasetOperatorViews.Case.EventChanges
{
    internal class EventChangesValidator : AbstractValidator<OperatorEventChanges>
    {
        public EventChangesValidator()
        {
            RuleFor(f => f.CreateBoolChangeAttribute).Cascade(CascadeMode.Stop).NotNull().NotEmpty();
            RuleFor(f => f.CreateChangesCountAttribute).Cascade(CascadeMode.Stop).NotNull().NotEmpty();
            RuleFor(f => f.CreateGroupCountAttribute).Cascade(CascadeMode.Stop).NotNull().NotEmpty();
            RuleFor(f => f.IgnoreNull).Cascade(CascadeMode.Stop).NotNull().NotEmpty();
        }
    }
}
