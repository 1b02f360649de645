using System.IO.Compression;

namespace valdetor.Tests.Desktop;

/// <summary>torvoVan (009), galviZa's installer, run with Mono under Xvfb.</summary>
public class TorvoVanTests
{
    /// <summary>With galviZa.zip and VersionInfo.txt beside it the wizard opens in offline mode and reads the version from there (no network).</summary>
    [Fact]
    public void SetupWizardOpensOfflineWithTheVersionBesideIt()
    {
        var exe = DesktopProgram.CopyBuild("009_torvoVan", "torvoVan.exe");
        var folder = Path.GetDirectoryName(exe)!;
        File.WriteAllText(Path.Combine(folder, "VersionInfo.txt"), "7.8.9\n");
        using (var zip = ZipFile.Open(Path.Combine(folder, "galviZa.zip"), ZipArchiveMode.Create))
            zip.CreateEntry("galviZa/readme.txt");

        var output = DesktopProgram.Run(exe, "", 10);

        Assert.Contains("Offline version: 7.8.9", output);
        Assert.Contains("\"cyraNex NormeMex\"", output);
        Assert.DoesNotContain("Unhandled Exception", output);
    }

    /// <summary>--info opens the diagnostic window, which finds no installation.</summary>
    [Fact]
    public void InfoOpensTheDiagnosticWindow()
    {
        var exe = DesktopProgram.CopyBuild("009_torvoVan", "torvoVan.exe");

        var output = DesktopProgram.Run(exe, "--info", 8);

        Assert.Contains("\"cyraNex Desktop - Installation Info\"", output);
        Assert.DoesNotContain("Unhandled Exception", output);
    }
}
