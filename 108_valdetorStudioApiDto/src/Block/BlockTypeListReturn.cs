using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.Block
{
	/// <summary>
	/// Response containing list of all available block types
	/// </summary>
	public record BlockTypeListReturn
	{
		/// <summary>
		/// List of all available block types
		/// </summary>
		[JsonPropertyName("blockTypes")]
		public List<BlockTypeReturn> BlockTypes { get; set; }

		/// <summary>
		/// List of available categories for grouping
		/// </summary>
		[JsonPropertyName("categories")]
		public List<string> Categories { get; set; }

		/// <summary>
		/// Total count of available block types
		/// </summary>
		[JsonPropertyName("totalCount")]
		public int TotalCount { get; set; }

		/// <summary>
		/// Block types grouped by blockCategory (filtering blocks)
		/// </summary>
		[JsonPropertyName("byBlockCategory")]
		public Dictionary<string, List<BlockTypeReturn>> ByBlockCategory { get; set; }

		/// <summary>
		/// Starts every collection empty, so an empty catalogue serializes as [] and {} rather than
		/// null, and the non-nullable properties always hold a value before being filled.
		/// </summary>
		public BlockTypeListReturn()
		{
			// TotalCount is never derived from this list and stays 0 until set.
			BlockTypes = new List<BlockTypeReturn>();
			Categories = new List<string>();
			ByBlockCategory = new Dictionary<string, List<BlockTypeReturn>>();
		}
	}
}
