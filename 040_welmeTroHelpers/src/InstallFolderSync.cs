using valdetor.SuperLogging;

namespace welmeTro.Helpers;

/// <summary>
/// Keeps an install folder in step with a new release: copies what the release ships, and removes what the release no
/// longer ships. Non-destructive: the Setup and logs folders and the relay's host manifest are never touched.
/// </summary>
public static class InstallFolderSync
{
    /// <summary>The folders under a valdetor agent install root that hold user or agent-written content, kept across updates.</summary>
    private static readonly HashSet<string> KeptFolders = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "Setup", "logs" };

    /// <summary>Single files that are kept across updates: the agent's native-messaging manifest, rewritten on install.</summary>
    private static readonly HashSet<string> KeptFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { Path.Combine("relay", "com.valdetor.taskmining.json") };

    /// <summary>Works out what to copy into <paramref name="installRoot"/> from <paramref name="packageRoot"/>, and what to delete, without touching either folder.</summary>
    /// <param name="packageRoot">The extracted release.</param>
    /// <param name="installRoot">The folder the agent is installed in.</param>
    /// <returns>The copies and removals, longest removal folder paths first.</returns>
    public static SyncPlan Plan(string packageRoot, string installRoot)
    {
        ArgumentException.ThrowIfNullOrEmpty(packageRoot);
        ArgumentException.ThrowIfNullOrEmpty(installRoot);

        var package = new DirectoryInfo(packageRoot);
        var copies = new List<string>();
        var unchanged = 0;

        foreach (var file in package.EnumerateFiles("*", SearchOption.AllDirectories))
        {
            var relative = Path.GetRelativePath(package.FullName, file.FullName);
            if (IsKept(relative))
            {
                continue; // a package should not ship any, but the Setup folder is never overwritten from one
            }

            var existing = new FileInfo(Path.Combine(installRoot, relative));
            // Size and UTC write time stand in for content, so a file rebuilt with the same size
            // and timestamp is counted unchanged and never copied.
            if (!existing.Exists || existing.Length != file.Length || existing.LastWriteTimeUtc != file.LastWriteTimeUtc)
            {
                copies.Add(relative);
            }
            else
            {
                unchanged++;
            }
        }

        var deletes = new List<string>();
        var deleteFolders = new List<string>();
        var install = new DirectoryInfo(installRoot);

        if (install.Exists)
        {
            foreach (var file in install.EnumerateFiles("*", SearchOption.AllDirectories))
            {
                var relative = Path.GetRelativePath(install.FullName, file.FullName);
                // A file counts as stale only when the package has no file at the same relative
                // path; the check goes to disk, not to the copy list.
                if (!IsKept(relative) && !File.Exists(Path.Combine(packageRoot, relative)))
                {
                    deletes.Add(relative);
                }
            }

            foreach (var folder in install.EnumerateDirectories("*", SearchOption.AllDirectories))
            {
                var relative = Path.GetRelativePath(install.FullName, folder.FullName);
                // Folders use the same rule, so an empty folder the package still ships is kept
                // even if all its files are gone.
                if (!IsKept(relative) && !Directory.Exists(Path.Combine(packageRoot, relative)))
                {
                    deleteFolders.Add(relative);
                }
            }
        }

        // Deepest folders sort first by path length, so a nested folder is removed before its
        // parent; each recursive delete then finds its target still there.
        deleteFolders.Sort((a, b) => b.Length.CompareTo(a.Length));
        return new SyncPlan(copies, deletes, deleteFolders, unchanged);
    }

    /// <summary>Makes the install folder match the package: copies what the release ships, then deletes what it no longer ships.</summary>
    /// <param name="plan">From <see cref="Plan"/>.</param>
    /// <param name="packageRoot">The extracted release.</param>
    /// <param name="installRoot">The folder the agent is installed in.</param>
    /// <param name="progress">Receives one line per file as it is touched, for a visible progress panel.</param>
    public static void Apply(SyncPlan plan, string packageRoot, string installRoot, IProgress<string>? progress)
    {
        ArgumentNullException.ThrowIfNull(plan);
        ArgumentException.ThrowIfNullOrEmpty(packageRoot);
        ArgumentException.ThrowIfNullOrEmpty(installRoot);

        // Created up front so a fresh install with an empty plan still leaves the root folder in
        // place.
        Directory.CreateDirectory(installRoot);

        foreach (var relative in plan.Copy)
        {
            var target = new FileInfo(Path.Combine(installRoot, relative));
            target.Directory?.Create();
            // File.Copy with overwrite refuses a read-only target, so the flag is cleared first.
            if (target.Exists && target.IsReadOnly)
            {
                target.IsReadOnly = false;
            }

            progress?.Report("Installing: " + relative);
            // Copies run before deletes, so a failure part way leaves extra old files rather than
            // missing new ones.
            File.Copy(Path.Combine(packageRoot, relative), target.FullName, overwrite: true);
        }

        foreach (var relative in plan.Delete)
        {
            var target = new FileInfo(Path.Combine(installRoot, relative));
            // Delete fails on a read-only file, so the attribute is dropped before removal.
            if (target.IsReadOnly)
            {
                target.IsReadOnly = false;
            }

            progress?.Report("Removing: " + relative);
            target.Delete();
        }

        foreach (var relative in plan.DeleteFolders)
        {
            // Recursive, since a removed folder may still hold kept-name content below its top
            // level, or files already removed.
            Directory.Delete(Path.Combine(installRoot, relative), recursive: true);
        }

        Log.Information($"Synced {packageRoot} into {installRoot}: {plan.Copy.Count} copied, {plan.Delete.Count} removed, {plan.Unchanged} unchanged");
    }

    private static bool IsKept(string relative)
    {
        // Exact relative paths from the install or package root are checked first, since the
        // manifest sits inside a folder that is otherwise synced.
        if (KeptFiles.Contains(relative))
        {
            return true;
        }

        // Only the first path segment decides, so "logs" at the root is kept but a nested "x\logs"
        // is not; matching ignores case.
        var topFolder = relative.Split(Path.DirectorySeparatorChar, StringSplitOptions.None)[0];
        return KeptFolders.Contains(topFolder);
    }
}
