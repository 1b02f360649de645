using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using valdetor.SuperLogging;

namespace welmeTro.Helpers;

/// <summary>
/// The install record, in HKCU. The record lets a later run of the setup find the
/// install and remember the user's answers.
/// </summary>
public static class RegistryHelper
{
	/// <summary>
	/// Where the install record lives. HKCU, because the agent belongs to one user.
	/// </summary>
	public const string InstallRegistryPath = @"Software\valdetor, inc.\valdetorTaskMiningAgent";

	/// <summary>
	/// Where Windows' Programs and Features looks for uninstallers. HKCU has its own
	/// copy of this tree, so nothing here needs to be elevated.
	/// </summary>
	public const string UninstallRegistryPath = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\valdetorTaskMiningAgent";

	/// <summary>
	/// Write the install record.
	/// </summary>
	public static void SaveInstallInfo (InstallRecord record)
	{
		ArgumentNullException.ThrowIfNull (record);
		using var key = Registry.CurrentUser.CreateSubKey (InstallRegistryPath)!;
		key.SetValue ("InstallPath", record.InstallPath);
		// The registry cannot hold a null value, so a missing version is written as an empty
		// string.
		key.SetValue ("Version", record.Version ?? "");
		key.SetValue ("InstallDate", DateTime.Now.ToString ("yyyy-MM-dd HH:mm:ss"));
		// Written as DWORD 1 or 0 because ReadInstallInfo only accepts an int here.
		key.SetValue ("StartAtSignIn", record.StartAtSignIn ? 1 : 0, RegistryValueKind.DWord);
		key.SetValue ("RecordAtSignIn", record.RecordAtSignIn ? 1 : 0, RegistryValueKind.DWord);
		Log.Information ($"Saved install info: {record}");
	}

	/// <summary>
	/// Read the install record. Null when there is no record, which is "first install"
	/// rather than a fault.
	/// </summary>
	public static InstallRecord? ReadInstallInfo ()
	{
		using var key = Registry.CurrentUser.OpenSubKey (InstallRegistryPath);
		// A present key with an empty or non-string InstallPath counts as no record at all, so a
		// half-written record reads as a first install.
		if (key?.GetValue ("InstallPath") is not string path || path.Length == 0)
			return null;
		var version = key.GetValue ("Version") as string;
		// Missing or non-DWORD flags fall back to the defaults rather than to false, so an older
		// record keeps the default answers.
		var startAtSignIn = key.GetValue ("StartAtSignIn") is int start ? start != 0 : InstallChoices.Default.StartAtSignIn;
		var recordAtSignIn = key.GetValue ("RecordAtSignIn") is int record ? record != 0 : InstallChoices.Default.RecordAtSignIn;
		// Version is stored as an empty string when absent, so it is turned back into null here.
		return new InstallRecord (path, string.IsNullOrEmpty (version) ? null : version, startAtSignIn, recordAtSignIn);
	}

	/// <summary>
	/// Forget the install record.
	/// </summary>
	public static void RemoveInstallInfo ()
	{
		// Not throwing on a missing key lets an uninstall run twice, or after a failed install,
		// without failing.
		Registry.CurrentUser.DeleteSubKeyTree (InstallRegistryPath, throwOnMissingSubKey: false);
		Log.Information (@"Removed install info HKCU\" + InstallRegistryPath);
	}

	/// <summary>
	/// Everything an entry in Programs and Features is made of, as the setup will write
	/// it. Per user, because the install is per user.
	/// </summary>
	public static IReadOnlyList<KeyValuePair<string, object>> ProgramsAndFeaturesValues (AgentInstallLayout layout, string version)
	{
		ArgumentNullException.ThrowIfNull (layout);
		ArgumentException.ThrowIfNullOrEmpty (version);

		return new []
		{
			new KeyValuePair<string, object> ("DisplayName", "valdetor Task Mining Agent"),
			new KeyValuePair<string, object> ("DisplayVersion", version),
			new KeyValuePair<string, object> ("Publisher", "valdetor, inc."),
			new KeyValuePair<string, object> ("InstallLocation", layout.InstallRoot),
			new KeyValuePair<string, object> ("InstallDate", DateTime.Now.ToString ("yyyyMMdd")),
			new KeyValuePair<string, object> ("UninstallString", $"\"{layout.SetupExe}\" --uninstall"),
			new KeyValuePair<string, object> ("QuietUninstallString", $"\"{layout.SetupExe}\" --uninstall --silent"),
			new KeyValuePair<string, object> ("DisplayIcon", layout.AgentExe),
			new KeyValuePair<string, object> ("NoModify", 1),
			new KeyValuePair<string, object> ("NoRepair", 1),
			new KeyValuePair<string, object> ("URLInfoAbout", "https://www.valdetor.com"),
			new KeyValuePair<string, object> ("HelpLink", "https://support.valdetor.com"),
		};
	}

	/// <summary>
	/// Add the agent to HKCU Programs and Features.
	/// </summary>
	public static void RegisterInProgramsAndFeatures (AgentInstallLayout layout, string version)
	{
		using var key = Registry.CurrentUser.CreateSubKey (UninstallRegistryPath)!;
		foreach (var (name, value) in ProgramsAndFeaturesValues (layout, version))
		{
			// Windows reads the numeric values as DWORDs, so they are written as such.
			key.SetValue (name, value, value is int ? RegistryValueKind.DWord : RegistryValueKind.String);
		}
		// Computed from the folder as it stands, so this must run after the files are copied; an
		// empty folder gives 0.
		key.SetValue ("EstimatedSize", DirectorySizeKb (layout.InstallRoot), RegistryValueKind.DWord);
		Log.Information (@"Registered in Programs and Features: HKCU\" + UninstallRegistryPath);
	}

	/// <summary>
	/// Removes the Programs and Features entry; a missing entry is not an error.
	/// </summary>
	public static void UnregisterFromProgramsAndFeatures ()
	{
		Registry.CurrentUser.DeleteSubKeyTree (UninstallRegistryPath, throwOnMissingSubKey: false);
		Log.Information (@"Removed from Programs and Features: HKCU\" + UninstallRegistryPath);
	}

	/// <summary>
	/// The folder's size in kilobytes, as Programs and Features expects for EstimatedSize.
	/// </summary>
	private static int DirectorySizeKb (string path)
	{
		var bytes = new DirectoryInfo (path).EnumerateFiles ("*", SearchOption.AllDirectories)
		                                    .Sum (file => file.Length);
		// Sizes above about 2 TB are clamped to int.MaxValue instead of overflowing the DWORD. For
		// example, 5,000,000 bytes gives 4,882 KB.
		return (int)Math.Min (int.MaxValue, bytes / 1024);
	}
}
