/*
 * Carries one training-run row as plain properties. The strings default to empty, so they are
 * never null unless explicitly set.
 */
using System;

namespace valdetor.Studio.Shared.Pages.AIStudio.Sections.Models
{
    public class AvailableTrainingItem
    {
        public Guid ActionId { get; set; }
        public Guid ExecutionId { get; set; }
        public string ActivityName { get; set; } = "";
        public Guid DatasetId { get; set; }
        public string DatasetName { get; set; } = "";
        public DateTime CompletedDate { get; set; }
        public string EnrichmentName { get; set; } = "";
        public bool IsDeployed { get; set; }
    }
}
