namespace valdetor.Api.Dto.Copilot
{
    /// <summary>
    /// A valdetor-controlled copilot assistant as the API serves it, for the servers that sync
    /// their local copies from it (matched by CopilotAssistantId).
    /// </summary>
    public class ValdetorCopilotAssistant
    {
        public Guid CopilotAssistantId { get; set; }

        public string AssistantName { get; set; } = string.Empty;

        public string? Description { get; set; }

        public string? Model { get; set; }

        public double? Temperature { get; set; }

        public string? SystemMessage { get; set; }

        public string AssistantTypename { get; set; } = string.Empty;

        public Guid? ParentId { get; set; }
    }
}
