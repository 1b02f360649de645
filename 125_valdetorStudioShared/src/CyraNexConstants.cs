namespace valdetor.Studio.Shared
{
    public static class CyraNexConstants
    {
        /// <summary>
        /// The reserved title of the notebook block that holds a dashboard's filters (the block editor treats it apart).
        /// </summary>
        public const string DashboardFiltersBlockName = "Dashboard Filters";
    }
}
