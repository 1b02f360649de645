/*
 * Classes that Newtonsoft.Json can fill from a chat completion reply. They keep only the id and
 * each choice's message role and text.
 */
using Newtonsoft.Json;

namespace valdetor.Engine.Chatbot.OpenAI.ModelsNew
{
    public class ChatCompletionResponse
    {
        [JsonProperty("id")] 
        public string? Id { get; set; }

        [JsonProperty("choices")]
        public Choice[]? Choices { get; set; }
    }

    /// <summary>
    /// Each choice here carries a role and content message, not plain text.
    /// </summary>
    public class Choice
    {
        [JsonProperty("message")]
        public Message? Message { get; set; }

    }
    public class Message
    {
        [JsonProperty("role")]
        public string? Role { get; set; }

        [JsonProperty("content")]
        public string? Content { get; set; }
    }
}
