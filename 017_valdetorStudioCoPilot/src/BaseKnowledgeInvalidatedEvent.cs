using System;

namespace valdetor.Studio.CoPilot
{
	/// <summary>
	/// Event published when base knowledge needs to be invalidated and reloaded.
	/// </summary>
	public class BaseKnowledgeInvalidatedEvent
	{
		/// <summary>
		/// Gets or sets the dataset ID for which to invalidate base knowledge.
		/// </summary>
		public Guid DatasetId { get; set; }

		/// <summary>
		/// Gets or sets the enrichment ID if this is enrichment-specific base knowledge.
		/// </summary>
		public Guid? EnrichmentId { get; set; }

		/// <summary>
		/// Gets or sets the reason for invalidation (for logging/debugging).
		/// </summary>
		public string Reason { get; set; } = string.Empty;
	}
}
