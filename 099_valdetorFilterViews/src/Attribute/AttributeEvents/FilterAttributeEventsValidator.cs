/*
 * Validates an attribute events filter. A column name and a known compare method are always
 * required. What else is needed depends on the method: IsNull needs no value, AttributeCompare
 * needs a non-empty CompareArray, and every other method needs a non-empty CompareValue. Both
 * conditional rules report the same format message naming the column. A small name/value holder
 * type is also declared alongside the validator.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using FluentValidation;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Attribute;
using valdetor.Engine.SuperMath;
using valdetor.SuperLogging;
using valdetor.Studio.Types;

namespace valdetor.FilterViews.Attribute.AttributeEvents
{
    /// <summary>
    /// Plain pair of untyped name and value, for example one option of a multi-select list.
    /// </summary>
    internal class FilterAttributeEventsMultiSelectData
    {
        public object Name { get; set; }
        public object Value { get; set; }
    }

    public class FilterAttributeEventsValidator : AbstractValidator<FilterAttributeEvents>
    {
        public FilterAttributeEventsValidator()
        {
            RuleFor(f => f.ColumnName)
                .NotEmpty();

            RuleFor(f => f.CompareMethod)
                .NotNull()
                .NotEqual(CompareMethodEnum.Unknown);

            // Skipped for IsNull and AttributeCompare, so an IsNull comparison with an empty value
            // still passes.
            RuleFor(f => f.CompareValue)
                .NotEmpty()
                .When(filter => filter.CompareMethod != CompareMethodEnum.IsNull && filter.CompareMethod != CompareMethodEnum.AttributeCompare)
                .WithMessage(f => $"Entered value is not the correct format for Column : {f.ColumnName}.");

            // Only AttributeCompare requires the array, and it must contain at least one element
            // to pass NotEmpty.
            RuleFor(f => f.CompareArray)
                .NotEmpty()
                .When(filter => filter.CompareMethod == CompareMethodEnum.AttributeCompare)
                .WithMessage(f => $"Entered value is not the correct format for Column : {f.ColumnName}.");
        }
    }
}
