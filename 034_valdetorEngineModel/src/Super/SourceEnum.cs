namespace valdetor.Engine.Model.Super
{
    /// <summary>
    /// Says whether a value comes from the case level or the event level.
    /// </summary>
    public enum SourceEnum
    {
        Case = 1,
        Event = 2,

        /// <summary>
        /// Comes from an aggregation over the events of a case.
        /// </summary>
        Aggregation = 3,

        /// <summary>
        /// Comes from a view over the log.
        /// </summary>
        View = 4,

        /// <summary>
        /// Calculated from other columns.
        /// </summary>
        Calculated = 5,

        /// <summary>Both the case and the event attributes.</summary>
        All = 6
    }
}
