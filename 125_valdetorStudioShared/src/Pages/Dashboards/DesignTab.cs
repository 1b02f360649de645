namespace valdetor.Studio.Shared.Pages.Dashboards
{
    /// <summary>
    /// Tabs currently available in the Create/Design Dashboard Report section
    /// </summary>
    public enum DesignTab
    {
        /// <summary>
        /// Report is 0, so an unassigned tab selects Report.
        /// </summary>
        Report,
        Python
    }
}
