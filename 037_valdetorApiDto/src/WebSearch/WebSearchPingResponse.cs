namespace valdetor.Api.Dto.WebSearch
{
	/// <summary>
	/// The response from the web search provider connectivity check
	/// </summary>
	public record WebSearchPingResponse
	{
		/// <summary>
		/// The result of the connectivity check.  "OK" indicates successful connection
		/// </summary>
		public required string Status { get; init; }

		/// <summary>
		/// The name of the web search provider being used (e.g., "GoogleContextual")
		/// </summary>
		public required string Provider { get; init; }
	}
}
