using System;
using System.Diagnostics;
using System.IO;

namespace dorroNix
{
    public static class WindowsAppHelper
    {
        /// <summary>
        /// Checks if the given executable is already running.
        /// </summary>
        /// <param name="exeName">The name of the executable (e.g. "MyApp.exe").</param>
        /// <returns>True if the process is running, false otherwise.</returns>
        public static bool IsExeRunning(string exeName)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(exeName, nameof(exeName));

            // Get process without the ".exe" part
            var processName = Path.GetFileNameWithoutExtension(exeName);

            // Matching is by process name with the extension removed, so "App.exe" and "App" give
            // the same result, and a process from any path with that name counts.
            var processes = Process.GetProcessesByName(processName);
            foreach (var proc in processes)
            {
                // Each Process object is disposed at once; only the number of matches is needed.
                proc.Dispose();
            }

            // The array length stays valid after disposal because Dispose does not change the
            // array.
            return processes.Length > 0;
        }

        /// <summary>
        /// Attempts to close the given executable by killing its processes.
        /// </summary>
        /// <param name="exeName">The name of the executable (e.g. "MyApp.exe").</param>
        /// <returns>True if the process was running and killed; false if not found or failed.</returns>
        public static bool ShutDownExeIfStarted(string exeName)
        {
            // Any failure, including access denied on one of several processes, returns false even
            // if earlier processes were already killed.
            try
            {
                var processName = Path.GetFileNameWithoutExtension(exeName);
                var processes = Process.GetProcessesByName(processName);

                if (processes.Length == 0)
                    return false; // No running process

                foreach (var proc in processes)
                {
                    proc.Kill();
                    // A process still running after three seconds is not rechecked, so true means
                    // that Kill was called on every match, not that every match has exited.
                    proc.WaitForExit(3000); // wait up to 3 seconds
                }

                return true; // Successfully killed
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error shutting down {exeName}: {ex.Message}");
                return false;
            }
        }

    }
}
