namespace valdetor.Engine.Blocks
{
    /// <summary>
    /// The Appropriate size of the Panel (Small, Medium, Large)
    /// </summary>
    public enum DashboardSizeEnum
    {
        /// <summary>
        /// The Panel is considered a small panel
        /// </summary>
        SmallPanel = 0,

        /// <summary>
        /// The Panel is a medium size panel
        /// </summary>
        MediumPanel = 1,

        /// <summary>
        /// The Panel is a large Panel
        /// </summary>
        LargePanel = 2,
    }
}
