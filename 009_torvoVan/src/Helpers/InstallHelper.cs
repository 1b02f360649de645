/*
 * Installs the desktop application in a fixed sequence. It creates the target folder, downloads a
 * package archive through VersionChecker, unzips it to a temporary folder, places an image and
 * copies the extracted tree into the install folder. It then works out the version, creates
 * shortcuts, sets a user environment variable, copies the running setup executable into a Setup
 * subfolder, records the install in the registry and deletes the temporary files. InstallAsync
 * drives the sequence, PlaceImageThenCopyFilesAsync picks the real source root and runs the two
 * copy phases, and CopyDirectoryRecursive copies files on a thread-pool thread. Any step that
 * throws stops the sequence and is logged and rethrown, so later steps such as registration and
 * cleanup do not run.
 */
using valdetor.SuperLogging;
using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace torvoVan.Helpers
{
    public class InstallHelper
    {
        /// <summary>
        /// Returns true when every step finishes; a failure never yields false but propagates as an
        /// exception after logging, so callers must catch. The cancellation token is passed only to
        /// the download, the image placement and the copy helper; extraction, shortcuts and
        /// registry steps do not observe it. The progress reporter may be null.
        /// </summary>
        public async Task<bool> InstallAsync(
            string installPath,
            bool createDesktopShortcut,
            bool createStartMenuShortcuts,
            IProgress<string> progress,
            IProgress<int> downloadProgress,
            CancellationToken cancellationToken = default)
        {
            try
            {
                // Step 1: Create directory
                progress?.Report("Creating installation directory...");
                // CreateDirectory does nothing if the folder already exists, so running over an
                // existing install proceeds normally.
                Directory.CreateDirectory(installPath);
                Log.Information($"Created installation directory: {installPath}");

                // Step 2: Download package
                progress?.Report("Downloading cyraNex Desktop...");
                var packagePath = VersionChecker.GetPackageDownloadPath();

                await VersionChecker.DownloadPackageAsync(packagePath, downloadProgress, cancellationToken);
                Log.Information($"Downloaded package to: {packagePath}");

                // Step 3: Extract package
                progress?.Report("Extracting files...");
                var extractPath = VersionChecker.GetExtractionTempPath();

                // overwriteFiles: true lets extraction succeed when files from an earlier run are
                // still in the temporary folder.
                ZipFile.ExtractToDirectory(packagePath, extractPath, overwriteFiles: true);
                Log.Information($"Extracted package to: {extractPath}");

                // Step 4: Copy files
                await PlaceImageThenCopyFilesAsync(extractPath, installPath, progress, downloadProgress, cancellationToken);

                // Step 5: Detect version
                var installedVersion = new InstallationDetector().GetVersionFromPath(installPath);

                // The version is read first from file metadata of the copied files. Only if none
                // of them gives a version does it fall back to the update check's version, and to
                // the literal "unknown" when that is null.
                if (string.IsNullOrEmpty(installedVersion))
                {
                    // Use the version from the update check
                    installedVersion = await VersionChecker.GetAvailableVersionAsync() ?? "unknown";
                }

                // Step 6: Create shortcuts
                progress?.Report("Creating shortcuts...");
                ShortcutHelper.CreateShortcuts(installPath, createDesktopShortcut, createStartMenuShortcuts);
                Log.Information("Shortcuts created");

                // Step 7: Set environment variable
                progress?.Report("Configuring environment...");
                // RegistryHelper rethrows on failure, so an error here aborts the install before
                // the setup copy and registration.
                RegistryHelper.SetEnvironmentVariable("VALDETOR_VAULT_NAME", "Desktop");
                Log.Information("Environment variable set");

                // Step 8: Copy setup executable for uninstall support
                var setupDir = Path.Combine(installPath, "Setup");
                Directory.CreateDirectory(setupDir);

                var setupExePath = Path.Combine(setupDir, "torvoVan.exe");
                // overwrite: true lets a reinstall replace a setup copy left by an earlier
                // install.
                File.Copy(Application.ExecutablePath, setupExePath, overwrite: true);
                Log.Information($"Copied setup to: {setupExePath}");

                // Step 9: Save registry entries
                progress?.Report("Registering installation...");
                // Written after the files, shortcuts and environment are in place, so a run that
                // fails earlier records no new InstallPath or Version.
                RegistryHelper.SaveInstallInfo(installPath, installedVersion);

                // Step 10: Cleanup
                progress?.Report("Cleaning up...");
                // Cleanup logs its own errors instead of throwing, so leftover temporary files
                // cannot fail an otherwise finished install.
                CleanupTempFiles(packagePath, extractPath);

                progress?.Report("Installation complete!");
                Log.Information("Installation completed successfully");

                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Installation failed");
                // throw; keeps the original stack trace. Cleanup does not run on this path, so the
                // package and extraction folder may remain.
                throw;
            }
        }

        /// <summary>
        /// Both phases use the same source root. The image is placed before the bulk copy, and
        /// CubeImageHelper receives the token and both reporters.
        /// </summary>
        internal async Task PlaceImageThenCopyFilesAsync(
            string extractPath,
            string installPath,
            IProgress<string> progress,
            IProgress<int> downloadProgress,
            CancellationToken cancellationToken = default)
        {
            // The downloaded ZIP may have all content in a subfolder
            var sourceDir = extractPath;
            var extractedDirs = Directory.GetDirectories(extractPath);
            var extractedFiles = Directory.GetFiles(extractPath);

            // For example, an archive that unpacks to one folder "App" and no loose files uses
            // extractPath/App as the source. One folder plus any file, or two folders, keeps
            // extractPath itself.
            if (extractedDirs.Length == 1 && extractedFiles.Length == 0)
            {
                // Single folder, use it as source
                sourceDir = extractedDirs[0];
            }

            // Phase A: place the cube image.
            await CubeImageHelper.PlaceAsync(sourceDir, progress, downloadProgress, cancellationToken);

            // Phase B: copy the bulk of the installation.
            progress?.Report("Installing files...");
            await CopyDirectoryAsync(sourceDir, installPath, progress);
            Log.Information("Files installed successfully");
        }

        private async Task CopyDirectoryAsync(string sourceDir, string destDir, IProgress<string> progress)
        {
            // Runs the synchronous recursive copy on the thread pool so the awaiting caller is not
            // blocked; progress reports are therefore raised from that worker thread.
            await Task.Run(() => CopyDirectoryRecursive(sourceDir, destDir, progress));
        }

        /// <summary>
        /// Depth-first copy: the files of the current folder are copied first, then each subfolder
        /// recursively. Files already in destDir with no counterpart in the source are left in
        /// place.
        /// </summary>
        private void CopyDirectoryRecursive(string sourceDir, string destDir, IProgress<string> progress)
        {
            var dir = new DirectoryInfo(sourceDir);

            // In practice this triggers for a missing top-level source. Subfolders come from
            // GetDirectories, so they existed when they were enumerated.
            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException($"Source directory not found: {sourceDir}");
            }

            Directory.CreateDirectory(destDir);

            // Copy files
            foreach (var file in dir.GetFiles())
            {
                var targetPath = Path.Combine(destDir, file.Name);

                progress?.Report($"Installing: {file.Name}");

                // Clear the read-only flag so an existing file can be overwritten.
                if (File.Exists(targetPath))
                {
                    var attributes = File.GetAttributes(targetPath);

                    // Only the ReadOnly bit is cleared: ReadOnly|Archive becomes Archive. Without
                    // this, CopyTo with overwrite fails on a read-only target.
                    if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                    {
                        File.SetAttributes(targetPath, attributes & ~FileAttributes.ReadOnly);
                    }
                }

                file.CopyTo(targetPath, overwrite: true);
            }

            // Copy subdirectories
            foreach (var subDir in dir.GetDirectories())
            {
                var targetSubDir = Path.Combine(destDir, subDir.Name);
                CopyDirectoryRecursive(subDir.FullName, targetSubDir, progress);
            }
        }

        /// <summary>
        /// Each deletion has its own try, so a failed package delete still lets the folder delete
        /// be attempted; failures become warnings and are never thrown.
        /// </summary>
        private void CleanupTempFiles(string packagePath, string extractPath)
        {
            // Delete downloaded package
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

            // Delete extraction directory
            try
            {
                if (Directory.Exists(extractPath))
                {
                    Directory.Delete(extractPath, recursive: true);
                }
            }
            catch (Exception ex)
            {
                Log.Warning($"Could not delete extract directory: {extractPath}: {ex.Message}");
            }
        }
    }
}
