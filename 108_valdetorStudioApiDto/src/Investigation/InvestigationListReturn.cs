using System.Text.Json.Serialization;
using System.Collections.Generic;

namespace valdetor.Studio.Api.Dto.Investigation
{
	/// <summary>
	/// Return class containing a paginated list of investigations.
	/// </summary>
	public record InvestigationListReturn
	{
		/// <summary>
		/// Gets or sets the list of investigations.
		/// </summary>
		[JsonPropertyName("investigations")]
		public required List<InvestigationReturn> Investigations { get; set; }

		/// <summary>
		/// Gets or sets the total count of investigations.
		/// </summary>
		[JsonPropertyName("totalCount")]
		public required int TotalCount { get; set; }

		/// <summary>
		/// Gets or sets the current page number.
		/// </summary>
		[JsonPropertyName("page")]
		public required int Page { get; set; }

		/// <summary>
		/// Gets or sets the page size.
		/// </summary>
		[JsonPropertyName("pageSize")]
		public required int PageSize { get; set; }
	}
}
