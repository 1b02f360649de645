using valdetor.Engine.Model.Super;

namespace valdetor.Shared.Events;

/// <summary>
/// Opens the info editor of an activity of a log.
/// </summary>
public class EditActivityInfoEvent
{
    public SuperLog Log { get; set; }

    public string ActivityName { get; set; }

    public Guid DatasetId { get; set; }

    public string ProcessMapId { get; set; }
}
