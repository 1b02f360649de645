/*
 * Holds parameters for a component showing one activity's summary: its name, case count, case
 * percentage and a color code that can be hidden.
 */
using Microsoft.AspNetCore.Components;

namespace valdetor.Studio.Blazor.FilterAndCalculatorComponents.ChecklistItem
{
    public partial class ActivityInfoItem : ComponentBase
    {
        [Parameter]
        [EditorRequired]
        public ActivityInfo Info { get; set; }

        [Parameter]
        public bool HideColorCode { get; set; }
    }

    /// <summary>
    /// Because this is a struct, each assignment of Info copies it.
    /// </summary>
    public struct ActivityInfo
    {
        public string Name { get; set; }
        public long CaseCount { get; set; }
        public double CasePercent { get; set; }

        public string HexColor { get; set; }
    }
}
