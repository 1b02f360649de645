/*
 * Notebook commands covering adding blocks, pasting, screenshots, expand and collapse state, and
 * the visibility of panels and widgets.
 */
namespace valdetor.Shared.Enums
{
    public enum ENotebookCommand
    {
        AddFilter,
        AddCalculator,
        AddAlert,
        PasteBlock,
        GenerateScreenshot,
        Expand,
        Collapse,
        HideDashboardPanels,
        ShowInformation,
        CollapseAll,
        ExpandAll,
        PasteBlockDialog,
        SetCollapsed,
        SetExpanded,
        SetHideWidget,
    }
}
