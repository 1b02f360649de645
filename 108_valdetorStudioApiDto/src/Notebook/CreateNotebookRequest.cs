using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.Notebook;

/// <summary>
/// NotebookType has no validation attribute, so any string, including values outside the listed
/// types, passes model validation here. Only Name must be present.
/// </summary>
public record CreateNotebookRequest
{
	/// <summary>
	/// Gets or sets the display name of the notebook.
	/// </summary>
	[JsonPropertyName ("name")]
	[Required (ErrorMessage = "Name is required")]
	[StringLength (255, ErrorMessage = "Name cannot exceed 255 characters")]
	public required string Name { get; set; }

	/// <summary>
	/// Gets or sets the detailed description of the notebook.
	/// </summary>
	[JsonPropertyName ("description")]
	[StringLength (1000, ErrorMessage = "Description cannot exceed 1000 characters")]
	public string? Description { get; set; }

	/// <summary>
	/// Gets or sets the notebook type (Standard, AlertTemplate, Scheduled, Integration).
	/// Optional - defaults to Standard.
	/// </summary>
	[JsonPropertyName ("notebookType")]
	public string? NotebookType { get; set; }
}
