using System;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Threading;
using valdetor.SuperLogging;

namespace dorroNix
{
	public static partial class WindowsServiceHelper
	{
		/// <summary>
		/// The default service name the installer uses when no other name is supplied.
		/// </summary>
		public const string DefaultServiceName = "solvoVex";

		/// <summary>
		/// Only the registry ImagePath can produce a directory. The ServiceController step only
		/// logs whether the service is known and always falls through to the throw.
		/// </summary>
		public static string GetServiceDirectory(string serviceName)
		{
			if (string.IsNullOrEmpty(serviceName))
				throw new ArgumentException("Service name cannot be null or empty", nameof(serviceName));

			// Strategy 1: Try to get path from registry (most reliable for installed services)
			try
			{
				var registryPath = $"SYSTEM\\CurrentControlSet\\Services\\{serviceName}";
				using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(registryPath))
				{
					if (key != null)
					{
						var imagePath = key.GetValue("ImagePath") as string;
						if (!string.IsNullOrEmpty(imagePath))
						{
							// ImagePath may be quoted or carry an NT prefix; both are removed
							// before the directory is taken, along with any arguments after a
							// quoted path. Arguments after an unquoted path are not split off.
							var directory = Path.GetDirectoryName(CleanupServicePath(imagePath));
							if (!string.IsNullOrEmpty(directory) && Directory.Exists(directory))
								return directory;
							else
								Log.Information($"Directory '{directory}' does not exist for service '{serviceName}'.");
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Information($"Registry access error: {ex.Message}");
			}

			// Strategy 2: Try to create ServiceController for the service
			try
			{
				using (var serviceController = new ServiceController(serviceName))
				{
				}
			}
			catch (Exception ex)
			{
				Log.Information($"ServiceController error: {ex.Message}");
			}

			// Strategy 3: If we reach here, something is wrong
			// Last resort: throw exception instead of guessing
			throw new InvalidOperationException($"Could not find an existing directory for service '{serviceName}'");
		}


		/// <summary>
		/// Checks whether the service binary directory for the given Windows service exists on disk.
		/// </summary>
		/// <param name="serviceName">The name of the Windows service.</param>
		/// <returns>True if the directory exists; otherwise, false.</returns>
		public static bool DoesServicePathExist(string serviceName)
		{
			// Turns every lookup failure from GetServiceDirectory into false.
			if (string.IsNullOrEmpty(serviceName))
				throw new ArgumentException("Service name cannot be null or empty", nameof(serviceName));

			try
			{
				var directory = GetServiceDirectory(serviceName);
				return !string.IsNullOrEmpty(directory) && Directory.Exists(directory);
			}
			catch (Exception ex)
			{
				Log.Information($"Error checking service directory existence for '{serviceName}': {ex.Message}");
				return false;
			}
		}

		private static string CleanupServicePath(string pathString)
		{
			if (string.IsNullOrEmpty(pathString)) return string.Empty;

			// Remove NT path prefix
			if (pathString.StartsWith(@"\??\"))
				pathString = pathString.Substring(4);

			if (pathString.StartsWith("\"") && pathString.IndexOf('"', 1) > 0)
				pathString = pathString.Substring(1, pathString.IndexOf('"', 1) - 1);

			// Remove surrounding quotes if any
			return pathString.Trim('"');
		}

		/// <summary>
		/// This is the setup program's own folder, not the installed service's folder; use
		/// GetServiceDirectory for that.
		/// </summary>
		public static string GetCurrentServiceDirectory()
		{
			// Get the directory where the setup executable is running from
			return AppDomain.CurrentDomain.BaseDirectory;
		}

		public static bool StartService(string serviceName, int timeout = 30000)
		{
			if (string.IsNullOrEmpty(serviceName))
				throw new ArgumentException("Service name cannot be null or empty", nameof(serviceName));

			try
			{
				using (var serviceController = new ServiceController(serviceName))
				{
					// Check current status
					if (serviceController.Status == ServiceControllerStatus.Running)
					{
						Log.Information($"Service '{serviceName}' is already running.");
						return true;
					}

					// If the service is starting, wait for it to start
					if (serviceController.Status == ServiceControllerStatus.StartPending)
					{
						Log.Information($"Service '{serviceName}' is already starting. Waiting for it to start...");
						// A timeout throws System.ServiceProcess.TimeoutException, which the catch
						// below turns into false.
						serviceController.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMilliseconds(timeout));
						return true;
					}

					// Start the service
					Log.Information($"Starting service '{serviceName}'...");
					serviceController.Start();
					serviceController.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMilliseconds(timeout));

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

		public static bool StopService(string serviceName, int timeout = 30000)
		{
			if (string.IsNullOrEmpty(serviceName))
				throw new ArgumentException("Service name cannot be null or empty", nameof(serviceName));

			try
			{
				using (var serviceController = new ServiceController(serviceName))
				{
					// Check current status
					if (serviceController.Status == ServiceControllerStatus.Stopped)
					{
						Log.Information($"Service '{serviceName}' is already stopped.");
						return true;
					}

					if (serviceController.Status == ServiceControllerStatus.StopPending)
					{
						Log.Information($"Service '{serviceName}' is already stopping. Waiting for it to stop...");
						serviceController.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMilliseconds(timeout));
						// If the service is still stopping after the wait, a new Stop request is
						// sent below, which can throw while a stop is already pending.
						if (serviceController.Status == ServiceControllerStatus.Stopped)
							return true;
					}

					// Stop the service
					Log.Information($"Stopping service '{serviceName}'...");
					serviceController.Stop();

					try
					{
						serviceController.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMilliseconds(timeout));
					}
					catch (System.ServiceProcess.TimeoutException)
					{
						Log.Information($"Timeout waiting for service '{serviceName}' to stop gracefully.");
					}

					// Cached status is used here, and Status refreshes only inside WaitForStatus,
					// so a timeout leaves the last polled value.
					if (serviceController.Status != ServiceControllerStatus.Stopped)
					{
						Log.Information($"Service '{serviceName}' did not stop gracefully. Attempting to force stop.");

						// A process id of 0 means the service process could not be found, and the
						// method gives up without killing anything.
						var processId = GetServiceProcessId(serviceName);
						if (processId != 0)
						{
							try
							{
								var process = Process.GetProcessById(processId);
								// Kills the whole service process, so other services sharing that
								// process also stop. WaitForExit has no timeout here.
								process.Kill();
								process.WaitForExit();
								Log.Information($"Force killed process {processId} for service '{serviceName}'.");
								// Allow a moment for SCM to update service status
								Thread.Sleep(1000);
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

					// The status is refreshed so that a forced kill is reflected in the result.
					serviceController.Refresh();
					return serviceController.Status == ServiceControllerStatus.Stopped;
				}
			}
			catch (Exception ex)
			{
				Log.Information($"Error stopping service '{serviceName}': {ex.Message}");
				return false;
			}
		}


		public static bool RestartService(string serviceName, int timeout = 30000)
		{
			if (string.IsNullOrEmpty(serviceName))
				throw new ArgumentException("Service name cannot be null or empty", nameof(serviceName));

			try
			{
				// Stop the service
				if (!StopService(serviceName, timeout))
				{
					Log.Information($"Failed to stop service '{serviceName}'. Restart aborted.");
					return false;
				}

				// Wait a moment for the service to fully release resources
				Thread.Sleep(1000);

				// Start the service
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

		public static ServiceControllerStatus GetServiceStatus(string serviceName)
		{
			if (string.IsNullOrEmpty(serviceName))
				throw new ArgumentException("Service name cannot be null or empty", nameof(serviceName));

			try
			{
				using (var serviceController = new ServiceController(serviceName))
				{
					return serviceController.Status;
				}
			}
			catch (Exception ex)
			{
				Log.Information($"Error getting status for service '{serviceName}': {ex.Message}");
				// The error is logged and then rethrown, so callers must handle a missing service
				// themselves.
				throw;
			}
		}

		public static bool ServiceExists(string serviceName)
		{
			if (string.IsNullOrEmpty(serviceName))
				return false;

			try
			{
				using (var serviceController = new ServiceController(serviceName))
				{
					// This will throw an exception if the service doesn't exist
					_ = serviceController.Status;
					return true;
				}
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Installs a Windows service using sc.exe
		/// </summary>
		/// <param name="serviceName">Name of the service</param>
		/// <param name="displayName">Display name shown in Services console</param>
		/// <param name="description">Service description</param>
		/// <param name="exePath">Full path to the service executable</param>
		/// <param name="startType">Start type: "auto", "demand", "disabled", "delayed-auto"</param>
		/// <param name="progress">Progress reporting interface</param>
		/// <returns>True if installation successful, false otherwise</returns>
		public static bool InstallService(string serviceName, string displayName, string description, string exePath, string startType = "delayed-auto", IProgress<string> progress = null)
		{
			if (string.IsNullOrEmpty(serviceName))
				throw new ArgumentException("Service name cannot be null or empty", nameof(serviceName));

			if (string.IsNullOrEmpty(exePath))
				throw new ArgumentException("Executable path cannot be null or empty", nameof(exePath));

			try
			{
				// Check if service already exists
				if (ServiceExists(serviceName))
				{
					if (progress != null)
						progress.Report($"Service '{serviceName}' already exists");
					return true;
				}

				// Verify executable exists
				if (!File.Exists(exePath))
				{
					if (progress != null)
						progress.Report($"ERROR: Executable not found: {exePath}");
					return false;
				}

				if (progress != null)
					progress.Report($"Installing service '{serviceName}'...");

				// Create the service using sc.exe
				var startInfo = new ProcessStartInfo
				{
					FileName = "sc.exe",
					UseShellExecute = false,
					RedirectStandardOutput = true,
					RedirectStandardError = true,
					CreateNoWindow = true
				};
				startInfo.ArgumentList.Add("create");
				startInfo.ArgumentList.Add(serviceName);
				// sc.exe expects each "option=" and its value as separate arguments, with the
				// value following the equals sign after a space.
				startInfo.ArgumentList.Add("binPath=");
				// Note: binPath must be quoted to handle spaces in path
				startInfo.ArgumentList.Add($"\"{exePath}\"");
				startInfo.ArgumentList.Add("DisplayName=");
				startInfo.ArgumentList.Add(displayName ?? string.Empty);
				startInfo.ArgumentList.Add("start=");
				startInfo.ArgumentList.Add(startType ?? string.Empty);

				using (var process = Process.Start(startInfo))
				{
					// Stdout is read fully before stderr. Heavy stderr output could block sc.exe
					// before stdout closes, but sc.exe writes little.
					var output = process.StandardOutput.ReadToEnd();
					var error = process.StandardError.ReadToEnd();
					process.WaitForExit();

					if (process.ExitCode != 0)
					{
						Log.Error($"sc create failed: {error} {output}");
						if (progress != null)
							progress.Report($"ERROR installing service: {error}");
						return false;
					}
				}

				if (progress != null)
					progress.Report($"Service '{serviceName}' created");

				// Set the service description
				if (!string.IsNullOrEmpty(description))
				{
					// The same ProcessStartInfo is reused with stdout and stderr still redirected,
					// but the streams are never read here.
					startInfo.ArgumentList.Clear();
					startInfo.ArgumentList.Add("description");
					startInfo.ArgumentList.Add(serviceName);
					startInfo.ArgumentList.Add(description);

					using (var process = Process.Start(startInfo))
					{
						// The exit code of the description call is ignored; a failure here still
						// counts the install as successful.
						process.WaitForExit();
					}

					if (progress != null)
						progress.Report($"Service description set");
				}

				// Configure service recovery options - restart on failure
				// First failure: restart after 1 minute
				// Second failure: restart after 1 minute
				// Subsequent failures: restart after 1 minute
				// Reset failure count after 1 day
				ConfigureServiceRecovery(serviceName, progress);

				Log.Information($"Installed Windows service: {serviceName}");
				return true;
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"Error installing service '{serviceName}'");
				if (progress != null)
					progress.Report($"ERROR: {ex.Message}");
				return false;
			}
		}

		/// <summary>
		/// Configures service recovery options to restart on failure
		/// </summary>
		private static void ConfigureServiceRecovery(string serviceName, IProgress<string> progress = null)
		{
			try
			{
				// Configure failure actions: restart after 1 minute for all failure types
				var startInfo = new ProcessStartInfo
				{
					FileName = "sc.exe",
					UseShellExecute = false,
					RedirectStandardOutput = true,
					RedirectStandardError = true,
					CreateNoWindow = true
				};
				startInfo.ArgumentList.Add("failure");
				startInfo.ArgumentList.Add(serviceName);
				startInfo.ArgumentList.Add("reset=");
				// 86400 seconds is one day, after which the failure count resets.
				startInfo.ArgumentList.Add("86400");
				startInfo.ArgumentList.Add("actions=");
				// Three restart actions, each with a 60000 ms (one minute) delay, one for each of
				// the first three failures.
				startInfo.ArgumentList.Add("restart/60000/restart/60000/restart/60000");

				using (var process = Process.Start(startInfo))
				{
					process.WaitForExit();

					if (process.ExitCode == 0 && progress != null)
					{
						progress.Report($"Service recovery actions configured (restart on failure)");
					}
				}
			}
			catch (Exception ex)
			{
				// Don't fail the installation if we can't set recovery options
				Log.Information($"Could not configure service recovery: {ex.Message}");
			}
		}

		/// <summary>
		/// Updates the service to use different credentials
		/// </summary>
		/// <param name="serviceName">Name of the service</param>
		/// <param name="username">User account to run under (e.g., "LocalSystem", "DOMAIN\user", or ".\username")</param>
		/// <param name="password">Password for the account (empty for LocalSystem)</param>
		/// <returns>True if update successful, false otherwise</returns>
		public static bool UpdateServiceCredentials(string serviceName, string username, string password)
		{
			if (string.IsNullOrEmpty(serviceName))
				throw new ArgumentException("Service name cannot be null or empty", nameof(serviceName));

			if (string.IsNullOrEmpty(username))
				throw new ArgumentException("Username cannot be null or empty", nameof(username));

			try
			{
				if (!ServiceExists(serviceName))
				{
					Log.Warning($"Service '{serviceName}' not found");
					return false;
				}

				// Stop the service before updating credentials
				StopService(serviceName);
				Thread.Sleep(1000);

				var startInfo = new ProcessStartInfo
				{
					FileName = "sc.exe",
					UseShellExecute = false,
					RedirectStandardOutput = true,
					RedirectStandardError = true,
					CreateNoWindow = true
				};

				// Update service credentials
				startInfo.ArgumentList.Add("config");
				startInfo.ArgumentList.Add(serviceName);
				startInfo.ArgumentList.Add("obj=");
				if (username.Equals("LocalSystem", StringComparison.OrdinalIgnoreCase))
				{
					// LocalSystem doesn't need a password
					startInfo.ArgumentList.Add("LocalSystem");
				}
				else
				{
					// For other accounts, include username and password
					startInfo.ArgumentList.Add(username);
					startInfo.ArgumentList.Add("password=");
					// A null password is sent as an empty string and does not fall back to any
					// stored password.
					startInfo.ArgumentList.Add(password ?? string.Empty);
				}

				using (var process = Process.Start(startInfo))
				{
					var output = process.StandardOutput.ReadToEnd();
					var error = process.StandardError.ReadToEnd();
					process.WaitForExit();

					if (process.ExitCode != 0)
					{
						Log.Error($"sc config failed: {error} {output}");
						return false;
					}
				}

				Log.Information($"Updated service '{serviceName}' credentials to: {username}");

				// Try to start the service (it may fail if port is still in use)
				// Don't treat failure as fatal - the credentials were updated successfully
				StartService(serviceName);

				return true;
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"Error updating service credentials for '{serviceName}'");
				return false;
			}
		}
		/// <summary>
		/// Uninstalls a Windows service using sc.exe
		/// </summary>
		/// <param name="serviceName">Name of the service to uninstall</param>
		/// <param name="progress">Progress reporting interface</param>
		/// <returns>True if uninstall successful, false otherwise</returns>
		public static bool UninstallService(string serviceName, IProgress<string> progress = null)
		{
			if (string.IsNullOrEmpty(serviceName))
				throw new ArgumentException("Service name cannot be null or empty", nameof(serviceName));

			try
			{
				// Check if service exists
				if (!ServiceExists(serviceName))
				{
					if (progress != null)
						progress.Report($"Service '{serviceName}' not found (already uninstalled?)");
					// A service that does not exist counts as already uninstalled and returns
					// true.
					return true;
				}

				// Stop service first
				if (progress != null)
					progress.Report($"Stopping service '{serviceName}'...");

				// The stop result is ignored, and sc delete runs even if the service is still
				// running after the two-second pause.
				StopService(serviceName);
				Thread.Sleep(2000); // Give it time to stop

				// Uninstall service
				if (progress != null)
					progress.Report($"Uninstalling service '{serviceName}'...");

				var startInfo = new ProcessStartInfo
				{
					FileName = "sc.exe",
					UseShellExecute = false,
					RedirectStandardOutput = true,
					RedirectStandardError = true,
					CreateNoWindow = true
				};
				startInfo.ArgumentList.Add("delete");
				startInfo.ArgumentList.Add(serviceName);

				using (var process = Process.Start(startInfo))
				{
					var output = process.StandardOutput.ReadToEnd();
					var error = process.StandardError.ReadToEnd();
					process.WaitForExit();

					if (process.ExitCode != 0)
					{
						// Check if service is marked for deletion (needs reboot)
						if (output.Contains("MARKED_FOR_DELETE") || error.Contains("MARKED_FOR_DELETE"))
						{
							if (progress != null)
								progress.Report($"Service marked for deletion (will complete after reboot)");
							return true;
						}

						Log.Error($"sc delete failed: {error} {output}");
						if (progress != null)
							progress.Report($"ERROR uninstalling service: {error}");
						return false;
					}
				}

				if (progress != null)
					progress.Report($"Service '{serviceName}' uninstalled successfully");

				Log.Information($"Uninstalled Windows service: {serviceName}");
				return true;
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"Error uninstalling service '{serviceName}'");
				if (progress != null)
					progress.Report($"ERROR: {ex.Message}");
				return false;
			}
		}
	}
}
