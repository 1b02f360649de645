/*
 * Updates an installed cyraNex IIS site and its companion solvoVex Windows service from a zip
 * package. The package is either downloaded (the latest or a named version) or taken from an
 * offline package placed beside the updater. UpdateAsync finds both install directories, settles
 * on a package path, compares versions unless forced, takes the site offline, shuts down helper
 * executables and then hands off to PerformSiteUpdate. PerformSiteUpdate unzips into a fresh temp
 * directory, stops the service, syncs the website, daltaRex and service folders with up to three
 * attempts, then restarts the service and removes the temp directory. Status text goes to the
 * optional reporter and, through WriteUpdateMessage, to the site's offline message.
 */
using valdetor.Installer;
using valdetor.Studio.Types;
using valdetor.SuperLogging;
using System.IO;
using System.Security.Principal;

namespace dorroNix.cyraNex
{
    /// <summary>
    /// Handles the update process for cyraNex when a newer version is available
    /// </summary>
    public class UpdateCyraNex
    {
        /// <summary>
        /// IIS application name used to find the site's physical path, the app offline file and the
        /// offline message; every maintenance call must pass this same value so they all refer to
        /// one site.
        /// </summary>
        private const string _websiteAppName = "cyraNex";

        /// <summary>
        /// Never throws: returns (true, null) after a completed update, (true, message) when the
        /// installed version is already current, and (false, message) for every failure, including
        /// caught exceptions. A null versionName selects the latest-version path with online check,
        /// offline fallback and version comparison; a non-null name skips all of that, and
        /// forceUpgrade then has no effect.
        /// </summary>
        public async Task<(bool success, string? errorMessage)> UpdateAsync(bool forceUpgrade, string? versionName, IProgress<string>? progress = null, CancellationToken cancellationToken = default)
        {
            try
            {
                // Cancellation is checked only once here; after this the token is observed only by
                // the download helpers it is passed to.
                cancellationToken.ThrowIfCancellationRequested();

                // Get IIS directory
                var iisDirectory = GetIISDirectory(progress);
                // Both directories are resolved before anything is downloaded, so a missing
                // install fails fast without network traffic or taking the site offline.
                if (iisDirectory == null)
                {
                    return ReportAndReturn("Unable to find the IIS directory for cyraNex. Make sure you are running with administrator privileges and cyraNex has been installed.", progress);
                }
                progress?.Report($"IIS directory: {iisDirectory}");

                // Get service directory
                var serviceDirectory = GetServiceDirectory(progress);
                if (serviceDirectory == null)
                {
                    return ReportAndReturn("Unable to find the cyraNex service directory. Make sure you are running with administrator privileges and cyraNex has been installed.", progress);
                }
                progress?.Report($"Service directory: {serviceDirectory}");

                // Each percentage goes to DownloadProgress, which only logs and updates the
                // offline message, and is forwarded here to the caller's reporter, so the reporter
                // sees it exactly once.
                var downloadProgress = new Progress<int>(p =>
                {
                    DownloadProgress(p);
                    progress?.Report($"Progress: {p}%");
                });

                // Stays null until a branch below sets it; in offline mode it points at the zip
                // beside the updater, and no download happens.
                string? downloadZipFilepath = null;

                if (versionName == null)
                {
                    // Get latest version info
                    string? latestOnlineVersion = null;
                    bool useOfflineMode = false;

                    // A thrown exception and a null result are handled the same way:
                    // latestOnlineVersion stays null and the offline fallback below is tried.
                    try
                    {
                        latestOnlineVersion = await CheckForOnlineVersionAsync();
                    }
                    catch (Exception ex)
                    {
                        Log.Information("Online version check failed: " + ex.Message + ". Will check for offline package.");
                        progress?.Report("Online version check failed. Checking for offline package...");
                    }

                    // If online version check failed, try offline package
                    if (latestOnlineVersion == null)
                    {
                        // The offline package is only considered when no online version was
                        // obtained, so an offline package is ignored whenever the online check
                        // succeeds.
                        var (packagePath, packageVersion) = TryGetOfflinePackage(progress);
                        if (packagePath != null && packageVersion != null)
                        {
                            useOfflineMode = true;
                            latestOnlineVersion = packageVersion;
                            downloadZipFilepath = packagePath;
                            WriteUpdateMessage($"[OFFLINE MODE] Using offline package version: {packageVersion}", progress);
                        }
                        else
                        {
                            var errorMessage = "Unable to find the latest version of cyraNex online, and no offline package is available. To use offline mode, place cyraNex.zip and VersionInfo.txt in the updater directory.";
                            WriteUpdateMessage(errorMessage, progress);
                            return (false, errorMessage);
                        }
                    }
                    else
                    {
                        WriteUpdateMessage($"Latest version of cyraNex is {latestOnlineVersion}", progress);
                    }

                    // Get local version
                    var availableVersion = latestOnlineVersion;
                    // GetLocalVersion returns "0.0.0" when the helper DLL is absent, so a site
                    // without it still proceeds to the comparison; null only arises when the file
                    // exists but its version cannot be read.
                    var localVersion = GetLocalVersion(iisDirectory, progress);
                    if (localVersion != null)
                    {
                        WriteUpdateMessage($"Installed version of cyraNex is {localVersion}", progress);

                        // Check if update should be performed
                        if (!forceUpgrade)
                        {
                            // Without forceUpgrade, a result of false ends the run successfully
                            // before the site is touched; with forceUpgrade the comparison is
                            // skipped and the same version can be reinstalled.
                            var updateAvailable = VersionHelper.IsNewVersionAvailable(latestOnlineVersion, localVersion);
                            if (!updateAvailable)
                            {
                                var message = $"The installed version is already up to date";
                                progress?.Report(message);
                                return (true, message);
                            }
                        }
                    }
                    else
                    {
                        // Returning here aborts before the site is taken offline, so the running
                        // site is left as it was.
                        return ReportAndReturn("Unable to find the installed version of cyraNex, so we can't run update.", progress);
                    }

                    // Download if not in offline mode
                    if (!useOfflineMode)
                    {
                        WriteUpdateMessage($"Downloading cyraNex version: {availableVersion}", progress);
                        // The expected version is passed along so DownloadLatestVersionAsync can
                        // reuse a cached download whose VersionInfo.txt matches it.
                        downloadZipFilepath = await DownloadLatestVersionAsync(latestOnlineVersion, progress, downloadProgress, cancellationToken);
                        
                        if (downloadZipFilepath == null)
                        {
                            return ReportAndReturn("Unable to download the latest version of cyraNex.", progress);
                        }
                    }
                }
                else
                {
                    // Specific version requested
                    WriteUpdateMessage($"Downloading version: {versionName}", progress);
                    // A named version is always downloaded fresh and is installed without
                    // comparing it to the installed version, so downgrades are possible.
                    downloadZipFilepath = await DownloadSpecificVersionAsync(versionName, progress, downloadProgress, cancellationToken);
                    if (downloadZipFilepath == null)
                    {
                        return ReportAndReturn("Unable to download the specified version of cyraNex.", progress);
                    }
                }

                await Task.Delay(1000);

                // Take site offline
                if (await SiteMaintenanceHelper.TakeSiteOfflineAsync(_websiteAppName, progress) == null)
                {
                    return ReportAndReturn("Unable to take the site offline for update.", progress);
                }
                progress?.Report("Site taken offline. Checking for updates...");

                // Shut down running helper programs
                WindowsAppHelper.ShutDownExeIfStarted("daltaRex.exe");
                WindowsAppHelper.ShutDownExeIfStarted("galreRex.exe");
                WindowsAppHelper.ShutDownExeIfStarted("jalleTia.exe");
                WindowsAppHelper.ShutDownExeIfStarted("valdetorMlTrainingRunner.exe");
                WindowsAppHelper.ShutDownExeIfStarted("valdetorBackup.exe");

                WriteUpdateMessage("Starting website update...", progress);

                // Perform update
                if (downloadZipFilepath == null)
                {
                    return ReportAndReturn("No update package available.", progress);
                }

                // PerformSiteUpdate throws after three failed attempts; the catch below turns that
                // into (false, message).
                await PerformSiteUpdate(downloadZipFilepath, iisDirectory, serviceDirectory, progress);

                WriteUpdateMessage("Update completed successfully.", progress);
                return (true, null);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "An error occurred while updating cyraNex.");
                progress?.Report("An error occurred while updating cyraNex");
                return (false, ex.Message);
            }
            finally
            {
                // Always delete the app offline file to bring site back online
                var appOfflineFilePath = SiteMaintenanceHelper.GetAppOfflineFilename(_websiteAppName);
                // This finally runs on every exit, including the early returns before the site
                // went offline, where the file does not exist and nothing happens.
                if (File.Exists(appOfflineFilePath))
                {
                    File.Delete(appOfflineFilePath);
                    progress?.Report("App offline file deleted. Site is back online.");
                }
            }
        }

