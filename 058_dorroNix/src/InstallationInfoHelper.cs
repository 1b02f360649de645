/*
 * Collects a read-only snapshot of how far the product is installed on this machine: the IIS site
 * and its pool, the Windows service, five component directories, two registry keys and one machine
 * environment variable. GetInstallationInfo fills one DiagnosticInfo by calling the private
 * readers in a fixed order. The component step reads the site path and service directory found by
 * the earlier steps. Every reader catches its own errors and writes a status text instead, so one
 * missing or unreadable part never stops the rest of the snapshot. FormatSize turns the byte
 * totals into short display strings.
 */
using Microsoft.Web.Administration;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceProcess;

namespace dorroNix
{
	/// <summary>
	/// Information about an installed component (directory).
	/// </summary>
	public class ComponentInfo
	{
		public string Name { get; set; } = "";
		public string Path { get; set; } = "";
		public bool Exists { get; set; }
		/// <summary>
		/// FileCount and SizeBytes stay 0 when the directory is missing or cannot be enumerated, so
		/// a zero does not prove the directory is empty.
		/// </summary>
		public int FileCount { get; set; }
		public long SizeBytes { get; set; }
	}

	/// <summary>
	/// Diagnostic information about valdetor installation state.
	/// </summary>
	public class DiagnosticInfo
	{
		// IIS Site Info
		public bool IISSiteExists { get; set; }
		/// <summary>
		/// Holds the real site name when the site is found, otherwise the IIS_SITE_NAME constant.
		/// </summary>
		public string IISSiteName { get; set; }
		public string IISSiteStatus { get; set; }
		public string IISPhysicalPath { get; set; }
		public bool IISPathExists { get; set; }
		/// <summary>
		/// Starts empty and is replaced only when the site is found.
		/// </summary>
		public List<string> Bindings { get; set; } = new List<string>();

		// App Pool Info
		public bool AppPoolExists { get; set; }
		/// <summary>
		/// Taken from the site's root application when possible, otherwise filled with
		/// APP_POOL_NAME.
		/// </summary>
		public string AppPoolName { get; set; }
		public string AppPoolStatus { get; set; }

		// Windows Service Info
		public bool ServiceInstalled { get; set; }
		public string ServiceName { get; set; }
		public string ServiceDisplayName { get; set; }
		public string ServiceStatus { get; set; }
		public string ServiceStartType { get; set; }
		public string ServiceExePath { get; set; }
		/// <summary>
		/// Stays null when ImagePath is missing, and GetComponentInfo then falls back to its
		/// default service path.
		/// </summary>
		public string ServiceDirectory { get; set; }
		public bool ServicePathExists { get; set; }

		// Components (Service sub-directories)
		public List<ComponentInfo> Components { get; set; } = new List<ComponentInfo>();

		// Registry Info
		public bool InstallPathKeyExists { get; set; }
		/// <summary>
		/// Null when the key exists but has no string "Path" value.
		/// </summary>
		public string RegisteredInstallPath { get; set; }
		public bool ProgramsAndFeaturesRegistered { get; set; }
		public string RegisteredVersion { get; set; }
		public string RegisteredInstallDate { get; set; }

		// Environment Variables
		public string VaultName { get; set; }

		/// <summary>
		/// The Components checks matter only after GetComponentInfo has run. On an empty list both
		/// All calls return true, so a site and service that are both absent give "NOT INSTALLED".
		/// With the site present, the service absent and every directory present, neither full
		/// match holds, giving "PARTIAL".
		/// </summary>
		public string GetOverallStatus()
		{
			if (IISSiteExists && ServiceInstalled && Components.All(c => c.Exists))
				return "INSTALLED";
			if (!IISSiteExists && !ServiceInstalled && Components.All(c => !c.Exists))
				return "NOT INSTALLED";
			return "PARTIAL";
		}
	}

