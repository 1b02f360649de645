using System;

namespace valdetor.Studio.Types
{
    /// <summary>
    /// The value a customer model server holds in its provider type field.
    /// </summary>
    public static class CustomerModelServerType
    {
        public const string ProviderType = "LMStudio";

        /// <summary>
        /// Whether a server's provider type names that provider, ignoring case.
        /// </summary>
        public static bool Is(string? providerType)
        {
            // Null or any other text gives false. "lmstudio" in any case gives true.
            return string.Equals(providerType, ProviderType, StringComparison.OrdinalIgnoreCase);
        }
    }
}
