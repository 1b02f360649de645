namespace valdetor.Shared.Enums
{
    /// <summary>
    /// This is the list of object that we call an entity in its database communications.
    /// </summary>
    public enum EEntityType
    {
        /// <summary>
        /// Starts at 1, so 0 matches no member. Later members follow consecutively.
        /// </summary>
        Alert = 1,
        Analysis,
        Block,
        Dashboard,
        Investigation,
        OperationCenter,
        Recommendation,
        DashboardPanel
    }
}
