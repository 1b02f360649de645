namespace valdetor.Studio.Website.Controllers.API.Calculators.Dto.Output
{
	/// <summary>
	/// Output DTO for UtilizationCalculator – resource utilization grouped by an event attribute.
	/// </summary>
	public sealed class UtilizationOutputDto : CalculatorOutputResponseBase
	{
		/// <summary>The event attribute name used to identify resources.</summary>
		public string AttributeName { get; init; } = string.Empty;

		/// <summary>Column metadata.</summary>
		public TableColumnDto[] Columns { get; init; } = System.Array.Empty<TableColumnDto>();

		/// <summary>Data rows keyed by column name.</summary>
		public System.Collections.Generic.IDictionary<string, object>[] Rows { get; init; } = System.Array.Empty<System.Collections.Generic.IDictionary<string, object>>();
	}
}
