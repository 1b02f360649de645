using System;
using Newtonsoft.Json;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.FilterAndCalculator.Calculators
{
	public class VariantInfo
	{
		/// <summary>
		/// The variant Name
		/// </summary>
		public string VariantName { get; set; }

		/// <summary>
		/// The combined variant string
		/// </summary>
		public string Variant { get; set; }

		/// <summary>
		/// The number of events in the variant
		/// </summary>
		public int EventCount { get; set; }

		/// <summary>
		/// The number of cases for the variant
		/// </summary>
		public int Count { get; set; }

		/// <summary>
		/// The percentage of total cases
		/// </summary>
		public double Percent { get; set; }

		/// <summary>
		/// SampleCase and Cases hold references to case rows from the view.
		/// </summary>
		public SuperCaseRow SampleCase { get; set; }

		public SuperCaseRow[] Cases { get; set; }

		/// <summary>
		/// AverageDuration is null when no duration has been set.
		/// </summary>
		public TimeSpan? AverageDuration { get; set; }
	}
}
