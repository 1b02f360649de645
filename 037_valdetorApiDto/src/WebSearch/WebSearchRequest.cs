namespace valdetor.Api.Dto.WebSearch
{
	/// <summary>
	/// A search request to the external web search provider
	/// </summary>
	public record WebSearchRequest
	{
		/// <summary>
		/// The search query to send to the web search provider
		/// </summary>
		public required string Query { get; init; }

		/// <summary>
		/// The maximum number of search results to return
		/// </summary>
		public int Count { get; init; } = 5;

		/// <summary>
		/// The market/locale for the search results (e.g., "en" for English)
		/// </summary>
		public string Market { get; init; } = "en";
	}
}
