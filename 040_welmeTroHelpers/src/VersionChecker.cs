using System.Net.Http;
using valdetor.Installer;
using valdetor.SuperLogging;

namespace welmeTro.Helpers;

/// <summary>
/// Finds the agent version to install and gets its package, either from the download site
/// or from an offline package beside the setup.
/// </summary>
public sealed class VersionChecker
{
    private const string DownloadBase = "https://downloads.example/download/cyraNex/TaskMiningAgent/Update";
    private const string PackageName = "valdetorTaskMiningAgent";

    private readonly OfflinePackage? _offline;
    private readonly string? _requestedVersion;

    public VersionChecker(OfflinePackage? offline, string? requestedVersion)
    {
        // An offline package and a requested version would name two different builds, so the pair
        // is refused.
        if (offline != null && requestedVersion != null)
            throw new InvalidOperationException(
                $"--version {requestedVersion} asks for a released build, but an offline package ({offline.ZipPath}) is beside the setup. Move the setup away from the offline package, or leave out --version.");
        _offline = offline;
        _requestedVersion = requestedVersion;
    }

    public bool IsOffline => _offline != null;

    /// <summary>Where the package comes from, for the install log.</summary>
    public string PackageSource => _offline?.ZipPath ?? PackageUrl;

    private string PackageUrl => _requestedVersion != null
        ? VersionedPackageUrl(_requestedVersion)
        : $"{DownloadBase}/valdetorTaskMiningAgent.zip";

    /// <summary>
    /// The package of one released build, by its version number.
    /// </summary>
    public static string VersionedPackageUrl(string version)
    {
        ArgumentException.ThrowIfNullOrEmpty(version);
        return $"{DownloadBase}/Versions/{PackageName}_{version}.zip";
    }

    /// <summary>
    /// Reads the build number on the first line of a version file.
    /// </summary>
    public static string ParseVersionInfo(string text, string source)
    {
        ArgumentNullException.ThrowIfNull(text);
        ArgumentException.ThrowIfNullOrEmpty(source);
        // Only the first line counts, and Trim also removes the carriage return of a Windows line
        // end.
        var line = text.Split('\n')[0].Trim();
        if (!Version.TryParse(line, out _))
            throw new FormatException(
                $"{source} holds '{line}', not a build number such as 2026.265.3.");
        return line;
    }

    /// <summary>
    /// Compares two versions as four-part numbers.
    /// </summary>
    public static bool IsNewer(string available, string installed)
    {
        ArgumentException.ThrowIfNullOrEmpty(available);
        ArgumentException.ThrowIfNullOrEmpty(installed);
        return VersionHelper.IsNewVersionAvailable(FourPart(available), FourPart(installed));
    }

    public static string FourPart(string version)
    {
        ArgumentException.ThrowIfNullOrEmpty(version);
        // Version.Parse throws on text that is not a version.
        var v = Version.Parse(version);
        // Missing parts are -1 in Version, so they become 0: "2026.265" gives "2026.265.0.0",
        // letting a two-part and a four-part number compare equal.
        return new Version(v.Major, v.Minor, Math.Max(v.Build, 0), Math.Max(v.Revision, 0)).ToString();
    }

    /// <summary>The published build, and why it could not be read when it cannot.</summary>
    public async Task<string> GetAvailableVersionAsync()
    {
        if (_offline != null)
            return ParseVersionInfo(await File.ReadAllTextAsync(_offline.VersionPath), _offline.VersionPath);
        if (_requestedVersion != null)
            return _requestedVersion;
        var url = $"{DownloadBase}/VersionInfo.txt";
        var version = ParseVersionInfo(await VersionHelper.GetAvailableVersion(url)
                                            ?? throw new InvalidOperationException(
                                                $"The version file {url} could not be read: either it is not published there, or this computer cannot reach the internet. Check the connection and try again; if it persists, the release is missing its version file."),
            url);
        Log.Information($"Online version available: {version}");
        return version;
    }

    public async Task DownloadPackageAsync(string savePath, IProgress<int>? progress, CancellationToken cancellationToken)
    {
        ArgumentException.ThrowIfNullOrEmpty(savePath);
        // An earlier file is removed first, since File.Copy does not overwrite and a partial
        // earlier download must not remain.
        if (File.Exists(savePath))
            File.Delete(savePath);
        if (_offline != null)
        {
            File.Copy(_offline.ZipPath, savePath);
            progress?.Report(100);
            return;
        }
        var url = PackageUrl;
        // Without this a missing build would surface as a generic download error.
        await ThrowIfMissingAsync(url, cancellationToken); // so a missing build is named as such
        await DownloadHelper.DownloadFileAsync(url, savePath, progress, cancellationToken);
        Log.Information($"Downloaded {url} to {savePath}");
    }

    /// <summary>The setup's download folder.</summary>
    public static string WorkFolder => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "valdetor", "welmeTro");

    /// <summary>
    /// One HEAD request, so that a package that is not published is reported by name;
    /// any other failure status throws as usual.
    /// </summary>
    private async Task ThrowIfMissingAsync(string url, CancellationToken cancellationToken)
    {
        using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        using var request = new HttpRequestMessage(HttpMethod.Head, url);
        using var response = await client.SendAsync(request, cancellationToken);
        // Only 404 gets the named message; other failure codes throw from EnsureSuccessStatusCode.
        if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
            throw new FileNotFoundException(_requestedVersion == null
                    ? $"The package {url} is not in the download folder."
                    : $"Build {_requestedVersion} is not among the released versions ({url}).",
                url);
        response.EnsureSuccessStatusCode();
    }

}
