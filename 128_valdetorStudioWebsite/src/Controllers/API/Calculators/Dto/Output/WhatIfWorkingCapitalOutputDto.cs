namespace valdetor.Studio.Website.Controllers.API.Calculators.Dto.Output
{
	/// <summary>
	/// Output DTO for WhatIfWorkingCapital – simulates the financial impact of changing late payment days.
	/// </summary>
	public sealed class WhatIfWorkingCapitalOutputDto : CalculatorOutputResponseBase
	{
		/// <summary>Gets the IncreaseLateDays parameter used in the simulation.</summary>
		public int IncreaseLateDays { get; init; }

		/// <summary>Gets the NumberOfMonth parameter used in the simulation.</summary>
		public int NumberOfMonth { get; init; }

		/// <summary>Column metadata.</summary>
		public TableColumnDto[] Columns { get; init; } = System.Array.Empty<TableColumnDto>();

		/// <summary>Data rows keyed by column name.</summary>
		public System.Collections.Generic.IDictionary<string, object>[] Rows { get; init; } = System.Array.Empty<System.Collections.Generic.IDictionary<string, object>>();
	}
}
