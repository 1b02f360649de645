using System;

namespace valdetor.Email.ActionSteps
{
    /// <summary>
    /// Represents a single issue (error or warning) found in a notebook block
    /// </summary>
    internal class BlockIssue
    {
        /// <summary>
        /// ID of the block where the issue was found
        /// </summary>
        public Guid BlockId { get; set; }

        /// <summary>
        /// Name/title of the block where the issue was found
        /// </summary>
        public string BlockName { get; set; } = string.Empty;

        /// <summary>
        /// Error or warning message
        /// </summary>
        public string Message { get; set; } = string.Empty;

        /// <summary>
        /// URL to navigate to the block in the notebook
        /// </summary>
        public string BlockUrl { get; set; } = string.Empty;

        /// <summary>
        /// Block execution time in seconds (for long-running blocks)
        /// </summary>
        public double? ExecutionTimeSeconds { get; set; }
    }
}
