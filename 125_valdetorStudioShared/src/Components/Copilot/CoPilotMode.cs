namespace valdetor.Studio.Shared.Components.Copilot
{
    /// <summary>
    /// Sort options for model listing.
    /// </summary>
    public enum SortOption
    {
        /// <summary>
        /// Original order from file system (no sorting applied).
        /// </summary>
        Original,

        /// <summary>
        /// Sort by word count from highest to lowest.
        /// </summary>
        WordCountDesc,

        /// <summary>
        /// Sort by character count from highest to lowest.
        /// </summary>
        CharCountDesc,

        /// <summary>
        /// Sort by token count from highest to lowest.
        /// </summary>
        TokenCountDesc,

        /// <summary>
        /// Sort by name alphabetically A-Z.
        /// </summary>
        NameAsc
    }

    /// <summary>
    /// Set of currently available modes in the valdetor AI Chat.
    /// </summary>
    public enum CoPilotMode
    {
        /// <summary>
        /// Values are implicit, so AICOPILOT is 0 and AIHELP is 1. Reordering them changes any
        /// stored or compared numeric value.
        /// </summary>
        AICOPILOT,
        AIHELP
    }
}
