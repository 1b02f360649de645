/*
 * Lists five kinds of context change: setup, three block edits, view change.
 */
namespace valdetor.SemanticKernel.ProcessMining.Context;

public enum ContextChangeType
{
    Initialized,
    BlockAdded,
    BlockRemoved,
    BlocksCleared,
    ViewChanged
}
