namespace valdetor.Engine.Llm.Validation
{
    /// <summary>
    /// Holds the result of a pre-send size check, based on an estimated count rather than a real
    /// tokenizer.
    /// </summary>
    public class ContextValidationResult
    {
        /// <summary>
        /// True if the messages fit within the model's context window (with room for response)
        /// </summary>
        public bool FitsInContext { get; set; }

        /// <summary>
        /// Estimated number of tokens in the request (prompt only, not including response)
        /// </summary>
        public int EstimatedInputTokens { get; set; }

        /// <summary>
        /// Maximum context tokens the model supports
        /// </summary>
        public int MaxContextTokens { get; set; }

        /// <summary>
        /// Maximum output tokens the model can generate
        /// </summary>
        public int MaxOutputTokens { get; set; }

        /// <summary>
        /// Available tokens for the model's response
        /// </summary>
        public int AvailableOutputTokens { get; set; }

        /// <summary>
        /// Percentage of context window the input uses (0-100)
        /// </summary>
        public double ContextUsagePercentage
        {
            get
            {
                // Guards division by zero when a model has no context limit set.
                if (MaxContextTokens <= 0) return 0;
                // Example: 100000 estimated tokens against a 128000 window gives 78.125, which is
                // below the 80 threshold, so the result is Warning.
                return (EstimatedInputTokens * 100.0) / MaxContextTokens;
            }
        }

        /// <summary>
        /// Warning message if content is too large or approaching limits
        /// </summary>
        public string Warning { get; set; }

        /// <summary>
        /// Recommendation for data reduction
        /// </summary>
        public string Recommendation { get; set; }

        /// <summary>
        /// Severity level of the validation result
        /// </summary>
        public ValidationSeverity Severity { get; set; }
    }
}
