using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using valdetor.Studio.Types;

namespace valdetor.Installer
{
    /// <summary>
    /// Downloads files over HTTP with progress, and keeps the latest cyraNex package in a shared
    /// download folder (cyraNex.zip with its VersionInfo.txt) so that a version is fetched once.
    /// </summary>
    public static class DownloadHelper
    {
        public const string LatestCyraNexUrl = "https://downloads.example/download/cyraNex/Enterprise/Update/cyraNex.zip";

        /// <summary>The shared download folder of the latest cyraNex package.</summary>
        public static string SharedDownloadDirectory =>
            Path.Combine(TemporaryDirectoryHelper.GetValdetorWindowsTempDir(), "LatestCyraNex");

        /// <summary>
        /// Downloads <paramref name="url"/> to <paramref name="destinationPath"/>, reporting the percent
        /// done when the server gives the length. Returns the path, or null when cancelled (the partial
        /// file is removed then).
        /// </summary>
        public static async Task<string?> DownloadFileAsync(string url, string destinationPath, IProgress<int>? progress = null, CancellationToken cancellationToken = default)
        {
            OfflineEgressPolicy.ThrowIfBlocked(url, "file download");

            var directory = Path.GetDirectoryName(destinationPath);
            if (!string.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);

            try
            {
                using (var client = new HttpClient())
                using (var response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancellationToken))
                {
                    response.EnsureSuccessStatusCode();
                    var total = response.Content.Headers.ContentLength;

                    using (var source = await response.Content.ReadAsStreamAsync())
                    using (var target = new FileStream(destinationPath, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        var buffer = new byte[81920];
                        long done = 0;
                        var lastPercent = -1;
                        int read;
                        while ((read = await source.ReadAsync(buffer, 0, buffer.Length, cancellationToken)) > 0)
                        {
                            await target.WriteAsync(buffer, 0, read, cancellationToken);
                            done += read;
                            if (total > 0)
                            {
                                var percent = (int)(done * 100 / total.Value);
                                if (percent != lastPercent)
                                {
                                    lastPercent = percent;
                                    progress?.Report(percent);
                                }
                            }
                        }
                    }
                }

                progress?.Report(100);
                return destinationPath;
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
                if (File.Exists(destinationPath))
                    File.Delete(destinationPath);
                return null;
            }
        }

        /// <summary>
        /// True when the shared download folder already holds the package of <paramref name="version"/>.
        /// </summary>
        public static bool IsNewCyraNexDownloadAvailable(string version)
        {
            var zip = Path.Combine(SharedDownloadDirectory, "cyraNex.zip");
            var versionFile = Path.Combine(SharedDownloadDirectory, "VersionInfo.txt");
            return File.Exists(zip) && File.Exists(versionFile)
                && string.Equals(File.ReadAllText(versionFile).Trim(), version?.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns the package of <paramref name="version"/> from the shared download folder, downloading
        /// it first when the folder holds another version or none.
        /// </summary>
        public static async Task<string?> DownloadLatestCyraNexVersionAsync(string version, IProgress<string>? status, IProgress<int>? progress, CancellationToken cancellationToken = default)
        {
            var zip = Path.Combine(SharedDownloadDirectory, "cyraNex.zip");
            var versionFile = Path.Combine(SharedDownloadDirectory, "VersionInfo.txt");

            if (IsNewCyraNexDownloadAvailable(version))
            {
                status?.Report($"Version {version} is already downloaded.");
                return zip;
            }

            status?.Report($"Downloading version {version}...");
            if (File.Exists(versionFile))
                File.Delete(versionFile);

            var result = await DownloadFileAsync(LatestCyraNexUrl, zip, progress, cancellationToken);
            if (result == null)
            {
                status?.Report("Download cancelled.");
                return null;
            }

            // The version file is written last, so an interrupted download is never taken as cached.
            File.WriteAllText(versionFile, version);
            status?.Report("Download complete.");
            return zip;
        }
    }
}
