/*
 * Renders the page that watches and steers the legacy dataset migration, building its markup by
 * hand in BuildRenderTree. On first load it copies the worker's in-memory status from the status
 * service, then runs database queries for recorded dataset failures, the tenant count and
 * per-tenant snapshots, and derives failure buckets and project rollups from those rows. After
 * that a two-second timer refreshes the in-memory status on every tick and, when no earlier reload
 * is still running, reloads the database views in the background before asking for a re-render.
 * User actions persist a migration mode and release the waiting worker, delete recorded step
 * errors so failed work can be retried, or export the failure rows as CSV through JS interop.
 * Dispose stops the timer and cancels the token that every query here uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using valdetor.DatabaseRepository.Models;
using valdetor.Studio.Shared.Layout;
using valdetor.Studio.Shared.Services.Migration;
using Serilog;

namespace valdetor.Studio.Shared.Pages.Migration
{
    /// <summary>
    /// Migration gate. Shows live phase transitions (PreScanning -> PreScanComplete ->
    /// AwaitingUserConfirmation -> Running -> Finalized / Aborted) and per-tenant
    /// conversion state. Lets the user SKIP the bad datasets (without re-trying
    /// known-doomed work) and surface failures grouped by actionable bucket so
    /// they can take targeted action.
    /// </summary>
    [AllowAnonymous]
    [Layout(typeof(BlankLayout))]
    [Route("/migration")]
    public class MigrationGatePage : ComponentBase, IDisposable
    {
        /// <summary>
        /// Read side of the worker's state. RefreshStatus copies each value it needs into this
        /// page's own properties, so the render code reads those copies and never calls the service
        /// directly, except for the tenant snapshot load.
        /// </summary>
        [Inject] public IDatasetMigrationStatusService StatusService { get; set; } = default!;
        /// <summary>
        /// Only ConfirmProceed is called on the writer, from ConfirmProceedAsync and PickModeAsync,
        /// and only after the user has chosen to go ahead.
        /// </summary>
        [Inject] public IDatasetMigrationStatusWriter StatusWriter { get; set; } = default!;
        [Inject] public NavigationManager Navigation { get; set; } = default!;
        [Inject] public AuthenticationStateProvider AuthStateProvider { get; set; } = default!;
        /// <summary>
        /// One context serves every query on this page. It is also passed to
        /// ModeSettings.SetModeAsync, so persisting the chosen mode goes through the same context.
        /// </summary>
        [Inject] public ValdetorContext Db { get; set; } = default!;
        /// <summary>
        /// Used for the clipboard write in CopyFailuresCsvAsync and the inline download script in
        /// DownloadFailuresCsvAsync.
        /// </summary>
        [Inject] public IJSRuntime JS { get; set; } = default!;
        /// <summary>
        /// Receives the mode picked on the pre-scan screen, together with Db and the page's
        /// cancellation token.
        /// </summary>
        [Inject] public MigrationModeSettings ModeSettings { get; set; } = default!;

        // Tenant-count threshold above which the pre-scan screen offers the user a
        // choice between Locked (synchronous, blocks Studio) and Background
        // (non-blocking, ordered by recency). Below the threshold we keep the legacy
        // immediate Continue path because the wait is too short for the choice to matter.
        private const int MultiTenantBackgroundEligibilityThreshold = 3;

        /// <summary>
        /// True only when there are strictly more than three tenants, so four or more, a report
        /// exists, and the worker is in one of the two review states. With exactly three tenants it
        /// is false and the review shows the Run migration footer or the auto-proceed note instead.
        /// Because _tenantCount becomes 0 when its query fails, a failed count also hides the mode
        /// choice.
        /// </summary>
        protected bool CanOfferBackgroundMode =>
            _tenantCount > MultiTenantBackgroundEligibilityThreshold &&
            PreScanReport != null &&
            (WorkerState == DatasetMigrationWorkerState.PreScanComplete ||
             WorkerState == DatasetMigrationWorkerState.AwaitingUserConfirmation);

        /// <summary>
        /// Null until the service reports an overall status. Every consumer checks for null or
        /// falls back to zero.
        /// </summary>
        protected DatasetMigrationOverallStatus? OverallStatus { get; private set; }
        /// <summary>
        /// Starts as an empty array so RenderRunning can read Count before the first refresh.
        /// </summary>
        protected IReadOnlyList<ActivityLogEntry> RecentActivity { get; private set; } = Array.Empty<ActivityLogEntry>();
        protected DatasetMigrationWorkerState WorkerState { get; private set; }
        /// <summary>
        /// Copied from the service on each refresh. It is displayed only by RenderWorkerFailed.
        /// </summary>
        protected string? WorkerError { get; private set; }
        /// <summary>
        /// Starts true so the first render shows the loading card. OnInitializedAsync clears it on
        /// both the success path and the exception path, so the card never stays up for good.
        /// </summary>
        protected bool IsLoading { get; private set; } = true;

        /// <summary>
        /// Null until the worker finishes its pre-scan. The review card, the confirmation modal and
        /// the progress denominators all require or prefer a non-null report.
        /// </summary>
        protected DatasetMigrationPreScanReport? PreScanReport { get; private set; }
        /// <summary>
        /// Replaced wholesale by LoadDbFailuresAsync. It is the only input to FailureBuckets,
        /// ProjectRollups and the CSV export, and whether it is empty decides which Completed card
        /// is shown.
        /// </summary>
        protected IReadOnlyList<DbFailureRow> DbFailures { get; private set; } = Array.Empty<DbFailureRow>();
        /// <summary>
        /// Rebuilt from DbFailures by RebuildFailureViews and ordered by count, largest first.
        /// </summary>
        protected IReadOnlyList<FailureBucket> FailureBuckets { get; private set; } = Array.Empty<FailureBucket>();
        /// <summary>
        /// Rebuilt together with FailureBuckets, one entry per tenant and project pair that has
        /// failures.
        /// </summary>
        protected IReadOnlyList<ProjectRollup> ProjectRollups { get; private set; } = Array.Empty<ProjectRollup>();
        /// <summary>
        /// Compared with RecentActivity.Count so the activity header can say how many events the
        /// shown list leaves out.
        /// </summary>
        protected int TotalActivityCount { get; private set; }

        // Progress percent for the project / dataset bars uses the up-front
        // pre-scan totals as the denominator so the bars reflect convertible work.
        protected int ProjectsNumerator => OverallStatus?.ProjectsConverted ?? 0;
        /// <summary>
        /// Both numerators come from the live overall status and read 0 until that status exists.
        /// </summary>
        protected int DatasetsNumerator => OverallStatus?.DatasetsConverted ?? 0;
        /// <summary>
        /// Prefers the pre-scan total, then the live status total, then 0. For example, a report
        /// with 12 projects gives 12 even if the live status has a different total.
        /// </summary>
        protected int ProjectsDenominator => PreScanReport?.ProjectsTotal ?? OverallStatus?.ProjectsTotal ?? 0;
        /// <summary>
        /// Uses the pre-scan TotalScanned count first, so a dataset the scan predicted to fail
        /// still counts toward the denominator.
        /// </summary>
        protected int DatasetsDenominator => PreScanReport?.TotalScanned ?? OverallStatus?.DatasetsTotal ?? 0;

        /// <summary>
        /// A zero denominator returns 0 instead of dividing by zero. Math.Round uses banker's
        /// rounding by default, so 1 of 8 projects gives 12.5, which rounds to 12, while 7 of 12
        /// gives 58.33, which rounds to 58.
        /// </summary>
        protected int ProjectPercent =>
            ProjectsDenominator == 0 ? 0 : (int)Math.Round(100.0 * ProjectsNumerator / ProjectsDenominator);

        /// <summary>
        /// Same rule as ProjectPercent, applied to dataset counts. For example, 150 of 600 datasets
        /// gives exactly 25.
        /// </summary>
        protected int DatasetPercent =>
            DatasetsDenominator == 0 ? 0 : (int)Math.Round(100.0 * DatasetsNumerator / DatasetsDenominator);

        /// <summary>
        /// Copied from the service on each refresh. A value of 0 or less keeps the tenant progress
        /// text hidden.
        /// </summary>
        protected int CurrentTenantIndex { get; private set; }

        protected string? TenantProgressLabel
        {
            get
            {
                // No tenant has finished yet, so RenderRunning shows no bracketed progress text.
                if (CurrentTenantIndex <= 0) return null;
                // Without a pre-scan report the total is unknown and the shorter form is used.
                // With index 3 and 10 tenants in the report the label reads "3 of 10 tenants
                // done".
                var total = PreScanReport?.TenantsTotal ?? 0;
                return total > 0
                    ? $"{CurrentTenantIndex} of {total} tenants done"
                    : $"{CurrentTenantIndex} tenants done";
            }
        }

        /// <summary>
        /// Rough ETA at current rate. Computed as
        /// (elapsed so far per dataset) * (remaining datasets). Shows nothing
        /// when there isn't enough signal (no datasets converted yet, too early
        /// in the run) - we'd rather be silent than wrong.
        /// </summary>
        protected string? EtaLabel
        {
            get
            {
                // The estimate exists only while the worker is in the Running state.
                if (WorkerState != DatasetMigrationWorkerState.Running) return null;
                // Without a start time there is nothing to measure the elapsed time against.
                if (StartedUtc is not DateTime started) return null;

                var converted = DatasetsNumerator;
                var total = DatasetsDenominator;
                // Needs at least three converted datasets before estimating, and returns null once
                // nothing remains. Example: 60 s elapsed with 4 of 20 converted gives 15 s per
                // dataset, 16 remaining, 240 s, shown as "4 m 00 s".
                if (converted < 3 || total <= converted) return null;

                // The rate is averaged over the whole time since StartedUtc, not over recent
                // datasets, so early slow or fast items keep weighing on the estimate.
                var elapsed = DateTime.UtcNow - started;
                var perDataset = elapsed.TotalSeconds / converted;
                var remaining = total - converted;
                var eta = TimeSpan.FromSeconds(perDataset * remaining);
                return "≈ " + FormatDuration(eta) + " remaining at current rate";
            }
        }

        /// <summary>
        /// Time bracket label for the page header (e.g. "Started 14:32:18 · Running 12m 04s").
        /// Null when no run is in progress.
        /// </summary>
        protected string? TimeBracketText
        {
            get
            {
                // With no start time there is no bracket, and RenderHeader then omits the second
                // line.
                if (StartedUtc is not DateTime started) return null;
                // The start time is shown in the local time zone of the machine running this
                // component, formatted as 24-hour hours, minutes and seconds.
                var startedLocal = started.ToLocalTime().ToString("HH:mm:ss");
                // Once finished the duration is fixed. Otherwise it is recomputed against the
                // current time on every render, which the two-second poll triggers.
                if (FinishedUtc is DateTime finished)
                    return "Started " + startedLocal + " · Took " + FormatDuration(finished - started);
                return "Started " + startedLocal + " · Running " + FormatDuration(DateTime.UtcNow - started);
            }
        }

        // Derived UI state
        protected int ProjectsPartial =>
            OverallStatus is null
                ? 0
                : Math.Max(0, OverallStatus.ProjectsTotal - OverallStatus.ProjectsConverted - OverallStatus.ProjectsFailed);

        /// <summary>
        /// PreScanComplete and AwaitingUserConfirmation share one text. For Completed the text
        /// depends on whether any failure rows were loaded, and any state not listed gives an empty
        /// subtitle.
        /// </summary>
        protected string SubtitleText => WorkerState switch
        {
            DatasetMigrationWorkerState.NotStarted => "Worker has not started yet.",
            DatasetMigrationWorkerState.PreScanning => "Classifying every legacy dataset before any conversion runs.",
            DatasetMigrationWorkerState.PreScanComplete => "Pre-scan complete. Review the breakdown.",
            DatasetMigrationWorkerState.AwaitingUserConfirmation => "Pre-scan complete. Review the breakdown.",
            DatasetMigrationWorkerState.Running => "Converting legacy datasets to the new encrypted parquet format.",
            DatasetMigrationWorkerState.Completed =>
                DbFailures.Count == 0
                    ? "Studio is unlocked. Upgrade complete."
                    : "Studio is unlocked. Some datasets did not convert.",
            DatasetMigrationWorkerState.Failed => "The migration worker failed before finishing.",
            _ => string.Empty
        };

        /// <summary>
        /// Its token is passed to every database call on this page. Dispose cancels it so queries
        /// still in flight when the component goes away stop early.
        /// </summary>
        private readonly CancellationTokenSource _cts = new();
        /// <summary>
        /// One permit. The poll takes it with a zero timeout, so a tick that finds the previous
        /// reload still running skips the database work instead of queuing behind it.
        /// </summary>
        private readonly SemaphoreSlim _loadGate = new(1, 1);
        /// <summary>
        /// Created only after the first load succeeds, and disposed in Dispose.
        /// </summary>
        private System.Threading.Timer? _pollTimer;
        /// <summary>
        /// Used both as the delay before the first tick and as the period between ticks.
        /// </summary>
        private static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(2);

        /// <summary>
        /// The order matters. Status is read first, failures must be loaded before
        /// RebuildFailureViews groups them, and the tenant count must exist before the first full
        /// render evaluates CanOfferBackgroundMode. Each loader catches its own exceptions, so the
        /// outer catch mainly covers RefreshStatus and RebuildFailureViews. If it fires, the timer
        /// is never created and the page stops updating.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            try
            {
                RefreshStatus();
                await LoadDbFailuresAsync();
                await LoadTenantCountAsync();
                await LoadTenantSnapshotsAsync();
                RebuildFailureViews();
                IsLoading = false;

                // The callback runs on a thread-pool thread. Its first tick comes two seconds
                // after the initial load completes, so the initial load never overlaps a poll
                // reload.
                _pollTimer = new System.Threading.Timer(_ => OnPollTick(), null, PollInterval, PollInterval);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "MigrationGatePage.OnInitializedAsync failed");
                IsLoading = false;
            }
        }

        /// <summary>
        /// Loaded once during initialization and never refreshed by the poll, so tenants added
        /// later do not change whether the mode choice is offered.
        /// </summary>
        private int _tenantCount;

        private async Task LoadTenantCountAsync()
        {
            try
            {
                // Counts every tenant row, regardless of whether the tenant has any legacy data.
                _tenantCount = await Db.TblTenants.CountAsync(_cts.Token);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "MigrationGatePage.LoadTenantCountAsync failed; treating as small deployment");
                // Zero means the mode choice never appears. A failed count therefore behaves like
                // a deployment with three or fewer tenants.
                _tenantCount = 0;
            }
        }

        private async Task LoadDbFailuresAsync()
        {
            try
            {
                // One query: every dataset on a legacy project (format_version = 1)
                // with a non-empty migration_error, projected straight to the row
                // type. Grouping into buckets happens in memory afterwards.
                var rows = await (
                    from d in Db.TblDatasets.AsNoTracking()
                    join p in Db.TblProjects.AsNoTracking() on d.ProjectId equals p.ProjectId
                    join t in Db.TblTenants.AsNoTracking() on p.TenantId equals t.TenantId
                    where p.FormatVersion == 1 &&
                          d.FormatVersion == 1 &&
                          d.MigrationError != null
                    select new DbFailureRow
                    {
                        // Tenant, dataset and error text get empty-string fallbacks, so later
                        // grouping, classification and CSV escaping receive non-null strings for
                        // those fields.
                        TenantId = p.TenantId,
                        TenantName = t.Name ?? string.Empty,
                        ProjectId = p.ProjectId,
                        ProjectName = p.Name,
                        DatasetId = d.DatasetId,
                        DatasetName = d.DatasetName ?? string.Empty,
                        ErrorMessage = d.MigrationError ?? string.Empty,
                        AttemptedAtUtc = d.MigrationAttemptedAt
                    }
                ).ToArrayAsync(_cts.Token);

                // The array is replaced, not merged, so a failure that no longer matches the query
                // disappears on the next load.
                DbFailures = rows;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "MigrationGatePage.LoadDbFailuresAsync failed");
                // On a query error the list is emptied. That hides the failure cards and can
                // switch a Completed page to the success card until a later poll succeeds.
                DbFailures = Array.Empty<DbFailureRow>();
            }
        }

        /// <summary>
        /// Runs on the timer's thread. The in-memory status refresh is cheap and happens on every
        /// tick, and InvokeAsync moves the render onto the component's dispatcher without being
        /// awaited, so the tick returns at once.
        /// </summary>
        private void OnPollTick()
        {
            try
            {
                RefreshStatus();
                InvokeAsync(StateHasChanged);

                // Refresh DB-level failures on every poll - cheap query, and the
                // worker keeps writing new failures while running.
                if (_loadGate.Wait(0))
                {
                    // The reload runs fire-and-forget. Snapshots follow failures, and
                    // RebuildFailureViews must come after LoadDbFailuresAsync because it groups
                    // the freshly loaded rows.
                    _ = Task.Run(async () =>
                    {
                        try
                        {
                            await LoadDbFailuresAsync();
                            await LoadTenantSnapshotsAsync();
                            RebuildFailureViews();
                            await InvokeAsync(StateHasChanged);
                        }
                        catch (Exception ex)
                        {
                            Log.Warning(ex, "MigrationGatePage: background DB load failed");
                        }
                        finally
                        {
                            // Released in finally so an exception during the reload cannot leave
                            // the gate held, which would stop every later database refresh.
                            _loadGate.Release();
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                // An exception escaping a System.Threading.Timer callback would be unhandled on a
                // thread-pool thread and end the process, so every error is logged here instead.
                Log.Error(ex, "MigrationGatePage poll tick failed");
            }
        }

        /// <summary>
        /// Synchronous copy of every status value the render code reads. It runs once at
        /// initialization and then on every poll tick.
        /// </summary>
        private void RefreshStatus()
        {
            OverallStatus = StatusService.GetOverall();
            WorkerState = StatusService.WorkerState;
            WorkerError = StatusService.WorkerError;
            PreScanReport = StatusService.PreScanReport;
            RecentActivity = StatusService.RecentActivity;
            TotalActivityCount = StatusService.TotalActivityCount;
            CurrentTenantIndex = StatusService.CurrentTenantIndex;
            StartedUtc = StatusService.StartedUtc;
            // The start and finish times feed both TimeBracketText and EtaLabel. A null
            // FinishedUtc means the header keeps counting up.
            FinishedUtc = StatusService.FinishedUtc;

            // Pick the first tenant that has an in-flight dataset to drive the
            // "currently converting" callout.
            CurrentlyConverting = StatusService.GetAll()
                .Where(s => s.CurrentlyConverting != null)
                .Select(s => new CurrentItemView
                {
                    TenantName = s.TenantName,
                    ProjectName = s.CurrentlyConverting!.ProjectName,
                    DatasetName = s.CurrentlyConverting!.DatasetName
                })
                .FirstOrDefault();
        }

        /// <summary>The dataset the worker is converting right now. Null when nothing is in flight.</summary>
        protected CurrentItemView? CurrentlyConverting { get; private set; }

        /// <summary>
        /// Set only from the service in RefreshStatus.
        /// </summary>
        protected DateTime? StartedUtc { get; private set; }
        protected DateTime? FinishedUtc { get; private set; }

        /// <summary>
        /// Both views are computed in memory from DbFailures with no database access, so they are
        /// rebuilt after every failure reload. Buckets are grouped by the classification key and
        /// ordered by count, largest first. OrderByDescending is stable, so buckets with equal
        /// counts keep the order in which their first row appeared, for example 5 missing before 2
        /// reader errors.
        /// </summary>
        private void RebuildFailureViews()
        {
            // 1. Bucket counts - driven by the error message text.
            var buckets = DbFailures
                .GroupBy(f => ClassifyFailure(f.ErrorMessage).Key)
                .Select(g => new FailureBucket
                {
                    Key = g.Key,
                    Count = g.Count(),
                    Sentence = BucketSentence(g.Key)
                })
                .OrderByDescending(b => b.Count)
                .ToArray();
            // The project rollups that follow group rows by tenant and project names, not ids, and
            // sort case-insensitively by tenant, then project.
            FailureBuckets = buckets;

            // 2. Project rollup - grouped by (tenant, project).
            ProjectRollups = DbFailures
                .GroupBy(f => (f.TenantName, f.ProjectName))
                .Select(g => new ProjectRollup
                {
                    TenantName = g.Key.TenantName,
                    ProjectName = g.Key.ProjectName,
                    Datasets = g.ToArray()
                })
                .OrderBy(r => r.TenantName, StringComparer.OrdinalIgnoreCase)
                .ThenBy(r => r.ProjectName, StringComparer.OrdinalIgnoreCase)
                .ToArray();
        }

        /// <summary>
        /// Passing true forces a full browser load of the root path instead of in-app routing.
        /// </summary>
        protected Task ReturnToStudioAsync()
        {
            Navigation.NavigateTo("/", true);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Pre-scan review screen calls this when the user clicks Continue. We
        /// only hit the writer if the worker is actually waiting on us, which
        /// should always be true when this button is rendered.
        /// </summary>
        protected async Task ConfirmProceedAsync()
        {
            // A re-entrancy guard. The same flag disables the mode buttons while a confirmation is
            // being processed.
            if (IsConfirming) return;
            IsConfirming = true;
            try
            {
                // Tells the worker to go ahead. The modal flag is cleared only after this call
                // returns without throwing.
                StatusWriter.ConfirmProceed();
                ShowRunConfirmation = false;
                await Task.CompletedTask;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "MigrationGatePage.ConfirmProceedAsync failed");
            }
            finally
            {
                IsConfirming = false;
                // The guard is cleared in finally, and the render picks up the re-enabled buttons
                // and the closed modal.
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Pick a migration mode for this deployment, persist it, and unblock the
        /// worker to start the run. When the pre-scan predicts failures the user
        /// is asked to confirm first.
        /// </summary>
        protected async Task PickModeAsync(MigrationMode mode)
        {
            // A click while another confirmation is running is ignored rather than queued.
            if (IsConfirming) return;
            // Unset is not a real choice, so nothing is persisted and the worker is not released.
            if (mode == MigrationMode.Unset) return;
            IsConfirming = true;
            try
            {
                // The mode is saved before the worker is released. If saving throws, the catch
                // logs the error and ConfirmProceed is never called, so the worker keeps waiting.
                await ModeSettings.SetModeAsync(Db, mode, _cts.Token);
                // With predicted failures the modal opens and the method returns early, and the
                // finally block still clears IsConfirming and re-renders. The worker is then
                // released only by Continue in the modal. A null report compares as false, so it
                // proceeds directly.
                if (PreScanReport?.WillFail > 0)
                {
                    ShowRunConfirmation = true;
                    return;
                }
                // With no predicted failures the worker is released immediately after the mode is
                // saved.
                StatusWriter.ConfirmProceed();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "MigrationGatePage.PickModeAsync failed for mode={Mode}", mode);
            }
            finally
            {
                IsConfirming = false;
                await InvokeAsync(StateHasChanged);
            }
        }

        protected async Task RetryFailedAsync()
        {
            // Ignores clicks while a retry is already running. The button is also disabled through
            // IsRetrying.
            if (IsRetrying) return;
            IsRetrying = true;
            // Clears the previous outcome text so an old success or error message does not linger
            // beside the new attempt.
            RetryMessage = null;
            // The delete below is a single set-based statement that removes only uncompleted step
            // rows carrying a recorded human-recognized error. It does not modify dataset rows, so
            // the failure list changes only when the worker rewrites them.
            try
            {
                // Drain TblDatasetStep rows so the engine will re-run the step
                // instead of returning a "human-recognized error" replay on the
                // next view load.
                await Db.TblDatasetSteps
                    .Where(s => s.IsCompleted == 0 && s.HumanRecognizedError != null)
                    .ExecuteDeleteAsync(_cts.Token);

                // The busy flag is cleared right after the delete, so the "Clearing..." label
                // covers the delete only and not the worker's later work.
                IsRetrying = false;
                RetryMessage = "Retry was requested in the database. If the worker has not "
                      + "noticed within a minute, restart the Studio web service.";
                // A fire-and-forget reload three seconds later refreshes the failure rows and
                // snapshots. It does not call RebuildFailureViews, so buckets and rollups catch up
                // on the next poll reload.
                _ = Task.Run(async () =>
                {
                    await Task.Delay(3000);
                    await LoadDbFailuresAsync();
                    await LoadTenantSnapshotsAsync();
                    await InvokeAsync(StateHasChanged);
                });
            }
            catch (Exception ex)
            {
                Log.Error(ex, "MigrationGatePage.RetryFailedAsync failed");
                IsRetrying = false;
                // The exception message is shown to the user through RetryMessage, next to the
                // retry buttons.
                RetryMessage = "Retry failed: " + ex.Message;
            }
        }

        protected async Task CopyFailuresCsvAsync()
        {
            try
            {
                var csv = BuildFailuresCsv();
                // Calls the browser clipboard API through JS interop. If the call throws, the
                // catch logs it and CsvCopied stays false.
                await JS.InvokeVoidAsync("navigator.clipboard.writeText", csv);
                CsvCopied = true;
                // The flag is reset by an unawaited task, so the button reads "Copied!" for about
                // two seconds.
                _ = ResetCsvCopiedFlagSoon();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "MigrationGatePage.CopyFailuresCsvAsync failed");
            }
        }

        /// <summary>
        /// Runs outside any user event, so it must request its own render through InvokeAsync after
        /// clearing the flag.
        /// </summary>
        private async Task ResetCsvCopiedFlagSoon()
        {
            await Task.Delay(2000);
            CsvCopied = false;
            await InvokeAsync(StateHasChanged);
        }

        protected async Task DownloadFailuresCsvAsync()
        {
            try
            {
                var csv = BuildFailuresCsv();
                // The name embeds the current UTC date and time down to seconds. Both the CSV text
                // and the name are JSON-serialized into the script so quotes and newlines become
                // valid JavaScript string literals. The object URL is revoked right after the
                // synthetic click.
                var fileName = $"migration-failures-{DateTime.UtcNow:yyyyMMdd-HHmmss}.csv";
                // Tiny inline JS to trigger a download without server round-trip.
                await JS.InvokeVoidAsync("eval", $@"
                (function() {{
                  const blob = new Blob([{System.Text.Json.JsonSerializer.Serialize(csv)}], {{ type: 'text/csv;charset=utf-8' }});
                  const url = URL.createObjectURL(blob);
                  const a = document.createElement('a');
                  a.href = url;
                  a.download = {System.Text.Json.JsonSerializer.Serialize(fileName)};
                  document.body.appendChild(a);
                  a.click();
                  document.body.removeChild(a);
                  URL.revokeObjectURL(url);
                }})();");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "MigrationGatePage.DownloadFailuresCsvAsync failed");
            }
        }

        /// <summary>
        /// One header row, then one row per loaded failure, in DbFailures order. The bucket column
        /// uses the classification label, not the key, and each row ends with Environment.NewLine
        /// through AppendLine.
        /// </summary>
        private string BuildFailuresCsv()
        {
            var sb = new System.Text.StringBuilder();
            // The column order here must match the order of the Append calls in the loop below.
            sb.AppendLine("Tenant,Project,Dataset,Last attempt (UTC),Bucket,Error");
            foreach (var f in DbFailures)
            {
                sb.Append(CsvEscape(f.TenantName)).Append(",")
                  .Append(CsvEscape(f.ProjectName)).Append(",")
                  .Append(CsvEscape(f.DatasetName)).Append(",")
                  .Append(CsvEscape(f.AttemptedAtUtc?.ToString("u", System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty)).Append(",")
                  .Append(CsvEscape(ClassifyFailure(f.ErrorMessage).Label)).Append(",")
                  .Append(CsvEscape(f.ErrorMessage))
                  .AppendLine();
            }
            return sb.ToString();
        }

        /// <summary>
        /// Fields are quoted only when they contain a comma, a double quote, a carriage return or a
        /// line feed, and inner quotes are doubled. For example, the text a "b", c becomes "a
        /// ""b"", c" with surrounding quotes. An empty string is returned unchanged.
        /// </summary>
        private static string CsvEscape(string s)
        {
            if (s.IndexOfAny(new[] { ',', '"', '\n', '\r' }) < 0) return s;
            return "\"" + s.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Binary thresholds: 1023 gives "1023 B", 1536 gives "1.5 KB", and anything from 1024³
        /// upward is shown in GB with up to two decimals. The decimal separator follows the current
        /// culture.
        /// </summary>
        protected static string FormatBytes(long bytes)
        {
            if (bytes < 1024) return $"{bytes} B";
            if (bytes < 1024 * 1024) return $"{bytes / 1024.0:0.#} KB";
            if (bytes < 1024L * 1024 * 1024) return $"{bytes / (1024.0 * 1024):0.#} MB";
            return $"{bytes / (1024.0 * 1024 * 1024):0.##} GB";
        }

        /// <summary>
        /// Under a second it shows milliseconds, for example 400 ms. Under a minute it shows one
        /// decimal of seconds, such as 42.3 s. Under an hour it shows whole minutes and padded
        /// seconds, so 125 s becomes "2 m 05 s". Beyond that it shows hours and minutes, so 3725 s
        /// becomes "1 h 02 m", with no days.
        /// </summary>
        protected static string FormatDuration(TimeSpan d)
        {
            if (d.TotalSeconds < 1) return $"{d.TotalMilliseconds:0} ms";
            if (d.TotalSeconds < 60) return $"{d.TotalSeconds:0.#} s";
            if (d.TotalMinutes < 60) return $"{(int)d.TotalMinutes} m {d.Seconds:00} s";
            return $"{(int)d.TotalHours} h {d.Minutes:00} m";
        }

        /// <summary>
        /// Any kind not listed gets a neutral dot, so new kinds still render.
        /// </summary>
        protected static string ActivityGlyph(ActivityLogEntryKind kind) => kind switch
        {
            ActivityLogEntryKind.Start => "⟳",
            ActivityLogEntryKind.Success => "✓",
            ActivityLogEntryKind.Failure => "✗",
            _ => "·"
        };

        /// <summary>
        /// Colour classes paired with ActivityGlyph. Unlisted kinds fall back to grey.
        /// </summary>
        protected static string ActivityGlyphClass(ActivityLogEntryKind kind) => kind switch
        {
            ActivityLogEntryKind.Start => "tw-text-blue-500",
            ActivityLogEntryKind.Success => "tw-text-green-600",
            ActivityLogEntryKind.Failure => "tw-text-red-600",
            _ => "tw-text-gray-400"
        };

        /// <summary>
        /// Classify a migration_error string into one of four buckets the user
        /// can act on. The match is intentionally loose and order-sensitive:
        /// the AES-key check needs to win over the generic exception match.
        /// </summary>
        protected static FailureClassification ClassifyFailure(string errorMessage)
        {
            // Empty or null text shares the "other" key with unmatched messages, so it lands in
            // the same bucket, but its CSV and rollup label reads "Unknown" instead of "Other".
            if (string.IsNullOrEmpty(errorMessage))
                return new FailureClassification("other", "Unknown");

            // Checked first, so a message that also mentions an AES key is still filed as a
            // missing source. All matches are case-insensitive substring tests.
            if (errorMessage.Contains("Cannot find the dataset", StringComparison.OrdinalIgnoreCase) ||
                errorMessage.Contains("Requested file doesn't exist", StringComparison.OrdinalIgnoreCase) ||
                errorMessage.Contains("Requested blob doesn't exist", StringComparison.OrdinalIgnoreCase) ||
                errorMessage.Contains("source .mz6 not found", StringComparison.OrdinalIgnoreCase))
            {
                return new FailureClassification("missing", "Missing source");
            }

            // Both words must appear somewhere in the message, in any order and either case, for
            // the tenant-key bucket.
            if ((errorMessage.Contains("AES", StringComparison.OrdinalIgnoreCase) &&
                 errorMessage.Contains("key", StringComparison.OrdinalIgnoreCase)))
            {
                return new FailureClassification("tenant_key", "Tenant key missing");
            }

            // Matches either the exception type name or the phrases "index" and "out of range"
            // together. For example, "Index was out of range" is filed as a reader error.
            if (errorMessage.Contains("ArgumentOutOfRangeException", StringComparison.OrdinalIgnoreCase) ||
                (errorMessage.Contains("Index", StringComparison.OrdinalIgnoreCase) &&
                 errorMessage.Contains("out of range", StringComparison.OrdinalIgnoreCase)))
            {
                return new FailureClassification("reader", "Reader error");
            }

            // Anything unmatched falls into the generic "other" bucket.
            return new FailureClassification("other", "Other");
        }

        /// <summary>
        /// Each sentence is rendered after a bold "N dataset(s)" prefix, so it must read as a
        /// continuation of that phrase. Unknown keys, including "other", get the generic sentence.
        /// </summary>
        private static string BucketSentence(string key) => key switch
        {
            "missing" => "failed because the source file is missing on disk. Put the .mz6 back at the path shown below and click Retry.",
            "tenant_key" => "failed because their tenant has no AES encryption key. Contact your valdetor administrator to restore the key.",
            "reader" => "failed with an internal reader error (Index out of range). These need engineering attention - open a ticket and link this page.",
            _ => "failed for other reasons. See the project rollup below for details."
        };

        /// <summary>
        /// The timer is disposed first so no new tick starts, and then the token is cancelled and
        /// disposed.
        /// </summary>
        public void Dispose()
        {
            _pollTimer?.Dispose();
            _cts.Cancel();
            _cts.Dispose();
        }

        // Diagnostic / snapshot fields used by markup
        protected IReadOnlyList<TenantSnapshotRow> TenantSnapshots { get; private set; } = Array.Empty<TenantSnapshotRow>();
        /// <summary>
        /// Toggled by the tenants panel header button. It starts collapsed.
        /// </summary>
        protected bool ShowTenantsPanel { get; set; }
        /// <summary>
        /// Drives the copy button's temporary "Copied!" label.
        /// </summary>
        protected bool CsvCopied { get; private set; }
        /// <summary>
        /// Set for the duration of the delete in RetryFailedAsync, and both disables and relabels
        /// the retry button.
        /// </summary>
        protected bool IsRetrying { get; private set; }
        /// <summary>
        /// Success or error text from the last retry. It is shown only while it is non-empty.
        /// </summary>
        protected string? RetryMessage { get; private set; }
        /// <summary>
        /// Shared guard for ConfirmProceedAsync and PickModeAsync, so a click on one while the
        /// other is running is ignored.
        /// </summary>
        protected bool IsConfirming { get; private set; }
        /// <summary>
        /// Set by PickModeAsync when failures are predicted. It is cleared by the modal's Cancel
        /// button, a backdrop click, the review Cancel buttons, or a successful
        /// ConfirmProceedAsync.
        /// </summary>
        protected bool ShowRunConfirmation { get; set; }

        /// <summary>
        /// Builds a per-tenant snapshot for the user-facing picker + monitoring views.
        /// SQL aggregates avoid pulling all 5,000+ legacy datasets into memory.
        /// </summary>
        private async Task LoadTenantSnapshotsAsync()
        {
            try
            {
                // A single query returns one row per tenant with four correlated counts that the
                // provider translates into SQL subqueries. Converted projects are those with
                // format version 2. The legacy dataset counts look at each dataset's own version
                // and split on whether it has a recorded migration error.
                var tenants = await Db.TblTenants.AsNoTracking()
                    .Select(t => new
                    {
                        t.TenantId,
                        t.Name,
                        TotalProjects = Db.TblProjects.Count(p => p.TenantId == t.TenantId),
                        ConvertedProjects = Db.TblProjects.Count(p => p.TenantId == t.TenantId && p.FormatVersion == 2),
                        LegacyWithoutError = (
                            from d in Db.TblDatasets
                            join p in Db.TblProjects on d.ProjectId equals p.ProjectId
                            where p.TenantId == t.TenantId && d.FormatVersion == 1 && d.MigrationError == null
                            select d.DatasetId).Count(),
                        LegacyWithError = (
                            from d in Db.TblDatasets
                            join p in Db.TblProjects on d.ProjectId equals p.ProjectId
                            where p.TenantId == t.TenantId && d.FormatVersion == 1 && d.MigrationError != null
                            select d.DatasetId).Count()
                    })
                    .ToArrayAsync(_cts.Token);

                // Tenant ids with a dataset in flight come from the in-memory service, not the
                // database, so the Converting status reflects the worker's current view.
                var convertingNow = StatusService.GetAll()
                    .Where(s => s.CurrentlyConverting != null)
                    .Select(s => s.TenantId)
                    .ToHashSet();

                // Each tenant's status is decided by ClassifyTenantStatus from its counts plus
                // whether it is converting right now. Rows are then sorted by status rank and
                // tenant name, ignoring case.
                TenantSnapshots = tenants
                    .Select(t => new TenantSnapshotRow
                    {
                        TenantId = t.TenantId,
                        Name = t.Name ?? string.Empty,
                        TotalProjects = t.TotalProjects,
                        ConvertedProjects = t.ConvertedProjects,
                        LegacyDatasetsWithoutError = t.LegacyWithoutError,
                        LegacyDatasetsWithError = t.LegacyWithError,
                        Status = ClassifyTenantStatus(t.TotalProjects, t.ConvertedProjects,
                            t.LegacyWithoutError, t.LegacyWithError, convertingNow.Contains(t.TenantId))
                    })
                    // Tenants that are actively working float to the top, then the
                    // work that's left (Pending), then finished, then the ones that
                    // will never converge and aren't really "in progress" any more.
                    .OrderBy(r => StatusSortKey(r.Status))
                    .ThenBy(r => r.Name, StringComparer.OrdinalIgnoreCase)
                    .ToArray();
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "MigrationGatePage: failed to load tenant snapshots");
                // On failure the snapshot list is emptied, which hides the tenants panel until a
                // later reload succeeds.
                TenantSnapshots = Array.Empty<TenantSnapshotRow>();
            }
        }

        /// <summary>
        /// The checks run in order, and the first match wins. Zero projects always means
        /// NothingToConvert, even while converting. Example with 5 projects and 3 converted: 0
        /// clean and 2 errored legacy datasets gives Failed, while 1 clean and 2 errored gives
        /// Pending.
        /// </summary>
        private static TenantConversionStatus ClassifyTenantStatus(int totalProjects, int convertedProjects,
            int legacyWithoutError, int legacyWithError, bool isCurrentlyConverting)
        {
            if (totalProjects == 0)
                return TenantConversionStatus.NothingToConvert;
            if (isCurrentlyConverting)
                return TenantConversionStatus.Converting;
            if (convertedProjects == totalProjects)
                return TenantConversionStatus.Converted;
            if (legacyWithoutError == 0 && legacyWithError > 0)
                return TenantConversionStatus.Failed;
            return TenantConversionStatus.Pending;
        }

        /// <summary>
        /// Lower keys sort first. An unlisted status gets 99 and lands after every known status.
        /// </summary>
        private static int StatusSortKey(TenantConversionStatus status) => status switch
        {
            TenantConversionStatus.Converting => 0,
            TenantConversionStatus.Pending => 1,
            TenantConversionStatus.Converted => 2,
            TenantConversionStatus.Failed => 3,
            TenantConversionStatus.NothingToConvert => 4,
            _ => 99
        };

        /// <summary>
        /// Returns the display text and CSS classes together so the status cell stays consistent
        /// with the sort order and counts.
        /// </summary>
        protected static (string label, string classes) TenantStatusPill(TenantConversionStatus status) => status switch
        {
            TenantConversionStatus.Converting => ("Converting now", "tw-bg-blue-100 tw-text-blue-800"),
            TenantConversionStatus.Converted => ("Converted", "tw-bg-green-100 tw-text-green-800"),
            TenantConversionStatus.Pending => ("Pending", "tw-bg-containerwrapper tw-text-bodytext"),
            TenantConversionStatus.Failed => ("Failed", "tw-bg-red-100 tw-text-red-800"),
            TenantConversionStatus.NothingToConvert => ("Nothing to convert", "tw-bg-containerwrapper-alternate tw-text-headertext-inactive"),
            _ => ("Unknown", "tw-bg-containerwrapper tw-text-bodytext")
        };

        /// <summary>
        /// Wraps a synchronous handler. EventCallback created with this as receiver re-renders the
        /// component after the handler runs.
        /// </summary>
        private EventCallback<MouseEventArgs> OnClick(Action handler) =>
            EventCallback.Factory.Create<MouseEventArgs>(this, handler);

        /// <summary>
        /// Overload for asynchronous handlers. A lambda returning a Task resolves here, so the
        /// render waits for the task to finish.
        /// </summary>
        private EventCallback<MouseEventArgs> OnClick(Func<Task> handler) =>
            EventCallback.Factory.Create<MouseEventArgs>(this, handler);

        /// <summary>
        /// Each helper is wrapped in its own region so it can number its sequence points from zero
        /// without clashing with this method's numbers. The state checks below decide which cards
        /// appear. The confirmation modal is added after the outer container closes so its fixed
        /// overlay is not nested inside the page layout.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Data Migration | valdetor")));
            builder.CloseComponent();

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "tw-min-h-screen tw-bg-gray-50 tw-flex tw-flex-col tw-p-8 tw-space-y-4");

            builder.OpenRegion(5);
            RenderHeader(builder);
            builder.CloseRegion();

            // Only the header and this placeholder render until the initial load clears IsLoading.
            if (IsLoading)
            {
                builder.AddMarkupContent(6,
                    "<div class=\"tw-bg-white tw-rounded-lg tw-shadow-sm tw-border tw-border-gray-200 tw-p-6 tw-text-gray-600\">Loading status&hellip;</div>");
            }
            else
            {
                // During PreScanning only this informational card appears, because the review card
                // needs one of the later states.
                if (WorkerState == DatasetMigrationWorkerState.PreScanning)
                {
                    builder.AddMarkupContent(7,
                        "<div class=\"tw-bg-white tw-rounded-lg tw-shadow-sm tw-border tw-border-gray-200 tw-p-6 tw-flex tw-items-center tw-space-x-3\">"
                        + "<i class=\"fas fa-search fa-spin tw-text-blue-500 tw-text-xl\"></i>"
                        + "<div><div class=\"tw-text-base tw-font-semibold tw-text-gray-900\">Pre-scanning&hellip;</div>"
                        + "<div class=\"tw-text-sm tw-text-gray-500\">Checking every legacy dataset to predict what will succeed and what won't. "
                        + "This is read-only &mdash; nothing is being converted yet.</div></div></div>");
                }

                // Both a report and a review state are needed. If the report is missing the review
                // card is skipped.
                if (PreScanReport != null &&
                    (WorkerState == DatasetMigrationWorkerState.PreScanComplete ||
                     WorkerState == DatasetMigrationWorkerState.AwaitingUserConfirmation))
                {
                    builder.OpenRegion(8);
                    RenderPreScanReview(builder, PreScanReport);
                    builder.CloseRegion();
                }

                if (WorkerState == DatasetMigrationWorkerState.Running)
                {
                    builder.OpenRegion(9);
                    RenderRunning(builder);
                    builder.CloseRegion();
                }

                // The success card also needs a positive project total. A Completed run with no
                // projects and no failures therefore shows only the header.
                if (WorkerState == DatasetMigrationWorkerState.Completed && DbFailures.Count == 0 &&
                    OverallStatus != null && OverallStatus.ProjectsTotal > 0)
                {
                    builder.OpenRegion(10);
                    RenderCompletedSuccessfully(builder, OverallStatus);
                    builder.CloseRegion();
                }

                // Any loaded failure row switches a Completed page to the failures view, whatever
                // the live status counts say.
                if (WorkerState == DatasetMigrationWorkerState.Completed && DbFailures.Count > 0)
                {
                    builder.OpenRegion(11);
                    RenderCompletedWithFailures(builder);
                    builder.CloseRegion();
                }

                if (WorkerState == DatasetMigrationWorkerState.Failed)
                {
                    builder.OpenRegion(12);
                    RenderWorkerFailed(builder);
                    builder.CloseRegion();
                }
            }

            builder.CloseElement();

            // Drawn whenever the flag is set and a report exists, regardless of the current worker
            // state.
            if (ShowRunConfirmation && PreScanReport != null)
            {
                builder.OpenRegion(13);
                RenderRunConfirmation(builder, PreScanReport);
                builder.CloseRegion();
            }
        }

        /// <summary>
        /// Title, state subtitle and optional time bracket on the left. On the right is either the
        /// Open Studio button or the locked notice.
        /// </summary>
        private void RenderHeader(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-items-start tw-justify-between");

            builder.OpenElement(2, "div");
            builder.AddMarkupContent(3, "<h1 class=\"tw-text-2xl tw-font-semibold tw-text-gray-900\">Data Migration</h1>");
            builder.OpenElement(4, "p");
            builder.AddAttribute(5, "class", "tw-text-sm tw-text-gray-500 tw-mt-1");
            builder.AddContent(6, SubtitleText);
            builder.CloseElement();
            var timeBracket = TimeBracketText;
            if (timeBracket != null)
            {
                builder.OpenElement(7, "p");
                builder.AddAttribute(8, "class", "tw-text-xs tw-text-gray-500 tw-mt-1");
                builder.AddContent(9, timeBracket);
                builder.CloseElement();
            }
            builder.CloseElement();

            // The static gating flag is read on every render, so a change shows up on the next
            // poll-driven render.
            if (!MigrationGateMiddleware.IsGatingActive)
            {
                builder.OpenElement(10, "button");
                builder.AddAttribute(11, "class", "tw-bg-primary tw-text-white tw-py-2 tw-px-5 tw-rounded-lg tw-font-medium tw-text-sm hover:tw-bg-primary/85 focus:tw-outline-none");
                builder.AddAttribute(12, "onclick", OnClick(ReturnToStudioAsync));
                builder.AddMarkupContent(13, "Open Studio<i class=\"fas fa-arrow-right tw-ml-2\"></i>");
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(14, "<div class=\"tw-text-sm tw-text-gray-500 tw-italic tw-pt-1\">Studio is locked until this upgrade completes.</div>");
            }

            builder.CloseElement();
        }

        /// <summary>
        /// The summary shows three cards: already migrated, will convert and will fail. A
        /// collapsible table lists the predicted failures, followed by one of three footers: the
        /// mode choice, a Run migration button, or an auto-proceed notice.
        /// </summary>
        private void RenderPreScanReview(RenderTreeBuilder builder, DatasetMigrationPreScanReport report)
        {
            var hasFailures = report.WillFail > 0;

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-bg-white tw-rounded-lg tw-shadow-sm tw-border tw-border-orange-300 tw-p-6 tw-space-y-4");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-flex tw-items-start tw-space-x-3");
            builder.AddMarkupContent(4, "<i class=\"fas fa-search tw-text-orange-500 tw-text-xl tw-mt-1\"></i>");
            builder.OpenElement(5, "div");
            builder.OpenElement(6, "h2");
            builder.AddAttribute(7, "class", "tw-text-lg tw-font-semibold tw-text-gray-900");
            builder.AddMarkupContent(8, "Pre-scan complete &mdash; ");
            builder.AddContent(9, report.TotalScanned);
            builder.AddContent(10, " datasets to consider");
            builder.CloseElement();
            builder.AddMarkupContent(11, "<p class=\"tw-text-sm tw-text-gray-600\">We classified every legacy dataset before touching any of them. Review the breakdown, then choose how to proceed.</p>");
            builder.CloseElement();
            builder.CloseElement();

            // Three-column summary: already migrated / will convert / will fail.
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "tw-grid tw-grid-cols-1 md:tw-grid-cols-3 tw-gap-3");

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "tw-rounded-lg tw-border tw-border-gray-200 tw-p-4");
            builder.AddMarkupContent(16, "<div class=\"tw-text-xs tw-uppercase tw-tracking-wider tw-text-gray-500\">Already migrated</div>");
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "tw-text-2xl tw-font-bold tw-text-gray-900 tw-mt-1");
            builder.AddContent(19, report.AlreadyConverted);
            builder.CloseElement();
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "tw-text-xs tw-text-gray-500 tw-mt-1");
            builder.AddContent(22, report.AlreadyConverted == 0 ? "nothing has been migrated yet" : "already on the new format");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "tw-rounded-lg tw-border tw-border-green-200 tw-bg-green-50 tw-p-4");
            builder.AddMarkupContent(25, "<div class=\"tw-text-xs tw-uppercase tw-tracking-wider tw-text-green-700\">Will convert</div>");
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "tw-text-2xl tw-font-bold tw-text-green-900 tw-mt-1");
            builder.AddContent(28, report.WillConvert);
            builder.CloseElement();
            builder.AddMarkupContent(29, "<div class=\"tw-text-xs tw-text-green-700 tw-mt-1\">source file is on disk, conversion should work</div>");
            builder.CloseElement();

            builder.OpenElement(30, "div");
            // The third card switches between red and grey styling depending on whether any
            // failures are predicted.
            builder.AddAttribute(31, "class", "tw-rounded-lg tw-border tw-p-4 " + (hasFailures ? "tw-border-red-200 tw-bg-red-50" : "tw-border-gray-200"));
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "tw-text-xs tw-uppercase tw-tracking-wider " + (hasFailures ? "tw-text-red-700" : "tw-text-gray-500"));
            builder.AddContent(34, "Will fail");
            builder.CloseElement();
            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "tw-text-2xl tw-font-bold tw-mt-1 " + (hasFailures ? "tw-text-red-900" : "tw-text-gray-900"));
            builder.AddContent(37, report.WillFail);
            builder.CloseElement();
            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "tw-text-xs tw-mt-1 " + (hasFailures ? "tw-text-red-700" : "tw-text-gray-500"));
            builder.AddContent(40, "source file or tenant key is missing");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            if (hasFailures)
            {
                // A native details element, so the failure table starts collapsed and opens
                // without component state.
                builder.OpenElement(41, "details");
                builder.OpenElement(42, "summary");
                builder.AddAttribute(43, "class", "tw-cursor-pointer tw-text-sm tw-font-medium tw-text-red-700 tw-py-1");
                builder.AddContent(44, "See the ");
                builder.AddContent(45, report.WillFail);
                builder.AddContent(46, " predicted failures");
                builder.CloseElement();

                builder.OpenElement(47, "table");
                builder.AddAttribute(48, "class", "tw-w-full tw-mt-3 tw-text-sm");
                // One header-cell opening tag reused for all five columns of the predicted-failure
                // table.
                const string th = "<th class=\"tw-px-3 tw-py-2 tw-text-left tw-text-xs tw-font-semibold tw-text-gray-500 tw-uppercase\">";
                builder.AddMarkupContent(49,
                    "<thead class=\"tw-bg-gray-50\"><tr>"
                    + th + "Tenant</th>" + th + "Project</th>" + th + "Dataset</th>" + th + "Status</th>" + th + "Reason</th>"
                    + "</tr></thead>");
                builder.OpenElement(50, "tbody");
                builder.AddAttribute(51, "class", "tw-divide-y tw-divide-gray-200");
                // One row per predicted failure. The status cell is always "Will skip", because
                // these datasets are excluded from conversion.
                foreach (var failure in report.Failures)
                {
                    builder.OpenElement(52, "tr");
                    builder.OpenElement(53, "td");
                    builder.AddAttribute(54, "class", "tw-px-3 tw-py-2 tw-text-gray-900");
                    builder.AddContent(55, failure.TenantName);
                    builder.CloseElement();
                    builder.OpenElement(56, "td");
                    builder.AddAttribute(57, "class", "tw-px-3 tw-py-2 tw-text-gray-900");
                    builder.AddContent(58, failure.ProjectName);
                    builder.CloseElement();
                    builder.OpenElement(59, "td");
                    builder.AddAttribute(60, "class", "tw-px-3 tw-py-2 tw-text-gray-900");
                    builder.AddContent(61, failure.DatasetName);
                    builder.CloseElement();
                    builder.AddMarkupContent(62, "<td class=\"tw-px-3 tw-py-2\"><span class=\"tw-inline-flex tw-items-center tw-px-2 tw-py-0.5 tw-rounded-full tw-text-xs tw-font-medium tw-bg-red-100 tw-text-red-800\">Will skip</span></td>");
                    builder.OpenElement(63, "td");
                    builder.AddAttribute(64, "class", "tw-px-3 tw-py-2 tw-text-red-600 tw-break-words tw-max-w-md");
                    builder.AddContent(65, failure.Detail);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // Large deployments get two mode buttons, and both go through PickModeAsync. They are
            // disabled while IsConfirming is set, so a second click cannot persist a second mode.
            if (CanOfferBackgroundMode)
            {
                builder.AddMarkupContent(66, "<div class=\"tw-text-sm tw-font-medium tw-text-headertext tw-pt-2\">How should this run?</div>");
                builder.OpenElement(67, "div");
                builder.AddAttribute(68, "class", "tw-grid tw-grid-cols-1 md:tw-grid-cols-2 tw-gap-3");

                builder.OpenElement(69, "button");
                builder.AddAttribute(70, "class", "tw-text-left tw-rounded-lg tw-border tw-border-headertext-inactive/40 tw-bg-background hover:tw-bg-containerwrapper-alternate tw-py-3 tw-px-4 disabled:tw-opacity-50");
                builder.AddAttribute(71, "onclick", OnClick(() => PickModeAsync(MigrationMode.Locked)));
                builder.AddAttribute(72, "disabled", IsConfirming);
                builder.AddMarkupContent(73,
                    "<div class=\"tw-flex tw-items-center tw-space-x-2 tw-text-headertext tw-font-semibold\"><i class=\"fas fa-lock\"></i><span>Locked migration</span></div>"
                    + "<div class=\"tw-text-xs tw-text-bodytext tw-mt-1\">Lock the whole site for every tenant until the sweep finishes. Fastest, but Studio is unavailable.</div>");
                builder.CloseElement();

                builder.OpenElement(74, "button");
                builder.AddAttribute(75, "class", "tw-text-left tw-rounded-lg tw-border-2 tw-border-primary tw-bg-primary/5 hover:tw-bg-primary/10 tw-py-3 tw-px-4 disabled:tw-opacity-50");
                builder.AddAttribute(76, "onclick", OnClick(() => PickModeAsync(MigrationMode.Background)));
                builder.AddAttribute(77, "disabled", IsConfirming);
                builder.AddMarkupContent(78,
                    "<div class=\"tw-flex tw-items-center tw-space-x-2 tw-text-headertext tw-font-semibold\"><i class=\"fas fa-play-circle tw-text-primary\"></i><span>Background migration</span>"
                    + "<span class=\"tw-text-xs tw-font-normal tw-text-primary tw-bg-primary/10 tw-rounded-full tw-px-2 tw-py-0.5\">recommended</span></div>"
                    + "<div class=\"tw-text-xs tw-text-bodytext tw-mt-1\">Studio stays online. Tenants are converted in most-recent-access order; users access their data normally while the worker runs.</div>");
                builder.CloseElement();

                builder.CloseElement();

                builder.OpenElement(79, "div");
                builder.AddAttribute(80, "class", "tw-flex tw-items-center tw-justify-end tw-space-x-3 tw-pt-2");
                builder.OpenElement(81, "button");
                builder.AddAttribute(82, "class", "tw-bg-background tw-border tw-border-headertext-inactive/40 tw-text-bodytext tw-py-2 tw-px-4 tw-rounded-lg tw-text-sm tw-font-medium hover:tw-bg-containerwrapper-alternate");
                builder.AddAttribute(83, "onclick", OnClick(() => ShowRunConfirmation = false));
                builder.AddContent(84, "Cancel");
                builder.CloseElement();
                builder.CloseElement();
            }
            else if (hasFailures)
            {
                // Smaller deployments with predicted failures get one button that always picks
                // Locked. Because WillFail is above zero here, PickModeAsync then opens the
                // confirmation modal.
                builder.OpenElement(85, "div");
                builder.AddAttribute(86, "class", "tw-flex tw-items-center tw-justify-end tw-space-x-3 tw-pt-2");
                builder.OpenElement(87, "button");
                builder.AddAttribute(88, "class", "tw-bg-white tw-border tw-border-gray-300 tw-text-gray-700 tw-py-2 tw-px-4 tw-rounded-lg tw-text-sm tw-font-medium hover:tw-bg-gray-50");
                builder.AddAttribute(89, "onclick", OnClick(() => ShowRunConfirmation = false));
                builder.AddContent(90, "Cancel");
                builder.CloseElement();
                builder.OpenElement(91, "button");
                builder.AddAttribute(92, "class", "tw-bg-primary tw-text-white tw-py-2 tw-px-4 tw-rounded-lg tw-text-sm tw-font-medium hover:tw-bg-primary/85 disabled:tw-opacity-50");
                builder.AddAttribute(93, "onclick", OnClick(() => PickModeAsync(MigrationMode.Locked)));
                builder.AddAttribute(94, "disabled", IsConfirming);
                builder.AddMarkupContent(95, "<i class=\"fas fa-play tw-mr-2\"></i>Run migration");
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                // No predicted failures and no mode choice: this path shows a notice only, and no
                // call to the writer is made from here.
                builder.AddMarkupContent(96,
                    "<div class=\"tw-flex tw-items-center tw-space-x-2 tw-text-green-700\"><i class=\"fas fa-check-circle\"></i>"
                    + "<span class=\"tw-text-sm\">No predicted failures. Auto-proceeding to conversion&hellip;</span></div>");
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Shows the progress bars when any denominator is known, then the current-item callout,
        /// then the ETA, then the tenants panel and the activity log, each only when it has data.
        /// </summary>
        private void RenderRunning(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-bg-white tw-rounded-lg tw-shadow-sm tw-border tw-border-gray-200 tw-p-6 tw-space-y-4");
            builder.AddMarkupContent(2,
                "<div class=\"tw-flex tw-items-center tw-space-x-3\"><i class=\"fas fa-cog fa-spin tw-text-blue-500 tw-text-xl\"></i>"
                + "<div class=\"tw-text-lg tw-font-semibold tw-text-gray-900\">Running</div></div>");

            // With neither denominator known the bars would read 0 / 0, so they are left out.
            if (ProjectsDenominator > 0 || DatasetsDenominator > 0)
            {
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "tw-grid tw-grid-cols-1 md:tw-grid-cols-2 tw-gap-4");
                builder.OpenRegion(5);
                RenderProgressBar(builder, "Projects", ProjectsNumerator, ProjectsDenominator, ProjectPercent, "tw-h-full tw-bg-blue-500 tw-transition-all");
                builder.CloseRegion();
                builder.OpenRegion(6);
                RenderProgressBar(builder, "Datasets", DatasetsNumerator, DatasetsDenominator, DatasetPercent, "tw-h-full tw-bg-purple-500 tw-transition-all");
                builder.CloseRegion();
                builder.CloseElement();
            }

            // The property is read once into a local, so the null check and the uses below refer
            // to the same object even if a poll replaces it during the render.
            var current = CurrentlyConverting;
            if (current != null)
            {
                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", "tw-flex tw-items-center tw-space-x-2 tw-bg-blue-50 tw-border tw-border-blue-200 tw-rounded-lg tw-p-3");
                builder.AddMarkupContent(9, "<i class=\"fas fa-spinner fa-spin tw-text-blue-500\"></i>");
                builder.OpenElement(10, "span");
                builder.AddAttribute(11, "class", "tw-text-sm tw-text-blue-900");
                builder.AddContent(12, "Now: ");
                builder.OpenElement(13, "strong");
                builder.AddContent(14, current.TenantName);
                builder.CloseElement();
                builder.AddContent(15, " › ");
                builder.AddContent(16, current.ProjectName);
                builder.AddContent(17, " › ");
                builder.OpenElement(18, "strong");
                builder.AddContent(19, current.DatasetName);
                builder.CloseElement();
                // Also read once. The label is appended inside the callout only when at least one
                // tenant is done.
                var tenantProgress = TenantProgressLabel;
                if (tenantProgress != null)
                {
                    builder.OpenElement(20, "span");
                    builder.AddAttribute(21, "class", "tw-ml-3 tw-text-xs tw-text-blue-700");
                    builder.AddContent(22, "(");
                    builder.AddContent(23, tenantProgress);
                    builder.AddContent(24, ")");
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }

            var eta = EtaLabel;
            if (eta != null)
            {
                builder.OpenElement(25, "div");
                builder.AddAttribute(26, "class", "tw-text-xs tw-text-gray-500");
                builder.AddMarkupContent(27, "<i class=\"fas fa-hourglass-half tw-mr-1\"></i>");
                builder.AddContent(28, eta);
                builder.CloseElement();
            }

            builder.CloseElement();

            if (TenantSnapshots.Count > 0)
            {
                builder.OpenRegion(29);
                RenderTenantsPanel(builder);
                builder.CloseRegion();
            }

            if (RecentActivity.Count > 0)
            {
                builder.OpenRegion(30);
                RenderActivity(builder);
                builder.CloseRegion();
            }
        }

        /// <summary>
        /// Static so both bars share the same markup. The percentage comes in already computed and
        /// is applied as an inline width.
        /// </summary>
        private static void RenderProgressBar(RenderTreeBuilder builder, string label, int numerator, int denominator, int percent, string barClass)
        {
            builder.OpenElement(0, "div");
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "tw-flex tw-justify-between tw-text-sm tw-text-gray-700 tw-mb-1");
            builder.OpenElement(3, "span");
            builder.AddContent(4, label);
            builder.CloseElement();
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", "tw-font-medium");
            builder.AddContent(7, numerator);
            builder.AddContent(8, " / ");
            builder.AddContent(9, denominator);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "tw-h-2 tw-bg-gray-200 tw-rounded-full tw-overflow-hidden");
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", barClass);
            // The inner bar's width is the percentage, for example "width:58%", inside a
            // fixed-height track.
            builder.AddAttribute(14, "style", "width:" + percent + "%");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// A clickable header shows the tenant count and a per-status summary. The table below it
        /// renders only while ShowTenantsPanel is true.
        /// </summary>
        private void RenderTenantsPanel(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-bg-background tw-rounded-lg tw-shadow-sm tw-border tw-border-headertext-inactive/30 tw-overflow-hidden");

            builder.OpenElement(2, "button");
            builder.AddAttribute(3, "class", "tw-w-full tw-px-6 tw-py-3 tw-border-b tw-border-headertext-inactive/30 tw-flex tw-items-center tw-justify-between hover:tw-bg-containerwrapper-alternate focus:tw-outline-none");
            builder.AddAttribute(4, "onclick", OnClick(() => ShowTenantsPanel = !ShowTenantsPanel));
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "tw-flex tw-items-center tw-space-x-3");
            builder.OpenElement(7, "h3");
            builder.AddAttribute(8, "class", "tw-text-sm tw-font-semibold tw-text-bodytext");
            builder.AddContent(9, "Tenants (");
            builder.AddContent(10, TenantSnapshots.Count);
            builder.AddContent(11, ")");
            builder.CloseElement();

            // The counts come from the loaded snapshots. NothingToConvert tenants are counted in
            // the total but not in any summary figure.
            var converted = TenantSnapshots.Count(t => t.Status == TenantConversionStatus.Converted);
            var converting = TenantSnapshots.Count(t => t.Status == TenantConversionStatus.Converting);
            var pending = TenantSnapshots.Count(t => t.Status == TenantConversionStatus.Pending);
            var failed = TenantSnapshots.Count(t => t.Status == TenantConversionStatus.Failed);

            builder.OpenElement(12, "span");
            builder.AddAttribute(13, "class", "tw-text-xs tw-text-headertext-inactive");
            builder.AddContent(14, converted);
            builder.AddContent(15, " converted");
            // Only "converted" is always shown. The other figures appear when they are non-zero,
            // each behind a separator.
            if (converting > 0)
            {
                builder.AddContent(16, " · ");
                builder.AddContent(17, converting);
                builder.AddContent(18, " converting");
            }
            if (pending > 0)
            {
                builder.AddContent(19, " · ");
                builder.AddContent(20, pending);
                builder.AddContent(21, " pending");
            }
            if (failed > 0)
            {
                builder.AddContent(22, " · ");
                builder.AddContent(23, failed);
                builder.AddContent(24, " failed");
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(25, "i");
            builder.AddAttribute(26, "class", "fas " + (ShowTenantsPanel ? "fa-chevron-up" : "fa-chevron-down") + " tw-text-headertext-inactive");
            builder.CloseElement();
            builder.CloseElement();

            // The table is built only while expanded, so collapsed renders skip the per-tenant
            // rows entirely.
            if (ShowTenantsPanel)
            {
                builder.OpenElement(27, "div");
                builder.AddAttribute(28, "class", "tw-max-h-96 tw-overflow-y-auto");
                builder.OpenElement(29, "table");
                builder.AddAttribute(30, "class", "tw-w-full tw-text-sm");
                const string th = "<th class=\"tw-px-3 tw-py-2 tw-text-left tw-text-xs tw-font-semibold tw-text-headertext-inactive tw-uppercase\">";
                builder.AddMarkupContent(31,
                    "<thead class=\"tw-bg-containerwrapper-alternate tw-sticky tw-top-0\"><tr>"
                    + "<th class=\"tw-px-6 tw-py-2 tw-text-left tw-text-xs tw-font-semibold tw-text-headertext-inactive tw-uppercase\">Tenant</th>"
                    + th + "Status</th>" + th + "Progress</th>" + th + "Datasets remaining</th>"
                    + "</tr></thead>");
                builder.OpenElement(32, "tbody");
                builder.AddAttribute(33, "class", "tw-divide-y tw-divide-headertext-inactive/15");
                // Rows appear in the order LoadTenantSnapshotsAsync sorted them: converting,
                // pending, converted, failed, then nothing to convert.
                foreach (var row in TenantSnapshots)
                {
                    var pill = TenantStatusPill(row.Status);
                    builder.OpenElement(34, "tr");
                    builder.OpenElement(35, "td");
                    builder.AddAttribute(36, "class", "tw-px-6 tw-py-2 tw-text-headertext tw-font-medium");
                    builder.AddContent(37, row.Name);
                    builder.CloseElement();
                    builder.OpenElement(38, "td");
                    builder.AddAttribute(39, "class", "tw-px-3 tw-py-2");
                    builder.OpenElement(40, "span");
                    builder.AddAttribute(41, "class", "tw-inline-flex tw-items-center tw-px-2 tw-py-0.5 tw-rounded-full tw-text-xs tw-font-medium " + pill.classes);
                    if (row.Status == TenantConversionStatus.Converting)
                    {
                        builder.AddMarkupContent(42, "<i class=\"fas fa-cog fa-spin tw-mr-1\"></i>");
                    }
                    builder.AddContent(43, pill.label);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.OpenElement(44, "td");
                    builder.AddAttribute(45, "class", "tw-px-3 tw-py-2 tw-text-bodytext");
                    builder.AddContent(46, row.ProgressLabel);
                    builder.CloseElement();
                    builder.OpenElement(47, "td");
                    builder.AddAttribute(48, "class", "tw-px-3 tw-py-2 tw-text-bodytext");
                    // Both parts can appear together. For example, 4 clean and 1 errored legacy
                    // datasets read "4 pending" followed by a red "1 failed". A dash appears only
                    // when both are zero.
                    if (row.LegacyDatasetsWithoutError > 0)
                    {
                        builder.AddContent(49, row.LegacyDatasetsWithoutError);
                        builder.AddContent(50, " pending");
                    }
                    if (row.LegacyDatasetsWithError > 0)
                    {
                        builder.OpenElement(51, "span");
                        builder.AddAttribute(52, "class", "tw-text-site-danger tw-ml-1");
                        builder.AddContent(53, row.LegacyDatasetsWithError);
                        builder.AddContent(54, " failed");
                        builder.CloseElement();
                    }
                    if (row.LegacyDatasetsWithoutError == 0 && row.LegacyDatasetsWithError == 0)
                    {
                        builder.AddContent(55, "—");
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Entries render in the order the service supplies them. The header mentions the total
        /// only when the service holds more events than the list it returns.
        /// </summary>
        private void RenderActivity(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-bg-white tw-rounded-lg tw-shadow-sm tw-border tw-border-gray-200 tw-overflow-hidden");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-px-6 tw-py-3 tw-border-b tw-border-gray-200 tw-flex tw-items-center tw-justify-between");
            builder.AddMarkupContent(4, "<h3 class=\"tw-text-sm tw-font-semibold tw-text-gray-700\">Activity (newest first)</h3>");
            // Adds "showing N most recent of M" only when entries are left out.
            if (TotalActivityCount > RecentActivity.Count)
            {
                builder.OpenElement(5, "span");
                builder.AddAttribute(6, "class", "tw-text-xs tw-text-gray-500");
                builder.AddContent(7, "showing ");
                builder.AddContent(8, RecentActivity.Count);
                builder.AddContent(9, " most recent of ");
                builder.AddContent(10, TotalActivityCount);
                builder.AddContent(11, " events");
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "tw-divide-y tw-divide-gray-100 tw-font-mono tw-text-xs tw-max-h-96 tw-overflow-y-auto");
            foreach (var entry in RecentActivity)
            {
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "tw-px-6 tw-py-2 tw-flex tw-items-start tw-space-x-3");
                builder.OpenElement(16, "span");
                builder.AddAttribute(17, "class", "tw-text-gray-500 tw-whitespace-nowrap");
                // Timestamps are converted from UTC to the local time zone of the process and
                // shown as 24-hour time.
                builder.AddContent(18, entry.TimestampUtc.ToLocalTime().ToString("HH:mm:ss"));
                builder.CloseElement();
                builder.OpenElement(19, "span");
                builder.AddAttribute(20, "class", ActivityGlyphClass(entry.Kind) + " tw-w-4 tw-flex-shrink-0 tw-text-center");
                builder.AddContent(21, ActivityGlyph(entry.Kind));
                builder.CloseElement();

                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "tw-flex-1 tw-min-w-0");
                builder.OpenElement(24, "div");
                builder.AddAttribute(25, "class", "tw-text-gray-900");
                builder.AddContent(26, entry.TenantName);
                builder.AddContent(27, " ");
                builder.AddMarkupContent(28, "<span class=\"tw-text-gray-400\">·</span> ");
                builder.AddContent(29, entry.ProjectName);
                builder.AddContent(30, " ");
                builder.AddMarkupContent(31, "<span class=\"tw-text-gray-400\">·</span> ");
                builder.OpenElement(32, "strong");
                builder.AddContent(33, entry.DatasetName);
                builder.CloseElement();
                // Marks entries flagged as adopted with a small suffix after the dataset name.
                if (entry.Adopted)
                {
                    builder.AddMarkupContent(34, "<span class=\"tw-ml-2 tw-text-xs tw-text-gray-500\">(adopted)</span>");
                }
                // The size appears only when the entry carries a byte count, formatted by
                // FormatBytes.
                if (entry.Bytes is long bytes)
                {
                    builder.OpenElement(35, "span");
                    builder.AddAttribute(36, "class", "tw-ml-2 tw-text-gray-500");
                    builder.AddContent(37, FormatBytes(bytes));
                    builder.CloseElement();
                }
                // The duration is shown only for successful entries, even if other kinds carry
                // one.
                if (entry.Duration is TimeSpan duration && entry.Kind == ActivityLogEntryKind.Success)
                {
                    builder.OpenElement(38, "span");
                    builder.AddAttribute(39, "class", "tw-ml-2 tw-text-gray-500");
                    builder.AddContent(40, "(");
                    builder.AddContent(41, FormatDuration(duration));
                    builder.AddContent(42, ")");
                    builder.CloseElement();
                }
                builder.CloseElement();

                // The source path is shown only on failure entries, under the names line.
                if (entry.Kind == ActivityLogEntryKind.Failure && entry.Path is string path)
                {
                    builder.OpenElement(43, "div");
                    builder.AddAttribute(44, "class", "tw-text-gray-500 tw-break-all");
                    builder.AddContent(45, path);
                    builder.CloseElement();
                }
                // Error text is shown for any entry that has it, whatever its kind.
                if (entry.Error is string error)
                {
                    builder.OpenElement(46, "div");
                    builder.AddAttribute(47, "class", "tw-text-red-600 tw-break-all");
                    builder.AddContent(48, error);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Reads only the passed status. The caller has already checked that there are no failure
        /// rows and at least one project.
        /// </summary>
        private static void RenderCompletedSuccessfully(RenderTreeBuilder builder, DatasetMigrationOverallStatus status)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-bg-white tw-rounded-lg tw-shadow-sm tw-border tw-border-green-200 tw-p-6 tw-space-y-2");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-flex tw-items-center tw-space-x-2 tw-text-green-800");
            builder.AddMarkupContent(4, "<i class=\"fas fa-check-circle tw-text-green-500\"></i>");
            builder.OpenElement(5, "span");
            builder.AddContent(6, "All ");
            builder.AddContent(7, status.DatasetsConverted);
            builder.AddContent(8, " datasets across ");
            builder.AddContent(9, status.ProjectsTotal);
            builder.AddContent(10, " project(s) converted successfully.");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "tw-flex tw-items-center tw-space-x-2 tw-text-green-800");
            builder.AddMarkupContent(13, "<i class=\"fas fa-check-circle tw-text-green-500\"></i>");
            builder.OpenElement(14, "span");
            builder.AddContent(15, "All ");
            builder.AddContent(16, status.TenantsTotal);
            builder.AddContent(17, " tenant(s) are now on the new format.");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Three stacked cards: run totals, per-bucket next steps with the retry and export
        /// buttons, and a collapsible list of failures per project.
        /// </summary>
        private void RenderCompletedWithFailures(RenderTreeBuilder builder)
        {
            // Summary card
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-bg-white tw-rounded-lg tw-shadow-sm tw-border tw-border-gray-200 tw-p-6 tw-space-y-3");
            builder.AddMarkupContent(2,
                "<div class=\"tw-flex tw-items-center tw-space-x-3\"><i class=\"fas fa-exclamation-triangle tw-text-orange-500 tw-text-xl\"></i>"
                + "<div class=\"tw-text-lg tw-font-semibold tw-text-gray-900\">Completed with failures</div></div>");
            var status = OverallStatus;
            // Totals are shown only when the live status knows of at least one dataset.
            if (status != null && status.DatasetsTotal > 0)
            {
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "tw-space-y-2 tw-text-sm tw-text-gray-700");
                builder.OpenElement(5, "div");
                builder.AddMarkupContent(6, "<span class=\"tw-font-medium\">Datasets</span>: ");
                builder.AddContent(7, status.DatasetsConverted);
                builder.AddContent(8, " of ");
                builder.AddContent(9, status.DatasetsTotal);
                builder.AddContent(10, " converted, ");
                builder.AddContent(11, status.DatasetsFailed);
                builder.AddContent(12, " skipped");
                builder.CloseElement();
                builder.OpenElement(13, "div");
                builder.AddMarkupContent(14, "<span class=\"tw-font-medium\">Projects</span>: ");
                builder.AddContent(15, status.ProjectsConverted);
                builder.AddContent(16, " of ");
                builder.AddContent(17, status.ProjectsTotal);
                builder.AddContent(18, " fully converted, ");
                // ProjectsPartial is the total minus converted minus failed, never below zero. For
                // example, 10 total, 6 converted and 1 failed gives 3 partial.
                builder.AddContent(19, ProjectsPartial);
                builder.AddContent(20, " partial");
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            // What to do next, per failure bucket
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "tw-bg-white tw-rounded-lg tw-shadow-sm tw-border tw-border-gray-200 tw-p-6 tw-space-y-3");
            builder.AddMarkupContent(23, "<h3 class=\"tw-text-base tw-font-semibold tw-text-gray-900\">What to do next</h3>");
            builder.OpenElement(24, "ul");
            builder.AddAttribute(25, "class", "tw-space-y-2 tw-text-sm tw-text-gray-700 tw-list-disc tw-pl-5");
            // One bullet per bucket, largest count first, each built from the count and the
            // bucket's sentence.
            foreach (var bucket in FailureBuckets)
            {
                builder.OpenElement(26, "li");
                builder.OpenElement(27, "strong");
                builder.AddContent(28, bucket.Count);
                builder.AddContent(29, " dataset(s)");
                builder.CloseElement();
                builder.AddContent(30, " ");
                builder.AddContent(31, bucket.Sentence);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "tw-flex tw-items-center tw-space-x-3 tw-pt-2");
            builder.OpenElement(34, "button");
            builder.AddAttribute(35, "class", "tw-bg-primary tw-text-white tw-py-2 tw-px-4 tw-rounded-lg tw-text-sm tw-font-medium hover:tw-bg-primary/85 disabled:tw-opacity-50");
            // Retry deletes step rows and then schedules a delayed reload. The button is disabled
            // while the delete runs.
            builder.AddAttribute(36, "onclick", OnClick(RetryFailedAsync));
            builder.AddAttribute(37, "disabled", IsRetrying);
            builder.AddMarkupContent(38, "<i class=\"fas fa-redo tw-mr-2\"></i>");
            builder.AddContent(39, IsRetrying ? "Clearing..." : "Retry failed datasets");
            builder.CloseElement();
            builder.OpenElement(40, "button");
            builder.AddAttribute(41, "class", "tw-bg-white tw-border tw-border-gray-300 tw-text-gray-700 tw-py-2 tw-px-4 tw-rounded-lg tw-text-sm tw-font-medium hover:tw-bg-gray-50");
            builder.AddAttribute(42, "onclick", OnClick(CopyFailuresCsvAsync));
            builder.AddMarkupContent(43, "<i class=\"fas fa-copy tw-mr-2\"></i>");
            builder.AddContent(44, CsvCopied ? "Copied!" : "Copy failures as CSV");
            builder.CloseElement();
            builder.OpenElement(45, "button");
            builder.AddAttribute(46, "class", "tw-bg-white tw-border tw-border-gray-300 tw-text-gray-700 tw-py-2 tw-px-4 tw-rounded-lg tw-text-sm tw-font-medium hover:tw-bg-gray-50");
            builder.AddAttribute(47, "onclick", OnClick(DownloadFailuresCsvAsync));
            builder.AddMarkupContent(48, "<i class=\"fas fa-download tw-mr-2\"></i>Download failures.csv");
            builder.CloseElement();
            // The outcome text from the last retry, shown beside the buttons.
            if (!string.IsNullOrEmpty(RetryMessage))
            {
                builder.OpenElement(49, "span");
                builder.AddAttribute(50, "class", "tw-text-sm tw-text-gray-600");
                builder.AddContent(51, RetryMessage);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            // Project rollup
            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "tw-bg-white tw-rounded-lg tw-shadow-sm tw-border tw-border-gray-200 tw-overflow-hidden");
            builder.OpenElement(54, "div");
            builder.AddAttribute(55, "class", "tw-px-6 tw-py-3 tw-border-b tw-border-gray-200 tw-flex tw-items-center tw-space-x-2");
            builder.AddMarkupContent(56, "<i class=\"fas fa-folder-minus tw-text-red-500\"></i>");
            builder.OpenElement(57, "h3");
            builder.AddAttribute(58, "class", "tw-text-base tw-font-semibold tw-text-gray-900");
            builder.AddContent(59, "Projects with failures (");
            builder.AddContent(60, ProjectRollups.Count);
            builder.AddContent(61, ")");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(62, "div");
            builder.AddAttribute(63, "class", "tw-divide-y tw-divide-gray-200");
            // Each project is a native details element, collapsed by default. Its summary shows
            // tenant, project and failure count.
            foreach (var rollup in ProjectRollups)
            {
                builder.OpenElement(64, "details");
                builder.OpenElement(65, "summary");
                builder.AddAttribute(66, "class", "tw-px-6 tw-py-3 tw-cursor-pointer hover:tw-bg-gray-50 tw-flex tw-items-center tw-justify-between");
                builder.OpenElement(67, "span");
                builder.AddAttribute(68, "class", "tw-text-sm tw-text-gray-900");
                builder.OpenElement(69, "strong");
                builder.AddContent(70, rollup.TenantName);
                builder.CloseElement();
                builder.AddMarkupContent(71, " <span class=\"tw-text-gray-400\">&rsaquo;</span> ");
                builder.AddContent(72, rollup.ProjectName);
                builder.CloseElement();
                builder.OpenElement(73, "span");
                builder.AddAttribute(74, "class", "tw-text-sm tw-text-red-700 tw-font-medium");
                builder.AddContent(75, rollup.Datasets.Count);
                builder.AddContent(76, " failed");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(77, "div");
                builder.AddAttribute(78, "class", "tw-px-6 tw-py-3 tw-bg-gray-50 tw-space-y-2 tw-text-xs");
                foreach (var dataset in rollup.Datasets)
                {
                    builder.OpenElement(79, "div");
                    builder.AddAttribute(80, "class", "tw-flex tw-items-start tw-space-x-3");
                    builder.AddMarkupContent(81, "<i class=\"fas fa-times-circle tw-text-red-500 tw-mt-0.5\"></i>");
                    builder.OpenElement(82, "div");
                    builder.AddAttribute(83, "class", "tw-flex-1 tw-min-w-0");
                    builder.OpenElement(84, "div");
                    builder.AddAttribute(85, "class", "tw-flex tw-items-baseline tw-justify-between");
                    builder.OpenElement(86, "div");
                    builder.AddAttribute(87, "class", "tw-text-gray-900 tw-font-medium");
                    builder.AddContent(88, dataset.DatasetName);
                    builder.CloseElement();
                    builder.OpenElement(89, "span");
                    builder.AddAttribute(90, "class", "tw-text-xs tw-text-gray-500 tw-ml-2");
                    // The label is recomputed from the error text on every render rather than
                    // stored on the row.
                    builder.AddContent(91, ClassifyFailure(dataset.ErrorMessage).Label);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.OpenElement(92, "div");
                    builder.AddAttribute(93, "class", "tw-text-red-600 tw-break-all tw-mt-0.5");
                    builder.AddContent(94, dataset.ErrorMessage);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Shows the worker's error text when there is any, followed by a fixed instruction to
        /// restart the service.
        /// </summary>
        private void RenderWorkerFailed(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-bg-red-50 tw-border-l-4 tw-border-red-500 tw-rounded-lg tw-p-4");
            builder.AddMarkupContent(2, "<h2 class=\"tw-text-base tw-font-semibold tw-text-red-800 tw-mb-1\">Migration worker failed</h2>");
            if (!string.IsNullOrEmpty(WorkerError))
            {
                builder.OpenElement(3, "p");
                builder.AddAttribute(4, "class", "tw-text-sm tw-text-red-700 tw-break-all");
                builder.AddContent(5, WorkerError);
                builder.CloseElement();
            }
            builder.AddMarkupContent(6, "<p class=\"tw-text-sm tw-text-red-700 tw-mt-1\">Restart the Studio web service to retry.</p>");
            builder.CloseElement();
        }

        /// <summary>
        /// A full-screen backdrop whose click cancels, with a dialog inside. The text counts
        /// skipped and converted datasets when failures are predicted, and otherwise only the
        /// datasets to convert. Continue calls ConfirmProceedAsync, which releases the worker and
        /// closes the dialog.
        /// </summary>
        private void RenderRunConfirmation(RenderTreeBuilder builder, DatasetMigrationPreScanReport report)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-fixed tw-inset-0 tw-bg-black tw-bg-opacity-50 tw-flex tw-items-center tw-justify-center tw-z-50");
            builder.AddAttribute(2, "onclick", OnClick(() => ShowRunConfirmation = false));

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "tw-bg-white tw-rounded-lg tw-shadow-xl tw-max-w-md tw-w-full tw-mx-4 tw-p-6 tw-space-y-4");
            // Stops clicks inside the dialog from reaching the backdrop, so only clicks outside it
            // close the modal.
            builder.AddEventStopPropagationAttribute(5, "onclick", true);
            builder.AddMarkupContent(6, "<h2 class=\"tw-text-lg tw-font-semibold tw-text-gray-900\">Confirm migration</h2>");

            builder.OpenElement(7, "p");
            builder.AddAttribute(8, "class", "tw-text-sm tw-text-gray-700");
            // With predicted failures the text names both counts. Otherwise it asks only about the
            // datasets that will convert.
            if (report.WillFail > 0)
            {
                builder.AddContent(9, report.WillFail);
                builder.AddContent(10, " dataset(s) will be skipped because their source files are missing. ");
                builder.AddContent(11, report.WillConvert);
                builder.AddContent(12, " dataset(s) will be converted. Continue?");
            }
            else
            {
                builder.AddContent(13, "Begin migration of ");
                builder.AddContent(14, report.WillConvert);
                builder.AddContent(15, " dataset(s)?");
            }
            builder.CloseElement();

            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "tw-flex tw-items-center tw-justify-end tw-space-x-3 tw-pt-2");
            builder.OpenElement(18, "button");
            builder.AddAttribute(19, "class", "tw-bg-white tw-border tw-border-gray-300 tw-text-gray-700 tw-py-2 tw-px-4 tw-rounded-lg tw-text-sm tw-font-medium hover:tw-bg-gray-50");
            builder.AddAttribute(20, "onclick", OnClick(() => ShowRunConfirmation = false));
            builder.AddContent(21, "Cancel");
            builder.CloseElement();
            builder.OpenElement(22, "button");
            builder.AddAttribute(23, "class", "tw-bg-primary tw-text-white tw-py-2 tw-px-4 tw-rounded-lg tw-text-sm tw-font-medium hover:tw-bg-primary/85");
            builder.AddAttribute(24, "onclick", OnClick(ConfirmProceedAsync));
            builder.AddMarkupContent(25, "<i class=\"fas fa-play tw-mr-2\"></i>Continue");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// One recorded failure as projected by LoadDbFailuresAsync. String members default to
        /// empty so instances built elsewhere also avoid nulls.
        /// </summary>
        protected sealed record DbFailureRow
        {
            public Guid TenantId { get; init; }
            public string TenantName { get; init; } = string.Empty;
            public Guid ProjectId { get; init; }
            public string ProjectName { get; init; } = string.Empty;
            public Guid DatasetId { get; init; }
            public string DatasetName { get; init; } = string.Empty;
            public string ErrorMessage { get; init; } = string.Empty;
            public DateTime? AttemptedAtUtc { get; init; }
        }

        /// <summary>
        /// One row of the "What to do next" list. Key is the classification key, and Sentence is
        /// its BucketSentence text.
        /// </summary>
        protected sealed record FailureBucket
        {
            public required string Key { get; init; }
            public required int Count { get; init; }
            public required string Sentence { get; init; }
        }

        /// <summary>
        /// All failure rows for one tenant and project name pair, kept in the order they were
        /// loaded.
        /// </summary>
        protected sealed record ProjectRollup
        {
            public required string TenantName { get; init; }
            public required string ProjectName { get; init; }
            public required IReadOnlyList<DbFailureRow> Datasets { get; init; }
        }

        /// <summary>
        /// Key drives grouping and the bucket sentence, while Label is the short text shown in the
        /// CSV and the rollup.
        /// </summary>
        protected sealed record FailureClassification(string Key, string Label);

        /// <summary>
        /// Names of the tenant, project and dataset for the "Now:" callout, taken from the first
        /// tenant that reports a dataset in flight.
        /// </summary>
        protected sealed record CurrentItemView
        {
            public required string TenantName { get; init; }
            public required string ProjectName { get; init; }
            public required string DatasetName { get; init; }
        }

        /// <summary>
        /// Display order does not follow declaration order. Sorting uses StatusSortKey, not these
        /// enum values.
        /// </summary>
        protected enum TenantConversionStatus
        {
            Pending,
            Converting,
            Converted,
            Failed,
            NothingToConvert
        }

        /// <summary>
        /// One tenant's counts and derived status. Rows are built in LoadTenantSnapshotsAsync and
        /// rendered in the tenants panel.
        /// </summary>
        protected sealed record TenantSnapshotRow
        {
            public required Guid TenantId { get; init; }
            public required string Name { get; init; }
            public required int TotalProjects { get; init; }
            public required int ConvertedProjects { get; init; }
            public required int LegacyDatasetsWithoutError { get; init; }
            public required int LegacyDatasetsWithError { get; init; }
            public required TenantConversionStatus Status { get; init; }

            /// <summary>
            /// For example, 3 converted of 5 projects gives "3/5 projects", and a tenant with no
            /// projects gives "no projects".
            /// </summary>
            public string ProgressLabel =>
                TotalProjects == 0
                    ? "no projects"
                    : $"{ConvertedProjects}/{TotalProjects} projects";
        }
    }
}
