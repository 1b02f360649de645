using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using valdetor.DatabaseRepository;
using valdetor.Studio.Shared.Services;
using valdetor.Tests.EventLogIO;

namespace valdetor.Tests.Website;

/// <summary>
/// The web site's API controllers and Teams bot endpoint, reached over HTTP as the start joins them
/// (from behind the licence check, which the stand-in always refuses).
/// </summary>
// One at a time: these set the static connection string and storage folder.
[Collection("DatasetPipelineStatics")]
public class WebsiteApiTests
{
    private static async Task<JsonElement> Json(HttpResponseMessage response)
        => JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;

    [Fact]
    public async Task PingAnswersAnApiKeyAndRefusesACallerWithoutOne()
    {
        await using var host = await WebsiteHost.StartAsync();

        var anonymous = await host.Client.GetAsync("api/Ping/Ping");
        var withKey = await host.Authorized().GetStringAsync("api/Ping/Ping");
        var wrongKey = new HttpRequestMessage(HttpMethod.Get, "api/Ping/Ping") { Headers = { { "Authorization", "Bearer mz_tk_unknown" } } };

        Assert.Equal(HttpStatusCode.Unauthorized, anonymous.StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await host.Client.SendAsync(wrongKey)).StatusCode);
        Assert.Equal($"Ping Successful (tenant id: {host.TenantId})", withKey);
        Assert.Equal("Ping Successful", await host.Client.GetStringAsync("api/Ping/UnauthorizedPing"));
        Assert.Equal(HttpStatusCode.OK, (await host.Client.GetAsync($"api/{host.TenantId}/{Guid.NewGuid()}/eventlog/unauthorized-ping")).StatusCode);
        // A key of the tenant reaches only that tenant's projects.
        Assert.Equal(HttpStatusCode.Unauthorized, (await host.Authorized().GetAsync($"api/Ping/PingWithTenantIdPathParam/{Guid.NewGuid()}")).StatusCode);
    }

    [Fact]
    public async Task TheEventLogApiListsTheColumnsAndActivitiesOfACsvLog()
    {
        var dir = Directory.CreateTempSubdirectory("w128log").FullName;
        await using var host = await WebsiteHost.StartAsync();
        try
        {
            var (tenant, dataset) = await DatasetPipelineTests.StoreCsvDatasetAsync(host.Db, dir);
            var client = host.Authorized();
            // The CSV's tenant is another than the key's: refused before anything is read.
            Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync($"api/{tenant.TenantId}/{dataset.ProjectId}/eventlog/columns")).StatusCode);

            // The investigation on the dataset, made by the service the investigation API uses.
            Guid mainNotebookId;
            using (var scope = host.Services.CreateScope())
            {
                var investigations = scope.ServiceProvider.GetRequiredService<InvestigationService>();
                investigations.InitializeFullPermissions();
                var created = await investigations.CreateInvestigationAsync(dataset.ProjectId, "Orders", null, dataset.DatasetId, null, false, DesktopSeedIdentity.UserId);
                Assert.True(created.Success, created.ErrorMessage);
                mainNotebookId = created.MainNotebook.NotebookId;
            }
            client = host.AuthorizedFor(tenant.TenantId);
            // The execution API runs the investigation's main notebook on the start's execution queue, which loads the CSV log.
            var run = await Json(await client.PostAsync($"api/{tenant.TenantId}/{dataset.ProjectId}/execution/notebook/{mainNotebookId}", null));
            Assert.Equal("Completed", run.GetProperty("status").GetString());

            var response = await client.GetAsync($"api/{tenant.TenantId}/{dataset.ProjectId}/eventlog/columns?source=event");
            Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
            var columns = await Json(response);
            var activities = await Json(await client.GetAsync($"api/{tenant.TenantId}/{dataset.ProjectId}/eventlog/activities"));
            var region = await Json(await client.GetAsync($"api/{tenant.TenantId}/{dataset.ProjectId}/eventlog/columns/Region?topValues=1"));

            // source=event keeps the event table's columns only (the case's Region is left out).
            Assert.Equal(0, columns.GetProperty("caseColumnCount").GetInt32());
            Assert.All(columns.GetProperty("columns").EnumerateArray(), c => Assert.Equal("Event", c.GetProperty("source").GetString()));
            Assert.Contains("ActivityName", columns.GetProperty("columns").EnumerateArray().Select(c => c.GetProperty("columnName").GetString()));
            // Three events: Create twice, Approve once, most frequent first.
            Assert.Equal(new[] { ("Create", 2, 66.67), ("Approve", 1, 33.33) }, activities.GetProperty("activities").EnumerateArray()
                .Select(a => (a.GetProperty("activityName").GetString(), a.GetProperty("frequency").GetInt32(), a.GetProperty("frequencyPercentage").GetDouble())));
            // Region: two values over two cases, the top one asked for, its share of the cases.
            Assert.Equal(("Case", 2), (region.GetProperty("source").GetString(), region.GetProperty("distinctValueCount").GetInt32()));
            Assert.Equal(50, Assert.Single(region.GetProperty("topValues").EnumerateArray()).GetProperty("percentage").GetDouble());
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"api/{tenant.TenantId}/{dataset.ProjectId}/eventlog/columns/Nope")).StatusCode);
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public async Task AnAppItemTakesOnlyACategoryOfItsOwnApp()
    {
        await using var host = await WebsiteHost.StartAsync();
        var client = host.Authorized();
        var api = $"api/{host.TenantId}/App";
        var app = (await Json(await client.PostAsJsonAsync(api, new { name = "Sales", description = "", thumbnail = "" }))).GetProperty("appId").GetGuid();
        var otherApp = (await Json(await client.PostAsJsonAsync(api, new { name = "Purchasing", description = "", thumbnail = "" }))).GetProperty("appId").GetGuid();
        var category = (await Json(await client.PostAsJsonAsync($"{api}/{app}/categories", new { title = "Reports" }))).GetProperty("appItemCategoryId").GetGuid();
        var otherCategory = (await Json(await client.PostAsJsonAsync($"{api}/{otherApp}/categories", new { title = "Reports" }))).GetProperty("appItemCategoryId").GetGuid();
        var item = (await Json(await client.PostAsJsonAsync($"{api}/{app}/items", new { title = "Orders", entityType = 1, entityId = Guid.NewGuid() }))).GetProperty("appItemId").GetGuid();

        var created = await client.PostAsJsonAsync($"{api}/{app}/items", new { title = "Invoices", entityType = 1, entityId = Guid.NewGuid(), appItemCategoryId = otherCategory });
        var moved = await client.PutAsJsonAsync($"{api}/{app}/items/{item}", new { title = "Orders", appItemCategoryId = otherCategory });
        var filed = await client.PutAsJsonAsync($"{api}/{app}/items/{item}", new { title = "Orders", appItemCategoryId = category });

        Assert.Equal(HttpStatusCode.NotFound, created.StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, moved.StatusCode);
        Assert.Equal(HttpStatusCode.OK, filed.StatusCode);
    }

    private static StringContent Message(string text, string conversation = "conv-1", string? teamsTenant = null)
        => new(JsonSerializer.Serialize(new
        {
            type = "message", id = Guid.NewGuid().ToString(), text, channelId = "msteams",
            conversation = new { id = conversation, tenantId = teamsTenant }, from = new { id = "user-1" }, recipient = new { id = "bot-1" }
        }), System.Text.Encoding.UTF8, "application/json");

    private static async Task<string[]> Replies(HttpClient client, string text, string? teamsTenant = null)
    {
        var response = await client.PostAsync("api/messages", Message(text, teamsTenant: teamsTenant));
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return (await Json(response)).GetProperty("activities").EnumerateArray()
            .Where(a => a.GetProperty("type").GetString() == "message")
            .Select(a => a.GetProperty("text").GetString()!).ToArray();
    }

    [Fact]
    public async Task TheBotEndpointAnswersPostedMessagesAndLinksAChannelByApiKey()
    {
        await using var host = await WebsiteHost.StartAsync();

        Assert.StartsWith("**valdetor Copilot - Commands**", Assert.Single(await Replies(host.Client, "help")));
        Assert.StartsWith("This channel is not connected", Assert.Single(await Replies(host.Client, "what are the bottlenecks?")));
        Assert.StartsWith("Invalid API key format", Assert.Single(await Replies(host.Client, "connect abc")));
        Assert.StartsWith("API key not found", Assert.Single(await Replies(host.Client, "connect mz_tk_unknown")));
        Assert.Equal("Connected to tenant **valdetor-desktop**.", Assert.Single(await Replies(host.Client, "connect " + host.ApiKey)).Split('\n')[0]);
        Assert.Contains("- API Key: **tests**", Assert.Single(await Replies(host.Client, "status")));
        Assert.StartsWith("Disconnected", Assert.Single(await Replies(host.Client, "disconnect")));
        Assert.StartsWith("This channel is not connected to any tenant", Assert.Single(await Replies(host.Client, "disconnect")));
        Assert.Equal(HttpStatusCode.BadRequest, (await host.Client.PostAsync("api/messages", new StringContent("{}", System.Text.Encoding.UTF8, "application/json"))).StatusCode);
    }

    [Fact]
    public async Task TheBotSaysAChannelLinkedThroughItsTeamsOrganizationStaysConnectedAfterDisconnect()
    {
        await using var host = await WebsiteHost.StartAsync();
        await host.Services.GetRequiredService<valdetor.Studio.Website.Bot.BotApiKeyResolver>().ConfigureTeamsOrgAsync("org-1", host.ApiKey, "admin");

        Assert.StartsWith("This channel stays connected to tenant **valdetor-desktop**", Assert.Single(await Replies(host.Client, "disconnect", "org-1")));
    }
}
