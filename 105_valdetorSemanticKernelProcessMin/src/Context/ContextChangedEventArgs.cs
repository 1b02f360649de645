using System;

namespace valdetor.SemanticKernel.ProcessMining.Context;

/// <summary>
/// Event args for context change events.
/// </summary>
public class ContextChangedEventArgs : EventArgs
{
    /// <summary>
    /// Block and BlockId are optional, so handlers have to allow either to be null depending on
    /// ChangeType.
    /// </summary>
    public ContextChangeType ChangeType { get; set; }
    public NotebookBlock? Block { get; set; }
    public string? BlockId { get; set; }
}
