/*
 * Holds a panel's width and height as two settable integer sizes.
 */
namespace valdetor.BlockViews
{
    public class PanelSettings {
        public int PanelSizeX { get; set; }
        public int PanelSizeY { get; set; }
    }
}
