using System.Text.RegularExpressions;
using valdetor.SuperLogging;

namespace welmeTro.Helpers;

/// <summary>
/// What is known about a setup's work folder in the user's temp folder: its name, the files
/// in it, how many folders it holds, whether its setup is running, whether this setup runs
/// from it, and whether it is a link.
/// </summary>
public sealed record TempSetupFolder(string Name, IReadOnlyList<string> FileNames,
    int SubfolderCount, bool SetupRunning, bool IsCurrent, bool IsLink = false);

public static class TempSetupCleanup
{
    /// <summary>The prefix of a setup copy's work folder.</summary>
    public const string FolderPrefix = "welmeTro-";

    /// <summary>The prefix, then 32 hex digits.</summary>
    private static readonly Regex CopyFolderName = new(
        "^" + Regex.Escape(FolderPrefix) + "[0-9a-fA-F]{32}$", RegexOptions.CultureInvariant);

    /// <returns>Null when this folder may go; else the reason to keep it.</returns>
    public static string? ReasonToKeep(TempSetupFolder folder)
    {
        ArgumentNullException.ThrowIfNull(folder);
        // The name check comes first so a folder that is not a setup copy is never looked into.
        if (!CopyFolderName.IsMatch(folder.Name))
            return "its name is not a setup copy's";
        // A link is kept without reading its contents, so a delete never follows it into another
        // folder.
        if (folder.IsLink)
            return "it is a link (junction or symbolic link) to another folder, not a folder of ours";
        if (folder.IsCurrent)
            return "this setup runs from it";
        if (folder.SubfolderCount > 0)
            return "it holds folders";
        // Exactly one file, the setup itself, may be in a folder that goes; any other file or none
        // keeps it.
        if (folder.FileNames.Count != 1
            || !string.Equals(folder.FileNames[0], "welmeTro.exe", StringComparison.OrdinalIgnoreCase))
            return folder.FileNames.Count == 0
                ? "it holds no setup"
                : "it holds files other than the setup: " + string.Join(", ", folder.FileNames);
        if (folder.SetupRunning)
            return "the setup in it is running";
        return null;
    }

    /// <summary>
    /// Removes the setup copies left in the temp folder, except the one this run comes from.
    /// </summary>
    public static void RemoveOldCopies(string tempRoot, string currentExe)
    {
        ArgumentException.ThrowIfNullOrEmpty(tempRoot);
        ArgumentException.ThrowIfNullOrEmpty(currentExe);
        List<string> folders;
        string currentFolder;
        IReadOnlyList<RunningProgram> processes;
        try
        {
            if (!Directory.Exists(tempRoot))
                return;
            // The pattern only narrows the listing; ReasonToKeep still checks the full name, as
            // "welmeTro-" followed by 32 hex digits.
            folders = Directory
                .EnumerateDirectories(tempRoot, FolderPrefix + "*")
                .ToList();
            if (folders.Count == 0)
                return;
            // Both sides go through CanonicalPath so the IsCurrent comparison is not thrown off by
            // a trailing separator or relative parts.
            currentFolder = CanonicalPath(Path.GetDirectoryName(Path.GetFullPath(currentExe))
                ?? throw new IOException($"The setup cannot tell the folder of {currentExe}."));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            Log.Warning($"Setup copies in {tempRoot} not looked at: {ex.Message}");
            return;
        }

        processes = AgentProcesses.AllProcesses(); // one listing, not one per copy
        foreach (var folder in folders)
        {
            try
            {
                // One folder's failure is logged and the rest are still tried.
                RemoveIfDisposable(folder, currentFolder, processes);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                Log.Warning($"Could not remove the setup copy in {folder}, left for next time: {ex.Message}");
            }
        }
    }

    private static void RemoveIfDisposable(string path, string currentFolder,
        IReadOnlyList<RunningProgram> processes)
    {
        // Reparse points are tested before Describe so their target is never listed.
        var reason = ReasonToKeep(
            File.GetAttributes(path).HasFlag(FileAttributes.ReparsePoint)
                ? new TempSetupFolder(Path.GetFileName(path), Array.Empty<string>(), 0, false, false, IsLink: true)
                : Describe(path, currentFolder, processes));
        if (reason != null)
        {
            Log.Information($"Temp folder {path} kept: {reason}");
            return;
        }

        // Only the one known file is deleted and the folder is removed without recursion, so
        // anything that appeared since Describe makes the delete fail instead of being lost.
        File.Delete(Path.Combine(path, "welmeTro.exe"));
        Directory.Delete(path);
        Log.Information($"Removed the setup copy left in {path}");
    }

    /// <remarks>
    /// SetupRunning is true when a running program's image is in this folder.
    /// </remarks>
    private static TempSetupFolder Describe(string path, string currentFolder,
        IReadOnlyList<RunningProgram> processes)
    {
        var full = CanonicalPath(path);
        return new TempSetupFolder(
            Path.GetFileName(path),
            Directory.EnumerateFiles(path).Select(Path.GetFileName).Cast<string>().ToList(),
            Directory.EnumerateDirectories(path).Count(),
            AgentProcesses.RunningFrom(full, processes).Count > 0,
            string.Equals(full, currentFolder, StringComparison.OrdinalIgnoreCase));
    }

    private static string CanonicalPath(string path) => Path.GetFullPath(path).TrimEnd('\\');
}
