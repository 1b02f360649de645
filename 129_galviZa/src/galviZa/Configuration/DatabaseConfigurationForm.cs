using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using valdetor.SuperLogging;

namespace galviZa.Configuration
{
	/// <summary>
	/// The database configuration's start of the desktop once its database is ready.
	/// </summary>
	public static class DatabaseConfigurationForm
	{
		/// <summary>
		/// Starts galviZa.exe from the folder this program runs in; a missing or failing program is logged
		/// and shown, and the configuration closes as it would anyway.
		/// </summary>
		public static void LaunchDesktop()
		{
			var exePath = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath) ?? string.Empty, "galviZa.exe");
			try
			{
				if (!File.Exists(exePath))
				{
					throw new FileNotFoundException("Desktop executable not found", exePath);
				}

				Process.Start(new ProcessStartInfo { FileName = exePath, WorkingDirectory = Path.GetDirectoryName(exePath), UseShellExecute = true });
				Log.Information($"Launched desktop application: {exePath}");
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error launching desktop application");
				MessageBox.Show($"The desktop could not be started: {ex.Message}", "galviZa", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
	}
}
