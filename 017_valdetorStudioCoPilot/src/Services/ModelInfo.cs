using System;

namespace valdetor.Studio.CoPilot.Services
{
	/// <summary>
	/// Represents information about an available LLM model.
	/// </summary>
	public class ModelInfo
	{
		/// <summary>
		/// Gets or sets the unique identifier for this model.
		/// </summary>
		public Guid Id { get; set; }

		/// <summary>
		/// Gets or sets the user-friendly display name for this model.
		/// </summary>
		public string DisplayName { get; set; } = string.Empty;

		/// <summary>
		/// Gets or sets the actual model name used in provider API calls.
		/// </summary>
		public string ProviderModelName { get; set; } = string.Empty;

		/// <summary>
		/// Gets or sets the unique model identifier used for system operations.
		/// </summary>
		public string ModelId { get; set; } = string.Empty;

		/// <summary>
		/// Gets or sets the name of the LLM provider that hosts this model.
		/// </summary>
		public string ProviderName { get; set; } = string.Empty;

		/// <summary>
		/// Gets or sets the type of LLM provider (e.g., "openai", "anthropic", "azure-openai").
		/// </summary>
		public string ProviderType { get; set; } = string.Empty;

		/// <summary>
		/// Gets or sets the model family this model belongs to.
		/// </summary>
		public string? ModelFamily { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this is the default model for the tenant.
		/// </summary>
		public bool IsDefault { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this model supports system messages.
		/// </summary>
		public bool SupportsSystemMessages { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this model supports streaming responses.
		/// </summary>
		public bool SupportsStreaming { get; set; }

		/// <summary>
		/// Gets or sets the default temperature setting for this model.
		/// </summary>
		public double? DefaultTemperature { get; set; }
	}
}
