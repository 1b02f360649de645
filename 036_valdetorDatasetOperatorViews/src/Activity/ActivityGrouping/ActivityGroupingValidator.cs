using FluentValidation;
using valdetor.Engine.Enrichment;

namespace valdetor.DatasetOperatorViews.Activity.ActivityGrouping;

/// <summary>
/// Validates the settings of an activity grouping operator.
/// </summary>
/// <seealso cref="AbstractValidator{OperatorActivityGrouping}" />
internal class ActivityGroupingValidator : AbstractValidator<OperatorActivityGrouping>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ActivityGroupingValidator" /> class.
    /// </summary>
    public ActivityGroupingValidator()
    {
        // Stop cascade reports only the first failing rule, so a null value gives one message
        // rather than two.
        this.RuleFor(x => x.ActivityGroupName)
        .Cascade(CascadeMode.Stop)
        .NotNull()
        .NotEmpty();

        // NotEmpty on the array also rejects a zero-length selection, not just null.
        this.RuleFor(x => x.Activities)
        .Cascade(CascadeMode.Stop)
        .NotNull()
        .NotEmpty();

        this.RuleFor(x => x.MasterActivity)
        .Cascade(CascadeMode.Stop)
        .NotNull()
        .NotEmpty();
    }
}
