/*
 * Backup settings as a record; by default backups are on at "04:00" with KeepCount 3.
 */
namespace valdetor.Studio.Types
{
    public record BackupServerSettings
    {
        public bool Enabled { get; set; } = true;

        public string TimeOfDay { get; set; } = "04:00";

        public string OutputDirectory { get; set; } = @"C:\valdetorBackup";

        public int KeepCount { get; set; } = 3;
    }
}
