using System.Runtime.CompilerServices;
using Bunit;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using valdetor.Actions;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Shared.Services;
using valdetor.Studio.ApplicationState;
using valdetor.Studio.Shared;
using valdetor.Studio.Shared.Pages.Admin.ActionLogs;
using valdetor.Tests.Database;

namespace valdetor.Tests.StudioPages;

/// <summary>The admin pages of group C over the seeded Desktop tenant in the SQLite database the start makes.</summary>
[Collection("DatasetPipelineStatics")]
public class GroupCAdminPagesTests : BunitContext
{
    private readonly SqliteTestDatabase db = new();

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        db.Dispose();
    }

    [Fact]
    public void The_audit_log_query_lists_the_tenants_logged_actions()
    {
        var database = db.AsSystem();
        var tenant = database.Tenants.GetAllTenants().Single(t => t.Name == DesktopSeedIdentity.TenantName);
        var now = DateTime.UtcNow;
        database.ActionLogs.Add(new TblActionlog
        {
            SessionId = "session-1", ActivityName = "UpdateTenantSetting", TenantName = tenant.Name, UserEmail = "ada@example.org",
            StartDate = DateOnly.FromDateTime(now), StartTime = TimeOnly.FromDateTime(now)
        });
        Services.AddLogging();
        Services.AddLocalization();
        Services.AddScoped<MessageService>();
        Services.AddScoped<ActionLogScopedService>();
        Services.AddSingleton(new ValdetorDbService(database));
        Services.AddSingleton<IConfiguration>(new ConfigurationBuilder().Build());
        JSInterop.Mode = JSRuntimeMode.Loose;
        var state = (ValdetorApplicationState)RuntimeHelpers.GetUninitializedObject(typeof(ValdetorApplicationState));
        state.ApplicationStateContainer = new SuperApplicationStateContainer(new ValdetorDbService(database), Services.GetRequiredService<ActionLogScopedService>()) { CurrentTenant = tenant };

        var cut = Render<ActionAuditLogs>(p => p.AddCascadingValue(state));
        Assert.DoesNotContain("UpdateTenantSetting", cut.Markup);
        cut.FindAll("button").Single(b => b.TextContent.Contains("Admin.AuditLogs.Query")).Click();

        cut.WaitForAssertion(() => Assert.Contains("UpdateTenantSetting", cut.Markup));
        Assert.Contains("ada@example.org", cut.Markup);
    }
}
