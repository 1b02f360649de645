using System.Collections.Generic;

namespace valdetor.Api.Dto.WebSearch;

/// <summary>
/// Response for a web search. <see cref="TotalResults"/> reports the total match count,
/// which may exceed the number of returned results.
/// </summary>
public record WebSearchResponse
{
    /// <summary>
    /// The query the caller sent, echoed back verbatim.
    /// </summary>
    public required string Query { get; init; }

    /// <summary>
    /// The ordered page of search results.
    /// </summary>
    public required List<WebSearchResult> Results { get; init; }

    /// <summary>
    /// The total number of matches available, which may exceed the returned page.
    /// </summary>
    public long TotalResults { get; init; }
}
