/*
 * Builds six preset date ranges from a supplied reference date and passes whichever range the user
 * picks to the parent through OnDateRangeSelected.
 */
using Microsoft.AspNetCore.Components;
using valdetor.Studio.Types;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace valdetor.FilterViews.Date
{
	public partial class DatePreSelector
	{
		[Parameter]
		public DateTime? CurrentDate { get; set; }

		public List<(DateTime StartDate, DateTime EndDate)> DateSelector { get; set; } = new List<(DateTime StartDate, DateTime EndDate)>();

		[Parameter]
		public EventCallback<(DateTime StartDate, DateTime EndDate)> OnDateRangeSelected { get; set; }

		private async Task HandleSelection((DateTime StartDate, DateTime EndDate) dateRange)
		{
			await OnDateRangeSelected.InvokeAsync(dateRange);
		}

		protected override void OnInitialized()
		{
			// With no CurrentDate the list stays empty and no presets are offered; because this
			// runs only once at initialization, a later change to CurrentDate does not rebuild the
			// list.
			if (CurrentDate.HasValue)
			{
				DateSelector.Add(ValdetorDateRangeHelper.GetThisMonthRange(CurrentDate.Value));
				DateSelector.Add(ValdetorDateRangeHelper.GetLastMonthRange(CurrentDate.Value));
				DateSelector.Add(ValdetorDateRangeHelper.GetThisYearRange(CurrentDate.Value));
				DateSelector.Add(ValdetorDateRangeHelper.GetLastYearRange(CurrentDate.Value));
				DateSelector.Add(ValdetorDateRangeHelper.GetPastXMonthsRange(CurrentDate.Value, 12));
				DateSelector.Add(ValdetorDateRangeHelper.GetPastXMonthsRange(CurrentDate.Value, 3));
			}
		}
	}
}
