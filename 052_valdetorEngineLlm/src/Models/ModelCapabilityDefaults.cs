using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.Engine.Llm.Models
{
	/// <summary>
	/// Central hardcoded capability defaults.
	/// All capability detection and population should flow through this class
	/// to ensure a single source of truth for model capability values.
	/// </summary>
	public static class ModelCapabilityDefaults
	{
		/// <summary>
		/// The dictionary uses the default case-sensitive comparer, so GetDefaults scans the keys
		/// for other casings. Because lookup falls back to prefixes, adding a key can change what
		/// existing names resolve to. For example, adding "gpt-4o-mini-x" would take over names
		/// that now resolve to "gpt-4o-mini".
		/// </summary>
		private static readonly Dictionary<string, ModelCapabilityDefault> _defaults = new Dictionary<string, ModelCapabilityDefault>
		{
			// ==================== OpenAI Models ====================

			// GPT-5.1 Series (2025)
			["gpt-5.1-instant"] = new ModelCapabilityDefault(128000, 16000),
			["gpt-5.1-thinking"] = new ModelCapabilityDefault(196000, 32000),

			// GPT-5 Series (2025)
			["gpt-5"] = new ModelCapabilityDefault(400000, 128000),
			["gpt-5-mini"] = new ModelCapabilityDefault(400000, 128000),
			["gpt-5-nano"] = new ModelCapabilityDefault(400000, 128000),

			// GPT-4.1 Series (2025)
			["gpt-4.1"] = new ModelCapabilityDefault(1048000, 32000),
			["gpt-4.1-mini"] = new ModelCapabilityDefault(1048000, 32000),
			["gpt-4.1-nano"] = new ModelCapabilityDefault(1048000, 32000),

			// GPT-4o Series
			["gpt-4o"] = new ModelCapabilityDefault(128000, 16000),
			["gpt-4o-mini"] = new ModelCapabilityDefault(128000, 16000),

			// GPT-4 Series
			["gpt-4"] = new ModelCapabilityDefault(128000, 16000),
			["gpt-4-turbo"] = new ModelCapabilityDefault(128000, 4096),
			["gpt-3.5-turbo"] = new ModelCapabilityDefault(16000, 4000),

			// o1 Reasoning Models
			["o1"] = new ModelCapabilityDefault(200000, 100000),
			["o1-mini"] = new ModelCapabilityDefault(128000, 65500),
			["o1-preview"] = new ModelCapabilityDefault(128000, 32000),
			["o1-pro"] = new ModelCapabilityDefault(200000, 100000),

			// o3 Reasoning Models
			["o3"] = new ModelCapabilityDefault(128000, 100000),
			["o3-mini"] = new ModelCapabilityDefault(200000, 100000),
			["o4-mini"] = new ModelCapabilityDefault(128000, 100000),

			// ==================== Claude Models ====================

			["claude-3-7-sonnet"] = new ModelCapabilityDefault(200000, 8000),
			["claude-3-5-sonnet"] = new ModelCapabilityDefault(200000, 8000),
			["claude-3-5-haiku"] = new ModelCapabilityDefault(200000, 8000),
			["claude-3-opus"] = new ModelCapabilityDefault(200000, 4000),
			["claude-3-sonnet"] = new ModelCapabilityDefault(200000, 4000),
			["claude-3-haiku"] = new ModelCapabilityDefault(200000, 4000),

			// ==================== Gemini Models ====================

			["gemini-2.5-pro"] = new ModelCapabilityDefault(1048000, 64000),
			["gemini-2.0-flash"] = new ModelCapabilityDefault(1048000, 8000),
			["gemma-3"] = new ModelCapabilityDefault(128000, 8000),

			// ==================== Mistral Models ====================

			["mistral-nemo"] = new ModelCapabilityDefault(128000, 4000),
			["mistral-large"] = new ModelCapabilityDefault(32000, 4000),
			["mistral-medium"] = new ModelCapabilityDefault(32000, 4000),
			["mistral-small"] = new ModelCapabilityDefault(32000, 4000),
			["mistral-7b-instruct"] = new ModelCapabilityDefault(32000, 4000),

			// ==================== DeepSeek Models ====================

			["deepseek-chat"] = new ModelCapabilityDefault(64000, 8000),
			["deepseek-reasoner"] = new ModelCapabilityDefault(64000, 8000),

			// ==================== Qwen Models ====================

			["qwen2.5-coder-32b"] = new ModelCapabilityDefault(131000, 8000),
			["qwen2.5-72b-instruct"] = new ModelCapabilityDefault(131000, 8000),
			["qwen2.5-3b"] = new ModelCapabilityDefault(32000, 8000),
			["qwq"] = new ModelCapabilityDefault(32000, 8000),

			// ==================== Llama Models ====================

			["llama-3.3-70b"] = new ModelCapabilityDefault(131000, 2000),

			// ==================== Microsoft Models ====================

			["phi4"] = new ModelCapabilityDefault(16000, 16000)
		};

		/// <summary>
		/// Gets the hardcoded capability defaults for a model by its ProviderModelName.
		/// Uses case-insensitive prefix matching to find the most specific match.
		/// Returns null if no defaults are found (model is not in the hardcoded database).
		/// </summary>
		public static ModelCapabilityDefault GetDefaults(string providerModelName)
		{
			// Returns null for null or blank input before StartsWith is reached, which would throw
			// on null.
			if (string.IsNullOrWhiteSpace(providerModelName))
				return null;

			// Try exact match first
			if (_defaults.TryGetValue(providerModelName, out var exactMatch))
				return exactMatch;

			// Try case-insensitive exact match
			var caseInsensitiveKey = _defaults.Keys
				.FirstOrDefault(k => k.Equals(providerModelName, StringComparison.OrdinalIgnoreCase));
			// This is a linear scan of every key for names whose casing differs from the stored
			// key.
			if (caseInsensitiveKey != null)
				return _defaults[caseInsensitiveKey];

			// Fall back to longest prefix match for versioned model names
			var prefixMatch = _defaults.Keys
				.Where(k => providerModelName.StartsWith(k, StringComparison.OrdinalIgnoreCase))
				.OrderByDescending(k => k.Length)
				.FirstOrDefault();

			// The longest key that is a prefix of the name wins. For example,
			// "gpt-4o-mini-2024-07-18" matches "gpt-4", "gpt-4o" and "gpt-4o-mini", and resolves
			// to "gpt-4o-mini". "gpt-5.1-pro" matches no gpt-5.1 key and resolves to "gpt-5". Two
			// distinct prefixes of the same name cannot have equal length, so the result is
			// unique.
			if (prefixMatch == null)
				return null;

			return _defaults[prefixMatch];
		}

		/// <summary>
		/// Checks whether hardcoded defaults exist for the given provider model name.
		/// </summary>
		public static bool HasDefaults(string providerModelName)
		{
			// Follows the same rules, so any name that starts with a known key returns true.
			return GetDefaults(providerModelName) != null;
		}

		/// <summary>
		/// Gets all known model names in the defaults database.
		/// </summary>
		public static IEnumerable<string> GetKnownModels()
		{
			// Returns the dictionary's key collection itself, not a copy.
			return _defaults.Keys;
		}
	}
}
