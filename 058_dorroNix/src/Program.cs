/*
 * Entry point that chooses between a diagnostic window, a console prerequisites test, a console
 * offline download, the setup wizard GUI, or a console update run, based on command-line flags.
 * Main checks the exclusive modes first and returns after each one. As a result, --info wins over
 * --test-prerequisites, which wins over --offlinepackage, whatever else is passed. Otherwise the
 * wizard runs when every argument is a wizard option, and anything else goes to MainAsync.
 * MainAsync parses the update arguments and hands off to UpdateCyraNex, logging progress along the
 * way.
 */
using System;
using System.Linq;
using System.Runtime.Versioning;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using valdetor.SuperLogging;
using dorroNix.cyraNex;

namespace dorroNix
{
	class Program
	{
		/// <summary>
		/// Console modes call this before writing, so that Console output and ReadKey have a
		/// console window to use.
		/// </summary>
		[DllImport("kernel32.dll")]
		private static extern bool AllocConsole();

		[SupportedOSPlatform("windows")]
		[STAThread]
		static void Main(string[] args)
		{
			// Logging is set up before any branch, so every mode can log.
			ValdetorLogHelper.InitializeStandardLogging("dorroNix");

			var hasInfo = args.Contains("--info");
			var hasTestPrerequisites = args.Contains("--test-prerequisites");
			var hasOfflinePackage = args.Contains("--offlinepackage");
			var hasForceNew = args.Contains("--force-new");
			var hasNoVersionCheck = args.Contains("--no-version-check");

			// optionCount counts which wizard options are present, not how often they occur.
			// "dorroNix --force-new --force-new" has Length 2 but optionCount 1, so it goes to the
			// console path, where MainAsync skips both and then reports that no action was given.
			var optionCount = 0;
			if (hasForceNew) optionCount++;
			if (hasNoVersionCheck) optionCount++;

			// --info opens the diagnostic window
			if (hasInfo)
			{
				ApplicationConfiguration.Initialize();
				Application.Run(new InfoForm());
				return;
			}

			// --test-prerequisites runs prerequisites check in console
			if (hasTestPrerequisites)
			{
				AllocConsole();
				TestPrerequisites.RunTest();
				Console.WriteLine("\nPress any key to exit...");
				Console.ReadKey();
				return;
			}

			// --offlinepackage downloads files for offline installation
			if (hasOfflinePackage)
			{
				AllocConsole();
				// GetAwaiter().GetResult() blocks the STA thread until both downloads finish;
				// download errors are caught inside the method.
				DownloadOfflinePackageAsync().GetAwaiter().GetResult();
				Console.WriteLine("\nPress any key to exit...");
				Console.ReadKey();
				return;
			}

			// No args or only options: show GUI wizard
			if (args.Length == 0 || args.Length == optionCount)
			{
				ApplicationConfiguration.Initialize();
				Application.Run(new SetupWizardForm(hasNoVersionCheck, hasForceNew));
			}
			else
			{
				AllocConsole();
				MainAsync(args).GetAwaiter().GetResult();
			}
		}

		static async System.Threading.Tasks.Task MainAsync(string[] args)
		{
			try
			{
				// -h and --help are recognized only as the first argument; in any later position
				// they hit the default case and are reported as unrecognized.
				if (args.Length == 0 || args[0] == "-h" || args[0] == "--help")
				{
					ShowHelp();
					return;
				}

				var hasUpdate = false;
				var forceUpgrade = false;
				string versionName = null;

				for (var i = 0; i < args.Length; i++)
				{
					switch (args[i])
					{
						case "--force-new":
							// Handled in Main
							break;
						case "--no-version-check":
							// Handled in Main
							break;
						case "--update":
							hasUpdate = true;
							break;
						case "--force":
							forceUpgrade = true;
							break;
						case "--version":
							// --version takes the next argument unless it starts with "--".
							// "--update --version 1.2" sets versionName to "1.2" and skips it via
							// ++i. "--version --force", or --version as the last argument, logs an
							// error and returns without updating.
							if (i + 1 < args.Length && !args[i + 1].StartsWith("--"))
							{
								versionName = args[++i];
							}
							else
							{
								Log.Error("Error: Missing value for --version.");
								return;
							}
							break;
						default:
							Log.Error("Error: Unrecognized argument '" + args[i] + "'.");
							ShowHelp();
							return;
					}
				}

				// Without --update, the --force and --version values are parsed but unused, and
				// help is shown.
				if (hasUpdate)
				{
					await UpdateCyraNexAsync(forceUpgrade, versionName);
				}
				else
				{
					Log.Error("Error: No action specified. Use --update to update cyraNex.");
					ShowHelp();
				}
			}
			finally
			{
				// Runs on every return path, including parse errors. An exception from the update
				// still propagates after the log is flushed.
				Log.Information("Exiting");
				Log.CloseAndFlush();
			}
		}

