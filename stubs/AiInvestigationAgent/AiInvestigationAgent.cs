// Stand-in: the container orchestrator (valdetor-orchestrator) and the investigation agent it starts, which are
// outside programs (a server that commands other machines and the agent image it runs). Both are plain HttpListener
// servers on 127.0.0.1, with only the routes and JSON shapes the studio's HttpOrchestratorHost and AgentApiClient
// call. "Starting a container" starts an in-process agent on the host port the start request publishes, with the
// OPENAI_API_KEY / PI_MODEL the request passes in its env; the chat endpoint (an OpenAI-compatible base URL, e.g.
// the OpenAiCompatibleServer stand-in's) is given to the orchestrator by constructor. Each message runs one turn:
// the uploaded files, the history and the message go to that endpoint's chat/completions, and the model's answer
// goes into the history as an "agent" message. The agent makes no reports; its report list stays as it is.
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Channels;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Net.Http.Headers;

namespace Stubs.AiInvestigationAgent;

/// <summary>The orchestrator: POST /containers/{name}/start, GET /containers/{name}, DELETE /containers/{name}.</summary>
public sealed class AgentOrchestratorServer : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly string _openAiBaseUrl;
    private readonly Dictionary<string, AiInvestigationAgent> _containers = new();

    /// <summary>Base URL without a trailing slash, e.g. http://127.0.0.1:PORT (the host appends /containers/...).</summary>
    public string BaseUrl { get; }

    /// <param name="openAiBaseUrl">OpenAI-compatible base URL ending in /v1/, where the agents send their turns.</param>
    public AgentOrchestratorServer(string openAiBaseUrl)
    {
        _openAiBaseUrl = openAiBaseUrl;
        BaseUrl = Listen.Start(_listener);
        _ = Listen.LoopAsync(_listener, HandleAsync);
    }

    /// <summary>A port free now, for the host's configured port range.</summary>
    public static int FreePort() => Listen.FreePort();

    private async Task HandleAsync(HttpListenerContext ctx)
    {
        var parts = ctx.Request.Url!.AbsolutePath.Trim('/').Split('/');
        if (parts.Length < 2 || parts[0] != "containers")
        {
            Listen.Write(ctx, 404, new { error = "no route" });
            return;
        }
        var name = parts[1];
        AiInvestigationAgent? agent;
        lock (_containers) _containers.TryGetValue(name, out agent);
        switch (ctx.Request.HttpMethod, parts.Length)
        {
            case ("POST", 3) when parts[2] == "start":
                var body = (await JsonNode.ParseAsync(ctx.Request.InputStream))!;
                var port = body["ports"]!.AsObject().Single().Value!.GetValue<int>();
                var env = body["env"]?.AsObject();
                if (agent == null)
                {
                    agent = new AiInvestigationAgent(port, _openAiBaseUrl,
                        env?["OPENAI_API_KEY"]?.GetValue<string>() ?? "", env?["PI_MODEL"]?.GetValue<string>() ?? "");
                    lock (_containers) _containers[name] = agent;
                }
                Listen.Write(ctx, 200, new { name, status = "running", image = body["image"]?.GetValue<string>() });
                break;
            case ("GET", 2) when agent != null:
                Listen.Write(ctx, 200, new { name, status = "running" });
                break;
            case ("DELETE", 2) when agent != null:
                lock (_containers) _containers.Remove(name);
                agent.Dispose();
                Listen.Write(ctx, 200, new { name, status = "removed" });
                break;
            default:
                Listen.Write(ctx, 404, new { error = $"no such container {name}" });
                break;
        }
    }

    public void Dispose()
    {
        _listener.Close();
        lock (_containers)
        {
            foreach (var agent in _containers.Values) agent.Dispose();
            _containers.Clear();
        }
    }
}

