using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using valdetor.WebSearch;
using valdetor.WebSearch.Plugins;

namespace valdetor.Tests.Llm;

/// <summary>
/// The web search plugin as an agent's kernel holds it: a WebSearchClient whose base URL (the
/// proxy setting) points at a listener on 127.0.0.1 started here.
/// </summary>
public class WebSearchTests : IDisposable
{
    private readonly HttpListener listener = new();
    private readonly string baseUrl;
    private readonly List<(string Path, string? Auth, JsonElement Body)> requests = new();

    public WebSearchTests()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        baseUrl = $"http://127.0.0.1:{port}/";
        listener.Prefixes.Add(baseUrl);
        listener.Start();
    }

    public void Dispose() => listener.Close();

    /// <summary>Answers one request with the given status and a body made from the request's JSON.</summary>
    private async Task Serve(HttpStatusCode status, Func<JsonElement, object> reply)
    {
        var context = await listener.GetContextAsync();
        using var body = JsonDocument.Parse(context.Request.InputStream);
        requests.Add((context.Request.Url!.AbsolutePath, context.Request.Headers["Authorization"], body.RootElement.Clone()));
        context.Response.StatusCode = (int)status;
        var bytes = JsonSerializer.SerializeToUtf8Bytes(reply(body.RootElement));
        await context.Response.OutputStream.WriteAsync(bytes);
        context.Response.Close();
    }

    [Fact]
    public async Task SearchWeb_TurnsTheProxysResultsIntoNumberedCitableText()
    {
        var plugin = new WebSearchPlugin(new WebSearchClient(baseUrl, "key-1"));
        var serve = Serve(HttpStatusCode.OK, q => new
        {
            query = q.GetProperty("query").GetString(),
            totalResults = 2,
            results = new object[]
            {
                new { title = "VBAK in " + q.GetProperty("query").GetString(), url = "http://127.0.0.1/vbak", description = "Sales header", datePublished = "2024-05-01" },
                new { title = "Second", url = "http://127.0.0.1/two" },
            },
        });

        var text = await plugin.SearchWebAsync("SAP VBAK");
        await serve;

        var (path, auth, body) = requests.Single();
        Assert.Equal("/websearch/search", path);
        Assert.Equal("Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("~LicenseSpring:key-1")), auth);
        Assert.Equal(5, body.GetProperty("count").GetInt32());
        Assert.StartsWith("Web search results for: SAP VBAK", text);
        Assert.Contains("[1] VBAK in SAP VBAK\n    URL: http://127.0.0.1/vbak\n    Sales header\n    Published: 2024-05-01\n", text.ReplaceLineEndings("\n"));
        Assert.Contains("[2] Second\n    URL: http://127.0.0.1/two\n    \n\n", text.ReplaceLineEndings("\n"));
        Assert.Contains("cite the source URL", text);
    }

    [Fact]
    public async Task SearchWeb_WithNoResults_SaysSo()
    {
        var plugin = new WebSearchPlugin(new WebSearchClient(baseUrl, "key-1"));
        var serve = Serve(HttpStatusCode.OK, q => new { query = q.GetProperty("query").GetString(), totalResults = 0, results = Array.Empty<object>() });

        var text = await plugin.SearchWebAsync("nothing here");
        await serve;

        Assert.Equal("No web search results found for: nothing here", text);
    }

    [Fact]
    public async Task Search_WithAnErrorStatus_Throws()
    {
        var client = new WebSearchClient(baseUrl, "expired");
        var serve = Serve(HttpStatusCode.Unauthorized, _ => new { error = "licence refused" });

        var error = await Assert.ThrowsAsync<HttpRequestException>(() => client.SearchAsync("anything", 3));
        await serve;

        Assert.Equal(HttpStatusCode.Unauthorized, error.StatusCode);
        Assert.Equal(3, requests.Single().Body.GetProperty("count").GetInt32());
    }
}
