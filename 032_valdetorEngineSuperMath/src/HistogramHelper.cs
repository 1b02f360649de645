using System.Linq;

namespace valdetor.Engine.SuperMath
{
	using System;

	public class HistogramHelper
	{
		/// <summary>
		/// Calculates the histogram based on manual or automatically derived range.
		/// </summary>
		/// <param name="valueArray">The value array.</param>
		/// <param name="numberOfBins">The number of bins.</param>
		/// <param name="calculationMode">The calculation mode.</param>
		/// <param name="minValue">The manual min value. Only when calculation mode is Manual. Othewrwise ignored</param>
		/// <param name="maxValue">The manual max value. Only when calculation mode is Manual. Othewrwise ignored</param>
		/// <returns></returns>
		public static HistogramBins CalculateHistogram(TimeSpan[] valueArray, int numberOfBins, CalculationModeEnum calculationMode, double minValue, double maxValue, TimeSpanDurationTypeEnum timespanDurationType)
		{
			double[] doubleValueArray = null;
			// In Manual mode the caller's unit is used, so minValue and maxValue must already be
			// expressed in that unit.
			if (calculationMode == CalculationModeEnum.Manual)
			{
				switch (timespanDurationType)
				{
					case TimeSpanDurationTypeEnum.Seconds:
						doubleValueArray = valueArray.Select(p => p.TotalSeconds).ToArray();
						break;
					case TimeSpanDurationTypeEnum.Minutes:
						doubleValueArray = valueArray.Select(p => p.TotalMinutes).ToArray();
						break;
					case TimeSpanDurationTypeEnum.Hours:
						doubleValueArray = valueArray.Select(p => p.TotalHours).ToArray();
						break;
					case TimeSpanDurationTypeEnum.Days:
						doubleValueArray = valueArray.Select(p => p.TotalDays).ToArray();
						break;
					case TimeSpanDurationTypeEnum.Weeks:
						doubleValueArray = valueArray.Select(p => p.TotalDays / 7d).ToArray();
						break;
					default:
						throw new ArgumentException($"Invalid timespanDurationType = {timespanDurationType}");
				}
			}
			else
			{
				// first let's calculate the in seconds
				var allSecondsArray = valueArray.Select(p => p.TotalSeconds).ToArray();

				const int secondsInDay = 24 * 60 * 60;
				const int secondsInHour = 60 * 60;
				const int secondsInMinute = 60;

				// now let's see if the bin width exceeds a day or an hour
				var histogramBins = CalculateRangeAndBinWidth(allSecondsArray, numberOfBins, calculationMode, minValue, maxValue);
				// Auto and FullRange first size the bins in seconds, then pick the largest unit
				// whose bin width exceeds one unit. For example, a 7200 s width gives Hours. The
				// histogram is then rebuilt in that unit, so the first result serves only to
				// choose the unit.
				if (histogramBins.BinWidth > secondsInDay)
				{
					// need to do it in days
					timespanDurationType = TimeSpanDurationTypeEnum.Days;
					doubleValueArray = valueArray.Select(p => p.TotalDays).ToArray();
				}
				else if (histogramBins.BinWidth > secondsInHour)
				{
					// do it in hours
					timespanDurationType = TimeSpanDurationTypeEnum.Hours;
					doubleValueArray = valueArray.Select(p => p.TotalHours).ToArray();
				}
				else if (histogramBins.BinWidth > secondsInMinute)
				{
					// do it in minute
					timespanDurationType = TimeSpanDurationTypeEnum.Minutes;
					doubleValueArray = valueArray.Select(p => p.TotalMinutes).ToArray();
				}
				else
				{
					// do it in seconds
					timespanDurationType = TimeSpanDurationTypeEnum.Seconds;
					doubleValueArray = allSecondsArray;
				}
			}

			// The range is recomputed here on the converted values, which for Auto and FullRange
			// may differ from the seconds-based range by more than a unit change.
			var result = CalculateHistogram(doubleValueArray, numberOfBins, calculationMode, minValue, maxValue);
			result.TimespanDurationType = timespanDurationType;
			return result;
		}

