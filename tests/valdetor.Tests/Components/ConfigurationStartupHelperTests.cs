using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using valdetor.Blazor.Configuration;
using valdetor.ComponentBus;
using valdetor.IdentityAuthentication.Models;
using valdetor.Shared.Services;
using valdetor.Studio.Shared.Helpers;
using valdetor.Studio.Types;

namespace valdetor.Tests.Components;

public class ConfigurationStartupHelperTests
{
    private static WebApplicationBuilder Builder(Dictionary<string, string?> settings)
    {
        var builder = WebApplication.CreateBuilder();
        builder.Configuration.AddInMemoryCollection(settings);
        return builder;
    }

    [Fact]
    public void App_settings_fill_the_static_info_and_desktop_always_uses_the_desktop_vault()
    {
        var (vault, level, api) = (CyraNexStaticInfo.VaultName, CyraNexStaticInfo.DefaultLoggingLevel, CyraNexStaticInfo.ApiBaseUrl);
        // The API address is given back as it stands, so tests that point it at a local listener are not disturbed.
        var apiUrl = api ?? "http://127.0.0.1:5000/";
        try
        {
            ConfigurationStartupHelper.GetAppSettingsIntoValdetorStatic(Builder(new() { ["ValdetorVaultName"] = "Vault-7", ["ApiUrl"] = apiUrl, ["DefaultLoggingLevel"] = "Debug" }), false);
            Assert.Equal(("Vault-7", "Debug", apiUrl), (CyraNexStaticInfo.VaultName, CyraNexStaticInfo.DefaultLoggingLevel, CyraNexStaticInfo.ApiBaseUrl));

            ConfigurationStartupHelper.GetAppSettingsIntoValdetorStatic(Builder(new() { ["ValdetorVaultName"] = "Vault-7", ["ApiUrl"] = apiUrl }), true);
            Assert.Equal(("Desktop", "Information"), (CyraNexStaticInfo.VaultName, CyraNexStaticInfo.DefaultLoggingLevel));

            ConfigurationStartupHelper.GetAppSettingsIntoValdetorStatic(Builder(new() { ["ApiUrl"] = apiUrl }), false);
            Assert.Equal("Enterprise", CyraNexStaticInfo.VaultName);
        }
        finally
        {
            (CyraNexStaticInfo.VaultName, CyraNexStaticInfo.DefaultLoggingLevel) = (vault, level);
        }
    }

    [Theory]
    [InlineData(new[] { "--urls=http://127.0.0.1:5000", "--ProductType=Desktop" }, true)]
    [InlineData(new[] { "--producttype=enterprise" }, false)]
    [InlineData(new[] { "--producttype" }, false)]
    [InlineData(new string[0], false)]
    public void The_product_type_argument_decides_desktop_mode(string[] args, bool desktop)
    {
        Assert.Equal(desktop, ConfigurationStartupHelper.IsDesktop(args));
    }

    [Fact]
    public void The_first_valid_address_of_the_forwarded_chain_is_the_client()
    {
        var context = new DefaultHttpContext();
        context.Request.Headers["X-Forwarded-For"] = "unknown, 10.0.0.5, 127.0.0.1";
        context.Request.Headers["X-Real-IP"] = "not-an-ip";

        Assert.Equal("10.0.0.5", ConfigurationStartupHelper.GetRemoteHostIpAddressUsingXForwardedFor(context)?.ToString());
        Assert.Null(ConfigurationStartupHelper.GetRemoteHostIpAddressUsingXRealIp(context));
    }

    [Fact]
    public void Startup_services_give_each_session_its_own_bus_and_one_server_bus()
    {
        var services = new ServiceCollection().AddLogging();
        StartupHelpers.ConfigureServices(services, new ConfigurationBuilder().Build());
        using var provider = services.BuildServiceProvider();
        using var first = provider.CreateScope();
        using var second = provider.CreateScope();

        Assert.NotSame(first.ServiceProvider.GetRequiredService<ISessionBus>(), second.ServiceProvider.GetRequiredService<ISessionBus>());
        Assert.Same(first.ServiceProvider.GetRequiredService<IServerBus>(), second.ServiceProvider.GetRequiredService<IServerBus>());
        Assert.NotNull(first.ServiceProvider.GetRequiredService<MessageService>());
        Assert.NotNull(first.ServiceProvider.GetRequiredService<valdetor.Studio.Shared.Services.EasyValdetorService>());
    }

    [Fact]
    public void An_enterprise_site_signs_in_with_identity_and_names_its_cookies_with_the_version()
    {
        Assert.False(CyraNexStaticInfo.IsDesktop);
        Environment.SetEnvironmentVariable("CYRANEX_AUTHENTICATION_METHOD", "identity");
        try
        {
            var builder = Builder(new());
            ConfigurationStartupHelper.ConfigureAuthenticationMode(builder, "v2.");
            using var app = builder.Build();
            using var scope = app.Services.CreateScope();

            Assert.Equal(AuthenticationType.Identity, CyraNexStaticInfo.AuthenticationMethod);
            Assert.NotNull(scope.ServiceProvider.GetRequiredService<SignInManager<ApplicationUser>>());
            var cookie = app.Services.GetRequiredService<IOptionsMonitor<CookieAuthenticationOptions>>().Get(IdentityConstants.ApplicationScheme);
            Assert.IsType<ValdetorCookieManager>(cookie.CookieManager);
            Assert.Equal("/Account/Login", cookie.LoginPath);
        }
        finally
        {
            Environment.SetEnvironmentVariable("CYRANEX_AUTHENTICATION_METHOD", null);
        }
    }
}
