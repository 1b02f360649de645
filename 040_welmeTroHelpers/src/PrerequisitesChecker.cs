using Microsoft.Win32;
using valdetor.SuperLogging;

namespace welmeTro.Helpers;

/// <summary>The outcome of one prerequisite check: whether it is met, and what to tell the user when it is not.</summary>
public sealed record PrerequisiteResult(string Name, bool IsMet, string Fix, string DownloadUrl);

/// <summary>
/// Checks the things the Task Mining Agent needs on the machine before it will record anything. The agent records the
/// browser through Google Chrome, so a machine without Chrome gets a clear pointer to download it from Google rather
/// than an install that fails later.
/// </summary>
public static class PrerequisitesChecker
{
    /// <summary>Where to get Google Chrome, shown when it is missing.</summary>
    public const string ChromeDownloadUrl = "https://www.google.com/chrome/";

    /// <summary>Where Windows records an application's path, so an exe can be found from its name.</summary>
    private const string ChromeAppPath = @"Software\Microsoft\Windows\CurrentVersion\App Paths\chrome.exe";

    /// <summary>Whether Google Chrome is installed, checked the way Windows itself finds an app.</summary>
    public static PrerequisiteResult CheckChrome()
    {
        // Per-user hive first, then machine-wide; the first path that names an existing file wins,
        // so a stale registry entry is skipped.
        var path = new[] { Registry.CurrentUser, Registry.LocalMachine }
            .Select(ChromePathIn)
            .FirstOrDefault(path => path is not null && File.Exists(path));

        Log.Information("Chrome check: " + (path ?? "not found"));
        // Fix and DownloadUrl are filled in even when Chrome is found; callers read them only when
        // IsMet is false.
        return new PrerequisiteResult(
            Name: "Google Chrome",
            IsMet: path is not null,
            Fix: "Google Chrome is not installed for this user. The Task Mining Agent records the browser through " +
                 "Chrome. Install Google Chrome from " + ChromeDownloadUrl + ", then click Recheck (or run the " +
                 "setup again).",
            DownloadUrl: ChromeDownloadUrl);
    }

    private static string? ChromePathIn(RegistryKey hive)
    {
        using var app = hive.OpenSubKey(ChromeAppPath);
        // The empty name reads the key's default value, which holds the exe path; a missing key or
        // non-string value gives null.
        return app?.GetValue("") as string;
    }
}
