/*
 * Validates a FilterMinStartTime; NotEmpty fails when StartTime still holds default(DateTime).
 */
using FluentValidation;
using valdetor.Engine.FilterAndCalculator.Filter.Event;

namespace valdetor.FilterViews.Event.MinStartTime
{
	class FilterMinStartTimeValidator : AbstractValidator<FilterMinStartTime>
	{
		public FilterMinStartTimeValidator()
		{
			RuleFor(c => c.StartTime).NotNull().NotEmpty();
		}
	}
}
