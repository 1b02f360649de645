using System;
using System.IO;
using System.IO.Compression;
using valdetor.SuperLogging;

namespace valdetor.Updater.Core
{
	/// <summary>
	/// Engine for file synchronization, backup, and rollback operations.
	/// </summary>
	public static class FileSyncEngine
	{
		/// <summary>
		/// Creates a timestamped backup of a directory.
		/// </summary>
		/// <param name="sourceDirectory">Directory to backup.</param>
		/// <param name="backupPath">Path where backup will be stored.</param>
		/// <returns>Path to the created backup directory, or null if backup failed.</returns>
		public static string BackupDirectory(string sourceDirectory, string backupPath)
		{
			try
			{
				if (!Directory.Exists(sourceDirectory))
				{
					Log.Warning($"Source directory does not exist: {sourceDirectory}");
					return null;
				}

				// The name has one-second resolution, so two backups of the same path within the
				// same second land in the same folder and the second copy overwrites files of the
				// first.
				string timestamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");
				string backupDirectory = Path.Combine(backupPath, $"Backup_{timestamp}");

				Log.Information($"Creating backup: {sourceDirectory} -> {backupDirectory}");
				Directory.CreateDirectory(backupDirectory);

				// File copy errors inside are logged and rethrown, so a backup with missing files
				// reaches the catch and returns null, as does a failure to list or create a directory.
				CopyDirectory(sourceDirectory, backupDirectory, recursive: true);

				Log.Information($"Backup created successfully: {backupDirectory}");
				return backupDirectory;
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"Failed to backup directory: {sourceDirectory}");
				// Null means no backup exists, both when the source is missing and when copying
				// fails, so callers must check before relying on a rollback.
				return null;
			}
		}

		/// <summary>
		/// Synchronizes files from source to destination directory.
		/// </summary>
		/// <param name="sourceDirectory">Source directory containing new files.</param>
		/// <param name="destinationDirectory">Destination directory to update.</param>
		/// <param name="progress">Optional progress reporter.</param>
		public static void SyncFiles(string sourceDirectory, string destinationDirectory, IProgress<string> progress = null)
		{
			try
			{
				if (!Directory.Exists(sourceDirectory))
				{
					throw new DirectoryNotFoundException($"Source directory not found: {sourceDirectory}");
				}

                progress?.Report($"Syncing files: {sourceDirectory} -> {destinationDirectory}");
				Log.Information($"Syncing files: {sourceDirectory} -> {destinationDirectory}");

				// Create destination directory if needed
				Directory.CreateDirectory(destinationDirectory);

				// Copy all files and directories recursively
				CopyDirectory(sourceDirectory, destinationDirectory, recursive: true, progress);

                progress?.Report($"File sync completed successfully");
				Log.Information($"File sync completed successfully");
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"Failed to sync files from {sourceDirectory} to {destinationDirectory}");
				throw;
			}
		}

		/// <summary>
		/// Recursively copies directory contents.
		/// </summary>
		private static void CopyDirectory(string sourceDir, string destinationDir, bool recursive, IProgress<string> progress = null)
		{
			var source = new DirectoryInfo(sourceDir);
			if (!source.Exists)
			{
				throw new DirectoryNotFoundException($"Source directory not found: {source.FullName}");
			}

			// Create destination directory
			Directory.CreateDirectory(destinationDir);

			// Copy all files
			foreach (var file in source.GetFiles())
			{
				try
				{
					string destFile = Path.Combine(destinationDir, file.Name);
					// Files are overwritten but never removed, so a file present in the
					// destination and absent from the source survives the sync.
					file.CopyTo(destFile, overwrite: true);
				}
				catch (Exception ex)
				{
					// Per-file failures, such as a locked file, stop the walk so the caller
					// learns that the result is incomplete.
					Log.Error(ex, $"Failed to copy file: {file.FullName}");
					throw;
				}
			}

			// Recursively copy subdirectories
			if (recursive)
			{
				foreach (var subDir in source.GetDirectories())
				{
					string newDestDir = Path.Combine(destinationDir, subDir.Name);
					// The progress reporter is passed down but only the callers report to it, so
					// nested folders add no progress messages.
					CopyDirectory(subDir.FullName, newDestDir, recursive: true, progress);
				}
			}
		}

		/// <summary>
		/// Restores a directory from a backup.
		/// </summary>
		/// <param name="backupPath">Path to backup directory.</param>
		/// <param name="destinationDirectory">Directory to restore to.</param>
		public static void RollbackFromBackup(string backupPath, string destinationDirectory)
		{
			try
			{
				if (!Directory.Exists(backupPath))
				{
					throw new DirectoryNotFoundException($"Backup directory not found: {backupPath}");
				}

				Log.Information($"Rolling back from backup: {backupPath} -> {destinationDirectory}");

				Directory.CreateDirectory(destinationDirectory);

				// Restore from backup
				CopyDirectory(backupPath, destinationDirectory, recursive: true);

				Log.Information($"Rollback completed successfully");
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"Failed to rollback from backup: {backupPath}");
				throw;
			}
		}

		/// <summary>
		/// Deletes a backup directory.
		/// </summary>
		/// <param name="backupPath">Path to backup directory to delete.</param>
		public static void CleanupBackup(string backupPath)
		{
			try
			{
				if (Directory.Exists(backupPath))
				{
					Log.Information($"Cleaning up backup: {backupPath}");
					Directory.Delete(backupPath, recursive: true);
					Log.Information($"Backup cleanup completed");
				}
			}
			catch (Exception ex)
			{
				// Swallowing errors lets a partly deleted backup stay on disk with no exception
				// reaching the caller.
				Log.Error(ex, $"Failed to cleanup backup: {backupPath}");
				// Don't throw - cleanup is non-critical
			}
		}

		/// <summary>
		/// Extracts a zip file to the specified directory.
		/// </summary>
		/// <param name="zipFilePath">Path to zip file.</param>
		/// <param name="extractPath">Directory to extract to.</param>
		/// <param name="progress">Optional progress reporter.</param>
		public static void UnzipFile(string zipFilePath, string extractPath, IProgress<string> progress = null)
		{
			try
			{
				if (!File.Exists(zipFilePath))
				{
					throw new FileNotFoundException($"Zip file not found: {zipFilePath}");
				}

				progress?.Report($"Extracting: {zipFilePath}");
				Log.Information($"Extracting: {zipFilePath} to {extractPath}");

				// Create extraction directory if needed
				Directory.CreateDirectory(extractPath);

				// Extract zip file
				ZipFile.ExtractToDirectory(zipFilePath, extractPath, overwriteFiles: true);

				progress?.Report($"Extraction completed");
				Log.Information($"Extraction completed");
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"Failed to unzip file: {zipFilePath}");
				throw;
			}
		}
	}
}
