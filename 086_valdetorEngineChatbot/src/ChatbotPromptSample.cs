using Newtonsoft.Json;
using System.Collections.Generic;
using System.Net.Http;

namespace valdetor.Engine.Chatbot
{
    /// <summary>
    /// addedCount is how many entries were added to PromptSampleList by the call.
    /// </summary>
    public delegate void AddMoreSamplesDelegate(List<ChatbotPromptSample> PromptSampleList, int addedCount);

    /// <summary>
    /// One sample prompt that the chatbot recommends to the user.
    /// </summary>
    public class ChatbotPromptSample
    {
        [JsonProperty("prompt")]
        public string? Prompt { get; set; }
    }

}