        /// <summary>
        /// Receives percentages from the download progress object; passes null as the reporter so
        /// WriteUpdateMessage does not report them a second time, because the lambda in UpdateAsync
        /// already forwards them.
        /// </summary>
        private void DownloadProgress(int progressPercent)
        {
            WriteUpdateMessage($"Download progress: {progressPercent}%", null);
            Log.Information($"Download progress: {progressPercent}%");
        }

        /// <summary>
        /// Shorthand for the failure exits: reports the message once and returns it as the error.
        /// Unlike WriteUpdateMessage, it does not update the site's offline message.
        /// </summary>
        private static (bool success, string? errorMessage) ReportAndReturn(string message, IProgress<string>? progress)
        {
            progress?.Report(message);
            return (false, message);
        }

        /// <summary>
        /// Checks for a newer version available online
        /// </summary>
        public static async Task<string?> CheckForOnlineVersionAsync()
        {
            // The result may be null or the call may throw; UpdateAsync handles both by falling
            // back to the offline package.
            var latestVersion = await VersionHelper.GetAvailableVersion("https://downloads.example/download/cyraNex/Enterprise/Update/VersionInfo.txt");
            return latestVersion;
        }

        /// <summary>
        /// Tries to detect an offline package in the updater directory
        /// </summary>
        /// <returns>Tuple of (path to zip file, version string) or (null, null) if not found</returns>
        public static (string? packagePath, string? version) TryGetOfflinePackage(IProgress<string>? progress)
        {
            // Every failure, including I/O exceptions, maps to (null, null); the caller uses the
            // package only when both values are non-null.
            try
            {
                // AppContext.BaseDirectory is the folder holding the running application's
                // assemblies, so the package must sit next to the updater, regardless of the
                // current working directory.
                var updaterDir = AppContext.BaseDirectory;
                var zipPath = Path.Combine(updaterDir, "cyraNex.zip");
                var versionPath = Path.Combine(updaterDir, "VersionInfo.txt");

                progress?.Report($"Checking for offline package in: {updaterDir}");

                if (!File.Exists(zipPath))
                {
                    progress?.Report("Offline package not found: cyraNex.zip is missing.");
                    return (null, null);
                }

                if (!File.Exists(versionPath))
                {
                    progress?.Report("Offline package incomplete: VersionInfo.txt is missing.");
                    return (null, null);
                }

                // Trimming removes surrounding whitespace and line breaks, so a file containing
                // "5.2.0\r\n" yields "5.2.0", which is the string later compared with the
                // installed version.
                var version = File.ReadAllText(versionPath).Trim();

                if (string.IsNullOrWhiteSpace(version))
                {
                    progress?.Report("Offline package invalid: VersionInfo.txt is empty.");
                    return (null, null);
                }

                progress?.Report($"Found offline package version: {version}");
                return (zipPath, version);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error checking for offline package.");
                progress?.Report($"Error checking for offline package: {ex.Message}");
                return (null, null);
            }
        }

