using System.IO.Compression;
using valdetor.SuperLogging;

namespace welmeTro.Helpers;

/// <summary>
/// A downloaded agent package, extracted and checked: laid out as an install (<see cref="Layout"/>), holding the
/// agent, the relay, its host manifest template and the extension, and the extension's id allowed by the relay.
/// </summary>
public sealed class AgentPackage
{
    private AgentPackage(string root, string extensionId)
    {
        Root = root;
        Layout = new AgentInstallLayout(root);
        ExtensionId = extensionId;
    }

    /// <summary>The extracted release.</summary>
    public string Root { get; }

    public AgentInstallLayout Layout { get; }

    public string ExtensionId { get; }

    /// <summary>Extracts <paramref name="zipPath"/> into a fresh <paramref name="folder"/> and checks what it holds.</summary>
    /// <exception cref="InvalidDataException">A part is missing, or the extension and the relay do not belong together.</exception>
    public static AgentPackage Extract(string zipPath, string folder)
    {
        ArgumentException.ThrowIfNullOrEmpty(zipPath);
        ArgumentException.ThrowIfNullOrEmpty(folder);

        // A folder left by an earlier run would mix old files into this release.
        if (Directory.Exists(folder))
            Directory.Delete(folder, recursive: true);
        ZipFile.ExtractToDirectory(zipPath, folder);

        var layout = new AgentInstallLayout(folder);
        foreach (var (part, path) in new[]
                 {
                     ("the agent", layout.AgentExe),
                     ("the relay", layout.RelayExe),
                     ("the relay's host manifest template", layout.ManifestTemplate),
                     ("the extension's manifest.json", layout.ExtensionManifest),
                 })
        {
            if (!File.Exists(path))
                throw new InvalidDataException(
                    $"The package {zipPath} holds no {Path.GetRelativePath(layout.InstallRoot, path)} ({part}); the package is broken. Download the setup again.");
        }

        var id = ExtensionIdentity.CheckRelayAllowsExtension(File.ReadAllText(layout.ExtensionManifest), File.ReadAllText(layout.ManifestTemplate));
        Log.Information($"Package {zipPath} extracted to {layout.InstallRoot}, extension id {id}");
        return new AgentPackage(layout.InstallRoot, id);
    }
}
