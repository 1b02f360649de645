using valdetor.Engine.Model.Super;

namespace valdetor.Shared.Events;

/// <summary>
/// Opens the info editor of an edge (from one activity to the next) of a log.
/// </summary>
public class EditEdgeInfoEvent
{
    public SuperLog Log { get; set; }

    public string FirstActivityName { get; set; }

    public string LastActivityName { get; set; }

    public Guid DatasetId { get; set; }

    public string ProcessMapId { get; set; }
}
