namespace valdetor.Engine.Chatbot.OpenAI
{
    /// <summary>
    /// An assistant of the assistants endpoint (/v1/assistants).
    /// </summary>
    public class AssistantInfo
    {
        public string? id { get; set; }
        public string? name { get; set; }
    }

    /// <summary>
    /// List envelope of the assistants endpoint.
    /// </summary>
    public class ListAssistantsReturn
    {
        public AssistantInfo[] data { get; set; } = System.Array.Empty<AssistantInfo>();
    }

    /// <summary>
    /// A conversation thread of the assistants API (/v1/threads).
    /// </summary>
    public class AssistantThread
    {
        public string? id { get; set; }
    }

    /// <summary>
    /// A run of an assistant on a thread. last_error is the service's error object, or the raw
    /// body of a failed call.
    /// </summary>
    public class CreateRunResponse
    {
        public string? id { get; set; }
        public string? status { get; set; }
        public object? last_error { get; set; }
    }

    /// <summary>
    /// A thread message; see the sample in ResponseMessagesWrapper.
    /// </summary>
    public class MessageResponse
    {
        public string? id { get; set; }
        public string? run_id { get; set; }
        public string? role { get; set; }
        public MessageContent[]? content { get; set; }

        /// <summary>
        /// The text of the first text part, or null when the message has none.
        /// </summary>
        public string? GetFirstMessage()
        {
            return content?.FirstOrDefault(c => c?.type == "text" && c.text?.value != null)?.text?.value;
        }
    }

    public class MessageContent
    {
        public string? type { get; set; }
        public MessageText? text { get; set; }
    }

    public class MessageText
    {
        public string? value { get; set; }
    }
}
