using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.Notebook;

/// <summary>
/// Request DTO for creating a notebook from a template by name.
/// </summary>
public record CreateNotebookFromTemplateByNameRequest
{
	/// <summary>
	/// Gets or sets the name of the template to use.
	/// </summary>
	[JsonPropertyName ("templateName")]
	[Required (ErrorMessage = "TemplateName is required")]
	[StringLength (255, ErrorMessage = "TemplateName cannot exceed 255 characters")]
	public required string TemplateName { get; set; }

	/// <summary>
	/// Gets or sets whether to look for a global template (NotebookId is NULL) instead of workspace-specific.
	/// Default: true
	/// </summary>
	[JsonPropertyName ("isGlobal")]
	public bool IsGlobal { get; set; } = true;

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
