using Microsoft.EntityFrameworkCore;
using valdetor.DatabaseRepository.Models;
using System;
using System.Threading;
using System.Threading.Tasks;
using Serilog;

namespace valdetor.Studio.Shared.Services.Migration
{
    /// <summary>
    /// Probes the active <see cref="ValdetorContext"/> for the schema columns
    /// Studio depends on at runtime, so we can refuse to start when the master
    /// database schema is older than the build expects.
    /// </summary>
    /// <remarks>
    /// <para>
    /// This exists because the app used to keep booting and then surface
    /// <c>Invalid column name 'format_version'</c> as an error
    /// toast on the first page that touched the table. The error was
    /// misleading ("something failed") and the app was effectively unusable.
    /// This probe lets <see cref="SchemaVersionGuardMiddleware"/> replace
    /// that experience with one honest page: <em>DB schema needs upgrade</em>.
    /// </para>
    /// <para>
    /// The probe is a cheap <c>SELECT ... WHERE 1=0</c> on <c>tbl_project.format_version</c>;
    /// once the schema is confirmed current the result is cached
    /// in <see cref="SchemaVersionGuardMiddleware"/>.
    /// </para>
    /// </remarks>
    public static class SchemaVersionProbe
    {
        /// <summary>
        /// Checks whether the database referenced by <paramref name="db"/>
        /// carries every column / table this build expects.
        /// </summary>
        /// <param name="db">Active context (resolved per-request from the scope).</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>
        /// <see cref="SchemaStatus.Current"/> when every probed column is present;
        /// <see cref="SchemaStatus.Stale"/> when one or more are missing;
        /// <see cref="SchemaStatus.Unknown"/> when the probe could not decide
        /// (transient DB error, missing connection string, etc.).
        /// </returns>
        public static async Task<SchemaStatus> CheckAsync(ValdetorContext db, CancellationToken cancellationToken = default)
        {
            // Null is rejected before the try, so it throws rather than being reported as Unknown.
            ArgumentNullException.ThrowIfNull(db);

            try
            {
                // Cheapest probe: select the column the latest schema guarantees, returning no rows.
                // A plain SELECT is portable across SQL Server and SQLite; database-specific
                // catalog views (sys.columns / sqlite_master) would need one query per engine.
                await db.Database.ExecuteSqlRawAsync(
                    "SELECT format_version FROM tbl_project WHERE 1=0",
                    cancellationToken).ConfigureAwait(false);
                // WHERE 1=0 returns no rows, so success here only proves the table and column
                // exist.
                return SchemaStatus.Current;
            }
            catch (Exception ex) when (LooksLikeMissingColumn(ex))
            {
                // Only a missing-column message is Stale; a missing tbl_project table gives a
                // different message and falls to Unknown.
                Log.Warning("SchemaVersionProbe: tbl_project.format_version not found - schema is stale ({Message})", ex.Message);
                return SchemaStatus.Stale;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "SchemaVersionProbe: unexpected error - treating as Unknown");
                // Any other failure, including a timeout or refused connection, is Unknown so the
                // guard fails open.
                return SchemaStatus.Unknown;
            }
        }

        /// <summary>
        /// Matches on message text, so the check depends on the provider's wording and language of
        /// the error.
        /// </summary>
        private static bool LooksLikeMissingColumn(Exception ex)
        {
            // Inner exceptions are walked because the provider error may be wrapped by an outer
            // exception.
            for (var cur = ex; cur != null; cur = cur.InnerException)
            {
                var msg = cur.Message ?? string.Empty;
                if (msg.Contains("Invalid column name", StringComparison.OrdinalIgnoreCase)
                    || msg.Contains("no such column", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
