using System;
using System.IO;
using System.Runtime.InteropServices;
using valdetor.SuperLogging;

namespace welmeTro.Helpers;

/// <summary>
/// The Start menu shortcut to valdetor Task Mining Agent.lnk.
///
/// It is created with the `WScript.Shell` COM object, which is available in every
/// Windows installation. The target and icon are the agent's .exe itself, and no
/// shortcut is made if the agent is not in the install folder.
/// </summary>
public static class ShortcutHelper
{
	/// <summary>
	/// The shortcut's path inside the running user's Start menu Programs folder, because
	/// the install is per user.
	/// </summary>
	public static string StartMenuShortcut =>
		Path.Combine (Environment.GetFolderPath (Environment.SpecialFolder.StartMenu),
			"Programs", "valdetor Task Mining Agent.lnk");

	/// <summary>
	/// Create or replace the Start menu shortcut, then check that it points at the agent.
	/// </summary>
	public static void CreateStartMenuShortcut (AgentInstallLayout layout)
	{
		ArgumentNullException.ThrowIfNull (layout);
		if (!File.Exists (layout.AgentExe))
			throw new FileNotFoundException (
				"The agent is not in the install folder, so no shortcut can point at it.", layout.AgentExe);

		var path = StartMenuShortcut;
		// The Programs folder may not exist yet for a new profile, and CreateShortcut does not
		// create it.
		Directory.CreateDirectory (Path.GetDirectoryName (path)
		                         ?? throw new InvalidOperationException ("The Start menu folder has no parent."));
		// The old shortcut is deleted first so that the check below reads only what this call
		// saved.
		if (File.Exists (path)) File.Delete (path);

		WithShell (shell =>
		{
			var link = shell.CreateShortcut (path);
			try
			{
				link.TargetPath = layout.AgentExe;
				link.WorkingDirectory = layout.AgentFolder;
				link.Description = "valdetor Task Mining Agent";
				// ",0" picks the first icon in the agent's .exe.
				link.IconLocation = layout.AgentExe + ",0";
				link.Save ();
			}
			finally
			{
				// Each COM object is released in finally, so a failed Save does not leave
				// WScript.Shell objects alive.
				Marshal.ReleaseComObject (link);
			}
		});

		// Reading the target back confirms that Save produced a link to the agent; the comparison
		// ignores case because Windows paths do.
		var target = ReadTarget (path);
		if (!string.Equals (target, layout.AgentExe, StringComparison.OrdinalIgnoreCase))
			throw new InvalidOperationException (
				$"The Start menu shortcut {path} points at '{target}', not at {layout.AgentExe}.");
		Log.Information ($"Created Start menu shortcut {path} -> {target}");
	}

	/// <summary>
	/// Remove the Start menu shortcut, if there is one. Absence is not an error.
	/// </summary>
	public static void RemoveStartMenuShortcut ()
	{
		var path = StartMenuShortcut;
		if (!File.Exists (path)) return;
		File.Delete (path);
		Log.Information ($"Removed Start menu shortcut {path}");
	}

	private static string ReadTarget (string shortcutPath)
	{
		var target = "";
		WithShell (shell =>
		{
			var link = shell.CreateShortcut (shortcutPath);
			try
			{
				// CreateShortcut on an existing path loads that link, so TargetPath here is the
				// saved value.
				target = (string)link.TargetPath;
			}
			finally
			{
				Marshal.ReleaseComObject (link);
			}
		});
		return target;
	}

	/// <summary>
	/// Hand the action a `WScript.Shell` and make sure the COM object is released afterwards.
	/// </summary>
	private static void WithShell (Action<dynamic> action)
	{
		// The ProgID lookup returns null when WScript.Shell is not registered, which is reported
		// as a clear error.
		var type = Type.GetTypeFromProgID ("WScript.Shell")
		           ?? throw new InvalidOperationException ("WScript.Shell is not available, so the Start menu shortcut cannot be made.");
		var shell = Activator.CreateInstance (type)
		            ?? throw new InvalidOperationException ("Could not create WScript.Shell.");
		try
		{
			action (shell);
		}
		finally
		{
			Marshal.ReleaseComObject (shell);
		}
	}
}
