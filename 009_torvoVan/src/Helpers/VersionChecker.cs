using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using valdetor.Installer;
using torvoVan.Forms;
using valdetor.SuperLogging;

namespace torvoVan.Helpers
{
    /// <summary>
    /// Helper class for checking software update versions.
    /// Uses valdetor.Installer library for shared functionality.
    /// </summary>
    public static class VersionChecker
    {
        private static string VersionInfoUrl => "https://downloads.example/download/Desktop/Update/VersionInfo.txt";
        private static string PackageZipUrl => "https://downloads.example/download/Desktop/Update/galviZa.zip";

        /// <summary>
        /// Get the available version for update (either from online or offline source)
        /// </summary>
        public static async Task<string?> GetAvailableVersionAsync()
        {
            if (Program.IsOfflineMode && Program.OfflineVersionPath != null)
            {
                return GetOfflineVersion();
            }

            return await GetOnlineVersionAsync();
        }

        /// <summary>
        /// Get version from offline source
        /// </summary>
        private static string? GetOfflineVersion()
        {
            try
            {
                if (Program.OfflineVersionPath != null && File.Exists(Program.OfflineVersionPath))
                {
                    var version = File.ReadAllText(Program.OfflineVersionPath).Trim();
                    Log.Information($"Offline version: {version}");
                    return version;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error reading offline version");
            }
            return null;
        }

        /// <summary>
        /// Fetch the latest version from the online source
        /// </summary>
        private static async Task<string?> GetOnlineVersionAsync()
        {
            try
            {
                using var client = new HttpClient();
                client.Timeout = TimeSpan.FromSeconds(10);

                var response = await client.GetAsync(VersionInfoUrl);
                if (!response.IsSuccessStatusCode)
                {
                    Log.Warning($"Failed to get version info: {response.StatusCode}");
                    return null;
                }

                var version = (await response.Content.ReadAsStringAsync()).Trim();
                Log.Information($"Online version available: {version}");
                return version;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error checking online version");
                return null;
            }
        }

        /// <summary>
        /// Check if a new version is available compared to installed version
        /// </summary>
        public static bool IsNewVersionAvailable(string? availableVersion, string? installedVersion)
        {
            return VersionHelper.IsNewVersionAvailable(availableVersion, installedVersion);
        }

        /// <summary>
        /// Download the version info file
        /// </summary>
        public static async Task DownloadVersionInfoAsync(string savePath)
        {
            using var client = new HttpClient();
            client.Timeout = TimeSpan.FromSeconds(30);

            var content = await client.GetStringAsync(VersionInfoUrl);
            await File.WriteAllTextAsync(savePath, content);
            Log.Information($"Downloaded version info to {savePath}");
        }

        /// <summary>
        /// Download the package zip file (supports both online and offline mode)
        /// </summary>
        public static async Task DownloadPackageAsync(string savePath, IProgress<int>? progress = null, CancellationToken cancellationToken = default)
        {
            // In offline mode, copy from local path
            if (Program.IsOfflineMode && Program.OfflineZipPath != null)
            {
                if (!File.Exists(Program.OfflineZipPath))
                {
                    throw new FileNotFoundException("Offline package not found", Program.OfflineZipPath);
                }

                if (Program.OfflineZipPath != savePath)
                {
                    File.Copy(Program.OfflineZipPath, savePath, overwrite: true);
                }

                progress?.Report(100);
                return;
            }

            // A cancelled download gives no file, so the install stops here as cancelled.
            if (await DownloadHelper.DownloadFileAsync(PackageZipUrl, savePath, progress, cancellationToken) == null)
                throw new OperationCanceledException(cancellationToken);
            Log.Information($"Downloaded package to {savePath}");
        }

        /// <summary>
        /// Get the path for downloading the package (in the user's local application data folder)
        /// </summary>
        public static string GetPackageDownloadPath()
        {
            var tempPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "valdetor",
                "torvoVan",
                "Downloads");

            Directory.CreateDirectory(tempPath);
            return Path.Combine(tempPath, "galviZa.zip");
        }

        /// <summary>
        /// Get the path for extracting the package
        /// </summary>
        public static string GetExtractionTempPath()
        {
            var tempPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "valdetor",
                "torvoVan",
                "Extract");

            if (Directory.Exists(tempPath))
            {
                try
                {
                    Directory.Delete(tempPath, true);
                }
                catch { }
            }

            Directory.CreateDirectory(tempPath);
            return tempPath;
        }
    }
}
