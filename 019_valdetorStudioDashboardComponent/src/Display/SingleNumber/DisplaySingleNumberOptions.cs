/*
 * Adds a value colour and an icon to BaseOptions for this panel.
 */
namespace valdetor.Studio.DashboardComponents.Display.SingleNumber
{
    public class DisplaySingleNumberOptions : BaseOptions
    {
		public string ValueColor { get; set; }
		public string Icon { get; set; }
	}
}
