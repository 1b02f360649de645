namespace valdetor.Studio.CoPilot
{
	/// <summary>
	/// Event published on the session bus when the progress of a project load changes.
	/// </summary>
	public class ProjectLoadStatusChangedEvent
	{
		/// <summary>
		/// The load status after the change.
		/// </summary>
		public ProjectLoadStatus Status { get; set; } = new();
	}
}
