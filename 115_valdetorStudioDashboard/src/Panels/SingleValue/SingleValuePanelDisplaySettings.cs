/*
 * Deserialized from a block's DisplaySettings JSON; it toggles absolute-value display.
 */
namespace valdetor.Studio.Dashboard.Panels.SingleValue
{
    public class SingleValuePanelDisplaySettings
    {
        public bool CalculateAbsoluteValue { get; set; }
    }
}
