/*
 * Validates a time-between-activities filter with FluentValidation: a Between comparison needs the
 * maximum span at least the minimum, other methods need a compare value, and both activity names
 * must be non-empty.
 */
using FluentValidation;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Duration;
using System;
using System.Collections.Generic;

namespace valdetor.FilterViews.Duration.TimeBetweenActivities
{
	public class FilterTimeBetweenActivitiesValidator : AbstractValidator<FilterTimeBetweenActivities>
	{
		public FilterTimeBetweenActivitiesValidator()
		{
			// Missing spans count as zero days, so a null minimum always passes; a 2-day maximum
			// against a 3-day minimum fails.
			RuleFor(f => f.MaxTimeSpan.GetValueOrDefault().TotalDays)
				.GreaterThanOrEqualTo(f => f.MinTimeSpan.GetValueOrDefault().TotalDays)
				.When(f => f.CompareMethod == CompareMethodEnum.Between)
				.WithMessage("Max Time must be greater than Min Time");

			RuleFor(f => f.CompareValue)
				.NotNull()
				.When(f => f.CompareMethod != CompareMethodEnum.Between)
				.WithMessage("A valid compare value is required.");

			RuleFor(f => f.ActivityName1).NotEmpty();
			RuleFor(f => f.ActivityName2).NotEmpty();
		}
	}
}
