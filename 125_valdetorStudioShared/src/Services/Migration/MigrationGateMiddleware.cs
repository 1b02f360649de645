using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using valdetor.DatabaseRepository.Models;
using Serilog;

namespace valdetor.Studio.Shared.Services.Migration
{
    /// <summary>
    /// Holds regular user routes behind the migration gate page while the v360
    /// one-shot dataset migration is still in flight.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The gate is intentionally cheap: a single boolean lookup per request, cached for
    /// <see cref="CacheTtl"/> in <see cref="Microsoft.Extensions.Caching.Memory.IMemoryCache"/>.
    /// We never query the DB on every request, which matters because the gate runs ahead of
    /// every Blazor route — a DB round-trip per request would dominate first-paint latency.
    /// </para>
    /// <para>
    /// The decision logic is:
    /// <list type="number">
    /// <item>If the path matches an allow-list prefix (the gate page itself, the conversion
    /// status API, framework assets, health probes, etc.) → bypass. If the gate redirected
    /// itself off we would spin forever, and asset / health paths can't reasonably wait.</item>
    /// <item>If <see cref="MigrationGateMiddleware.IsGatingActive"/> is false → bypass.
    /// Admin2 flips this flag the moment the conversion finishes; from there on every
    /// request skips the DB probe entirely.</item>
    /// <item>If <c>MigrationMode.Background</c> was picked → bypass. Operator has
    /// acknowledged a partial cutover; the Background orchestrator will mop up stragglers
    /// while they work.</item>
    /// <item>If the sweep is marked completed or no TblProject row still has
    /// FormatVersion = 1 → bypass. Fast DB probe + cache.</item>
    /// <item>Otherwise → HTTP 302 to <c>/migration</c>.</item>
    /// </list>
    /// </para>
    /// <para>
    /// Install this middleware before UseRouting so the redirect response never reaches Blazor.
    /// </para>
    /// </remarks>
    public sealed class MigrationGateMiddleware
    {
        /// <summary>
        /// Routed paths the middleware never gates. Exact prefix match (case-insensitive)
        /// against <c>HttpContext.Request.Path</c>.
        /// </summary>
        private static readonly string[] AllowedPathPrefixes = new[]
        {
            "/migration",
            "/api/migration-status",
            "/_blazor",
            "/_framework",
            "/_content",
            "/_vs",
            "/css",
            "/js",
            "/lib",
            "/images",
            "/fonts",
            "/favicon",
            "/health",
            "/api/health"
        };

        // Short TTL so the gate disappears within ~1s of conversion completion. The fast
        // path (IsGatingActive == false) handles 99% of requests without touching the DB.
        private static readonly TimeSpan CacheTtl = TimeSpan.FromSeconds(1);

        /// <summary>URL the middleware redirects to when the gate is active.</summary>
        public const string GatePath = "/migration";

        /// <summary>URL the gate page polls for migration status.</summary>
        public const string StatusApiPath = "/api/migration-status";

        /// <summary>
        /// The delegate and settings accessors are set once in the constructor and shared across
        /// all requests; the settings classes keep their state in static fields, so every instance
        /// sees the same cache.
        /// </summary>
        private readonly RequestDelegate _next;
        private readonly IMemoryCache _cache;
        private readonly MigrationModeSettings _modeSettings;
        private readonly MigrationSweepCompletionSettings _completionSettings;

        /// <summary>
        /// Process-wide "the gate is no longer needed" marker. Admin2's conversion
        /// endpoint flips this to true the moment <c>SweepPendingAsync</c> returns; after
        /// that every <see cref="IsGatingActive"/> read is a single volatile load with
        /// no DB roundtrip. See <see cref="MarkConverted"/> for the producer side.
        /// </summary>
        private static volatile bool GlobalConvertedConfirmed;

