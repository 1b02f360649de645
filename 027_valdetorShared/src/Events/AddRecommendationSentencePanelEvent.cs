using valdetor.Engine.Blocks;
using valdetor.Shared.Enums;

namespace valdetor.Shared.Events;

/// <summary>
/// Asks the notebook to run a recommendation command on a block.
/// </summary>
public class AddRecommendationSentencePanelEvent
{
    public EBlockCommand Command { get; set; }

    public BaseBlock CurrentBlock { get; set; }
}
