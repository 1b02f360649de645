/*
 * Describes one dashboard panel as serializable data: its grid position (Row, Column), its size
 * (SizeX, SizeY), the block it reads from, and free-form extra options. DashboardPanelClassname
 * holds the runtime class name of the panel that was saved.
 */
namespace valdetor.Engine.ConfigurationLanguage.Configuration
{
    public class DashboardPanelConfiguration
    {
        public Guid? Id { get; set; }
        public Guid? Dashboardid { get; set; }

        public string? Title { get; set; }

        public int Row { get; set; }
        public int Column { get; set; }
        public int SizeX { get; set; }
        public int SizeY { get; set; }
        public string? Description { get; set; }
        public Guid? InputblockId { get; set; }
        public string? ExtraOptions { get; set; }
        public string? DashboardPanelClassname { get; set; }
    }
}
