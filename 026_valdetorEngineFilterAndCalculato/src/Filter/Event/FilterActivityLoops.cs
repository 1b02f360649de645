using valdetor.Engine.FilterAndCalculator.Interfaces;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Helpers;
using valdetor.Types;
using Newtonsoft.Json;
using System;
using valdetor.SuperLogging;

namespace valdetor.Engine.FilterAndCalculator.Filter.Event
{
	/// <summary>
	/// Removes repeated activities from each case, either all repeats or only consecutive ones,
	/// according to DeduplicationMethod.
	/// </summary>
	public class FilterActivityLoops : IFilter
	{
		/// <summary>
		/// This method removes all activities in the cases that are deemed as a duplicate.
		/// The method of duplciation measure depends on DedupMethod parameter
		/// </summary>
		public DeduplicationMethodEnum DeduplicationMethod { get; set; } = DeduplicationMethodEnum.GlobalDeduplication;


		/// <summary>
		/// Build the standard constructor, to support creation of the object 
		/// </summary>
		public FilterActivityLoops()
		{
		}


		/// <summary>
		/// Convert the filter settings to easy to read English sentence.
		/// This can contain any of the filter settings
		/// </summary>
		/// <param name="caseView"></param>
		/// <returns></returns>
		public string ToEnglish(SuperCaseView caseView)
		{
			switch (DeduplicationMethod)
			{
				case DeduplicationMethodEnum.DirectlyFollowsDeduplication:
					return "Remove consecutive duplicate activities";
				case DeduplicationMethodEnum.GlobalDeduplication:
					return "Remove all duplicate activities";
			}

			// Any enum value not handled above is described as "N/A" rather than throwing.
			return "N/A";
		}

		public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
		{
			// Always reports NotImplemented. No settings are checked and no suggestion is
			// produced.
			var retVal = new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
			return retVal;
		}

		public SuperCaseView Filter(SuperCaseView sourceView)
		{
			try
			{
				switch (DeduplicationMethod)
				{
					case DeduplicationMethodEnum.DirectlyFollowsDeduplication:
						{
							return sourceView.DeduplicatedCaseviewUsingDirectlyFollows();
						}
					case DeduplicationMethodEnum.GlobalDeduplication:
						{
							return sourceView.DeduplicatedCaseviewUsingGlobalDeduplication();
						}
				}

				// Reached only for enum values outside the two handled cases.
				throw new ValdetorEngineException("Unknown deduplication method");
			}
			finally
			{
				// Runs even when deduplication throws, so listeners always see 100 percent.
				SafelyFireProgressEvent(100);
			}

		}

		public string SaveSettingsToString()
		{
			return ValdetorJson.SerializeObject(this);
		}

		public void LoadSettingsFromText(string text)
		{
			try
			{
				// Any failure, including invalid JSON or a null result, surfaces as
				// ValdetorEngineException. The null case ends up wrapped twice, once here and once
				// in the catch below.
				var filter = JsonConvert.DeserializeObject<FilterActivityLoops>(text);
				// ReSharper disable once ConditionIsAlwaysTrueOrFalse
				if (filter == null)
					throw new ValdetorEngineException("Failed to deserialize FilterActivityLoops settings");
					
				DeduplicationMethod = filter.DeduplicationMethod;
			}
			catch (Exception ex)
			{
				throw new ValdetorEngineException("Error loading settings", ex);
			}
		}

		/// <summary>
		/// Event that will be fired during the process of applying the filter. This is used to provide progress updates to the UI.
		/// </summary>
		public event FilterProgressChangedEventHandler ProgressEvent;

		/// <summary>
		/// Utility function to send progress events but catch any processing errors signalled by the progress event handler.
		/// </summary>
		/// <param name="percent"></param>
		/// <returns></returns> 
		public void SafelyFireProgressEvent(int percent)
		{

			try
			{
				if (percent > 100)
					percent = 100;
				ProgressEvent?.Invoke(this, percent);
			}
			catch (Exception exception)
			{
				Log.Error(exception, exception.Message ?? "");
			}
		}

	}

}
