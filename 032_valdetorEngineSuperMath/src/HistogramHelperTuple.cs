/*
 * Builds a histogram whose bins hold an aggregate of Y values, with each tuple's X value choosing
 * the bin. CalculateHistogram first derives MinValue, MaxValue and BinWidth from the X values
 * alone, then routes each Y into TooLowList, TooHighList or one of BinLists. Finally Aggregate
 * collapses every list into Bins, TooLowCount and TooHighCount. In Auto mode the range comes from
 * outlier-trimmed statistics, and TryToRoundBinWidth may snap the width, lower MinValue and
 * recompute MaxValue.
 */
using System.Linq;

namespace valdetor.Engine.SuperMath
{
	using System;
	using System.Collections.Generic;

	public class HistogramHelperTuple
	{
		/// <summary>
		/// Calculates the histogram based on manual or automatically derived range.
		/// </summary>
		/// <param name="tupleArray">The value array.</param>
		/// <param name="numberOfBins">The number of bins.</param>
		/// <param name="calculationMode">The calculation mode.</param>
		/// <param name="minValue">The manual min value. Only when calculation mode is Manual. Othewrwise ignored</param>
		/// <param name="maxValue">The manual max value. Only when calculation mode is Manual. Othewrwise ignored</param>
		/// <returns></returns>
		public static HistogramBins CalculateHistogram(HistogramTuple[] tupleArray, int numberOfBins, CalculationModeEnum calculationMode, double minValue, double maxValue, EnumAggregateFunction aggregateFunction)
		{
			var histogramBins = CalculateRangeAndBinWidth(tupleArray.Select(p => p.XValue).ToArray(), numberOfBins, calculationMode, minValue, maxValue);

			histogramBins.TooHighCount = 0;
			histogramBins.TooLowCount = 0;

			foreach (var currentValue in tupleArray)
			{
				// As in HistogramHelper, FullRange keeps the data maximum in the last bin.
				if ((currentValue.XValue > histogramBins.MaxValue) || ((currentValue.XValue == histogramBins.MaxValue) && (calculationMode != CalculationModeEnum.FullRange)))
				{
					histogramBins.TooHighList.Add(currentValue.YValue);
				}
				else if (currentValue.XValue < histogramBins.MinValue)
				{
					histogramBins.TooLowList.Add(currentValue.YValue);
				}
				else
				{
					// Since X is at least MinValue here, the int cast floors; MinValue 10, width 5
					// and X 17 give 1.4, so bin 1.
					int binIndex = (int)((currentValue.XValue - histogramBins.MinValue) / histogramBins.BinWidth);
					if (binIndex < 0)
					{
						throw new ApplicationException($"binIndex < 0 - {binIndex}");
					}
					else
					if (binIndex == histogramBins.NumberOfBins)
					{
						// An index equal to NumberOfBins comes from X at MaxValue in FullRange
						// mode; with range 0 to 10 and 5 bins, X 10 gives 5 and goes to bin 4.
						binIndex = histogramBins.NumberOfBins - 1;
					}

					
					if (binIndex >= histogramBins.NumberOfBins)
					{
						throw new ApplicationException($"binIndex ({binIndex}) >= histogramBins.NumberOfBins ({histogramBins.NumberOfBins})");
					}
					else
					{
						histogramBins.BinLists[binIndex].Add(currentValue.YValue);
					}
				}
			}

			// The counts become the aggregate of the out-of-range Y values, so with Sum they hold
			// sums rather than tallies.
			histogramBins.TooHighCount = Aggregate(histogramBins.TooHighList, aggregateFunction);
			histogramBins.TooLowCount = Aggregate(histogramBins.TooLowList, aggregateFunction);

			for (int index = 0; index < histogramBins.NumberOfBins; index++)
			{
				histogramBins.Bins[index] = Aggregate(histogramBins.BinLists[index], aggregateFunction);
			}

			return histogramBins;
		}

