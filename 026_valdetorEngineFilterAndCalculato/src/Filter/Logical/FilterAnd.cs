/*
 * Applies a nested SuperFilterList to a view. It persists that list by storing the list's own
 * serialized settings in FilterListSettings, which is then written out with the rest of the object
 * as JSON.
 */
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace valdetor.Engine.FilterAndCalculator.Filter.Logical
{
	public class FilterAnd : IFilter
	{
		public string FilterListSettings { get; set; }

		/// <summary>
		/// The list itself is excluded from JSON, so SaveSettingsToString first refreshes
		/// FilterListSettings from it; without that step the saved text would hold stale or null
		/// list settings.
		/// </summary>
		[JsonIgnore]
		public SuperFilterList FilterList { get; set; } = new SuperFilterList();

		public event FilterProgressChangedEventHandler ProgressEvent;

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
			// An empty list returns the input view itself and fires no progress event.
			if (FilterList.List.Count == 0)
				return caseView;

			var retVal = FilterList.Execute(caseView);

			var fireEvent = ProgressEvent;
			fireEvent?.Invoke(this, 100);
			return retVal;
		}

		public void LoadSettingsFromText(string text)
		{
			FilterAnd? settings = JsonConvert.DeserializeObject<FilterAnd>(text);

			// Missing or null list settings leave the current list untouched.
			if ((settings == null) || (settings.FilterListSettings == null))
				return;

			FilterList.LoadSettingsFromText(settings.FilterListSettings);
		}

		public string SaveSettingsToString()
		{
			FilterListSettings = FilterList.SaveSettingsToString();
			return ValdetorJson.SerializeObject(this);
		}
	}
}
