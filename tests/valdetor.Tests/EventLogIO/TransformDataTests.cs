using Microsoft.Data.Sqlite;
using valdetor.Engine.TranformData;

namespace valdetor.Tests.EventLogIO;

/// <summary>
/// A Data Designer transform project as its build runs it: a project folder with MainProject.mprj,
/// case and activity queries, and TransformProjectHelper reading them through the SQLite connector.
/// </summary>
public class TransformDataTests : IDisposable
{
    private readonly string dir = Directory.CreateTempSubdirectory("w10transform").FullName;

    public void Dispose() => Directory.Delete(dir, true);

    private string Database(string name, string sql)
    {
        var file = Path.Combine(dir, name);
        using var connection = new SqliteConnection($"Data Source={file};Pooling=False");
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = sql;
        command.ExecuteNonQuery();
        return $"Data Source={file};Pooling=False";
    }

    /// <summary>The project folder: cases from the main source, activities from the file data source "erp".</summary>
    private TransformProjectHelper Project(string caseSql, string erp)
    {
        var project = Path.Combine(dir, "Orders");
        Directory.CreateDirectory(Path.Combine(project, TransformProjectSettings.CaseAttributesDirectoryName));
        Directory.CreateDirectory(Path.Combine(project, TransformProjectSettings.ActivitiesDirectoryName));
        File.WriteAllText(Path.Combine(project, TransformProjectSettings.CaseAttributesDirectoryName, "orders.sql"), caseSql);
        File.WriteAllText(Path.Combine(project, TransformProjectSettings.ActivitiesDirectoryName, "steps.sql"),
            "SELECT order_no AS CaseId, step AS ActivityName, at AS ActivityTime, who AS Resource FROM steps");
        new TransformProject
        {
            DataSourceName = "main", DataSourceType = "SQLITE",
            FileDataSources = [new FileDataSource { FilePath = "steps.sql", DataSourceName = "erp" }],
        }.SaveProject(Path.Combine(project, TransformProjectSettings.MainProjectFileName));

        var main = Database("main.db", "CREATE TABLE orders(order_no TEXT, region TEXT, amount INTEGER);" +
            "INSERT INTO orders VALUES ('A1','North',120),('B2','South',80),('C3','East',5);");
        var helper = new TransformProjectHelper(project, "SQLITE", main);
        helper.AddTransformFileConnectorSetting(new TransformFileConnectorSetting("erp", "SQLITE", erp));
        return helper;
    }

    private string Erp() => Database("erp.db", "CREATE TABLE steps(order_no TEXT, step TEXT, at TEXT, who TEXT);" +
        "INSERT INTO steps VALUES ('A1','Create','2024-04-03 08:00:00','ann'),('A1','Approve','2024-04-05 09:30:00','bob')," +
        "('B2','Create','2024-04-13 10:00:00','ann'),('Z9','Create','2024-04-14 10:00:00','eve');");

    [Fact]
    public async Task RunTransform_BuildsTheEventLogFromTheMainAndTheFileDataSource()
    {
        var helper = Project("SELECT order_no AS CaseId, region AS Region, amount AS Amount FROM orders", Erp());

        var result = await helper.RunTransformAsync(false, "test");

        Assert.True(result.Success, result.GetErrorMessage());
        var log = result.EventLog;
        // C3 has no events and is dropped; Z9's event has no case and is skipped with a warning.
        Assert.Equal(new[] { "A1", "B2" }, log.CaseView.Rows.Select(c => c.CaseIdString).OrderBy(c => c));
        Assert.Contains(result.WarningMessageList, w => w.Contains("Z9"));
        var a1 = log.CaseView.Rows.Single(c => c.CaseIdString == "A1");
        Assert.Equal(new[] { "Create", "Approve" }, a1.Events.Select(e => e.Activity));
        Assert.Equal(new DateTime(2024, 4, 5, 9, 30, 0), a1.Events[1].Time);
        Assert.Equal("North", a1.GetValue("Region"));
        Assert.Equal(120L, Convert.ToInt64(a1.GetValue("Amount")));
        Assert.Equal("bob", a1.Events[1].Resource);
        Assert.Equal("steps", (string)a1.Events[0].GetValue("ScriptSource"));
        // The saved binary log is the one a push uploads.
        var saved = valdetor.IO.Binary.BinaryHelper.LoadFromCompressedFile(result.EventLogFilename);
        Assert.Equal(3, saved.CaseView.GetAllEvents().Length);
        Assert.True(File.Exists(Path.Combine(dir, "Orders", "Build", TransformProjectSettings.EventLogCsvFilename)));
    }

    [Fact]
    public async Task RunTransform_WithACaseIdTwiceInACaseQuery_FailsAndSavesNoLog()
    {
        var helper = Project("SELECT order_no AS CaseId, region AS Region FROM orders UNION ALL SELECT 'A1', 'West'", Erp());
        var errors = new List<string>();
        helper.ErrorOccurred += errors.Add;

        var result = await helper.RunTransformAsync(false, "test");

        Assert.False(result.Success);
        Assert.Null(result.EventLog);
        Assert.Contains(errors, e => e.Contains("CaseId: A1 has been seen before"));
        Assert.False(File.Exists(Path.Combine(dir, "Orders", "Build", TransformProjectSettings.EventLogBinaryFilename)));
    }
}
