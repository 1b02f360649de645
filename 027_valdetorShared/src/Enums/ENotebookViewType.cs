/*
 * Notebook view types. The first nine members take the values 0 to 8; Explorer is set to 99, so
 * the members after it continue from there, with Action at 100 and Analysis at 101.
 */
namespace valdetor.Shared.Enums
{
    public enum ENotebookViewType
    {
        Notebook,
        Dashboard,
        ExplorerProcessMap,
        ExplorerOverview,
        ExplorerDashboard,
        ExplorerVariantDna,
        ExplorerShowData,
        ExplorerNotebook,
        ExplorerAITeammate,
        Explorer = 99,
        Action,
        Analysis,
        Blocks,
        BusinessProcess,
        Calculation,
        CaseExplorer,
        Cells,
        DataOverview,
        Disco,
        Expanded,
        Explore,
        Home,
        Investigation,
        Map,
        MultipleVariations,
        Overview,
        ProcessMap,
        Shared,
        ShowData,
        Text,
        TextAndBlocks,
        VariantDNA,
        LogOverview,
        ActiveSelection,
        AIAgent,
    }
}
