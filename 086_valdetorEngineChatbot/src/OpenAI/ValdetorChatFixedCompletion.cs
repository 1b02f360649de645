using System.Collections.Generic;

namespace valdetor.Engine.Chatbot.OpenAI
{
    /// <summary>
    /// Fixed answers for known prompts. While an instance is set, OpenAiHelper answers a prompt it
    /// holds from here, without calling the service.
    /// </summary>
    public class ValdetorChatFixedCompletion
    {
        public static ValdetorChatFixedCompletion? Instance { get; set; }

        private readonly Dictionary<string, string> _completions;

        public ValdetorChatFixedCompletion(IDictionary<string, string> completionsByPrompt)
        {
            _completions = new Dictionary<string, string>(completionsByPrompt);
        }

        /// <summary>
        /// The fixed completion for the prompt; not successful when the prompt has none.
        /// </summary>
        public ValdetorCompletionResult GetCompletion(string prompt)
        {
            if (prompt != null && _completions.TryGetValue(prompt, out var completion))
                return new ValdetorCompletionResult() { Success = true, FixedCompletion = completion };
            return new ValdetorCompletionResult() { Success = false, ErrorMessage = "No fixed completion for the prompt" };
        }
    }
}
