/*
 * Panel colour settings read from a panel's extra options.
 */
namespace valdetor.Studio.Dashboard.Panels.Alert
{
    public class AlertOptions
    {
        public string PanelBackgroundColor { get; set; }
        public string PanelTextColor { get; set; }
    }
}
