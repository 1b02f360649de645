/*
 * Describes one dashboard as serializable data: its identity, its ordering and display fields, and
 * its panel list. Panels starts as an empty list, so Add always works; Version defaults to 2 and
 * CopilotInitialStatus to 0 unless they are set.
 */
namespace valdetor.Engine.ConfigurationLanguage.Configuration
{
    public class DashboardConfiguration
    {
        public Guid? Id { get; set; }
        public Guid? ProjectId { get; set; }
        public string? Name { get; set; }
        public string? Description { get; set; }
        public bool IsNotebookDashboard { get; set; }
        public decimal DashboardOrder { get; set; }

        public string? ThumbnailUrl { get; set; }
        public int CopilotInitialStatus { get; set; } = 0;

        public List<DashboardPanelConfiguration> Panels { get; set; } = new List<DashboardPanelConfiguration>();

        public int Version { get; set; } = 2;
    }
}
