/*
 * Carries one enrichment block together with tenant, enrichment and notebook text for copy
 * metadata.
 */
using valdetor.Engine.EnrichmentAPI;

namespace valdetor.Studio.Shared.Services.Copy
{
	public class EnrichmentBlockData
	{
		public string Tenant { get; set; }

		public string Enrichment { get; set; }

		public string Notebook { get; set; }

		public EnrichmentBlock Block { get; set; }
	}
}
