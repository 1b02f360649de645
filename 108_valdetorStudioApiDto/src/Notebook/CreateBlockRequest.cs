using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.Notebook;

/// <summary>
/// The required keyword makes System.Text.Json reject a body that omits blockType, operatorName or
/// name, and [Required] rejects null or empty values during model validation. Configuration holds
/// JSON as a raw string with no length limit and is not parsed here.
/// </summary>
public record CreateBlockRequest
{
	/// <summary>
	/// Gets or sets the block type identifier (e.g., "datanotebook.markdownblock").
	/// </summary>
	[JsonPropertyName ("blockType")]
	[Required (ErrorMessage = "BlockType is required")]
	public required string BlockType { get; set; }

	/// <summary>
	/// Gets or sets the operator name for block execution.
	/// </summary>
	[JsonPropertyName ("operatorName")]
	[Required (ErrorMessage = "OperatorName is required")]
	public required string OperatorName { get; set; }

	/// <summary>
	/// Gets or sets the display name of the block.
	/// </summary>
	[JsonPropertyName ("name")]
	[Required (ErrorMessage = "Name is required")]
	[StringLength (255, ErrorMessage = "Name cannot exceed 255 characters")]
	public required string Name { get; set; }

	/// <summary>
	/// Gets or sets the detailed description of the block.
	/// </summary>
	[JsonPropertyName ("description")]
	[StringLength (1000, ErrorMessage = "Description cannot exceed 1000 characters")]
	public string? Description { get; set; }

	/// <summary>
	/// Gets or sets the JSON configuration for block execution.
	/// </summary>
	[JsonPropertyName ("configuration")]
	public string? Configuration { get; set; }

	/// <summary>
	/// Gets or sets the block ID to insert this block after.
	/// If null, appends to end of notebook.
	/// </summary>
	[JsonPropertyName ("insertAfterBlockId")]
	public Guid? InsertAfterBlockId { get; set; }
}
