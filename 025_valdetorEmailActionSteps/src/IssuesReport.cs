using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.Email.ActionSteps
{
    /// <summary>
    /// Represents a summary of all issues found across notebooks
    /// </summary>
    internal class IssuesReport
    {
        /// <summary>
        /// Total number of notebooks scanned
        /// </summary>
        public int TotalNotebooks => Notebooks.Count;

        /// <summary>
        /// Total number of block executions scanned
        /// </summary>
        public int TotalBlocks { get; set; }

        /// <summary>
        /// Number of notebooks with errors
        /// </summary>
        public int NotebooksWithErrors => Notebooks.Count(n => n.Errors.Any());

        /// <summary>
        /// Number of notebooks with warnings
        /// </summary>
        public int NotebooksWithWarnings => Notebooks.Count(n => n.Warnings.Any());

        /// <summary>
        /// Number of notebooks with long-running blocks
        /// </summary>
        public int NotebooksWithLongRunningBlocks => Notebooks.Count(n => n.LongRunningBlocks.Any());

        /// <summary>
        /// Total number of errors across all notebooks
        /// </summary>
        public int TotalErrors => Notebooks.Sum(n => n.Errors.Count);

        /// <summary>
        /// Total number of warnings across all notebooks
        /// </summary>
        public int TotalWarnings => Notebooks.Sum(n => n.Warnings.Count);

        /// <summary>
        /// Total number of long-running blocks across all notebooks
        /// </summary>
        public int TotalLongRunningBlocks => Notebooks.Sum(n => n.LongRunningBlocks.Count);

        /// <summary>
        /// Total number of issues (errors and warnings combined)
        /// </summary>
        public int TotalIssues => TotalErrors + TotalWarnings;

        /// <summary>
        /// List of notebook issues
        /// </summary>
        public List<NotebookIssues> Notebooks { get; set; } = new List<NotebookIssues>();
    }
}
