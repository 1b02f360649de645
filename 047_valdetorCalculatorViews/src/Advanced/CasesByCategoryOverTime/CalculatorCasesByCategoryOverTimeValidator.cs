using FluentValidation;
using valdetor.Engine.FilterAndCalculator.Calculator.Advanced;
using valdetor.Engine.SuperMath;
namespace valdetor.CalculatorViews.Advanced.CasesByCategoryOverTime {

  public class CalculatorCasesByCategoryOverTimeValidator : AbstractValidator<CalculatorCasesByCategoryOverTime> {

    public CalculatorCasesByCategoryOverTimeValidator () {
      RuleFor(f => f.CategoryColumnName).NotNull().NotEmpty();
      RuleFor(f => f.DateAttributeName).NotNull().NotEmpty();
      // The value column is needed only when the aggregate reads values; with Count or CaseCount it
      // may stay empty.
      RuleFor(f => f.ValueColumnName).NotNull().NotEmpty().When(f => f.Function != EnumAggregateFunction.Count && f.Function != EnumAggregateFunction.CaseCount);
      RuleFor(f => f.MaxCategories).InclusiveBetween(1, 100);
      // The time period limit is checked only while the filter list is empty; with any filter set,
      // any value passes.
      RuleFor(f => f.MaxTimePeriods).InclusiveBetween(0, 100).When(x => x.FilterList.List.Count == 0);
    }
  }
}