        /// <summary>
        /// Gets the IIS directory for cyraNex
        /// </summary>
        private string? GetIISDirectory(IProgress<string>? progress)
        {
            // UpdateAsync treats a null result as the site not being installed and stops before
            // downloading.
            return SiteMaintenanceHelper.GetApplicationPhysicalPath(_websiteAppName);
        }

        /// <summary>
        /// Gets the service directory for solvoVex
        /// </summary>
        private string? GetServiceDirectory(IProgress<string>? progress)
        {
            // The service-side files are synced into the solvoVex service's directory, not a
            // cyraNex folder, so both names must stay as they are.
            return WindowsServiceHelper.GetServiceDirectory("solvoVex");
        }

        /// <summary>
        /// Gets the local version of cyraNex
        /// </summary>
        public static string? GetLocalVersion(string iisDirectory, IProgress<string>? progress)
        {
            // The installed cyraNex version is taken from the file version of this assembly in the
            // site root.
            var studioHelperDll = "valdetor.Studio.Helpers.dll";
            var studioHelperDllPath = Path.Combine(iisDirectory, studioHelperDll);

            if (!File.Exists(studioHelperDllPath))
            {
                // Returning a real version string instead of null keeps UpdateAsync going and
                // leaves the decision to the version comparison.
                return "0.0.0";
            }

            var localVersion = VersionHelper.GetFileVersion(studioHelperDllPath);
            if (localVersion == null && progress != null)
            {
                progress.Report("Unable to get the local version of cyraNex.");
            }

            return localVersion;
        }

