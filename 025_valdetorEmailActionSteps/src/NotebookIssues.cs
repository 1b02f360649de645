using System;
using System.Collections.Generic;

namespace valdetor.Email.ActionSteps
{
    /// <summary>
    /// Represents issues found in a single notebook
    /// </summary>
    internal class NotebookIssues
    {
        /// <summary>
        /// Name of the notebook
        /// </summary>
        public string NotebookName { get; set; } = string.Empty;

        /// <summary>
        /// ID of the notebook
        /// </summary>
        public Guid NotebookId { get; set; }

        /// <summary>
        /// Name of the investigation containing the notebook
        /// </summary>
        public string InvestigationName { get; set; } = string.Empty;

        /// <summary>
        /// ID of the investigation containing the notebook
        /// </summary>
        public Guid InvestigationId { get; set; }

        /// <summary>
        /// List of execution errors found in the notebook
        /// </summary>
        public List<BlockIssue> Errors { get; set; } = new List<BlockIssue>();

        /// <summary>
        /// List of warnings found in the notebook
        /// </summary>
        public List<BlockIssue> Warnings { get; set; } = new List<BlockIssue>();

        /// <summary>
        /// List of long-running blocks found in the notebook
        /// </summary>
        public List<BlockIssue> LongRunningBlocks { get; set; } = new List<BlockIssue>();
    }
}