		static void ShowHelp()
		{
			Console.WriteLine();
			Console.WriteLine("dorroNix - cyraNex Installation and Update Tool");
			Console.WriteLine();
			Console.WriteLine("Usage:");
			Console.WriteLine("  dorroNix                      Launch the setup wizard (GUI)");
			Console.WriteLine("  dorroNix --update             Update cyraNex to latest version");
			Console.WriteLine("  dorroNix --offlinepackage     Download files for offline installation");
			Console.WriteLine();
			Console.WriteLine("Options:");
			Console.WriteLine("  --update           Update cyraNex to the latest version");
			Console.WriteLine("  --force            Force re-download even if already cached");
			Console.WriteLine("  --version <name>   Update to a specific version");
			Console.WriteLine("  --offlinepackage   Download VersionInfo.txt and cyraNex.zip for offline use");
			Console.WriteLine("  --info             Open diagnostic window showing installation status");
			Console.WriteLine("  --test-prerequisites  Run prerequisites check and exit");
			Console.WriteLine("  -h, --help         Display this help message");
			Console.WriteLine();
			Console.WriteLine("Examples:");
			Console.WriteLine("  dorroNix --update");
			Console.WriteLine("  dorroNix --update --force");
			Console.WriteLine("  dorroNix --update --version 22.6.25678.1234");
			Console.WriteLine("  dorroNix --offlinepackage");
			Console.WriteLine();
		}

		static async System.Threading.Tasks.Task UpdateCyraNexAsync(bool forceUpgrade, string versionName = null)
		{
			if (!string.IsNullOrEmpty(versionName))
			{
				Log.Information($"Upgrading cyraNex to version '{versionName}'...");
			}
			else
			{
				Log.Information("Updating cyraNex to latest version...");
			}

			var update = new UpdateCyraNex();
			var cancellationToken = new System.Threading.CancellationTokenSource();
			// Each status line reported by the update is forwarded to Log.Information.
			var progress = new Progress<string>(Log.Information);

			await update.UpdateAsync(forceUpgrade, versionName, progress, cancellationToken.Token);

			Log.Information("Update complete.");
		}

		private static async System.Threading.Tasks.Task DownloadOfflinePackageAsync()
		{
			Console.WriteLine();
			Console.WriteLine("dorroNix - Offline Package Download");
			Console.WriteLine();

			try
			{
				// Both files go next to the exe, because the offline wizard expects them in the
				// same folder as dorroNix.exe.
				var exePath = AppContext.BaseDirectory;
				var versionInfoPath = System.IO.Path.Combine(exePath, "VersionInfo.txt");
				var zipFilePath = System.IO.Path.Combine(exePath, "cyraNex.zip");

				// The \r returns to the start of the line so each percent overwrites the previous
				// one; the trailing spaces clear leftover characters from a longer earlier line.
				var downloadProgress = new Progress<int>(percent =>
				{
					Console.Write($"\rDownload progress: {percent}%   ");
				});

				// Download VersionInfo.txt
				Console.WriteLine("Downloading version info...");
				await valdetor.Installer.DownloadHelper.DownloadFileAsync(
					"https://downloads.example/download/cyraNex/Enterprise/Update/VersionInfo.txt",
					versionInfoPath);

				// VersionInfo.txt must be downloaded before this read, because its trimmed content
				// is shown as the version; the zip is fetched only afterwards.
				var version = System.IO.File.ReadAllText(versionInfoPath).Trim();
				Console.WriteLine($"Latest version: {version}");
				Console.WriteLine();

				// Download cyraNex.zip
				Console.WriteLine("Downloading cyraNex.zip...");
				await valdetor.Installer.DownloadHelper.DownloadFileAsync(
					"https://downloads.example/download/cyraNex/Enterprise/Update/cyraNex.zip",
					zipFilePath,
					downloadProgress);

				Console.WriteLine();
				Console.WriteLine();
				Console.WriteLine("Download complete!");
				Console.WriteLine();
				Console.WriteLine($"Files saved to: {exePath}");
				Console.WriteLine("  - VersionInfo.txt");
				Console.WriteLine("  - cyraNex.zip");
				Console.WriteLine();
				Console.WriteLine("To install on an offline machine:");
				Console.WriteLine("  1. Copy dorroNix.exe, VersionInfo.txt, and cyraNex.zip");
				Console.WriteLine("     to the target machine (keep all files in the same folder)");
				Console.WriteLine("  2. Run dorroNix.exe to launch the setup wizard");
			}
			catch (Exception ex)
			{
				Console.WriteLine();
				Console.WriteLine($"ERROR: Failed to download offline package: {ex.Message}");
			}
		}
	}
}
