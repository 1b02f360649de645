namespace valdetor.Studio.Website.Controllers.API.Calculators.Dto.Output
{
	/// <summary>
	/// Output DTO for RateOverTimeCalculator – rate per period.
	/// </summary>
	public sealed class RateOverTimeOutputDto : CalculatorOutputResponseBase
	{
		/// <summary>Gets or sets the period granularity used.</summary>
		public string Period { get; init; } = string.Empty;

		/// <summary>Ordered time-series buckets.</summary>
		public RateOverTimeBucketDto[] Series { get; init; } = System.Array.Empty<RateOverTimeBucketDto>();
	}

	/// <summary>
	/// A single time bucket in the rate-over-time output.
	/// </summary>
	public sealed class RateOverTimeBucketDto
	{
		/// <summary>Gets or sets the start of the time period.</summary>
		public System.DateTime PeriodStart { get; init; }

		/// <summary>Gets or sets the numerator count.</summary>
		public double Numerator { get; init; }

		/// <summary>Gets or sets the denominator count.</summary>
		public double Denominator { get; init; }

		/// <summary>Gets or sets the computed rate.</summary>
		public double Rate { get; init; }
	}
}
