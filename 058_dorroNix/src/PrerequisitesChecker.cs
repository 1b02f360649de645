/*
 * Runs four environment checks before installing cyraNex and turns their outcomes into a console
 * report. The checks cover administrator rights, a Windows NT 10 or later system, an IIS service
 * registration, and an ASP.NET Core 8 shared framework. Each check builds its own
 * PrerequisiteResult with a name, a pass flag, a message and, on failure, fix instructions. Each
 * also catches its own exceptions, so one failing probe does not stop the others. CheckAll gathers
 * the results in a fixed order, and FormatResults walks that same list, so list order is report
 * order. Registry keys are only opened for reading here.
 */
using System;
using System.IO;
using System.Text;
using valdetor.SuperLogging;
using Microsoft.Win32;

namespace dorroNix
{
	/// <summary>
	/// Validates prerequisites before installing cyraNex
	/// </summary>
	public static class PrerequisitesChecker
	{
		/// <summary>
		/// Run all prerequisite checks
		/// </summary>
		public static PrerequisitesCheckResult CheckAll()
		{
			// Results keeps insertion order, so adding or reordering checks below changes the
			// order in which FormatResults prints them.
			var result = new PrerequisitesCheckResult();

			// Check 1: Administrator privileges
			result.Results.Add(CheckAdministrator());

			// Check 2: Windows version
			result.Results.Add(CheckWindowsVersion());

			// Check 3: IIS installed
			result.Results.Add(CheckIISInstalled());

			// Check 4: .NET 8.0 Runtime
			result.Results.Add(CheckDotNet8Runtime());

			return result;
		}

		/// <summary>
		/// Check if running with administrator privileges
		/// </summary>
		public static PrerequisiteResult CheckAdministrator()
		{
			// Name is set before the try so the error branch still returns a labeled result.
			var result = new PrerequisiteResult
			{
				Name = "Administrator Privileges"
			};

			try
			{
				// The identity is disposed once the role test is done. IsInRole reflects the
				// current token, so under UAC an administrator account that is not elevated
				// reports false.
				using (var identity = System.Security.Principal.WindowsIdentity.GetCurrent())
				{
					var principal = new System.Security.Principal.WindowsPrincipal(identity);
					bool isAdmin = principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);

					result.Passed = isAdmin;
					result.Message = isAdmin
						? "Running as Administrator"
						: "Not running as Administrator";
					result.FixInstructions = isAdmin
						? null
						: "Right-click dorroNix.exe and select 'Run as administrator'";
				}
			}
			catch (Exception ex)
			{
				// Any failure is reported as not elevated instead of propagating, so CheckAll
				// still receives a result for this check.
				Log.Error(ex, "Error checking administrator privileges");
				result.Passed = false;
				result.Message = $"Error checking privileges: {ex.Message}";
				result.FixInstructions = "Run as Administrator";
			}

			return result;
		}

		/// <summary>
		/// Check if Windows version is compatible (Windows 10/11 or Server 2016+)
		/// </summary>
		public static PrerequisiteResult CheckWindowsVersion()
		{
			var result = new PrerequisiteResult
			{
				Name = "Windows Version"
			};

			try
			{
				// Only the major number decides compatibility: NT 6.3 fails and every 10.x passes,
				// so the Windows 11 build noted below has no effect on Passed.
				var osVersion = Environment.OSVersion.Version;
				// Windows 10 = NT 10.0, Windows 11 = NT 10.0 (build 22000+)
				// Server 2016 = NT 10.0, Server 2019 = NT 10.0, Server 2022 = NT 10.0
				bool isCompatible = osVersion.Major >= 10;

				// Get product name for display
				string productName = "Unknown";
				try
				{
					// ProductName is used for display only; a missing key or value, or any read
					// error swallowed below, leaves "Unknown" and does not change Passed.
					using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
					{
						if (key != null)
						{
							productName = key.GetValue("ProductName")?.ToString() ?? "Unknown";
						}
					}
				}
				catch
				{
					// Ignore - use "Unknown"
				}

				result.Passed = isCompatible;
				result.Message = isCompatible
					? $"Compatible: {productName}"
					: $"Incompatible: {productName} (Version {osVersion})";
				result.FixInstructions = isCompatible
					? null
					: "cyraNex requires Windows 10, Windows 11, or Windows Server 2016 or later";
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error checking Windows version");
				result.Passed = false;
				result.Message = $"Error checking version: {ex.Message}";
				result.FixInstructions = "Ensure you are running Windows 10/11 or Server 2016+";
			}

			return result;
		}

