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
    /// Persisted accessor for the operator's migration-mode choice (<see cref="MigrationMode"/>).
    /// Backed by <c>tbl_server_setting</c>; rows are upserted on write and cached in-process
    /// for the lifetime of the app.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The column shape is the standard server-settings shape (setting_key, setting_value,
    /// category, etc.). We write through the standard upsert pattern: try UPDATE; if zero
    /// rows affected, INSERT.
    /// </para>
    /// <para>
    /// Cached value uses a process-wide in-memory cell — the gate middleware reads on every
    /// request and we don't want a DB round-trip per request for a value that only changes
    /// when an operator clicks a button.
    /// </para>
    /// </remarks>
    public sealed class MigrationModeSettings
    {
        /// <summary>Setting key under which the mode is stored in <c>tbl_server_setting</c>.</summary>
        public const string SettingKey = "MigrationMode";

        /// <summary>Category used when inserting a brand-new row.</summary>
        public const string SettingCategory = "Migration";

        /// <summary>
        /// Static, so every instance and every request in the process shares one cached mode; null
        /// means nothing has been read or written yet.
        /// </summary>
        private static MigrationMode? _cachedValue;
        private static readonly object CacheLock = new object();

        /// <summary>
        /// Reads the current mode. Caches on the first successful DB read so subsequent calls
        /// don't touch the database; call <see cref="ResetCacheForTesting"/> in tests.
        /// </summary>
        public async Task<MigrationMode> GetModeAsync(ValdetorContext db, CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(db);

            // The lock only guards the cache; it is released before the await because a lock
            // cannot span an await.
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
                // Two concurrent first callers may both reach the DB; the later one keeps
                // whichever value was cached first.
                rawValue = await ReadSettingValueAsync(db, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Migration is best-effort here — on an unmigrated master or any transient
                // DB failure, treat as Unset so the gate middleware can decide what to do.
                Log.Warning(ex, "MigrationModeSettings: failed to read mode from tbl_server_setting, treating as Unset");
                // Unset is returned without caching it, so the next call retries the read after a
                // transient failure.
                return MigrationMode.Unset;
            }

            var resolved = ParseMode(rawValue);
            lock (CacheLock)
            {
                // ??= keeps a value that SetModeAsync or a racing reader stored while this read
                // was in flight, so a fresh write is not overwritten by a stale read.
                _cachedValue ??= resolved;
                return _cachedValue.Value;
            }
        }

        /// <summary>
        /// Read of the last successfully-loaded mode without touching the database. Returns
        /// null when nothing has been cached yet since this process started.
        /// The gate middleware uses this to avoid a DB round-trip per request.
        /// </summary>
        public MigrationMode? PeekCachedMode()
        {
            lock (CacheLock)
            {
                return _cachedValue;
            }
        }

        /// <summary>
        /// Persists <paramref name="mode"/> and updates the in-process cache.
        /// Returns when the row has been written.
        /// </summary>
        public async Task SetModeAsync(ValdetorContext db, MigrationMode mode, CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(db);
            // Unset is the in-memory meaning of "no row or unreadable value", so storing it would
            // be indistinguishable from never having chosen.
            if (mode == MigrationMode.Unset)
            {
                throw new ArgumentException("Cannot persist MigrationMode.Unset; pick Locked or Background.", nameof(mode));
            }

            // Stored as the enum name, e.g. "Background", which ParseMode reads back
            // case-insensitively.
            var value = mode.ToString();
            var nowUtc = DateTime.UtcNow;

            // UPDATE first; if zero rows match, INSERT (column shape mirrors other server settings).
            var rows = await db.Database.ExecuteSqlRawAsync(
                "UPDATE tbl_server_setting SET setting_value = {0}, date_modified = {1} WHERE setting_key = {2}",
                new object[] { value, nowUtc, SettingKey },
                cancellationToken).ConfigureAwait(false);

            // Two concurrent first writers can both see zero rows and both insert; the UPDATE and
            // INSERT are not wrapped in a transaction.
            if (rows == 0)
            {
                await db.Database.ExecuteSqlRawAsync(
                    "INSERT INTO tbl_server_setting (setting_key, setting_name, setting_description, setting_value, setting_type, is_encrypted, category, date_created, date_modified) " +
                    "VALUES ({0}, {1}, {2}, {3}, 'String', 0, {4}, {5}, {6})",
                    new object[] { SettingKey, SettingKey, "Operator-selected mode for the v360 dataset migration sweep (Locked or Background).", value, SettingCategory, nowUtc, nowUtc },
                    cancellationToken).ConfigureAwait(false);
            }

            lock (CacheLock)
            {
                // The cache is only updated after both statements succeed; a thrown write leaves
                // the previous cached value in place.
                _cachedValue = mode;
            }

            Log.Information("MigrationModeSettings: persisted MigrationMode={Mode}", mode);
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
            // The connection belongs to the DbContext, so it is closed again only if this method
            // opened it.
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
                // A missing row gives null and a non-string column value also gives null; both
                // parse to Unset.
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

        private static MigrationMode ParseMode(string? value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return MigrationMode.Unset;
            }

            // Any unrecognised text, including a numeric string outside the enum, is not rejected
            // by TryParse alone; unmatched names become Unset.
            return Enum.TryParse<MigrationMode>(value, ignoreCase: true, out var mode)
                ? mode
                : MigrationMode.Unset;
        }
    }
}
