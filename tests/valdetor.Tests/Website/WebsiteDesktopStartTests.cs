using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Components.Server.Circuits;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using valdetor.Authorization;
using valdetor.Blazor.Configuration;
using valdetor.Studio.Types;
using valdetor.Studio.Website;

namespace valdetor.Tests.Website;

/// <summary>
/// What the Desktop start joins behind the licence check: its cookie sign-in at the login path (which the viewer gate
/// then lets through), and a session for each Blazor circuit that the pages inject.
/// </summary>
// One at a time: these set the static Desktop mode.
[Collection("DatasetPipelineStatics")]
public class WebsiteDesktopStartTests
{
    [Fact]
    public async Task DesktopLoginSignsTheDesktopUserInAndReturnsToThePageAskedFor()
    {
        var (wasDesktop, method) = (CyraNexStaticInfo.IsDesktop, CyraNexStaticInfo.AuthenticationMethod);
        CyraNexStaticInfo.IsDesktop = true;
        try
        {
            var builder = WebApplication.CreateBuilder();
            builder.WebHost.UseTestServer();
            ConfigurationStartupHelper.ConfigureAuthenticationMode(builder, "tests.");
            await using var app = builder.Build();
            app.UseRouting();
            app.UseAuthentication();
            app.UseAuthorization();
            ConfigurationStartupHelper.MapDesktopLogin(app);
            app.MapGet("/projects", () => "projects").RequireAuthorization("LoggedInPolicy");
            await app.StartAsync();
            var client = app.GetTestClient();

            var refused = await client.GetAsync("projects");
            Assert.Equal(HttpStatusCode.Redirect, refused.StatusCode);
            var login = await client.GetAsync(refused.Headers.Location);
            Assert.Equal("/projects", login.Headers.Location!.OriginalString);
            var signedIn = new HttpRequestMessage(HttpMethod.Get, "projects");
            signedIn.Headers.Add("Cookie", login.Headers.GetValues("Set-Cookie").Select(cookie => cookie.Split(';')[0]));
            Assert.Equal("projects", await (await client.SendAsync(signedIn)).Content.ReadAsStringAsync());
            // Without a return URL the login goes to the site's root.
            Assert.Equal("/", (await client.GetAsync("login")).Headers.Location!.OriginalString);
        }
        finally
        {
            (CyraNexStaticInfo.IsDesktop, CyraNexStaticInfo.AuthenticationMethod) = (wasDesktop, method);
        }
    }

    [Fact]
    public async Task TheViewerGateLetsOnlyASignedInUserThrough()
    {
        var (wasDesktop, method) = (CyraNexStaticInfo.IsDesktop, CyraNexStaticInfo.AuthenticationMethod);
        CyraNexStaticInfo.IsDesktop = true;
        try
        {
            var builder = WebApplication.CreateBuilder();
            builder.WebHost.UseTestServer();
            ConfigurationStartupHelper.ConfigureAuthenticationMode(builder, "tests.");
            await using var app = builder.Build();
            app.UseAuthentication();
            app.UseMiddleware<ValdetorUIAuthenticationMiddleware>();
            ConfigurationStartupHelper.MapDesktopLogin(app);
            app.MapGet("/viewer", () => "viewer");
            await app.StartAsync();
            var client = app.GetTestClient();

            Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("viewer")).StatusCode);
            var login = await client.GetAsync("login?ReturnUrl=/viewer");
            var signedIn = new HttpRequestMessage(HttpMethod.Get, "viewer");
            signedIn.Headers.Add("Cookie", login.Headers.GetValues("Set-Cookie").Select(cookie => cookie.Split(';')[0]));
            Assert.Equal("viewer", await (await client.SendAsync(signedIn)).Content.ReadAsStringAsync());
        }
        finally
        {
            (CyraNexStaticInfo.IsDesktop, CyraNexStaticInfo.AuthenticationMethod) = (wasDesktop, method);
        }
    }

    [Fact]
    public void EachCircuitGetsASessionOfItsOwn()
    {
        var services = new ServiceCollection();
        Program.ConfigureWebServices(services, new ConfigurationManager());
        using var provider = services.BuildServiceProvider();

        ServerSession SessionOfCircuit(IServiceScope scope)
        {
            var handler = Assert.IsType<ValdetorCircuitHandler>(scope.ServiceProvider.GetRequiredService<CircuitHandler>());
            Assert.Same(scope.ServiceProvider.GetRequiredService<ServerSession>(), handler.ServerSession);
            return handler.ServerSession;
        }

        using var first = provider.CreateScope();
        using var second = provider.CreateScope();
        Assert.NotEqual(SessionOfCircuit(first).SessionId, SessionOfCircuit(second).SessionId);
    }
}
