using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using valdetor.SecretsVault;
using valdetor.Tests.Database;

namespace valdetor.Tests.Programs;

/// <summary>
/// One console program (galreRex, jalleTia, solvoVex) started as its user starts it: its built
/// output (hard-linked into a folder of its own, where its appsettings.json names the vault), with
/// the vault "Enterprise" saved (under XDG_DATA_HOME) to point at a SQLite database made from the
/// shipped schema, whose secret vault holds the program's secrets.
/// </summary>
public sealed class ProgramRun : IDisposable
{
    private readonly string folder = Path.Combine(Path.GetTempPath(), $"valdetor-program-{Guid.NewGuid():N}");
    private readonly string program;

    private readonly List<Process> started = new();

    private string application => Path.Combine(folder, "app");

    public ProgramRun(string part, string program, string vaultName = "Enterprise")
    {
        // The programs read appsettings.json beside their own assembly (AppContext.BaseDirectory).
        var output = Path.Combine(RepositoryRoot(), part, "bin", Configuration(), "net10.0");
        Directory.CreateDirectory(folder);
        using (var copy = Process.Start("cp", new[] { "-al", output, application }))
        {
            copy.WaitForExit();
            Assert.Equal(0, copy.ExitCode);
        }
        File.Delete(Path.Combine(application, "appsettings.json"));
        File.WriteAllText(Path.Combine(application, "appsettings.json"), $"{{ \"ValdetorVaultName\": \"{vaultName}\" }}");
        this.program = Path.Combine(application, program + ".dll");

        var vaults = Path.Combine(folder, "data", "valdetor", "vaults");
        Directory.CreateDirectory(vaults);
        File.WriteAllText(Path.Combine(vaults, "Enterprise.json"),
            $"{{ \"DatabaseProvider\": \"Sqlite\", \"SqliteConnectionString\": \"{Database.ConnectionString.Replace("\\", "\\\\")}\" }}");

        Secrets = new SqliteSecretsHelper(Database.ConnectionString);
        Secrets.LoadAll();
        Secrets.AddOrUpdateSecret("StorageLocationType", "FileStorage");
        Secrets.AddOrUpdateSecret("LocalStorageDirectory", Path.Combine(folder, "storage"));
        Secrets.AddOrUpdateSecret("CyraNexBaseUrl", "http://127.0.0.1:4330/");
        Secrets.AddOrUpdateSecret("CyraNexApiUrl", "http://127.0.0.1:4330/api");
        Secrets.AddOrUpdateSecret("ApiBaseUrl", "http://127.0.0.1:4330/");
    }

    public SqliteTestDatabase Database { get; } = new();

    public SqliteSecretsHelper Secrets { get; }

    public StringBuilder Output { get; } = new();

    /// <summary>Starts the program with these arguments; one still running at dispose is killed.</summary>
    public Process Start(params string[] arguments)
    {
        var start = new ProcessStartInfo("dotnet") { WorkingDirectory = application, RedirectStandardOutput = true, RedirectStandardError = true };
        start.ArgumentList.Add(program);
        foreach (var argument in arguments)
        {
            start.ArgumentList.Add(argument);
        }
        start.Environment["XDG_DATA_HOME"] = Path.Combine(folder, "data");

        var process = Process.Start(start)!;
        started.Add(process);
        process.OutputDataReceived += (_, e) => { lock (Output) { Output.AppendLine(e.Data); } };
        process.ErrorDataReceived += (_, e) => { lock (Output) { Output.AppendLine(e.Data); } };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        return process;
    }

    /// <summary>Runs the program to its end and gives what it wrote.</summary>
    public string Run(params string[] arguments)
    {
        var process = Start(arguments);
        if (!process.WaitForExit(TimeSpan.FromMinutes(2)))
        {
            process.Kill(entireProcessTree: true);
            Assert.Fail("the program did not end: " + Text());
        }
        process.WaitForExit();
        return Text();
    }

    /// <summary>Waits until the program has written the text, at most the given time.</summary>
    public bool WaitFor(string text, TimeSpan timeout)
    {
        var watch = Stopwatch.StartNew();
        while (watch.Elapsed < timeout)
        {
            if (Text().Contains(text))
            {
                return true;
            }
            Thread.Sleep(200);
        }
        return false;
    }

    public string Text()
    {
        lock (Output)
        {
            return Output.ToString();
        }
    }

    /// <summary>What Ctrl+C sends to a program in the foreground.</summary>
    public static void Interrupt(Process process) => Assert.Equal(0, kill(process.Id, 2));

    [DllImport("libc", SetLastError = true)]
    private static extern int kill(int pid, int signal);

    private static string Configuration() => new DirectoryInfo(AppContext.BaseDirectory).Parent!.Name;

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

    public void Dispose()
    {
        foreach (var process in started)
        {
            if (!process.HasExited)
            {
                process.Kill(entireProcessTree: true);
                process.WaitForExit();
            }
            process.Dispose();
        }
        Database.Dispose();
        Directory.Delete(folder, recursive: true);
    }
}
