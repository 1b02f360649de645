using System;
using System.Diagnostics;
using System.Threading;
using valdetor.SuperLogging;

namespace valdetor.Updater.Core
{
	/// <summary>
	/// Utilities for process management and monitoring.
	/// </summary>
	public static class ProcessHelper
	{
		/// <summary>
		/// Forcefully terminates a process by name.
		/// </summary>
		/// <param name="processName">Name of the process to kill (without .exe).</param>
		public static void KillProcessByName(string processName)
		{
			try
			{
				var processes = Process.GetProcessesByName(processName);

				foreach (var process in processes)
				{
					try
					{
						Log.Information($"Killing process: {processName} (PID: {process.Id})");
						process.Kill();
						// Kill returns before the process has exited; this wait of up to 5000 ms
						// lets file handles close before files are replaced, and a timeout is not
						// treated as an error.
						process.WaitForExit(5000); // Wait up to 5 seconds
					}
					catch (Exception ex)
					{
						// A failure on one process is logged and the loop moves on, so some
						// instances may still be running when this returns.
						Log.Error(ex, $"Failed to kill process {processName} (PID: {process.Id})");
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"Error killing processes named '{processName}'");
				throw;
			}
		}

		/// <summary>
		/// Checks if a process is currently running.
		/// </summary>
		/// <param name="processName">Name of the process (without .exe).</param>
		/// <returns>True if process is running, false otherwise.</returns>
		public static bool IsProcessRunning(string processName)
		{
			try
			{
				return Process.GetProcessesByName(processName).Length > 0;
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"Error checking if process '{processName}' is running");
				// Reporting false on error makes WaitForProcessExit treat a failed check as the
				// process having exited.
				return false;
			}
		}

		/// <summary>
		/// Waits for a process to exit with timeout.
		/// </summary>
		/// <param name="processName">Name of the process (without .exe).</param>
		/// <param name="timeoutSeconds">Maximum seconds to wait.</param>
		/// <returns>True if process exited, false if timeout.</returns>
		public static bool WaitForProcessExit(string processName, int timeoutSeconds)
		{
			try
			{
				// DateTime.Now follows the local clock, so a clock change during the wait
				// lengthens or shortens it; zero or negative timeouts return false without
				// checking once.
				var endTime = DateTime.Now.AddSeconds(timeoutSeconds);

				while (DateTime.Now < endTime)
				{
					if (!IsProcessRunning(processName))
					{
						return true;
					}

					// Polling every 500 ms means an exit is seen up to half a second late.
					Thread.Sleep(500);
				}

				Log.Warning($"Timeout waiting for process '{processName}' to exit");
				return false;
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"Error waiting for process '{processName}' to exit");
				return false;
			}
		}
	}
}
