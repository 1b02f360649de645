using System.IO.Compression;

namespace valdetor.Tests.Desktop;

/// <summary>welmeTro (040), the Task Mining Agent's setup, run with Mono under Xvfb, from an offline package beside it.</summary>
public class WelmeTroTests
{
    private static string CopyWithOfflinePackage(params string[] entries)
    {
        var exe = DesktopProgram.CopyBuild("040_welmeTroHelpers", "welmeTro.exe");
        var folder = Path.GetDirectoryName(exe)!;
        File.WriteAllText(Path.Combine(folder, "VersionInfo.txt"), "2026.265.3\r\n");
        using var zip = ZipFile.Open(Path.Combine(folder, "valdetorTaskMiningAgent.zip"), ZipArchiveMode.Create);
        foreach (var entry in entries)
            zip.CreateEntry(entry);
        return exe;
    }

    /// <summary>The wizard opens offline with the version of VersionInfo.txt, and asks for Chrome, which this machine lacks.</summary>
    [Fact]
    public void SetupWizardOpensOfflineAndAsksForChrome()
    {
        var exe = CopyWithOfflinePackage("agent/readme.txt");

        var output = DesktopProgram.Run(exe, "", 10);

        Assert.Contains("\"Installing from the local package (version 2026.265.3)\"", output);
        Assert.Contains("\"Google Chrome is needed\"", output);
        Assert.DoesNotContain("Unhandled Exception", output);
    }

    /// <summary>--update installs at once; with Chrome found (in Mono's registry), a package without the agent is refused at its check.</summary>
    [Fact]
    public void UpdateRefusesAPackageWithoutTheAgent()
    {
        var exe = CopyWithOfflinePackage("relay/readme.txt");
        var folder = Path.GetDirectoryName(exe)!;
        var chrome = Path.Combine(folder, "chrome.exe");
        File.WriteAllText(chrome, "");
        var key = Path.Combine(folder, "home", ".mono", "registry", "CurrentUser", "software", "microsoft", "windows", "currentversion", "app paths", "chrome.exe");
        Directory.CreateDirectory(key);
        File.WriteAllText(Path.Combine(key, "values.xml"), $"<values>\n<value name=\"\" type=\"string\">{chrome}</value>\n</values>\n");

        var output = DesktopProgram.Run(exe, "--update", 10);

        Assert.Contains("Chrome check: " + chrome, output);
        Assert.Contains("holds no agent/valdetorTaskMiningAgent.exe (the agent); the package is broken", output);
        Assert.Contains("\"Installing...\"", output);
    }

    /// <summary>--info opens the diagnostic window.</summary>
    [Fact]
    public void InfoOpensTheDiagnosticWindow()
    {
        var exe = CopyWithOfflinePackage("agent/readme.txt");

        var output = DesktopProgram.Run(exe, "--info", 8);

        Assert.Contains("\"valdetor Task Mining Agent - Installation Info\"", output);
        Assert.DoesNotContain("Unhandled Exception", output);
    }
}
