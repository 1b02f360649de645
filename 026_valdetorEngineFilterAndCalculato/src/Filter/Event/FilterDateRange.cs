using valdetor.Engine.FilterAndCalculator.Interfaces;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Helpers;
using valdetor.Types;
using Newtonsoft.Json;
using System;
using System.Linq;
using valdetor.SuperLogging;

namespace valdetor.Engine.FilterAndCalculator.Filter.Event
{
	/// <summary>
	/// Keeps or removes cases according to how their event times fall between StartDate and
	/// EndDate. Both dates are whole days and both ends are inclusive.
	/// </summary>
	public class FilterDateRange : IFilter
	{
		/// <summary>
		/// Activity name to look for
		/// </summary>
		[ValdetorSetting(DefaultValue = typeof(string), AttributeRequired = false, Label = "Activity Name", Description = "Activity name", Order = 120)]
		public string ActivityName { get; set; } = string.Empty;

		private const string errorMessage = "Only date value is allowed, the time component should be set to zero";


		/// <summary>
		/// Build the standard constructor, to support creation of the object 
		/// </summary>
		public FilterDateRange(DateTime startDate, DateTime endDate, ETimeFilterType filterType = ETimeFilterType.Contained)
		{
			// Both bounds must be midnight values. Any time of day is rejected, because the
			// comparisons below assume day boundaries.
			if ((startDate).TimeOfDay > TimeSpan.Zero)
				throw new ArgumentOutOfRangeException("startDate", errorMessage);
			if ((endDate).TimeOfDay > TimeSpan.Zero)
				throw new ArgumentOutOfRangeException("endDate", errorMessage);

			StartDate = startDate;
			EndDate = endDate;
			FilterType = filterType;
		}

		/// <summary>
		/// Leaves both dates at default(DateTime), which is midnight and so passes the setter rule.
		/// </summary>
		public FilterDateRange()
		{
		}

		private DateTime _startDate;

		public DateTime StartDate
		{
			get { return _startDate; }
			set
			{
				// Also enforced for JSON loads, which go through this setter. A saved value with a
				// time of day throws on load.
				if (value.TimeOfDay > TimeSpan.Zero)
					throw new ArgumentOutOfRangeException(errorMessage);
				_startDate = value;
			}
		}

		/// <summary>
		/// If the value should be removed instead of being kept.
		/// </summary>
		[ValdetorSetting(Label = "Exclude Cases", Description = "Remove the cases where needed instead of keeping them", Order = 1)]
		public bool RemoveFilter { get; set; }

		private DateTime _endDate;

		public DateTime EndDate
		{
			get { return _endDate; }
			set
			{
				if (value.TimeOfDay > TimeSpan.Zero)
					throw new ArgumentOutOfRangeException(errorMessage);
				_endDate = value;
			}
		}

		public ETimeFilterType FilterType { get; set; }

		/// <summary>
		/// Convert the filter settings to easy to read English sentence.
		/// This can contain any of the filter settings
		/// </summary>
		/// <param name="caseView"></param>
		/// <returns></returns>
		public string ToEnglish(SuperCaseView caseView)
		{
			// This filter currently returns null - English conversion not implemented
			return null;
		}

		public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
		{
			var retVal = new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
			
			return retVal;
		}

		public SuperCaseView Filter(SuperCaseView sourceView)
		{
			var retVal = new SuperCaseView(sourceView.CaseTable);

			// The end day is inclusive because event dates, not times, are compared with it. With
			// EndDate the 10th, an event at 23:59 on the 10th still matches.
			var lessThanEndDateTime = EndDate.Date;
			// The start is compared with full event times against midnight, so the whole start day
			// counts.
			var usedStartDate = StartDate.Date;
			System.Collections.Generic.IEnumerable<SuperCaseRow> cases;

			switch (FilterType)
			{
				//in this filter type, the case has to start AND end within the date range
				case ETimeFilterType.Contained:
					{
						// Treats the first and last events as the case's start and end, which
						// relies on Events being in time order. Empty cases never match.
						cases = sourceView.Rows.Where(c => c.EventCount > 0 &&
							c.Events.First().Time >= usedStartDate &&
							c.Events.Last().Time.Date <= lessThanEndDateTime);
						break;
					}

				//in this filter type, the case has to intersect the date range
				case ETimeFilterType.Intersecting:
					{
						// Overlap test: the case ends on or after the start day and begins on or
						// before the end day.
						cases = sourceView.Rows.Where(c => c.EventCount > 0 &&
							c.Events.Last().Time >= usedStartDate &&
							c.Events.First().Time.Date <= lessThanEndDateTime
						);
						break;
					}

				//in this filter type, the case has to start within the date range
				case ETimeFilterType.Started:
					{
						cases = sourceView.Rows.Where(c => c.EventCount > 0 &&
							c.Events.First().Time >= usedStartDate &&
							c.Events.First().Time.Date <= lessThanEndDateTime
						);
						break;
					}

				//in this filter type, the case has to end within the date range
				case ETimeFilterType.Completed:
					{
						cases = sourceView.Rows.Where(c => c.EventCount > 0 &&
							c.Events.Last().Time >= usedStartDate &&
							c.Events.Last().Time.Date <= lessThanEndDateTime
						);
						break;
					}

				//in this filter type, the case has to contain the given activity in the date range
				case ETimeFilterType.Activity:
					{
						// No EventCount check is needed here, since a case with no events simply
						// finds no match. Only events whose name equals ActivityName exactly
						// count.
						cases = sourceView.Rows.Where(c =>
							c.Events.Where(p => p.Activity == ActivityName &&
										   p.Time >= usedStartDate &&
										   p.Time.Date <= lessThanEndDateTime).Any()
						);
						break;

					}

				//in this filter type, the case has to contain any event in the date range
				case ETimeFilterType.Active:
					{
						// This type tests TimeRaw, not Time, against the same inclusive day range.
						cases = sourceView.Rows.Where(c =>
							c.Events.Where(p => p.TimeRaw >= usedStartDate && p.TimeRaw.Date <= lessThanEndDateTime).Any()
						);
						break;
					}

				default:
					throw new ValdetorEngineException($"Unknown filter type: {FilterType}");
			}

			if (RemoveFilter)
			{
				// cases is a lazy query. It is evaluated here by Except, which also drops
				// duplicate rows while keeping source order.
				var temp = sourceView.Rows.Except(cases);
				retVal.Rows.AddRange(temp.ToArray());
			}
			else
			{
				retVal.Rows.AddRange(cases.ToArray());
			}

			return retVal;
		}

		public string SaveSettingsToString()
		{
			return ValdetorJson.SerializeObject(this);
		}

		public void LoadSettingsFromText(string text)
		{
			// The values are assigned through the validating setters, so a loaded date that is not
			// midnight throws ArgumentOutOfRangeException.
			var loaded = Newtonsoft.Json.JsonConvert.DeserializeObject<FilterDateRange>(text);

			if (loaded == null)
				throw new ValdetorEngineException("Failed to deserialize FilterDateRange settings");

			StartDate = loaded.StartDate;
			EndDate = loaded.EndDate;
			FilterType = loaded.FilterType;
			ActivityName = loaded.ActivityName;
			RemoveFilter = loaded.RemoveFilter;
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
