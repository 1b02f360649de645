/*
 * Describes the JSON body for changing a block, with every field nullable so a body may carry any
 * subset.
 */
namespace valdetor.Studio.Api.Dto.Block;

public record UpdateBlockRequest
{
	// Properties
	[System.Text.Json.Serialization.JsonPropertyName("blockTitle")]
	public string? BlockTitle { get; set; }


	[System.Text.Json.Serialization.JsonPropertyName("blockDescription")]
	public string? BlockDescription { get; set; }


	/// <summary>
	/// An omitted field and an explicit JSON null both arrive as null here, and likewise for every
	/// field below, so the two cannot be told apart.
	/// </summary>
	[System.Text.Json.Serialization.JsonPropertyName("blockOrder")]
	public int? BlockOrder { get; set; }

	/// <summary>
	/// Block-specific configuration
	/// </summary>
	[System.Text.Json.Serialization.JsonPropertyName("configuration")]
	public string? Configuration { get; set; }

	/// <summary>
	/// Block disabled state
	/// </summary>
	[System.Text.Json.Serialization.JsonPropertyName("isDisabled")]
	public bool? IsDisabled { get; set; }

	/// <summary>
	/// Last modified timestamp
	/// </summary>
	[System.Text.Json.Serialization.JsonPropertyName("dateModified")]
	public System.DateTime? DateModified { get; set; }
}
