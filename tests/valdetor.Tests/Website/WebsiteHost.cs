using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Bot.Builder;
using Microsoft.Bot.Builder.Integration.AspNet.Core;
using Microsoft.Bot.Connector.Authentication;
using Microsoft.Extensions.DependencyInjection;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation;
using valdetor.Engine.Blocks;
using valdetor.Studio.TenantCache;
using valdetor.Studio.Api.Handlers;
using valdetor.Studio.Shared.Helpers;
using valdetor.Studio.Shared.Services;
using valdetor.Studio.Website.Bot;
using valdetor.Studio.Website.Controllers.API;
using valdetor.Tests.Database;

namespace valdetor.Tests.Website;

/// <summary>
/// The web site's API behind the licence check, in memory: the services StartupHelpers.ConfigureServices and
/// Program register for these controllers and the Teams bot (a bot without app ID), over a SQLite database made
/// from the shipped schema, with an API key of the Desktop tenant.
/// </summary>
internal sealed class WebsiteHost : IAsyncDisposable
{
    public SqliteTestDatabase Db { get; } = new();
    public Guid TenantId { get; }
    public string ApiKey { get; }
    public HttpClient Client { get; private set; } = null!;
    public IServiceProvider Services => app.Services;
    private WebApplication app = null!;

    private WebsiteHost()
    {
        ValdetorDatabase.StaticConnectionString = Db.ConnectionString;
        var database = Db.AsSystem();
        TenantId = database.Tenants.GetTenantByName(DesktopSeedIdentity.TenantName).TenantId;
        ApiKey = database.ApiKeys.CreateAndAddKey("tests", TenantId, DesktopSeedIdentity.UserId).Key;
    }

    /// <summary>As the start's InitializeExecutionQueue, once a process: notebooks and their datasets load on the execution queue.</summary>
    private static readonly Lazy<Task> StartExecutionQueue = new(() =>
    {
        ExecutionQueue.Instance.StartExecution(1);
        ValdetorCache.InitializeCache();
        return Task.CompletedTask;
    });

    /// <param name="configure">Registrations of Program.cs a test's controllers need beyond these.</param>
    public static async Task<WebsiteHost> StartAsync(Action<IServiceCollection>? configure = null)
    {
        var host = new WebsiteHost();
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseTestServer();
        builder.Configuration["MicrosoftAppId"] = "";
        StartupHelpers.ConfigureServices(builder.Services, builder.Configuration);
        builder.Services.AddAuthentication()
            .AddScheme<AuthenticationSchemeOptions, CyraNexApiAuthenticationHandler>("CyraNexAPIAuthentication", null);
        builder.Services.AddControllers().AddApplicationPart(typeof(PingController).Assembly);
        builder.Services.AddScoped<InvestigationService>();
        builder.Services.AddScoped<DatasetUploadService>();
        builder.Services.AddScoped<valdetor.AutomatedActions.ActionDomainService>();
        builder.Services.AddSingleton<BotFrameworkAuthentication, ConfigurationBotFrameworkAuthentication>();
        builder.Services.AddSingleton<IBotFrameworkHttpAdapter, AdapterWithErrorHandler>();
        builder.Services.AddSingleton<BotConversationStore>();
        builder.Services.AddSingleton<BotApiKeyResolver>();
        builder.Services.AddSingleton<BotAgentService>();
        builder.Services.AddTransient<IBot, ValdetorCopilotBot>();
        configure?.Invoke(builder.Services);
        host.app = builder.Build();
        host.app.UseRouting();
        host.app.UseAuthentication();
        host.app.UseAuthorization();
        host.app.MapControllers();
        StartExecutionQueue.Value.Wait();
        await host.app.StartAsync();
        host.Client = host.app.GetTestClient();
        return host;
    }

    /// <summary>A client that sends the Desktop tenant's API key.</summary>
    public HttpClient Authorized() => WithKey(ApiKey);

    /// <summary>A client that sends a new API key of the given tenant.</summary>
    public HttpClient AuthorizedFor(Guid tenantId)
        => WithKey(Db.AsSystem().ApiKeys.CreateAndAddKey("tests", tenantId, DesktopSeedIdentity.UserId).Key);

    private HttpClient WithKey(string key)
    {
        var client = app.GetTestClient();
        client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", key);
        return client;
    }

    public async ValueTask DisposeAsync()
    {
        await app.DisposeAsync();
        Db.Dispose();
    }
}
