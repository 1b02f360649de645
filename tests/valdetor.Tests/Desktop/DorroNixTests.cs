namespace valdetor.Tests.Desktop;

/// <summary>
/// dorroNix (058), the server installer, run with Mono under Xvfb. Its project does not build yet: its setup
/// wizard calls valdetor.Engine.Licensing.LicenseHelper (003), which builds only for net10 so far. When 003
/// and the LicenseSpring stand-in build in the netstandard2.0 library, 058 joins valdetor.sln and Blocked goes.
/// </summary>
public class DorroNixTests
{
    private const string Blocked = "058 does not build yet: LicenseHelper (003) is not in the netstandard2.0 library";

    /// <summary>--test-prerequisites prints its check; on this machine IIS is missing, so the check fails and says how to install it.</summary>
    [Fact(Skip = Blocked)]
    public void TestPrerequisitesPrintsTheCheck()
    {
        var exe = DesktopProgram.CopyBuild("058_dorroNix", "dorroNix.exe");

        var output = DesktopProgram.Run(exe, "--test-prerequisites", 15, stdin: "x");

        Assert.Contains("=== Prerequisites Check ===", output);
        Assert.Contains("[FAIL] IIS (Internet Information Services)", output);
        Assert.Contains("All Passed: False", output);
    }

    /// <summary>--info opens the diagnostic window (the IIS stand-in finds no IIS, and says so in the window).</summary>
    [Fact(Skip = Blocked)]
    public void InfoOpensTheDiagnosticWindow()
    {
        var exe = DesktopProgram.CopyBuild("058_dorroNix", "dorroNix.exe");

        var output = DesktopProgram.Run(exe, "--info", 10);

        Assert.Contains("\"cyraNex Enterprise - Installation Info\"", output);
        Assert.DoesNotContain("Unhandled Exception", output);
    }

    /// <summary>Without arguments the setup wizard opens (on this machine it stops at its requirements page).</summary>
    [Fact(Skip = Blocked)]
    public void SetupWizardOpens()
    {
        var exe = DesktopProgram.CopyBuild("058_dorroNix", "dorroNix.exe");

        var output = DesktopProgram.Run(exe, "", 10);

        Assert.Contains("\"cyraNex Enterprise Setup\"", output);
        Assert.DoesNotContain("Unhandled Exception", output);
    }
}
