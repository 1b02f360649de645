namespace valdetor.Shared.Enums
{
    /// <summary>
    /// Complete list of sub-page routes in valdetor1StudioBlazor app
    /// </summary>
    public enum ESubPageRoutes
    {
        /// <summary>
        /// Must be first item
        /// </summary>
        Null,
        /// <summary>
        /// Null holds 0, so Caseview, the only real sub-route, is 1.
        /// </summary>
        Caseview
    }
}
