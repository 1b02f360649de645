using System.Net;
using valdetor.DatabaseRepository.Models;
using valdetor.DatabaseRepository;

namespace valdetor.Tests.Website;

/// <summary>
/// The link API over HTTP: it makes links to the entities of the tenant in its route.
/// </summary>
[Collection("DatasetPipelineStatics")]
public class WebsiteUrlApiTests
{
    [Fact]
    public async Task ADashboardLinkIsMadeOnlyForADashboardOfTheRoutesTenant()
    {
        await using var host = await WebsiteHost.StartAsync();
        var database = host.Db.AsSystem();
        var other = await database.Tenants.AddTenantAsync("acme", "acme", "test tenant", new byte[16], new byte[32], false, false, false, false, false, 10, 10, false);
        TblDashboard Dashboard(Guid tenantId) => database.Dashboards.Add(new TblDashboard
        {
            DashboardId = Guid.NewGuid(), ProjectId = database.Projects.AddProject(tenantId, "Ops", "").ProjectId, Name = "Ops",
            DateCreated = DateTime.UtcNow, CreatedBy = DesktopSeedIdentity.UserId
        });
        var own = Dashboard(host.TenantId);
        var foreign = Dashboard(other.TenantId);
        var client = host.Authorized();

        var made = await client.GetAsync($"api/{host.TenantId}/url/generate?type=dashboard&entityId={own.DashboardId}");
        var refused = await client.GetAsync($"api/{host.TenantId}/url/generate?type=dashboard&entityId={foreign.DashboardId}");

        Assert.Equal(HttpStatusCode.OK, made.StatusCode);
        Assert.Contains($"dashboardid={own.DashboardId}", await made.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.NotFound, refused.StatusCode);
    }
}
