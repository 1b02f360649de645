// Stand-in: a plain local OpenAI-compatible chat-completions endpoint for runs and tests. No model runs on
// these machines and no outside address is called, so this small HttpListener server on 127.0.0.1 (free port)
// answers POST .../chat/completions. It holds no canned answers: without tools it echoes the last user message;
// when tools are offered it calls the FIRST offered tool with arguments taken from the last user message
// ("name=value" / "name: value", else numbers in order for numeric parameters, else the message text for
// strings); once a tool result comes back ("role":"tool") it answers with that result's text.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Stubs.OpenAiCompatible;

public sealed class OpenAiCompatibleServer : IDisposable
{
    private HttpListener _listener = new();
    private readonly CancellationTokenSource _cts = new();
    private readonly Task _loop;
    private int _callCounter;

    /// <summary>Base URL with the /v1/ path, e.g. http://127.0.0.1:PORT/v1/ (what OpenAI clients take as endpoint).</summary>
    public string BaseUrl { get; }

    /// <summary>Bodies of the chat-completion requests received, in order.</summary>
    public List<JsonNode> Requests { get; } = new();

    public OpenAiCompatibleServer()
    {
        // The free port may be taken by another listener before this one starts: then another port is tried.
        for (var attempt = 1; ; attempt++)
        {
            var port = FreePort();
            try
            {
                _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                _listener.Start();
                BaseUrl = $"http://127.0.0.1:{port}/v1/";
                break;
            }
            catch (HttpListenerException) when (attempt < 5)
            {
                _listener.Close();
                _listener = new HttpListener();
            }
        }
        _loop = Task.Run(LoopAsync);
    }

    private static int FreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        var port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    private async Task LoopAsync()
    {
        while (!_cts.IsCancellationRequested)
        {
            HttpListenerContext ctx;
            try { ctx = await _listener.GetContextAsync(); }
            catch { return; }
            _ = Task.Run(() => Handle(ctx));
        }
    }

    private void Handle(HttpListenerContext ctx)
    {
        try
        {
            var path = ctx.Request.Url!.AbsolutePath;
            if (ctx.Request.HttpMethod == "POST" && path.EndsWith("/chat/completions"))
            {
                using var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8);
                var body = JsonNode.Parse(reader.ReadToEnd())!;
                lock (Requests) Requests.Add(body);
                var (status, reply) = Complete(body);
                Write(ctx, status, reply);
            }
            else
            {
                Write(ctx, 404, new JsonObject { ["error"] = new JsonObject { ["message"] = $"No route {ctx.Request.HttpMethod} {path}" } });
            }
        }
        catch (Exception ex)
        {
            Write(ctx, 400, new JsonObject { ["error"] = new JsonObject { ["message"] = ex.Message } });
        }
    }

    private (int, JsonNode) Complete(JsonNode body)
    {
        var model = body["model"]?.GetValue<string>() ?? "";
        var messages = body["messages"]?.AsArray() ?? new JsonArray();
        if (messages.Count == 0)
            return (400, new JsonObject { ["error"] = new JsonObject { ["message"] = "messages is required" } });

        var last = messages[^1]!;
        var lastUser = messages.LastOrDefault(m => m?["role"]?.GetValue<string>() == "user");
        var userText = lastUser is null ? "" : TextOf(lastUser["content"]);
        var tools = body["tools"] as JsonArray;
        var promptTokens = messages.Sum(m => Words(TextOf(m?["content"])));

        JsonObject message;
        string finish;
        if (last["role"]?.GetValue<string>() == "tool")
        {
            message = new JsonObject { ["role"] = "assistant", ["content"] = TextOf(last["content"]) };
            finish = "stop";
        }
        else if (tools is { Count: > 0 } && tools[0]?["function"] is JsonObject function)
        {
            var call = new JsonObject
            {
                ["id"] = $"call_{Interlocked.Increment(ref _callCounter)}",
                ["type"] = "function",
                ["function"] = new JsonObject
                {
                    ["name"] = function["name"]?.GetValue<string>(),
                    ["arguments"] = ArgumentsFor(function["parameters"], userText).ToJsonString()
                }
            };
            message = new JsonObject { ["role"] = "assistant", ["content"] = null, ["tool_calls"] = new JsonArray(call) };
            finish = "tool_calls";
        }
        else
        {
            message = new JsonObject { ["role"] = "assistant", ["content"] = userText };
            finish = "stop";
        }

        var completionTokens = Words(message["content"]?.GetValue<string>());
        return (200, new JsonObject
        {
            ["id"] = $"chatcmpl-{Guid.NewGuid():N}",
            ["object"] = "chat.completion",
            ["created"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
            ["model"] = model,
            ["choices"] = new JsonArray(new JsonObject { ["index"] = 0, ["message"] = message, ["finish_reason"] = finish }),
            ["usage"] = new JsonObject
            {
                ["prompt_tokens"] = promptTokens,
                ["completion_tokens"] = completionTokens,
                ["total_tokens"] = promptTokens + completionTokens
            }
        });
    }

    private static JsonObject ArgumentsFor(JsonNode? schema, string text)
    {
        var args = new JsonObject();
        if (schema?["properties"] is not JsonObject props) return args;
        var numbers = new Queue<string>(Regex.Matches(text, @"-?\d+(\.\d+)?").Select(m => m.Value));
        foreach (var (name, prop) in props)
        {
            var type = prop?["type"] is JsonArray ta ? ta.FirstOrDefault()?.GetValue<string>() : prop?["type"]?.GetValue<string>();
            var named = Regex.Match(text, $@"\b{Regex.Escape(name)}\s*[=:]\s*(""[^""]*""|[^\s,;]+)", RegexOptions.IgnoreCase);
            if (named.Success)
            {
                var value = named.Groups[1].Value.Trim('"');
                if (type is "number" or "integer" && double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var n))
                    args[name] = type == "integer" ? JsonValue.Create((long)n) : JsonValue.Create(n);
                else if (type == "boolean" && bool.TryParse(value, out var b))
                    args[name] = b;
                else
                    args[name] = value;
            }
            else if (type is "number" or "integer" && numbers.Count > 0)
            {
                var n = double.Parse(numbers.Dequeue(), System.Globalization.CultureInfo.InvariantCulture);
                args[name] = type == "integer" ? JsonValue.Create((long)n) : JsonValue.Create(n);
            }
            else if (type == "string")
            {
                args[name] = text;
            }
        }
        return args;
    }

    private static string TextOf(JsonNode? content) => content switch
    {
        null => "",
        JsonArray parts => string.Join("\n", parts.Select(p => p?["text"]?.GetValue<string>()).Where(t => t != null)),
        JsonValue v when v.TryGetValue<string>(out var s) => s,
        _ => content.ToJsonString()
    };

    private static int Words(string? text) => string.IsNullOrWhiteSpace(text) ? 0 : text.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries).Length;

    private static void Write(HttpListenerContext ctx, int status, JsonNode payload)
    {
        var bytes = Encoding.UTF8.GetBytes(payload.ToJsonString());
        ctx.Response.StatusCode = status;
        ctx.Response.ContentType = "application/json";
        ctx.Response.ContentLength64 = bytes.Length;
        ctx.Response.OutputStream.Write(bytes);
        ctx.Response.Close();
    }

    public void Dispose()
    {
        _cts.Cancel();
        _listener.Close();
    }
}
