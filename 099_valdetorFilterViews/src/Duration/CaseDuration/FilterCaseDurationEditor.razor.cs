/*
 * Edits a case-duration filter: a whole-day minimum and maximum, whether matching cases are kept
 * or removed, and whether a working calendar applies. On initialization the editor fills its day
 * fields either from the case view's duration bounds (add) or from a copy of the existing block's
 * filter (edit). ValidateInputSettings then rebuilds the filter from those day fields, carries
 * over the working-calendar flag, attaches the log's calendar, runs the validator and reports the
 * result to the parent. GetFilter returns whatever filter object is current at that point.
 */
using FluentValidation;
using Microsoft.AspNetCore.Components;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Duration;
using valdetor.Engine.Model.Super;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.FilterViews.Duration.CaseDuration
{
	public partial class FilterCaseDurationEditor : ValdetorFilterEditorBase
	{
		private FilterCaseDuration Filter { get; set; }

		private FilterCaseDurationValidator Validator { get; set; }

		public int MinDays { get; set; }

		public int MaxDays { get; set; }

		public bool RemoveFilter { get; set; }

		/// <summary>
		/// Whether to use working calendar for duration calculation.
		/// </summary>
		private bool UseWorkingCalendarEnabled
		{
			// The filter's own flag wins when it is set; when it is null, the log's default is
			// used, and false is used when neither is available.
			get => Filter?.UseWorkingCalendar ?? EditorWrapper?.CaseView?.Log?.UseWorkingCalendarByDefault ?? false;
		}

		/// <summary>
		/// Handles toggle of the Use Working Calendar checkbox.
		/// </summary>
		private void HandleUseWorkingCalendarChanged(Microsoft.AspNetCore.Components.ChangeEventArgs args)
		{
			if (Filter != null)
			{
				// Nothing changes when Filter is null or the event value is not a bool.
				if (args.Value is bool value)
				{
					Filter.UseWorkingCalendar = value ? true : false;
				}
			}
		}

		protected override void OnInitialized()
		{
			try
			{
				Validator = new FilterCaseDurationValidator();
				SetDefaultValues(EditorWrapper.CaseView);
			}
			catch (Exception ex)
			{
				RaiseException(ex);
			}
		}

		public override Dictionary<string, object> GetParameters(BaseBlock block)
		{
			if ((block as FilterBlock)?.Filter is FilterCaseDuration filter)
			{
				// TotalDays can be fractional, so a 36-hour bound is shown as 1.5.
				return new Dictionary<string, object>
				{
					{ "Min Days", filter.MinTimeSpan.TotalDays},
					{ "Max Days", filter.MaxTimeSpan.TotalDays},
					{ "Cases", filter.RemoveFilter ? "Removed" : "Kept" }
				};
			}
			return new Dictionary<string, object>();
		}

		protected override void SetDefaultValues(SuperCaseView caseView)
		{
			try
			{
				switch (EditorWrapper.SettingsViewState)
				{
					case ESettingsViewState.Add:
						Filter = new FilterCaseDuration
						{
							MinTimeSpan = FilterCaseDuration.GetMinDuration(EditorWrapper.CaseView),
							MaxTimeSpan = FilterCaseDuration.GetMaxDuration(EditorWrapper.CaseView),
						};
						// The cast truncates, so a maximum of 2.9 days becomes 2 here.
						MinDays = (int)Filter.MinTimeSpan.TotalDays;
						MaxDays = (int)Filter.MaxTimeSpan.TotalDays;
						break;
					case ESettingsViewState.Edit:
						// A new object is built so that edits change only this copy, not the
						// filter held by the existing block.
						var existingFilter = ((EditorWrapper.ExistingBlock as FilterBlock).Filter as FilterCaseDuration);
						Filter = new FilterCaseDuration
						{
							MinTimeSpan = existingFilter.MinTimeSpan,
							MaxTimeSpan = existingFilter.MaxTimeSpan,
							RemoveFilter = existingFilter.RemoveFilter,
							UseWorkingCalendar = existingFilter.UseWorkingCalendar,  // IMPORTANT: Preserve UseWorkingCalendar when editing
						};
						MinDays = (int)Filter.MinTimeSpan.TotalDays;
						MaxDays = (int)Filter.MaxTimeSpan.TotalDays;
						// Only the edit path copies RemoveFilter; in add mode the field keeps its
						// current value.
						RemoveFilter = Filter.RemoveFilter;
						break;
				}
			}
			catch (Exception ex)
			{
				RaiseException(ex);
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
				// CRITICAL: Preserve UseWorkingCalendar before creating new Filter object
				var currentUseWorkingCalendar = Filter?.UseWorkingCalendar;

				// The filter is rebuilt from whole days, so any fractional part of a span loaded
				// in edit mode is lost. Fields from the previous object survive only if they are
				// copied back, as the next lines do.
				Filter = new FilterCaseDuration(ETimeInterval.Day, MinDays, MaxDays);
				Filter.RemoveFilter = RemoveFilter;
				Filter.UseWorkingCalendar = currentUseWorkingCalendar;  // Restore the preserved value
				Filter.WorkingCalendar = EditorWrapper?.CaseView?.Log?.WorkingCalendar;
				var response = Validator.Validate(Filter);

				if (!response.IsValid)
				{
					// Messages are set only on failure, but NotifyParent receives the outcome in
					// both cases.
					ValidationErrorMessages = response.Errors.Select(failure => failure.ErrorMessage).ToList();
				}

				NotifyParent(response.IsValid);
			}
			catch (Exception ex)
			{
				RaiseException(ex);
			}
		}

		public override Task AutoGenerateTitle()
		{
			return Task.CompletedTask;
		}
	}

	public class FilterCaseDurationValidator : AbstractValidator<FilterCaseDuration>
	{
		public FilterCaseDurationValidator()
		{
			RuleFor(f => f.MinTimeSpan.TotalDays).GreaterThanOrEqualTo(0);
			RuleFor(f => f.MaxTimeSpan.TotalDays).GreaterThanOrEqualTo(0);
			// For example, Min 5 and Max 3 fails, while equal values pass.
			RuleFor(f => f.MaxTimeSpan.TotalDays).GreaterThanOrEqualTo(f => f.MinTimeSpan.TotalDays).WithMessage("Max Time must be greater than Min Time");
			// This rule fails only when the flag is explicitly true and the filter reports that it
			// cannot use a working calendar; a null or false flag always passes.
			RuleFor(f => f)
				.Must(f => !(f.UseWorkingCalendar == true && !f.CanUseWorkingCalendar()))
				.WithMessage(f => f.GetWorkingCalendarValidationErrorMessage() ?? "UseWorkingCalendar cannot be enabled: the case view does not have a working calendar available.")
				.WithName("UseWorkingCalendar");
		}
	}
}