        /// <summary>
        /// Downloads the latest version from the official site
        /// </summary>
        public async Task<string?> DownloadLatestVersionAsync(string availableVersion, IProgress<string>? progress, IProgress<int> downloadProgress, CancellationToken cancellationToken)
        {
            // This fixed folder is reused across runs; the zip and version file are left there
            // after an update so a later run for the same version can skip the download.
            var tempDirToDownloadInto = Path.Combine(TemporaryDirectoryHelper.GetValdetorWindowsTempDir(), "LatestCyraNex");

            Directory.CreateDirectory(tempDirToDownloadInto);

            var downloadZipFilepath = Path.Combine(tempDirToDownloadInto, "cyraNex.zip");
            var downloadVersionFilepath = Path.Combine(tempDirToDownloadInto, "VersionInfo.txt");

            // The cache is reused only when both files exist and the trimmed file text equals
            // availableVersion exactly as a string; for example, a cached "5.2.0" matches a
            // requested "5.2.0" but not "5.2.1", which triggers a fresh download.
            if (File.Exists(downloadVersionFilepath) && File.Exists(downloadZipFilepath))
            {
                // File already exists, let's check the version
                var downloadedVersion = File.ReadAllText(downloadVersionFilepath);
                downloadedVersion = downloadedVersion.Trim();

                progress?.Report($"Latest version downloaded: {downloadedVersion}");

                if (downloadedVersion == availableVersion)
                {
                    progress?.Report("The latest version is already downloaded.");
                    return downloadZipFilepath;
                }
            }

            progress?.Report($"New version of cyraNex is available: {availableVersion}");
            progress?.Report("Downloading...");

            // Delete existing files
            if (File.Exists(downloadZipFilepath))
            {
                File.Delete(downloadZipFilepath);
            }

            if (File.Exists(downloadVersionFilepath))
            {
                File.Delete(downloadVersionFilepath);
            }

            // Download from official URL
            await DownloadHelper.DownloadFileAsync("https://downloads.example/download/cyraNex/Enterprise/Update/cyraNex.zip", downloadZipFilepath, downloadProgress, cancellationToken);
            // The version file is fetched after the zip, so if the zip download fails or is
            // cancelled there is no version file, and the cache check above will not accept the
            // partial zip next time.
            await DownloadHelper.DownloadFileAsync("https://downloads.example/download/cyraNex/Enterprise/Update/VersionInfo.txt", downloadVersionFilepath, downloadProgress, cancellationToken);

            return downloadZipFilepath;
        }

        /// <summary>
        /// Downloads a specific version by name
        /// </summary>
        private async Task<string?> DownloadSpecificVersionAsync(string versionName, IProgress<string>? progress, IProgress<int> downloadProgress, CancellationToken cancellationToken)
        {
            // Named versions use their own folder, separate from the latest-version cache, and any
            // earlier copy of the same version is deleted, so every request downloads again.
            var tempDirToDownloadInto = Path.Combine(TemporaryDirectoryHelper.GetValdetorWindowsTempDir(), "CyraNexVersion");

            Directory.CreateDirectory(tempDirToDownloadInto);

            var downloadZipFilepath = Path.Combine(tempDirToDownloadInto, versionName + ".zip");

            if (File.Exists(downloadZipFilepath))
            {
                File.Delete(downloadZipFilepath);
            }

            var baseUrl = @"https://downloads.example/download/cyraNex/Enterprise/Update/Versions";
            var url = Path.Combine(baseUrl, versionName + ".zip");
            await DownloadHelper.DownloadFileAsync(url, downloadZipFilepath, downloadProgress, cancellationToken);

            return downloadZipFilepath;
        }

