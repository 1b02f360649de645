using valdetor.SuperLogging;

namespace welmeTro.Helpers;

/// <summary>What to install: the target layout, the user's choices, where the package comes from, and whether this is an update.</summary>
public sealed record InstallRequest(AgentInstallLayout Layout, InstallChoices Choices, VersionChecker Source, bool IsUpdate);

/// <summary>The result of an install: the installed version, the extension id, and notes for the user.</summary>
public sealed record InstallOutcome(string Version, string ExtensionId, IReadOnlyList<string> Notes);

/// <summary>
/// Everything an install or an update does, so a page can be thin: confirm the prerequisites, stop a running agent,
/// copy the files, register the native-messaging host and the Programs and Features entry, drop a Start-menu shortcut,
/// start the agent again. The same code path runs for a fresh install and an update; only the wording differs.
/// </summary>
public static class InstallHelper
{
    /// <summary>Installs or updates the agent, reporting status text and percent progress.</summary>
    public static async Task<InstallOutcome> InstallAsync(InstallRequest request, IProgress<string>? status, IProgress<int>? percent, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(request);

        var layout = request.Layout;
        var notes = new List<string>();
        Log.Information($"{(request.IsUpdate ? "Update" : "Install")} into {layout.InstallRoot} from {request.Source.PackageSource}, {request.Choices}");

        status?.Report("Checking for Google Chrome...");
        var chrome = PrerequisitesChecker.CheckChrome();
        if (!chrome.IsMet)
        {
            throw new InvalidOperationException(chrome.Fix);
        }

        status?.Report("Downloading the valdetor Task Mining Agent...");
        Directory.CreateDirectory(VersionChecker.WorkFolder);
        var zipPath = Path.Combine(VersionChecker.WorkFolder, "valdetorTaskMiningAgent.zip");
        // Download fills 0 to 60 percent: a download at 50 percent reports 30.
        var downloadProgress = new Progress<int>(p => percent?.Report(p * 60 / 100));
        await request.Source.DownloadPackageAsync(zipPath, downloadProgress, cancellationToken);

        status?.Report("Checking the package...");
        var package = AgentPackage.Extract(zipPath, Path.Combine(VersionChecker.WorkFolder, "Extract"));
        percent?.Report(65);

        // The agent is stopped before the files change, because a running exe locks its own files
        // and copies over it would fail.
        if (await AgentProcesses.StopRunningAgentAsync(package.Layout.AgentExe, status))
        {
            notes.Add("The running agent was closed first; a recording that was running was stopped and saved with its report.");
        }

        var devRecord = DevInstall.ReadRecord(DevInstall.DefaultRoot);
        if (devRecord is not null)
        {
            notes.Add(DevInstall.Remove(devRecord, DevInstall.DefaultRoot, status));
        }
        percent?.Report(70);

        // Anything still holding files under the install root is let go here, after the agent
        // stops and before the sync copies.
        AgentProcesses.ReleaseFolder(layout.InstallRoot, status);

        status?.Report("Installing files...");
        var plan = InstallFolderSync.Plan(package.Root, layout.InstallRoot);
        InstallFolderSync.Apply(plan, package.Root, layout.InstallRoot, status);
        percent?.Report(85);

        status?.Report("Registering the relay for Chrome...");
        // The manifest is written after the sync, because the sync never touches it and it must
        // point at the relay just installed.
        HostManifest.Write(layout.ManifestTemplate, layout.HostManifest, layout.RelayExe);
        ChromeRegistration.Register(layout.HostManifest);

        status?.Report("Adding the Start menu entry...");
        ShortcutHelper.CreateStartMenuShortcut(layout);

        var startupNote = SignInStartup.Apply(layout.AgentExe, request.Choices.StartAtSignIn, request.Choices.RecordAtSignIn);
        if (startupNote is not null)
        {
            notes.Add(startupNote);
        }

        status?.Report("Registering the installation...");
        // The version is read from the installed exe, so it must run after the sync; a missing
        // version stops the install before anything is registered.
        var version = InstallationDetector.ReadFileVersion(layout.AgentExe)
                      ?? throw new InvalidDataException("The installed agent " + layout.AgentExe + " has no file version; the package was not built by the pipeline.");
        // Setup is copied before the uninstall entry is written, since that entry expects the
        // setup copy inside the install.
        CopySetupIntoInstall(layout);
        RegistryHelper.SaveInstallInfo(new InstallRecord(layout.InstallRoot, version, request.Choices.StartAtSignIn, request.Choices.RecordAtSignIn));
        RegistryHelper.RegisterInProgramsAndFeatures(layout, version);
        percent?.Report(95);

        ExtensionGuide.Write(layout, package.ExtensionId, version);
        // The extension guide opens only on a fresh install; an update writes it quietly.
        if (!request.IsUpdate)
        {
            ExtensionGuide.Open(layout);
        }

        status?.Report("Starting the agent...");
        AgentProcesses.StartAgent(layout);

        // Temporary files go only after the agent has started; any earlier exception leaves the
        // zip and extracted folder behind.
        File.Delete(zipPath);
        Directory.Delete(package.Root, recursive: true);
        percent?.Report(100);
        status?.Report(request.IsUpdate ? "Update complete." : "Installation complete.");
        Log.Information($"{(request.IsUpdate ? "Update" : "Install")} complete: version {version}, notes: {string.Join(" | ", notes)}");

        return new InstallOutcome(version, package.ExtensionId, notes);
    }

    /// <summary>Copies this setup into the install folder so it can remove the install without the original file.</summary>
    private static void CopySetupIntoInstall(AgentInstallLayout layout)
    {
        var running = Environment.ProcessPath
                      ?? throw new InvalidOperationException("The setup cannot tell its own path, so it cannot copy itself for uninstall.");
        Directory.CreateDirectory(layout.SetupFolder);

        // Comparison ignores case, since Windows paths do; copying a file onto itself would fail.
        if (string.Equals(Path.GetFullPath(running), layout.SetupExe, StringComparison.OrdinalIgnoreCase))
        {
            return; // running from the install folder itself, so there is nothing to copy
        }

        File.Copy(running, layout.SetupExe, overwrite: true);
        Log.Information("Copied the setup to " + layout.SetupExe);
    }
}
