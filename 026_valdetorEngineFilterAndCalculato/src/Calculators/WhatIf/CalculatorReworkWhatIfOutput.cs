using System;
using System.Linq;
using Newtonsoft.Json;
using valdetor.Engine.FilterAndCalculator.Calculators;

namespace valdetor.Engine.FilterAndCalculator.Calculators.WhatIf
{
	public class ReworkStats
	{
		public int TotalPurchaseOrderCount { get; set; }

		public double AverageReworkCount { get; set; }

		public double EstimatedReworkCost { get; set; }

		/// <summary>
		/// This divides the average rework count by the number of POs with rework, and gives 0 when
		/// there are none, avoiding division by zero.
		/// </summary>
		public double ReworkPercent
		{
			get
			{
				if (POsWithReworkCount <= 0)
					return 0;
				return AverageReworkCount / POsWithReworkCount;
			}
		}

		public int TotalReworkCount { get; internal set; }

		public double ReworksPerPO { get; internal set; }

		public int POsWithReworkCount { get; internal set; }

	}
	/// <summary>
	/// Compares rework cost before and after a filter; both stats objects are created in the
	/// constructor and can never be replaced.
	/// </summary>
	public class CalculatorReworkWhatIfOutput : CalculatorOutputBase
	{
		public CalculatorReworkWhatIfOutput() : base()
		{
			BeforeStats = new ReworkStats();
			AfterStats = new ReworkStats();
		}

		/// <summary>
		/// The Rework statistics before the filter was applied.
		/// </summary>
		[JsonProperty]
		public ReworkStats BeforeStats { get; }

		/// <summary>
		/// The rework statistics after the filter was applied.
		/// </summary>
		[JsonProperty]
		public ReworkStats AfterStats { get; }

		/// <summary>
		/// The savings in estimated rework cost before - after.
		/// </summary>
		[JsonProperty]
		public double Savings
		{
			get
			{
				// The result is positive when the filter lowers cost and negative when it raises
				// it.
				return BeforeStats.EstimatedReworkCost - AfterStats.EstimatedReworkCost;
			}
		}

		/// <summary>
		/// The percent difference going from before to after.
		/// </summary>
		[JsonProperty]
		public double SavingsPercent
		{
			get
			{
				var diff = Savings;
				// The result is a fraction, for example 30 saved on a cost of 120 gives 0.25. A
				// zero or negative before-cost gives 0.
				if (BeforeStats.EstimatedReworkCost > 0)
					return diff / BeforeStats.EstimatedReworkCost;
				return 0;
			}
		}
	}

	/// <summary>
	/// Rework count for one month, where YearMonth holds that month as a DateTime.
	/// </summary>
	public class ReworkMonth
	{
		public DateTime YearMonth { get; set; }

		public int ReworkCount { get; set; }

	}
}
