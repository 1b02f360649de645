namespace valdetor.Tests.Desktop;

/// <summary>dorroNix (058), the server installer, run with Mono under Xvfb.</summary>
public class DorroNixTests
{
    /// <summary>--test-prerequisites prints its check; on this machine IIS is missing, so the check fails and says how to install it.</summary>
    [Fact]
    public void TestPrerequisitesPrintsTheCheck()
    {
        var exe = DesktopProgram.CopyBuild("058_dorroNix", "dorroNix.exe");

        var output = DesktopProgram.Run(exe, "--test-prerequisites", 15, stdin: "x");

        Assert.Contains("=== Prerequisites Check ===", output);
        Assert.Contains("[FAIL] IIS (Internet Information Services)", output);
        Assert.Contains("All Passed: False", output);
    }

    /// <summary>The base .NET 8 runtime alone, without the ASP.NET Core shared framework, fails the .NET check.</summary>
    [Fact]
    public void TheBaseRuntimeAloneFailsTheDotNetCheck()
    {
        var exe = DesktopProgram.CopyBuild("058_dorroNix", "dorroNix.exe");
        var key = Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(exe)!, "home", "registry", "LocalMachine",
            "software", "dotnet", "setup", "installedversions", "x64", "sharedfx", "microsoft.netcore.app")).FullName;
        File.WriteAllText(Path.Combine(key, "values.xml"), "<values><value name=\"8.0.11\" type=\"int\">1</value></values>");

        Assert.Contains("[FAIL] .NET 8.0 Runtime", DesktopProgram.Run(exe, "--test-prerequisites", 15, stdin: "x"));
    }

    /// <summary>--info opens the diagnostic window (the IIS stand-in finds no IIS, and says so in the window).</summary>
    [Fact]
    public void InfoOpensTheDiagnosticWindow()
    {
        var exe = DesktopProgram.CopyBuild("058_dorroNix", "dorroNix.exe");

        var output = DesktopProgram.Run(exe, "--info", 10);

        Assert.Contains("\"cyraNex Enterprise - Installation Info\"", output);
        Assert.DoesNotContain("Unhandled Exception", output);
    }

    /// <summary>Without arguments the setup wizard opens (on this machine it stops at its requirements page).</summary>
    [Fact]
    public void SetupWizardOpens()
    {
        var exe = DesktopProgram.CopyBuild("058_dorroNix", "dorroNix.exe");

        var output = DesktopProgram.Run(exe, "", 10);

        Assert.Contains("\"cyraNex Enterprise Setup\"", output);
        Assert.DoesNotContain("Unhandled Exception", output);
    }
}
