namespace valdetor.Studio.CoPilot
{
	/// <summary>
	/// Generic event message for base knowledge loading/execution progress updates.
	/// Published during base knowledge loading by BaseKnowledgeLoader.
	/// </summary>
	public class BaseKnowledgeProgressUpdatedEvent
	{
		/// <summary>
		/// Required, so every published event carries a progress payload.
		/// </summary>
		public required BaseKnowledgeProgressUpdate Progress { get; set; }
	}
}
