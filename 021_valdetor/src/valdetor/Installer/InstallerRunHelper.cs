using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace valdetor.Installer
{
    /// <summary>
    /// Updates this installation through the dorroNix installer: the Studio downloads the installer
    /// first, and starts it once the user has been moved to the static update page.
    /// </summary>
    public static class InstallerRunHelper
    {
        public const string InstallerUrl = "https://installer-downloads.example/download/cyraNex/Enterprise/dorroNix.exe";

        /// <summary>
        /// Downloads the installer into a new temp folder and returns its path, or null when cancelled.
        /// </summary>
        public static async Task<string?> MS_DownloadUpdate(IProgress<string> progress, CancellationToken cancellationToken)
        {
            var downloadProgress = new Progress<int>(percent =>
            {
                progress?.Report($"Download progress: {percent}%");
            });

            var downloadExeFilepath = Path.Combine(TemporaryDirectoryHelper.GetWindowsTempNewDir(), "dorroNix.exe");
            return await DownloadHelper.DownloadFileAsync(InstallerUrl, downloadExeFilepath, downloadProgress, cancellationToken);
        }

        /// <summary>
        /// Starts the downloaded installer in update mode; a version name (as the versions list gives it)
        /// updates to that version instead of the latest.
        /// </summary>
        public static void MS_StartUpdate(string installerPath, string? versionName)
        {
            var arguments = "--update --force";
            if (!string.IsNullOrWhiteSpace(versionName))
            {
                arguments += $" --version \"{versionName}\"";
            }

            Process.Start(new ProcessStartInfo(installerPath)
            {
                Arguments = arguments,
                UseShellExecute = true
            });
        }
    }
}
