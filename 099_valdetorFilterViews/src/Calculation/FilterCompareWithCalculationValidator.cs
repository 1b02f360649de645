/*
 * Checks a FilterCompareWithCalculation with FluentValidation: all three column names must be
 * present, the operation type must be a defined value other than Unknown, and KeepRecords must be
 * a defined value.
 */
using System;
using FluentValidation;
using valdetor.Engine.FilterAndCalculator.Filter.Calculation;

namespace valdetor.FilterViews.Calculation
{
    public class FilterCompareWithCalculationValidator : AbstractValidator<FilterCompareWithCalculation>
    {
        public FilterCompareWithCalculationValidator()
        {
            // With CascadeMode.Stop, a null name fails only NotNull and reports one error instead
            // of two.
            RuleFor(r => r.Operator1ColumnName).Cascade(CascadeMode.Stop).NotNull().NotEmpty();
            RuleFor(r => r.Operator2ColumnName).Cascade(CascadeMode.Stop).NotNull().NotEmpty();
            RuleFor(r => r.ResultColumnName).Cascade(CascadeMode.Stop).NotNull().NotEmpty();
            RuleFor(r => r.OperatorationType).IsInEnum().Must(c => !c.Equals(Engine.Types.OperatorationTypeEnum.Unknown));
            RuleFor(r => r.KeepRecords).IsInEnum();
        }

    }
}
