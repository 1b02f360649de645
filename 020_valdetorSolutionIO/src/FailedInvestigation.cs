using System;

namespace valdetor.SolutionIO
{
	/// <summary>
	/// Represents a single investigation that failed to load during project loading.
	/// Captures enough detail for the UI to display the failure without re-querying the database.
	/// </summary>
	public class FailedInvestigation
	{
		/// <summary>
		/// The GUID of the investigation that failed to load.
		/// </summary>
		public Guid InvestigationId { get; set; }

		/// <summary>
		/// The display name of the investigation that failed to load.
		/// </summary>
		public string InvestigationName { get; set; } = string.Empty;

		/// <summary>
		/// A description of why the investigation failed to load.
		/// </summary>
		public string ErrorMessage { get; set; } = string.Empty;

		/// <summary>
		/// The type/category of the failure, used for grouping and display logic.
		/// </summary>
		public string ErrorType { get; set; } = string.Empty;

		/// <summary>
		/// When the investigation was created (from database record).
		/// </summary>
		public DateTime? DateCreated { get; set; }

		/// <summary>
		/// The display name of the user who created this investigation.
		/// </summary>
		public string? CreatedByUserName { get; set; }
	}
}