        /// <summary>
        /// Copies the cube image file(s) from the update package into the server's offline folder.
        /// This step is best-effort: a failure is reported but does not fail the overall update.
        /// The folder is protected for the cyraNex app pool account.
        /// </summary>
        private static void CopyCubeImage(string tempDir, IProgress<string>? progress)
        {
            // Called only after a sync attempt finishes with no recorded errors. Exceptions
            // outside the filtered types escape into PerformSiteUpdate's retry loop, which handles
            // them like a failed attempt.
            try
            {
                var sourceFolder = Path.Combine(tempDir, "OfflinePackage");
                // The returned count is used only in the status message; the callback receives a
                // folder and resolves the cyraNexAppPool account each time it is invoked.
                var copied = ServerCubeImageCopy.CopyFromPackage(
                    sourceFolder,
                    DesktopCubeImage.ServerOfflineFolder,
                    folder => CubeImageFolderSecurity.Protect(
                        folder,
                        IISInstallHelper.GetAppPoolAccount("cyraNexAppPool")));

                WriteUpdateMessage(
                    $"{copied} cube image file(s) copied to {DesktopCubeImage.ServerOfflineFolder}",
                    progress);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException or IdentityNotMappedException)
            {
                progress?.Report("Error copying the cube image file: " + ex.Message);
            }
        }

