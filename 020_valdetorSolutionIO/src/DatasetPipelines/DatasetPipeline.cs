using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Llm;

namespace valdetor.Studio.DatasetPipelines
{
	/// <summary>
	/// A dataset pipeline as DatasetPipelineIO loads it: the selector that picks the source
	/// dataset, the enrichment that runs on it and the dataset that receives the output.
	/// </summary>
	public partial class DatasetPipeline
	{
		public Guid DatasetPipelineId { get; set; }
		public string Name { get; set; } = string.Empty;
		public string? Description { get; set; }
		public Guid? CreatedBy { get; set; }
		public DateTime CreatedDate { get; set; }
		public Guid TenantId { get; set; }
		public string? TenantName { get; set; }
		public Guid ProjectId { get; set; }
		public string? ProcessName { get; set; }
		public DatasetSelector? Selector { get; set; }
		public Guid EnrichmentId { get; set; }
		public ValdetorEnrichment? Enrichment { get; set; }

		/// <summary>The dataset that receives the output.</summary>
		public Guid TargetDatasetId { get; set; }

		/// <summary>The LLM service for blocks that call a model; null when none is given.</summary>
		public ILLMService? LLMService { get; set; }
	}
}
