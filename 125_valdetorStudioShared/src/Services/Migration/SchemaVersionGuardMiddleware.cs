using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using valdetor.DatabaseRepository.Models;
using System;
using System.Data.Common;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace valdetor.Studio.Shared.Services.Migration
{
    /// <summary>
    /// Short-circuits every page request to a friendly "schema needs upgrade"
    /// HTML response when <see cref="SchemaVersionProbe.CheckAsync"/> reports
    /// <see cref="SchemaStatus.Stale"/>. Replaces the generic
    /// <c>Invalid column name 'format_version'</c> error toast
    /// that Studio surfaced when the master DB lagged the build.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Install immediately after <c>MigrationGateMiddleware</c> in the
    /// pipeline so SPA assets (CSS / JS) keep working while we hold users out.
    /// </para>
    /// <para>
    /// Returns 503 (Service Unavailable) rather than 500 so a stale schema
    /// doesn't get conflated with real application errors. Transient probe
    /// failures (<see cref="SchemaStatus.Unknown"/>) fail open. The HTML
    /// body uses inline CSS, no JS, so it survives any half-loaded SPA.
    /// </para>
    /// </remarks>
    public sealed class SchemaVersionGuardMiddleware
    {
        /// <summary>
        /// The only instance state; schema status lives in static fields shared by every request.
        /// </summary>
        private readonly RequestDelegate _next;

        // Once Current we cache the verdict for the lifetime of the process.
        // Re-probing on every page request would hammer the DB pointlessly
        // when the schema can't go stale again without a restart.
        private static volatile bool _schemaIsCurrent;
        /// <summary>
        /// One permit, so at most one schema probe runs at a time across the process.
        /// </summary>
        private static readonly SemaphoreSlim _probeLock = new SemaphoreSlim(1, 1);

        /// <summary>Builds the middleware delegate.</summary>
        public SchemaVersionGuardMiddleware(RequestDelegate next)
        {
            ArgumentNullException.ThrowIfNull(next);
            _next = next;
        }

        /// <summary>Pipeline entry point.</summary>
        public async Task InvokeAsync(HttpContext context, ValdetorContext db)
        {
            // Once confirmed current, bypass forever (cheap path).
            if (_schemaIsCurrent)
            {
                // After the first Current result, no further probes run for the life of the
                // process.
                await _next(context);
                return;
            }

            // Let static SPA assets through so the diagnostic page itself can
            // load if it ever needs more than inline CSS (it doesn't, but this
            // makes the failure mode robust).
            if (IsAllowedAsset(context))
            {
                // Asset paths skip the probe entirely and are served even while the schema is
                // stale.
                await _next(context);
                return;
            }

            // Cancellation via RequestAborted can throw from WaitAsync or the probe; that
            // exception is not caught here.
            var status = await ProbeOnceAsync(db, context.RequestAborted);

            if (status == SchemaStatus.Current)
            {
                // Stale and Unknown are never cached, so each non-asset request retries the probe
                // until it reports Current.
                _schemaIsCurrent = true;
                await _next(context);
                return;
            }

            if (status == SchemaStatus.Unknown)
            {
                // Probe couldn't decide. Fail open - better to let the page
                // load and surface its own error than to lock everyone out
                // because of a transient network blip.
                await _next(context);
                // Unknown is not latched, so a later request probes again rather than passing
                // every request through.
                return;
            }

            // Status == Stale: hold users behind a friendly page.
            context.Response.StatusCode = 503;
            context.Response.ContentType = "text/html; charset=utf-8";
            // Retry-After matches the page's 60-second meta refresh.
            context.Response.Headers["Retry-After"] = "60";
            // no-store keeps browsers and proxies from serving this page again after the schema is
            // upgraded.
            context.Response.Headers["Cache-Control"] = "no-store";
            await context.Response.WriteAsync(BuildSchemaNeededHtml(db));
        }

        /// <summary>
        /// Runs <see cref="SchemaVersionProbe.CheckAsync"/> one caller at a time.
        /// Concurrent callers wait for the first to finish; once the schema is confirmed
        /// current they return without probing again.
        /// </summary>
	    private static async Task<SchemaStatus> ProbeOnceAsync(ValdetorContext db, CancellationToken cancellationToken)
        {
            // Waiting requests queue here; the recheck below lets them skip the probe once the
            // first caller has confirmed Current.
            await _probeLock.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                // Another request may have completed the probe while we waited.
                if (_schemaIsCurrent)
                {
                    return SchemaStatus.Current;
                }
                return await SchemaVersionProbe.CheckAsync(db, cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                // Released in finally so a thrown probe or cancellation cannot leave the semaphore
                // held and block every later request.
                _probeLock.Release();
            }
        }

        private static bool IsAllowedAsset(HttpContext context)
        {
            var path = context.Request.Path.Value ?? string.Empty;
            return path.StartsWith("/_framework", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith("/_content", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith("/css", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith("/js", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith("/lib", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith("/images", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith("/fonts", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith("/favicon", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Connection details are HTML-encoded before insertion; failures reading them fall back to
        /// "(unknown)".
        /// </summary>
        private static string BuildSchemaNeededHtml(ValdetorContext db)
        {
            string database;
            string server;
            try
            {
                DbConnection conn = db.Database.GetDbConnection();
                database = conn.Database ?? "(unknown)";
                server = conn.DataSource ?? "(unknown)";
            }
            catch
            {
                database = "(unknown)";
                server = "(unknown)";
            }

            // The "u" format gives a sortable UTC stamp such as "2000-01-01 12:00:00Z".
            var whenUtc = DateTime.UtcNow.ToString("u");

            return $@"<!DOCTYPE html>
<html lang=""en"">
<head>
  <meta charset=""utf-8"">
  <title>Database schema needs upgrade - cyraNex</title>
  <meta http-equiv=""refresh"" content=""60"">
  <style>
    * {{ box-sizing: border-box; }}
    body {{
      font-family: -apple-system, BlinkMacSystemFont, ""Segoe UI"", Roboto, sans-serif;
      font-size: 14px; line-height: 1.5; color: #1d1d1f;
      background: #f5f5f7; margin: 0; padding: 4em 1em;
    }}
    .card {{
      max-width: 720px; margin: 0 auto; background: #fff;
      border-radius: 8px; box-shadow: 0 4px 16px rgba(0,0,0,0.08);
      padding: 2.5em;
    }}
    h1 {{ font-size: 1.5em; margin: 0 0 .5em 0; }}
    .lead {{ color: #6e6e73; margin: 0 0 1.5em 0; }}
    .what {{
      background: #fff8e1; border-left: 4px solid #f59e0b;
      padding: 1em 1.25em; border-radius: 4px; margin: 1.5em 0;
    }}
    h2 {{ font-size: 1.05em; margin: 1.5em 0 .5em 0; }}
    code {{
      background: #e5e5ea; padding: 2px 6px; border-radius: 3px;
      font-family: ui-monospace, ""SFMono-Regular"", Menlo, monospace;
      font-size: .9em;
    }}
    ol, ul {{ padding-left: 1.4em; }}
    li {{ margin-bottom: .5em; }}
    .meta {{
      color: #6e6e73; font-size: .85em; margin-top: 2em;
      padding-top: 1em; border-top: 1px solid #e5e5ea;
    }}
    .meta dt {{ font-weight: 600; display: inline; }}
    .meta dd {{ display: inline; margin: 0 0 0 .25em; }}
    .meta dl {{ margin: 0; }}
    .meta dl + dl {{ margin-top: .25em; }}
  </style>
</head>
<body>
  <div class=""card"">
    <h1>Database schema needs upgrade</h1>
    <p class=""lead"">
      cyraNex cannot start. The database schema connected here is
      older than the columns this build of Studio expects.
    </p>

    <div class=""what"">
      <strong>What we tested:</strong>
      <code>SELECT format_version FROM tbl_project</code> &mdash;
      the column <code>format_version</code> does not exist in this database.
    </div>

    <h2>What to do</h2>
    <ol>
      <li>
        Run the latest schema migration script against this database.
        Studio's repo ships the SQL Server scripts under
        <code>Database\Scripts\Schema\</code>; the matching SQLite
        scripts are under <code>Migrations\</code>.
      </li>
      <li>
        Apply them with <code>sqlcmd</code> (or your DB tool of choice) against
        the database named below.
      </li>
      <li>
        This page auto-refreshes every 60 seconds. Once the schema is current
        the page disappears and Studio loads normally.
      </li>
    </ol>

    <h2>Why we did not start anyway</h2>
    <p>
      Studio used to boot up on a stale schema and then surface
      <em>Invalid column name 'format_version'</em> as a toast on the
      first page that queried the DB. That was misleading and the app
      was actually unusable. This page replaces that experience: one
      clear message, in one place, until the schema is upgraded.
    </p>

    <div class=""meta"">
      <dl><dt>Database:</dt> <dd>{WebUtility.HtmlEncode(database)}</dd></dl>
      <dl><dt>Server:</dt> <dd>{WebUtility.HtmlEncode(server)}</dd></dl>
      <dl><dt>Server time (UTC):</dt> <dd>{whenUtc}</dd></dl>
    </div>
  </div>
</body>
</html>";
        }
    }
}
