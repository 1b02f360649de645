using Bunit;
using Microsoft.Extensions.DependencyInjection;
using valdetor.Actions;
using valdetor.ComponentBus.Extensions;
using valdetor.DatabaseRepository;
using valdetor.Gateway.Models;
using valdetor.Gateway.Models.Datasource;
using valdetor.Shared.Services;
using valdetor.Studio.Optimus;
using valdetor.Studio.VariantDna.VariantOverview;
using valdetor.Tests.Actions;
using valdetor.Super.Components;
using valdetor.Tests.Database;

namespace valdetor.Tests.DataDesigner;

public class OptimusAndVariantDnaTests : BunitContext
{
    private readonly SqliteTestDatabase db = new();

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        db.Dispose();
    }

    [Fact]
    public async Task Optimus_adds_a_tenants_datasource_finds_it_and_refuses_its_name_twice()
    {
        var database = db.AsSystem();
        var tenant = await database.Tenants.AddTenantAsync("acme", "acme", "test tenant", new byte[16], new byte[32],
            false, false, false, false, false, 10, 10, false);
        Services.AddLogging();
        Services.AddSingleton(new ValdetorDbService(database));
        Services.AddScoped<ActionLogScopedService>();
        Services.AddOptimusServices();
        var optimus = Services.GetRequiredService<IDatasourceService>();

        var request = new AddDatasourceRequest
        {
            TenantId = tenant.TenantId, CreatedBy = Guid.NewGuid(), DatasourceName = "ERP", DatasourceType = DatasourceType.JDEdwards,
            DatasourceSettings = "{}", MachineName = "gateway-1", LocalTimeZoneId = "UTC", Description = "",
        };
        var added = await optimus.AddDatasourceAsync(request);
        Assert.True(added.IsSuccess, added.Message);

        var found = await optimus.FindDatasourcesByTenantIdAsync(tenant.TenantId);
        var datasource = Assert.Single(found.Datasources);
        Assert.Equal(("ERP", DatasourceType.JDEdwards), (datasource.DatasourceName, datasource.DatasourceType));

        var again = await optimus.AddDatasourceAsync(request);
        Assert.False(again.IsSuccess);
        Assert.Equal("Datasource name already exists. Please choose a different one.", again.Message);
        Assert.False((await optimus.AddDatasourceAsync(new AddDatasourceRequest { CreatedBy = Guid.NewGuid() })).IsSuccess);
        request.DatasourceName = "CRM";
        request.DatasourceSettings = null;
        Assert.False((await optimus.AddDatasourceAsync(request)).IsSuccess);
    }

    [Fact]
    public void Variant_dna_lists_the_small_logs_variants_with_their_case_shares()
    {
        Services.AddLogging();
        Services.AddComponentBus();
        Services.AddScoped<MessageService>();
        Services.AddScoped<SharedComponentData>();
        Services.AddScoped<IPerformanceTracker, PerformanceTrackerService>();
        JSInterop.Mode = JSRuntimeMode.Loose;
        var log = SmallLogs.ThreeCases();

        var cut = Render<VariantDnaInfo>(p => p.Add(x => x.CaseView, log.CaseView));

        cut.WaitForAssertion(() => Assert.Contains("Reject", cut.Markup));
        var variants = cut.Instance.VariantListItems.OrderByDescending(v => v.CaseCount).ToList();
        Assert.Equal(new[] { 2, 1 }, variants.Select(v => v.CaseCount));
        Assert.Equal(200.0 / 3, variants[0].Percentage, 3);
    }
}
