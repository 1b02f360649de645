using Microsoft.AspNetCore.Components;
using valdetor.Engine.Blocks;
using valdetor.Engine.Model.Super;

namespace valdetor.Shared.Events;

/// <summary>
/// Opens a block editor dialog in the layout: to edit Block, or to make a new block of
/// SelectedBlockType / SelectedMapperOperatorName. The result goes back to the publisher through
/// OnAddBlock or OnUpdateBlock. Each open editor is one event, told apart by its id.
/// </summary>
public class OpenBlockEditorEvent
{
    public Guid OpenBlockEditorEventId { get; set; }

    public BaseBlock Block { get; set; }

    public BaseBlock ParentBlock { get; set; }

    public SuperCaseView CaseView { get; set; }

    public ValdetorNotebook Notebook { get; set; }

    public bool ExternalView { get; set; }

    public int SelectedBlockType { get; set; }

    public string SelectedMapperOperatorName { get; set; }

    public EventCallback<BaseBlock> OnAddBlock { get; set; }

    public EventCallback<BaseBlock> OnUpdateBlock { get; set; }

    public EventCallback OnClose { get; set; }

    /// <summary>
    /// A block callback that runs on the publishing component (which re-renders after it).
    /// </summary>
    public static EventCallback<BaseBlock> CreateCallback(object receiver, Func<BaseBlock, Task> callback)
    {
        return EventCallback.Factory.Create(receiver, callback);
    }

    /// <summary>
    /// A close callback that runs on the publishing component (which re-renders after it).
    /// </summary>
    public static EventCallback CreateCloseCallback(object receiver, Func<Task> callback)
    {
        return EventCallback.Factory.Create(receiver, callback);
    }
}
