namespace welmeTro.Helpers;

/// <summary>
/// Where everything of one agent install lives, from its root folder: the agent, the relay Chrome starts
/// and its host manifest, the unpacked extension, and the setup's own folder. The same layout holds for an
/// extracted package, whose root is laid out as the install is.
/// </summary>
public sealed class AgentInstallLayout
{
    public AgentInstallLayout(string installRoot)
    {
        ArgumentException.ThrowIfNullOrEmpty(installRoot);
        InstallRoot = Path.GetFullPath(installRoot);
    }

    /// <summary>The per-user install folder the setup uses when no earlier install names another.</summary>
    public static AgentInstallLayout Default => new AgentInstallLayout(Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "valdetor", "TaskMiningAgent"));

    /// <summary>Where the agent saves recordings; outside the install, so update and uninstall keep them.</summary>
    public static string RecordingsFolder => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "valdetor Task Mining");

    public string InstallRoot { get; }

    public string AgentFolder => Path.Combine(InstallRoot, "agent");

    public string AgentExe => Path.Combine(AgentFolder, "valdetorTaskMiningAgent.exe");

    public string RelayFolder => Path.Combine(InstallRoot, "relay");

    public string RelayExe => Path.Combine(RelayFolder, "valdetorTaskMiningRelay.exe");

    /// <summary>The host manifest the package ships, with the relay's path left as a placeholder.</summary>
    public string ManifestTemplate => Path.Combine(RelayFolder, "com.valdetor.taskmining.template.json");

    /// <summary>The host manifest Chrome reads, written on install (the folder sync keeps it).</summary>
    public string HostManifest => Path.Combine(RelayFolder, "com.valdetor.taskmining.json");

    public string ExtensionFolder => Path.Combine(InstallRoot, "extension");

    public string ExtensionManifest => Path.Combine(ExtensionFolder, "manifest.json");

    /// <summary>The setup's folder in the install (the folder sync keeps it): its copy for uninstall, and the guide.</summary>
    public string SetupFolder => Path.Combine(InstallRoot, "Setup");

    public string SetupExe => Path.Combine(SetupFolder, "welmeTro.exe");

    public string ExtensionGuide => Path.Combine(SetupFolder, "ExtensionGuide.html");

    /// <summary>Whether <paramref name="path"/> is inside the install folder (case ignored, as Windows does).</summary>
    public bool Contains(string path)
    {
        ArgumentException.ThrowIfNullOrEmpty(path);
        var root = Path.TrimEndingDirectorySeparator(InstallRoot) + Path.DirectorySeparatorChar;
        return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
    }

    public override string ToString() => InstallRoot;
}
