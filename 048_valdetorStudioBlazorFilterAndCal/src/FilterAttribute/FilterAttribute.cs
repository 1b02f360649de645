using FluentValidation;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Attribute;

namespace valdetor.Studio.Blazor.FilterAndCalculatorComponents.FilterAttribute
{
	internal class FilterAttributeMultiSelectData
	{
		public object Name { get; set; }

		public object Value { get; set; }
	}

	public class FilterAttributeValidator : AbstractValidator<Engine.FilterAndCalculator.Filter.Attribute.FilterAttribute>
	{
		public FilterAttributeValidator()
		{
			RuleFor(f => f.ColumnName).NotEmpty();
			RuleFor(f => f.CompareMethod).NotNull().NotEqual(CompareMethodEnum.Unknown);
			// IsNull needs no value, and IsOneOf and Between supply theirs through
			// CompareArray or the bounds, so CompareValue is only required for the remaining
			// compare methods.
			RuleFor(f => f.CompareValue).NotEmpty()
				.When(filter => filter.CompareMethod != CompareMethodEnum.IsNull &&
				filter.CompareMethod != CompareMethodEnum.IsOneOf &&
				filter.CompareMethod != CompareMethodEnum.Between)
				.WithMessage(f => "Entered value is not the correct format for Column : " + f.ColumnName + ".");

			// CompareArray is required only for IsOneOf; an empty collection fails NotEmpty
			// just like null, so at least one selected value is needed.
			RuleFor(f => f.CompareArray).NotEmpty()
				.When(filter => filter.CompareMethod == CompareMethodEnum.IsOneOf)
				.WithMessage(f => "Entered value is not the correct format for Column : " + f.ColumnName + ".");

			// Between requires both bounds; each is checked separately, so either missing bound
			// reports its own message.
			RuleFor(f => f.LowerValue).NotEmpty()
				.When(filter => filter.CompareMethod == CompareMethodEnum.Between)
				.WithMessage(f => "Entered value is not the correct format for Column : " + f.ColumnName + ".");

			RuleFor(f => f.UpperValue).NotEmpty()
				.When(filter => filter.CompareMethod == CompareMethodEnum.Between)
				.WithMessage(f => "Entered value is not the correct format for Column : " + f.ColumnName + ".");
		}
	}
}
