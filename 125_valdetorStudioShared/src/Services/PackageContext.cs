/*
 * Carries the ids, dataset name, conversation and agent log that a troubleshooting package is
 * built from. The package service uses the ids to choose which records to export, and writes the
 * message and log lists into archive files.
 */
namespace valdetor.Studio.Shared.Services
{
	public class PackageContext
	{
		public string TeammateId { get; set; } = string.Empty;
		public string? DatasetName { get; set; }
		/// <summary>
		/// Guid.Empty means no dataset, and the dataset section is then skipped even when
		/// requested.
		/// </summary>
		public Guid DatasetId { get; set; }
		public Guid ProjectId { get; set; }
		public Guid TenantId { get; set; }
		public Guid? AnalysisNotebookId { get; set; }
		public Guid? EnrichmentId { get; set; }
		/// <summary>
		/// Null is allowed: the package then gets an empty message array and a count of 0.
		/// </summary>
		public List<ConversationMessage>? Messages { get; set; }
		public List<LogEntryData>? LogEntries { get; set; }
	}

	public class ConversationMessage
	{
		public string Id { get; set; } = string.Empty;
		public string Role { get; set; } = string.Empty;
		public string Content { get; set; } = string.Empty;
		public string? AgentName { get; set; }
		public DateTime Timestamp { get; set; }
		public bool IsError { get; set; }
	}

	public class LogEntryData
	{
		public DateTime Timestamp { get; set; }
		public string Category { get; set; } = string.Empty;
		public string Message { get; set; } = string.Empty;
		public string? AgentName { get; set; }
	}
}
