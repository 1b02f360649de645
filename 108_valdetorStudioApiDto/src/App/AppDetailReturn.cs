/*
 * Carries one app's full record as JSON, with its categories, items, permissions and settings
 * nested as lists of their own return records beside the identity and audit fields. As a record,
 * two instances compare equal by value, but each list property compares by reference, so equal
 * contents held in different list objects still make two records unequal.
 */
namespace valdetor.Studio.Api.Dto.App;

/// <summary>
/// Detailed information for a valdetor app including categories, items, permissions, and settings
/// </summary>
public record AppDetailReturn
{
	// Properties
	[System.Text.Json.Serialization.JsonPropertyName("appId")]
	public required System.Guid AppId { get; set; }


	[System.Text.Json.Serialization.JsonPropertyName("tenantId")]
	public required System.Guid TenantId { get; set; }


	[System.Text.Json.Serialization.JsonPropertyName("name")]
	public required string Name { get; set; }


	[System.Text.Json.Serialization.JsonPropertyName("description")]
	public string? Description { get; set; }


	[System.Text.Json.Serialization.JsonPropertyName("thumbnail")]
	public string? Thumbnail { get; set; }


	/// <summary>
	/// Required only means an object initializer must set this, and an empty list satisfies it.
	/// </summary>
	[System.Text.Json.Serialization.JsonPropertyName("categories")]
	public required System.Collections.Generic.List<valdetor.Studio.Api.Dto.App.AppCategoryReturn> Categories { get; set; }


	[System.Text.Json.Serialization.JsonPropertyName("items")]
	public required System.Collections.Generic.List<valdetor.Studio.Api.Dto.App.AppItemReturn> Items { get; set; }


	[System.Text.Json.Serialization.JsonPropertyName("permissions")]
	public required System.Collections.Generic.List<valdetor.Studio.Api.Dto.App.AppPermissionReturn> Permissions { get; set; }


	[System.Text.Json.Serialization.JsonPropertyName("settings")]
	public required System.Collections.Generic.List<valdetor.Studio.Api.Dto.App.AppSettingReturn> Settings { get; set; }


	[System.Text.Json.Serialization.JsonPropertyName("dateCreated")]
	public required System.DateTime DateCreated { get; set; }


	/// <summary>
	/// Null here, and in the two user ids below, means no value was given; DateCreated has no such
	/// case because it is required and non-nullable.
	/// </summary>
	[System.Text.Json.Serialization.JsonPropertyName("dateModified")]
	public System.DateTime? DateModified { get; set; }


	[System.Text.Json.Serialization.JsonPropertyName("createdBy")]
	public System.Guid? CreatedBy { get; set; }


	[System.Text.Json.Serialization.JsonPropertyName("modifiedBy")]
	public System.Guid? ModifiedBy { get; set; }
}
