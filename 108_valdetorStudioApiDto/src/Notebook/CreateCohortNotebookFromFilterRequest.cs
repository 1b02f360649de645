using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.Notebook;

/// <summary>
/// Request DTO for creating a cohort notebook from a saved filter configuration
/// </summary>
public record CreateCohortNotebookFromFilterRequest
{
	/// <summary>
	/// Gets or sets the name for the cohort
	/// </summary>
	[Required]
	[StringLength(255, ErrorMessage = "Cohort name cannot exceed 255 characters")]
	[JsonPropertyName("cohortName")]
	public required string CohortName { get; set; }

	/// <summary>
	/// Gets or sets the filter operator name (e.g., valdetor.filterdateandtime)
	/// </summary>
	[Required]
	[StringLength(255, ErrorMessage = "Filter operator name cannot exceed 255 characters")]
	[JsonPropertyName("filterOperatorName")]
	public required string FilterOperatorName { get; set; }

	/// <summary>
	/// Gets or sets the filter configuration JSON
	/// </summary>
	[Required]
	[JsonPropertyName("filterConfiguration")]
	public required string FilterConfiguration { get; set; }
}
