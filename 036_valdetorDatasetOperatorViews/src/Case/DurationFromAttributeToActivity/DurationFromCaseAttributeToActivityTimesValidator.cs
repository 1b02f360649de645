/*
 * FluentValidation rules for the operator: the source attribute, the new attribute name and the
 * duration type must be non-empty, and for the enum DurationType NotEmpty rejects its zero value.
 */
using FluentValidation;
using valdetor.Engine.Enrichment;
using valdetor.Engine.SuperMath;

namespace valdetor.DatasetOperatorViews.Case.DurationFromAttributeToActivity;

internal class DurationFromCaseAttributeToActivityTimesValidator : AbstractValidator<OperatorDurationFromCaseAttributeToActivityTimes>
{
    public DurationFromCaseAttributeToActivityTimesValidator()
    {
        RuleFor(item => item.AttributeName).Cascade(CascadeMode.Stop).NotEmpty();
        RuleFor(item => item.NewAttributeName).Cascade(CascadeMode.Stop).NotEmpty();
        RuleFor(item => item.DurationType).Cascade(CascadeMode.Stop).NotEmpty();
    }
}
