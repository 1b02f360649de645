using System.Collections.Generic;

namespace valdetor.Studio.CoPilot.Services
{
	/// <summary>
	/// Represents the result of retrieving available models for a tenant.
	/// </summary>
	public class ModelListResult
	{
		/// <summary>
		/// Gets or sets whether the model retrieval was successful.
		/// </summary>
		public bool Success { get; set; }

		/// <summary>
		/// Gets or sets whether the result is from cloud mode (true) or local mode (false).
		/// </summary>
		public bool IsCloudMode { get; set; }

		/// <summary>
		/// Gets or sets the list of available models.
		/// </summary>
		public List<ModelInfo> Models { get; set; } = new List<ModelInfo>();

		/// <summary>
		/// Gets or sets the default model for the tenant.
		/// </summary>
		public ModelInfo? DefaultModel { get; set; }

		/// <summary>
		/// Gets or sets error message if retrieval failed.
		/// </summary>
		public string? ErrorMessage { get; set; }

		/// <summary>
		/// Gets or sets the type of error if retrieval failed.
		/// </summary>
		public CopilotErrorType ErrorType { get; set; }
	}
}
