/*
 * Validates a date filter: the activity or attribute name is required only when FilterType selects
 * it, and at least one date selection must be present.
 */
using System;
using FluentValidation;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Date;

namespace valdetor.FilterViews.Date
{
    internal class FilterDateValidator: AbstractValidator<FilterDate>
    {
        public FilterDateValidator()
        {
            RuleFor(f => f.ActivityName).NotEmpty().NotNull().WithMessage("'Activity Value' must not be empty.").When(f => f.FilterType == ETimeFilterType.Activity);
            RuleFor(f => f.AttributeName).NotEmpty().NotNull().WithMessage("'Attribute Value' must not be empty.").When(f => f.FilterType == ETimeFilterType.Attribute);
            // Each date rule applies only when the other date is null: neither date fails both
            // rules, either one passes.
            RuleFor(f => f.StartDateSelection).NotNull().When(f => f.EndDateSelection == null);
            RuleFor(f => f.EndDateSelection).NotNull().When(f => f.StartDateSelection == null);
        }
    }
}
