using System.Net;
using System.Net.Sockets;
using System.Text;

namespace valdetor.Tests.StudioApi;

/// <summary>
/// An HTTP server on 127.0.0.1 (free port) standing for the studio API: it answers the requests,
/// in order, with the replies given and keeps what each request sent.
/// </summary>
internal sealed class LocalApi : IDisposable
{
    private readonly HttpListener listener = new();

    public LocalApi(params (int Status, string Body)[] replies)
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        BaseUrl = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        listener.Prefixes.Add(BaseUrl);
        listener.Start();
        _ = Task.Run(async () =>
        {
            foreach (var (status, body) in replies)
            {
                var context = await listener.GetContextAsync();
                var sent = await new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEndAsync();
                lock (Requests)
                {
                    Requests.Add((context.Request.HttpMethod, context.Request.Url!.PathAndQuery, context.Request.Headers["Authorization"], sent));
                }
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(body));
                context.Response.Close();
            }
        });
    }

    public string BaseUrl { get; }

    public List<(string Method, string Path, string? Auth, string Body)> Requests { get; } = new();

    public void Dispose() => listener.Close();
}
