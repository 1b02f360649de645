using Microsoft.AspNetCore.Components;
using valdetor.Engine.Blocks;
using valdetor.Studio.Types;
using System;
using System.Threading.Tasks;

namespace valdetor.Shared.Events;

/// <summary>
/// Event to show the Block Selector to return a list of blocks selected from the block type
/// If the block type is EBlockType.UnknownBlockType. we are returning all the blocks.
/// </summary>
public class ShowBlockSelectorDialogEvent
{
    /// <summary>
    /// Guid.Empty by default; the same id is carried by BlockSelectorSelectedEvent.
    /// </summary>
    public Guid PublishId { get; set; } = Guid.Empty;

    public ValdetorInvestigation TargetInvestigation { get; set; } = null;

    /// <summary>
    /// EBlockType.UnknownBlockType by default, which asks for blocks of every type.
    /// </summary>
    public EBlockType BlockType { get; set; } = EBlockType.UnknownBlockType;

    public EventCallback<(string, bool)> OnBlockSelected { get; set; }

    /// <summary>
    /// Binds the callback to receiver through EventCallback.Factory, so Blazor re-renders that
    /// component after the callback runs.
    /// </summary>
    public static EventCallback<(string, bool)> CreateCallback(object receiver, Func<(string, bool), Task> callback)
    {
        return EventCallback.Factory.Create(receiver, callback);
    }
}
