namespace valdetor.Studio.Website.Controllers.API.Calculators.Dto.Output
{
	/// <summary>
	/// Output DTO for TimeToActivity – time from case start to an activity.
	/// </summary>
	public sealed class TimeToActivityOutputDto : CalculatorOutputResponseBase
	{
		/// <summary>Gets or sets the activity name that was profiled.</summary>
		public string EventValue { get; init; } = string.Empty;

		/// <summary>Column metadata.</summary>
		public TableColumnDto[] Columns { get; init; } = System.Array.Empty<TableColumnDto>();

		/// <summary>Data rows keyed by column name.</summary>
		public System.Collections.Generic.IDictionary<string, object>[] Rows { get; init; } = System.Array.Empty<System.Collections.Generic.IDictionary<string, object>>();
	}
}
