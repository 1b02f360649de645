namespace valdetor.Studio.Shared.Services.ColumnAnalysis
{
	/// <summary>
	/// Result from LLM column selection
	/// </summary>
	public class ColumnSelectionResult
	{
		/// <summary>
		/// Selected column for Case ID
		/// </summary>
		public string CaseIdColumn { get; set; }

		/// <summary>
		/// Confidence score for Case ID selection (0-100)
		/// </summary>
		public int CaseIdConfidence { get; set; }

		/// <summary>
		/// Selected column for Activity
		/// </summary>
		public string ActivityColumn { get; set; }

		/// <summary>
		/// Confidence score for Activity selection (0-100)
		/// </summary>
		public int ActivityConfidence { get; set; }

		/// <summary>
		/// Selected column for Timestamp
		/// </summary>
		public string TimestampColumn { get; set; }

		/// <summary>
		/// Confidence score for Timestamp selection (0-100)
		/// </summary>
		public int TimestampConfidence { get; set; }

		/// <summary>
		/// Selected column for Resource (optional)
		/// </summary>
		public string ResourceColumn { get; set; }

		/// <summary>
		/// Confidence score for Resource selection (0-100), 0 if not selected
		/// </summary>
		public int ResourceConfidence { get; set; }

		/// <summary>
		/// Whether the selection has an error (e.g., missing DateTime columns)
		/// </summary>
		public bool HasError { get; set; }

		/// <summary>
		/// Error message if HasError is true
		/// </summary>
		public string ErrorMessage { get; set; }

		/// <summary>
		/// Whether all required columns are selected (CaseId, Activity, Timestamp)
		/// </summary>
		public bool IsComplete => !string.IsNullOrEmpty(CaseIdColumn) &&
		                          !string.IsNullOrEmpty(ActivityColumn) &&
		                          !string.IsNullOrEmpty(TimestampColumn);
	}
}
