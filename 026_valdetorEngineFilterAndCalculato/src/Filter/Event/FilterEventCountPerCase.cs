using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using valdetor.SuperLogging;
using valdetor.Types;

namespace valdetor.Engine.FilterAndCalculator.Filter.Event
{
	public class FilterEventCountPerCase : IFilter
	{
		public event FilterProgressChangedEventHandler ProgressEvent;

		/// <summary>
		/// Both bounds are inclusive. For example, minCount 2 and maxCount 5 keep cases with 2, 3,
		/// 4 or 5 events.
		/// </summary>
		public FilterEventCountPerCase(int minCount, int maxCount)
		{
			MinCount = minCount;
			MaxCount = maxCount;
		}

		public FilterEventCountPerCase()
		{
		}

		/// <summary>
		/// MaxCount defaults to 0, so a filter built with the parameterless constructor keeps only
		/// cases with zero events until MaxCount is set.
		/// </summary>
		public int MinCount { get; set; } = 0;

		public int MaxCount { get; set; }

		public string ToEnglish(SuperCaseView caseView)
		{
			return null;
		}

		public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
		{
			return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
		}

		/// <summary>
		/// this is the main function of the class that actually does the work
		/// of filtering a working copy of the data that you pass to it
		/// </summary>
		/// <param name="sourceView">
		/// A working copy of the data in the SSAS as a set of tables
		/// </param>
		/// <returns>
		/// The caseView with the filtered data
		/// </returns>
		public SuperCaseView Filter(SuperCaseView sourceView)
		{
			// The new view shares the source case table, and whole case rows are reused without
			// touching their events.
			var filterView = new SuperCaseView(sourceView.CaseTable);

			// A case is kept or dropped as a whole, and its events are never trimmed.
			var caseRows = sourceView.Rows.Where(c => c.EventCount >= MinCount && c.EventCount <= MaxCount);
			filterView.Rows.AddRange(caseRows.ToArray());
			return filterView;
		}

		/// <summary>
		/// this method serializes the filter definition that the user has
		/// chosen for this work so that it can be saved with the project.
		/// </summary>
		/// <returns>
		/// The filter configuration as a string.
		/// </returns>
		public string SaveSettingsToString()
		{
			return ValdetorJson.SerializeObject(this);
		}

		/// <summary>
		/// this method takes a string as saved through the GUI dialog for this filter and
		/// deserializes it so that we can recreate the filter definition that the user has
		/// chosen for this work.
		/// </summary>
		/// <param name="text">
		/// The saved filter configuration as saved with the project.
		/// This version of the filter just makes sure that the data we have back is not null
		/// </param>
		public void LoadSettingsFromText(string text)
		{
			var settings = JsonConvert.DeserializeObject<FilterEventCountPerCase>(text);

			if ( settings == null )
			{
				throw new ValdetorEngineException("Failed to deserialize FilterEventCountPerCase settings");
			}

			// Fields are copied onto this instance rather than replacing it.
			MinCount = settings.MinCount;
			MaxCount = settings.MaxCount;
		}

		/// <summary>
		/// This is a small helper function to make sure that our
		/// calls to the progress event do not cause our filter to fail.
		/// Also we limit the percentage to 100% max.
		/// </summary>
		/// <param name="percent"></param>
		public void SafelyFireProgressEvent(int percent)
		{
			try
			{
				if ( percent > 100 )
				{
					percent = 100;
				}
				this.ProgressEvent?.Invoke(this, percent);
			}
			catch ( Exception progressException )
			{
				Log.Error(progressException, progressException.Message ?? "");
			}
		}
	}
}
