/*
 * Validates a FilterMaxEndTime; NotEmpty fails when EndTime still holds default(DateTime).
 */
using FluentValidation;
using valdetor.Engine.FilterAndCalculator.Filter.Event;

namespace valdetor.FilterViews.Event.MaxEndTime
{
	class FilterMaxEndTimeValidator : AbstractValidator<FilterMaxEndTime>
	{
		public FilterMaxEndTimeValidator()
		{
			RuleFor(c => c.EndTime).NotNull().NotEmpty();
		}
	}
}
