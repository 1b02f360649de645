/*
 * Rejects a FilterActivityOnce whose ActivityValue is null or empty; the editor runs this check
 * and passes the result on to its parent.
 */
using FluentValidation;
using valdetor.Engine.FilterAndCalculator.Filter.Activity;

namespace valdetor.FilterViews.Activity.ActivityOnce
{
    // FluentValidator to validate the FilterActivityOnce filter.
    internal class FilterActivityOnceValidator : AbstractValidator<FilterActivityOnce>
    {
        #region Constructor

        public FilterActivityOnceValidator()
        {
            // Validate the Activity Value.
            RuleFor(c => c.ActivityValue)
                .NotNull()
                .NotEmpty();
        }

        #endregion
    }
}
