/*
 * Immutable outcome of one dataset sync; ErrorMessage is null unless supplied.
 */
using System;

namespace valdetor.Studio.CoPilot
{
    public record DatasetSyncResult(Guid DatasetId, string DatasetName, int NotebooksSynced, long DurationMs, bool Success, string ErrorMessage = null);
}
