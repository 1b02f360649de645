/*
 * Wraps one page of app summaries with the total match count and the page number and size used, so
 * a client can work out how many pages exist.
 */
namespace valdetor.Studio.Api.Dto.App;

/// <summary>
/// List of apps with pagination information
/// </summary>
public record AppListReturn
{
	// Properties
	[System.Text.Json.Serialization.JsonPropertyName("apps")]
	public required System.Collections.Generic.List<valdetor.Studio.Api.Dto.App.AppSummaryReturn> Apps { get; set; }


	[System.Text.Json.Serialization.JsonPropertyName("totalCount")]
	public required int TotalCount { get; set; }


	[System.Text.Json.Serialization.JsonPropertyName("page")]
	public required int Page { get; set; }


	[System.Text.Json.Serialization.JsonPropertyName("pageSize")]
	public required int PageSize { get; set; }
}
