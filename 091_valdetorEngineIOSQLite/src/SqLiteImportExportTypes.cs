namespace valdetor.Engine.IO.SQLite
{
    /// <summary>
    /// Receives progress text as a single string.
    /// </summary>
    public delegate void IOSendMessageEventHandler(string message);

    public enum DateTimeFormatEnum
    {
        /// <summary>
        /// Values start at 1, so a default 0 matches no named format.
        /// </summary>
        ISO8601 = 1,
        UnixTime = 2,
        /// <summary>
        /// Dates in the imported text are read day first (03/04 is 3 April); stored as ISO 8601.
        /// </summary>
        DayFirst = 3
    }
}
