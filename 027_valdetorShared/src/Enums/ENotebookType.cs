/*
 * Kinds of notebook: analysis, dashboard, process map or overview.
 */
namespace valdetor.Shared.Enums
{
    public enum ENotebookType
    {
        Analysis,
        Dashboard,
        ProcessMap,
        Overview
    }
}
