namespace valdetor.Studio.Shared.Models
{
    /// <summary>
    /// Describes a single per-row error that occurred during CSV/XLSX dataset loading.
    /// The user sees a list of these in the UI so they can decipher which rows failed
    /// and why, and can re-export a corrected file.
    /// </summary>
    public record LoadDatasetRowIssue
    {
        /// <summary>
        /// Zero-based data row index that failed (does not include the header row).
        /// This matches the index used internally by the CSV CacheBuilder.
        /// </summary>
        public required int RowIndex { get; set; }

        /// <summary>
        /// Name of the column whose value failed schema validation or type conversion.
        /// </summary>
        public required string ColumnName { get; set; }

        /// <summary>
        /// Kind of error that occurred for this row.
        /// </summary>
        public required string ErrorType { get; set; }

        /// <summary>
        /// The human-readable text from CsvParseException — e.g.
        /// "City: [2] [City50][City50] failed field conversion type(System.DateTime)".
        /// Shown verbatim in the dataset error dialog.
        /// </summary>
        public string? Message { get; set; }

        /// <summary>
        /// What happened to this row. One of:
        ///   "ValueInvalidToEmpty"   — the cell failed type conversion and was set to Value.Empty,
        ///   "RowSkipped"            — the whole row was dropped because the file-exception policy is Skip,
        ///   "LoadAborted"           — the load was aborted when the file-exception policy is Error,
        ///   "AwaitingUserChoice"    — the UI dialog is open waiting for Skip / Abort reply.
        /// </summary>
        public required string Outcome { get; set; }
    }
}
