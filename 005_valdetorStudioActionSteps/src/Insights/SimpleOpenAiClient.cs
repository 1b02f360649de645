using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using valdetor.SuperLogging;

namespace valdetor.Studio.ActionSteps.Insights;

/// <summary>
/// Simple dedicated OpenAI client for Insights narrative generation.
/// Minimal wrapper that focuses on JSON narrative generation without MCP complexity.
/// </summary>
public class SimpleOpenAiClient
{
    private readonly HttpClient _httpClient;
    private readonly string _model;
    private const string ApiUrl = "https://api.openai.com/v1/chat/completions";
    /// <summary>
    /// This allows up to MaxRetries + 1 attempts in total, which is four requests.
    /// </summary>
    private const int MaxRetries = 3;
    private static readonly TimeSpan InitialRetryDelay = TimeSpan.FromSeconds(2);

    /// <summary>
    /// Creates a new SimpleOpenAiClient.
    /// </summary>
    /// <param name="apiKey">OpenAI API key (or set OPENAI_API_KEY env var)</param>
    /// <param name="model">Model to use (default: gpt-4o-mini)</param>
    public SimpleOpenAiClient(string? apiKey = null, string model = "gpt-4o-mini")
    {
        // An explicit key takes precedence. The environment variable is read only when apiKey is
        // null, not when it is empty.
        var key = apiKey ?? Environment.GetEnvironmentVariable("OPENAI_API_KEY");
        if (string.IsNullOrEmpty(key))
        {
            throw new InvalidOperationException("OpenAI API key not found. Set OPENAI_API_KEY environment variable or pass key to constructor.");
        }

        _model = model;
        _httpClient = new HttpClient();
        _httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", key);
        _httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
        // The client is created once per instance and has a two-minute timeout. When that timeout
        // expires it shows up as a TaskCanceledException, which the loop below retries.
        _httpClient.Timeout = TimeSpan.FromMinutes(2);
    }

    /// <summary>
    /// Determines if an HTTP status code represents a transient error worth retrying.
    /// </summary>
    private static bool IsTransientError(HttpStatusCode statusCode)
    {
        return statusCode == HttpStatusCode.BadGateway ||        // 502
               statusCode == HttpStatusCode.ServiceUnavailable ||  // 503
               statusCode == HttpStatusCode.GatewayTimeout ||      // 504
               statusCode == HttpStatusCode.RequestTimeout ||      // 408
               statusCode == HttpStatusCode.TooManyRequests;       // 429
    }

    /// <summary>
    /// Sends a message to OpenAI and returns the response.
    /// Includes retry logic with exponential backoff for transient errors.
    /// </summary>
    /// <param name="systemMessage">System prompt (instructions)</param>
    /// <param name="userMessage">User message (data context)</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>The response content as a string</returns>
    public async Task<string> SendAsync(string systemMessage, string userMessage, System.Threading.CancellationToken cancellationToken = default)
    {
        var request = new
        {
            model = _model,
            messages = new[]
            {
                new { role = "system", content = systemMessage },
                new { role = "user", content = userMessage }
            },
            temperature = 0.7,
            max_tokens = 2000,
            response_format = new { type = "json_object" }
        };

        var json = JsonSerializer.Serialize(request);

        Exception? lastException = null;

        for (int attempt = 0; attempt <= MaxRetries; attempt++)
        {
            try
            {
                // A new StringContent is built on each attempt, because content that has already
                // been sent cannot be posted again.
                var content = new StringContent(json, Encoding.UTF8, "application/json");
                var response = await _httpClient.PostAsync(ApiUrl, content, cancellationToken);

                if (response.IsSuccessStatusCode)
                {
                    var responseJson = await response.Content.ReadAsStringAsync(cancellationToken);
                    var responseObj = JsonSerializer.Deserialize<JsonElement>(responseJson);

                    if (responseObj.TryGetProperty("choices", out var choices) &&
                        choices.GetArrayLength() > 0)
                    {
                        var firstChoice = choices[0];
                        if (firstChoice.TryGetProperty("message", out var message) &&
                            message.TryGetProperty("content", out var contentElement))
                        {
                            return contentElement.GetString() ?? string.Empty;
                        }
                    }

                    // A 200 response without choices[0].message.content throws here. No catch
                    // below matches this exception type, so it is never retried.
                    throw new InvalidOperationException("Failed to parse OpenAI response");
                }

                // Check if this is a transient error that should be retried
                if (IsTransientError(response.StatusCode) && attempt < MaxRetries)
                {
                    // The delay grows by attempt. For example, attempt 0 waits about 2 to 2.5
                    // seconds and attempt 1 about 4 to 5 seconds.
                    var delay = CalculateRetryDelay(attempt);
                    Log.Warning($"[SimpleOpenAiClient] Transient error {response.StatusCode}, retrying in {delay.TotalSeconds:F1}s (attempt {attempt + 1}/{MaxRetries})");
                    await Task.Delay(delay, cancellationToken);
                    continue;
                }

                var errorContent = await response.Content.ReadAsStringAsync(cancellationToken);
                throw new HttpRequestException($"OpenAI API error: {response.StatusCode} - {errorContent}", null, response.StatusCode);
            }
            catch (HttpRequestException ex) when (attempt < MaxRetries && ex.StatusCode.HasValue)
            {
                // API error responses are passed on without retrying
                throw;
            }
            catch (TaskCanceledException ex) when (!cancellationToken.IsCancellationRequested && attempt < MaxRetries)
            {
                // Timeout occurred, not user cancellation
                lastException = ex;
                var delay = CalculateRetryDelay(attempt);
                Log.Warning($"[SimpleOpenAiClient] Request timeout, retrying in {delay.TotalSeconds:F1}s (attempt {attempt + 1}/{MaxRetries})");
                await Task.Delay(delay, cancellationToken);
            }
            catch (System.Net.Http.HttpRequestException ex) when (attempt < MaxRetries)
            {
                // Network error
                lastException = ex;
                var delay = CalculateRetryDelay(attempt);
                Log.Warning($"[SimpleOpenAiClient] Network error: {ex.Message}, retrying in {delay.TotalSeconds:F1}s (attempt {attempt + 1}/{MaxRetries})");
                await Task.Delay(delay, cancellationToken);
            }
        }

        // Should not reach here, but just in case
        throw lastException ?? new InvalidOperationException("OpenAI request failed after all retries");
    }

    /// <summary>
    /// Calculates retry delay with exponential backoff and jitter.
    /// </summary>
    private static TimeSpan CalculateRetryDelay(int attempt)
    {
        // Exponential backoff: 2s, 4s, 8s, etc.
        var baseDelay = InitialRetryDelay.TotalMilliseconds * Math.Pow(2, attempt);
        // Add jitter (0-25% random variation)
        var jitter = Random.Shared.NextDouble() * 0.25 * baseDelay;
        // For example, attempt 2 gives a base of 8000 ms plus up to 2000 ms of jitter, so a wait
        // of 8 to 10 seconds.
        return TimeSpan.FromMilliseconds(baseDelay + jitter);
    }
}
