using valdetor.Engine.Blocks;

namespace valdetor.Shared.Events;

/// <summary>
/// Opens a notebook made on the fly from these blocks.
/// </summary>
public class OpenAdhocNotebookEvent
{
    public List<BaseBlock> Blocks { get; set; }

    public ValdetorNotebook TargetNotebook { get; set; }

    public string NotebookTitle { get; set; }

    public bool DisplayOnly { get; set; }
}
