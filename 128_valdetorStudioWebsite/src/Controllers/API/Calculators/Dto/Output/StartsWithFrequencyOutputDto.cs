namespace valdetor.Studio.Website.Controllers.API.Calculators.Dto.Output
{
	/// <summary>
	/// Output DTO for StartsWithFrequencyCalculator – prefix frequency of an attribute value.
	/// </summary>
	public sealed class StartsWithFrequencyOutputDto : CalculatorOutputResponseBase
	{
		/// <summary>The attribute (column) name that was analyzed.</summary>
		public string ColumnName { get; init; } = string.Empty;

		/// <summary>Column metadata.</summary>
		public TableColumnDto[] Columns { get; init; } = System.Array.Empty<TableColumnDto>();

		/// <summary>Data rows keyed by column name.</summary>
		public System.Collections.Generic.IDictionary<string, object>[] Rows { get; init; } = System.Array.Empty<System.Collections.Generic.IDictionary<string, object>>();
	}
}
