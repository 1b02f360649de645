namespace valdetor.Engine.Model.Super
{
    /// <summary>
    /// Says whether a value comes from the case level or the event level.
    /// </summary>
    public enum SourceEnum
    {
        Case = 1,
        Event = 2,
        /// <summary>Both the case and the event attributes.</summary>
        All = 3
    }
}
