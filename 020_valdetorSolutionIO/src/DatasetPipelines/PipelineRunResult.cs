using valdetor.Engine.Model.Super;

namespace valdetor.Studio.DatasetPipelines
{
	/// <summary>
	/// What a pipeline run gave: the enriched log and the size of its stored file, or the error.
	/// CompletedWithErrors means the log was produced although some blocks failed.
	/// </summary>
	public class PipelineRunResult
	{
		public bool Success { get; set; }
		public bool HasError { get; set; }
		public bool CompletedWithErrors { get; set; }
		public string? ErrorMessage { get; set; }
		public SuperLog? Log { get; set; }
		public long BinaryFilesize { get; set; }
		public DatasetPipeline? Pipeline { get; set; }

		/// <summary>The timing line of each block that ran, and the output the blocks wrote.</summary>
		public string? EnrichmentTimingText { get; set; }
		public string? EnrichmentOutputText { get; set; }
	}
}
