/*
 * Holds the lighter per-app fields for each entry of a paged app list: the same identity, text and
 * audit fields as the detail record, but without the nested category, item, permission and setting
 * lists.
 */
namespace valdetor.Studio.Api.Dto.App;

/// <summary>
/// Summary information for a valdetor app (used in list views)
/// </summary>
public record AppSummaryReturn
{
	// Properties
	[System.Text.Json.Serialization.JsonPropertyName("appId")]
	public required System.Guid AppId { get; set; }


	[System.Text.Json.Serialization.JsonPropertyName("tenantId")]
	public required System.Guid TenantId { get; set; }


	/// <summary>
	/// Name is the only required text field, while Description and Thumbnail deserialize to null
	/// when the JSON leaves them out.
	/// </summary>
	[System.Text.Json.Serialization.JsonPropertyName("name")]
	public required string Name { get; set; }


	[System.Text.Json.Serialization.JsonPropertyName("description")]
	public string? Description { get; set; }


	[System.Text.Json.Serialization.JsonPropertyName("thumbnail")]
	public string? Thumbnail { get; set; }


	[System.Text.Json.Serialization.JsonPropertyName("dateCreated")]
	public required System.DateTime DateCreated { get; set; }


	[System.Text.Json.Serialization.JsonPropertyName("dateModified")]
	public System.DateTime? DateModified { get; set; }


	[System.Text.Json.Serialization.JsonPropertyName("createdBy")]
	public System.Guid? CreatedBy { get; set; }


	[System.Text.Json.Serialization.JsonPropertyName("modifiedBy")]
	public System.Guid? ModifiedBy { get; set; }
}