        /// <summary>
        /// Initializes a new <see cref="MigrationGateMiddleware"/>.
        /// </summary>
        /// <param name="next">Next delegate in the HTTP pipeline.</param>
        /// <param name="cache">Memory cache holding the gate flag.</param>
        /// <param name="modeSettings">Persisted mode setting accessor.</param>
        /// <param name="completionSettings">Persisted "conversion has finished" flag.
        /// Survives process restart so the gate stays released even when some projects
        /// remain v=1 due to unrecoverable failures (Background is the operator-controlled
        /// exit; this is the cached, code-preferred exit when the sweep has already
        /// reached terminal state).</param>
        public MigrationGateMiddleware(
            RequestDelegate next,
            IMemoryCache cache,
            MigrationModeSettings modeSettings,
            MigrationSweepCompletionSettings completionSettings)
        {
            // Null checks run before any assignment, so a missing dependency fails at pipeline
            // construction rather than on the first request.
            ArgumentNullException.ThrowIfNull(next);
            ArgumentNullException.ThrowIfNull(cache);
            ArgumentNullException.ThrowIfNull(modeSettings);
            ArgumentNullException.ThrowIfNull(completionSettings);
            _next = next;
            _cache = cache;
            _modeSettings = modeSettings;
            _completionSettings = completionSettings;
        }

        /// <summary>Pipeline entry point.</summary>
        /// <param name="context">HTTP context.</param>
        /// <param name="db">Database context resolved per-request from the scope.</param>
        public async Task InvokeAsync(HttpContext context, ValdetorContext db)
        {
            // Any exception while evaluating the gate falls through to the catch below, which lets
            // the request continue, so a database outage never turns into a redirect loop.
            try
            {
                if (!await ShouldPassAsync(context, db))
                {
                    // 6. Still in flight → keep users out until the conversion completes.
                    context.Response.Redirect(GatePath);
                    return;
                }
            }
            catch (Exception ex)
            {
                // The request is passed on even when the redirect path failed part way, so a gate
                // error shows up as normal access rather than a blocked user.
                Log.Error(ex, "MigrationGateMiddleware: failed to evaluate gate, allowing request through");
            }
            // Passed on outside the try, so an error further down the pipeline is not taken for
            // a gate error and the request is not run a second time.
            await _next(context);
        }

        /// <summary>Steps 1 to 5 of the gate: true when the request may pass.</summary>
        private async Task<bool> ShouldPassAsync(HttpContext context, ValdetorContext db)
        {
            // 1. Bypass for the gate's own polling endpoints + framework assets.
            if (ShouldBypass(context))
            {
                // Allow-listed paths skip every DB and cache lookup, including the gate page
                // itself, which would otherwise redirect to itself.
                return true;
            }

            // 2. Fast path: users who hit any URL AFTER the sweep has declared the
            //    project universe converted. One bool read, no DB, no allocation.
            if (GlobalConvertedConfirmed)
            {
                // Once the flag is latched it is never cleared in this process, so a later
                // rise in v=1 rows does not bring the gate back until a restart.
                return true;
            }

            // 3. Mode is Background → conversion in progress on Admin2's page;
            //    let the user through, Admin2 will flip the flag when the sweep
            //    reports completion. We watch the cached mode (no DB hit) — this
            //    matches the business logic: while the mode stays "Background",
            //    operator has asked to skip.
            var cachedMode = _modeSettings.PeekCachedMode();
            // Only a cached Background value releases here; a cached Locked or Unset value
            // falls through to the conversion probe in step 5.
            if (cachedMode == MigrationMode.Background)
            {
                return true;
            }

            // 4. No cached mode → the user hasn't visited Admin2 yet. Read the
            //    persisted setting (cached after the first call so the next request
            //    in this process is a memory hit). This is the "server restart
            //    while mode is still Background" path.
            if (!cachedMode.HasValue)
            {
                // GetModeAsync returns Unset without caching when the read throws, so after a
                // DB error this branch runs again on the next request.
                var mode = await _modeSettings.GetModeAsync(db);
                if (mode == MigrationMode.Background)
                {
                    return true;
                }
            }

            // 5. Is the server converted? If so, latch the global confirmation in
            //    memory (so step 2 fires for every subsequent request on this
            //    process) and release the gate. The persisted completion flag is
            //    the cure for the "some projects remain v=1 but the migration is
            //    done" scenario — without it we'd keep redirecting forever on a
            //    leftover project that no one can fix.
            if (await IsServerConvertedAsync(db))
            {
                // Latching here has the same effect as MarkConverted: every later request in
                // this process takes the step 2 fast path.
                GlobalConvertedConfirmed = true;
                return true;
            }

            return false;
        }

