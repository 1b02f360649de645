/*
 * Checks a CalculatorRate with FluentValidation: a value column name is required unless the
 * function is ExistsInGroup, and a function must be set.
 */
using valdetor.Engine.FilterAndCalculator.Calculators.Advanced;
using valdetor.Engine.SuperMath;
using FluentValidation;

namespace valdetor.CalculatorViews.Advanced.Rate
{
    /// <summary>
    /// Validator for CalculatorRate
    /// </summary>
    public class CalculatorRateValidator : AbstractValidator<CalculatorRate>
    {
        public CalculatorRateValidator ()
            : base ()
        {
            // Stop reports only the first failure, so a null name isn't also flagged as empty; the
            // When condition skips both checks for ExistsInGroup.
            RuleFor (f => f.ValueColumnName)
                .Cascade (CascadeMode.Stop)
                .NotNull ()
                .NotEmpty ()
                .When (f => f.Function != EnumAggregateFunction.ExistsInGroup);

            // NotEmpty also rejects the type's default value, not just null.
            RuleFor (f => f.Function)
                .NotNull ()
                .NotEmpty ();
        }
    }
}
