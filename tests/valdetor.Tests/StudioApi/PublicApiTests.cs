using System.Net;
using System.Net.Http.Headers;
using System.Text.Json;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using valdetor.DatabaseRepository;
using valdetor.Studio.Api.Controllers;
using valdetor.Studio.Api.Handlers;
using valdetor.Studio.Api.Helpers;
using valdetor.Studio.Api.Swagger;
using valdetor.Tests.Database;
using valdetor.Tests.EventLogIO;

namespace valdetor.Tests.StudioApi;

/// <summary>A public API controller the way 128's API controllers are written.</summary>
[Route("api/{tenantId}/{projectId}/Orders")]
public class OrdersController(ValdetorDbService dbService) : PublicApiControllerBase
{
    [HttpGet]
    public ActionResult<string> Get([FromRoute] Guid tenantId, [FromRoute] Guid projectId, [FromQuery] int top = 10, [FromQuery] string sort = "time")
    {
        var (isAuthorized, errorMessage) = AuthenticationHelper.IsAuthorizedToAccessTheArea(dbService, User, tenantId, projectId);
        return isAuthorized ? Ok($"{User.FindFirst(CyraNexApiAuthenticationHandler.ApiKeyNameClaimName)!.Value} {top} {sort}") : Unauthorized(errorMessage);
    }

    [Obsolete("use Get")]
    [HttpGet("old")]
    public IActionResult Old([FromRoute] Guid tenantId, [FromRoute] Guid projectId) => NoContent();
}

/// <summary>An internal controller of the web site's UI, which the public document leaves out.</summary>
[ApiController]
[Route("ui/state")]
public class UiStateController : ControllerBase
{
    [HttpGet]
    public string Get() => "ui";
}

/// <summary>
/// The public API as 128's Program sets it up: the API key scheme with CyraNexApiAuthenticationHandler,
/// ValdetorDbService per request, ConfigurePublicApiSwagger; served on 127.0.0.1.
/// </summary>
// The handler opens the database through the static connection string.
[Collection("DatasetPipelineStatics")]
public class PublicApiTests : IAsyncLifetime
{
    private readonly string dir = Directory.CreateTempSubdirectory("wGapi").FullName;
    private readonly SqliteTestDatabase db = new();
    private readonly HttpClient http = new();
    private WebApplication app = null!;
    private Guid tenantId, projectId;
    private string key = null!;

    public async Task InitializeAsync()
    {
        var (tenant, dataset) = await DatasetPipelineTests.StoreCsvDatasetAsync(db, dir, storeLog: false);
        (tenantId, projectId) = (tenant.TenantId, dataset.ProjectId);
        key = db.AsSystem().ApiKeys.CreateAndAddKey("build", tenantId, DesktopSeedIdentity.UserId).Key;

        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        builder.Services.AddScoped<ValdetorDbService>();
        builder.Services.AddAuthentication()
            .AddScheme<AuthenticationSchemeOptions, CyraNexApiAuthenticationHandler>("CyraNexAPIAuthentication", null);
        builder.Services.AddControllers().AddApplicationPart(typeof(OrdersController).Assembly);
        builder.Services.ConfigurePublicApiSwagger();
        app = builder.Build();
        app.UseSwagger();
        app.UseAuthentication();
        app.UseAuthorization();
        app.MapControllers();
        await app.StartAsync();
        http.BaseAddress = new Uri(app.Urls.First());
    }

    public async Task DisposeAsync()
    {
        await app.DisposeAsync();
        http.Dispose();
        db.Dispose();
        Directory.Delete(dir, true);
    }

    private async Task<(HttpStatusCode, string)> Get(string path, string? authorization)
    {
        using var request = new HttpRequestMessage(HttpMethod.Get, path);
        if (authorization != null)
        {
            request.Headers.TryAddWithoutValidation("Authorization", authorization);
        }
        using var response = await http.SendAsync(request);
        return (response.StatusCode, await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task TheApiKeyOfATenantOpensItsProjectAndNoOtherCredentialDoes()
    {
        var orders = $"api/{tenantId}/{projectId}/Orders?top=5";

        Assert.Equal((HttpStatusCode.OK, "build 5 time"), await Get(orders, $"Bearer {key}"));
        Assert.Equal(HttpStatusCode.Unauthorized, (await Get(orders, null)).Item1);
        Assert.Equal(HttpStatusCode.Unauthorized, (await Get(orders, "Bearer mz_unknown")).Item1);
        Assert.Equal(HttpStatusCode.Unauthorized, (await Get(orders, $"Basic {key}")).Item1);
        Assert.Equal(HttpStatusCode.Unauthorized, (await Get(orders, "Bearer")).Item1);
        // The key is admitted, but the helper refuses a tenant or a project that is not the key's.
        var otherTenant = await Get($"api/{Guid.NewGuid()}/{projectId}/Orders", $"Bearer {key}");
        var otherProject = await Get($"api/{tenantId}/{Guid.NewGuid()}/Orders", $"Bearer {key}");
        Assert.Equal(HttpStatusCode.Unauthorized, otherTenant.Item1);
        Assert.Contains("does not have access to tenant", otherTenant.Item2);
        Assert.Equal(HttpStatusCode.Unauthorized, otherProject.Item1);
        Assert.Contains("does not belong to tenant", otherProject.Item2);
        // A global key skips the tenant match; the project must still be the tenant's.
        var global = db.AsSystem().ApiKeys.CreateAndAddGlobalKey("server", DesktopSeedIdentity.UserId).Key;
        Assert.Equal((HttpStatusCode.OK, "server 10 time"), await Get($"api/{tenantId}/{projectId}/Orders", $"Bearer {global}"));
        Assert.Equal(HttpStatusCode.Unauthorized, (await Get($"api/{tenantId}/{Guid.NewGuid()}/Orders", $"Bearer {global}")).Item1);
    }

    [Fact]
    public async Task TheSwaggerDocumentHoldsOnlyPublicControllersWithTheirDefaultsAndDeprecations()
    {
        var (status, json) = await Get("swagger/v1/swagger.json", null);

        Assert.Equal(HttpStatusCode.OK, status);
        var document = JsonDocument.Parse(json).RootElement;
        Assert.Equal("bearer", document.GetProperty("components").GetProperty("securitySchemes").GetProperty("Bearer").GetProperty("scheme").GetString());
        var paths = document.GetProperty("paths");
        var names = paths.EnumerateObject().Select(p => p.Name).ToList();
        Assert.Contains("/api/{tenantId}/{projectId}/Orders", names);
        Assert.Contains("/api/{tenantId}/{projectId}/Orders/old", names);
        // The UI controller is served, but left out of the public document.
        Assert.DoesNotContain("/ui/state", names);
        Assert.Equal((HttpStatusCode.OK, "ui"), await Get("ui/state", null));
        var get = paths.GetProperty("/api/{tenantId}/{projectId}/Orders").GetProperty("get");
        var parameters = get.GetProperty("parameters").EnumerateArray().ToDictionary(p => p.GetProperty("name").GetString()!);
        Assert.Equal(10, parameters["top"].GetProperty("schema").GetProperty("default").GetInt32());
        Assert.Equal("time", parameters["sort"].GetProperty("schema").GetProperty("default").GetString());
        Assert.False(get.TryGetProperty("deprecated", out _));
        Assert.True(paths.GetProperty("/api/{tenantId}/{projectId}/Orders/old").GetProperty("get").GetProperty("deprecated").GetBoolean());
    }
}
