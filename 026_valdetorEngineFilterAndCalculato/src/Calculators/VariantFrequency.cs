using Newtonsoft.Json;

namespace valdetor.Engine.FilterAndCalculator.Calculators
{
	/// <summary>
	/// Variant frequency; VariantPer1000 scales the case count to every 1,000 cases of the log.
	/// </summary>
	public class VariantFrequency : ColumnFrequency
	{
		/// <summary>
		/// The number of cases found with the matching variants
		/// </summary>
		[JsonProperty]
		public int VariantCount { get; set; }

		/// <summary>
		/// The number of cases in this set of variants per each 1,000 cases in the log
		/// </summary>
		[JsonProperty]
		public double VariantPer1000 { get; set; }

		/// <summary>
		/// The number of cases per variant
		/// </summary>
		[JsonProperty]
		public double CasesPerVariant { get; set; }

	}
}
