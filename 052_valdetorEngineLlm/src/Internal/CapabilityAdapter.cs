using valdetor.Engine.Llm.Models;

namespace valdetor.Engine.Llm.Internal
{
    /// <summary>
    /// Removes every request parameter the target model's capabilities do not support, so the
    /// provider never receives a setting the model cannot accept.
    /// </summary>
    internal class CapabilityAdapter : ICapabilityAdapter
    {
        public LLMOptions AdaptOptions(LLMOptions options, ModelCapabilities capabilities)
        {
            // A null options yields empty options rather than null, so callers always get an
            // object to pass on.
            if (options == null)
                return new LLMOptions();

            // Build a new options object with only the supported parameters
            var adaptedOptions = new LLMOptions
            {
                // Copy supported parameters
                Temperature = capabilities.SupportsTemperature ? options.Temperature : null,
                MaxTokens = options.MaxTokens, // All models support max tokens
                TopP = capabilities.SupportsTopP ? options.TopP : null,
                FrequencyPenalty = capabilities.SupportsFrequencyPenalty ? options.FrequencyPenalty : null,
                PresencePenalty = capabilities.SupportsPresencePenalty ? options.PresencePenalty : null,

                // GPT-5 specific parameters
                ReasoningEffort = capabilities.SupportsReasoningEffort ? options.ReasoningEffort : null,
                Verbosity = capabilities.SupportsVerbosity ? options.Verbosity : null,

                // Common parameters (all models support)
                StopSequences = options.StopSequences,
                Tools = options.Tools,
                ToolChoice = options.ToolChoice,

                // JSON mode support (OpenAI-compatible models)
                ResponseFormat = capabilities.SupportsJSONMode ? options.ResponseFormat : null
            };

            return adaptedOptions;
        }
    }
}
