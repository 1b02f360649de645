using System.Diagnostics;

namespace valdetor.Tests.Desktop;

/// <summary>
/// Starts a built net48 desktop program with Mono under a fresh Xvfb display (xvfb-run), waits, lists the
/// open windows (xwininfo), ends it, and hands back what it printed. .ci/run installs mono, xvfb and x11-utils.
/// </summary>
internal static class DesktopProgram
{
    public static string RepoRoot
    {
        get
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "valdetor.sln")))
                dir = dir.Parent;
            return dir?.FullName ?? throw new DirectoryNotFoundException("valdetor.sln not found above the test folder");
        }
    }

    /// <summary>The build folder of a program (PART/bin/CONFIG/net48), copied to a new temporary folder.</summary>
    public static string CopyBuild(string part, string exe)
    {
        var built = Directory.GetFiles(Path.Combine(RepoRoot, part, "bin"), exe, SearchOption.AllDirectories)
            .Where(f => Path.GetFileName(Path.GetDirectoryName(f)) == "net48")
            .OrderByDescending(File.GetLastWriteTimeUtc).FirstOrDefault()
            ?? throw new FileNotFoundException($"{part} is not built (dotnet build valdetor.sln)", exe);
        var target = Directory.CreateTempSubdirectory("desktop-").FullName;
        foreach (var file in Directory.GetFiles(Path.GetDirectoryName(built)!))
            File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
        return Path.Combine(target, exe);
    }

    /// <summary>Runs exe with args for the given seconds; returns its output followed by the window tree.</summary>
    public static string Run(string exePath, string args, int seconds, string? stdin = null)
    {
        var home = Path.Combine(Path.GetDirectoryName(exePath)!, "home");
        Directory.CreateDirectory(home);
        var script = $"mono \"{exePath}\" {args} & pid=$!; sleep {seconds}; echo '--- windows'; xwininfo -root -tree; kill $pid 2>/dev/null; wait $pid 2>/dev/null; true";
        var info = new ProcessStartInfo("xvfb-run")
        {
            ArgumentList = { "-a", "sh", "-c", script },
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            RedirectStandardInput = true,
            UseShellExecute = false,
            WorkingDirectory = Path.GetDirectoryName(exePath)!,
        };
        // A home of its own, so the Mono registry (the machine's too, in home/registry) and the program's per-user folders start empty.
        info.Environment["HOME"] = home;
        info.Environment["MONO_REGISTRY_PATH"] = Path.Combine(home, "registry");
        using var process = Process.Start(info)!;
        if (stdin != null) process.StandardInput.Write(stdin);
        process.StandardInput.Close();
        var stderr = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return output + stderr.Result;
    }
}
