using valdetor.BlockViews.CommonViews.Process;
using valdetor.DotNet.Extensions;

namespace valdetor.CalculatorViews.Process.ProcessFollows
{
  /**
   * <summary>
   * Display settings for the Calculator Process Follows displays
   * </summary>
   */
  public class CalculatorProcessFollowsDisplaySettings
  {
    /// <summary>
    /// Display type to use when displaying the labels in the ProcessMap
    /// </summary>
    public string LabelDisplayType { get; set; } = @"Main";

    /// <summary>
    /// The event attribute to use to label the nodes conninging the events
    /// </summary>
    public string EventAttribute { get; set; } = "Activity";

    /// <summary>
    /// The type of process map to display
    /// </summary>
    public string ProcessMapType { get; set; } = "ProcessEngine3";

    /// <summary>
    /// Data data type to use when displaying the labels in the ProcessMap
    /// </summary>
    public string DataDataType { get; set; } = "Seconds";

    /// <summary>
    /// The process map settings to use to display
    /// </summary>
    public ValdetorProcessMapSettings ProcessMapSettings { get; set; } = new ValdetorProcessMapSettings();
  }
}
