namespace valdetor.Studio.Shared.Pages.Dashboards
{
    /// <summary>
    /// Set of chat message senders that are possible within a Dashboard Report
    /// </summary>
    public enum DesignChatRole
    {
        /// <summary>
        /// User is 0, so an unassigned role reads as User.
        /// </summary>
        User,
        Engine
    }
}
