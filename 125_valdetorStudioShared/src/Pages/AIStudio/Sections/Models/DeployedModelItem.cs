/*
 * Holds one deployed-model row. Status defaults to "Active" and the name strings to empty unless
 * set otherwise.
 */
using System;

namespace valdetor.Studio.Shared.Pages.AIStudio.Sections.Models
{
    public class DeployedModelItem
    {
        public Guid EnrichmentBlockId { get; set; }
        public Guid EnrichmentId { get; set; }
        public string ActivityName { get; set; } = "";
        public string EnrichmentName { get; set; } = "";
        public DateTime DeployedDate { get; set; }
        public string Status { get; set; } = "Active";
    }
}