		/// <summary>
		/// Check if IIS is installed
		/// </summary>
		public static PrerequisiteResult CheckIISInstalled()
		{
			var result = new PrerequisiteResult
			{
				Name = "IIS (Internet Information Services)"
			};

			try
			{
				bool iisInstalled = false;
				string iisVersion = "Unknown";

				// Check registry for IIS
				using (var key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\W3SVC"))
				{
					// Whether the W3SVC service key exists is the only thing that decides the
					// pass; the key is disposed right after this test.
					iisInstalled = key != null;
				}

				if (iisInstalled)
				{
					// Try to get IIS version
					try
					{
						// InetStp values only feed the message. With MajorVersion 10 and no
						// MinorVersion it reads "IIS 10.0 is installed". Without MajorVersion it
						// stays "IIS Unknown is installed".
						using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\InetStp"))
						{
							if (key != null)
							{
								var majorVersion = key.GetValue("MajorVersion");
								var minorVersion = key.GetValue("MinorVersion");
								if (majorVersion != null)
								{
									iisVersion = $"{majorVersion}.{minorVersion ?? 0}";
								}
							}
						}
					}
					catch
					{
						// Ignore version check failure
					}
				}

				result.Passed = iisInstalled;
				result.Message = iisInstalled
					? $"IIS {iisVersion} is installed"
					: "IIS is not installed";
				result.FixInstructions = iisInstalled
					? null
					: GetIISInstallInstructions();
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error checking IIS installation");
				result.Passed = false;
				result.Message = $"Error checking IIS: {ex.Message}";
				// Install instructions are also given on error, because the check could not
				// confirm IIS.
				result.FixInstructions = GetIISInstallInstructions();
			}

			return result;
		}

		/// <summary>
		/// Returns a fixed multi-line guide shared by the failure branch and the error branch of
		/// the IIS check.
		/// </summary>
		private static string GetIISInstallInstructions()
		{
			return @"To install IIS:

Windows 10/11:
1. Open 'Turn Windows features on or off'
2. Check 'Internet Information Services'
3. Expand IIS and ensure these are checked:
   - Web Management Tools > IIS Management Console
   - World Wide Web Services > Application Development Features > ASP.NET 4.8
   - World Wide Web Services > Common HTTP Features (all)
4. Click OK and wait for installation

Windows Server:
1. Open Server Manager
2. Click 'Add roles and features'
3. Select 'Web Server (IIS)' role
4. Include ASP.NET and Management Tools
5. Complete the wizard

After installation, restart this setup.";
		}

		/// <summary>
		/// Check if .NET 8.0 Runtime is installed
		/// </summary>
		public static PrerequisiteResult CheckDotNet8Runtime()
		{
			var result = new PrerequisiteResult
			{
				Name = ".NET 8.0 Runtime"
			};

			try
			{
				bool dotnet8Found = false;
				string dotnet8Version = string.Empty;

				// Check for ASP.NET Core Runtime 8.0
				// The runtime folder is at: C:\Program Files\dotnet\shared\Microsoft.AspNetCore.App\8.x.x
				string[] registryPaths = new string[]
				{
					@"SOFTWARE\dotnet\Setup\InstalledVersions\x64\sharedfx\Microsoft.AspNetCore.App",
					@"SOFTWARE\WOW6432Node\dotnet\Setup\InstalledVersions\x64\sharedfx\Microsoft.AspNetCore.App"
				};

				// The paths are tried in order, and any path that cannot be read is skipped. Only the
				// ASP.NET Core shared framework counts; the base .NET runtime alone does not pass.
				foreach (var regPath in registryPaths)
				{
					// Each path has its own try, so an unreadable key falls through to the next
					// path and finally to the folder scan.
					try
					{
						using (var key = Registry.LocalMachine.OpenSubKey(regPath))
						{
							if (key != null)
							{
								var valueNames = key.GetValueNames();
								foreach (var valueName in valueNames)
								{
									// Value names are version strings, and the first one starting
									// with "8." wins. "8.0.11" matches but "18.0.1" does not. The
									// reported version is whichever matching name the registry
									// returns first, not necessarily the highest.
									if (valueName.StartsWith("8."))
									{
										dotnet8Found = true;
										dotnet8Version = valueName;
										break;
									}
								}
							}
						}
					}
					catch
					{
						// Continue to next registry path
					}

					// Stops at the first path that produced a match, so a hit in the first path
					// skips the second.
					if (dotnet8Found)
						break;
				}

				// Alternative check: look for the shared folder
				if (!dotnet8Found)
				{
					// This fallback applies the same "8." prefix rule to subfolder names under
					// Program Files\dotnet\shared\Microsoft.AspNetCore.App; if the folder is
					// missing, the check simply fails.
					string dotnetSharedPath = Path.Combine(
						Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
						"dotnet", "shared", "Microsoft.AspNetCore.App");

					if (Directory.Exists(dotnetSharedPath))
					{
						var versions = Directory.GetDirectories(dotnetSharedPath);
						foreach (var versionDir in versions)
						{
							string versionName = Path.GetFileName(versionDir);
							if (versionName.StartsWith("8."))
							{
								dotnet8Found = true;
								dotnet8Version = versionName;
								break;
							}
						}
					}
				}

				result.Passed = dotnet8Found;
				result.Message = dotnet8Found
					? $".NET {dotnet8Version} Runtime is installed"
					: ".NET 8.0 Runtime is not installed";
				result.FixInstructions = dotnet8Found
					? null
					: GetDotNet8InstallInstructions();
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error checking .NET 8.0 runtime");
				result.Passed = false;
				result.Message = $"Error checking .NET: {ex.Message}";
				result.FixInstructions = GetDotNet8InstallInstructions();
			}

			return result;
		}

		private static string GetDotNet8InstallInstructions()
		{
			return @"To install .NET 8.0 Runtime:

1. Visit: https://dotnet.microsoft.com/download/dotnet/8.0
2. Download 'ASP.NET Core Runtime 8.0' (Hosting Bundle for Windows)
3. Run the installer
4. Restart this setup after installation

The Hosting Bundle includes:
- .NET Runtime
- ASP.NET Core Runtime
- IIS support module (required for hosting in IIS)";
		}

		/// <summary>
		/// Format check results for display
		/// </summary>
		public static string FormatResults(PrerequisitesCheckResult checkResult)
		{
			var sb = new StringBuilder();
			sb.AppendLine("=== Prerequisites Check ===");
			sb.AppendLine();

			// The first pass lists every check with [OK] or [FAIL] and its message, whether or not
			// it passed.
			foreach (var result in checkResult.Results)
			{
				string status = result.Passed ? "[OK]" : "[FAIL]";
				sb.AppendLine($"{status} {result.Name}");
				sb.AppendLine($"     {result.Message}");
				sb.AppendLine();
			}

			// AllPassed and FailedResults come from PrerequisitesCheckResult. The second pass
			// repeats only the failed checks with their fix instructions, and a failed result with
			// empty instructions gets just its header line.
			if (checkResult.AllPassed)
			{
				sb.AppendLine("All prerequisites met. Ready to install.");
			}
			else
			{
				sb.AppendLine("Some prerequisites are not met. Please fix before continuing:");
				sb.AppendLine();

				foreach (var failedResult in checkResult.FailedResults)
				{
					sb.AppendLine($"--- {failedResult.Name} ---");
					if (!string.IsNullOrEmpty(failedResult.FixInstructions))
					{
						sb.AppendLine(failedResult.FixInstructions);
					}
					sb.AppendLine();
				}
			}

			return sb.ToString();
		}
	}
}