		/// <summary>
		/// Calculates the histogram based on manual or automatically derived range.
		/// </summary>
		/// <param name="valueArray">The value array.</param>
		/// <param name="numberOfBins">The number of bins.</param>
		/// <param name="calculationMode">The calculation mode.</param>
		/// <param name="minValue">The manual min value. Only when calculation mode is Manual. Othewrwise ignored</param>
		/// <param name="maxValue">The manual max value. Only when calculation mode is Manual. Othewrwise ignored</param>
		/// <returns></returns>
		public static HistogramBins CalculateHistogram(double[] valueArray, int numberOfBins, CalculationModeEnum calculationMode, double minValue, double maxValue)
		{
			var histogramBins = CalculateRangeAndBinWidth(valueArray, numberOfBins, calculationMode, minValue, maxValue);

			histogramBins.TooHighCount = 0;
			histogramBins.TooLowCount = 0;

			foreach (var currentValue in valueArray)
			{
				// MaxValue is exclusive: a value equal to it counts as too high, except in FullRange
				// mode, where the range ends at the data maximum and that value goes in the last bin.
				if ((currentValue > histogramBins.MaxValue) || ((currentValue == histogramBins.MaxValue) && (calculationMode != CalculationModeEnum.FullRange)))
				{
					histogramBins.TooHighCount += 1;
				}
				else if (currentValue < histogramBins.MinValue)
				{
					histogramBins.TooLowCount += 1;
				}
				else
				{
					// The bin is the truncated offset divided by the width. For example, Min 10,
					// width 5 and value 23 give bin 2. A zero BinWidth (all values equal) makes
					// this NaN or infinity, and the cast result then fails the range checks.
					int binIndex = (int)((currentValue - histogramBins.MinValue) / histogramBins.BinWidth);
					if (binIndex == histogramBins.NumberOfBins)
					{
						binIndex = histogramBins.NumberOfBins - 1;
					}

					if (binIndex < 0)
					{
						throw new ApplicationException($"binIndex < 0 - {binIndex}");
					}
					else if (binIndex >= histogramBins.NumberOfBins)
					{
						throw new ApplicationException($"binIndex ({binIndex}) >= histogramBins.NumberOfBins ({histogramBins.NumberOfBins})");
					}
					else
					{
						histogramBins.Bins[binIndex] += 1;
					}
				}
			}

			return histogramBins;
		}

		private static HistogramBins CalculateRangeAndBinWidth(double[] valueArray, int numberOfBins, CalculationModeEnum calculationMode, double minValue, double maxValue)
		{
			// let's get the mean and stdev
			var mean = SuperStatistics.Mean(valueArray);
			var median = SuperStatistics.Median(valueArray);
			var stdDev = SuperStatistics.StandardDeviation(valueArray);
			var skewness = SuperStatistics.Skewness(valueArray);
			var minValueFromData = SuperStatistics.Min(valueArray);
			var maxValueFromData = SuperStatistics.Max(valueArray);
			// NumberOfBins is set again in the initializer, so the bin arrays are allocated twice.
			// This is harmless but costs an extra allocation.
			var result = new HistogramBins(numberOfBins)
			{
				Mean = mean,
				Median = median,
				Stdev = stdDev,
				Skewness = skewness,
				NumberOfBins = numberOfBins
			};

			switch (calculationMode)
			{
				case CalculationModeEnum.Auto:
					// let's calculate the min and max values in a smart way
					var outlierFreeValueArray = RemoveOutliers(valueArray);
					var outlierFreeMean = SuperStatistics.Mean(outlierFreeValueArray);
					var outlierFreeStdDev = SuperStatistics.StandardDeviation(outlierFreeValueArray);
					var outlierFreeSkewness = SuperStatistics.Skewness(outlierFreeValueArray);
					var outlierMinValue = SuperStatistics.Min(outlierFreeValueArray);
					var outlierMaxValue = SuperStatistics.Max(outlierFreeValueArray);

					if (outlierFreeSkewness > 0)
					{
						var multiplier = (Math.Abs(outlierFreeSkewness) > 2) ? 0.5 * Math.Abs(outlierFreeSkewness) : 1;
						result.MinValue = outlierFreeMean - (2 * outlierFreeStdDev / multiplier);
						result.MaxValue = outlierFreeMean + (2 * outlierFreeStdDev);
					}
					else
					{
						var multiplier = (Math.Abs(outlierFreeSkewness) > 2) ? 0.5 * Math.Abs(outlierFreeSkewness) : 1;
						result.MinValue = outlierFreeMean - (2 * outlierFreeStdDev);
						result.MaxValue = outlierFreeMean + (2 * outlierFreeStdDev / multiplier);
					}

					// The range is clipped to the trimmed data's extremes so that no bins cover
					// empty space.
					result.MinValue = Math.Max(result.MinValue, outlierMinValue);
					result.MaxValue = Math.Min(result.MaxValue, outlierMaxValue);

					result.BinWidth = (result.MaxValue - result.MinValue) / result.NumberOfBins;
					TryToRoundBinWidth(result);
					break;
				case CalculationModeEnum.Manual:
					result.MinValue = minValue;
					result.MaxValue = maxValue;
					result.BinWidth = (result.MaxValue - result.MinValue) / result.NumberOfBins;
					break;
				case CalculationModeEnum.FullRange:
					result.MinValue = minValueFromData;
					result.MaxValue = maxValueFromData;
					result.BinWidth = (result.MaxValue - result.MinValue) / result.NumberOfBins;
					break;
			}

			return result;
		}

