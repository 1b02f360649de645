using valdetor.BlockViews;

namespace valdetor.Studio.Dashboard.Panels.Grid
{
    /// <summary>
    /// The display settings saved for the grid panel
    /// </summary>
    public class GridPanelDisplaySettings
    {
        /// <summary>
        /// The display settings for the grid formatters
        /// </summary>
        public DataColumnDisplaySettings DisplaySettings { get; set; }
    }
}
