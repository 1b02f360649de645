using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace valdetor.Studio.Shared.Services.AiInvestigation;

/// <summary>
/// Talks to an agent server (per-investigation HTTP API).
///
/// The health, state, cancel, history and report methods return null
/// (or false) on transport failure.
/// </summary>
public class AgentApiClient
{
    private readonly HttpClient _http;

    public AgentApiClient(IHttpClientFactory factory)
    {
        // A dedicated client instance with a long timeout, since agent
        // turns can take a while to respond.
        _http = factory.CreateClient("AgentApiClient");
        // The timeout has to be set before the client sends its first request; HttpClient throws
        // if it is changed afterwards.
        _http.Timeout = TimeSpan.FromMinutes(5);
    }

    public async Task<bool> IsHealthyAsync(string baseUrl, CancellationToken ct = default)
    {
        try
        {
            // Timeouts, bad URLs and connection errors all count as unhealthy instead of being
            // thrown.
            var resp = await _http.GetAsync(baseUrl + "/healthz", ct);
            return resp.IsSuccessStatusCode;
        }
        catch
        {
            return false;
        }
    }

    public async Task<AgentStateResponse?> GetStateAsync(string baseUrl,
        CancellationToken ct = default)
    {
        try
        {
            // GetStringAsync throws on a non-success status, so a 404 or 500 comes back as null
            // just like bad JSON or a transport failure.
            var s = await _http.GetStringAsync(baseUrl + "/state", ct);
            return JsonSerializer.Deserialize<AgentStateResponse>(
                s, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// POSTs a single file as multipart form data with field name "files".
    /// </summary>
    public async Task<bool> UploadFileAsync(string baseUrl, string filename,
        Stream content, CancellationToken ct = default)
    {
        // Disposing the form also disposes the StreamContent and with it the caller's stream.
        using var form = new MultipartFormDataContent();
        var streamContent = new StreamContent(content);
        streamContent.Headers.ContentType =
            System.Net.Http.Headers.MediaTypeHeaderValue.Parse("application/octet-stream");
        form.Add(streamContent, "files", filename);

        // Unlike the query methods, upload, send and stream calls let transport exceptions reach
        // the caller; false means only that the server answered with a non-success status.
        var resp = await _http.PostAsync(baseUrl + "/project/upload",
            form, ct);
        return resp.IsSuccessStatusCode;
    }

    public async Task<bool> SendMessageAsync(string baseUrl, string message,
        CancellationToken ct = default)
    {
        var url = baseUrl + "/messages";
        // The body is sent as a JSON object with a single "message" property.
        var resp = await _http.PostAsJsonAsync(url, new { message }, ct);
        return resp.IsSuccessStatusCode;
    }

    public async Task<bool> CancelAsync(string baseUrl, CancellationToken ct = default)
    {
        try
        {
            var resp = await _http.PostAsync(baseUrl + "/cancel", null, ct);
            return resp.IsSuccessStatusCode;
        }
        catch
        {
            return false;
        }
    }

    public async Task<AgentHistoryResponse?> GetHistoryAsync(string baseUrl,
        CancellationToken ct = default)
    {
        try
        {
            var s = await _http.GetStringAsync(baseUrl + "/history", ct);
            return JsonSerializer.Deserialize<AgentHistoryResponse>(
                s, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Opens a stream of events. The caller is responsible for
    /// reading the response stream. Returned response has
    /// <see cref="HttpCompletionOption.ResponseHeadersRead"/> semantics
    /// so the stream can be iterated incrementally.
    /// </summary>
    public async Task<HttpResponseMessage> OpenStreamAsync(string baseUrl,
        CancellationToken ct = default)
    {
        var req = new HttpRequestMessage(HttpMethod.Get,
            baseUrl + "/stream");
        // The status is not checked here; the caller must inspect it and dispose the response to
        // free the connection.
        return await _http.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, ct);
    }

    /// <summary>
    /// Lists report files produced by the agent.
    /// </summary>
    public async Task<AgentReportListResponse?> ListReportsAsync(string baseUrl,
        CancellationToken ct = default)
    {
        try
        {
            var s = await _http.GetStringAsync(baseUrl + "/reports", ct);
            return JsonSerializer.Deserialize<AgentReportListResponse>(
                s, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        }
        catch
        {
            return null;
        }
    }
}
