using System.Net;
using System.Text;
using Microsoft.Data.Sqlite;
using valdetor.Tests.Database;

namespace valdetor.Tests.Desktop;

/// <summary>galviZa (137) with the forms of 093 and 136, run with Mono under Xvfb.</summary>
public class GalviZaTests
{
    /// <summary>The licence window opens and, the licence stand-in holding none, reports no licence.</summary>
    [Fact]
    public void LicenseWindowReportsNoLicence()
    {
        var exe = DesktopProgram.CopyBuild("137_galviZa", "galviZa.exe");

        var output = DesktopProgram.Run(exe, "--license", 8);

        Assert.Contains("\"cyraNex - desktop License\"", output);
        Assert.Contains("\"Not licensed: No license found\"", output);
    }

    /// <summary>The Docker setup, off Windows and with nothing on 127.0.0.1:2375, reports that no engine answers and cannot continue.</summary>
    [Fact]
    public void DockerSetupReportsThatNoEngineAnswers()
    {
        var exe = DesktopProgram.CopyBuild("137_galviZa", "galviZa.exe");

        var output = DesktopProgram.Run(exe, "--docker", 10);

        Assert.Contains("\"NoViableHost\"", output);
        Assert.Contains("No Docker engine answers on tcp://127.0.0.1:2375", output);
        Assert.Contains("\"Cannot continue\"", output);
    }

    /// <summary>An engine answering on 127.0.0.1:2375 (here a listener answering ping and version) is Ready, named by its version.</summary>
    [Fact]
    public void DockerSetupIsReadyWhenAnEngineAnswers()
    {
        var exe = DesktopProgram.CopyBuild("137_galviZa", "galviZa.exe");
        using var engine = new HttpListener();
        engine.Prefixes.Add("http://127.0.0.1:2375/");
        engine.Start();
        _ = Task.Run(async () =>
        {
            while (engine.IsListening)
            {
                var context = await engine.GetContextAsync();
                var body = context.Request.Url!.AbsolutePath.EndsWith("/_ping") ? "OK"
                    : "{\"Version\":\"27.1.2\",\"ApiVersion\":\"1.46\",\"Os\":\"linux\",\"Arch\":\"amd64\",\"KernelVersion\":\"6.1\"}";
                var bytes = Encoding.UTF8.GetBytes(body);
                context.Response.ContentType = body == "OK" ? "text/plain" : "application/json";
                await context.Response.OutputStream.WriteAsync(bytes);
                context.Response.Close();
            }
        });

        var output = DesktopProgram.Run(exe, "--docker", 10);

        Assert.Contains("\"Ready\"", output);
        Assert.Contains("Docker (Docker Engine 27.1.2) answers on tcp://127.0.0.1:2375", output);
        Assert.Contains("\"Re-test Docker\"", output);
    }

    /// <summary>A copy of galviZa whose vault (named in appsettings.json) points at the given SQLite file.</summary>
    private static string CopyWithVault(string databasePath)
    {
        var exe = DesktopProgram.CopyBuild("137_galviZa", "galviZa.exe");
        var folder = Path.GetDirectoryName(exe)!;
        File.WriteAllText(Path.Combine(folder, "appsettings.json"), "{ \"ValdetorVaultName\": \"Desk\" }");
        var vaults = Path.Combine(folder, "home", ".local", "share", "valdetor", "vaults");
        Directory.CreateDirectory(vaults);
        File.WriteAllText(Path.Combine(vaults, "Desk.json"),
            $"{{ \"DatabaseProvider\": \"Sqlite\", \"SqliteConnectionString\": \"Data Source={databasePath}\" }}");
        return exe;
    }

    /// <summary>The database configuration tests the vault's SQLite database: it connects, finds the tables and reads the schema version.</summary>
    [Fact]
    public void DatabaseConfigurationFindsTheSqliteDatabaseAndItsVersion()
    {
        using var database = new SqliteTestDatabase();
        using (var connection = new SqliteConnection(database.ConnectionString))
        {
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = "INSERT INTO tbl_version (version) VALUES (9041)";
            command.ExecuteNonQuery();
        }
        var exe = CopyWithVault(new SqliteConnectionStringBuilder(database.ConnectionString).DataSource);

        var output = DesktopProgram.Run(exe, "--database", 10);

        Assert.Contains("\"valdetor Studio SQLite Database Configuration\"", output);
        Assert.Contains("Database found. Schema version: 9041", output);
        Assert.Contains("SQLite version: 3.", output);
    }

    /// <summary>A file that opens as SQLite but lacks the vault's tables is offered Create, not Update.</summary>
    [Fact]
    public void DatabaseConfigurationOffersCreateForADatabaseWithoutTables()
    {
        var path = Path.Combine(Path.GetTempPath(), $"galviza-empty-{Guid.NewGuid():N}.db");
        File.WriteAllBytes(path, Array.Empty<byte>());
        var exe = CopyWithVault(path);

        var output = DesktopProgram.Run(exe, "--database", 10);

        Assert.Contains("Database file exists but has no tables", output);
        File.Delete(path);
    }

    /// <summary>A vault with no saved settings gets the default SQLite file saved into it, and Create is offered.</summary>
    [Fact]
    public void DatabaseConfigurationSavesTheDefaultPathForANewVault()
    {
        var exe = DesktopProgram.CopyBuild("137_galviZa", "galviZa.exe");
        var folder = Path.GetDirectoryName(exe)!;
        File.WriteAllText(Path.Combine(folder, "appsettings.json"), "{ \"ValdetorVaultName\": \"Fresh\" }");

        var output = DesktopProgram.Run(exe, "--database", 10);

        Assert.Contains("Database file not found", output);
        var saved = File.ReadAllText(Path.Combine(folder, "home", ".local", "share", "valdetor", "vaults", "Fresh.json"));
        Assert.Contains("\"DatabaseProvider\": \"Sqlite\"", saved);
        Assert.Contains(Path.Combine("valdetor", "galviZa", "valdetor.db"), saved);
    }
}
