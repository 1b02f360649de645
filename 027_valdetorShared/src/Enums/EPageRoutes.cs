namespace valdetor.Shared.Enums
{
    /// <summary>
    /// Complete list of page routes in valdetor1StudioBlazor app
    /// </summary>
    public enum EPageRoutes
    {
        /// <summary>
        /// Must be first item
        /// </summary>
        Null,
        /// <summary>
        /// Null holds 0 as the default, so real routes begin at 1 with Actions.
        /// </summary>
        Actions,
        Analysis,
        Compare,
        Dashboards,
        Help,
        Investigations,
        Notifications,
        Recommendations,
        Tenant,
        OperationCenter,
        Alerts,
        Case,
        ChatAI,
        AppListView
    }
}
