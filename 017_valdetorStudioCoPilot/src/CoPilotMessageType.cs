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
        Informational = 3,
        /// <summary>
        /// A message the Studio itself posts into the chat (shown formatted when it starts with a heading).
        /// </summary>
        System = 4,
        /// <summary>
        /// A message holding base knowledge about the current entity.
        /// </summary>
        BaseKnowledge = 5
    }
}
