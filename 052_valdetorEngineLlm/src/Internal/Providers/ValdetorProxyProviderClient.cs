/*
 * Talks to an OpenAI-compatible proxy. Chat requests go to a wrapped OpenAI client with a provider
 * copy aimed at the proxy url, while model listing is done here with a direct GET to the proxy's
 * GetModels route. Both paths send the provider's ApiKey as a Bearer token and fall back to a
 * configured default url when BaseUrl is null. The listing reads the JSON by hand, accepting
 * property names in any casing, and turns failures into ProviderException.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using valdetor.Engine.Llm.Models;
using valdetor.Engine.Llm.Exceptions;

namespace valdetor.Engine.Llm.Internal.Providers
{
    /// <summary>
    /// Client for valdetor Studio LLM Proxy.
    /// Uses OpenAI-compatible API but with valdetor proxy endpoint and Bearer authentication.
    /// Does NOT require organizationId for accessing shared models.
    /// </summary>
    internal class ValdetorProxyProviderClient : IProviderClient
    {
        private readonly OpenAIProviderClient _openAiClient;
        /// <summary>
        /// A single HttpClient is shared by all instances so connections are reused. Within this
        /// class it is used only for model listing, so its 300-second timeout does not apply to
        /// chat calls.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient()
        {
            Timeout = TimeSpan.FromSeconds(300)
        };

        public ValdetorProxyProviderClient()
        {
            _openAiClient = new OpenAIProviderClient();
        }

        public ProviderType Type => ProviderType.ValdetorProxy;

        public Task<LLMResponse> SendAsync(
            LLMProvider provider,
            string providerModelName,
            List<LLMMessage> messages,
            LLMOptions options,
            CancellationToken cancellationToken)
        {
            // Create a modified provider that uses the proxy endpoint
            // The proxy uses Bearer authentication with valdetor license key
            var proxyProvider = CreateProxyProvider(provider);

            // Use OpenAI client but with proxy endpoint (which uses Bearer auth)
            return _openAiClient.SendAsync(proxyProvider, providerModelName, messages, options, cancellationToken);
        }

        public async Task<IEnumerable<LLMModel>> GetAvailableModelsAsync(LLMProvider provider, CancellationToken cancellationToken)
        {
            try
            {
                // Only null falls back to the default, and an empty BaseUrl is used as is. A
                // trailing slash is kept, so a BaseUrl of host/ produces host//LlmProxy/GetModels.
                var proxyUrl = provider.BaseUrl ?? LlmProxyConfiguration.ProxyApiUrl;
                var url = $"{proxyUrl}/LlmProxy/GetModels";
                using var request = new HttpRequestMessage(HttpMethod.Get, url);
                SetBearerAuth(request, provider.ApiKey);

                var response = await _httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);

                if (!response.IsSuccessStatusCode)
                {
                    var errorContent = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
                    // A 401 or 403 gets a fixed license-key message. Any other failing status
                    // reports the status and the response body.
                    var errorMessage = response.StatusCode switch
                    {
                        System.Net.HttpStatusCode.Unauthorized => "Invalid license key. Please check your valdetor license key and try again.",
                        System.Net.HttpStatusCode.Forbidden => "License key is not authorized. Your license may have expired or exceeded usage limits.",
                        _ => $"Proxy API returned {response.StatusCode}: {errorContent}"
                    };
                    throw new ProviderException(provider.ProviderId, Type.ToString(), errorMessage);
                }

                var contentText = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
                var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                var responseJson = JsonSerializer.Deserialize<JsonElement>(contentText, options);

                // Extract models array - proxy returns PascalCase property names
                if (!TryGetPropertyCaseInsensitive(responseJson, "models", out var modelsArray))
                {
                    throw new ProviderException(provider.ProviderId, Type.ToString(),
                        "API response missing 'models' property");
                }

                // Extract default model ID (if available)
                string defaultModelId = null;
                // A missing or non-string value leaves defaultModelId null. Every modelIdStr below
                // is non-null, so in that case no model is marked default.
                if (TryGetPropertyCaseInsensitive(responseJson, "defaultModelId", out var defaultModelIdProp))
                {
                    if (defaultModelIdProp.ValueKind == JsonValueKind.String)
                    {
                        defaultModelId = defaultModelIdProp.GetString();
                    }
                }

                var models = new List<LLMModel>();

                // EnumerateArray throws if models is not an array. That happens outside the
                // per-model try, so it reaches the outer handler and becomes a ProviderException.
                foreach (var modelJson in modelsArray.EnumerateArray())
                {
                    // A failure on one entry, such as a missing modelId, displayName,
                    // providerModelName, modelFamily or capabilities property, skips only that
                    // entry.
                    try
                    {
                        // Try both camelCase and PascalCase property names
                        var modelIdStr = GetPropertyCaseInsensitive(modelJson, "modelId").GetString() ?? string.Empty;

                        // ProviderId comes from the calling provider, not the JSON. An absent or
                        // JSON-null temperature or token default stays null, and IsDefault
                        // compares ids case-sensitively.
                        var model = new LLMModel
                        {
                            ModelId = modelIdStr,
                            DisplayName = GetPropertyCaseInsensitive(modelJson, "displayName").GetString() ?? string.Empty,
                            ProviderId = provider.ProviderId,
                            ProviderModelName = GetPropertyCaseInsensitive(modelJson, "providerModelName").GetString() ?? string.Empty,
                            ModelFamily = ParseModelFamily(GetPropertyCaseInsensitive(modelJson, "modelFamily").GetString()),
                            DefaultTemperature = TryGetPropertyCaseInsensitive(modelJson, "defaultTemperature", out var tempProp) && tempProp.ValueKind != JsonValueKind.Null
                                ? tempProp.GetSingle()
                                : null,
                            DefaultMaxTokens = TryGetPropertyCaseInsensitive(modelJson, "defaultMaxTokens", out var tokensProp) && tokensProp.ValueKind != JsonValueKind.Null
                                ? tokensProp.GetInt32()
                                : null,
                            Capabilities = ParseCapabilities(GetPropertyCaseInsensitive(modelJson, "capabilities")),
                            IsDefault = modelIdStr == defaultModelId
                        };
                        models.Add(model);
                    }
                    catch
                    {
                        // Skip models that can't be parsed
                        continue;
                    }
                }

                // The list is empty when the array is empty or no entry could be parsed.
                return models;
            }
            catch (ProviderException)
            {
                // Rethrown unchanged so the status and missing-models errors are not wrapped a
                // second time.
                throw;
            }
            catch (Exception ex)
            {
                // Everything else ends up here, including network errors, cancellation or timeout
                // exceptions and invalid JSON, and the original error is kept as the inner
                // exception.
                throw new ProviderException(provider.ProviderId, Type.ToString(),
                    $"Failed to get models from proxy: {ex.Message}", ex);
            }
        }

        private static LLMProvider CreateProxyProvider(LLMProvider provider)
        {
            // Create a new provider configuration pointing to the proxy endpoint
            // Use BaseUrl if specified (custom endpoint), otherwise use default proxy URL
            var proxyBaseUrl = provider.BaseUrl ?? LlmProxyConfiguration.ProxyApiUrl;

            // The copy is labelled OpenAI, matching the client it is handed to, and the other
            // listed fields are copied unchanged.
            return new LLMProvider
            {
                ProviderId = provider.ProviderId,
                Type = ProviderType.OpenAI, // Use OpenAI client since it's compatible
                ApiKey = provider.ApiKey,
                BaseUrl = proxyBaseUrl,
                OrganizationId = provider.OrganizationId, // Keep for compatibility, but not required for shared models
                ApiVersion = provider.ApiVersion,
                Settings = provider.Settings
            };
        }

        private static void SetBearerAuth(HttpRequestMessage request, string licenseKey)
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", licenseKey);
        }

        private static ModelFamily ParseModelFamily(string familyString)
        {
            // Null or empty gives Custom. Matching is exact apart from case, so GPT-4o maps to
            // GPT4o but gpt-4o-mini falls to Custom.
            if (string.IsNullOrEmpty(familyString)) return ModelFamily.Custom;

            return familyString.ToLowerInvariant() switch
            {
                "gpt-5" => ModelFamily.GPT5,
                "o1" => ModelFamily.GPT5, // Map O1 to GPT5 family as it has similar capabilities
                "o3" => ModelFamily.GPT5,
                "o4" => ModelFamily.GPT5,
                "gpt-4.1" => ModelFamily.GPT41,
                "gpt-4o" => ModelFamily.GPT4o,
                "claude-3.5" => ModelFamily.Claude3_5,
                "claude-3" => ModelFamily.Claude3,
                _ => ModelFamily.Custom
            };
        }

        private static ModelCapabilities ParseCapabilities(JsonElement capabilitiesJson)
        {
            // Each flag is false when absent, and the token limits default to 128000 context and
            // 16000 output. Properties not set here keep their ModelCapabilities initial values.
            return new ModelCapabilities
            {
                SupportsTemperature = TryGetPropertyCaseInsensitive(capabilitiesJson, "supportsTemperature", out var temp) && temp.GetBoolean(),
                SupportsTopP = TryGetPropertyCaseInsensitive(capabilitiesJson, "supportsTopP", out var topP) && topP.GetBoolean(),
                SupportsFrequencyPenalty = TryGetPropertyCaseInsensitive(capabilitiesJson, "supportsFrequencyPenalty", out var freq) && freq.GetBoolean(),
                SupportsPresencePenalty = TryGetPropertyCaseInsensitive(capabilitiesJson, "supportsPresencePenalty", out var pres) && pres.GetBoolean(),
                SupportsSystemMessages = TryGetPropertyCaseInsensitive(capabilitiesJson, "supportsSystemMessages", out var sys) && sys.GetBoolean(),
                SupportsVision = TryGetPropertyCaseInsensitive(capabilitiesJson, "supportsVision", out var vision) && vision.GetBoolean(),
                SupportsToolCalling = TryGetPropertyCaseInsensitive(capabilitiesJson, "supportsToolCalling", out var tools) && tools.GetBoolean(),
                MaxContextTokens = TryGetPropertyCaseInsensitive(capabilitiesJson, "maxContextTokens", out var context) ? context.GetInt32() : 128000,
                MaxOutputTokens = TryGetPropertyCaseInsensitive(capabilitiesJson, "maxOutputTokens", out var output) ? output.GetInt32() : 16000,
            };
        }

        /// <summary>
        /// Tries the exact name first, then scans the properties with an ordinal case-insensitive
        /// comparison and returns the first match, so modelId, ModelId and MODELID all resolve.
        /// Both steps require element to be a JSON object.
        /// </summary>
        private static bool TryGetPropertyCaseInsensitive(JsonElement element, string propertyName, out JsonElement value)
        {
            // First try exact match
            if (element.TryGetProperty(propertyName, out value))
                return true;

            // Try case-insensitive match
            foreach (var prop in element.EnumerateObject())
            {
                if (string.Equals(prop.Name, propertyName, StringComparison.OrdinalIgnoreCase))
                {
                    value = prop.Value;
                    return true;
                }
            }

            value = default;
            return false;
        }

        private static JsonElement GetPropertyCaseInsensitive(JsonElement element, string propertyName)
        {
            if (TryGetPropertyCaseInsensitive(element, propertyName, out var value))
                return value;

            // This throw lets the per-model catch in GetAvailableModelsAsync skip an entry that
            // lacks a required property.
            throw new KeyNotFoundException($"Property '{propertyName}' not found in JSON element");
        }
    }
}
