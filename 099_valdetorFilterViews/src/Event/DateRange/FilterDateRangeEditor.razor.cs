/*
 * Edits a date-range filter. SetDefaultValues creates the working FilterDateRange and its
 * FluentValidation validator, maps the ETimeFilterType choices, and collects the distinct activity
 * names in the case view. When adding, it seeds the dates from the earliest and latest event; when
 * editing, it copies every setting from the existing block. The UI handlers then change the
 * working filter in place. ValidateInputSettings runs the validator and passes the result to
 * NotifyParent, and GetParameters turns a saved block's filter into labelled summary entries.
 */
using FluentValidation;
using FluentValidation.Results;
using Microsoft.AspNetCore.Components;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Event;
using valdetor.Engine.Model.Super;
using valdetor.Shared.Extensions;
using valdetor.SuperLogging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.FilterViews.Event.DateRange
{
	public partial class FilterDateRangeEditor : ValdetorFilterEditorBase
	{
		private FilterDateRange Filter { get; set; }
		private FilterDateRangeValidator FilterValidator { get; set; }

		public Dictionary<int, string> FilterTypes { get; set; }
		private List<string> ActivityNames { get; set; }

		protected override void OnInitialized()
		{
			try
			{
				SetDefaultValues(EditorWrapper.CaseView);
			}
			catch (Exception ex)
			{
				RaiseException(ex);
			}
		}

		public override Dictionary<string, object> GetParameters(BaseBlock block)
		{
			var existingBlockFilter = block as FilterBlock;
			// There is no null check, so a block that is not a FilterBlock holding FilterDateRange
			// throws on the next access.
			var settings = existingBlockFilter.Filter as FilterDateRange;

			// Dates use a fixed pattern under the invariant culture, giving an abbreviated month,
			// the day without a leading zero and the four-digit year, whatever the user's locale.
			var result = new Dictionary<string, object>()
			{
				{"Start Date", settings.StartDate.ToString("MMM d yyyy", CultureInfo.InvariantCulture)},
				{"End Date", settings.EndDate.ToString("MMM d yyyy", CultureInfo.InvariantCulture)},
				{"Filter Type", settings.FilterType.GetEnumName()},
			};

			if (!string.IsNullOrEmpty(settings.ActivityName))
			{
				result.Add("Activity Name", settings.ActivityName);
			}

			// The summary shows "Removed" when RemoveFilter is true and "Kept" otherwise.
			result.Add("Cases", settings.RemoveFilter ? "Removed" : "Kept");

			return result;
		}

		protected override void SetDefaultValues(SuperCaseView caseView)
		{
			Filter = new FilterDateRange();
			FilterValidator = new FilterDateRangeValidator();

			// Maps each ETimeFilterType's integer value to its name.
			FilterTypes = Enum.GetValues(typeof(ETimeFilterType))
				.Cast<ETimeFilterType>()
				.ToDictionary(t => (int)t, t => t.ToString());

			SetActivityNames(caseView.Rows);

			switch (EditorWrapper.SettingsViewState)
			{
				case ESettingsViewState.Add:

					Filter.FilterType = ETimeFilterType.Contained;

					// Flattens every event of every row and sorts by time, so First and Last give
					// the earliest and latest event. The deferred query runs again for Any, First
					// and Last.
					var times = caseView.Rows.SelectMany(p => p.Events).OrderBy(e => e.Time).Select(e => e.Time);
					if (times.Any()) {
						// Only the date part is kept, which drops the time of day.
						Filter.StartDate = times.First().Date;
						Filter.EndDate = times.Last().Date;
					} else {
						// With no events both dates stay at DateTime's default, which the NotEmpty
						// rules reject until the user picks dates.
						Filter.StartDate = default;
						Filter.EndDate = default;
					}

					Filter.ActivityName = string.Empty;

					break;
				case ESettingsViewState.Edit:

					var blockFilter = (EditorWrapper.ExistingBlock as FilterBlock).Filter as FilterDateRange;
					Filter.FilterType = blockFilter.FilterType;
					Filter.StartDate = blockFilter.StartDate;
					Filter.EndDate = blockFilter.EndDate;
					Filter.ActivityName = blockFilter.ActivityName;
					// RemoveFilter is copied only here; when adding, it keeps the constructor's
					// value.
					Filter.RemoveFilter = blockFilter.RemoveFilter;

					break;
			}
		}

		protected override IFilter GetFilter()
		{
			return Filter;
		}

		public override void ValidateInputSettings()
		{
			try
			{
				ValidationResult results = FilterValidator.Validate(Filter);
				if (!results.IsValid)
				{
					// Each failure's message is stored before the parent is told the input is
					// invalid; on success the list is left as it was.
					ValidationErrorMessages = results.Errors.Select(failure => failure.ErrorMessage).ToList();
					NotifyParent(results.IsValid);
					return;
				}

				NotifyParent(results.IsValid);
			}
			catch (Exception ex)
			{
				RaiseException(ex);
			}
		}

		private void SetActivityNames(IEnumerable<SuperCaseRow> rows)
		{
			try
			{
				// Groups all events by Activity so each name appears once, then sorts, e.g. events
				// A, B, A give [A, B].
				var activityNames = rows
					.SelectMany(row => row.Events, (row, r) => new { row, r })
					.GroupBy(a => a.r.Activity, a => a.r)
					.OrderBy(activityGroup => activityGroup.Key)
					.Select(activityGroup => activityGroup.Key);

				ActivityNames = activityNames.ToList();
			}
			catch (Exception ex)
			{
				RaiseException(ex);
			}
		}

		private void OnTimeFilterChanged(ETimeFilterType result)
		{
			try
			{
				Filter.FilterType = result;

				// Leaving Activity clears the name, so the summary and the conditional rule see no
				// stale value.
				if (Filter.FilterType != ETimeFilterType.Activity)
				{
					Filter.ActivityName = string.Empty;
				}
			}
			catch (Exception ex)
			{
				RaiseException(ex);
			}
		}


		private void HandleOnStartDateChanged(ChangeEventArgs args)
		{
			try
			{
				// Missing or unparseable input is ignored and the previous start date stays;
				// parsing follows the current culture.
				if (args != null && args.Value != null && DateTime.TryParse(args.Value.ToString(), out DateTime result))
				{
					Filter.StartDate = result;
				}
			}
			catch (Exception ex)
			{
				RaiseException(ex);
			}
		}

		private void HandleOnEndDateChanged(ChangeEventArgs args)
		{
			try
			{
				// As with the start date, bad input keeps the last valid end date.
				if (args != null && args.Value != null && DateTime.TryParse(args.Value.ToString(), out DateTime result))
				{
					Filter.EndDate = result;
				}
			}
			catch (Exception ex)
			{
				RaiseException(ex);
			}
		}

        /// <summary>
        /// Completes at once without generating a title.
        /// </summary>
        public override Task AutoGenerateTitle()
        {
            return Task.CompletedTask;
        }
    }

	/// <summary>
	/// Class FilterDateRangeValidator.
	/// Implements the <see cref="FluentValidation.AbstractValidator{valdetor.Engine.FilterAndCalculator.Filter.Event.FilterDateRange}" />
	/// </summary>
	/// <seealso cref="FluentValidation.AbstractValidator{valdetor.Engine.FilterAndCalculator.Filter.Event.FilterDateRange}" />
	internal class FilterDateRangeValidator : AbstractValidator<FilterDateRange>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="FilterDateRangeValidator"/> class.
		/// </summary>
		public FilterDateRangeValidator()
		{
			RuleFor(c => c.FilterType).NotNull().NotEmpty();
			// NotEmpty rejects DateTime's default, so an unset date fails.
			RuleFor(c => c.StartDate).NotNull().NotEmpty();
			RuleFor(c => c.EndDate).NotNull().NotEmpty();
			// The comparison is strict, so equal dates fail; if every event falls on one day, the
			// default dates from adding stay invalid until the end date moves.
			RuleFor(c => c.EndDate).GreaterThan(c => c.StartDate).WithMessage("'End Date' must be greater than 'Start Date'");
			// ActivityName is required only when FilterType is Activity.
			RuleFor(c => c.ActivityName).NotEmpty().When(c => c.FilterType == ETimeFilterType.Activity);
		}
	}
}
