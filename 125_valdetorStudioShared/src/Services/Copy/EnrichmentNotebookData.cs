/*
 * Pairs an enrichment notebook with the tenant that a copy records in its metadata.
 */
using valdetor.Engine.EnrichmentAPI;

namespace valdetor.Studio.Shared.Services.Copy
{
	public class EnrichmentNotebookData
	{
		public string Tenant { get; set; }

		public ValdetorEnrichmentNotebook Notebook { get; set; }
	}
}
