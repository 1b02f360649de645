using Microsoft.Win32;
using valdetor.SuperLogging;
using System;
using System.IO;
using System.Runtime.Versioning;
using System.ServiceProcess;
using System.Diagnostics;
using System.Threading;

namespace valdetor.Installer
{
    [SupportedOSPlatform("windows")]
    public static partial class WindowsServiceHelper
    {
        /// <summary>
        /// Retrieves the full path to the directory containing the executable for a given Windows Service.
        /// </summary>
        public static string GetServiceDirectory(string serviceName)
        {
            // Blank names are rejected, and every lookup failure below ends in
            // InvalidOperationException.
            if (string.IsNullOrEmpty(serviceName))
                throw new ArgumentException("Service name cannot be null or empty", nameof(serviceName));

            // Try registry method first (most reliable for all services)
            try
            {
                // The service's ImagePath is read from the Service Control Manager's registry key
                // under HKLM.
                string registryPath = $@"SYSTEM\CurrentControlSet\Services\{serviceName}";
                using (RegistryKey serviceKey = Registry.LocalMachine.OpenSubKey(registryPath))
                {
                    if (serviceKey != null)
                    {
                        // ImagePath may contain quotes, a "\??\" prefix or arguments.
                        var imagePath = serviceKey.GetValue("ImagePath") as string;
                        if (!string.IsNullOrEmpty(imagePath))
                        {
                            // The prefix and the quotes are removed, along with any arguments after a
                            // quoted executable path; arguments after an unquoted path are not.
                            var path = CleanupServicePath(imagePath);
                            var directoryPath = Path.GetDirectoryName(path);
                            // The folder must exist on disk; otherwise execution falls through to
                            // the final exception.
                            if (!string.IsNullOrEmpty(directoryPath) && Directory.Exists(directoryPath))
                            {
                                return directoryPath;
                            }
                            else
                            {
                                Log.Information($"Directory '{directoryPath}' does not exist for service '{serviceName}'.");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Registry errors are only logged so that the ServiceController check and the
                // final exception still run.
                Log.Information($"Registry access error: {ex.Message}");
            }

            // If registry approach fails, try ServiceController
            try
            {
                // This is mainly to check if the service exists
                using (var controller = new ServiceController(serviceName))
                {
                }
            }
            catch (Exception ex)
            {
                Log.Information($"ServiceController error: {ex.Message}");
            }
            // Reached whenever the registry did not yield an existing folder, whether or not the
            // service exists.
            throw new InvalidOperationException($"Could not find an existing directory for service '{serviceName}'");
        }
        /// <summary>
        /// Checks if a Windows Service exists in the registry and if its executable path points to an existing directory.
        /// </summary>
        /// <param name="serviceName">The name of the Windows Service to check.</param>
        /// <returns>True if the service exists and its executable directory exists, false otherwise.</returns>
        public static bool DoesServicePathExist(string serviceName)
        {
            if (string.IsNullOrEmpty(serviceName))
                throw new ArgumentException("Service name cannot be null or empty", nameof(serviceName));

            // Wraps GetServiceDirectory so that a missing service or folder becomes false instead
            // of an exception.
            try
            {
                // Use GetServiceDirectory to find the service's directory
                string servicePath = GetServiceDirectory(serviceName);

                // Check if get the directory and if it exists
                return !string.IsNullOrEmpty(servicePath) && Directory.Exists(servicePath);
            }
            catch (Exception ex)
            {
                Log.Information($"Error checking service directory existence for '{serviceName}': {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Checks if a Windows Service is installed on the system.
        /// </summary>
        /// <param name="serviceName">The name of the Windows Service</param>
        /// <returns>True if the service is installed, false otherwise</returns>
        public static bool IsServiceInstalled(string serviceName)
        {
            // A null or empty name returns false here instead of throwing, unlike the other
            // service helpers.
            if (string.IsNullOrEmpty(serviceName))
                return false;

            try
            {
                using (var serviceController = new ServiceController(serviceName))
                {
                    // Accessing the Status property will throw if service doesn't exist
                    var status = serviceController.Status;
                    return true;
                }
            }
            catch
            {
                // Any failure, including access denied, counts as not installed.
                return false;
            }
        }

        /// <summary>
        /// Cleans up a service registry path by removing prefixes and quotes.
        /// </summary>
        private static string CleanupServicePath(string pathString)
        {
            if (string.IsNullOrEmpty(pathString)) return string.Empty;

            // Remove typical prefix and suffix
            if (pathString.StartsWith(@"\??\"))
            {
                // Removes the four-character "\??\" prefix, for example "\??\C:\svc\a.exe" becomes
                // "C:\svc\a.exe".
                pathString = pathString.Substring(4);
            }

            if (pathString.StartsWith("\"") && pathString.IndexOf('"', 1) > 0)
            {
                pathString = pathString.Substring(1, pathString.IndexOf('"', 1) - 1);
            }

            return pathString.Trim('"');
        }


        /// <summary>
        /// Gets the directory from which the current service executable is running.
        /// </summary>
        /// <returns>The current directory where the executable is running.</returns>
        public static string GetCurrentServiceDirectory()
        {
            // This is the base directory of the current process, which for a service is the folder
            // of its executable.
            return AppDomain.CurrentDomain.BaseDirectory;
        }


        /// <summary>
        /// Starts a Windows Service if it's not already running.
        /// </summary>
        /// <param name="serviceName">The name of the Windows Service to start.</param>
        /// <param name="timeout">Timeout period in milliseconds to wait for the service to start (default 30 seconds).</param>
        /// <returns>True if the service was started successfully or was already running, false otherwise.</returns>
        public static bool StartService(string serviceName, int timeout = 30000)
        {
            if (string.IsNullOrEmpty(serviceName))
                throw new ArgumentException("Service name cannot be null or empty", nameof(serviceName));

            try
            {
                using (var controller = new ServiceController(serviceName))
                {
                    // Already running counts as success and no start is issued.
                    if (controller.Status == ServiceControllerStatus.Running)
                    {
                        Log.Information($"Service '{serviceName}' is already running.");
                        return true;
                    }

                    if (controller.Status == ServiceControllerStatus.StartPending)
                    {
                        Log.Information($"Service '{serviceName}' is already starting. Waiting for it to start...");
                        // WaitForStatus throws a timeout exception if the service is still
                        // starting after the limit, and the catch below turns that into false.
                        controller.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMilliseconds(timeout));
                        return true;
                    }

                    Log.Information($"Starting service '{serviceName}'...");
                    // A disabled or failing service throws here, and the catch returns false.
                    controller.Start();
                    controller.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMilliseconds(timeout));
                    Log.Information($"Service '{serviceName}' started successfully.");
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.Information($"Error starting service '{serviceName}': {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Stops a Windows Service if it's currently running.
        /// </summary>
        /// <param name="serviceName">The name of the Windows Service to stop.</param>
        /// <param name="timeout">Timeout period in milliseconds to wait for the service to stop (default 30 seconds).</param>
        /// <returns>True if the service was stopped successfully or was already stopped, false otherwise.</returns>
        public static bool StopService(string serviceName, int timeout = 30000)
        {
            if (string.IsNullOrEmpty(serviceName))
                throw new ArgumentException("Service name cannot be null or empty", nameof(serviceName));

            try
            {
                using (var controller = new ServiceController(serviceName))
                {
                    // Already stopped counts as success and nothing is sent to the service.
                    if (controller.Status == ServiceControllerStatus.Stopped)
                    {
                        Log.Information($"Service '{serviceName}' is already stopped.");
                        return true;
                    }

                    if (controller.Status == ServiceControllerStatus.StopPending)
                    {
                        Log.Information($"Service '{serviceName}' is already stopping. Waiting for it to stop...");
                        controller.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMilliseconds(timeout));
                        // If a pending stop finished in time, no further stop command is sent.
                        if (controller.Status == ServiceControllerStatus.Stopped)
                            return true;
                    }

                    Log.Information($"Stopping service '{serviceName}'...");
                    // Stop throws for a service that cannot accept the command, which ends in
                    // false through the outer catch.
                    controller.Stop();

                    // Try a graceful stop first using the service API.
                    try
                    {
                        // A timeout is caught so execution continues to the forced-kill path
                        // instead of failing at once.
                        controller.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMilliseconds(timeout));
                    }
                    catch (System.ServiceProcess.TimeoutException)
                    {
                        Log.Information($"Timeout waiting for service '{serviceName}' to stop gracefully.");
                    }

                    // If service didn't stop, we need to kill its process
                    if (controller.Status != ServiceControllerStatus.Stopped)
                    {
                        Log.Information($"Service '{serviceName}' did not stop gracefully. Attempting to force stop.");
                        // Zero means no process id could be found, and the method gives up without
                        // killing anything.
                        int processId = GetServiceProcessId(serviceName);
                        if (processId != 0)
                        {
                            try
                            {
                                var process = Process.GetProcessById(processId);
                                // Killing the process may also end other services that share it.
                                process.Kill();
                                process.WaitForExit();
                                Log.Information($"Force killed process {processId} for service '{serviceName}'.");
                                // Allow a moment for SCM to update service status
                                Thread.Sleep(1000);
                                // Refresh is needed because Status would otherwise return the
                                // value cached before the kill.
                                controller.Refresh();
                            }
                            catch (Exception ex)
                            {
                                Log.Information($"Failed to force kill process {processId} for service '{serviceName}': {ex.Message}");
                                return false;
                            }
                        }
                        else
                        {
                            Log.Information($"Could not retrieve process id for service '{serviceName}'.");
                            return false;
                        }
                    }

                    // Final check: if service still isn't marked as Stopped, return false.
                    return controller.Status == ServiceControllerStatus.Stopped;
                }
            }
            catch (Exception ex)
            {
                Log.Information($"Error stopping service '{serviceName}': {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Restarts a Windows Service by stopping it first and then starting it.
        /// </summary>
        /// <param name="serviceName">The name of the Windows Service to restart.</param>
        /// <param name="timeout">Timeout period in milliseconds for each operation (default 30 seconds).</param>
        /// <returns>True if the service was restarted successfully, false otherwise.</returns>
        public static bool RestartService(string serviceName, int timeout = 30000)
        {
            if (string.IsNullOrEmpty(serviceName))
                throw new ArgumentException("Service name cannot be null or empty", nameof(serviceName));

            try
            {
                // First stop the service
                if (!StopService(serviceName, timeout))
                {
                    Log.Information($"Failed to stop service '{serviceName}'. Restart aborted.");
                    return false;
                }

                // Add a short delay to ensure the service is fully stopped
                Thread.Sleep(1000);

                // Then start it again
                if (!StartService(serviceName, timeout))
                {
                    Log.Information($"Failed to start service '{serviceName}' after stopping it.");
                    return false;
                }

                Log.Information($"Service '{serviceName}' restarted successfully.");
                return true;
            }
            catch (Exception ex)
            {
                Log.Information($"Error restarting service '{serviceName}': {ex.Message}");
                return false;
            }
        }
     
        /// <summary>
        /// Gets the current status of a Windows Service.
        /// </summary>
        /// <param name="serviceName">The name of the Windows Service.</param>
        /// <returns>The current status of the service.</returns>
        public static ServiceControllerStatus GetServiceStatus(string serviceName)
        {
            if (string.IsNullOrEmpty(serviceName))
                throw new ArgumentException("Service name cannot be null or empty", nameof(serviceName));

            try
            {
                using (var controller = new ServiceController(serviceName))
                {
                    // Unlike the start and stop helpers, errors here are logged and then rethrown.
                    return controller.Status;
                }
            }
            catch (Exception ex)
            {
                Log.Information($"Error getting status for service '{serviceName}': {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Gets the display name of a Windows Service.
        /// </summary>
        /// <param name="serviceName">The name of the Windows Service.</param>
        /// <returns>The display name of the service.</returns>
        public static string GetServiceDisplayName(string serviceName)
        {
            if (string.IsNullOrEmpty(serviceName))
                throw new ArgumentException("Service name cannot be null or empty", nameof(serviceName));

            try
            {
                using (var controller = new ServiceController(serviceName))
                {
                    // Display name lookup fails for an unknown service and is rethrown after
                    // logging.
                    return controller.DisplayName;
                }
            }
            catch (Exception ex)
            {
                Log.Information($"Error getting display name for service '{serviceName}': {ex.Message}");
                throw;
            }
        }
    }
}
