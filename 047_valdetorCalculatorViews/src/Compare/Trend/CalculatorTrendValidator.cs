/*
 * Checks a CalculatorTrend with FluentValidation: both trend group names are always required,
 * while the value column and breakdown attribute are required only when their conditions hold.
 */
using FluentValidation;
using valdetor.Engine.FilterAndCalculator.Calculator.Compare;
using valdetor.Engine.SuperMath;

namespace valdetor.CalculatorViews.Compare.Trend
{
    internal class CalculatorTrendValidator : AbstractValidator<CalculatorTrend>
    {
        public CalculatorTrendValidator()
        {
            // The When condition covers both NotNull and NotEmpty, so Count and CountUnique pass
            // with no value column; CascadeMode.Stop reports one error, not two, for a null name.
            RuleFor( x => x.ValueColumnName )
                .Cascade( CascadeMode.Stop )
                .NotNull()
                .NotEmpty()
                .When( x => x.Function != EnumAggregateFunction.Count && x.Function != EnumAggregateFunction.CountUnique );
            // Trends of any other TrendType may leave the breakdown attribute empty.
            RuleFor( x => x.BreakdownAttributeName )
                .Cascade( CascadeMode.Stop )
                .NotNull()
                .NotEmpty()
                .When( x => x.TrendType == TrendTypeEnum.MultipleValues );
            // Unlike the rules above, the group-name rules apply to every trend.
            RuleFor( x => x.TrendGroupName1 )
                .Cascade( CascadeMode.Stop )
                .NotNull()
                .NotEmpty();
            RuleFor( x => x.TrendGroupName2 )
                .Cascade( CascadeMode.Stop )
                .NotNull()
                .NotEmpty();
        }
    }
}