	/// <summary>
	/// Helper class for gathering valdetor installation diagnostic information.
	/// </summary>
	public static class InstallationInfoHelper
	{
		/// <summary>
		/// Names that are looked up case-insensitively in IIS and, for the service and registry, by
		/// exact key path.
		/// </summary>
		public const string IIS_SITE_NAME = "cyraNex";
		public const string APP_POOL_NAME = "cyraNexAppPool";
		public const string SERVICE_NAME = "solvoVex";
		public const string REGISTRY_PATH = @"SOFTWARE\valdetor, inc.\cyraNexEnterprise";
		public const string UNINSTALL_REGISTRY_PATH = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\cyraNex Enterprise";
		public const string ENV_VAR_NAME = "VALDETOR_VAULT_NAME";

		/// <summary>
		/// Gathers comprehensive diagnostic information about valdetor installation.
		/// </summary>
		public static DiagnosticInfo GetInstallationInfo()
		{
			// Order matters: GetComponentInfo builds its paths from IISPhysicalPath and
			// ServiceDirectory, which the two calls before it set.
			var info = new DiagnosticInfo();

			GetIISInfo(info);
			GetServiceInfo(info);
			GetComponentInfo(info);
			GetRegistryInfo(info);
			GetEnvironmentInfo(info);

			return info;
		}

		/// <summary>
		/// Gets IIS site and application pool information.
		/// </summary>
		private static void GetIISInfo(DiagnosticInfo info)
		{
			try
			{
				// ServerManager reads the IIS configuration and is disposed when the method ends.
				using var serverManager = new ServerManager();

				// Check for cyraNex site
				var site = serverManager.Sites
					.Cast<Site>()
					.FirstOrDefault(s => s.Name.Equals(IIS_SITE_NAME, StringComparison.OrdinalIgnoreCase));

				if (site != null)
				{
					info.IISSiteExists = true;
					info.IISSiteName = site.Name;
					info.IISSiteStatus = site.State.ToString();

					// Get physical path from default application
					var defaultApp = site.Applications["/"];
					if (defaultApp != null)
					{
						var rootVirtualDir = defaultApp.VirtualDirectories["/"];
						if (rootVirtualDir != null)
						{
							// Expands variables such as %SystemDrive% so the path can be tested.
							// When the path is null, Directory.Exists returns false.
							info.IISPhysicalPath = rootVirtualDir.PhysicalPath == null ? null : Environment.ExpandEnvironmentVariables(rootVirtualDir.PhysicalPath);
							info.IISPathExists = Directory.Exists(info.IISPhysicalPath);
						}

						// Get app pool from application
						info.AppPoolName = defaultApp.ApplicationPoolName;
					}

					// Get bindings
					info.Bindings = site.Bindings.Select(b =>
						$"{b.Protocol}://{(string.IsNullOrEmpty(b.Host) ? "localhost" : b.Host)}:{b.EndPoint?.Port ?? 80}"
					).ToList();
				}
				else
				{
					info.IISSiteExists = false;
					info.IISSiteName = IIS_SITE_NAME;
					// IISPhysicalPath stays null here, so the component check uses the default
					// website path.
					info.IISSiteStatus = "Not Found";
				}

				// Check for app pool
				var appPool = serverManager.ApplicationPools
					.Cast<ApplicationPool>()
					.FirstOrDefault(p => p.Name.Equals(info.AppPoolName ?? APP_POOL_NAME, StringComparison.OrdinalIgnoreCase));

				// The pool is looked up by the name the site uses when it is known, otherwise by
				// APP_POOL_NAME.
				if (appPool != null)
				{
					info.AppPoolExists = true;
					info.AppPoolStatus = appPool.State.ToString();
				}
				else
				{
					info.AppPoolExists = false;
					info.AppPoolStatus = "Not Found";
					// Keeps a name for display even when neither the site nor the pool was found.
					if (string.IsNullOrEmpty(info.AppPoolName))
					{
						info.AppPoolName = APP_POOL_NAME;
					}
				}
			}
			catch (Exception ex)
			{
				// Any IIS read failure marks both the site and the pool as absent, with the error
				// text kept as the site status.
				info.IISSiteExists = false;
				info.IISSiteStatus = "Error: " + ex.Message;
				info.AppPoolExists = false;
				info.AppPoolStatus = "Error reading IIS";
			}
		}

