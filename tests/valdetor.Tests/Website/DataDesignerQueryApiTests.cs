using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Data.Sqlite;
using valdetor.Compress;
using valdetor.DatabaseRepository;
using valdetor.DataDesigner.Common;
using valdetor.DataDesigner.Common.Database.Repository;
using valdetor.DataDesigner.Common.Models;
using valdetor.Engine.TranformData;
using valdetor.Studio.Types;

namespace valdetor.Tests.Website;

/// <summary>
/// The Data Designer queries API over a project of the Desktop tenant in local storage, whose data source is a SQLite database.
/// </summary>
// One at a time: these set the static connection string and storage folder.
[Collection("DatasetPipelineStatics")]
public class DataDesignerQueryApiTests
{
    private static async Task<JsonElement> Json(HttpResponseMessage response)
        => JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;

    [Fact]
    public async Task TheQueriesApiKeepsAQueryFileAndRunsItOnTheProjectsSqliteSource()
    {
        var dir = Directory.CreateTempSubdirectory("w128dd").FullName;
        var storage = CyraNexStaticInfo.LocalStorageDirectory;
        await using var host = await WebsiteHost.StartAsync();
        try
        {
            CyraNexStaticInfo.LocalStorageDirectory = dir;
            var source = Path.Combine(dir, "shop.db");
            using (var connection = new SqliteConnection($"Data Source={source};Pooling=False"))
            {
                connection.Open();
                using var command = connection.CreateCommand();
                command.CommandText = "CREATE TABLE orders(id INTEGER, item TEXT); INSERT INTO orders VALUES (1, 'pen'), (2, 'ink'), (3, NULL);";
                command.ExecuteNonQuery();
            }
            var project = new ProjectHelper(new TenantHelper(new TenantStorageHelper(dir, DesktopSeedIdentity.TenantName).GetTenantDirectory()).GetProjectDirectory("Sales"));
            project.EnsureProjectFilesAndDirectories();
            project.SaveProject(new TransformProject { DataSourceName = "shop" });
            new EtlDatasourceRepository(project.GetTenantDatabase()).Add(new TblEtlDatasource
            {
                DatasourceName = "shop", DatasourceType = "SQLITE", CreatedBy = "tests",
                ConnectionString = EncryptionAesHelper.EncryptStringToString($"Data Source={source}", TenantStorageHelper.AesEncryptionKey, TenantStorageHelper.AesEncryptionIv)
            });
            var client = host.Authorized();
            var queries = $"api/{host.TenantId}/datadesigner/projects/Sales/queries";

            var created = await client.PostAsJsonAsync($"{queries}/activities", new { fileName = "orders", content = "SELECT id, item FROM orders ORDER BY id" });
            var run = await Json(await client.PostAsJsonAsync($"{queries}/activities/orders.sql/execute", new { }));
            var limited = await Json(await client.PostAsJsonAsync($"{queries}/activities/orders.sql/execute", new { maxRows = 2 }));
            var broken = await Json(await client.PostAsJsonAsync($"{queries}/activities/orders.sql/execute", new { queryOverride = "SELECT nope FROM orders" }));

            Assert.Equal(HttpStatusCode.Created, created.StatusCode);
            Assert.Equal(new[] { "orders.sql" }, (await Json(await client.GetAsync(queries))).GetProperty("activities").EnumerateArray().Select(a => a.GetString()));
            Assert.True(run.GetProperty("success").GetBoolean(), run.ToString());
            Assert.Equal(new[] { "id", "item" }, run.GetProperty("columns").EnumerateArray().Select(c => c.GetProperty("name").GetString()));
            Assert.Equal(new[] { "pen", "ink", null }, run.GetProperty("rows").EnumerateArray().Select(r => r.GetProperty("item").GetString()));
            Assert.Equal((2, true), (limited.GetProperty("rowCount").GetInt32(), limited.GetProperty("truncated").GetBoolean()));
            Assert.False(broken.GetProperty("success").GetBoolean());
            Assert.Contains("nope", broken.GetProperty("errorMessage").GetString());
            // Only activities and caseattributes are query types.
            Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync($"{queries}/scripts", new { fileName = "x" })).StatusCode);
            Assert.Equal(HttpStatusCode.Conflict, (await client.PostAsJsonAsync($"{queries}/activities", new { fileName = "orders.sql" })).StatusCode);
        }
        finally
        {
            CyraNexStaticInfo.LocalStorageDirectory = storage;
            SqliteConnection.ClearAllPools();
            Directory.Delete(dir, true);
        }
    }
}
