using System.Runtime.CompilerServices;
using Bunit;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using valdetor.Actions;
using valdetor.ComponentBus;
using valdetor.DatabaseRepository;
using valdetor.Shared.Events;
using valdetor.Shared.Services;
using valdetor.Studio.ApplicationState;
using valdetor.Studio.ExportData;
using valdetor.Studio.Helpers;
using valdetor.Studio.Shared;
using valdetor.Studio.Shared.Pages.HexDemo;
using valdetor.Studio.Shared.Pages.ValdetorApps;
using valdetor.Tests.Database;
using valdetor.Tests.Desktop;

namespace valdetor.Tests.StudioPages;

/// <summary>The apps page and a small route: the hex demo over the site's web root, the apps page's dialogs, and the app layout's header and theme flyout.</summary>
[Collection("DatasetPipelineStatics")]
public class AppsPageTests : BunitContext
{
    private readonly SqliteTestDatabase db = new();

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        db.Dispose();
    }

    [Fact]
    public void The_hex_demo_draws_one_grid_per_zone_of_the_sample_data_the_site_ships()
    {
        var site = Path.Combine(DesktopProgram.RepoRoot, "128_valdetorStudioWebsite");
        Services.AddSingleton(WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = site }).Environment);

        var cut = Render<HexSamplePage>();

        Assert.Equal(["Zone A", "Zone B"], cut.Instance.ChairUsageData.Select(g => g.Key));
        Assert.Contains("Zone B", cut.Markup);
        // Each cell's style declares its width, or the hexagon has no size and is not drawn.
        Assert.All(cut.FindAll("[style*=clip-path]"), cell => Assert.Contains(cell.GetAttribute("style")!.Split(';'), d => d.Trim().StartsWith("width:")));
    }

    [Fact]
    public async Task The_apps_page_assign_users_dialog_labels_its_user_picker()
    {
        var database = db.AsSystem();
        var tenant = await database.Tenants.AddTenantAsync("acme", "acme", "test tenant", new byte[16], new byte[32],
            false, false, false, false, false, 10, 10, false);
        var app = db.AsUser(DesktopSeedIdentity.UserId).MindizeApps.AddApp(tenant.TenantId, "Claims app", "");
        Services.AddLogging();
        Services.AddLocalization();
        Services.AddScoped<MessageService>();
        Services.AddSingleton(new ValdetorDbService(database));
        JSInterop.Mode = JSRuntimeMode.Loose;
        var state = (ValdetorApplicationState)RuntimeHelpers.GetUninitializedObject(typeof(ValdetorApplicationState));
        state.ApplicationStateContainer = new SuperApplicationStateContainer(new ValdetorDbService(database), new ActionLogScopedService()) { CurrentTenant = tenant };

        var cut = Render<AssignUsersToAppDialog>(p => p.AddCascadingValue(state).Add(x => x.AppId, app.AppId));

        cut.WaitForAssertion(() => Assert.True(cut.Instance.Ready));
        Assert.Contains(">Users<", cut.Markup);
        Assert.DoesNotContain("LabelText", cut.Markup);
    }

    [Fact]
    public async Task The_app_header_and_theme_flyout_no_longer_react_once_disposed()
    {
        Services.AddLogging();
        Services.AddLocalization();
        Services.AddScoped<MessageService>();
        Services.AddScoped<ISessionBus, ComponentBus.ComponentBus>();
        Services.AddSingleton<ClipboardService>();
        Services.AddSingleton(new ExportDataJsInterop(JSInterop.JSRuntime));
        Services.AddSingleton((ServerSettingsHelper)RuntimeHelpers.GetUninitializedObject(typeof(ServerSettingsHelper)));
        Services.AddSingleton(new ValdetorDbService(db.AsSystem()));
        JSInterop.Mode = JSRuntimeMode.Loose;
        var notices = new List<string>();
        Services.GetRequiredService<MessageService>().OnShowInformation = notices.Add;
        var state = (ValdetorApplicationState)RuntimeHelpers.GetUninitializedObject(typeof(ValdetorApplicationState));
        var header = Render<ValdetorAppHeader>(p => p.AddCascadingValue(state)).Instance;
        Render<AppThemeEditorFlyout>(p => p.AddCascadingValue(state));

        await DisposeComponentsAsync();
        // With no current app item, an event without a dashboard id is the current item's, which a live header shows.
        Services.GetRequiredService<ISessionBus>().Publish(new DashboardsLastDatasetExtractionEvent { ExtractionDate = DateTime.Today });
        await state.TriggerAppThemeFlyout();

        Assert.Null(header.LastExtractionDateTime);
        Assert.Empty(notices);
    }
}
