namespace valdetor.Engine.Blocks
{
    /// <summary>
    /// The kind of a dashboard, as stored in its DashboardType column: 2 is a dashboard built by the
    /// AI builder (the AI chatter's dashboards).
    /// </summary>
    public enum DashboardType
    {
        AIBuilder = 2,
        AiChatter = AIBuilder
    }
}
