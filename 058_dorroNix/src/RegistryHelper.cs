using System;
using System.Runtime.Versioning;
using System.IO;
using valdetor.SuperLogging;
using Microsoft.Win32;

namespace dorroNix
{
	/// <summary>
	/// Helper class for registry operations on Windows
	/// </summary>
	public static class RegistryHelper
	{
		/// <summary>
		/// Registry path for Windows Programs and Features
		/// </summary>
		private const string UninstallRegistryPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

		/// <summary>
		/// Registry path for valdetor application settings
		/// </summary>
		private const string ValdetorRegistryPath = @"SOFTWARE\valdetor, inc.";

		/// <summary>
		/// Default installation paths
		/// </summary>
		public const string DefaultWebsitePath = @"C:\inetpub\wwwroot\cyraNex";
		public const string DefaultServicePath = @"C:\Program Files\solvoVex";

		/// <summary>
		/// Name used for the Programs and Features entry
		/// </summary>
		public const string AppRegistryName = "cyraNex Enterprise";

		/// <summary>
		/// Register cyraNex Enterprise in Windows Programs and Features
		/// </summary>
		/// <param name="appName">Application display name</param>
		/// <param name="installPath">Installation path</param>
		/// <param name="uninstallCommand">Command to uninstall</param>
		/// <param name="version">Application version</param>
		/// <param name="publisher">Publisher name</param>
		/// <param name="iconPath">Path to application icon</param>
		/// <param name="estimatedSizeKB">Estimated size in KB</param>
		/// <param name="progress">Progress reporter</param>
		/// <returns>True if successful</returns>
		public static bool RegisterInProgramsAndFeatures(
			string appName,
			string installPath,
			string uninstallCommand,
			string version,
			string publisher = "valdetor, inc.",
			string iconPath = null,
			int estimatedSizeKB = 500000,
			IProgress<string> progress = null)
		{
			if (string.IsNullOrWhiteSpace(appName))
			{
				throw new ArgumentException("Application name cannot be null or empty", nameof(appName));
			}

			try
			{
				progress?.Report($"Registering '{appName}' in Programs & Features...");

				// appName is used directly as the subkey name, so the same name must be passed to
				// Unregister and IsRegistered to find the entry.
				string uninstallKeyPath = $@"{UninstallRegistryPath}\{appName}";

				// CreateSubKey opens an existing key or creates one, so running setup again
				// overwrites the values in place and adds no duplicate entry.
				using (var key = Registry.LocalMachine.CreateSubKey(uninstallKeyPath))
				{
					if (key == null)
					{
						progress?.Report("ERROR: Could not create registry key");
						return false;
					}

					key.SetValue("DisplayName", appName);
					key.SetValue("DisplayVersion", version);
					key.SetValue("Publisher", publisher);
					key.SetValue("InstallLocation", installPath);
					key.SetValue("UninstallString", uninstallCommand);
					// Programs and Features expects InstallDate as yyyyMMdd, for example 20240315.
					// This differs from the format used by SetInstallPath.
					key.SetValue("InstallDate", DateTime.Now.ToString("yyyyMMdd"));
					// EstimatedSize is read as kilobytes, so the default 500000 shows as about 488
					// MB.
					key.SetValue("EstimatedSize", estimatedSizeKB, RegistryValueKind.DWord);
					// NoModify and NoRepair hide the Change and Repair buttons, leaving only
					// Uninstall.
					key.SetValue("NoModify", 1, RegistryValueKind.DWord);
					key.SetValue("NoRepair", 1, RegistryValueKind.DWord);

					// DisplayIcon is written only when the file exists at registration time.
					// Otherwise the entry shows the default icon.
					if (!string.IsNullOrWhiteSpace(iconPath) && File.Exists(iconPath))
					{
						key.SetValue("DisplayIcon", iconPath);
					}

					// Additional metadata
					key.SetValue("URLInfoAbout", "https://vendor.example");
					key.SetValue("HelpLink", "https://vendor.example/docs/");
					key.SetValue("Contact", "support@vendor.example");
				}

				progress?.Report("Registered in Programs & Features");
				Log.Information($"Registered {appName} in Programs & Features");
				return true;
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error registering in Programs & Features");
				progress?.Report($"ERROR: {ex.Message}");
				return false;
			}
		}

		/// <summary>
		/// Unregister from Windows Programs and Features
		/// </summary>
		/// <param name="appName">Application name to remove</param>
		/// <param name="progress">Progress reporter</param>
		/// <returns>True if successful</returns>
		public static bool UnregisterFromProgramsAndFeatures(
			string appName,
			IProgress<string> progress = null)
		{
			if (string.IsNullOrWhiteSpace(appName))
			{
				throw new ArgumentException("Application name cannot be null or empty", nameof(appName));
			}

			try
			{
				progress?.Report($"Removing '{appName}' from Programs & Features...");

				using (var uninstallKey = Registry.LocalMachine.OpenSubKey(UninstallRegistryPath, true))
				{
					// A missing Uninstall root is skipped, and the method still returns true.
					if (uninstallKey != null)
					{
						try
						{
							// Passing false means a missing subkey is not an error, so removal
							// succeeds whether or not the entry was there.
							uninstallKey.DeleteSubKeyTree(appName, false);
						}
						catch (ArgumentException)
						{
							// Subkey doesn't exist
						}
					}
				}

				progress?.Report("Removed from Programs & Features");
				Log.Information($"Unregistered {appName} from Programs & Features");
				return true;
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error unregistering from Programs & Features");
				progress?.Report($"ERROR: {ex.Message}");
				return false;
			}
		}