/// <summary>The agent: /healthz, /state, /project/upload, /messages, /cancel, /history, /stream, /reports.</summary>
public sealed class AiInvestigationAgent : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly HttpClient _http = new();
    private readonly string _openAiBaseUrl;
    private readonly string _model;
    private readonly List<(string Name, string Text)> _files = new();
    private readonly List<object> _reports = new();
    private readonly List<JsonObject> _history = new();
    private readonly List<Channel<string>> _streams = new();
    private CancellationTokenSource? _turn;

    public AiInvestigationAgent(int port, string openAiBaseUrl, string apiKey, string model)
    {
        _openAiBaseUrl = openAiBaseUrl;
        _model = model;
        _http.DefaultRequestHeaders.Authorization = new("Bearer", apiKey);
        Listen.Start(_listener, port);
        _ = Listen.LoopAsync(_listener, HandleAsync);
    }

    private async Task HandleAsync(HttpListenerContext ctx)
    {
        switch (ctx.Request.HttpMethod + " " + ctx.Request.Url!.AbsolutePath)
        {
            case "GET /healthz":
                Listen.Write(ctx, 200, new { status = "ok" });
                break;
            case "GET /state":
                lock (_history)
                    Listen.Write(ctx, 200, new
                    {
                        hasProject = _files.Count > 0, slug = (string?)null, dataType = (string?)null,
                        uploadedFiles = _files.Select(f => f.Name).ToList(), reportCount = _reports.Count,
                        projectTitle = (string?)null, agentBusy = _turn != null
                    });
                break;
            case "POST /project/upload":
                var boundary = HeaderUtilities.RemoveQuotes(MediaTypeHeaderValue.Parse(ctx.Request.ContentType).Boundary).Value!;
                var reader = new MultipartReader(boundary, ctx.Request.InputStream);
                var uploaded = new List<string>();
                for (var section = await reader.ReadNextSectionAsync(); section != null; section = await reader.ReadNextSectionAsync())
                {
                    if (!ContentDispositionHeaderValue.TryParse(section.ContentDisposition, out var cd) || cd.Name.Value != "files") continue;
                    var fileName = HeaderUtilities.RemoveQuotes(cd.FileName).Value ?? "upload";
                    using var text = new StreamReader(section.Body, Encoding.UTF8);
                    var content = await text.ReadToEndAsync();
                    lock (_history) _files.Add((fileName, content));
                    uploaded.Add(fileName);
                }
                Listen.Write(ctx, uploaded.Count > 0 ? 200 : 400, new { uploaded });
                break;
            case "POST /messages":
                var message = (await JsonNode.ParseAsync(ctx.Request.InputStream))?["message"]?.GetValue<string>();
                await TurnAsync(ctx, message);
                break;
            case "POST /cancel":
                lock (_history) _turn?.Cancel();
                Listen.Write(ctx, 200, new { cancelled = true });
                break;
            case "GET /history":
                lock (_history) Listen.Write(ctx, 200, new JsonObject { ["messages"] = new JsonArray(_history.Select(m => m.DeepClone()).ToArray()) });
                break;
            case "GET /reports":
                lock (_history) Listen.Write(ctx, 200, new { reports = _reports });
                break;
            case "GET /stream":
                await StreamAsync(ctx);
                break;
            default:
                Listen.Write(ctx, 404, new { error = "no route" });
                break;
        }
    }

    /// <summary>One turn: files, history and the message to the model; its answer into the history. Answers when done.</summary>
    private async Task TurnAsync(HttpListenerContext ctx, string? message)
    {
        if (string.IsNullOrEmpty(message))
        {
            Listen.Write(ctx, 400, new { error = "message is required" });
            return;
        }
        CancellationTokenSource turn;
        var messages = new JsonArray();
        lock (_history)
        {
            if (_turn != null)
            {
                Listen.Write(ctx, 409, new { error = "agent is busy" });
                return;
            }
            _turn = turn = new CancellationTokenSource();
            var files = string.Join("\n\n", _files.Select(f => $"File {f.Name}:\n{f.Text}"));
            messages.Add(new JsonObject { ["role"] = "system", ["content"] = "You investigate the process data of this project.\n\n" + files });
            foreach (var m in _history)
                messages.Add(new JsonObject { ["role"] = (string?)m["role"] == "user" ? "user" : "assistant", ["content"] = (string?)m["content"] });
            messages.Add(new JsonObject { ["role"] = "user", ["content"] = message });
        }
        Append("user", message);
        try
        {
            var resp = await _http.PostAsJsonAsync(_openAiBaseUrl + "chat/completions", new JsonObject { ["model"] = _model, ["messages"] = messages }, turn.Token);
            var body = await resp.Content.ReadFromJsonAsync<JsonNode>(turn.Token);
            if (!resp.IsSuccessStatusCode)
            {
                Listen.Write(ctx, 502, new { error = body?["error"]?["message"]?.GetValue<string>() ?? resp.StatusCode.ToString() });
                return;
            }
            Append("agent", body!["choices"]![0]!["message"]!["content"]?.GetValue<string>() ?? "");
            Listen.Write(ctx, 200, new { status = "done" });
        }
        catch (OperationCanceledException)
        {
            Listen.Write(ctx, 200, new { status = "cancelled" });
        }
        finally
        {
            lock (_history) _turn = null;
        }
    }

    private void Append(string role, string content)
    {
        var entry = new JsonObject { ["role"] = role, ["content"] = content, ["timestamp"] = DateTime.UtcNow };
        string data;
        lock (_history)
        {
            _history.Add(entry);
            data = $"event: message\ndata: {entry.ToJsonString()}\n\n";
            foreach (var stream in _streams) stream.Writer.TryWrite(data);
        }
    }

    /// <summary>Server-sent events: each history message added while the client listens.</summary>
    private async Task StreamAsync(HttpListenerContext ctx)
    {
        var channel = Channel.CreateUnbounded<string>();
        lock (_history) _streams.Add(channel);
        ctx.Response.ContentType = "text/event-stream";
        ctx.Response.SendChunked = true;
        try
        {
            await foreach (var data in channel.Reader.ReadAllAsync())
            {
                var bytes = Encoding.UTF8.GetBytes(data);
                await ctx.Response.OutputStream.WriteAsync(bytes);
                await ctx.Response.OutputStream.FlushAsync();
            }
        }
        catch (Exception) { /* the client went away */ }
        finally
        {
            lock (_history) _streams.Remove(channel);
            try { ctx.Response.Close(); } catch (Exception) { }
        }
    }

    public void Dispose()
    {
        lock (_history)
        {
            _turn?.Cancel();
            foreach (var stream in _streams) stream.Writer.TryComplete();
        }
        _listener.Close();
        _http.Dispose();
    }
}

