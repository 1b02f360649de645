/*
 * Reads and writes the per-user registry records for the installation: an install key with path,
 * version and timestamp, and an entry under the current user's Uninstall key for Programs and
 * Features. It also sets and clears a user-scope environment variable. SaveInstallInfo and
 * SetEnvironmentVariable rethrow failures. Registration, removal and read methods instead log or
 * return null or zero, so only the former two can abort an install.
 */
using Microsoft.Win32;
using valdetor.SuperLogging;
using System;
using System.IO;

namespace torvoVan.Helpers
{
    public static class RegistryHelper
    {
        /// <summary>
        /// Same path InstallationDetector reads.
        /// </summary>
        private const string InstallRegistryPath = @"Software\valdetor, inc.\galviZa";
        private const string UninstallRegistryPath = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\galviZa";

        /// <summary>
        /// CreateSubKey opens the key when it already exists, so a reinstall overwrites the three
        /// values. InstallDate is local time in sortable year-month-day 24-hour form.
        /// </summary>
        public static void SaveInstallInfo(string installPath, string version)
        {
            try
            {
                using (var key = Registry.CurrentUser.CreateSubKey(InstallRegistryPath))
                {
                    if (key != null)
                    {
                        key.SetValue("InstallPath", installPath);
                        key.SetValue("Version", version);
                        key.SetValue("InstallDate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

                        Log.Information($"Saved install info to registry: {installPath}, version {version}");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error saving install info to registry");
                throw;
            }
        }

        /// <summary>
        /// Writes under HKEY_CURRENT_USER, so the entry belongs to the current user only. Any
        /// failure is logged and swallowed.
        /// </summary>
        public static void RegisterInProgramsAndFeatures(string installPath, string version, string setupExePath)
        {
            try
            {
                using (var key = Registry.CurrentUser.CreateSubKey(UninstallRegistryPath))
                {
                    if (key != null)
                    {
                        key.SetValue("DisplayName", "valdetor Desktop 26");
                        key.SetValue("DisplayVersion", version);
                        key.SetValue("Publisher", "valdetor, inc.");
                        key.SetValue("InstallLocation", installPath);
                        // This date uses the compact yyyyMMdd form, unlike the install key's full
                        // timestamp.
                        key.SetValue("InstallDate", DateTime.Now.ToString("yyyyMMdd"));
                        // The setup path is quoted so a path containing spaces stays one argument.
                        // The quiet variant adds --silent.
                        key.SetValue("UninstallString", $"\"{setupExePath}\" --uninstall");
                        key.SetValue("QuietUninstallString", $"\"{setupExePath}\" --uninstall --silent");
                        key.SetValue("NoModify", 1, RegistryValueKind.DWord);
                        key.SetValue("NoRepair", 1, RegistryValueKind.DWord);
                        // Size in kilobytes, computed by walking the whole install folder at the
                        // moment of registration.
                        key.SetValue("EstimatedSize", GetDirectorySizeKB(installPath), RegistryValueKind.DWord);
                        key.SetValue("URLInfoAbout", "https://www.studio-vendor.example");
                        key.SetValue("HelpLink", "https://support.studio-vendor.example");

                        // Try to set an icon if one exists
                        var iconPath = Path.Combine(installPath, "galviZa.exe");

                        if (File.Exists(iconPath))
                        {
                            key.SetValue("DisplayIcon", iconPath);
                        }

                        Log.Information("Registered in Programs and Features");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error registering in Programs and Features");
                // Don't throw - this is non-critical
            }
        }

        public static void UnregisterFromProgramsAndFeatures()
        {
            try
            {
                // throwOnMissingSubKey: false makes removing an absent entry a no-op, so repeated
                // calls are harmless.
                Registry.CurrentUser.DeleteSubKeyTree(UninstallRegistryPath, throwOnMissingSubKey: false);
                Log.Information("Unregistered from Programs and Features");
            }
            catch (Exception ex)
            {
                Log.Warning($"Error unregistering from Programs and Features: {ex.Message}");
            }
        }

        public static void RemoveInstallInfo()
        {
            try
            {
                Registry.CurrentUser.DeleteSubKeyTree(InstallRegistryPath, throwOnMissingSubKey: false);
                Log.Information("Removed install info from registry");
            }
            catch (Exception ex)
            {
                Log.Warning($"Error removing install info from registry: {ex.Message}");
            }
        }

        /// <summary>
        /// Returns null when the key or value is missing, the value is not a string, or reading
        /// throws.
        /// </summary>
        public static string GetInstallPath()
        {
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(InstallRegistryPath))
                {
                    return key?.GetValue("InstallPath") as string;
                }
            }
            catch
            {
                return null;
            }
        }

        public static string GetInstalledVersion()
        {
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(InstallRegistryPath))
                {
                    return key?.GetValue("Version") as string;
                }
            }
            catch
            {
                return null;
            }
        }

        public static void SetEnvironmentVariable(string name, string value)
        {
            try
            {
                // User scope persists the variable for the user's later processes; this call does
                // not change the current process's environment block.
                Environment.SetEnvironmentVariable(name, value, EnvironmentVariableTarget.User);
                Log.Information($"Set user environment variable {name}={value}");
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Error setting environment variable {name}");
                throw;
            }
        }

        public static void RemoveEnvironmentVariable(string name)
        {
            try
            {
                // Passing null deletes the variable at user scope.
                Environment.SetEnvironmentVariable(name, null, EnvironmentVariableTarget.User);
                Log.Information($"Removed user environment variable {name}");
            }
            catch (Exception ex)
            {
                Log.Warning($"Error removing environment variable {name}: {ex.Message}");
            }
        }

        /// <summary>
        /// Sums file lengths across all subfolders and truncates to whole kilobytes, so 5000 bytes
        /// gives 4. A missing folder or any enumeration error yields 0 rather than a partial size.
        /// </summary>
        private static int GetDirectorySizeKB(string path)
        {
            try
            {
                if (!Directory.Exists(path))
                {
                    return 0;
                }

                var dirInfo = new DirectoryInfo(path);
                long size = 0;

                foreach (var file in dirInfo.EnumerateFiles("*", SearchOption.AllDirectories))
                {
                    size += file.Length;
                }

                return (int)(size / 1024);
            }
            catch
            {
                return 0;
            }
        }
    }
}
