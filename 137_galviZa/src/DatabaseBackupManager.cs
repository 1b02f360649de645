/*
 * Copies the SQLite database file into a Backups folder next to it at startup, then trims that
 * folder to the newest ten copies. PerformStartupBackup is the only entry point. It gets the
 * connection string and file path from SqliteHelper and stops quietly at the first missing piece.
 * Next it runs an integrity check on its own connection, then copies the file and prunes the
 * folder. Each backup is named by today's local date, so repeated runs on one day overwrite the
 * same file. All exceptions are logged and swallowed, so a failed backup never stops startup.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using galviZa.Configuration;
using Serilog;

namespace galviZa
{
    /// <summary>
    /// Manages automatic daily backups of the SQLite database.
    /// Creates backups on first launch of the day and maintains up to 10 backups.
    /// </summary>
    public static class DatabaseBackupManager
    {
        /// <summary>
        /// Pruning counts every file matching the prefix and extension pattern, including ones this
        /// class did not write.
        /// </summary>
        private const int MaxBackupsToKeep = 10;
        private const string BackupFolderName = "Backups";
        private const string BackupFilePrefix = "valdetor_";
        private const string BackupFileExtension = ".db";

        /// <summary>
        /// Performs the daily backup check and creates a backup if needed.
        /// Call this early in application startup, before the database is used.
        /// </summary>
        public static void PerformStartupBackup()
        {
            try
            {
                var currentConnection = SqliteHelper.TryToGetDatabaseConnection();

                if (string.IsNullOrEmpty(currentConnection))
                {
                    Log.Debug("No database connection configured - skipping backup (first launch)");
                    return;
                }

                var databasePath = SqliteHelper.GetDatabaseFilePath(currentConnection);

                if (string.IsNullOrEmpty(databasePath))
                {
                    Log.Debug("Could not determine database path - skipping backup");
                    return;
                }

                if (!File.Exists(databasePath))
                {
                    Log.Debug("Database file does not exist at {Path} - skipping backup", databasePath);
                    return;
                }

                // If the check fails, the method returns before copying, so the damaged file does
                // not become a backup. Pruning is skipped too, so no older good backup is pushed
                // out.
                if (!CheckDatabaseIntegrity(currentConnection))
                {
                    Log.Warning("Database integrity check failed - skipping backup to avoid preserving corrupted data");
                    return;
                }

                // A null return means the copy failed and was already logged. Pruning still runs
                // afterwards.
                var backupPath = CreateBackup(databasePath);
                if (!string.IsNullOrEmpty(backupPath))
                {
                    Log.Information("Database backup created: {BackupPath}", backupPath);
                }

                // The directory is computed again here because CreateBackup returns only the file
                // path.
                CleanupOldBackups(GetBackupDirectory(databasePath));
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Database backup failed during startup");
            }
        }

        /// <summary>
        /// Checks if the SQLite database passes integrity check.
        /// </summary>
        private static bool CheckDatabaseIntegrity(string connectionString)
        {
            try
            {
                using (var connection = new SqliteConnection(connectionString))
                {
                    connection.Open();

                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "PRAGMA integrity_check;";
                        // ExecuteScalar reads the first column of the first row. A healthy
                        // database gives the single row "ok". Otherwise the rows describe
                        // problems, and only the first one is logged.
                        var result = command.ExecuteScalar()?.ToString();

                        // A null result (no rows) makes this comparison false, so it counts as a
                        // failed check.
                        var isOk = result?.Equals("ok", StringComparison.OrdinalIgnoreCase) == true;

                        if (isOk)
                        {
                            Log.Debug("Database integrity check passed");
                        }
                        else
                        {
                            Log.Warning("Database integrity check returned: {Result}", result);
                        }

                        return isOk;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error during database integrity check");
                return false;
            }
        }

        /// <summary>
        /// Creates a backup of the database file.
        /// </summary>
        private static string CreateBackup(string databasePath)
        {
            try
            {
                var backupDirectory = GetBackupDirectory(databasePath);

                if (!Directory.Exists(backupDirectory))
                {
                    Directory.CreateDirectory(backupDirectory);
                    Log.Debug("Created backup directory: {BackupDir}", backupDirectory);
                }

                var backupFileName = GetBackupFileName();
                var backupPath = Path.Combine(backupDirectory, backupFileName);

                // Overwrite lets a second run on the same day replace that day's file instead of
                // throwing.
                File.Copy(databasePath, backupPath, overwrite: true);

                return backupPath;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error creating database backup");
                return null;
            }
        }

        /// <summary>
        /// Removes old backups, keeping only the most recent MaxBackupsToKeep files.
        /// </summary>
        private static void CleanupOldBackups(string backupDirectory)
        {
            try
            {
                if (!Directory.Exists(backupDirectory))
                {
                    return;
                }

                // All matched paths share one directory and embed a zero-padded yyyy-MM-dd date.
                // Descending string order therefore puts the newest first.
                var backupFiles = Directory.GetFiles(backupDirectory, $"{BackupFilePrefix}*{BackupFileExtension}")
                    .OrderByDescending(f => f)
                    .ToList();

                // With 12 matching files, Skip(10) yields the two oldest. With ten or fewer,
                // nothing is deleted.
                var filesToDelete = backupFiles.Skip(MaxBackupsToKeep).ToList();

                foreach (var file in filesToDelete)
                {
                    // A separate catch per file means one locked file does not stop the rest from
                    // being deleted.
                    try
                    {
                        File.Delete(file);
                        Log.Debug("Deleted old backup: {BackupFile}", file);
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(ex, "Could not delete old backup: {BackupFile}", file);
                    }
                }

                if (filesToDelete.Count > 0)
                {
                    Log.Information("Cleaned up {Count} old backup(s)", filesToDelete.Count);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error during backup cleanup");
            }
        }

        /// <summary>
        /// Gets the backup directory path (Backups folder in the database directory).
        /// </summary>
        private static string GetBackupDirectory(string databasePath)
        {
            var databaseDirectory = Path.GetDirectoryName(databasePath);

            // GetDirectoryName gives empty for a bare file name and null for a root path. In
            // either case the backups go under the working directory.
            if (string.IsNullOrEmpty(databaseDirectory))
            {
                databaseDirectory = Environment.CurrentDirectory;
            }

            return Path.Combine(databaseDirectory, BackupFolderName);
        }

        /// <summary>
        /// Gets the backup filename for today.
        /// Format: valdetor_YYYY-MM-DD.db
        /// </summary>
        private static string GetBackupFileName()
        {
            // DateTime.Today is the local date, so the file name changes at local midnight.
            return $"{BackupFilePrefix}{DateTime.Today:yyyy-MM-dd}{BackupFileExtension}";
        }
    }
}
