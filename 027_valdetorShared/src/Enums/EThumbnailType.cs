/*
 * Thumbnail categories covering notebook views, dashboards, and block kinds such as queries and
 * calculators.
 */
namespace valdetor.Shared.Enums
{
    public enum EThumbnailType
    {
        Notebook, 
        Dashboard,
        ProcessMap,
        Overview,
        NotebookDashboard,
        VariantDNA,
        ShowData,
        Calculator,
        Query,
        QueryTemplate,
        GraphFormula,
        Information,
        DashboardTemplate,
    }
}
