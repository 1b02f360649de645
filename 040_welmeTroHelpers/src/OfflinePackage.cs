namespace welmeTro.Helpers;

/// <summary>
/// The package the setup can install without a download: the agent package and its <c>VersionInfo.txt</c>, side by
/// side in one folder.
/// </summary>
/// <param name="ZipPath">The agent package.</param>
/// <param name="VersionPath">Its <c>VersionInfo.txt</c>.</param>
public sealed record OfflinePackage(string ZipPath, string VersionPath)
{
    /// <summary>
    /// The offline package in a folder, or null when that folder has none. Both files must be there: a package without
    /// its <c>VersionInfo.txt</c> cannot be registered as an install, and a stray zip of another product should not be
    /// mistaken for one.
    /// </summary>
    /// <param name="folder">The folder the setup is running from.</param>
    public static OfflinePackage? Find(string folder)
    {
        ArgumentException.ThrowIfNullOrEmpty(folder);

        // Same file name the download path uses, so an offline zip and a downloaded one share a
        // name.
        var zip = Path.Combine(folder, "valdetorTaskMiningAgent.zip");
        var version = Path.Combine(folder, "VersionInfo.txt");
        // Null unless both files exist; the names are fixed, so a renamed zip is not found.
        return File.Exists(zip) && File.Exists(version)
            ? new OfflinePackage(zip, version)
            : null;
    }
}
