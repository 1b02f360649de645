namespace valdetor.Studio.Website.Controllers.API.Calculators.Dto.Output
{
	/// <summary>
	/// Output DTO for TimestampQualityCalculator – events per day time profile with summary statistics.
	/// </summary>
	public sealed class TimestampQualityOutputDto : CalculatorOutputResponseBase
	{
		/// <summary>Gets or sets the total number of events in the dataset.</summary>
		public int TotalEventCount { get; init; }

		/// <summary>Gets or sets the number of events with timestamps in the future.</summary>
		public int FutureTimestampCount { get; init; }

		/// <summary>Gets or sets the number of events with default timestamps.</summary>
		public int DefaultTimestampCount { get; init; }

		/// <summary>Gets or sets the number of cases in which events share the same timestamp.</summary>
		public int SameTimestampCaseCount { get; init; }

		/// <summary>Gets or sets the number of unique timestamps.</summary>
		public int UniqueTimestampCount { get; init; }

		/// <summary>Column metadata.</summary>
		public TableColumnDto[] Columns { get; init; } = System.Array.Empty<TableColumnDto>();

		/// <summary>Data rows keyed by column name.</summary>
		public System.Collections.Generic.IDictionary<string, object>[] Rows { get; init; } = System.Array.Empty<System.Collections.Generic.IDictionary<string, object>>();
	}
}
