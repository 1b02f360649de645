namespace valdetor.Studio.Shared.Services.ColumnAnalysis
{
	/// <summary>
	/// Result of CSV analysis containing detected columns and statistics
	/// </summary>
	public class CsvAnalysisResult
	{
		/// <summary>
		/// Total number of rows in the CSV (excluding header)
		/// </summary>
		public int TotalRowCount { get; set; }

		/// <summary>
		/// Detected columns with their types
		/// </summary>
		public List<DetectedColumn> Columns { get; set; } = new List<DetectedColumn>();

		/// <summary>
		/// Whether the analysis failed with an error
		/// </summary>
		public bool HasError { get; set; }

		/// <summary>
		/// Error message if HasError is true
		/// </summary>
		public string ErrorMessage { get; set; }

		/// <summary>
		/// Gets all DateTime columns
		/// </summary>
		public List<DetectedColumn> DateTimeColumns => Columns.Where(c => c.IsDateTime).ToList();

		/// <summary>
		/// Gets all String columns
		/// </summary>
		public List<DetectedColumn> StringColumns => Columns.Where(c => c.IsString).ToList();

		/// <summary>
		/// Whether at least one DateTime column exists (required for process mining)
		/// </summary>
		public bool HasDateTimeColumns => DateTimeColumns.Any();

		/// <summary>
		/// Whether at least one String column exists (required for process mining)
		/// </summary>
		public bool HasStringColumns => StringColumns.Any();

		/// <summary>
		/// Whether the CSV has sufficient columns to proceed with process mining
		/// </summary>
		public bool IsValidForProcessMining => HasDateTimeColumns && HasStringColumns;

		/// <summary>
		/// User-friendly error message if not valid for process mining
		/// </summary>
		public string ValidationErrorMessage
		{
			get
			{
				// The timestamp check comes first, so a file lacking both kinds of column reports
				// the missing timestamp.
				if (!HasDateTimeColumns)
				{
					return "This file cannot be used for process mining. No date/time columns were detected. Process mining requires a timestamp column to track when events occurred.";
				}
				if (!HasStringColumns)
				{
					return "This file cannot be used for process mining. No text columns were detected. Process mining requires text columns for Case ID and Activity.";
				}
				// Null means both a DateTime and a string column were found.
				return null;
			}
		}

		/// <summary>
		/// Sample rows for LLM context (optional)
		/// </summary>
		public List<string[]> SampleRows { get; set; } = new List<string[]>();
	}
}
