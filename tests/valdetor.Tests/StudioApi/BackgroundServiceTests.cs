using System.Security.Cryptography;
using valdetor.Api.Client;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using valdetor.Studio.BackgroundService;
using valdetor.Studio.BackgroundService.Services;
using valdetor.Studio.Types;
using valdetor.Tests.Database;

namespace valdetor.Tests.StudioApi;

/// <summary>
/// One cycle of 111's ValdetorBackgroundService as 138's host starts it: the tenant expiration
/// check, then the template and copilot-assistant syncs from the API (a local server here).
/// </summary>
public class BackgroundServiceTests : IDisposable
{
    private readonly SqliteTestDatabase db = new();

    public void Dispose() => db.Dispose();

    private async Task<TblTenant> AddTenant(ValdetorDatabase database, string name, DateTime? expires, bool disabled = false)
    {
        var tenant = await database.Tenants.AddTenantAsync(name, name, "", RandomNumberGenerator.GetBytes(16), RandomNumberGenerator.GetBytes(32), false, false, false, false, false, 10, 10, false);
        tenant.ExpirationDate = expires;
        tenant.TenantDisabled = disabled;
        return await database.Tenants.UpdateTenantAsync(tenant);
    }

    [Fact]
    public async Task ACycleDisablesTheExpiredTenantAndWithoutALicenceSyncsNothingAndDeletesNothing()
    {
        var database = db.AsSystem();
        var expired = await AddTenant(database, "expired", DateTime.UtcNow.AddDays(-1));
        var current = await AddTenant(database, "current", DateTime.UtcNow.AddDays(30));
        var open = await AddTenant(database, "open", null);
        var template = Guid.NewGuid();
        database.NotebookTemplates.InsertTemplate(new TblNotebookTemplate
        {
            NotebookTemplateId = template, Name = "Rework", Category = "Quality", IsGlobal = true, ProcessName = "", MclText = "{}",
            DateCreated = DateTime.UtcNow, CreatedByName = "Server",
        });
        var assistant = Guid.NewGuid();
        await database.CopilotAssistants.CreateAsync(assistant, null, "Analyst", "", "gpt-test", 0.2, "Help.", true, "valdetor", true);
        // The API would list no templates and no assistants: a sync that reached it would delete both.
        using var api = new LocalApi((200, "[]"), (200, "[]"));
        GlobalTemplatesClient.BaseUrl = api.BaseUrl;
        MindizeCopilotAssistantsClient.BaseUrl = api.BaseUrl;
        CyraNexStaticInfo.IsOfflineMode = false;
        var dbService = new ValdetorDbService();
        dbService.InitFullPermissions(db.ConnectionString);
        var service = new ValdetorBackgroundService(dbService, db.ConnectionString);

        service.Start();
        // The cycle runs on the thread pool, which a loaded machine can start late: up to two minutes.
        for (var i = 0; i < 1200 && !db.AsSystem().Tenants.GetAllTenants().Single(t => t.TenantId == expired.TenantId).TenantDisabled; i++)
        {
            await Task.Delay(100);
        }
        service.Stop();

        var tenants = db.AsSystem().Tenants.GetAllTenants().ToDictionary(t => t.TenantId, t => t.TenantDisabled);
        Assert.True(tenants[expired.TenantId]);
        Assert.False(tenants[current.TenantId]);
        Assert.False(tenants[open.TenantId]);
        // The licence stand-in holds no licence, so the API clients refuse before calling out.
        Assert.Empty(api.Requests);
        Assert.NotNull(db.AsSystem().NotebookTemplates.GetTemplateById(template));
        Assert.Contains(db.AsSystem().CopilotAssistants.GetAll(), a => a.CopilotAssistantId == assistant);
        Assert.Equal(0, await new TemplateSyncService(dbService).SyncServerTemplates());
        Assert.Equal("Unable to authorize user please check the license.", GlobalTemplatesClient.GetGlobalTemplateInfos().ErrorMessage);
    }

    [Fact]
    public async Task TheExpirationCheckCountsOnlyTenantsNotYetDisabled()
    {
        var database = db.AsSystem();
        await AddTenant(database, "lapsed", DateTime.UtcNow.AddDays(-10), disabled: true);
        await AddTenant(database, "expired", DateTime.UtcNow.AddMinutes(-1));
        var dbService = new ValdetorDbService();
        dbService.InitFullPermissions(db.ConnectionString);
        var check = new TenantExpirationService(dbService);

        Assert.Equal(1, await check.DisableExpiredTenantsAsync());
        Assert.Equal(0, await check.DisableExpiredTenantsAsync());
    }
}
