using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;

namespace valdetor.Studio.Shared.Models
{
    /// <summary>
    /// Record equality compares the Errors and RowIssues lists by reference, so two results with
    /// equal contents but separate lists are not equal.
    /// </summary>
    public record LoadDatasetResult
    {
        /// <summary>
        /// True if the overall load succeeded (no fatal errors). When true, DatasetId
        /// is non-null. Per-row issues may still have occurred — check HasRowIssues.
        /// </summary>
        [MemberNotNullWhen(true, nameof(DatasetId))]
        public bool Success => !Errors.Any();

        /// <summary>
        /// Success only looks at Errors. The MemberNotNullWhen promise is not checked, so whoever
        /// fills a result with no errors must also set DatasetId.
        /// </summary>
        public Guid? DatasetId { get; set; } = null;
        public int? CaseCount { get; set; } = null;
        public int? EventCount { get; set; } = null;
        public List<string> Errors { get; set; } = new List<string>();

        /// <summary>
        /// True if any per-row issues were recorded.
        /// </summary>
        public bool HasRowIssues => RowIssues.Any();

        /// <summary>
        /// Detailed per-row error information. Surfaced in the UI so the user can see
        /// exactly which rows failed and why. Empty when no per-row issues occurred.
        /// </summary>
        public List<LoadDatasetRowIssue> RowIssues { get; set; } = new List<LoadDatasetRowIssue>();

        /// <summary>
        /// Number of rows skipped during load (FileBadExceptionAction.Skip or user choosing
        /// to skip a bad row in the UI dialog). Null if the import has not finished yet.
        /// </summary>
        public int? SkippedRowsCount { get; set; } = null;

        /// <summary>
        /// Number of individual cells whose value failed type conversion and were set to
        /// Value.Empty. Null if not finished.
        /// </summary>
        public int? InvalidValueCount { get; set; } = null;

        /// <summary>
        /// Gives one line per error, each ending in a newline. Returns an empty string when there
        /// are no errors.
        /// </summary>
        public string GetFullErrorMessage()
        {
            var builder = new StringBuilder();
            foreach (var error in Errors)
            {
                builder.AppendLine(error);
            }
            return builder.ToString();
        }

        public LoadDatasetResult()
        {
        }

        /// <summary>
        /// An empty errors sequence gives a result where Success is true. A null rowIssues leaves
        /// RowIssues empty.
        /// </summary>
        public LoadDatasetResult(IEnumerable<string> errors, IEnumerable<LoadDatasetRowIssue>? rowIssues = null)
        {
            Errors.AddRange(errors);
            if (rowIssues != null)
            {
                RowIssues.AddRange(rowIssues);
            }
        }
    }
}
