using System;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.Investigation
{
	/// <summary>
	/// Request model for creating a new investigation.
	/// </summary>
	public record CreateInvestigationRequest
	{
		/// <summary>
		/// Gets or sets the name of the investigation.
		/// </summary>
		[JsonPropertyName("investigationName")]
		public required string InvestigationName { get; set; }

		/// <summary>
		/// Gets or sets the optional description of the investigation.
		/// </summary>
		[JsonPropertyName("investigationDescription")]
		public string? InvestigationDescription { get; set; }

		/// <summary>
		/// Gets or sets the dataset ID to associate with this investigation.
		/// </summary>
		[JsonPropertyName("datasetId")]
		public required Guid DatasetId { get; set; }

		/// <summary>
		/// Gets or sets whether this investigation is used for the Process Analytics Command Center.
		/// </summary>
		[JsonPropertyName("isUsedForOperationCenter")]
		public bool IsUsedForOperationCenter { get; set; }
	}
}
