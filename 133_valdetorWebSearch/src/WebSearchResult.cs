using System.Text.Json;

namespace valdetor.WebSearch
{
    /// <summary>
    /// A single web search result returned by the valdetor platform.
    /// </summary>
    public record WebSearchResult
    {
        /// <summary>
        /// A missing Title or Url makes deserialization throw.
        /// </summary>
        public required string Title { get; init; }
        public required string Url { get; init; }
        public string Description { get; init; } = string.Empty;
        /// <summary>
        /// Kept as raw text, not parsed; null when absent.
        /// </summary>
        public string? DatePublished { get; init; }
    }
}
