using Microsoft.Win32;
using valdetor.SuperLogging;

namespace welmeTro.Helpers;

/// <summary>
/// Starting the agent at sign-in through the HKCU Run key. A value that is not the agent's
/// own is reported when it is overwritten or left in place.
/// </summary>
public static class SignInStartup
{
    public const string RunKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Run";
    public const string RunValueName = "valdetorTaskMiningAgent";

    /// <summary>Null turns it off; "record at sign-in" implies starting at sign-in.</summary>
    public static string? Compose(string agentExe, bool startAtSignIn, bool recordAtSignIn)
    {
        ArgumentException.ThrowIfNullOrEmpty(agentExe);
        // The check comes before the off case, so an impossible pair is rejected even when it
        // would only remove the value.
        if (recordAtSignIn && !startAtSignIn)
            throw new ArgumentException("Record at sign-in needs Start at sign-in.", nameof(recordAtSignIn));
        if (!startAtSignIn)
            return null;
        // The path is quoted so a path with spaces stays one argument, and so IsOurs can match it
        // at the head.
        return recordAtSignIn ? $"\"{agentExe}\" --record" : $"\"{agentExe}\"";
    }

    /// <summary>Quoted at the head, which is why a value that merely contains the agent's path is not its own.</summary>
    public static bool IsOurs(string? runValue, string agentExe)
    {
        ArgumentException.ThrowIfNullOrEmpty(agentExe);
        // Case is ignored because Windows paths are not case sensitive; a null or missing value is
        // never ours.
        return runValue != null
            && runValue.StartsWith($"\"{agentExe}\"", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Writes the value, or removes it.
    /// </summary>
    /// <returns>
    /// The note to tell a person, or null when there is nothing to say. A value that is not
    /// the agent's own is overwritten, with a note.
    /// </returns>
    public static string? Apply(string agentExe, bool startAtSignIn, bool recordAtSignIn)
    {
        var command = Compose(agentExe, startAtSignIn, recordAtSignIn);
        if (command == null)
            return Remove(agentExe);

        using var key = Registry.CurrentUser.CreateSubKey(RunKeyPath);
        // Read before writing, since the old value is lost once SetDataValue runs.
        var note = ReplacedNote(key.GetValue(RunValueName) as string, agentExe);
        key.SetValue(RunValueName, command, RegistryValueKind.String);
        Log.Information($"Start at sign-in: {RunKeyPath}\\{RunValueName} = {command}");
        if (note != null)
            Log.Warning(note);
        return note;
    }

    /// <summary>The note about overwriting another application's value, or null.</summary>
    internal static string? ReplacedNote(string? current, string agentExe) =>
        current != null && !IsOurs(current, agentExe)
            ? $"The start-at-sign-in value HKCU\\{RunKeyPath}\\{RunValueName} started '{current}'; it now starts this install's agent instead."
            : null;

    /// <summary>The note to tell a person, or null when there is nothing to say.</summary>
    public static string? Remove(string agentExe)
    {
        using var key = Registry.CurrentUser.OpenSubKey(RunKeyPath, writable: true);
        var current = key?.GetValue(RunValueName) as string;
        if (key == null || current == null)
            return null; // already gone

        // A value written by another application under the same name is never deleted here; only a
        // note is returned.
        if (!IsOurs(current, agentExe))
        {
            var note =
                $"The start-at-sign-in value HKCU\\{RunKeyPath}\\{RunValueName} starts '{current}', not this install's agent, so it was left alone.";
            Log.Warning(note);
            return note;
        }
        key.DeleteValue(RunValueName);
        Log.Information($"Removed start at sign-in {RunKeyPath}\\{RunValueName}");
        return null;
    }
}
