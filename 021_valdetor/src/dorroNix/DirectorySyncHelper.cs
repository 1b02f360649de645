/*
 * Mirrors a source directory tree into a target directory on a thread-pool task. The static
 * SyncDirectories builds an instance and awaits SyncronizeAsync, which runs Syncronize through
 * Task.Run; Syncronize checks that the source exists and starts the recursive private
 * SyncDirectories. For each folder, that method copies new or changed files, recurses into
 * subfolders, and then deletes target entries with no same-named source entry. Copy failures are
 * recorded in the supplied DirectorySyncErrors and reported to progress; delete failures are only
 * reported.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace dorroNix
{
    public class DirectorySyncHelper
    {
        private readonly string _source;
        private readonly string _target;
        private readonly HashSet<string> _excludedDirs;
        private readonly HashSet<string> _excludedFiles;

        public DirectorySyncHelper(string source, string target, IEnumerable<string> excludedDirs, IEnumerable<string> excludedFiles)
        {
            _source = source;
            _target = target;
            // Exclusions match bare folder names case-insensitively, not paths, so "bin" is
            // excluded at any depth.
            _excludedDirs = new HashSet<string>(excludedDirs, StringComparer.OrdinalIgnoreCase);
            // Excluded file names are checked only during cleanup: such files are still copied,
            // but they are never deleted from the target.
            _excludedFiles = new HashSet<string>(excludedFiles, StringComparer.OrdinalIgnoreCase);
        }
       
        public static async Task SyncDirectories(string sourceDirectory, string destinationDirectory, IEnumerable<string> excludedFolders = null, IEnumerable<string> excludedFiles = null, IProgress<string> progress = null, DirectorySyncErrors syncErrors = null)
        {
            // Null exclusion lists become empty arrays because the HashSet constructor rejects a
            // null collection.
            var instance = new DirectorySyncHelper(sourceDirectory, destinationDirectory, excludedFolders ?? Array.Empty<string>(), excludedFiles ?? Array.Empty<string>());
            await instance.SyncronizeAsync(progress, syncErrors);
        }

        public async Task SyncronizeAsync(IProgress<string> progress, DirectorySyncErrors syncErrors)
        {
            // Exceptions thrown inside the task, such as DirectoryNotFoundException, surface to
            // the caller at the await.
            await Task.Run(() => 
            {
                Syncronize(progress, syncErrors);
            });
        }

        private void Syncronize(IProgress<string> progress, DirectorySyncErrors syncErrors)
        {
            var sourceDirectory = new DirectoryInfo(_source);
            var targetDirectory = new DirectoryInfo(_target);

            // A missing source throws before anything in the target is created or deleted.
            if (!sourceDirectory.Exists)
                throw new DirectoryNotFoundException($"Source directory not found: {_source}");

            SyncDirectories(sourceDirectory, targetDirectory, progress, syncErrors);
        }

        private void SyncDirectories(DirectoryInfo source, DirectoryInfo target, IProgress<string> progress, DirectorySyncErrors syncErrors)
        {
            // If the root source folder's own name is excluded, the whole sync does nothing.
            if (_excludedDirs.Contains(source.Name))
                return;

            if (!target.Exists)
                target.Create();

            // Sync files in current directory
            foreach (FileInfo sourceFile in source.GetFiles())
            {
                var targetFilePath = Path.Combine(target.FullName, sourceFile.Name);
                var targetFile = new FileInfo(targetFilePath);

                var lastWriteTimeUtcSource  = sourceFile.LastWriteTimeUtc;
                // A missing target gets DateTime.MinValue, which guarantees the timestamps differ.
                var lastWriteTimeUtcTarget = File.Exists(targetFilePath) ? File.GetLastWriteTimeUtc(targetFilePath) : DateTime.MinValue;

                // File.Exists is tested first, so targetFile.Length, which throws for a missing
                // file, is read only when the target exists. A timestamp difference in either
                // direction triggers a copy: a target at 09:00 or 11:00 against a 10:00 source is
                // overwritten. Matching time and length are skipped even if the contents differ.
                if (!File.Exists(targetFilePath) || lastWriteTimeUtcSource != lastWriteTimeUtcTarget || sourceFile.Length != targetFile.Length)
                {
                    try
                    {
                        sourceFile.CopyTo(targetFilePath, true);
                        
                        if (progress != null)
                            progress.Report($"Copied {sourceFile.FullName} to {targetFilePath}");
                    }
                    catch (Exception ex)
                    {
                        // The error is logged, and the loop continues with the next file.
                        syncErrors.AddError( sourceFile, targetFile, ex );

                        if (progress != null)
                            progress.Report($"Error copying {sourceFile.FullName} to {targetFilePath}: {ex.Message}");
                    }
                }
            }

            // Recursively sync subfolders
            foreach (DirectoryInfo sourceSubDir in source.GetDirectories())
            {
                // Created before the exclusion check in the recursive call, so an excluded source
                // folder still leaves an empty folder in the target. A target file with the same
                // name is removed first so the folder can be created.
                var nextTargetPath = Path.Combine(target.FullName, sourceSubDir.Name);
                if (File.Exists(nextTargetPath))
                    File.Delete(nextTargetPath);
                DirectoryInfo nextTargetSubDir = target.CreateSubdirectory(sourceSubDir.Name);
                // Recursion depth equals the depth of the source tree.
                SyncDirectories(sourceSubDir, nextTargetSubDir, progress, syncErrors);
            }

            // Cleanup extra files/folders in target
            CleanExtraItems(source, target, progress);
        }

        /// <summary>
        /// Cleanup runs after the subfolders are synced and affects only this level; deeper levels
        /// were cleaned by their own recursive calls.
        /// </summary>
        private void CleanExtraItems(DirectoryInfo source, DirectoryInfo target, IProgress<string> progress)
        {
            // Case-insensitive names mean a target "A.txt" is kept when the source has "a.txt".
            var sourceFileNames = new HashSet<string>(source.GetFiles().Select(f => f.Name), StringComparer.OrdinalIgnoreCase);
            foreach (var targetFile in target.GetFiles())
            {
                if (_excludedFiles.Contains(targetFile.Name))
                    continue;

                if (!sourceFileNames.Contains(targetFile.Name))
                {
                    try
                    {
                        targetFile.Delete();

                        if (progress != null)
                            progress.Report($"Deleted {targetFile.FullName}");

                    }
                    catch (Exception ex)
                    {
                        // Delete failures go only to progress and never to the error list.
                        if (progress != null)
                            progress.Report($"Error deleting {targetFile.FullName}. (The application will still work): {ex.Message}");
                    }

                }
            }

            var sourceDirNames = new HashSet<string>(source.GetDirectories().Select(d => d.Name), StringComparer.OrdinalIgnoreCase);
            foreach (var targetDirectory in target.GetDirectories())
            {
                // Excluded target folders survive even when they are absent from the source.
                if (_excludedDirs.Contains(targetDirectory.Name))
                    continue;

                if (!sourceDirNames.Contains(targetDirectory.Name))
                {
                    try
                    {
                        // Deleting recursively removes the whole target subtree along with its
                        // files.
                        targetDirectory.Delete(true);

                        if (progress != null)
                            progress.Report($"Deleted {targetDirectory.FullName}");

                    }
                    catch (Exception ex)
                    {
                        if (progress != null)
                            progress.Report($"Error deleting {targetDirectory.FullName}. (The application will still work): {ex.Message}");
                    }
                }
            }
        }
    }
}
