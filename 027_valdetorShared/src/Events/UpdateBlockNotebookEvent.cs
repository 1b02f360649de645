using valdetor.Engine.Blocks;

namespace valdetor.Shared.Events;

/// <summary>
/// A block of a notebook was changed.
/// </summary>
public class UpdateBlockNotebookEvent
{
    public Guid? NotebookId { get; set; }

    public BaseBlock Block { get; set; }
}