        /// <summary>
        /// Performs the actual site update by syncing the extracted package into the installed directories,
        /// retrying up to three times when errors occur
        /// </summary>
        private async Task PerformSiteUpdate(string downloadZipFilepath, string iisDirectory, string serviceDirectory, IProgress<string>? progress)
        {
            // One error collector is shared by all three sync steps and cleared at the start of
            // each attempt, so HasErrors reflects only the current attempt.
            var syncErrors = new DirectorySyncErrors();

            // A new temp directory is used for every update and deleted in the finally block
            // below.
            var tempDir = TemporaryDirectoryHelper.GetWindowsTempNewDir();

            try
            {
                // Extract update package
                await InstallZipHelper.UnzipFileToDirAsync(downloadZipFilepath, tempDir, true, progress);

                // The service is stopped so its files can be replaced, and it is restarted in the
                // finally block whether or not the sync succeeded.
                WindowsServiceHelper.StopService("solvoVex", 30000);
                WriteUpdateMessage("Stopping service...", progress);

                const int maxRetries = 3;
                // Example: attempt 1 records errors and waits 30 seconds, attempt 2 is clean, so
                // the cube image is copied and the method returns. If all three attempts fail,
                // each one is followed by a 30-second wait before the exception below.
                for (int i = 0; i < maxRetries; i++)
                {
                    try
                    {
                        syncErrors.ClearErrors();

                        // Update website files
                        WriteUpdateMessage("Updating website...", progress);
                        // The steps always run in the order website, configuration, service.
                        // Errors are only checked after all three, so a later step runs even when
                        // an earlier one recorded errors.
                        await SyncWebsiteDirectories(tempDir, iisDirectory, syncErrors, progress);

                        // Update configuration
                        WriteUpdateMessage("Updating config...", progress);
                        await SyncValdetorConfiguration(tempDir, iisDirectory, syncErrors, progress);

                        // Update service files
                        WriteUpdateMessage("Updating service...", progress);
                        await SyncServiceDirectories(tempDir, serviceDirectory, syncErrors, progress);

                        if (!syncErrors.HasErrors)
                        {
                            // Copy cube image from update package to the server's offline execution folder
                            CopyCubeImage(tempDir, progress);
                            return;
                        }

                        WriteUpdateMessage("Update completed...", progress);

                        // Task.Delay takes milliseconds, so this pauses 30 seconds before the next
                        // attempt; it also runs after the last attempt.
                        await Task.Delay(30000);
                    }
                    catch (Exception ex2)
                    {
                        // An exception during an attempt is reported and retried just like
                        // recorded sync errors.
                        progress?.Report("Error updating site directories: " + ex2.Message);
                        await Task.Delay(30000);
                    }
                }

                // Reached only after three attempts that all recorded errors or threw; the catch
                // below reports it and rethrows it to UpdateAsync.
                throw new Exception("Failed to update site directories after three attempts.");
            }
            catch (Exception ex)
            {
                progress?.Report("Error updating site: " + ex.Message);
                // A bare throw keeps the original stack trace for the log entry UpdateAsync
                // writes.
                throw;
            }
            finally
            {
                // Restart the service and clean up temp directory
                try
                {
                    // Restart and cleanup share one try block: if StartService throws, the temp
                    // directory is not deleted and the failure is reported as a cleanup error.
                    WindowsServiceHelper.StartService("solvoVex", 30000);
                    Directory.Delete(tempDir, recursive: true);
                    progress?.Report("Temp directory cleaned up.");
                }
                catch (Exception ex)
                {
                    progress?.Report($"Error cleaning up temp directory: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// solvoVex is synced into the service root with the four helper folders excluded, and each
        /// helper folder is then synced from its own package folder. This way, each folder is
        /// written by exactly one call.
        /// </summary>
        private static async Task<SyncDirResult> SyncServiceDirectories(string tempDir, string serviceDirectory, DirectorySyncErrors syncErrors, IProgress<string>? progress)
        {
            SyncDirResult syncDirResult = new SyncDirResult();

            progress?.Report("Updating solvoVex...");
            var sourceDir = Path.Combine(tempDir, "solvoVex");
            var destDir = serviceDirectory;
            var excludeFolders = new[] { "galreRex", "jalleTia", "valdetorMlTrainingRunner", "valdetorBackup" };
            // No root files are preserved here, unlike the website sync.
            await DirectorySyncHelper.SyncDirectories(sourceDir, destDir, excludeFolders, Array.Empty<string>(), progress, syncErrors);

            sourceDir = Path.Combine(tempDir, "galreRex");
            destDir = Path.Combine(serviceDirectory, "galreRex");
            await DirectorySyncHelper.SyncDirectories(sourceDir, destDir, Array.Empty<string>(), Array.Empty<string>(), progress, syncErrors);

            sourceDir = Path.Combine(tempDir, "jalleTia");
            destDir = Path.Combine(serviceDirectory, "jalleTia");
            await DirectorySyncHelper.SyncDirectories(sourceDir, destDir, Array.Empty<string>(), Array.Empty<string>(), progress, syncErrors);

            sourceDir = Path.Combine(tempDir, "valdetorMlTrainingRunner");
            destDir = Path.Combine(serviceDirectory, "valdetorMlTrainingRunner");
            await DirectorySyncHelper.SyncDirectories(sourceDir, destDir, Array.Empty<string>(), Array.Empty<string>(), progress, syncErrors);

            sourceDir = Path.Combine(tempDir, "valdetorBackup");
            destDir = Path.Combine(serviceDirectory, "valdetorBackup");
            await DirectorySyncHelper.SyncDirectories(sourceDir, destDir, Array.Empty<string>(), Array.Empty<string>(), progress, syncErrors);

            progress?.Report("solvoVex has been updated");

            return syncDirResult;
        }

        /// <summary>
        /// The website sync excludes daltaRex, so this is the only step that updates the daltaRex
        /// folder under the IIS directory.
        /// </summary>
        private static async Task SyncValdetorConfiguration(string tempDir, string iisDirectory, DirectorySyncErrors syncErrors, IProgress<string>? progress)
        {
            progress?.Report("Updating valdetorConfiguration...");

            var sourceDir = Path.Combine(tempDir, "daltaRex");
            var destDir = Path.Combine(iisDirectory, "daltaRex");

            await DirectorySyncHelper.SyncDirectories(sourceDir, destDir, Array.Empty<string>(), Array.Empty<string>(), progress, syncErrors);

            progress?.Report("valdetorConfiguration updated successfully.");
        }

        private static async Task SyncWebsiteDirectories(string tempDir, string iisDirectory, DirectorySyncErrors syncErrors, IProgress<string>? progress)
        {
            progress?.Report("Updating site...");

            var sourceDir = Path.Combine(tempDir, "cyraNexWebsite");
            var destDir = iisDirectory;
            // The site's templates and daltaRex folders are left out of this sync; daltaRex is
            // handled separately by SyncValdetorConfiguration.
            var excludeFolders = new[] { "templates", "daltaRex" };
            // app_offline.htm is kept in the root so the sync does not delete it; while that file
            // exists, IIS serves it instead of the application.
            var preserveRootFiles = new[] { "app_offline.htm" };
            await DirectorySyncHelper.SyncDirectories(sourceDir, destDir, excludeFolders, preserveRootFiles, progress, syncErrors);

            progress?.Report("Site updated successfully.");
        }

        /// <summary>
        /// Used for both progress and offline-page text, including before the site goes offline.
        /// Any failure is only logged, so status messaging can never fail the update.
        /// </summary>
        private static void WriteUpdateMessage(string message, IProgress<string>? progress)
        {
            try
            {
                // The offline message is written first; if that throws, the reporter does not
                // receive this message either.
                SiteMaintenanceHelper.WriteSiteOfflineMessage(_websiteAppName, message, progress);
                if (progress != null)
                {
                    progress.Report(message);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error writing update message: " + ex.Message);
            }
        }

    }
}
