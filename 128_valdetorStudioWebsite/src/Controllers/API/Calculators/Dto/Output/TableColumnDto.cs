namespace valdetor.Studio.Website.Controllers.API.Calculators.Dto.Output
{
	/// <summary>
	/// Column metadata for tabular calculator output.
	/// </summary>
	public sealed class TableColumnDto
	{
		/// <summary>Gets or sets the column key used in the rows.</summary>
		public string Name { get; init; } = string.Empty;

		/// <summary>Gets or sets the column caption.</summary>
		public string DisplayName { get; init; } = string.Empty;

		/// <summary>Gets or sets the data type of the column values.</summary>
		public string DataType { get; init; } = "string";
	}
}
