/*
 * Declares FluentValidation rules that a CalculatorSelectData must pass: a non-empty input block
 * id, a non-negative table index, some column names, a sort setting and a row cap.
 */
using System;
using FluentValidation;
using valdetor.Engine.FilterAndCalculator.Calculator.Info;

namespace valdetor.CalculatorViews.Info.SelectData
{
    public class CalculatorSelectDataValidator : AbstractValidator<CalculatorSelectData>
    {
        #region Constructor

        public CalculatorSelectDataValidator()
        {
            // Required fields
            RuleFor(r => r.InputBlockId).NotEmpty().NotNull().NotEqual(Guid.Empty);
            // A TableIndex of 0 passes and -1 fails.
            RuleFor(r => r.TableIndex).NotNull().GreaterThanOrEqualTo(0);
            // A null or empty ColumnNames value fails.
            RuleFor(r => r.ColumnNames).NotEmpty().NotNull();

            // Required
            RuleFor(r => r.SortBy).NotNull();

            // Between 1 and 100k, inclusive
            RuleFor(c => c.MaxRows).InclusiveBetween(1, 100000);
        }

        #endregion
    }
}
