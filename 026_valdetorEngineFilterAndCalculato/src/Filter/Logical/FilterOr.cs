/*
 * Returns the union of the rows matched by any child filter. Every child is run against the
 * original view, not against another child's output. Settings are saved as an OrFilterSettings
 * holding one FilterSettings per child, and on load each child is rebuilt through
 * FilterSettings.CreateFilterFromSettings in the same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Types.Helpers;
using valdetor.Engine.Helpers;
using valdetor.Engine.FilterAndCalculator.Filter.Logical;
using valdetor.Engine.Model.Super;
using Newtonsoft.Json;

namespace valdetor.Engine.FilterAndCalculator.Filter.Logical
{
	public class FilterOr : IFilter
	{
		public List<IFilter> FilterList { get; set; }

		public event FilterProgressChangedEventHandler ProgressEvent;

		public FilterOr()
		{
			FilterList = new List<IFilter>();
		}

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
			// With no children nothing is filtered; a single child filter is applied on its own.
			if (FilterList.Count == 0)
			{
				return caseView;
			}

			// The first child's rows seed the result, so its rows come first in the combined list.
			var caseList = FilterList[0].Filter(caseView).Rows;

			for (int i = 1; i < FilterList.Count; i++)
			{
				var cases = FilterList[i].Filter(caseView).Rows;
				// Null or empty results are skipped rather than unioned.
				if (cases != null && cases.Count > 0)
				{
					// Union drops duplicates using the rows' default equality, so a row matched by
					// several children is kept once.
					caseList = caseList.Union(cases).ToList();
				}
			}
			var retVal = new SuperCaseView(caseView.CaseTable, caseList);

			var fireEvent = ProgressEvent;
			fireEvent?.Invoke(this, 100);
			return retVal;
		}

		public void LoadSettingsFromText(string text)
		{
			// The list is cleared first, so loading replaces the children; text that deserializes
			// to null leaves the filter with no children.
			FilterList.Clear();
			OrFilterSettings filterSettings = JsonConvert.DeserializeObject<OrFilterSettings>(text);

			if (filterSettings != null)
			{
				foreach (FilterSettings filter in filterSettings.FilterList)
				{
					IFilter filterObject = FilterSettings.CreateFilterFromSettings(filter);

					FilterList.Add(filterObject);
				}
			}
		}

		public string SaveSettingsToString()
		{
			var filterSettings = new OrFilterSettings();
			foreach (IFilter filter in FilterList)
			{
				var settings = new FilterSettings(filter);
				filterSettings.FilterList.Add(settings);
			}
			return ValdetorJson.SerializeObject(filterSettings);
		}
	}

	/// <summary>
	/// Serialized shape for FilterOr: a list of per-child settings, initialised empty so
	/// SaveSettingsToString can add to it directly.
	/// </summary>
	public class OrFilterSettings
	{
		public OrFilterSettings()
		{
			FilterList = new List<FilterSettings>();
		}

		public List<FilterSettings> FilterList { get; set; }
	}
}
