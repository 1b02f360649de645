/*
 * Event payload carrying a BaseBlock instance in UpdatedBlock.
 */
using valdetor.Engine.Blocks;

namespace valdetor.Shared.Events;

public class UpdateBlockEvent
{
    public BaseBlock UpdatedBlock { get; set; }
}
