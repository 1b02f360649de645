using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.Block
{
	/// <summary>
	/// Single block type definition with usage metadata
	/// </summary>
	public record BlockTypeReturn
	{
		/// <summary>
		/// Operator internal name
		/// </summary>
		[JsonPropertyName("operatorName")]
		public required string OperatorName { get; set; }

		/// <summary>
		/// Display name for UI
		/// </summary>
		[JsonPropertyName("displayName")]
		public required string DisplayName { get; set; }

		/// <summary>
		/// Detailed description
		/// </summary>
		[JsonPropertyName("description")]
		public string? Description { get; set; }

		/// <summary>
		/// Operator category (e.g., User Interface, Visualization, Calculate)
		/// </summary>
		[JsonPropertyName("category")]
		public string? Category { get; set; }

		/// <summary>
		/// Block type if specialized (e.g., Knowledge, Dashboard, LogView)
		/// </summary>
		[JsonPropertyName("blockType")]
		public required string BlockType { get; set; }

		/// <summary>
		/// Documentation URL if available
		/// </summary>
		[JsonPropertyName("documentationUrl")]
		public string? DocumentationUrl { get; set; }

		/// <summary>
		/// Usage frequency score (0.0 = rarely used, 1.0 = commonly used)
		/// </summary>
		[JsonPropertyName("usageFrequency")]
		public double UsageFrequency { get; set; }

		/// <summary>
		/// If true, this operator should never be under the 'OR' filter
		/// </summary>
		[JsonPropertyName("excludeFromOrFilter")]
		public bool ExcludeFromOrFilter { get; set; }

		/// <summary>
		/// Whether auto-title generation is enabled for this operator
		/// </summary>
		[JsonPropertyName("autoTitleEnabled")]
		public bool AutoTitleEnabled { get; set; }

		/// <summary>
		/// Supported display types for this operator
		/// </summary>
		[JsonPropertyName("supportedDisplayTypes")]
		public List<string>? SupportedDisplayTypes { get; set; }

		/// <summary>
		/// Current/default render display type
		/// </summary>
		[JsonPropertyName("renderDisplayType")]
		public string? RenderDisplayType { get; set; }

		/// <summary>
		/// Usage notes or guidance for this block type
		/// </summary>
		[JsonPropertyName("usageNotes")]
		public string? UsageNotes { get; set; }

		/// <summary>
		/// List of related block names (operators commonly used together)
		/// </summary>
		[JsonPropertyName("relatedBlocks")]
		public List<string>? RelatedBlocks { get; set; }

		/// <summary>
		/// List of common use case scenarios for this block
		/// </summary>
		[JsonPropertyName("commonUseCases")]
		public List<string>? CommonUseCases { get; set; }
	}
}
