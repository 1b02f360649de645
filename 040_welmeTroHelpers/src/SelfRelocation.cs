using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using valdetor.SuperLogging;

namespace welmeTro.Helpers;

/// <summary>
/// A setup running from inside the install folder cannot delete that folder, so for an
/// uninstall it copies itself to a temporary folder, starts the copy, and the copy waits
/// for the original to exit before deleting.
/// </summary>
public static class SelfRelocation
{
	/// <summary>
	/// True when the running setup has to move before it can delete the install.
	/// </summary>
	public static bool MustRelocate (AgentInstallLayout layout, string runningExe)
	{
		ArgumentNullException.ThrowIfNull (layout);
		ArgumentException.ThrowIfNullOrEmpty (runningExe);
		// Contains decides it: only a setup whose path is inside the install must move before
		// deleting.
		return layout.Contains (runningExe);
	}

	/// <summary>
	/// Which arguments the wizard's own uninstall must hand to the relocated copy. Null when
	/// the setup is somewhere else and can remove the install in place.
	/// </summary>
	public static IReadOnlyList<string>? WizardUninstallArguments (AgentInstallLayout layout, string runningExe)
	{
		if (!MustRelocate (layout, runningExe))
			return null;
		IReadOnlyList<string> arguments = ["--uninstall"];
		return arguments;
	}

	/// <summary>
	/// The command line to give the relocated copy: the given arguments, then the pid of
	/// the process that must exit before deleting starts.
	/// </summary>
	public static IReadOnlyList<string> RelocatedArguments (IReadOnlyList<string> args, int pid)
	{
		ArgumentNullException.ThrowIfNull (args);
		// The pid is appended last and in invariant culture, so the copy reads plain digits
		// whatever the locale. For example, ["--uninstall"] with pid 4120 becomes ["--uninstall",
		// "--wait-for-pid", "4120"].
		return [.. args, "--wait-for-pid", pid.ToString (CultureInfo.InvariantCulture)];
	}

	/// <summary>
	/// Copy the running setup to a scratch folder and start it from there.
	/// </summary>
	public static void RelaunchFromTemp (IReadOnlyList<string> args)
	{
		ArgumentNullException.ThrowIfNull (args);

		var exe = Environment.ProcessPath
		          ?? throw new InvalidOperationException ("The setup cannot tell its own path.");
		// A fresh GUID folder per run means File.Copy never meets an earlier copy and never throws
		// for an existing file.
		var dir = Path.Combine (Path.GetTempPath (), "welmeTro-" + Guid.NewGuid ().ToString ("N"));
		Directory.CreateDirectory (dir);
		var copy = Path.Combine (dir, Path.GetFileName (exe));
		File.Copy (exe, copy);

		// The working directory is the scratch folder, so the copy does not hold the install
		// folder open.
		var start = new ProcessStartInfo (copy) { UseShellExecute = false, WorkingDirectory = dir };
		// This process's own pid is passed so that the copy waits for this process to exit.
		foreach (var arg in RelocatedArguments (args, Environment.ProcessId))
		{
			start.ArgumentList.Add (arg);
		}

		using var process = Process.Start (start)
		                    ?? throw new InvalidOperationException ($"Windows did not start {copy}.");
		Log.Information ($"Uninstall moved to {copy} (pid {process.Id})");
	}

	/// <summary>
	/// Return once the process that asked for the uninstall has gone. Bounded, so a wait
	/// that has gone wrong fails rather than deleting under a process that is still there.
	/// </summary>
	public static async Task WaitForParentAsync (int pid)
	{
		Process parent;
		try
		{
			// GetProcessById throws ArgumentException when no process has that pid.
			parent = Process.GetProcessById (pid);
		}
		catch (ArgumentException)
		{
			// Already gone, which is the normal case.
			return;
		}
		using (parent)
		{
			using var deadline = new CancellationTokenSource (TimeSpan.FromSeconds (30));
			try
			{
				// Cancellation after 30 seconds becomes a TimeoutException, so the caller never
				// goes on to delete while the parent may still be running.
				await parent.WaitForExitAsync (deadline.Token);
			}
			catch (OperationCanceledException ex)
			{
				throw new TimeoutException (
					$"The setup that started the uninstall (pid {pid}) did not exit within 30 seconds.", ex);
			}
		}
	}
}
