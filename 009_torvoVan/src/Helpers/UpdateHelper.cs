using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using torvoVan.Forms;
using valdetor.SuperLogging;

namespace torvoVan.Helpers
{
    /// <summary>
    /// Helper class for updating cyraNex Desktop installations
    /// </summary>
    public class UpdateHelper
    {
        /// <summary>
        /// Directories to exclude from deletion during sync (preserve user data)
        /// </summary>
        private static readonly HashSet<string> ExcludedDirs = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "logs",
            "Data",
            "Setup"
        };

        /// <summary>
        /// Files to exclude from deletion during sync (preserve user settings)
        /// </summary>
        private static readonly HashSet<string> ExcludedFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "appsettings.json",
            "appsettings.user.json"
        };

        /// <summary>
        /// Perform an update to cyraNex Desktop
        /// </summary>
        /// <param name="installPath">Current installation path</param>
        /// <param name="progress">Progress reporter for update status</param>
        /// <param name="downloadProgress">Progress reporter for download percentage</param>
        /// <returns>True if update was successful</returns>
        public async Task<bool> UpdateAsync(string installPath, IProgress<string> progress, IProgress<int> downloadProgress, CancellationToken cancellationToken = default)
        {
            try
            {
                // Step 1: Close running processes
                progress?.Report("Checking for running processes...");
                if (ProcessHelper.IsDesktopRunning())
                {
                    progress?.Report("Closing cyraNex Desktop...");
                    if (!ProcessHelper.CloseDesktopProcesses(30))
                    {
                        throw new InvalidOperationException(
                            "Could not close running processes. Please close cyraNex Desktop manually and try again.");
                    }
                    await Task.Delay(2000); // Wait for processes to fully close
                }

                // Step 2: Download update package
                progress?.Report("Downloading update...");
                var packagePath = VersionChecker.GetPackageDownloadPath();
                await VersionChecker.DownloadPackageAsync(packagePath, downloadProgress, cancellationToken);
                Log.Information($"Downloaded update to: {packagePath}");

                // Step 3: Extract to temp location
                progress?.Report("Extracting update...");
                var extractPath = VersionChecker.GetExtractionTempPath();
                ZipFile.ExtractToDirectory(packagePath, extractPath, true);
                Log.Information($"Extracted update to: {extractPath}");

                // Step 4: Sync files to installation directory
                progress?.Report("Installing update...");
                await SyncDirectoriesAsync(extractPath, installPath, progress);
                Log.Information("Files updated successfully");

                // Step 4.5: Transfer cube image to installation
                await CubeImageHelper.PlaceAsync(installPath, progress, downloadProgress, cancellationToken);

                // Step 5: Update registry with new version
                progress?.Report("Updating registration...");
                var detector = new InstallationDetector();
                var newVersion = detector.GetVersionFromPath(installPath);
                if (!string.IsNullOrEmpty(newVersion))
                {
                    RegistryHelper.SaveInstallInfo(installPath, newVersion);
                    // Copy updated setup executable to Setup subdirectory
                    var setupDir = Path.Combine(installPath, "Setup");
                    Directory.CreateDirectory(setupDir);
                    var setupPath = Path.Combine(setupDir, "torvoVan.exe");
                    File.Copy(System.Windows.Forms.Application.ExecutablePath, setupPath, true);
                    Log.Information($"Copied setup to: {setupPath}");
                }

                // Step 6: Update shortcuts
                progress?.Report("Updating shortcuts...");
                ShortcutHelper.CreateShortcuts(installPath, true, true);
                Log.Information("Shortcuts updated");

                // Step 7: Cleanup
                progress?.Report("Cleaning up...");
                CleanupTempFiles(packagePath, extractPath);

                progress?.Report("Update complete!");
                Log.Information("Update completed successfully");
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Update failed");
                throw;
            }
        }

        /// <summary>
        /// Synchronize files from source directory to target directory.
        /// Preserves user data directories and settings files.
        /// </summary>
        private async Task SyncDirectoriesAsync(string extractPath, string installPath, IProgress<string> progress)
        {
            // The extracted package may have a root folder or be flat
            // Check if there's a single nested folder
            var sourcePath = extractPath;
            var dirs = Directory.GetDirectories(extractPath);
            var files = Directory.GetFiles(extractPath);

            // If only one directory and no files, use that as source
            if (dirs.Length == 1 && files.Length == 0)
            {
                sourcePath = dirs[0];
            }

            await SyncDirectoryAsync(new DirectoryInfo(sourcePath), new DirectoryInfo(installPath), progress);
        }

        /// <summary>
        /// Recursively synchronize files from source to target directory
        /// </summary>
        private async Task SyncDirectoryAsync(DirectoryInfo source, DirectoryInfo target, IProgress<string> progress)
        {
            await Task.Run(() => SyncDirectoryRecursive(source, target, progress));
        }

        /// <summary>
        /// Recursively synchronize files from source to target directory (synchronous)
        /// </summary>
        private void SyncDirectoryRecursive(DirectoryInfo source, DirectoryInfo target, IProgress<string> progress)
        {
            // Skip excluded directories
            if (ExcludedDirs.Contains(source.Name))
            {
                return;
            }

            // Create target directory if it doesn't exist
            if (!target.Exists)
            {
                target.Create();
            }

            // Copy/update files
            foreach (var file in source.GetFiles())
            {
                if (ExcludedFiles.Contains(file.Name))
                {
                    continue;
                }

                var targetFilePath = Path.Combine(target.FullName, file.Name);
                var targetFile = new FileInfo(targetFilePath);

                // Copy if file doesn't exist or source is different
                if (!targetFile.Exists || file.LastWriteTimeUtc != targetFile.LastWriteTimeUtc || file.Length != targetFile.Length)
                {
                    try
                    {
                        // Remove read-only if needed
                        if (targetFile.Exists && targetFile.IsReadOnly)
                        {
                            targetFile.IsReadOnly = false;
                        }

                        file.CopyTo(targetFilePath, true);
                        progress?.Report($"Updated: {file.Name}");
                    }
                    catch (Exception ex)
                    {
                        Log.Warning($"Could not update file: {targetFilePath}: {ex.Message}");
                        progress?.Report($"Warning: Could not update {file.Name}");
                        throw;
                    }
                }
            }

            // Process subdirectories
            foreach (var subDir in source.GetDirectories())
            {
                if (ExcludedDirs.Contains(subDir.Name))
                {
                    continue;
                }

                var targetSubDir = new DirectoryInfo(Path.Combine(target.FullName, subDir.Name));
                SyncDirectoryRecursive(subDir, targetSubDir, progress);
            }

            // Delete files in target that don't exist in source (except excluded)
            foreach (var targetFile in target.GetFiles())
            {
                if (ExcludedFiles.Contains(targetFile.Name))
                {
                    continue;
                }

                var sourceFilePath = Path.Combine(source.FullName, targetFile.Name);
                if (!File.Exists(sourceFilePath))
                {
                    try
                    {
                        if (targetFile.IsReadOnly)
                        {
                            targetFile.IsReadOnly = false;
                        }
                        targetFile.Delete();
                        progress?.Report($"Removed: {targetFile.Name}");
                    }
                    catch (Exception ex)
                    {
                        Log.Warning($"Could not delete file: {targetFile.FullName}: {ex.Message}");
                    }
                }
            }

            // Delete directories in target that don't exist in source (except excluded)
            foreach (var targetDir in target.GetDirectories())
            {
                if (ExcludedDirs.Contains(targetDir.Name))
                {
                    continue;
                }

                var sourceDirPath = Path.Combine(source.FullName, targetDir.Name);
                if (!Directory.Exists(sourceDirPath))
                {
                    try
                    {
                        targetDir.Delete(true);
                        progress?.Report($"Removed directory: {targetDir.Name}");
                    }
                    catch (Exception ex)
                    {
                        Log.Warning($"Could not delete directory: {targetDir.FullName}: {ex.Message}");
                    }
                }
            }
        }

        /// <summary>
        /// Clean up temporary files after update
        /// </summary>
        private void CleanupTempFiles(string packagePath, string extractPath)
        {
            try
            {
                if (File.Exists(packagePath))
                {
                    File.Delete(packagePath);
                }
            }
            catch (Exception ex)
            {
                Log.Warning($"Could not delete package file: {packagePath}: {ex.Message}");
            }

            try
            {
                if (Directory.Exists(extractPath))
                {
                    Directory.Delete(extractPath, true);
                }
            }
            catch (Exception ex)
            {
                Log.Warning($"Could not delete extract directory: {extractPath}: {ex.Message}");
            }
        }
    }
}
