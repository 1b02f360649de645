/*
 * Holds one histogram's state: per-bin values, per-bin value lists, out-of-range lists and counts,
 * range, width and summary statistics. Setting NumberOfBins, which the constructor does, allocates
 * fresh Bins, BinLists and out-of-range lists, discarding anything stored before.
 */
using System;
using System.Collections.Generic;

namespace valdetor.Engine.SuperMath
{
	public class HistogramBins
	{
		public HistogramBins(int numberOfBins)
		{
			NumberOfBins = numberOfBins;
		}

		private int _numberOfBins = 0;

		public int NumberOfBins
		{
			get => _numberOfBins;
			set
			{
				// Zero or negative bin counts throw before any array is replaced.
				if (value <= 0)
				{
					throw new ArgumentException($"NumberOfBins ({value}) must be greater than zero");
				}

				_numberOfBins = value;

				Bins = new double[_numberOfBins];
				BinLists = new List<double>[_numberOfBins];
				for (int x = 0; x < _numberOfBins; x++)
				{
					BinLists[x] = new List<double>();
				}

				TooHighList = new List<double>();
				TooLowList = new List<double>();
			}
		}

		public double[] Bins { get; private set; } = null;

		public List<double>[] BinLists { get; private set; } = null;

		public List<double> TooHighList { get; private set; } = null;
		public List<double> TooLowList { get; private set; } = null;

		public double MinValue { get; set; } = 0;

		public double MaxValue { get; set; } = 0;

		public double BinWidth { get; set; } = 0;

		public double TooHighCount { get; set; } = 0;

		public double TooLowCount { get; set; } = 0;

		public double Mean { get; set; } = 0.0;

		public double Median { get; set; } = 0.0;

		public double Stdev { get; set; } = 0.0;

		public double Skewness { get; set; } = 0.0;

		public TimeSpanDurationTypeEnum TimespanDurationType { get; set; } = TimeSpanDurationTypeEnum.Unknown;

		/// <summary>
		/// Adds every bin value plus the below-range and above-range totals, so values outside the
		/// range are included too.
		/// </summary>
		public double SumBinValues()
		{
			double result = 0;
			for (int x = 0; x < Bins.Length; x++)
			{
				result += Bins[x];
			}
			result += TooLowCount;
			result += TooHighCount;
			return result;
		}

		public double CalculateBinUpperValue(int binIndex)
		{
			if (binIndex < 0)
			{
				throw new ArgumentException($"BinIndex < zero ({binIndex})");
			}

			if (binIndex >= Bins.Length)
			{
				throw new ArgumentException($"BinIndex >= {Bins.Length} - ({binIndex})");
			}

			// The upper edge of bin i is MinValue plus (i + 1) widths; MinValue 10 and width 5
			// give 15 for bin 0.
			return MinValue + ((binIndex + 1) * BinWidth);
		}
	}
}
