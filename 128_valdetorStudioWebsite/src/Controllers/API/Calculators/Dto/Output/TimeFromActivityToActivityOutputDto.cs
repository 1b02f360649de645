namespace valdetor.Studio.Website.Controllers.API.Calculators.Dto.Output
{
	/// <summary>
	/// Output DTO for TimeFromActivityToActivity – time profile from one activity to another.
	/// </summary>
	public sealed class TimeFromActivityToActivityOutputDto : CalculatorOutputResponseBase
	{
		/// <summary>Gets or sets the source activity name.</summary>
		public string FromEventValue { get; init; } = string.Empty;

		/// <summary>Gets or sets the target activity name.</summary>
		public string ToEventValue { get; init; } = string.Empty;

		/// <summary>Column metadata.</summary>
		public TableColumnDto[] Columns { get; init; } = System.Array.Empty<TableColumnDto>();

		/// <summary>Data rows keyed by column name.</summary>
		public System.Collections.Generic.IDictionary<string, object>[] Rows { get; init; } = System.Array.Empty<System.Collections.Generic.IDictionary<string, object>>();
	}
}
