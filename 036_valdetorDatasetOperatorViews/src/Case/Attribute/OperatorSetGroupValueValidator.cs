/*
 * Declares the validation rules for the group-value operator. The editor runs these rules before
 * reporting validity.
 */
using FluentValidation;
using valdetor.Engine.Enrichment.Operators.Case.Math;
using valdetor.Engine.SuperMath;
using EnumAggregateFunction = valdetor.Engine.SuperMath.EnumAggregateFunction;

namespace valdetor.DatasetOperatorViews.Case.Attribute
{
    internal class OperatorSetGroupValueValidator : AbstractValidator<OperatorSetGroupValue>
    {
        public OperatorSetGroupValueValidator()
        {
            // Stop cascade applies within each rule, so each property reports at most its first
            // failing check.
            RuleFor(f => f.NewAttributeName)
                .Cascade(CascadeMode.Stop)
                .NotEmpty();

            RuleFor(f => f.GroupByColumnName)
               .Cascade(CascadeMode.Stop)
               .NotEmpty();

            RuleFor(f => f.ValueColumnName)
              .Cascade(CascadeMode.Stop)
              .NotEmpty();

            // NotEmpty rejects the enum's default value, and NotEqual additionally rejects
            // UnDefined.
            RuleFor(f => f.AggregateFunction)
              .Cascade(CascadeMode.Stop)
              .NotEmpty()
              .NotEqual(EnumAggregateFunction.UnDefined);
        }
    }
}
