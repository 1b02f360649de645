namespace valdetor.Studio.Shared.Models
{
	/// <summary>
	/// Currently selected settings for the ColumnMappingDialog Razor control
	/// </summary>
	public class ColumnMappingInfo
	{
		/// <summary>
		/// Enrichment name of currently selected CaseIdColumn
		/// </summary>
		public string CaseId { get; set; } = default!;

		/// <summary>
		/// Enrichment name of currently selected Activity column
		/// </summary>
		public string Activity { get; set; } = default!;

		/// <summary>
		/// Enrichment name of currently selected StartTime
		/// </summary>
		public string StartTime { get; set; }

		/// <summary>
		/// Enrichment name of currently selected  Resource column
		/// </summary>
		public string Resource { get; set; }

		/// <summary>
		/// Enrichment name of currently selected EndTime column
		/// </summary>
		public string EndTime { get; set; }
	}
}
