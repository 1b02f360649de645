using valdetor.Actions.LogStore;
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using valdetor.Tests.Database;

namespace valdetor.Tests.Actions;

// The store opens the process's static connection string, which the others in this collection set too.
[Collection("DatasetPipelineStatics")]
public sealed class ActionLogStoreTests : IDisposable
{
    private readonly SqliteTestDatabase db = new();

    public ActionLogStoreTests() => ValdetorDatabase.StaticConnectionString = db.ConnectionString;

    public void Dispose() => db.Dispose();

    [Fact]
    public async Task RangeByTenant_GivesOnlyThatTenantsLogs()
    {
        var day = new DateOnly(2026, 3, 2);
        var store = new SQLActionLogStore();
        await store.SaveAllAsync(new[] { "acme", "globex" }.Select(tenant =>
            new TblActionlog { SessionId = "s1", ActivityName = "Open", StartDate = day, TenantName = tenant }).ToList());

        var logs = await store.GetRangeByTenantAsync(new DateTime(2026, 3, 1), new DateTime(2026, 3, 3), "acme");

        Assert.Equal("acme", Assert.Single(logs).TenantName);
    }
}
