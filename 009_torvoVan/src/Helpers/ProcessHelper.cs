/*
 * Finds and stops processes of the installed application by name, using a fixed list of three
 * names, and starts the main executable. Each method disposes every Process object it obtains from
 * GetProcessesByName. CloseDesktopProcesses first asks each process to close its main window, and
 * kills it if that is refused or times out.
 */
using valdetor.SuperLogging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace torvoVan.Helpers
{
    public static class ProcessHelper
    {
        /// <summary>
        /// Process names without the .exe extension, the form GetProcessesByName matches on.
        /// </summary>
        private static readonly string[] DesktopProcessNames = new[]
        {
            "galviZa",
            "valdetor.Studio.Website",
            "daltaRex"
        };

        /// <summary>
        /// Returns at the first name with any running instance. Those Process objects are disposed
        /// before returning, as are the empty arrays for names not found.
        /// </summary>
        public static bool IsDesktopRunning()
        {
            foreach (var processName in DesktopProcessNames)
            {
                var processes = Process.GetProcessesByName(processName);

                if (processes.Length > 0)
                {
                    foreach (var process in processes)
                    {
                        process.Dispose();
                    }

                    return true;
                }

                foreach (var process in processes)
                {
                    process.Dispose();
                }
            }

            return false;
        }

        /// <summary>
        /// Each name is added at most once, however many instances of it are running.
        /// </summary>
        public static List<string> GetRunningDesktopProcesses()
        {
            var running = new List<string>();

            foreach (var processName in DesktopProcessNames)
            {
                var processes = Process.GetProcessesByName(processName);

                if (processes.Length > 0)
                {
                    running.Add(processName);
                }

                foreach (var process in processes)
                {
                    process.Dispose();
                }
            }

            return running;
        }

        /// <summary>
        /// Returns false if any close attempt threw an exception. Names are handled in list order,
        /// and with the default of 30 each windowed process can block for up to 30 s plus a further
        /// 5 s after a kill.
        /// </summary>
        public static bool CloseDesktopProcesses(int timeoutSeconds = 30)
        {
            bool allClosed = true;

            foreach (var processName in DesktopProcessNames)
            {
                var processes = Process.GetProcessesByName(processName);

                foreach (var process in processes)
                {
                    try
                    {
                        Log.Information($"Attempting to close {processName} (PID {process.Id})");

                        // Try graceful close first
                        if (process.CloseMainWindow())
                        {
                            // Seconds are converted to milliseconds, so 30 becomes 30000.
                            if (process.WaitForExit(timeoutSeconds * 1000))
                            {
                                Log.Information($"Process {processName} closed gracefully");
                            }
                            else
                            {
                                // Force kill if graceful close failed
                                Log.Warning($"Force killing {processName} (PID {process.Id})");
                                process.Kill();
                                process.WaitForExit(5000);
                                Log.Information($"Process {processName} killed");
                            }
                        }
                        else
                        {
                            // No main window, force kill
                            Log.Warning($"Force killing {processName} (PID {process.Id})");
                            process.Kill();
                            process.WaitForExit(5000);
                            Log.Information($"Process {processName} killed");
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, $"Error closing process {processName}");
                        allClosed = false;
                    }
                    finally
                    {
                        process.Dispose();
                    }
                }
            }

            return allClosed;
        }

        /// <summary>
        /// The file is checked first so a missing exe raises FileNotFoundException naming the path.
        /// The working directory is set to the install folder, so relative paths used by the
        /// launched app resolve against it.
        /// </summary>
        public static void LaunchDesktop(string installPath)
        {
            var exePath = Path.Combine(installPath, "galviZa.exe");

            if (!File.Exists(exePath))
            {
                throw new FileNotFoundException("Desktop executable not found", exePath);
            }

            try
            {
                var startInfo = new ProcessStartInfo
                {
                    FileName = exePath,
                    WorkingDirectory = installPath,
                    UseShellExecute = true
                };

                Process.Start(startInfo);
                Log.Information($"Launched desktop application: {exePath}");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error launching desktop application");
                // Start errors are logged and then rethrown to the caller.
                throw;
            }
        }
    }
}