		/// <summary>
		/// A width over 1 is snapped to a nearby multiple of 5, else to the nearest integer, else
		/// to the integer below, when it lies within 10% of that target. For example, 9.6 becomes
		/// 10 and 23 becomes 25. The range is then re-anchored.
		/// </summary>
		private static void TryToRoundBinWidth(HistogramBins histogramBins)
		{
			// Widths of 1 or less keep their exact value and the original MaxValue.
			if (histogramBins.BinWidth <= 1)
			{
				return;
			}

			double iBinWidth = (int)histogramBins.BinWidth;

			double smaller5 = iBinWidth - (iBinWidth % 5);
			double larger5 = smaller5 + 5;

			var larger5diff = Math.Abs(histogramBins.BinWidth - larger5);
			var smaller5diff = Math.Abs(histogramBins.BinWidth - smaller5);

			var closestInt = Math.Round(histogramBins.BinWidth, 0, MidpointRounding.AwayFromZero);
			var floorInt = Math.Round(histogramBins.BinWidth, 0, MidpointRounding.ToZero);
			var closestIntDiff = Math.Abs(histogramBins.BinWidth - closestInt);
			var floorIntDiff = Math.Abs(histogramBins.BinWidth - floorInt);

			var maxDiff = 0.1;

			if ((larger5diff / histogramBins.BinWidth) < maxDiff)
			{
				histogramBins.BinWidth = larger5;
				SetNewMinValue(histogramBins);

			}
			else if ((smaller5diff / histogramBins.BinWidth) < maxDiff)
			{
				histogramBins.BinWidth = smaller5;
				SetNewMinValue(histogramBins);
			}
			else if ((closestIntDiff / histogramBins.BinWidth) < maxDiff)
			{
				histogramBins.BinWidth = closestInt;
				SetNewMinValue(histogramBins);
			}
			else if ((floorIntDiff / histogramBins.BinWidth) < maxDiff)
			{
				histogramBins.BinWidth = floorInt;
				SetNewMinValue(histogramBins);
			}

			// Max is rebuilt from Min and the new width, so the bins exactly tile the range even
			// when nothing was snapped.
			histogramBins.MaxValue = histogramBins.MinValue + (histogramBins.NumberOfBins * histogramBins.BinWidth);
		}

		private static void SetNewMinValue(HistogramBins histogramBins)
		{
			if (!Rounding.IsInt(histogramBins.BinWidth))
			{
				return;
			}
			// Min moves down to a multiple of the integer width. For example, Min 13 and width 5
			// become 10, and -7 becomes -10.
			var newMinValue = (int)(Math.Floor(histogramBins.MinValue / histogramBins.BinWidth) * histogramBins.BinWidth);
			histogramBins.MinValue = newMinValue;
		}

		public static double[] RemoveOutliers(double[] valueArray)
		{
			// first let's get the mean and stdev
			var stdDev = SuperStatistics.StandardDeviation(valueArray);

			// no outliers in this case
			if (stdDev == 0)
			{
				return valueArray;
			}

			var mean = SuperStatistics.Mean(valueArray);
			var minValue = mean - (3 * stdDev);
			var maxValue = mean + (3 * stdDev);
			// The upper bound is exclusive and the lower bound inclusive, mirroring the bin test.
			// If stdDev is 0 the input array itself is returned.
			return valueArray.Where(p => (p >= minValue) && (p < maxValue)).ToArray();
		}
	}
}
