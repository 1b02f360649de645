namespace valdetor.Studio.CoPilot
{
    /// <summary>
    /// Kind of a message shown in the Copilot chat.
    /// </summary>
    public enum CoPilotMessageType
    {
        /// <summary>
        /// Numbering starts at 1, so default(CoPilotMessageType) is not a named value.
        /// </summary>
        User = 1,
        CoPilot = 2,
        Informational = 3
    }
}
