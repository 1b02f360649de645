/*
 * Holds a settable progress snapshot for processing the notebooks of one dataset; nothing here is
 * computed, so PercentComplete is not derived from the notebook counts and callers must set it.
 */
using System;

namespace valdetor.Studio.CoPilot
{
    public class BaseKnowledgeProgressUpdate
    {
        public string CurrentPhase { get; set; } = string.Empty;
        public string CurrentAction { get; set; } = string.Empty;
        public string DatasetName { get; set; } = string.Empty;
        public int TotalNotebooks { get; set; } = 0;
        public int CompletedNotebooks { get; set; } = 0;
        public int PercentComplete { get; set; } = 0;
        public long ElapsedMs { get; set; } = 0;
        public Guid DatasetId { get; set; }
        /// <summary>
        /// Unlike the other strings, this starts as null, not empty.
        /// </summary>
        public string CurrentNotebookName { get; set; }
    }
}
