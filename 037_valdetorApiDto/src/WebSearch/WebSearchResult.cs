namespace valdetor.Api.Dto.WebSearch;

/// <summary>
/// A single search result carrying the title, url, description, and date published.
/// </summary>
public record WebSearchResult
{
    /// <summary>
    /// The result page title.
    /// </summary>
    public required string Title { get; init; }

    /// <summary>
    /// The URL of the result page.
    /// </summary>
    public required string Url { get; init; }

    /// <summary>
    /// A short summary of the result. Defaults to empty.
    /// </summary>
    public string Description { get; init; } = "";

    /// <summary>
    /// The publication date as reported, when known.
    /// </summary>
    public string? DatePublished { get; init; }
}
