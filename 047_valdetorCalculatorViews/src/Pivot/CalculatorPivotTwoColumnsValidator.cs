/*
 * Declares FluentValidation rules for a two-column pivot calculator. The first column is required
 * and the two columns must differ. An aggregate function must be chosen, Max and Min also need a
 * value column, and the category limit must lie between 1 and 10000 inclusive.
 */
using FluentValidation;
using valdetor.Engine.FilterAndCalculator.Calculators.Pivot;
using valdetor.Engine.SuperMath;
using System;

namespace valdetor.CalculatorViews.Pivot
{
    public class CalculatorPivotTwoColumnsValidator : AbstractValidator<CalculatorPivotTwoColumns>
    {
        public CalculatorPivotTwoColumnsValidator()
        {
            RuleFor(c => c.ColumnName1)
            .NotEmpty()
            .NotEqual(x => x.ColumnName2);

            // ColumnName2 may stay empty; the mirrored inequality check lets each column report
            // the clash itself.
            RuleFor(c => c.ColumnName2)
            .NotEqual(x => x.ColumnName1);

            // Stop ends the chain at the first failing check, and the custom message applies only
            // to the NotDefined check.
            RuleFor(c => c.Function).Cascade(CascadeMode.Stop)
            .NotEmpty()
            .NotEqual(EnumAggregateFunction.NotDefined)
            .WithMessage("Aggregate function must be selected.");

            RuleFor(x => x.ValueColumnName)
            .NotEmpty()
            .When(x => x.Function == EnumAggregateFunction.Max
                || x.Function == EnumAggregateFunction.Min)
            .WithMessage("Value Attribute cannot be empty.");

            RuleFor(c => c.MaxCategories)
            .GreaterThanOrEqualTo(1)
            .LessThanOrEqualTo(10000);
        }
    }
}
