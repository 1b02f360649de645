using System.Text.Json.Serialization;
using System;

namespace valdetor.Studio.Api.Dto.Investigation
{
	/// <summary>
	/// Return model for investigation data.
	/// </summary>
	public record InvestigationReturn
	{
		/// <summary>
		/// Gets or sets the unique identifier of the investigation.
		/// </summary>
		[JsonPropertyName("investigationId")]
		public required Guid InvestigationId { get; set; }

		/// <summary>
		/// Gets or sets the project ID this investigation belongs to.
		/// </summary>
		[JsonPropertyName("projectId")]
		public required Guid ProjectId { get; set; }

		/// <summary>
		/// Gets or sets the name of the investigation.
		/// </summary>
		[JsonPropertyName("investigationName")]
		public required string InvestigationName { get; set; }

		/// <summary>
		/// Gets or sets the description of the investigation.
		/// </summary>
		[JsonPropertyName("investigationDescription")]
		public string? InvestigationDescription { get; set; }

		/// <summary>
		/// Gets or sets the dataset ID that this investigation uses.
		/// </summary>
		[JsonPropertyName("datasetId")]
		public required Guid DatasetId { get; set; }

		/// <summary>
		/// Gets or sets the date the investigation was created.
		/// </summary>
		[JsonPropertyName("dateCreated")]
		public required DateTime DateCreated { get; set; }

		/// <summary>
		/// Gets or sets the date the investigation was last modified.
		/// </summary>
		[JsonPropertyName("dateModified")]
		public DateTime? DateModified { get; set; }

		/// <summary>
		/// Gets or sets the user ID who created the investigation.
		/// </summary>
		[JsonPropertyName("createdBy")]
		public Guid? CreatedBy { get; set; }

		/// <summary>
		/// Gets or sets the user ID who last modified the investigation.
		/// </summary>
		[JsonPropertyName("modifiedBy")]
		public Guid? ModifiedBy { get; set; }

		/// <summary>
		/// Gets or sets the investigation order within the project.
		/// </summary>
		[JsonPropertyName("investigationOrder")]
		public required decimal InvestigationOrder { get; set; }

		/// <summary>
		/// Gets or sets whether this investigation is used for the Process Analytics Command Center.
		/// </summary>
		[JsonPropertyName("isUsedForOperationCenter")]
		public required bool IsUsedForOperationCenter { get; set; }

		/// <summary>
		/// Gets or sets the investigation-specific folder ID for file organization.
		/// </summary>
		[JsonPropertyName("investigationFolderId")]
		public Guid? InvestigationFolderId { get; set; }

		/// <summary>
		/// Gets or sets the count of notebooks in this investigation.
		/// </summary>
		[JsonPropertyName("notebookCount")]
		public required int NotebookCount { get; set; }
	}
}
