/*
 * Defines the FluentValidation rules an edited activity-to-activity calculator must pass before
 * its settings are accepted. The column and both activity values must be filled in, and both
 * selection types must be non-null.
 */
using FluentValidation;
using valdetor.Engine.FilterAndCalculator.Calculators.Durations;
using valdetor.Engine.Model.Super;
using System.Linq.Expressions;

namespace valdetor.CalculatorViews.Durations.TimeFromActivityToActivity
{
    public class CalculatorTimeFromActivityToActivityValidator : AbstractValidator<CalculatorTimeFromActivityToActivity>
    {
        public CalculatorTimeFromActivityToActivityValidator()
        {
            // NotEmpty fails for null, empty or whitespace-only strings, so a blank column name is
            // rejected.
            RuleFor(c => c.ColumnName).NotEmpty();
            RuleFor(c => c.FromEventValue).NotEmpty();
            RuleFor(c => c.ToEventValue).NotEmpty();
            RuleFor(c => c.ToSelectionType).NotNull();
            RuleFor(c => c.FromSelectionType).NotNull();
        }
    }
}
