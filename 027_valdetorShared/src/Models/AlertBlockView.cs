using System;
using valdetor.Engine.Blocks;

namespace valdetor.Shared.Models
{
    /// <summary>
    /// One alert block as the alert list shows it: the block's title, importance and process, and
    /// what its last run produced (triggered or not, when, and the system text).
    /// </summary>
    public class AlertBlockView
    {
        public AlertBlockView(AlertBlock block)
        {
            BlockId = block.BlockId.ToString();
            AlertTitle = block.Title;
            ProcessNameText = block.ProcessName;
            ImportanceScore = block.ImportanceScore;
            Triggered = block.Output?.AlertTriggered ?? false;
            TriggeredDate = block.Output?.AlertTrigerredDateTime;
            AlertSystemText = block.Output?.AlertSystemText;
        }

        public string BlockId { get; }

        public string? AlertTitle { get; }

        public string? AlertSystemText { get; }

        public string? ProcessNameText { get; }

        public int? ImportanceScore { get; }

        public bool Triggered { get; }

        public DateTime? TriggeredDate { get; }

        public string? InvestigationName { get; set; }

        public string? BlockLink { get; set; }
    }
}
