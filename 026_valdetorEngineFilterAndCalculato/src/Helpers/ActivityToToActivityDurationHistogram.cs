/*
 * Builds a histogram of how long each case takes between two named activities. For each case row
 * it picks one event of each activity by its selection type, skips cases missing either one, turns
 * the gap into the configured unit, and bins the results. Calculate drives this path and calls
 * CalculateDuration and TimeSpanToDouble for each pair.
 */
using System;
using System.Linq;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;

namespace valdetor.Engine.FilterAndCalculator.Helpers
{
	public class ActivityToToActivityDurationHistogram
	{
		public string ActivityName1 { get; set; }

		/// <summary>
		/// By default the gap runs from the first occurrence of ActivityName1 to the last
		/// occurrence of ActivityName2.
		/// </summary>
		public EventSelectionType ActivitySelectionType1 { get; set; } = EventSelectionType.First;

		public string ActivityName2 { get; set; }

		public EventSelectionType ActivitySelectionType2 { get; set; } = EventSelectionType.Last;

		public TimeSpanDurationTypeEnum TimespanDurationType { get; set; } = TimeSpanDurationTypeEnum.Days;

		public int NumberOfBins { get; set; } = 32;

		public CalculationModeEnum CalculationMode { get; set; }

		public double MinValue { get; set; }

		public double MaxValue { get; set; }

		public bool AllowNegative { get; set; } = true;

		public (HistogramBins bins, HistogramTuple[] histogramData) Calculate(SuperCaseView caseView)
		{
			var activityColumnName = caseView.Log.EventTable.ActivityColumnName;
			if (activityColumnName == null)
			{
				throw new ArgumentNullException("caseView.Log.EventTable.ActivityColumnName is not set");
			}

			if (ActivityName1 == null)
			{
				throw new ArgumentNullException("ActivityName1 == null");
			}

			if (ActivityName2 == null)
			{
				throw new ArgumentNullException("ActivityName2 == null");
			}

			// A case is dropped when either activity is not found or its duration is null, so
			// histogramData can be shorter than caseView.Rows or even empty.
			var histogramData = caseView.Rows.Select(c => new
				{
					c,
					// we get the first and last activities from the selected columns
					firstActivity = c.GetFirstOrLastActivity(activityColumnName, ActivityName1, ActivitySelectionType1),
				})
				.Select(a => new
				{
					a,
					lastActivity = a.c.GetFirstOrLastActivity(activityColumnName, ActivityName2, ActivitySelectionType2),
				})
				.Where(a => a.a.firstActivity != null && a.lastActivity != null)
				.Select(a => new
				{
					a,
					// we calculate the duration between the events
					duration = CalculateDuration(a.a.firstActivity, a.lastActivity, AllowNegative),
				})
				.Where(a => a.duration.HasValue)
				.Select(a => new HistogramTuple()
				{
					// and convert the events to histogram data tuples
					XValue = a.duration.Value,
					YValue = 1,
				})
				.ToArray();

			// Each tuple carries YValue 1 and is passed with COUNT, and the unbinned tuples are
			// returned alongside the bins.
			return (HistogramHelperTuple.CalculateHistogram(histogramData, NumberOfBins, CalculationMode, MinValue, MaxValue, EnumAggregateFunction.COUNT), histogramData);
		}

		private double? CalculateDuration(SuperEventRow event1, SuperEventRow event2, bool allowNegative)
		{
			TimeSpan duration;
			// An event exactly at midnight counts as date-only, and both times are then cut to
			// their dates. So an event at 00:00 two days after one at 15:30 gives 2 days rather
			// than about 1.35.
			if (event1.TimeRaw.TimeOfDay == TimeSpan.Zero || event2.TimeRaw.TimeOfDay == TimeSpan.Zero)
			{
				duration = event2.TimeRaw.Date - event1.TimeRaw.Date;
			}
			else
			{
				duration = event2.TimeRaw - event1.TimeRaw;
			}

			// When negatives are not allowed, a second event earlier than the first yields null
			// and the case is left out.
			if (allowNegative || duration >= TimeSpan.Zero)
			{
				return TimeSpanToDouble(duration);
			}

			return null;
		}

		private double? TimeSpanToDouble(TimeSpan duration)
		{
			switch (TimespanDurationType)
			{
			case TimeSpanDurationTypeEnum.Seconds:
				return duration.TotalSeconds;

			case TimeSpanDurationTypeEnum.Minutes:
				return duration.TotalMinutes;

			case TimeSpanDurationTypeEnum.Hours:
				return duration.TotalHours;

			case TimeSpanDurationTypeEnum.Days:
				return duration.TotalDays;

				case TimeSpanDurationTypeEnum.Weeks:
					return duration.TotalDays / 7;

				case TimeSpanDurationTypeEnum.Months:
					// This divisor is 365/12, the mean month length of a 365-day year.
					return duration.TotalDays / 30.416666666666667;

				case TimeSpanDurationTypeEnum.Year:
					return duration.TotalDays / 365;

				// A unit with no case here yields null, which drops the case from the histogram.
				default:
				return null;
			}
		}
	}
}
