
namespace valdetor.Engine.Blocks
{
    /// <summary>
    /// this is the class used to store settings for the dashboard block.
    /// </summary>
    public class DashboardBlockSettings
    {
        /// <summary>
        /// This setting sets a panel to have fixed sizes or have sizes that are calculated based on the content of the panel.
        /// </summary>
        public DashboardSizeEnum DefaultPanelSettings { get; set; }

        /// <summary>
        /// The default panel type to use when creating a new panel in a dashboard.
        /// </summary>
        public string DefaultPanelType { get; set; }
    }
}
