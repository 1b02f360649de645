namespace valdetor.Studio.Shared.Models
{
	/// <summary>
	/// Context identifiers for a process map; all four start as Guid.Empty, whether set explicitly
	/// or by default.
	/// </summary>
	public class GlobalProcessMapSettings
	{
		/// <summary>
		/// Notebook id you are running
		/// </summary>
		public Guid NotebookId { get; set; } = new Guid("{00000000-0000-0000-0000-000000000000}");

		/// <summary>
		/// Investigation hosting the dataset
		/// </summary>
		public Guid InvestigationId { get; set; }

		/// <summary>
		/// Dataset being analyzed
		/// </summary>
		public Guid DatasetId { get; set; }

		/// <summary>
		/// Tenant hosting the dataset
		/// </summary>
		public Guid TenantId { get; set; } = new Guid("{00000000-0000-0000-0000-000000000000}");
	}
}
