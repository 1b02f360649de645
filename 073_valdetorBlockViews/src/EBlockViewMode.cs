/*
 * Modes a block view can be shown in, numbered from zero.
 */
namespace valdetor.BlockViews
{
    public enum EBlockViewMode
    {
        Print,
        Notebook,
        DashboardView,
        Standard,
        Content,
        PermanentView,
        Export,
        Display,
        ExportImage,
        ExportChart,
    }
}