		/// <summary>
		/// Check if cyraNex is registered in Programs and Features
		/// </summary>
		/// <param name="appName">Application name to check</param>
		/// <returns>True if registered</returns>
		public static bool IsRegisteredInProgramsAndFeatures(string appName)
		{
			if (string.IsNullOrWhiteSpace(appName))
			{
				return false;
			}

			try
			{
				string uninstallKeyPath = $@"{UninstallRegistryPath}\{appName}";

				using (var key = Registry.LocalMachine.OpenSubKey(uninstallKeyPath))
				{
					return key != null;
				}
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Set cyraNex installation path in registry
		/// </summary>
		/// <param name="installPath">Installation path</param>
		/// <param name="progress">Progress reporter</param>
		/// <returns>True if successful</returns>
		public static bool SetInstallPath(string installPath, IProgress<string> progress = null)
		{
			try
			{
				progress?.Report("Saving installation path to registry...");

				string registryKeyPath = $@"{ValdetorRegistryPath}\cyraNexEnterprise";

				// Writing under HKLM needs an elevated process. Without it, CreateSubKey throws
				// and false is returned.
				using (var key = Registry.LocalMachine.CreateSubKey(registryKeyPath))
				{
					if (key == null)
					{
						progress?.Report("ERROR: Could not create registry key");
						return false;
					}

					key.SetValue("Path", installPath);
					key.SetValue("InstallDate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
				}

				progress?.Report("Installation path saved to registry");
				Log.Information($"Set install path in registry: {installPath}");
				return true;
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error setting install path in registry");
				progress?.Report($"ERROR: {ex.Message}");
				return false;
			}
		}

		/// <summary>
		/// Get cyraNex installation path from registry
		/// </summary>
		/// <returns>Installation path, or null if not found</returns>
		public static string GetInstallPath()
		{
			try
			{
				string registryKeyPath = $@"{ValdetorRegistryPath}\cyraNexEnterprise";

				using (var key = Registry.LocalMachine.OpenSubKey(registryKeyPath))
				{
					// A missing key, a missing value, or a value that is not a string all give
					// null.
					return key?.GetValue("Path") as string;
				}
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Remove cyraNex from registry
		/// </summary>
		/// <param name="progress">Progress reporter</param>
		/// <returns>True if successful</returns>
		public static bool RemoveInstallPath(IProgress<string> progress = null)
		{
			try
			{
				progress?.Report("Removing installation path from registry...");

				using (var key = Registry.LocalMachine.OpenSubKey(ValdetorRegistryPath, true))
				{
					if (key != null)
					{
						try
						{
							key.DeleteSubKeyTree("cyraNexEnterprise", false);
						}
						catch (ArgumentException)
						{
							// Subkey doesn't exist
						}
					}
				}

				progress?.Report("Installation path removed from registry");
				Log.Information("Removed install path from registry");
				return true;
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error removing install path from registry");
				progress?.Report($"ERROR: {ex.Message}");
				return false;
			}
		}

		/// <summary>
		/// Set system environment variable (permanent)
		/// </summary>
		/// <param name="name">Variable name</param>
		/// <param name="value">Variable value</param>
		/// <param name="progress">Progress reporter</param>
		/// <returns>True if successful</returns>
		public static bool SetSystemEnvironmentVariable(string name, string value, IProgress<string> progress = null)
		{
			if (string.IsNullOrWhiteSpace(name))
			{
				throw new ArgumentException("Variable name cannot be null or empty", nameof(name));
			}

			try
			{
				progress?.Report($"Setting environment variable '{name}'...");

				// Machine scope writes the variable to the system environment in the registry and
				// broadcasts the change. The current process's own environment block does not
				// change.
				Environment.SetEnvironmentVariable(name, value, EnvironmentVariableTarget.Machine);

				progress?.Report($"Environment variable '{name}' set to '{value}'");
				Log.Information($"Set system environment variable: {name}={value}");
				return true;
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"Error setting environment variable '{name}'");
				progress?.Report($"ERROR: {ex.Message}");
				return false;
			}
		}

		/// <summary>
		/// Get system environment variable value
		/// </summary>
		/// <param name="name">Variable name</param>
		/// <returns>Variable value, or null if not found</returns>
		public static string GetSystemEnvironmentVariable(string name)
		{
			try
			{
				// Read errors such as access denied come back as null, the same as an unset
				// variable.
				return Environment.GetEnvironmentVariable(name, EnvironmentVariableTarget.Machine);
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Remove system environment variable (permanent)
		/// </summary>
		/// <param name="name">Variable name</param>
		/// <param name="progress">Progress reporter</param>
		/// <returns>True if successful</returns>
		public static bool RemoveSystemEnvironmentVariable(string name, IProgress<string> progress = null)
		{
			if (string.IsNullOrWhiteSpace(name))
			{
				throw new ArgumentException("Variable name cannot be null or empty", nameof(name));
			}

			try
			{
				progress?.Report($"Removing environment variable '{name}'...");

				// Setting the value to null deletes the variable at machine scope.
				Environment.SetEnvironmentVariable(name, null, EnvironmentVariableTarget.Machine);

				progress?.Report($"Environment variable '{name}' removed");
				Log.Information($"Removed system environment variable: {name}");
				return true;
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"Error removing environment variable '{name}'");
				progress?.Report($"ERROR: {ex.Message}");
				return false;
			}
		}

		/// <summary>
		/// Get website installation path from registry
		/// </summary>
		/// <returns>Website path, or default if not found</returns>
		public static string GetWebsitePath()
		{
			try
			{
				string registryKeyPath = $@"{ValdetorRegistryPath}\cyraNexEnterprise";

				using (var key = Registry.LocalMachine.OpenSubKey(registryKeyPath))
				{
					// An empty string stored in the registry is treated as absent, so the default
					// path is returned.
					string path = key?.GetValue("WebsitePath") as string;
					if (!string.IsNullOrEmpty(path))
					{
						return path;
					}
				}
			}
			catch
			{
				// Fall through to default
			}

			return DefaultWebsitePath;
		}

		/// <summary>
		/// Get service installation path from registry
		/// </summary>
		/// <returns>Service path, or default if not found</returns>
		public static string GetServicePath()
		{
			try
			{
				string registryKeyPath = $@"{ValdetorRegistryPath}\cyraNexEnterprise";

				using (var key = Registry.LocalMachine.OpenSubKey(registryKeyPath))
				{
					string path = key?.GetValue("ServicePath") as string;
					if (!string.IsNullOrEmpty(path))
					{
						return path;
					}
				}
			}
			catch
			{
				// Fall through to default
			}

			return DefaultServicePath;
		}

		/// <summary>
		/// Save website path to registry
		/// </summary>
		/// <param name="path">Website installation path</param>
		/// <param name="progress">Progress reporter</param>
		/// <returns>True if successful</returns>
		public static bool SetWebsitePath(string path, IProgress<string> progress = null)
		{
			try
			{
				progress?.Report("Saving website path to registry...");

				string registryKeyPath = $@"{ValdetorRegistryPath}\cyraNexEnterprise";

				using (var key = Registry.LocalMachine.CreateSubKey(registryKeyPath))
				{
					if (key == null)
					{
						progress?.Report("ERROR: Could not create registry key");
						return false;
					}

					// Only WebsitePath is written. Path, ServicePath and InstallDate in the same
					// key are kept.
					key.SetValue("WebsitePath", path);
					progress?.Report("Website path saved to registry");
					Log.Information($"Set website path in registry: {path}");
					return true;
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error setting website path in registry");
				progress?.Report($"ERROR: {ex.Message}");
				return false;
			}
		}

		/// <summary>
		/// Save service path to registry
		/// </summary>
		/// <param name="path">Service installation path</param>
		/// <param name="progress">Progress reporter</param>
		/// <returns>True if successful</returns>
		public static bool SetServicePath(string path, IProgress<string> progress = null)
		{
			try
			{
				progress?.Report("Saving service path to registry...");

				string registryKeyPath = $@"{ValdetorRegistryPath}\cyraNexEnterprise";

				using (var key = Registry.LocalMachine.CreateSubKey(registryKeyPath))
				{
					if (key == null)
					{
						progress?.Report("ERROR: Could not create registry key");
						return false;
					}

					key.SetValue("ServicePath", path);
					progress?.Report("Service path saved to registry");
					Log.Information($"Set service path in registry: {path}");
					return true;
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error setting service path in registry");
				progress?.Report($"ERROR: {ex.Message}");
				return false;
			}
		}

		/// <summary>
		/// Check if website path exists in registry
		/// </summary>
		public static bool HasWebsitePath()
		{
			try
			{
				string registryKeyPath = $@"{ValdetorRegistryPath}\cyraNexEnterprise";

				using (var key = Registry.LocalMachine.OpenSubKey(registryKeyPath))
				{
					// A missing key, a missing value, or an empty value all count as having no
					// path, which matches GetWebsitePath falling back to the default.
					return !string.IsNullOrEmpty(key?.GetValue("WebsitePath") as string);
				}
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Check if service path exists in registry
		/// </summary>
		public static bool HasServicePath()
		{
			try
			{
				string registryKeyPath = $@"{ValdetorRegistryPath}\cyraNexEnterprise";

				using (var key = Registry.LocalMachine.OpenSubKey(registryKeyPath))
				{
					return !string.IsNullOrEmpty(key?.GetValue("ServicePath") as string);
				}
			}
			catch
			{
				return false;
			}
		}
	}
}