		/// <summary>
		/// Gets Windows Service information.
		/// </summary>
		private static void GetServiceInfo(DiagnosticInfo info)
		{
			try
			{
				// Set first so the name is present even when a later step throws.
				info.ServiceName = SERVICE_NAME;

				using var sc = new ServiceController(SERVICE_NAME);
				// Set before Status is read. For a missing service, Status throws
				// InvalidOperationException, and the catch below resets this flag to false.
				info.ServiceInstalled = true;
				info.ServiceStatus = sc.Status.ToString();
				info.ServiceDisplayName = sc.DisplayName;

				// Get service details from registry
				var serviceKeyPath = $@"SYSTEM\CurrentControlSet\Services\{SERVICE_NAME}";
				// The executable path and start type come from the service's registry key rather
				// than from ServiceController.
				using var serviceKey = Registry.LocalMachine.OpenSubKey(serviceKeyPath);
				if (serviceKey != null)
				{
					var imagePath = serviceKey.GetValue("ImagePath") as string;
					if (!string.IsNullOrEmpty(imagePath))
					{
						// Remove quotes, and any arguments after a quoted path, and get directory
						info.ServiceExePath = imagePath.StartsWith("\"") ? imagePath.Split('"')[1] : imagePath;
						info.ServicePathExists = File.Exists(info.ServiceExePath);
						// For C:\Program Files\solvoVex\svc.exe this gives C:\Program
						// Files\solvoVex, which becomes the base for the service components.
						info.ServiceDirectory = Path.GetDirectoryName(info.ServiceExePath);
					}

					var startType = serviceKey.GetValue("Start");
					if (startType != null)
					{
						// The cast expects the DWORD that Start holds; values outside 0–4 show as
						// "Unknown".
						info.ServiceStartType = (int)startType switch
						{
							0 => "Boot",
							1 => "System",
							2 => "Automatic",
							3 => "Manual",
							4 => "Disabled",
							_ => "Unknown"
						};
					}
				}
			}
			catch (InvalidOperationException)
			{
				// Service not found
				info.ServiceInstalled = false;
				info.ServiceStatus = "Not Installed";
				info.ServiceName = SERVICE_NAME;
			}
			catch (Exception ex)
			{
				info.ServiceInstalled = false;
				info.ServiceStatus = "Error: " + ex.Message;
			}
		}

		/// <summary>
		/// Gets component directory information (website, service, pipelines, action runner).
		/// </summary>
		private static void GetComponentInfo(DiagnosticInfo info)
		{
			// Replaces the list so that a second call does not add the five entries again.
			info.Components = new List<ComponentInfo>();

			// Get base paths from detected locations or defaults
			var websitePath = info.IISPhysicalPath ?? @"C:\inetpub\wwwroot\cyraNex";
			// Falls back to fixed default locations when the IIS or service step found no path.
			var programBase = info.ServiceDirectory ?? @"C:\Program Files\solvoVex";

			// Check each component directory
			info.Components.Add(CreateComponentInfo("Website", websitePath));
			info.Components.Add(CreateComponentInfo("Configuration", Path.Combine(websitePath, "daltaRex")));
			info.Components.Add(CreateComponentInfo("Service", programBase));
			info.Components.Add(CreateComponentInfo("Dataset Pipelines", Path.Combine(programBase, "jalleTia")));
			info.Components.Add(CreateComponentInfo("Action Runner", Path.Combine(programBase, "galreRex")));
		}

