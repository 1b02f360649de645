namespace valdetor.Studio.CoPilot
{
    /// <summary>
    /// One message of a Copilot conversation as the chat panels show it.
    /// </summary>
    public class CopilotResponseMessage
    {
        public Guid Id { get; set; } = Guid.NewGuid();

        public string? Message { get; set; }

        public CoPilotMessageType MessageType { get; set; }

        /// <summary>
        /// How long the reply took, when it is a reply.
        /// </summary>
        public double? ResponseTimeSeconds { get; set; }
    }
}
