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
        /// <summary>
        /// Pinned to 99, apart from the others, which run 0 through 8.
        /// </summary>
        Explorer = 99
    }
}
