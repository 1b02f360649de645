using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.AiInvestigation;

/// <summary>
/// Paged list of investigations returned from GET /AiInvestigation/List.
/// </summary>
public record AiInvestigationListReturn
{
    /// <summary>
    /// Investigations returned for the requested page.
    /// </summary>
    [JsonPropertyName("investigations")]
    public required List<AiInvestigationReturn> Investigations { get; set; }

    /// <summary>
    /// Total number of matching investigations across all pages.
    /// </summary>
    [JsonPropertyName("totalCount")]
    public required int TotalCount { get; set; }

    /// <summary>
    /// Page number passed by the caller (1-based).
    /// </summary>
    [JsonPropertyName("page")]
    public required int Page { get; set; }

    /// <summary>
    /// Page size used for the query.
    /// </summary>
    [JsonPropertyName("pageSize")]
    public required int PageSize { get; set; }
}
