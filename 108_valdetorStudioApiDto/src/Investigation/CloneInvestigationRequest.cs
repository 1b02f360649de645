using System;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.Investigation
{
	/// <summary>
	/// Request model for cloning an investigation to another project.
	/// </summary>
	public record CloneInvestigationRequest
	{
		/// <summary>
		/// Gets or sets the ID of the target project where the investigation will be cloned.
		/// If not specified, the clone will be created in the same project as the original investigation.
		/// </summary>
		[JsonPropertyName("targetProjectId")]
		public Guid? TargetProjectId { get; set; }

		/// <summary>
		/// Gets or sets the ID of the dataset to associate with the cloned investigation.
		/// If not specified, the clone will use the same dataset as the original investigation.
		/// </summary>
		[JsonPropertyName("targetDatasetId")]
		public Guid? TargetDatasetId { get; set; }

		/// <summary>
		/// Gets or sets the folder ID in the target project where the investigation will be placed.
		/// If not specified, the investigation will be placed at the root level of the target project.
		/// </summary>
		[JsonPropertyName("targetFolderId")]
		public Guid? TargetFolderId { get; set; }
	}
}
