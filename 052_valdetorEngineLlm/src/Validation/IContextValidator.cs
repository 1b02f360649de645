using System.Collections.Generic;
using System.Threading.Tasks;
using valdetor.Engine.Llm.Models;

namespace valdetor.Engine.Llm.Validation
{
    /// <summary>
    /// Context size validation severity levels
    /// </summary>
    public enum ValidationSeverity
    {
        /// <summary>
        /// Context size is within safe limits
        /// </summary>
        Ok,

        /// <summary>
        /// Context size is approaching limits
        /// </summary>
        Warning,

        /// <summary>
        /// Context size is at critical level
        /// </summary>
        Critical,

        /// <summary>
        /// Context size exceeds model's maximum
        /// </summary>
        Exceeded
    }

    /// <summary>
    /// Validates that context size fits within model's capacity
    /// </summary>
    public interface IContextValidator
    {
        /// <summary>
        /// Validates if the provided context fits within model's input capacity
        /// </summary>
        /// <param name="modelId">Model ID to validate against</param>
        /// <param name="messages">Messages to be sent</param>
        /// <param name="options">Request options</param>
        /// <returns>Validation result</returns>
        Task<ContextValidationResult> ValidateContextAsync(
            string modelId,
            List<LLMMessage> messages,
            LLMOptions options = null);

        /// <summary>
        /// Estimates token count for text
        /// </summary>
        /// <param name="text">Text to estimate</param>
        /// <returns>Estimated token count</returns>
        int EstimateTokenCount(string text);

        /// <summary>
        /// Estimates token count for message list
        /// </summary>
        /// <param name="messages">Messages to estimate</param>
        /// <returns>Estimated total token count</returns>
        int EstimateTokenCount(List<LLMMessage> messages);
    }
}
