using System.Runtime.InteropServices;
using valdetor.SuperLogging;

namespace welmeTro.Helpers;

public static class UninstallHelper
{
    /// <summary>
    /// Removes the agent: the running agent is stopped first, then the install folder goes
    /// before the registrations, so a registration never outlives the files it points to.
    /// </summary>
    public static async Task<IReadOnlyList<string>> UninstallAsync(AgentInstallLayout layout, IProgress<string>? status)
    {
        ArgumentNullException.ThrowIfNull(layout);
        Log.Information($"Uninstalling {layout.InstallRoot}");
        var notes = new List<string>();
        if (AgentProcesses.RunningAgents().Count > 0)
        {
            // Without the agent's own executable the stop request cannot be sent, so the uninstall
            // stops before touching anything.
            if (!File.Exists(layout.AgentExe))
                throw new InvalidOperationException(
                    $"The agent is running, but it is not in the install folder, so the setup cannot ask it to save its recording and close. Right-click its tray icon and choose Exit, then uninstall again.");
            await AgentProcesses.StopRunningAgentAsync(layout.AgentExe, status);
        }
        // Processes holding the install folder are dealt with before the move, which would
        // otherwise fail on a locked path.
        AgentProcesses.ReleaseFolder(layout.InstallRoot, status);
        status?.Report("Removing files...");

        RemoveFolderThenRegistrations(layout.InstallRoot, () =>
        {
            status?.Report("Removing start at sign-in, the Chrome registration, the Start menu entry and the registry entries...");
            AddNote(notes, SignInStartup.Remove(layout.AgentExe));
            AddNote(notes, ChromeRegistration.Unregister(layout.HostManifest));
            ShortcutHelper.RemoveStartMenuShortcut();
            RegistryHelper.UnregisterFromProgramsAndFeatures();
            RegistryHelper.RemoveInstallInfo();
        });
        // The download folder goes after the registrations; recordings are not in it and stay.
        if (Directory.Exists(VersionChecker.WorkFolder))
            Directory.Delete(VersionChecker.WorkFolder, recursive: true);
        Log.Information($"Uninstall complete; notes: {string.Join(" | ", notes)}");
        return notes;
    }

    /// <summary>
    /// Moves the install folder aside first, so a locked path stops everything before any
    /// registration is removed; the folder is moved back when the registrations fail.
    /// </summary>
    public static void RemoveFolderThenRegistrations(string installRoot, Action removeRegistrations)
    {
        ArgumentException.ThrowIfNullOrEmpty(installRoot);
        ArgumentNullException.ThrowIfNull(removeRegistrations);
        // With no folder there is nothing to move back, so the registrations are removed directly.
        if (!Directory.Exists(installRoot))
        {
            removeRegistrations();
            return;
        }
        var aside = AsideFolderFor(installRoot);
        try
        {
            // A move fails on a file in use, so a locked folder is found before any registration
            // is touched.
            Directory.Move(installRoot, aside);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            throw new InvalidOperationException(
                $"{installRoot} is in use, so nothing was removed ({ex.Message}). Close Chrome and the Task Mining Agent (tray icon, Exit), and do not run the uninstall from inside that folder, then uninstall again.", ex);
        }
        Log.Information($"Moved {installRoot} aside to {aside}");
        try
        {
            removeRegistrations();
        }
        catch
        {
            // Moving back keeps the folder and its registrations together, both present, then
            // rethrows.
            Directory.Move(aside, installRoot); // both gone or both present
            Log.Information($"Registrations could not be removed; moved {aside} back to {installRoot}");
            throw;
        }
        try
        {
            // Once the registrations are gone a failed delete is not undone; the message names the
            // aside folder to remove by hand.
            Directory.Delete(aside, recursive: true);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            throw new InvalidOperationException(
                $"The agent was uninstalled, but its files could not all be deleted from {aside} ({ex.Message}). Delete that folder by hand.", ex);
        }
    }

    /// <summary>
    /// A sibling of the install folder, so the move stays on the same volume.
    /// </summary>
    public static string AsideFolderFor(string installRoot)
    {
        ArgumentException.ThrowIfNullOrEmpty(installRoot);
        // The trailing separator is cut so the suffix joins the folder name, for example C:\Agent\
        // becomes C:\Agent.removing-1f2e...; the GUID keeps repeated attempts apart.
        return System.IO.Path.TrimEndingDirectorySeparator(System.IO.Path.GetFullPath(installRoot)) +
               ".removing-" + Guid.NewGuid().ToString("N");
    }

    /// <summary>
    /// What the uninstall leaves behind: the recordings and the agent's settings.
    /// </summary>
    public static string KeptMessage =>
        $"Your recordings in {AgentInstallLayout.RecordingsFolder} are kept, and so are the agent's settings. " +
        $"Delete that folder yourself if you no longer need them. " +
        $"In Chrome, remove the valdetor Task Mining card at chrome://extensions.";

    private static void AddNote(List<string> notes, string? note)
    {
        if (note != null) notes.Add(note);
    }
}
