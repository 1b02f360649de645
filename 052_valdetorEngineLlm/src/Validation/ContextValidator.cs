using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using valdetor.Engine.Llm.Models;

namespace valdetor.Engine.Llm.Validation
{
    /// <summary>
    /// All counts here are rough estimates, so a prompt marked as fitting can still be rejected by
    /// the provider.
    /// </summary>
    internal class ContextValidator : IContextValidator
    {
        private readonly ILLMService _llmService;

        public ContextValidator(ILLMService llmService)
        {
            _llmService = llmService ?? throw new ArgumentNullException(nameof(llmService));
        }

        /// <summary>
        /// Validates that a context will fit within a model's limits before sending a request.
        /// </summary>
        /// <param name="modelId">Model identifier</param>
        /// <param name="messages">Messages to validate</param>
        /// <param name="options">LLM options with max tokens setting</param>
        /// <returns>Validation result with token counts and warnings</returns>
        public Task<ContextValidationResult> ValidateContextAsync(
            string modelId,
            List<LLMMessage> messages,
            LLMOptions options = null)
        {
            var model = _llmService.GetModel(modelId);
            if (model == null)
            {
                // A missing model is reported as an Exceeded result rather than thrown, so callers
                // must check Severity or Warning.
                return Task.FromResult(new ContextValidationResult
                {
                    FitsInContext = false,
                    Warning = $"Model '{modelId}' not found",
                    Severity = ValidationSeverity.Exceeded
                });
            }

            var estimatedInputTokens = EstimateTokenCount(messages);
            var maxContextTokens = model.Capabilities.MaxContextTokens;
            var maxOutputTokens = model.Capabilities.MaxOutputTokens;
            // requestedOutputTokens is computed but not used below, so the MaxTokens option has no
            // effect on the result.
            var requestedOutputTokens = options?.MaxTokens ?? maxOutputTokens;

            // Calculate available space
            var inputPlusOutputBudget = maxContextTokens;
            // Clamped at zero so that input larger than the window never gives a negative number
            // of output tokens.
            var availableForResponse = Math.Max(0, inputPlusOutputBudget - estimatedInputTokens);

            var result = new ContextValidationResult
            {
                EstimatedInputTokens = estimatedInputTokens,
                MaxContextTokens = maxContextTokens,
                MaxOutputTokens = maxOutputTokens,
                AvailableOutputTokens = Math.Min(availableForResponse, maxOutputTokens)
            };

            // Determine validation result
            if (estimatedInputTokens > maxContextTokens)
            {
                // The test is strict: input exactly equal to the window still counts as fitting,
                // at 100% usage with Critical severity.
                result.FitsInContext = false;
                result.Severity = ValidationSeverity.Exceeded;
                result.Warning = $"Content ({estimatedInputTokens} tokens) exceeds model's context limit ({maxContextTokens} tokens)";
                result.Recommendation = "Reduce message size or use a model with larger context window";
            }
            else if (result.ContextUsagePercentage > 80)
            {
                // Above 80% usage still counts as fitting; only the severity signals that there is
                // little room for the response.
                result.FitsInContext = true;
                result.Severity = ValidationSeverity.Critical;
                result.Warning = $"Using {result.ContextUsagePercentage:F1}% of context - very little room for response";
                result.Recommendation = "Consider reducing message size to allow more room for model output";
            }
            else if (result.ContextUsagePercentage > 50)
            {
                result.FitsInContext = true;
                result.Severity = ValidationSeverity.Warning;
                result.Warning = $"Using {result.ContextUsagePercentage:F1}% of context";
            }
            else
            {
                result.FitsInContext = true;
                result.Severity = ValidationSeverity.Ok;
            }

            return Task.FromResult(result);
        }

        /// <summary>
        /// Estimates token count for text using simple heuristics.
        /// Average: ~1 token per 4 characters
        /// </summary>
        public int EstimateTokenCount(string text)
        {
            // Null or empty content counts as 0 tokens, but the per-message overhead of 4 is still
            // added by the list overload.
            if (string.IsNullOrEmpty(text))
                return 0;

            // Simple estimation: 1 token per 4 characters
            return (int)Math.Ceiling(text.Length / 4.0);
        }

        /// <summary>
        /// Estimates total token count for a list of messages.
        /// </summary>
        public int EstimateTokenCount(List<LLMMessage> messages)
        {
            // Example: two messages of 10 and 0 characters give ceil(10/4)+4 plus 0+4, which is 12
            // tokens.
            if (messages == null || !messages.Any())
                return 0;

            // Sum up content tokens plus overhead for role/formatting (~4 tokens per message)
            return messages.Sum(m => EstimateTokenCount(m.Content) + 4);
        }
    }
}
