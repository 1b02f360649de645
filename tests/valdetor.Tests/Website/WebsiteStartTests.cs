using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using valdetor.Tests.Database;

namespace valdetor.Tests.Website;

/// <summary>
/// The web site started as the README starts it (Desktop mode, bound to 127.0.0.1, from its project folder), over a
/// Desktop vault that names a SQLite database made from the shipped schema: the licence stand-in refuses, so every
/// path answers with the licence error page.
/// </summary>
public class WebsiteStartTests
{
    [Fact]
    public async Task TheStartAnswersEveryPathWithTheLicenceErrorPage()
    {
        var folder = Directory.CreateTempSubdirectory("w128start").FullName;
        using var database = new SqliteTestDatabase();
        var vaults = Path.Combine(folder, "valdetor", "vaults");
        Directory.CreateDirectory(vaults);
        File.WriteAllText(Path.Combine(vaults, "Desktop.json"),
            $"{{ \"DatabaseProvider\": \"Sqlite\", \"SqliteConnectionString\": \"{database.ConnectionString.Replace("\\", "\\\\")}\" }}");

        var project = Path.Combine(RepositoryRoot(), "128_valdetorStudioWebsite");
        var configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent!.Name;
        var port = FreePort();
        var start = new ProcessStartInfo("dotnet") { WorkingDirectory = project, RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var argument in new[] { Path.Combine(project, "bin", configuration, "net10.0", "valdetor.Studio.Website.dll"), "--producttype=desktop", "--urls", $"http://127.0.0.1:{port}" })
        {
            start.ArgumentList.Add(argument);
        }
        start.Environment["XDG_DATA_HOME"] = folder;
        using var process = Process.Start(start)!;
        process.OutputDataReceived += (_, _) => { };
        process.ErrorDataReceived += (_, _) => { };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        try
        {
            using var client = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/") };
            var licencePage = File.ReadAllText(Path.Combine(project, "wwwroot", "LicenseError.html"));
            HttpResponseMessage? root = null;
            for (var i = 0; i < 240 && root == null && !process.HasExited; i++)
            {
                try { root = await client.GetAsync(""); }
                catch (HttpRequestException) { await Task.Delay(500); }
            }

            Assert.NotNull(root);
            Assert.Equal(HttpStatusCode.OK, root!.StatusCode);
            Assert.Equal(licencePage, await root.Content.ReadAsStringAsync());
            // No path gets past the check: the API and the pages answer with the same page.
            Assert.Equal(licencePage, await client.GetStringAsync("api/Ping/UnauthorizedPing"));
            Assert.Equal(licencePage, await client.GetStringAsync("Account/Login"));
        }
        finally
        {
            process.Kill(entireProcessTree: true);
            process.WaitForExit();
            Directory.Delete(folder, recursive: true);
        }
    }

    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private static string RepositoryRoot()
    {
        for (var directory = new DirectoryInfo(AppContext.BaseDirectory); directory != null; directory = directory.Parent)
        {
            if (File.Exists(Path.Combine(directory.FullName, "valdetor.sln")))
            {
                return directory.FullName;
            }
        }
        throw new DirectoryNotFoundException("valdetor.sln was not found above the test's folder.");
    }
}
