/*
 * Downloads the setup executable into a fresh temporary directory and reports each download
 * percentage as text. It then starts the executable through the shell with "--update --force". The
 * finally block removes the temporary directory and ignores any error.
 */
using valdetor.Installer;
using Serilog;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using static valdetor.Installer.DownloadHelper;
using static valdetor.Installer.TemporaryDirectoryHelper;

namespace dorroNix
{
	public class InstallerRunHelper
	{
		public static async System.Threading.Tasks.Task MS_DownloadAndForceUpdate( IProgress<string> progress,
					CancellationToken cancellationToken)
		{
			// Create progress for download
			var downloadProgress = new Progress<int>(percent =>
			{
				// Progress<int> relays each percentage to the caller's string reporter; a null
				// reporter drops the messages.
				progress?.Report($"Download progress: {percent}%");
			});

			string newTempDir = GetWindowsTempNewDir();

			try
			{
				string? downloadExeFilepath = Path.Combine(newTempDir, "dorroNix.exe");

				await DownloadFileAsync("https://installer-downloads.example/download/cyraNex/Enterprise/dorroNix.exe",
					downloadExeFilepath,
					downloadProgress,
					cancellationToken);

				var psi = new ProcessStartInfo(downloadExeFilepath)
				{
					Arguments = "--update --force",
					UseShellExecute = true
				};

				Process.Start(psi);
			}
			finally
			{
				try
				{
					Directory.Delete(newTempDir, true);
				}
				catch
				{
					// Ignore cleanup errors
				}
			}
		}
	}
}
