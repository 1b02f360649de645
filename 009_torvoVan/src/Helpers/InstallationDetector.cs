/*
 * Finds an existing install by reading the per-user registry key written at install time. It then
 * confirms that the recorded folder still holds the expected executables and Website folder.
 * DetectInstallation returns the info only when that check passes, and IsUpdateMode is a yes/no
 * form of the same lookup. GetVersionFromPath reads a version from file metadata and does not
 * touch the registry.
 */
using Microsoft.Win32;
using valdetor.SuperLogging;
using System;
using System.IO;
using System.Diagnostics;

namespace torvoVan.Helpers
{
    public class InstallationDetector
    {
        /// <summary>
        /// Same key path that RegistryHelper writes to; the two must change together.
        /// </summary>
        private const string RegistryPath = @"Software\valdetor, inc.\galviZa";

        /// <summary>
        /// Computed on each access under the current user's local application data folder.
        /// </summary>
        public static string DefaultInstallPath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "valdetor",
            "galviZa");

        private readonly string _registryPath;

        public InstallationDetector() : this(RegistryPath)
        {
        }

        /// <summary>
        /// The public constructor passes RegistryPath to this overload; the key path is fixed per
        /// instance.
        /// </summary>
        internal InstallationDetector(string registryPath)
        {
            _registryPath = registryPath;
        }

        public InstallationInfo DetectInstallation()
        {
            var registryInfo = DetectFromRegistry();

            // A record whose folder fails validation is dropped here. Callers see null both when
            // there is no record and when the install is broken.
            if (registryInfo != null && registryInfo.IsValid)
            {
                return registryInfo;
            }

            return null;
        }

        private InstallationInfo DetectFromRegistry()
        {
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(_registryPath))
                {
                    if (key == null)
                    {
                        return null;
                    }

                    var installPath = key.GetValue("InstallPath") as string;

                    // A missing or empty InstallPath means no install. The Version value, by
                    // contrast, may still be null in the returned info.
                    if (string.IsNullOrEmpty(installPath))
                    {
                        return null;
                    }

                    var info = new InstallationInfo
                    {
                        InstallPath = installPath,
                        Version = key.GetValue("Version") as string
                    };

                    info.IsValid = ValidateInstallation(installPath);

                    if (info.IsValid)
                    {
                        Log.Information($"Detected installation from registry: {installPath}, version: {info.Version}");
                    }

                    return info;
                }
            }
            catch (Exception ex)
            {
                // Any registry access error is logged and treated as no installation.
                Log.Error(ex, "Error detecting installation from registry");
                return null;
            }
        }

        /// <summary>
        /// All three checks must pass; for example, a folder with the main exe and a Website folder
        /// but no Website exe is invalid.
        /// </summary>
        private bool ValidateInstallation(string path)
        {
            // Check for key files that indicate a valid installation
            var desktopExe = Path.Combine(path, "galviZa.exe");
            var websitePath = Path.Combine(path, "Website");
            var websiteExe = Path.Combine(websitePath, "valdetor.Studio.Website.exe");

            // At minimum, we need the executables and Website folder
            return File.Exists(desktopExe) && Directory.Exists(websitePath) && File.Exists(websiteExe);
        }

        public string GetVersionFromPath(string installPath)
        {
            // Try to get version from executable metadata
            var candidates = new[]
            {
                Path.Combine(installPath, "galviZa.exe"),
                Path.Combine(installPath, "Website", "valdetor.Studio.Website.exe"),
                Path.Combine(installPath, "Website", "valdetor.Studio.Helpers.dll"),
            };

            // Candidates are tried in order and the first non-empty FileVersion wins. Unreadable
            // files are logged and skipped, and null means no candidate produced a version.
            foreach (var candidate in candidates)
            {
                if (File.Exists(candidate))
                {
                    try
                    {
                        var versionInfo = FileVersionInfo.GetVersionInfo(candidate);

                        if (!string.IsNullOrEmpty(versionInfo.FileVersion))
                        {
                            return versionInfo.FileVersion;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Warning($"Could not read version from {candidate}: {ex.Message}");
                    }
                }
            }

            return null;
        }

        public bool IsUpdateMode()
        {
            var installation = DetectInstallation();
            return installation != null && installation.IsValid;
        }

        public string GetInstallPathForNewInstall()
        {
            return DefaultInstallPath;
        }
    }
}
