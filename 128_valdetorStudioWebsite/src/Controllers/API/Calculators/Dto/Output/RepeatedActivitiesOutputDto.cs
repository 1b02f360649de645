namespace valdetor.Studio.Website.Controllers.API.Calculators.Dto.Output
{
	/// <summary>
	/// Output DTO for RepeatedActivitiesCalculator – activities that occur more than once per case.
	/// </summary>
	public sealed class RepeatedActivitiesOutputDto : CalculatorOutputResponseBase
	{
		/// <summary>Repeated activity rows.</summary>
		public RepeatedActivityRowDto[] Activities { get; init; } = System.Array.Empty<RepeatedActivityRowDto>();
	}

	/// <summary>
	/// A single row in the repeated activities table.
	/// </summary>
	public sealed class RepeatedActivityRowDto
	{
		/// <summary>Gets or sets the activity name.</summary>
		public string Activity { get; init; } = string.Empty;

		/// <summary>Gets or sets the total number of repeat occurrences across all cases.</summary>
		public long RepeatsTotal { get; init; }

		/// <summary>Gets or sets the number of distinct cases that contain this repeated activity.</summary>
		public long CasesImpacted { get; init; }

		/// <summary>Gets or sets the formatted average duration impact.</summary>
		public string AvgDurationImpact { get; init; }
	}
}
