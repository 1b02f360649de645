using System;

namespace valdetor.DatabaseRepository.Implementation.Repositories;

/// <summary>
/// Row for the recent-diagrams list: a diagram with its current revision and the time of its latest event.
/// </summary>
public class BpmnRecentDiagram
{
	public Guid BpmnDiagramId { get; set; }
	public Guid ProjectId { get; set; }
	public string Name { get; set; } = "";
	public string LifecycleState { get; set; } = "";
	/// <summary>
	/// Revision number of the diagram's current revision.
	/// </summary>
	public int CurrentRevisionNumber { get; set; }
	/// <summary>
	/// Time of the diagram's most recent event, which orders the recent list.
	/// </summary>
	public DateTime LastEventAt { get; set; }
}
