using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace valdetor.WebSearch
{
    /// <summary>
    /// Client for the valdetor Web Search API.
    /// Authenticates via LicenseSpring license key.
    /// </summary>
    public class WebSearchClient
    {
        private readonly HttpClient _httpClient;
        private readonly string _baseUrl;

        public WebSearchClient(string baseUrl, string licenseKey)
        {
            ArgumentNullException.ThrowIfNull(baseUrl);
            ArgumentNullException.ThrowIfNull(licenseKey);

            _baseUrl = baseUrl.TrimEnd('/');
            _httpClient = new HttpClient();

            // Basic credentials use the fixed user name "~LicenseSpring" and the license key as
            // password, joined by a colon and Base64-encoded, then sent on every request.
            var encoded = Convert.ToBase64String(Encoding.UTF8.GetBytes($"~LicenseSpring:{licenseKey}"));
            _httpClient.DefaultRequestHeaders.Add("Authorization", $"Basic {encoded}");
        }

        /// <summary>
        /// Search the web, proxied through the valdetor platform.
        /// </summary>
        /// <param name="query">The search query (a company name, topic, etc.).</param>
        /// <param name="count">How many results to return (default 5).</param>
        public async Task<List<WebSearchResult>> SearchAsync(
            string query,
            int count = 5,
            CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(query);

            // Anonymous members serialize under the names "query" and "count".
            var body = JsonSerializer.Serialize(new { query, count });
            using var content = new StringContent(body, Encoding.UTF8, "application/json");

            var response = await _httpClient.PostAsync(
                $"{_baseUrl}/websearch/search",
                content,
                cancellationToken);

            // A non-success status throws HttpRequestException before the body is read.
            response.EnsureSuccessStatusCode();

            var result = await response.Content
                .ReadFromJsonAsync<WebSearchResponse>(JsonOptions, cancellationToken);

            // A JSON null body gives an empty list, never null.
            return result?.Results ?? new List<WebSearchResult>();
        }

        private static readonly JsonSerializerOptions JsonOptions = new()
        {
            PropertyNameCaseInsensitive = true
        };

        // Internal envelope returned by the platform — not part of the public API surface.
        private class WebSearchResponse
        {
            public string Query { get; set; } = string.Empty;
            public long TotalResults { get; set; }
            public List<WebSearchResult> Results { get; set; } = new();
        }
    }
}
