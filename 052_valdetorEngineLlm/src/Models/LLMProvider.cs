/*
 * Holds one provider's connection settings: identifier, type, API key, optional base URL,
 * organization and API version, plus free-form string settings.
 */
using System.Collections.Generic;

namespace valdetor.Engine.Llm.Models
{
	/// <summary>
	/// Represents an LLM provider configuration.
	/// </summary>
	public class LLMProvider
	{
		public string ProviderId { get; set; } = string.Empty;
		public ProviderType Type { get; set; }
		public string ApiKey { get; set; } = string.Empty;
		public string BaseUrl { get; set; }
		public string OrganizationId { get; set; }
		public string ApiVersion { get; set; }
		public Dictionary<string, string> Settings { get; set; }
	}
}