internal static class Listen
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    internal static int FreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        var port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    /// <summary>Listens on 127.0.0.1 at the port given, or at a free one; returns the base URL.</summary>
    internal static string Start(HttpListener listener, int? port = null)
    {
        var p = port ?? FreePort();
        listener.Prefixes.Add($"http://127.0.0.1:{p}/");
        listener.Start();
        return $"http://127.0.0.1:{p}";
    }

    internal static async Task LoopAsync(HttpListener listener, Func<HttpListenerContext, Task> handle)
    {
        while (listener.IsListening)
        {
            HttpListenerContext ctx;
            try { ctx = await listener.GetContextAsync(); }
            catch { return; }
            _ = Task.Run(async () =>
            {
                try { await handle(ctx); }
                catch (Exception ex) { try { Write(ctx, 400, new { error = ex.Message }); } catch (Exception) { } }
            });
        }
    }

    internal static void Write(HttpListenerContext ctx, int status, object payload)
    {
        var bytes = JsonSerializer.SerializeToUtf8Bytes(payload, Json);
        ctx.Response.StatusCode = status;
        ctx.Response.ContentType = "application/json";
        ctx.Response.ContentLength64 = bytes.Length;
        ctx.Response.OutputStream.Write(bytes);
        ctx.Response.Close();
    }
}
