/*
 * Requires a new attribute name; for strings, NotEmpty rejects null, empty and whitespace-only
 * values.
 */
using FluentValidation;
using valdetor.Engine.Enrichment;

namespace valdetor.DatasetOperatorViews.Case.EventCount;

internal class EventCountValidator : AbstractValidator<OperatorEventCount>
{
    public EventCountValidator()
    {
        RuleFor(f => f.NewAttributeName)
            .Cascade(CascadeMode.Stop)
            .NotEmpty();
    }
}
