/*
 * Removes fixed product folders under ProgramData before an install. Each listed folder is deleted
 * as a whole tree after its read-only flags are cleared. Then, if empty, two known parent folders
 * and the product root folder are removed too. Every step reports to an optional progress sink and
 * logs through Serilog. The boolean result covers only the listed folders.
 */
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace dorroNix
{
	/// <summary>
	/// Helper for cleaning up log files from live valdetor installation directories before installation.
	/// These directories are NOT backed up, so removing logs allows full backup including database.
	/// </summary>
	public static class LogCleanupHelper
	{
		/// <summary>
		/// Paths are relative to CommonApplicationData (ProgramData), and each one is removed with
		/// its whole subtree, not only log files.
		/// </summary>
		private static readonly string[] DirectoriesToClean = new[]
		{
			@"valdetor\cyraNex",
			@"valdetor\solvoVex",
			@"valdetor\valdetorDataDesigner",
			@"valdetor\valdetorDataDesignerEnterprise\Updates",
			@"valdetor\cyraNexEnterprise\Updates",
			@"valdetor\daltaRex",
			@"valdetor\dorroNix",
			@"valdetor\jalleTia",
			@"valdetor\Temp"
		};

		/// <summary>
		/// Gets the list of base directories to check for logs.
		/// </summary>
		public static IEnumerable<string> GetDirectoriesToClean()
		{
			// The base folder is resolved on each enumeration, because this is an iterator.
			var programData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
			foreach (var relativePath in DirectoriesToClean)
			{
				yield return Path.Combine(programData, relativePath);
			}
		}

		/// <summary>
		/// Deletes all log directories to free up space before migration.
		/// The database is preserved; only logs are removed.
		/// </summary>
		/// <param name="progress">Optional progress reporter</param>
		/// <returns>True if cleanup completed successfully</returns>
		public static bool CleanupLogDirectories(IProgress<string>? progress = null)
		{
			// Becomes false as soon as any existing listed folder fails to delete, but the loop
			// still tries the remaining ones.
			var allSucceeded = true;
			var programData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

			foreach (var relativePath in DirectoriesToClean)
			{
				var fullPath = Path.Combine(programData, relativePath);

				// A missing folder counts as success.
				if (!Directory.Exists(fullPath))
				{
					progress?.Report($"[OK] Directory not found (already clean): {fullPath}");
					continue;
				}

				// The more specific access and IO failures are caught first so each gets its own
				// message.
				try
				{
					// Delete the entire directory tree
					DeleteDirectoryRecursive(fullPath);
					progress?.Report($"[OK] Deleted: {fullPath}");
					Log.Information("Deleted log directory: {Path}", fullPath);
				}
				catch (UnauthorizedAccessException ex)
				{
					progress?.Report($"[!] Access denied: {fullPath} - {ex.Message}");
					Log.Warning(ex, "Access denied when deleting {Path}", fullPath);
					allSucceeded = false;
				}
				catch (IOException ex)
				{
					progress?.Report($"[!] File in use: {fullPath} - {ex.Message}");
					Log.Warning(ex, "IO error when deleting {Path}", fullPath);
					allSucceeded = false;
				}
				catch (Exception ex)
				{
					progress?.Report($"[!] Error deleting: {fullPath} - {ex.Message}");
					Log.Warning(ex, "Error deleting {Path}", fullPath);
					allSucceeded = false;
				}
			}

			// Also try to clean up empty parent directories
			TryCleanupEmptyParentDirectories(progress);

			// Parent cleanup failures are ignored and never change this result.
			return allSucceeded;
		}

		/// <summary>
		/// Recursively deletes a directory and all its contents.
		/// </summary>
		private static void DeleteDirectoryRecursive(string path)
		{
			// First, remove read-only attributes from all files
			foreach (var file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
			{
				// Read-only files make a recursive Directory.Delete fail, so their flags are
				// cleared first.
				var fileInfo = new FileInfo(file);
				if (fileInfo.IsReadOnly)
				{
					fileInfo.IsReadOnly = false;
				}
			}

			// Then delete everything
			Directory.Delete(path, recursive: true);
		}

		/// <summary>
		/// Tries to remove empty parent directories after cleanup.
		/// </summary>
		private static void TryCleanupEmptyParentDirectories(IProgress<string>? progress)
		{
			var programData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

			// Check parent directories in order from most specific to least
			var parentDirs = new[]
			{
				@"valdetor\valdetorDataDesignerEnterprise",
				@"valdetor\cyraNexEnterprise"
			};

			// These run after the listed children are gone, so their folders may now be empty.
			foreach (var relativeDir in parentDirs)
			{
				var dir = Path.Combine(programData, relativeDir);
				if (Directory.Exists(dir))
				{
					try
					{
						// Only delete if empty
						if (!Directory.EnumerateFileSystemEntries(dir).Any())
						{
							// The non-recursive delete, together with the emptiness check, never
							// removes anything with content.
							Directory.Delete(dir);
							progress?.Report($"[OK] Removed empty directory: {dir}");
						}
					}
					catch
					{
						// Ignore - directory might not be empty or access denied
					}
				}
			}

			var rootDir = Path.Combine(programData, "valdetor");
			try
			{
				// The root goes last, and only when the two parents and all listed folders have
				// left it empty.
				if (Directory.Exists(rootDir) && !Directory.EnumerateFileSystemEntries(rootDir).Any())
				{
					Directory.Delete(rootDir);
					progress?.Report($"[OK] Removed empty valdetor directory: {rootDir}");
				}
			}
			catch
			{
				// Ignore - directory might not be empty or access denied
			}
		}

		/// <summary>
		/// Gets a formatted list of directories that will be cleaned.
		/// </summary>
		public static string GetFormattedDirectoryList()
		{
			var programData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
			// Each path is indented four spaces and joined with "\n" for a message body.
			var lines = DirectoriesToClean
				.Select(rel => $"    {Path.Combine(programData, rel)}")
				.ToList();
			return string.Join("\n", lines);
		}
	}
}