		/// <summary>
		/// Gets install base path from detected service location (parent of service dir).
		/// </summary>
		private static string GetInstallBasePath(DiagnosticInfo info)
		{
			if (!string.IsNullOrEmpty(info.ServiceDirectory))
			{
				// For a ServiceDirectory of C:\Program Files\solvoVex this returns C:\Program
				// Files; with no directory or no parent it returns the Program Files folder.
				var parent = Directory.GetParent(info.ServiceDirectory);
				if (parent != null)
					return parent.FullName;
			}
			return Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
		}

		/// <summary>
		/// Creates component info with directory size.
		/// </summary>
		private static ComponentInfo CreateComponentInfo(string name, string path)
		{
			var info = new ComponentInfo
			{
				Name = name,
				Path = path,
				Exists = Directory.Exists(path)
			};

			if (info.Exists)
			{
				try
				{
					var dir = new DirectoryInfo(path);
					// Walks every nested file once; ToList lets the count and the total come from
					// the same pass.
					var files = dir.EnumerateFiles("*", SearchOption.AllDirectories).ToList();
					info.FileCount = files.Count;
					// If enumeration throws, for example on an inaccessible subfolder, neither
					// value is assigned and both stay 0.
					info.SizeBytes = files.Sum(f => f.Length);
				}
				catch
				{
					// Ignore errors during size calculation
				}
			}

			return info;
		}

		/// <summary>
		/// Gets registry information.
		/// </summary>
		private static void GetRegistryInfo(DiagnosticInfo info)
		{
			// Check install path registry
			try
			{
				// OpenSubKey returns null for a missing key, so the flag stays false without an
				// exception.
				using var installKey = Registry.LocalMachine.OpenSubKey(REGISTRY_PATH);
				if (installKey != null)
				{
					info.InstallPathKeyExists = true;
					info.RegisteredInstallPath = installKey.GetValue("Path") as string;
				}
			}
			catch
			{
				// Registry access error
				info.InstallPathKeyExists = false;
			}

			// Check Programs and Features registry
			try
			{
				// Kept in its own try so a failure on the first key does not skip this one.
				using var uninstallKey = Registry.LocalMachine.OpenSubKey(UNINSTALL_REGISTRY_PATH);
				if (uninstallKey != null)
				{
					info.ProgramsAndFeaturesRegistered = true;
					info.RegisteredVersion = uninstallKey.GetValue("DisplayVersion") as string;
					info.RegisteredInstallDate = uninstallKey.GetValue("InstallDate") as string;
				}
			}
			catch
			{
				// Registry access error
				info.ProgramsAndFeaturesRegistered = false;
			}
		}

		/// <summary>
		/// Gets environment variable information.
		/// </summary>
		private static void GetEnvironmentInfo(DiagnosticInfo info)
		{
			try
			{
				// The Machine target reads the system-wide value, not this process's own
				// environment block.
				info.VaultName = Environment.GetEnvironmentVariable(ENV_VAR_NAME, EnvironmentVariableTarget.Machine);
				if (string.IsNullOrEmpty(info.VaultName))
				{
					// Placeholders replace null or empty values so the display code always gets
					// text.
					info.VaultName = "(not set)";
				}
			}
			catch
			{
				info.VaultName = "(error reading)";
			}
		}

		/// <summary>
		/// Formats a size in bytes to a human-readable string.
		/// </summary>
		public static string FormatSize(long bytes)
		{
			// Trace: 1536 bytes divides once to 1.5, giving "1.5 KB"; 500 stays "500 B".
			string[] sizes = { "B", "KB", "MB", "GB" };
			int order = 0;
			double size = bytes;

			// Stops at GB, so 2 TB is shown as "2048 GB"; negative input never enters the loop.
			while (size >= 1024 && order < sizes.Length - 1)
			{
				order++;
				size /= 1024;
			}

			// "0.#" shows at most one decimal, so 1.25 becomes "1.3".
			return $"{size:0.#} {sizes[order]}";
		}
	}
}
