/*
 * Options a world map panel deserializes from its extra-options dictionary by a JSON round trip.
 */
namespace valdetor.Studio.Dashboard.Panels.Map
{
    public class WorldMapOptions
    {
        public string MapType { get; set; }
        public string PanelBackgroundColor { get; set; }
        public string PanelTextColor { get; set; }
    }
}
