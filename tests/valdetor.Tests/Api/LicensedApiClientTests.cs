// Compiles once valdetor.Studio.Types.MediaLink exists (ServerSettingInfo -> CyraNexStaticInfo -> LicenseHelper -> AuthHelper): rename to .cs then.
using System.Net;
using System.Net.Sockets;
using valdetor.Api.Client;
using valdetor.Api.Dto.GlobalLog;
using valdetor.Authorization;
using valdetor.Studio.Types;

namespace valdetor.Tests.Api;

public class LicensedApiClientTests
{
    [Fact]
    public void AuthHelperFallsBackToTheTenantCredentialsWithoutALicence()
    {
        // The licence stand-in holds no licence, so the tenant name and secret are used.
        Assert.Equal(new AuthInfo("tenant", "secret"), AuthHelper.GetAuthInfo("tenant", "secret"));
        Assert.Null(AuthHelper.GetAuthInfo().Password);
    }

    [Fact]
    public async Task GlobalLogPingsTheConfiguredApiAndSendsNoLogWithoutCredentials()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        CyraNexStaticInfo.ApiBaseUrl = $"http://127.0.0.1:{port}/";
        var paths = new List<string>();
        var serve = Task.Run(async () =>
        {
            var context = await listener.GetContextAsync();
            paths.Add(context.Request.Url!.AbsolutePath);
            var body = "pong"u8.ToArray();
            await context.Response.OutputStream.WriteAsync(body);
            context.Response.Close();
        });

        Assert.False(await GloblaLogClient.SendLog(new GlobalLogRequest { action = "Error", short_text = "x" }));
        Assert.Equal("pong", await GloblaLogClient.PingServer());

        await serve;
        Assert.Equal(["/globallog/ping"], paths);
    }
}
