namespace valdetor.Studio.DatasetPipelines
{
	/// <summary>
	/// What creating a pipeline for a dataset gave: the new ids and pipeline, or the error.
	/// </summary>
	public class PipelineCreateResult
	{
		public bool Success { get; set; }
		public bool HasError { get; set; }
		public string? ErrorMessage { get; set; }
		public Guid EnrichmentId { get; set; }
		public Guid TargetDatasetId { get; set; }
		public Guid DatasetPipelineId { get; set; }
		public DatasetPipeline? Pipeline { get; set; }
	}
}
