namespace valdetor.Studio.DatasetPipelines
{
	/// <summary>
	/// Where one enrichment block of a pipeline run stands.
	/// </summary>
	public enum EnrichmentBlockProgressStatus
	{
		NotStarted,
		Started,
		Running = Started,
		Completed,
		Failed,
		// A block that ran but raised a warning (its result still counts as a success).
		Warning,
		// The studio's names for the same states.
		Pending = NotStarted,
		Succeeded = Completed
	}

	/// <summary>
	/// Progress of one enrichment block in a pipeline run: its place in the run (index from 0, of
	/// TotalBlocks), names, status, time taken and any error.
	/// </summary>
	public class EnrichmentBlockProgress
	{
		public int BlockIndex { get; set; }
		public int TotalBlocks { get; set; }
		public string BlockName { get; set; } = string.Empty;
		public string OperatorName { get; set; } = string.Empty;
		public EnrichmentBlockProgressStatus Status { get; set; } = EnrichmentBlockProgressStatus.NotStarted;
		public long ElapsedMilliseconds { get; set; }
		public string? ErrorMessage { get; set; }
		public string? OutputText { get; set; }
		public string? WarningText { get; set; }
	}

	/// <summary>
	/// Called for each progress event of a block while a pipeline runs.
	/// </summary>
	public delegate void EnrichmentProgressCallback(EnrichmentBlockProgress progress);
}
