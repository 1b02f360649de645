using System.Collections.Generic;

namespace valdetor.Api.Dto.LlmProxy
{
	/// <summary>
	/// Represents an LLM model available through the proxy.
	/// </summary>
	public record LlmProxyModel
	{
		/// <summary>
		/// Logical model ID (e.g., "valdetor-premium", "claude-sonnet-4-5")
		/// </summary>
		public required string ModelId { get; init; }

		/// <summary>
		/// Display name for UI
		/// </summary>
		public required string DisplayName { get; init; }

		/// <summary>
		/// Provider ID that owns this model
		/// </summary>
		public required string ProviderId { get; init; }

		/// <summary>
		/// Actual model name at the provider
		/// </summary>
		public required string ProviderModelName { get; init; }

		/// <summary>
		/// Model family (e.g., "valdetor-llm", "Claude")
		/// </summary>
		public string? ModelFamily { get; init; }

		/// <summary>
		/// Model tier (premium, basic, extended, etc.)
		/// </summary>
		public string? ModelTier { get; init; }

		/// <summary>
		/// Model capabilities
		/// </summary>
		public required LlmProxyCapabilities Capabilities { get; init; }

		/// <summary>
		/// Default temperature if not specified by client
		/// </summary>
		public float? DefaultTemperature { get; init; }

		/// <summary>
		/// Default max tokens if not specified by client
		/// </summary>
		public int? DefaultMaxTokens { get; init; }

		/// <summary>
		/// Additional model-specific metadata
		/// </summary>
		public Dictionary<string, object>? Metadata { get; init; }
	}
}
