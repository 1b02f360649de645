/*
 * Edits a FilterMinStartTime, the filter that holds an event start-time limit. OnInitialized seeds
 * a new filter and validator through SetDefaultValues, using the earliest event time when adding
 * or the existing block's value when editing. ValidateInputSettings runs the validator and
 * notifies the parent of the result, while GetFilter returns the same instance the editor changed.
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

namespace valdetor.FilterViews.Event.MinStartTime
{
	public partial class FilterMinStartTimeEditor : ValdetorFilterEditorBase
	{
		FilterMinStartTime Filter { get; set; }

		FilterMinStartTimeValidator FilterValidator { get; set; }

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
			// Any other block type yields an empty dictionary rather than null.
			var filter = (block as FilterBlock)?.Filter as FilterMinStartTime;
			if (filter != null)
			{
				// Invariant culture gives the English month abbreviation, the day without padding
				// and a four-digit year, with no comma.
				return new Dictionary<string, object>() { { "Start Date", filter.StartTime.ToString("MMM d yyyy", CultureInfo.InvariantCulture) } };
			}
			return new Dictionary<string, object>();
		}

		protected override void SetDefaultValues(SuperCaseView caseView)
		{
			Filter = new FilterMinStartTime();
			FilterValidator = new FilterMinStartTimeValidator();
			switch (EditorWrapper.SettingsViewState)
			{
				case ESettingsViewState.Add:
					// Adding defaults to the earliest event time across all rows, so no event
					// falls before it; with events at 08:00 and 14:00 the start is 08:00.
					var startTimeEnumerable = caseView.Rows.SelectMany(p => p.Events).OrderBy(e => e.Time).Select(e => e.Time);
					if (startTimeEnumerable.Any())
					{
						Filter.StartTime = startTimeEnumerable.First();
					}
					else
					{
						// With no events at all, the current UTC time is used.
						Filter.StartTime = DateTime.UtcNow;
					}
					break;
				case ESettingsViewState.Edit:
					var existingBlock = (EditorWrapper.ExistingBlock as FilterBlock);
					var filter = existingBlock.Filter as FilterMinStartTime;
					Filter.StartTime = filter.StartTime;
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
					ValidationErrorMessages = result.Errors.Select(failure => failure.ErrorMessage).ToList();
				}
				NotifyParent(result.IsValid);
			}
			catch (Exception exception)
			{
				RaiseException(exception);
			}
		}
	}
}
