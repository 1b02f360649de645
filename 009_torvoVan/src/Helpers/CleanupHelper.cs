using valdetor.SuperLogging;

namespace torvoVan.Helpers
{
    /// <summary>Removes an installation: its shortcuts, its registry entries and its files.</summary>
    public class CleanupHelper
    {
        /// <summary>Files that could not be removed (in use, denied); they are logged and left.</summary>
        public List<string> FailedFiles { get; } = new List<string>();

        public void Uninstall(string installPath)
        {
            ShortcutHelper.RemoveShortcuts();
            RegistryHelper.UnregisterFromProgramsAndFeatures();
            RegistryHelper.RemoveInstallInfo();

            if (string.IsNullOrEmpty(installPath) || !Directory.Exists(installPath))
            {
                Log.Information($"Nothing to remove at '{installPath}'");
                return;
            }

            // The uninstaller runs from the Setup folder inside the installation, so its own files
            // cannot go; every other file is removed, and what fails is kept in FailedFiles.
            foreach (var file in Directory.GetFiles(installPath, "*", SearchOption.AllDirectories))
            {
                try
                {
                    File.SetAttributes(file, FileAttributes.Normal);
                    File.Delete(file);
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    FailedFiles.Add(file);
                    Log.Warning($"Could not remove '{file}': {ex.Message}");
                }
            }

            foreach (var directory in Directory.GetDirectories(installPath, "*", SearchOption.AllDirectories).OrderByDescending(d => d.Length).Append(installPath))
            {
                if (Directory.Exists(directory) && !Directory.EnumerateFileSystemEntries(directory).Any())
                    Directory.Delete(directory);
            }

            Log.Information($"Uninstalled '{installPath}' ({FailedFiles.Count} file(s) left)");
        }
    }

    /// <summary>Removes the data galviZa keeps for all users (database, cube images, logs).</summary>
    public static class DataCleanupHelper
    {
        public static string DataFolder => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "valdetor", "galviZa");

        public static void RemoveAllData(IProgress<string>? status)
        {
            if (!Directory.Exists(DataFolder))
            {
                status?.Report("No user data to remove.");
                return;
            }

            try
            {
                Directory.Delete(DataFolder, true);
                status?.Report("User data removed.");
                Log.Information($"Removed user data at '{DataFolder}'");
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                status?.Report($"Some user data could not be removed: {ex.Message}");
                Log.Warning($"Could not remove all user data at '{DataFolder}': {ex.Message}");
            }
        }
    }
}