        /// <summary>
        /// True once the sweep is marked completed or no TblProject row has
        /// <c>FormatVersion = 1</c>. Cached briefly so a burst of requests only hits the
        /// DB once per TTL window.
        /// </summary>
        private async Task<bool> IsServerConvertedAsync(ValdetorContext db)
        {
            // The cached result, true or false, is reused for up to CacheTtl, so a burst of
            // requests within one second causes at most one project query.
            if (_cache.TryGetValue(
                    "migration_gate:global",
                    out bool cached))
            {
                return cached;
            }

            // Checks in priority order:
            //   1. Persisted "sweep completed" flag wins outright — set by the operator
            //      endpoint once Admin2's sweep reports done, survives restart, defeats
            //      the "some projects v=1 because of failed/holding/unreachable" case
            //      that would otherwise keep the operator stuck.
            //   2. No project still at format version 1 → conversion fully done.
            bool isConverted;
            // IsCompletedAsync caches its own answer for the process lifetime, but a thrown read
            // returns false uncached, so the project query below still runs.
            if (await _completionSettings.IsCompletedAsync(db))
            {
                isConverted = true;
            }
            else
            {
                // AnyAsync stops at the first match; an empty TblProjects table yields false, so a
                // database with no projects counts as converted.
                bool anyBelow = await db.TblProjects.AnyAsync(p => p.FormatVersion == 1);
                isConverted = !anyBelow;
            }
            // A false result is cached too, which is why the gate can stay up to one second after
            // the last project converts.
            _cache.Set(
                "migration_gate:global",
                isConverted,
                CacheTtl);
            return isConverted;
        }

        private static bool ShouldBypass(HttpContext context)
        {
            // A null path becomes empty and is handled by the root check below.
            var path = context.Request.Path.Value ?? string.Empty;

            // Root must be caught here, before the prefix loop, because no allow-list entry
            // matches plain "/".
            if (string.IsNullOrEmpty(path) || path == "/")
            {
                // Root path is gated like any other user route.
                return false;
            }

            foreach (var prefix in AllowedPathPrefixes)
            {
                // Prefix matching is broad on purpose: "/migration" also lets through
                // "/migrations" or "/migration-anything", and "/js" matches "/jsonthing".
                if (path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    return true;
            }

            // Static asset extensions (.css, .js, .map, .png, .svg, .ico, .woff) bypass
            // too — a redirect on a stylesheet request would lock the gate page itself
            // out of rendering its stylesheet.
            if (HasStaticExtension(path))
            {
                // An extension match bypasses the gate even outside the listed prefixes, e.g.
                // "/reports/logo.png".
                return true;
            }

            return false;
        }

        private static bool HasStaticExtension(string path)
        {
            // The last dot is searched across the whole path, so "/v1.2/page" yields ".2/page",
            // which matches no extension and is gated.
            var lastDot = path.LastIndexOf('.');
            if (lastDot < 0) return false;
            // Lower-casing makes ".CSS" and ".css" equivalent, matching the case-insensitive
            // prefix check.
            var ext = path.Substring(lastDot).ToLowerInvariant();
            return ext switch
            {
                ".css" or ".js" or ".map" or ".png" or ".jpg" or ".jpeg" or ".gif" or ".svg"
                    or ".ico" or ".woff" or ".woff2" or ".ttf" or ".eot" or ".webp" => true,
                _ => false
            };
        }

        /// <summary>True while the gate is currently being enforced.</summary>
        /// <remarks>
        /// Reads the same process-wide flag the middleware inspects on every request, so it
        /// stays consistent with what the pipeline sees.
        /// </remarks>
        public static bool IsGatingActive => !GlobalConvertedConfirmed;

        /// <summary>
        /// Forces the gate off. Subsequent middleware invocations skip the DB probe entirely.
        /// </summary>
        public static void MarkConverted()
        {
            // The flag is only ever set to true in this process; nothing clears it, so the gate
            // cannot be re-enabled without a restart.
            GlobalConvertedConfirmed = true;
        }
    }
}
