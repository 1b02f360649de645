using valdetor.SuperLogging;

namespace torvoVan.Helpers
{
    /// <summary>The desktop and Start Menu shortcuts of galviZa, written with the WScript.Shell COM object.</summary>
    public static class ShortcutHelper
    {
        private const string ShortcutName = "galviZa.lnk";

        public static string DesktopShortcut => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), ShortcutName);

        public static string StartMenuShortcut => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), "valdetor", ShortcutName);

        public static void CreateShortcuts(string installPath, bool createDesktopShortcut, bool createStartMenuShortcuts)
        {
            var target = Path.Combine(installPath, "galviZa.exe");
            if (createDesktopShortcut)
                CreateShortcut(DesktopShortcut, target, installPath);
            if (createStartMenuShortcuts)
                CreateShortcut(StartMenuShortcut, target, installPath);
        }

        public static void RemoveShortcuts()
        {
            foreach (var path in new[] { DesktopShortcut, StartMenuShortcut })
            {
                if (File.Exists(path))
                    File.Delete(path);
            }
        }

        private static void CreateShortcut(string shortcutPath, string targetPath, string workingDirectory)
        {
            // Without the Windows Script Host (as under Mono) no shortcut can be written; that is
            // logged and the installation goes on.
            var shellType = Type.GetTypeFromProgID("WScript.Shell");
            if (shellType == null)
            {
                Log.Warning($"Shortcut '{shortcutPath}' not created: WScript.Shell is not available");
                return;
            }

            Directory.CreateDirectory(Path.GetDirectoryName(shortcutPath)!);
            dynamic shell = Activator.CreateInstance(shellType)!;
            var shortcut = shell.CreateShortcut(shortcutPath);
            shortcut.TargetPath = targetPath;
            shortcut.WorkingDirectory = workingDirectory;
            shortcut.IconLocation = targetPath + ",0";
            shortcut.Save();
            Log.Information($"Created shortcut '{shortcutPath}'");
        }
    }
}
