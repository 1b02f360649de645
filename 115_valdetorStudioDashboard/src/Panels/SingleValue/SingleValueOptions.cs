
/*
 * Holds the panel's format text, read from the ExtraOptions "FormatText" entry.
 */
namespace valdetor.Studio.Dashboard.Panels.SingleValue
{
	public class SingleValueOptions
	{
		public string FormatText { get; set; }
	}
}
