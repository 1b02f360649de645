/*
 * Dashboard panel contract that lists display types and reports the current type and settings as
 * strings.
 */
using System.Collections.Generic;

namespace valdetor.BlockViews
{
    public interface ICalculatorDashboardPanel
    {
      List<string> GetDashboardPanelDisplayTypes();
      string GetCurrentDisplayType();
      string GetCurrentDisplaySettings();
    }
}
