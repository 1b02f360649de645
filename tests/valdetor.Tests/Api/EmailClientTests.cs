using System.Net;
using System.Net.Sockets;
using System.Text;
using valdetor.Api.Client;
using valdetor.Api.Dto;
using valdetor.Engine.Email.Models;

namespace valdetor.Tests.Api;

public class EmailClientTests
{
    // A one-request HTTP server on 127.0.0.1 standing for the studio's e-mail API.
    private static (string baseUrl, Task<(string method, string path, string? auth, string body)> request) Serve(int status)
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        var request = Task.Run(async () =>
        {
            var context = await listener.GetContextAsync();
            var body = await new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEndAsync();
            var seen = (context.Request.HttpMethod, context.Request.Url!.AbsolutePath, context.Request.Headers["Authorization"], body);
            context.Response.StatusCode = status;
            context.Response.Close();
            listener.Stop();
            return seen;
        });
        return ($"http://127.0.0.1:{port}", request);
    }

    private static SendEmailRequest Mail() => new()
    {
        HtmlContent = "<p>Late deliveries</p>",
        Subject = "Weekly alerts",
        ToEmails = ["a@example.test", "b@example.test"]
    };

    [Fact]
    public async Task SendPostsTheMailWithBasicAuthAndAttachmentAndReportsSuccess()
    {
        var (baseUrl, request) = Serve(200);
        var attachment = new EmailAttachment { Data = Encoding.UTF8.GetBytes("col1,col2"), Filename = "cases.csv" };

        var result = await new EmailClient(baseUrl).SendWithAttachments(Mail(), "tenant", "secret", [attachment]);

        var (method, path, auth, body) = await request;
        Assert.Equal("POST", method);
        Assert.Equal("/Email/Send", path);
        Assert.Equal("Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("tenant:secret")), auth);
        Assert.Contains("Weekly alerts", body);
        Assert.Contains("a@example.test", body);
        Assert.Contains("b@example.test", body);
        Assert.Contains("name=\"files\"", body);
        Assert.Contains("cases.csv", body);
        Assert.Contains("col1,col2", body);
        // The e-mail senders (078, 117) test success as ValdetorApiResult.Success.
        Assert.Equal(ValdetorApiResult.Success, result.Result);
        Assert.Null(result.ErrorMessage);
    }

    [Fact]
    public async Task SendReportsAnErrorWithItsMessageWhenTheApiFails()
    {
        var (baseUrl, request) = Serve(500);

        var result = await new EmailClient(baseUrl).SendWithAttachments(Mail(), "tenant", "secret", null);

        await request;
        Assert.Equal(ValdetorApiResult.Error, result.Result);
        Assert.NotEqual(ValdetorApiResult.Success, result.Result);
        Assert.False(string.IsNullOrEmpty(result.ErrorMessage));
    }
}
