/*
 * Edits a FilterMaxEndTime, the filter that holds an event end-time limit. OnInitialized seeds a
 * new filter and validator through SetDefaultValues, taking the value from the case view's events
 * when adding or from the existing block when editing. HandleOnEndDateChanged updates EndTime from
 * input, ValidateInputSettings reports validity to the parent, and GetFilter returns that same
 * instance.
 */
using FluentValidation;
using FluentValidation.Results;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Event;
using valdetor.Engine.Model.Super;
using valdetor.SuperLogging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.FilterViews.Event.MaxEndTime
{
	public partial class FilterMaxEndTimeEditor : ValdetorFilterEditorBase
	{
		FilterMaxEndTime Filter { get; set; }

		FilterMaxEndTimeValidator FilterValidator { get; set; }

		protected override void OnInitialized()
		{
			try
			{
				SetDefaultValues(EditorWrapper.CaseView);
			}
			catch (Exception exception)
			{
				RaiseException(exception);
			}
		}

		public override Task AutoGenerateTitle()
		{
			return Task.CompletedTask;
		}

		public override Dictionary<string, object> GetParameters(BaseBlock block)
		{
			// Any block other than a FilterBlock holding a FilterMaxEndTime yields null.
			var filter = (block as FilterBlock)?.Filter as FilterMaxEndTime;
			if (filter != null)
			{
				// Invariant culture fixes the English month abbreviation, followed by a comma, the
				// day without padding and a four-digit year.
				return new Dictionary<string, object>() { { "End Date", filter.EndTime.ToString("MMM, d yyyy", CultureInfo.InvariantCulture) } };
			}
			return null;
		}

		protected override void SetDefaultValues(SuperCaseView caseView)
		{
			Filter = new FilterMaxEndTime();
			FilterValidator = new FilterMaxEndTimeValidator();
			switch (EditorWrapper.SettingsViewState)
			{
				case ESettingsViewState.Add:
					// Adding defaults to one day past the latest event across all rows, so a
					// latest event at 09:00 gives 09:00 the next day.
					var minMaxDates = caseView.Rows.SelectMany(p => p.Events).OrderBy(e => e.Time).Select(e => e.Time);
					if (minMaxDates.Any())
					{
						Filter.EndTime = minMaxDates.Last().AddDays(1);
					}
					else
					{
						Filter.EndTime = DateTime.UtcNow;
					}
					break;
				case ESettingsViewState.Edit:
					// An existing block of another type makes these casts fail, and OnInitialized
					// passes the exception to RaiseException.
					var existingBlock = (EditorWrapper.ExistingBlock as FilterBlock);
					var filter = existingBlock.Filter as FilterMaxEndTime;
					Filter.EndTime = filter.EndTime;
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
				ValidationResult result = FilterValidator.Validate(Filter);

				if (!result.IsValid)
				{
					// Error messages are replaced only when validation fails.
					ValidationErrorMessages = result.Errors.Select(failure => failure.ErrorMessage).ToList();
					NotifyParent(result.IsValid);
				}
				else
				{
					NotifyParent(result.IsValid);
				}
			}
			catch (Exception exception)
			{
				RaiseException(exception);
			}
		}

		void HandleOnEndDateChanged(ChangeEventArgs args)
		{
			try
			{
				if (args != null)
				{
					if (args.Value != null)
					{
						// Input that cannot be parsed leaves EndTime at its previous value.
						if (DateTime.TryParse(args.Value.ToString(), out DateTime endDate))
						{
							Filter.EndTime = endDate;
						}
					}
				}
			}
			catch (Exception exception)
			{
				RaiseException(exception);
			}
		}
	}
}
