namespace valdetor.Studio.Website.Controllers.API.Calculators.Dto.Output
{
	/// <summary>
	/// Output DTO for ValueOverTime calculator.
	/// </summary>
	public sealed class ValueOverTimeOutputDto : CalculatorOutputResponseBase
	{
		/// <summary>Column metadata.</summary>
		public TableColumnDto[] Columns { get; init; } = System.Array.Empty<TableColumnDto>();

		/// <summary>Row data keyed by column name.</summary>
		public System.Collections.Generic.IDictionary<string, object>[] Rows { get; init; } = System.Array.Empty<System.Collections.Generic.IDictionary<string, object>>();

		/// <summary>The time period used.</summary>
		public string Period { get; init; } = string.Empty;
	}
}
