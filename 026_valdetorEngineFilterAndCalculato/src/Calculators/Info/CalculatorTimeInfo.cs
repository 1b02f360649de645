/*
 * Computes the dataset time span and case-duration statistics used by CalculatorDataInformation
 * and CalculatorLogInfo. Start and end come from one pass over all events, then each case's
 * duration feeds the largest, smallest, mean and median figures, with SpeedLogger timings written
 * at debug level.
 */
using System;
using System.Linq;
using valdetor.Engine.SuperMath;
using valdetor.Engine.Types;
using valdetor.SuperLogging;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.FilterAndCalculator.Calculators.Info
{
	public class CalculatorTimeInfo : Calculator.CalculatorBase, ICalculator<TimeInfo>
	{
		public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
		{
			return new CalculatorResult(BlockResultTypeEnum.Success);
		}

		public string ToEnglish(SuperCaseView caseView)
		{
			// Returns null: this calculator gives no English description.
			return null;
		}

		public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
		{
			return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
		}

		public TimeInfo Calculate(SuperCaseView caseView)
		{
			if (caseView == null)
				throw new System.InvalidOperationException(
					"CalculatorTimeInfo cannot run: case view is null. Verify that the parent block executed successfully and emitted a populated case view.");

			var speedLogger = new SpeedLogger(nameof(CalculatorTimeInfo));
			if (caseView.Rows.Count == 0)
			{
				// With no cases only Result is set; the time fields keep their defaults.
				return new TimeInfo() { Result = new CalculatorResult(true) };
			}

			var timeInfo = new TimeInfo();

			var events = caseView.GetAllEvents();
			Log.Debug(speedLogger.GetLogText(nameof(caseView.GetAllEvents)));

			// Use StartTime when possible
			if (caseView.Log.HasActivityStartTime)
			{
				var min = DateTime.MaxValue;
				var max = DateTime.MinValue;
				foreach (var row in events)
				{
					if (row.StartTime.HasValue)
					{
						var time = row.StartTime.Value;
						if (time < min)
						{
							min = time;
						}

						if (time > max)
						{
							max = time;
						}
					}

					var time2 = row.TimeRaw;
					if (time2 < min)
					{
						min = time2;
					}

					if (time2 > max)
					{
						max = time2;
					}
				}

				timeInfo.StartTime = min;
				timeInfo.EndTime = max;
			}
			else
			{
				var min = DateTime.MaxValue;
				var max = DateTime.MinValue;
				foreach (var row in events)
				{
					var time = row.TimeRaw;
					if (time < min)
					{
						min = time;
					}

					if (time > max)
					{
						max = time;
					}
				}

				timeInfo.StartTime = min;
				timeInfo.EndTime = max;
			}

			// End minus start, e.g. bounds of 08:00 on one day and 10:30 the next give 1 day 2 h
			// 30 min.
			timeInfo.LogTimeSpan = timeInfo.EndTime - timeInfo.StartTime;

			Log.Debug(speedLogger.GetLogText("Min & Max"));

			var durations = new TimeSpan[caseView.Rows.Count];
			for (var x = 0; x < caseView.Rows.Count; x++)
			{
				durations[x] = caseView.Rows[x].GetCaseDuration();
			}

			Log.Debug(speedLogger.GetLogText("GetDurations"));

			timeInfo.LargestCaseTime = durations.Max();
			timeInfo.SmallestCaseTime = durations.Min();
			// Only the smallest duration is clamped to zero; the largest, mean and median use the
			// raw durations.
			if (timeInfo.SmallestCaseTime.TotalSeconds < 0)
			{
				timeInfo.SmallestCaseTime = TimeSpan.Zero;
			}

			Log.Debug(speedLogger.GetLogText("Min & Max - Durations"));

			// Durations go to the statistics as hours and come back through TimeSpan.FromHours,
			// e.g. 1 h, 2 h and 6 h become [1, 2, 6].
			var hourArray = durations.Select(d => d.TotalHours).ToArray();

			Log.Debug(speedLogger.GetLogText("hourArray"));

			timeInfo.MeanCaseTime = TimeSpan.FromHours(SuperStatistics.Mean(hourArray));
			timeInfo.MedianCaseTime = TimeSpan.FromHours(SuperStatistics.Median(hourArray));

			Log.Debug(speedLogger.GetLogText("DONE"));

			try
			{
				ProgressEvent?.Invoke(100);
			}
			catch (Exception ex)
			{
				Log.Error(ex, ex.Message ?? "");
			}

			return timeInfo;
		}

		public event CalculateProgressChangedEventHandler ProgressEvent;

		public string SaveSettingsToString()
		{
			return string.Empty;
		}

		public void LoadSettingsFromText(string text)
		{
		}
	}
}
