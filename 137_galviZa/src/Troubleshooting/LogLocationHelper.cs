using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using valdetor.SuperLogging;

namespace galviZa.Troubleshooting
{
	/// <summary>
	/// Where the desktop and its web server write their logs, for the troubleshooting window.
	/// </summary>
	public static class LogLocationHelper
	{
		/// <summary>The folder of galviZa's own log (ValdetorLogHelper's folder for "galviZa").</summary>
		public static string GetDesktopLogDirectory()
		{
			return ValdetorLogHelper.GetLogDir("galviZa");
		}

		/// <summary>The folder the web server writes its logs to in the Desktop mode.</summary>
		public static string GetWebServerLogDirectory()
		{
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "valdetor", "galviZa", "logs", "cyranex");
		}

		/// <summary>How many log files the folder holds and when the newest was written, or that it does not exist.</summary>
		public static string GetDirectoryStatus(string path)
		{
			if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
			{
				return "Directory does not exist";
			}

			var files = new DirectoryInfo(path).GetFiles();
			if (files.Length == 0)
			{
				return "No log files";
			}

			var newest = files.Max(f => f.LastWriteTime);
			return $"{files.Length} log file(s), last written {newest:yyyy-MM-dd HH:mm:ss}";
		}

		/// <summary>Opens the folder in the shell's file browser; false when it does not exist.</summary>
		public static bool OpenFolderInExplorer(string path)
		{
			if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
			{
				return false;
			}

			Process.Start(new ProcessStartInfo { FileName = path, UseShellExecute = true });
			return true;
		}
	}
}
