using System;
using System.IO;
using System.Runtime.InteropServices;
using valdetor.SuperLogging;

namespace dorroNix
{
    /// <summary>
    /// Helper class for creating Windows shortcuts (.lnk files) using Shell interop.
    /// valdetor Studio Enterprise - Setup Application
    /// </summary>
    public static class ShortcutHelper
    {
        /// <summary>
        /// Standard folder name for valdetor applications in Start Menu
        /// </summary>
        public const string StartMenuFolderName = "cyraNex";

        /// <summary>
        /// Create a Windows shortcut (.lnk file)
        /// </summary>
        /// <param name="shortcutPath">Full path where shortcut will be created (e.g., "C:\...\Desktop\App.lnk")</param>
        /// <param name="targetPath">Full path to target executable or file</param>
        /// <param name="description">Description/comment for the shortcut</param>
        /// <param name="iconPath">Optional path to .ico file for the shortcut icon</param>
        /// <param name="workingDirectory">Working directory for the shortcut (default is target's directory)</param>
        /// <param name="arguments">Optional command-line arguments for the target</param>
        /// <param name="progress">Optional progress reporter</param>
        /// <returns>True if shortcut created successfully, False otherwise</returns>
        public static bool CreateShortcut(
            string shortcutPath,
            string targetPath,
            string description = null,
            string iconPath = null,
            string workingDirectory = null,
            string arguments = null,
            IProgress<string> progress = null)
        {
            // Blank paths throw before the try block, so these argument errors reach the caller as
            // exceptions. Every later failure is turned into a false return.
            if (string.IsNullOrWhiteSpace(shortcutPath))
            {
                throw new ArgumentException("Shortcut path cannot be null or empty", nameof(shortcutPath));
            }

            if (string.IsNullOrWhiteSpace(targetPath))
            {
                throw new ArgumentException("Target path cannot be null or empty", nameof(targetPath));
            }

            try
            {
                // Ensure .lnk extension
                if (!shortcutPath.EndsWith(".lnk", StringComparison.OrdinalIgnoreCase))
                {
                    // The .lnk suffix is appended before the parent directory is resolved and
                    // before the success messages, so every later message and log line reports the
                    // final file name.
                    shortcutPath += ".lnk";
                }

                // Ensure parent directory exists
                string parentDir = Path.GetDirectoryName(shortcutPath);
                // GetDirectoryName returns null or empty for a bare file name. In that case the
                // file is written relative to the current directory and no folder is created.
                if (!string.IsNullOrEmpty(parentDir) && !Directory.Exists(parentDir))
                {
                    progress?.Report($"Creating directory: {parentDir}");
                    Directory.CreateDirectory(parentDir);
                }

                progress?.Report($"Creating shortcut: {Path.GetFileName(shortcutPath)}");

                // Create shortcut using WScript.Shell COM object
                Type wshShellType = Type.GetTypeFromProgID("WScript.Shell");
                // A null ProgID lookup means the shell scripting host is unavailable on this
                // machine. It is reported as a normal failure instead of an exception.
                if (wshShellType == null)
                {
                    progress?.Report("ERROR: WScript.Shell not available");
                    return false;
                }

                // The object is used late-bound through dynamic, so a misspelled member name is
                // only caught at run time. That error lands in the outer catch as a false return,
                // not as a compile error.
                dynamic wshShell = Activator.CreateInstance(wshShellType);

                try
                {
                    // Create shortcut object
                    dynamic shortcut = wshShell.CreateShortcut(shortcutPath);

                    try
                    {
                        // Set target
                        shortcut.TargetPath = targetPath;

                        // Set description if provided
                        if (!string.IsNullOrWhiteSpace(description))
                        {
                            shortcut.Description = description;
                        }

                        // Set working directory
                        if (!string.IsNullOrWhiteSpace(workingDirectory))
                        {
                            shortcut.WorkingDirectory = workingDirectory;
                        }
                        else
                        {
                            // Default to target's directory
                            shortcut.WorkingDirectory = Path.GetDirectoryName(targetPath);
                        }

                        // Set arguments if provided
                        if (!string.IsNullOrWhiteSpace(arguments))
                        {
                            shortcut.Arguments = arguments;
                        }

                        // Set icon if provided, otherwise use target's icon
                        if (!string.IsNullOrWhiteSpace(iconPath) && File.Exists(iconPath))
                        {
                            // The icon is applied only when the file actually exists. A missing or
                            // blank path falls back to the target executable's own icon, so the
                            // shortcut never points at an absent icon.
                            shortcut.IconLocation = iconPath;
                        }
                        else
                        {
                            // Use target executable's icon
                            shortcut.IconLocation = targetPath;
                        }

                        // Save shortcut
                        shortcut.Save();
                    }
                    finally
                    {
                        // The shortcut is released before the shell object that created it. Both
                        // releases sit in finally blocks, so a failed property set or Save still
                        // frees the COM references, and the outer catch then logs the error and
                        // returns false.
                        Marshal.ReleaseComObject(shortcut);
                    }
                }
                finally
                {
                    Marshal.ReleaseComObject(wshShell);
                }

                progress?.Report($"Shortcut created: {shortcutPath}");
                Log.Information($"Created shortcut: {shortcutPath} -> {targetPath}");

                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Error creating shortcut at '{shortcutPath}'");
                progress?.Report($"ERROR creating shortcut: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Create Start Menu shortcuts for cyraNex Enterprise Configuration
        /// Creates both a root-level "cyraNex Enterprise.lnk" for easy access and
        /// the standard cyraNex folder structure for other valdetor apps
        /// </summary>
        /// <param name="configurationExePath">Path to cyraNex Enterprise Configuration executable</param>
        /// <param name="progress">Optional progress reporter</param>
        /// <returns>True if successful, False otherwise</returns>
        public static bool CreateStartMenuShortcuts(string configurationExePath, IProgress<string> progress = null)
        {
            try
            {
                bool allSuccess = true;
                // Both shortcuts go under the all-users Start Menu, so creating them normally
                // needs elevated rights. A write refusal comes back from CreateShortcut as a false
                // result.
                string commonStartMenu = GetCommonStartMenuPath();
                string configDir = Path.GetDirectoryName(configurationExePath);

                // Get icon path if available
                string iconPath = null;
                // The icon is looked up only next to the configuration executable. If configDir is
                // empty, no icon is used, and each shortcut falls back to the executable's icon.
                if (!string.IsNullOrEmpty(configDir))
                {
                    string potentialIcon = Path.Combine(configDir, "ConfigurationApp.ico");
                    if (File.Exists(potentialIcon))
                    {
                        iconPath = potentialIcon;
                        progress?.Report($"Using icon: {potentialIcon}");
                    }
                }

                // Create root-level shortcut 'cyraNex Enterprise'
                string rootShortcutPath = Path.Combine(commonStartMenu, "cyraNex Enterprise.lnk");
                progress?.Report($"Creating root shortcut: {rootShortcutPath}");

                // A failed root shortcut does not stop the folder shortcut from being attempted.
                // allSuccess ends up false if either one fails.
                bool rootResult = CreateShortcut(
                    shortcutPath: rootShortcutPath,
                    targetPath: configurationExePath,
                    description: "Configure and manage cyraNex Enterprise",
                    iconPath: iconPath,
                    progress: progress
                );

                if (!rootResult)
                {
                    progress?.Report("WARNING: Could not create root-level shortcut");
                    allSuccess = false;
                }

                // Create folder shortcut
                string valdetorFolderPath = GetValdetorStartMenuPath();
                progress?.Report($"Creating Start Menu folder: {valdetorFolderPath}");

                // Ensure the folder exists
                if (!Directory.Exists(valdetorFolderPath))
                {
                    // The folder is created here even though CreateShortcut would create it too.
                    // Doing it here lets a directory error escape to the outer catch before the
                    // folder shortcut is attempted.
                    Directory.CreateDirectory(valdetorFolderPath);
                }

                // Create folder shortcut for configuration app
                string folderShortcutPath = Path.Combine(valdetorFolderPath, "Enterprise Configuration.lnk");

                bool folderResult = CreateShortcut(
                    shortcutPath: folderShortcutPath,
                    targetPath: configurationExePath,
                    description: "Configure cyraNex Enterprise settings",
                    iconPath: iconPath,
                    progress: progress
                );

                if (!folderResult)
                {
                    progress?.Report("WARNING: Could not create folder shortcut");
                    allSuccess = false;
                }

                return allSuccess;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error creating Start Menu shortcuts");
                progress?.Report($"ERROR: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Delete a shortcut file
        /// </summary>
        /// <param name="shortcutPath">Full path to the shortcut to delete</param>
        /// <param name="progress">Optional progress reporter</param>
        /// <returns>True if successful, False otherwise</returns>
        public static bool DeleteShortcut(string shortcutPath, IProgress<string> progress = null)
        {
            try
            {
                if (File.Exists(shortcutPath))
                {
                    progress?.Report($"Deleting shortcut: {shortcutPath}");
                    // Deleting a file that does not exist counts as success, so this call can be
                    // repeated safely during uninstall.
                    File.Delete(shortcutPath);
                    Log.Information($"Deleted shortcut: {shortcutPath}");
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Error deleting shortcut '{shortcutPath}'");
                progress?.Report($"ERROR: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Remove Start Menu shortcuts (both root-level and folder-based)
        /// </summary>
        /// <param name="progress">Optional progress reporter</param>
        /// <returns>True if successful, False otherwise</returns>
        public static bool RemoveStartMenuShortcuts(IProgress<string> progress = null)
        {
            try
            {
                bool allSuccess = true;
                string commonStartMenu = GetCommonStartMenuPath();

                // Remove root-level 'cyraNex Enterprise.lnk'
                string rootShortcutPath = Path.Combine(commonStartMenu, "cyraNex Enterprise.lnk");
                if (File.Exists(rootShortcutPath))
                {
                    progress?.Report($"Removing root shortcut: {rootShortcutPath}");
                    // If this delete throws, the folder removal below is skipped and the method
                    // returns false.
                    File.Delete(rootShortcutPath);
                    Log.Information($"Removed root shortcut: {rootShortcutPath}");
                }

                // Remove folder shortcuts
                string valdetorFolderPath = GetValdetorStartMenuPath();
                if (Directory.Exists(valdetorFolderPath))
                {
                    progress?.Report($"Removing Start Menu folder: {valdetorFolderPath}");
                    // The recursive delete removes the entire cyraNex folder, including any
                    // shortcuts other valdetor applications placed there. It is not limited to the
                    // configuration entry.
                    Directory.Delete(valdetorFolderPath, true);
                    Log.Information($"Removed Start Menu folder: {valdetorFolderPath}");
                }

                // allSuccess is never cleared in this method, so any failure is reported only
                // through the catch block.
                return allSuccess;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error removing Start Menu shortcuts");
                progress?.Report($"ERROR: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Check if cyraNex Enterprise Start Menu shortcuts exist
        /// Checks both root-level shortcut and folder-based shortcuts
        /// </summary>
        /// <returns>True if shortcuts exist, False otherwise</returns>
        public static bool StartMenuShortcutsExist()
        {
            // Check root-level shortcut
            string commonStartMenu = GetCommonStartMenuPath();
            string rootShortcutPath = Path.Combine(commonStartMenu, "cyraNex Enterprise.lnk");

            // Either entry alone counts as installed, so this returns true even when only one of
            // the two shortcuts is present.
            if (File.Exists(rootShortcutPath))
            {
                return true;
            }

            // Check folder-based shortcuts
            string valdetorFolderPath = GetValdetorStartMenuPath();
            string configShortcutPath = Path.Combine(valdetorFolderPath, "Enterprise Configuration.lnk");

            return File.Exists(configShortcutPath);
        }

        /// <summary>
        /// Get the cyraNex Start Menu folder path
        /// </summary>
        /// <returns>Full path to cyraNex folder in Start Menu</returns>
        public static string GetValdetorStartMenuPath()
        {
            // Removal and the existence check use this same path, so changing StartMenuFolderName
            // leaves folders made under the old name orphaned.
            return Path.Combine(GetCommonStartMenuPath(), StartMenuFolderName);
        }

        /// <summary>
        /// Get the common Start Menu path (shared by all users)
        /// </summary>
        /// <returns>Path to common Start Menu Programs folder</returns>
        public static string GetCommonStartMenuPath()
        {
            // CommonPrograms is the all-users Programs folder, not the per-user one.
            return Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms);
        }

        /// <summary>
        /// Get the user's Desktop path
        /// </summary>
        /// <returns>Path to user's Desktop folder</returns>
        public static string GetDesktopPath()
        {
            // This is the current user's desktop, not the shared public desktop.
            return Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
        }
    }
}
