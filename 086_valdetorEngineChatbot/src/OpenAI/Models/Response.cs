/*
 * Classes that Newtonsoft.Json can fill from a completions reply. The reply holds an id, a model
 * name, a list of text choices and the token usage counts.
 */
namespace valdetor.Engine.Chatbot.OpenAI.Models
{
    public class CompletionRootobject
    {
        public string? id { get; set; }
        public string? _object { get; set; }
        public int created { get; set; }
        public string? model { get; set; }
        public Choice[]? choices { get; set; }
        public Usage? usage { get; set; }
    }

    public class Usage
    {
        public int prompt_tokens { get; set; }
        public int completion_tokens { get; set; }
        public int total_tokens { get; set; }
    }
    public class Choice
    {
        public string? text { get; set; }
        public int index { get; set; }
        /// <summary>
        /// Typed as object, so any logprobs JSON, or null, is accepted without being parsed.
        /// </summary>
        public object? logprobs { get; set; }
        public string? finish_reason { get; set; }
    }

}
