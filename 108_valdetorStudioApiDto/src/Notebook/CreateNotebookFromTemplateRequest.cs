using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.Notebook;

/// <summary>
/// Request DTO for creating a notebook from a template.
/// </summary>
public record CreateNotebookFromTemplateRequest
{
	/// <summary>
	/// Gets or sets the template ID to use.
	/// </summary>
	[JsonPropertyName ("templateId")]
	[Required (ErrorMessage = "TemplateId is required")]
	public required Guid TemplateId { get; set; }

	/// <summary>
	/// Gets or sets the name for the new notebook (optional, defaults to template name).
	/// </summary>
	[JsonPropertyName ("name")]
	[StringLength (255, ErrorMessage = "Name cannot exceed 255 characters")]
	public string? Name { get; set; }

	/// <summary>
	/// Gets or sets the description for the new notebook (optional, defaults to template description).
	/// </summary>
	[JsonPropertyName ("description")]
	[StringLength (1000, ErrorMessage = "Description cannot exceed 1000 characters")]
	public string? Description { get; set; }
}
