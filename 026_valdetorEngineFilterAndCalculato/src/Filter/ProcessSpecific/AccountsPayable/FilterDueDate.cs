/*
 * Filters accounts-payable cases by their due date. It builds a FilterDeadline with the activity
 * fixed to PayInvoice and the time attribute fixed to DueDate, passing through SearchType and
 * RemoveFilter, and returns that filter's result.
 */
using valdetor.Engine.FilterAndCalculator.Filter.Time;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Standards.AccountsPayable;
using valdetor.Types;
using Newtonsoft.Json;
using System;
using valdetor.Engine.Helpers;

namespace valdetor.Engine.FilterAndCalculator.Filter.ProcessSpecific.AccountsPayable
{
	public class FilterDueDate : IFilter
	{
		public event FilterProgressChangedEventHandler? ProgressEvent;

		public DeadlineSearchType SearchType { get; set; }

		public bool RemoveFilter { get; set; }

		public string ToEnglish(SuperCaseView caseView)
		{
			return null!;
		}

		public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
		{
			return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
		}

		public SuperCaseView Filter(SuperCaseView caseView)
		{
			ArgumentNullException.ThrowIfNull(caseView);

			// An empty view is returned as is, without building the inner filter.
			if (caseView.Rows.Count == 0)
				return caseView;

			var filter = new FilterDeadline()
			{
				RemoveFilter = RemoveFilter,
				ActivityName = AccountsPayableStandardActivities.PayInvoice.Name,
				AttributeTimeName = AccountsPayableStandardAttributes.DueDate.Name,
				SearchType = SearchType,
			};

			// Both rows and progress come from the inner FilterDeadline, and this object's own
			// ProgressEvent is not raised.
			return filter.Filter(caseView);
		}

		public void LoadSettingsFromText(string text)
		{
			// Settings are read as FilterDeadline JSON; only SearchType is taken, RemoveFilter
			// stays as it was, and text that yields null throws.
			FilterDeadline filter = JsonConvert.DeserializeObject<FilterDeadline>(text);
			if (filter == null)
				throw new ValdetorEngineException("Failed to deserialize FilterDeadline settings");

			SearchType = filter.SearchType;
		}

		public string SaveSettingsToString()
		{
			return ValdetorJson.SerializeObject(this);
		}

		/// <summary>
		/// Caps the percent at 100 and logs handler exceptions instead of propagating them.
		/// </summary>
		public void SafelyFireProgressEvent(int percent)
		{
			try
			{
				if (percent > 100)
					percent = 100;

				ProgressEvent?.Invoke(this, percent);
			}
			catch (Exception ex)
			{
				valdetor.SuperLogging.Log.Error(ex, ex.Message ?? "");
			}
		}
	}
}
