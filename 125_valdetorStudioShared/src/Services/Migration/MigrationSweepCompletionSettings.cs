using System;
using System.Data;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using valdetor.DatabaseRepository.Models;
using Serilog;

namespace valdetor.Studio.Shared.Services.Migration
{
    /// <summary>
    /// Persisted "the migration conversion has finished" flag. Backed by
    /// <c>tbl_server_setting</c> with key <see cref="SettingKey"/>.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The gate middleware needs to release for users on two distinct exit paths:
    /// </para>
    /// <list type="number">
    /// <item>
    /// <description>
    /// <b>Full success</b>: the conversion finished and no TblProject row is left at
    /// <c>format_version = 1</c>. The DB query already detects this and the gate releases.
    /// </description>
    /// </item>
    /// <item>
    /// <description>
    /// <b>Convert finished but some projects remain v=1</b>: a project failed to convert
    /// or its file/folder isn't on the server at all. Without this flag the
    /// "any rows still at 1 → keep gating" rule would keep redirecting users to
    /// /migration forever, even though the conversion had already finished.
    /// </description>
    /// </item>
    /// </list>
    /// <para>
    /// This setting covers case 2: it is set once the sweep has run. Any subsequent
    /// request — including after a process restart, since the value is persisted — sees
    /// the flag and releases the gate even when some rows are left at v=1.
    /// </para>
    /// </remarks>
    public sealed class MigrationSweepCompletionSettings
    {
        /// <summary>Setting key under which the flag lives. Distinct from <see cref="MigrationModeSettings.SettingKey"/>.</summary>
        public const string SettingKey = "MigrationSweepCompleted";

        /// <summary>Category used when inserting a brand-new row, mirrors the mode setting.</summary>
        public const string SettingCategory = "Migration";

        /// <summary>
        /// Static and process-wide; once true is cached it is never reset outside tests, so the
        /// completion exit stays open until restart.
        /// </summary>
        private static bool? _cachedValue;
        private static readonly object CacheLock = new object();

        /// <summary>
        /// Reads the persisted flag. Caches the answer on the first successful read so
        /// subsequent calls don't hit the DB for the lifetime of the process.
        /// </summary>
        public async Task<bool> IsCompletedAsync(ValdetorContext db, CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(db);

            // Checked under the lock, then released before the DB read because a lock cannot be
            // held across an await.
            lock (CacheLock)
            {
                if (_cachedValue.HasValue)
                {
                    return _cachedValue.Value;
                }
            }

            string? rawValue;
            try
            {
                rawValue = await ReadSettingValueAsync(db, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // On an unmigrated master or transient failure: gate keeps working
                // off the "any rows behind → hold" rule. False is the safe
                // default — never accidentally release the gate.
                Log.Warning(ex, "MigrationSweepCompletionSettings: failed to read flag from tbl_server_setting, treating as not completed");
                // Returning false without caching means the read is retried on the next gate
                // probe, at most once per gate cache window.
                return false;
            }

            var resolved = ParseBool(rawValue);
            lock (CacheLock)
            {
                // ??= keeps a true written by MarkCompletedAsync during this read instead of
                // replacing it with an older false.
                _cachedValue ??= resolved;
                return _cachedValue.Value;
            }
        }

        /// <summary>
        /// Read of the last successfully-loaded value without touching the database.
        /// Returns null when nothing has been cached yet.
        /// </summary>
        public bool? PeekCachedCompletion()
        {
            lock (CacheLock)
            {
                return _cachedValue;
            }
        }

        /// <summary>
        /// Persists the "sweep finished" flag and updates the in-process cache. Idempotent —
        /// safe to call multiple times. UPDATE first, INSERT-on-zero-rows fallback mirrors the
        /// pattern in <see cref="MigrationModeSettings.SetModeAsync"/>.
        /// </summary>
        public async Task MarkCompletedAsync(ValdetorContext db, CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(db);

            var nowUtc = DateTime.UtcNow;

            // The value is always the literal "true", so repeated calls only refresh
            // date_modified.
            var rows = await db.Database.ExecuteSqlRawAsync(
                "UPDATE tbl_server_setting SET setting_value = {0}, date_modified = {1} WHERE setting_key = {2}",
                new object[] { "true", nowUtc, SettingKey },
                cancellationToken).ConfigureAwait(false);

            // Zero updated rows means no row exists yet; concurrent first calls can each insert
            // since the two statements are not atomic.
            if (rows == 0)
            {
                await db.Database.ExecuteSqlRawAsync(
                    "INSERT INTO tbl_server_setting (setting_key, setting_name, setting_description, setting_value, setting_type, is_encrypted, category, date_created, date_modified) " +
                    "VALUES ({0}, {1}, {2}, {3}, 'String', 0, {4}, {5}, {6})",
                    new object[] { SettingKey, SettingKey, "Set true once the v360 dataset migration sweep has run end-to-end. Survives process restart so the migration gate stays released even if some projects remain v=1 due to unrecoverable failures.", "true", SettingCategory, nowUtc, nowUtc },
                    cancellationToken).ConfigureAwait(false);
            }

            lock (CacheLock)
            {
                // Cached only after the write succeeds, so a failed write leaves the gate relying
                // on the project count.
                _cachedValue = true;
            }

            Log.Information("MigrationSweepCompletionSettings: persisted MigrationSweepCompleted=true");
        }

        /// <summary>For tests only: clears the process-wide cache so the next read re-queries the DB.</summary>
        public static void ResetCacheForTesting()
        {
            lock (CacheLock)
            {
                _cachedValue = null;
            }
        }

        private static async Task<string?> ReadSettingValueAsync(ValdetorContext db, CancellationToken cancellationToken)
        {
            // Uses the context's own connection and closes it only when this method opened it,
            // leaving an already-open connection as found.
            var connection = db.Database.GetDbConnection();
            var opened = false;

            if (connection.State != ConnectionState.Open)
            {
                await connection.OpenAsync(cancellationToken).ConfigureAwait(false);
                opened = true;
            }

            try
            {
                using var cmd = connection.CreateCommand();
                cmd.CommandText = "SELECT setting_value FROM tbl_server_setting WHERE setting_key = @key";

                var param = cmd.CreateParameter();
                param.ParameterName = "@key";
                param.Value = SettingKey;
                cmd.Parameters.Add(param);

                var scalar = await cmd.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
                // A missing row or a non-string value gives null, which ParseBool treats as not
                // completed.
                return scalar as string;
            }
            finally
            {
                if (opened)
                {
                    await connection.CloseAsync().ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Only text bool.TryParse accepts as true, such as "true" or "True", counts; "1" or "yes"
        /// count as not completed.
        /// </summary>
        private static bool ParseBool(string? value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }

            return bool.TryParse(value, out var parsed) && parsed;
        }
    }
}
