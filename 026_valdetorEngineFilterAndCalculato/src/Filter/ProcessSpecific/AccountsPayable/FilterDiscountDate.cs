/*
 * Filters accounts-payable cases by their discount date. It delegates to a FilterDeadline whose
 * activity is fixed to PayInvoice and whose time attribute is fixed to DiscountDate, and passes
 * through only SearchType and RemoveFilter.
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
	public class FilterDiscountDate : IFilter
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

			// An empty view is returned before any FilterDeadline is built.
			if (caseView.Rows.Count == 0)
				return caseView;

			var filter = new FilterDeadline()
			{
				RemoveFilter = RemoveFilter,
				ActivityName = AccountsPayableStandardActivities.PayInvoice.Name,
				AttributeTimeName = AccountsPayableStandardAttributes.DiscountDate.Name,
				SearchType = SearchType,
			};

			// The result comes entirely from the inner FilterDeadline; this object's ProgressEvent
			// is not raised here.
			return filter.Filter(caseView);
		}

		public void LoadSettingsFromText(string text)
		{
			// The text is read as FilterDeadline JSON and only SearchType is copied, so
			// RemoveFilter keeps its current value. Text that yields null throws.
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
		/// Caps the percent at 100 and logs handler exceptions instead of rethrowing them.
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