		private static double Aggregate(List<double> valueList, EnumAggregateFunction aggregateFunction)
		{
			// An empty list yields 0 under every function, so an empty bin reads 0 even for Min or
			// Average, and the SuperStatistics calls below never get an empty array.
			if (valueList.Count == 0)
			{
				return 0;
			}

			switch (aggregateFunction)
			{
				// All three count kinds ignore the Y values themselves; for Y values 2, 4 and 9
				// they give 3, while Sum gives 15.
				case EnumAggregateFunction.CaseCount:
				case EnumAggregateFunction.EventCount:
				case EnumAggregateFunction.Count:
					return valueList.Count;
				case EnumAggregateFunction.Sum:
					return valueList.Sum();
				case EnumAggregateFunction.Average:
					return SuperStatistics.Mean(valueList.ToArray());
				case EnumAggregateFunction.Max:
					return SuperStatistics.Max(valueList.ToArray());
				case EnumAggregateFunction.Min:
					return SuperStatistics.Min(valueList.ToArray());
				case EnumAggregateFunction.Median:
					return SuperStatistics.Median(valueList.ToArray());
				default:
					return 0;
			}
		}

		/// <summary>
		/// Fills Mean, Median, Stdev and Skewness from all X values, then sets MinValue, MaxValue
		/// and BinWidth by mode; a mode not listed leaves all three at 0.
		/// </summary>
		private static HistogramBins CalculateRangeAndBinWidth(double[] valueArray, int numberOfBins, CalculationModeEnum calculationMode, double minValue, double maxValue)
		{
			// let's get the mean and stdev
			var mean = SuperStatistics.Mean(valueArray);
			var median = SuperStatistics.Median(valueArray);
			var stdDev = SuperStatistics.StandardDeviation(valueArray);
			var skewness = SuperStatistics.Skewness(valueArray);
			var minValueFromData = SuperStatistics.Min(valueArray);
			var maxValueFromData = SuperStatistics.Max(valueArray);
			// Throws ArgumentException when numberOfBins is not above zero; the initializer
			// assigns NumberOfBins again, which allocates fresh Bins and lists.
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

					// Strong skew pulls in the bound on the short-tailed side: mean 50, stdev 10
					// and skewness 4 give multiplier 2, so MinValue 40 and MaxValue 70; skewness
					// of size 2 or less gives mean plus or minus two stdev.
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

					// Clamping keeps the bounds inside the trimmed data before any rounding.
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
				// FullRange spans the untrimmed X data, so with the loop's equality rule the
				// maximum X lands in the last bin.
				case CalculationModeEnum.FullRange:
					result.MinValue = minValueFromData;
					result.MaxValue = maxValueFromData;
					result.BinWidth = (result.MaxValue - result.MinValue) / result.NumberOfBins;
					break;
			}

			return result;
		}

		/// <summary>
		/// Candidates are tried in order: the multiple of 5 above the integer part, the one at or
		/// below it, the nearest integer, then the truncated one; the first within 10 percent of
		/// the width wins. Width 9.3 becomes 10, while 7.3 skips 5 and 10 and becomes 7.
		/// </summary>
		private static void TryToRoundBinWidth(HistogramBins histogramBins)
		{
			// Widths of 1 or less leave MinValue and MaxValue untouched.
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

			// MaxValue is reset so the range spans exactly NumberOfBins widths from the possibly
			// lowered MinValue; MinValue 10, width 10 and 5 bins give 60, which can lie past the
			// clamped data maximum.
			histogramBins.MaxValue = histogramBins.MinValue + (histogramBins.NumberOfBins * histogramBins.BinWidth);
		}

		private static void SetNewMinValue(HistogramBins histogramBins)
		{
			if (!Rounding.IsInt(histogramBins.BinWidth))
			{
				return;
			}
			// Min moves down to a multiple of the integer width (13 gives 10 and -7 gives -10 for width 5).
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
				// With zero spread the input array itself is returned, not a copy.
				return valueArray;
			}

			var mean = SuperStatistics.Mean(valueArray);
			var minValue = mean - (3 * stdDev);
			var maxValue = mean + (3 * stdDev);
			// For mean 50 and stdev 10 this keeps values from 20 up to but not including 80.
			return valueArray.Where(p => (p >= minValue) && (p < maxValue)).ToArray();
		}
	}
}
