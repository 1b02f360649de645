namespace valdetor.AutomatedActions
{
    /// <summary>
    /// Kind of item an action entity points to; the numbers are stored, so existing values must not
    /// be renumbered.
    /// </summary>
    public enum EActionEntityType
    {
        /// <summary>
        /// Value is Analysis
        /// </summary>
        Analysis = 0,
        /// <summary>
        /// Value is Dashboard
        /// </summary>
        Dashboard = 1,
        /// <summary>
        /// Value is Dataset
        /// </summary>
        Dataset = 2,
        /// <summary>
        /// Value is ProjectAllNotebooks
        /// </summary>
        ProjectAllNotebooks = 3
    }
}
