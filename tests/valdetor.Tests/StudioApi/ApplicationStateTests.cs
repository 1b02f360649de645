using System.Security.Claims;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using valdetor.Actions;
using valdetor.ComponentBus;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Roles;
using valdetor.Services.Impersonation;
using valdetor.Studio.ApplicationState;
using valdetor.Studio.CoPilot;
using valdetor.Studio.Shared.Helpers;
using valdetor.Tests.Database;

namespace valdetor.Tests.StudioApi;

/// <summary>
/// The session state of the web site (109's SuperApplicationStateContainer with 106's role
/// definitions) and the project-load progress its reporter publishes on the session bus.
/// </summary>
public class ApplicationStateTests
{
    private static AuthenticationState State(bool signedIn) =>
        new(new ClaimsPrincipal(signedIn ? new ClaimsIdentity([new Claim(ClaimTypes.Name, "ann")], "Cookies") : new ClaimsIdentity()));

    [Fact]
    public void AnImpersonatedRoleTakesEffectOnlyForASignedInUserAndARealRole()
    {
        var user = new ValdetorImpersonatorRoleDefinition(ValdetorRole.User, State(true));

        Assert.True(user.SuccessfullyImpersonated);
        Assert.True(user.IsCurrentRole(ValdetorRole.User));
        Assert.False(user.IsCurrentRole(ValdetorRole.Analyst));
        Assert.True(user.IsCurrentRoleOneOf([ValdetorRole.Analyst, ValdetorRole.User]));
        Assert.False(user.IsCurrentRoleOneOf([ValdetorRole.Analyst, ValdetorRole.Administrator]));
        Assert.False(new ValdetorImpersonatorRoleDefinition(ValdetorRole.User, State(false)).SuccessfullyImpersonated);
        Assert.False(new ValdetorImpersonatorRoleDefinition(ValdetorRole.NoRole, State(true)).SuccessfullyImpersonated);
        Assert.False(new ValdetorImpersonatorRoleDefinition(null!, State(true)).IsCurrentRoleOneOf([ValdetorRole.User]));
    }

    [Fact]
    public void ImpersonatingChangesTheCurrentRoleAndKeepsTheUsersOwn()
    {
        // As the web site's start registers it (125's StartupHelpers), one per circuit.
        var services = new ServiceCollection();
        StartupHelpers.ConfigureServices(services, new ConfigurationBuilder().Build());
        using var scope = services.BuildServiceProvider().CreateScope();
        var container = scope.ServiceProvider.GetRequiredService<SuperApplicationStateContainer>();
        container.SetCurrentUserRole(new TblRole { RoleId = 3, Name = "Analyst", NormalizedName = "ANALYST", Description = "Analyst of the tenant" });

        container.SetCurrentUserRole(new ValdetorImpersonatorRoleDefinition(ValdetorRole.User, State(true)));

        Assert.Equal(ValdetorRole.User, container.CurrentRole!.GetRoleName());
        Assert.True(container.OriginalUserRole!.IsCurrentRole(ValdetorRole.Analyst));
        Assert.Equal("Analyst of the tenant", container.OriginalUserRole.GetRoleDisplayName());
        // Without a database the tenant list is empty rather than missing.
        container.SetUserTenants();
        Assert.Empty(container.UserTenants!);
    }

    [Fact]
    public async Task ChangingTenantReloadsTheUsersTenantsAndTellsTheActionLogAndTheStoredRoleCounts()
    {
        using var db = new SqliteTestDatabase();
        var database = db.AsSystem();
        foreach (var name in new[] { "zeta", "alpha" })
        {
            await database.Tenants.AddTenantAsync(name, name, "", RandomNumberGenerator.GetBytes(16), RandomNumberGenerator.GetBytes(32), false, false, false, false, false, 10, 10, false);
        }
        foreach (var tenant in database.Tenants.GetAllTenants().ToList())
        {
            await database.Users.AddUserToTenant(DesktopSeedIdentity.UserId, tenant.TenantId);
        }
        var alpha = database.Tenants.GetAllTenants().Single(t => t.Name == "alpha");
        var dbService = new ValdetorDbService();
        dbService.InitFullPermissions(db.ConnectionString);
        var actionLog = new ActionLogScopedService();
        var container = new SuperApplicationStateContainer(dbService, actionLog);

        container.UpdateTenant(DesktopSeedIdentity.UserId, alpha.TenantId);
        container.SetTenant(container.CurrentTenant!);
        // The user's own role from tbl_role, as ValdetorApplicationState sets it after sign-in.
        container.SetCurrentUser(dbService.Database.Permissions.UserAndRoleData);
        container.SetCurrentUserRole(container.CurrentUser!.Role);

        var names = container.UserTenants!.Select(t => t.Name).ToList();
        Assert.Equal(names.Order(StringComparer.CurrentCulture), names);
        Assert.Contains("zeta", names);
        Assert.Equal((alpha.TenantId, "alpha"), (actionLog.TenantId!.Value, actionLog.TenantName));
        Assert.True(ValdetorRole.IsAdministrator(container.CurrentRole!.GetRoleName()));
        Assert.True(container.CurrentRole.IsCurrentRole(ValdetorRole.Administrator));
    }

    [Fact]
    public void TheProgressReporterPublishesItsStepAndDetailOnTheSessionBus()
    {
        var bus = new ComponentBus.ComponentBus();
        var seen = new List<ProjectLoadStatus>();
        bus.Subscribe<ProjectLoadStatusChangedEvent>(e => seen.Add(e.Status));
        var reporter = new ProjectLoadProgressReporter(bus, "Building your workspace", 3, 7);

        reporter.ReportDetailProgress("Loading notebooks", 3, 12);
        reporter.ReportDetailProgress("Nothing to load", 0, 0);

        Assert.Equal(2, seen.Count);
        Assert.Equal(("Building your workspace", 3, 7, 42), (seen[0].CurrentStep, seen[0].StepNumber, seen[0].TotalSteps, seen[0].PercentComplete));
        Assert.Equal(("Loading notebooks", "3 of 12", 25), (seen[0].DetailDescription, seen[0].DetailItemCount, seen[0].DetailPercent));
        Assert.Equal((42, null, null, -1), (seen[1].PercentComplete, seen[1].DetailDescription, seen[1].DetailItemCount, seen[1].DetailPercent));
    }
}
