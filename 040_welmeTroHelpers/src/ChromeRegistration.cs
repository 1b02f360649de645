using Microsoft.Win32;
using valdetor.SuperLogging;

namespace welmeTro.Helpers;

/// <summary>
/// The relay's registration with Chrome: the per-user NativeMessagingHosts key whose default value names
/// the host manifest. A registration that names another manifest is not this install's.
/// </summary>
public static class ChromeRegistration
{
    public const string HostName = "com.valdetor.taskmining";

    public const string HostKeyPath = @"Software\Google\Chrome\NativeMessagingHosts\" + HostName;

    /// <summary>Points Chrome at <paramref name="hostManifest"/>, then reads it back.</summary>
    public static void Register(string hostManifest)
    {
        ArgumentException.ThrowIfNullOrEmpty(hostManifest);
        using (var key = Registry.CurrentUser.CreateSubKey(HostKeyPath))
            key.SetValue("", hostManifest, RegistryValueKind.String);

        var registered = ReadRegistered();
        if (!string.Equals(registered, hostManifest, StringComparison.OrdinalIgnoreCase))
            throw new InvalidOperationException($"HKCU\\{HostKeyPath} reads back as '{registered}', not {hostManifest}.");
        Log.Information($"Registered the relay for Chrome: HKCU\\{HostKeyPath} = {hostManifest}");
    }

    /// <summary>The manifest Chrome is pointed at, or null when the relay is not registered.</summary>
    public static string? ReadRegistered()
    {
        using var key = Registry.CurrentUser.OpenSubKey(HostKeyPath);
        return key?.GetValue("") as string;
    }

    /// <returns>The note to tell a person, or null when there is nothing to say. A registration naming another manifest is left alone.</returns>
    public static string? Unregister(string hostManifest)
    {
        ArgumentException.ThrowIfNullOrEmpty(hostManifest);
        var current = ReadRegistered();
        if (current == null)
            return null; // already gone

        if (!string.Equals(current, hostManifest, StringComparison.OrdinalIgnoreCase))
        {
            var note = $"The Chrome registration HKCU\\{HostKeyPath} points at '{current}', not at this install's relay, so it was left alone.";
            Log.Warning(note);
            return note;
        }

        Registry.CurrentUser.DeleteSubKeyTree(HostKeyPath, throwOnMissingSubKey: false);
        Log.Information($"Removed the Chrome registration HKCU\\{HostKeyPath}");
        return null;
    }
}
