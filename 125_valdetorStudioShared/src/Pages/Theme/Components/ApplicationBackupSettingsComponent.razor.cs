/*
 * Backs a settings page for a scheduled daily backup. Settings are loaded from the server settings
 * helper when the component starts, and the user edits the enable flag, time of day, output
 * directory and retention count in place. A save happens only after a confirmation dialog makes a
 * round trip over the session bus. After the first render, the output directory is scanned for
 * backup archives and for a scheduler error file, and the ten newest runs are shown with a status
 * taken from each run's log. "Run now" starts the backup executable as a detached process found
 * through a Windows service registry entry, then rescans. The SavingSettings, RunningNow and
 * HasError flags drive the button states and the error banner.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.IO;
using System.Diagnostics;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.ComponentBus;
using valdetor.Studio.Helpers;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Types;
using valdetor.Shared;
using valdetor.Shared.Events;
using valdetor.Super.Components.Button;
using Microsoft.Win32;

namespace valdetor.Studio.Shared.Pages.Theme.Components
{
    /// <summary>
    /// Renders its markup by hand in BuildRenderTree. It implements IDisposable so the bus handler
    /// added in OnInitialized is removed when the component goes away.
    /// </summary>
    public class ApplicationBackupSettingsComponent : ComponentBase, IDisposable
    {
        /// <summary>
        /// Holds the id returned by Subscribe. It stays null when no session bus is injected, and
        /// Dispose checks HasValue before unsubscribing.
        /// </summary>
        private Guid? _confirmSaveSubscription;
        /// <summary>
        /// Set by HandleSaveClicked and consumed by HandleApplyChangesAsync. A confirmation event
        /// that arrives while this is false is ignored, so dialogs opened by other components in
        /// the same session cannot trigger a save here.
        /// </summary>
        private bool _awaitingConfirmation;

        /// <summary>
        /// Last launch failure reported by the scheduler, if any. Shown as a warning banner
        /// above the settings.
        /// </summary>
        protected SchedulerErrorInfo SchedulerError { get; private set; }

        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        [Inject]
        public required valdetor.ComponentBus.ISessionBus SessionBus { get; set; }

        [Inject]
        public required ILogger<ApplicationBackupSettingsComponent> Log { get; set; }

        /// <summary>
        /// Read once in OnInitialized and written only on a confirmed save.
        /// </summary>
        [Inject]
        public required ServerSettingsHelper ServerSettingsHelper { get; set; }

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        /// <summary>
        /// Bound to the native HTML time picker. Parses and writes HH:mm strings to Settings.TimeOfDay.
        /// Writes "04:00" when the picker is cleared; reads as empty if the stored value is malformed.
        /// </summary>
        protected TimeOnly? TimeOfDayValue
        {
            // Parses with the exact "HH:mm" pattern. "07:30" reads as 07:30, while "7:30" or
            // "07:30:00" read as null, which renders an empty time input.
            get
            {
                if (TimeOnly.TryParseExact(Settings.TimeOfDay, "HH:mm", out var parsed))
                    return parsed;
                return null;
            }
            // The binder supplies a TimeOnly that may carry seconds, and formatting as "HH:mm"
            // drops them: 07:30:15 is stored as "07:30".
            set => Settings.TimeOfDay = value?.ToString("HH:mm") ?? "04:00";
        }

        protected bool IsLoading { get; private set; }

        protected bool SavingSettings { get; private set; }

        protected bool RunningNow { get; private set; }

        protected bool HasError { get; private set; }

        protected string ErrorMessage { get; private set; }

        /// <summary>
        /// Replaced in OnInitialized by the helper's object. The form mutates that object directly,
        /// so unsaved edits live only here until a confirmed save passes it back to the helper.
        /// </summary>
        protected BackupServerSettings Settings { get; private set; } = new BackupServerSettings();

        /// <summary>
        /// Holds at most ten rows, newest first. It is rebuilt after the first render, after a
        /// successful save and after a run-now launch.
        /// </summary>
        protected List<BackupRunInfo> RecentRuns { get; private set; } = new List<BackupRunInfo>();

        protected override void OnInitialized()
        {
            // The bus delivers every confirmation in the session; only the one following this
            // page's own dialog triggers a save. The subscription id is kept so Dispose can
            // remove the handler.
            _confirmSaveSubscription = SessionBus?.Subscribe<ConfirmationDialogOnConfirmedEvent>(async _ => await HandleApplyChangesAsync());
            // Loaded synchronously so the first render already shows the stored values. The slower
            // directory scan is left to OnAfterRenderAsync.
            Settings = ServerSettingsHelper.GetBackupSettings();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // The scan runs only once. The StateHasChanged call below causes another render, but
            // that render has firstRender false, so there is no rescan loop.
            if (firstRender)
            {
                try
                {
                    RecentRuns = LoadRecentRuns(Settings.OutputDirectory);
                    SchedulerError = LoadSchedulerError(Settings.OutputDirectory);
                }
                catch (Exception ex)
                {
                    // If LoadRecentRuns throws, SchedulerError is never loaded on this pass.
                    // RecentRuns keeps its empty list, so the "No backups found" text shows
                    // beneath the red banner.
                    Log.LogError(ex, "Failed to load recent backup runs in {Component}", nameof(ApplicationBackupSettingsComponent));
                    HasError = true;
                    ErrorMessage = "Failed to read backup output directory. Settings can still be edited.";
                }
                // State changed after rendering is not displayed until the component re-renders,
                // so a render is requested explicitly.
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Does not save anything itself; it only opens the shared confirmation dialog. The save
        /// runs when the dialog's confirmed event comes back through the bus subscription.
        /// </summary>
        protected void HandleSaveClicked()
        {
            _awaitingConfirmation = true;
            SessionBus?.Publish(new ConfirmationDialogOnShowEvent
            {
                Title = L["AppManager.Backup"],
                Body = L["Common.ConfirmApplyChanges"]
            });
        }

        /// <summary>
        /// Runs on every ConfirmationDialogOnConfirmedEvent in the session. The
        /// _awaitingConfirmation flag decides whether this instance acts on it.
        /// </summary>
        private async Task HandleApplyChangesAsync()
        {
            if (!_awaitingConfirmation)
            {
                return;
            }
            // The flag is cleared before the first await. A second confirmation that arrives while
            // the save is in progress therefore returns early instead of saving twice.
            _awaitingConfirmation = false;
            try
            {
                SavingSettings = true;
                HasError = false;
                // Renders the disabled buttons and the "saving" label before the synchronous save
                // call blocks.
                await InvokeAsync(StateHasChanged);

                // Any exception from saving or from the rescan below skips the success event. The
                // exception message is shown in the red banner instead.
                ServerSettingsHelper.SaveBackupSettings(Settings);

                // Refresh recent runs in case the user changed the output directory.
                RecentRuns = LoadRecentRuns(Settings.OutputDirectory);

                // Published only when both the save and the rescan completed without throwing.
                SessionBus?.Publish(new ConfirmationDialogOnSucceedEvent { Message = "Backup settings saved." });
            }
            catch (Exception ex)
            {
                Log.LogError(ex, "Failed to save BackupServerSettings in {Component}", nameof(ApplicationBackupSettingsComponent));
                HasError = true;
                ErrorMessage = "Failed to save settings: " + ex.Message;
            }
            finally
            {
                // Runs on both the success path and the failure path, so the buttons are always
                // re-enabled.
                SavingSettings = false;
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Kicks off the backup tool as a detached process. We don't wait for it to finish
        /// (a full vault snapshot can take several minutes).
        /// </summary>
        protected async Task HandleRunNowAsync()
        {
            try
            {
                // Clearing HasError here hides an earlier banner while the new attempt runs.
                RunningNow = true;
                HasError = false;
                await InvokeAsync(StateHasChanged);

                // Throws FileNotFoundException when the executable is missing, or an IO exception
                // when the output directory cannot be created. Either way the error goes to the
                // catch below.
                LaunchBackupExe();

                // Give the OS a moment to spin the process, then refresh the list.
                await Task.Delay(TimeSpan.FromSeconds(2));
                // The list shows only files that exist two seconds after launch. Output that
                // appears later is picked up on the next save or the next time the page is opened.
                RecentRuns = LoadRecentRuns(Settings.OutputDirectory);
            }
            catch (Exception ex)
            {
                Log.LogError(ex, "Failed to trigger backup run in {Component}", nameof(ApplicationBackupSettingsComponent));
                HasError = true;
                ErrorMessage = "Failed to trigger backup: " + ex.Message;
            }
            finally
            {
                // Reset on both success and failure so the button label returns to "Run a backup
                // now".
                RunningNow = false;
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Locates valdetorBackup.exe under the running service install directory and launches
        /// it for a one-shot daily run.
        /// </summary>
        private void LaunchBackupExe()
        {
            // Resolves to a registry-derived path or to the fixed default. Existence is checked
            // only here, not inside the resolver.
            var backupExe = ResolveBackupExePath();
            if (!File.Exists(backupExe))
                throw new FileNotFoundException(
                    $"valdetorBackup.exe not found at {backupExe}. The backup tool ships under the solvoVex install directory; reinstall or upgrade the service.",
                    backupExe);

            // Falls back to "Enterprise" when no vault name is set, and to C:\valdetorBackup when
            // the output directory is blank, matching the hint shown under the directory input.
            var vault = CyraNexStaticInfo.VaultName ?? "Enterprise";
            // A whitespace-only directory also falls back. This default is used only for the
            // process arguments; Settings itself is not changed.
            var output = string.IsNullOrWhiteSpace(Settings.OutputDirectory) ? @"C:\valdetorBackup" : Settings.OutputDirectory;
            // Creates any missing parent directories and does nothing if the directory already
            // exists. A permission or path failure throws to HandleRunNowAsync.
            Directory.CreateDirectory(output);

            // Each ArgumentList entry is passed as a separate argument, so paths with spaces need
            // no manual quoting. KeepCount is formatted with the invariant culture so its digits
            // do not depend on locale.
            var psi = new ProcessStartInfo
            {
                FileName = backupExe,
                ArgumentList = { "daily", "--vault", vault, "--output", output, "--keep", Settings.KeepCount.ToString(CultureInfo.InvariantCulture) },
                UseShellExecute = false,
                CreateNoWindow = true
            };
            // The returned Process is neither kept nor waited on, so the backup keeps running
            // after this method returns.
            Process.Start(psi);
        }

        /// <summary>
        /// Never throws. Any registry failure, missing key or empty value leads to the fixed path
        /// at the end.
        /// </summary>
        private static string ResolveBackupExePath()
        {
            try
            {
                // ImagePath may be quoted and may carry arguments after the executable; a quoted
                // path is taken without its quotes and arguments before the directory is taken.
                using var key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\solvoVex");
                // The pattern match rejects both a missing key (null) and a value that is not a
                // string.
                if (key?.GetValue("ImagePath") is string imagePath && !string.IsNullOrWhiteSpace(imagePath))
                {
                    // Example: "\"C:\\Apps\\Svc\\svc.exe\" -run" splits on quotes into "",
                    // "C:\\Apps\\Svc\\svc.exe" and " -run". Element 1 is the path, and its
                    // directory is "C:\\Apps\\Svc". An unquoted value is passed whole.
                    var dir = Path.GetDirectoryName(imagePath.StartsWith("\"") ? imagePath.Split('"')[1] : imagePath);
                    // The executable is expected in a subfolder next to the service binary.
                    if (!string.IsNullOrWhiteSpace(dir))
                        return Path.Combine(dir, "valdetorBackup", "valdetorBackup.exe");
                }
            }
            catch
            {
                // ignore — fall through to the conventional default
            }
            // Used when the registry gives no usable directory. The caller's File.Exists check
            // then reports this path if it is missing.
            return @"C:\Program Files\solvoVex\valdetorBackup\valdetorBackup.exe";
        }

        /// <summary>
        /// Scan the backup output directory and produce one row per .zip and .zip.partial.
        /// The status for a regular zip is whether its sibling .log exists / reports success
        /// when parsed; a .zip.partial is flagged as CRASHED.
        /// </summary>
        private static List<BackupRunInfo> LoadRecentRuns(string outputDirectory)
        {
            var rows = new List<BackupRunInfo>();
            // Returns an empty list rather than throwing for a blank or missing directory. Blank
            // also covers a null OutputDirectory.
            if (string.IsNullOrWhiteSpace(outputDirectory) || !Directory.Exists(outputDirectory))
                return rows;

            // The pattern "valdetorBackup_*.zip" does not pick up ".zip.partial" files here, so
            // each file lands in exactly one of the two loops.
            foreach (var path in Directory.EnumerateFiles(outputDirectory, "valdetorBackup_*.zip"))
                rows.Add(BuildRunInfo(path, isPartial: false));

            // Any archive that matches this pattern is always labelled CRASHED by BuildRunInfo.
            foreach (var path in Directory.EnumerateFiles(outputDirectory, "valdetorBackup_*.zip.partial"))
                rows.Add(BuildRunInfo(path, isPartial: true));

            // Timestamp is the file's last write time, so the ten newest files are kept across
            // both loops combined. OrderByDescending is stable, so equal timestamps keep
            // enumeration order.
            return rows.OrderByDescending(r => r.Timestamp).Take(10).ToList();
        }

        /// <summary>
        /// Produces one table row. Status comes from the log for a finished archive and is fixed
        /// for a partial one.
        /// </summary>
        private static BackupRunInfo BuildRunInfo(string path, bool isPartial)
        {
            // Size and timestamp come from this FileInfo, taken from the archive itself and not
            // from the log.
            var info = new FileInfo(path);
            // For a partial file the ".partial" suffix is stripped before swapping the extension,
            // so "valdetorBackup_x.zip.partial" and "valdetorBackup_x.zip" both map to
            // "valdetorBackup_x.log"; without the strip the result would be
            // "valdetorBackup_x.zip.log".
            var logPath = Path.ChangeExtension(isPartial && path.EndsWith(".zip.partial", StringComparison.OrdinalIgnoreCase)
                ? path[..^".partial".Length]
                : path, ".log");
            // HasLog is recorded separately from Status. A partial archive can have a log and
            // still show CRASHED.
            var logExists = File.Exists(logPath);
            // Possible values are OK, FAILED, CRASHED, RUNNING and UNKNOWN, and the table colours
            // each group of these.
            var status = isPartial ? "CRASHED" : ParseStatusFromLog(logPath);
            return new BackupRunInfo
            {
                FileName = info.Name,
                Timestamp = info.LastWriteTime,
                SizeBytes = info.Length,
                Status = status,
                HasLog = logExists,
            };
        }

        /// <summary>
        /// Scan the tail of the log for the success / failure marker lines emitted by
        /// valdetorBackup.exe. We only read the last ~4 KB because the log is small but
        /// scanning the whole thing repeatedly is unnecessary.
        /// </summary>
        private static string ParseStatusFromLog(string logPath)
        {
            // A missing log gives UNKNOWN, which renders grey.
            if (!File.Exists(logPath))
                return "UNKNOWN";
            try
            {
                // FileShare.ReadWrite allows the log to be opened while the backup process still
                // has it open for writing.
                using var fs = new FileStream(logPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                // A 10000-byte log starts reading at 5904 and reads its last 4096 bytes. A
                // 3000-byte log starts at 0 and is read whole.
                long start = Math.Max(0, fs.Length - 4096);
                fs.Seek(start, SeekOrigin.Begin);
                using var reader = new StreamReader(fs);
                var tail = reader.ReadToEnd();
                // Success markers are checked first, so a tail with both a completion line and
                // "ERROR:" reports OK.
                if (tail.Contains("Daily complete", StringComparison.Ordinal) ||
                    tail.Contains("Backup complete", StringComparison.Ordinal))
                    return "OK";
                // Matched case-sensitively with ordinal comparison, so "error:" in lower case does
                // not count.
                if (tail.Contains("ERROR:", StringComparison.Ordinal))
                    return "FAILED";
                // A log without "End of log" that hasn't been touched for 30 minutes is a dead run.
                if (!tail.Contains("=== End of log", StringComparison.Ordinal) &&
                    DateTime.Now - File.GetLastWriteTime(logPath) > TimeSpan.FromMinutes(30))
                    return "CRASHED";
                // Reached when no marker matched and either "=== End of log" is present or the log
                // was written within the last 30 minutes.
                return "RUNNING";
            }
            catch
            {
                // Any IO error while opening or reading gives UNKNOWN instead of failing the whole
                // scan.
                return "UNKNOWN";
            }
        }

        /// <summary>
        /// Read the scheduler's last-error sidecar, if present. The file is dropped in the
        /// backup output directory by solvoVex when it can't launch valdetorBackup.exe
        /// (Directory.CreateDirectory failed, UNC permission denied, disk full, etc.). It is
        /// removed the next successful backup launch, so the banner auto-clears.
        /// </summary>
        private static SchedulerErrorInfo LoadSchedulerError(string outputDirectory)
        {
            // Returns null, and so no banner, for a blank or missing directory, a missing file, an
            // unreadable file or malformed JSON.
            if (string.IsNullOrWhiteSpace(outputDirectory) || !Directory.Exists(outputDirectory))
                return null;
            var path = Path.Combine(outputDirectory, ".scheduler-last-error.json");
            if (!File.Exists(path))
                return null;
            try
            {
                var json = File.ReadAllText(path);
                // A file containing the JSON literal null also deserializes to null, so the banner
                // stays hidden.
                return JsonSerializer.Deserialize<SchedulerErrorInfo>(json);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Uses binary steps of 1024. For example, 1536 gives "1.50 KB" and 5368709120 gives "5.00
        /// GB". The F2 format follows the current culture, so the decimal separator may be a comma.
        /// </summary>
        private static string FormatBytes(long bytes)
        {
            if (bytes >= 1024L * 1024 * 1024) return $"{bytes / (1024.0 * 1024 * 1024):F2} GB";
            if (bytes >= 1024L * 1024) return $"{bytes / (1024.0 * 1024):F2} MB";
            if (bytes >= 1024L) return $"{bytes / 1024.0:F2} KB";
            return $"{bytes} B";
        }

        /// <summary>
        /// Sequence numbers are fixed per source position so the renderer can match frames between
        /// renders. Inside the runs loop, each row reuses the same numbers.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-h-full tw-overflow-y-auto tw-pr-2");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-py-4 tw-flex tw-flex-shrink-0");
            builder.OpenElement(4, "h2");
            builder.AddAttribute(5, "class", "tw-font-Poppins tw-font-semibold tw-text-2xl tw-text-headertext");
            builder.AddContent(6, L["AppManager.Backup"].Value);
            builder.CloseElement();
            builder.CloseElement();

            // ErrorMessage is shown only while HasError is set. Each operation clears HasError
            // when it starts.
            if (HasError)
            {
                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", "tw-bg-red-50 tw-border tw-border-red-200 tw-rounded-lg tw-p-4 tw-mb-4");
                builder.OpenElement(9, "p");
                builder.AddAttribute(10, "class", "tw-text-sm tw-text-red-700");
                builder.AddContent(11, ErrorMessage);
                builder.CloseElement();
                builder.CloseElement();
            }

            // The amber banner is independent of HasError, so both banners can be shown at once.
            if (SchedulerError != null)
            {
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "tw-bg-amber-50 tw-border tw-border-amber-200 tw-rounded-lg tw-p-4 tw-mb-4");
                builder.AddMarkupContent(14, "<p class=\"tw-text-sm tw-font-semibold tw-text-amber-800\">Scheduler could not launch the last backup attempt.</p>");
                builder.OpenElement(15, "p");
                builder.AddAttribute(16, "class", "tw-text-sm tw-text-amber-700 tw-mt-1");
                builder.OpenElement(17, "span");
                builder.AddAttribute(18, "class", "tw-font-mono");
                // Uses a fixed date pattern so the value lines up with the timestamps in the runs
                // table.
                builder.AddContent(19, SchedulerError.Timestamp.ToString("yyyy-MM-dd HH:mm:ss"));
                builder.CloseElement();
                builder.AddMarkupContent(20, "&nbsp;&mdash;&nbsp;");
                // AddContent HTML-encodes its text, whereas AddMarkupContent inserts raw markup.
                // The message read from the error file goes through the encoding path.
                builder.AddContent(21, SchedulerError.Message);
                builder.CloseElement();
                builder.AddMarkupContent(22, "<p class=\"tw-text-xs tw-text-amber-700 tw-mt-2\">This banner clears automatically the next time a backup launches successfully.</p>");
                builder.CloseElement();
            }

            builder.AddMarkupContent(23,
                "<div class=\"tw-w-full tw-rounded-lg tw-border tw-border-gray-200 tw-p-6 tw-mb-6\" style=\"background-color: #E6E8F7;\">" +
                "<p class=\"tw-text-sm tw-text-gray-700 tw-leading-relaxed tw-mb-2\">" +
                "Automatic daily backup of the cyraNex database and the entire storage directory. " +
                "A timestamped zip is produced once a day at the time below, and older backups are " +
                "pruned so only the newest N are kept.</p>" +
                "<p class=\"tw-text-sm tw-text-gray-700 tw-leading-relaxed\">" +
                "The backup tool is shipped under the service install directory and is invoked by the " +
                "built-in scheduler. You can change the time, output directory, or retention count below, " +
                "or disable the feature entirely.</p></div>");

            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "tw-flex tw-flex-col tw-space-y-6 tw-pb-6");

            // Daily backup settings card
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "tw-bg-white tw-rounded-lg tw-border tw-border-gray-200 tw-p-6");
            builder.AddMarkupContent(28, "<h3 class=\"tw-text-lg tw-font-semibold tw-text-headertext tw-mb-4\">Daily backup</h3>");

            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "tw-space-y-4");

            builder.OpenComponent<ValdetorSimpleInputCheckbox>(31);
            builder.AddComponentParameter(32, "LabelText", "Enable automatic daily backup");
            builder.AddComponentParameter(33, "Value", Settings.Enabled);
            // Changes only the in-memory Settings. Nothing reaches the server until the confirmed
            // save.
            builder.AddComponentParameter(34, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => { Settings.Enabled = value; }));
            builder.CloseComponent();

            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "tw-flex tw-flex-col tw-space-y-1");
            builder.AddMarkupContent(37, "<label class=\"tw-text-sm tw-text-bodytext\">Run every day at (server local time, HH:mm)</label>");
            builder.OpenElement(38, "input");
            builder.AddAttribute(39, "type", "time");
            builder.AddAttribute(40, "class", "tw-border tw-border-gray-300 tw-rounded tw-px-2 tw-py-1 tw-w-32");
            // When the value is false, Blazor omits the boolean attribute entirely, which leaves
            // the input enabled.
            builder.AddAttribute(41, "disabled", !Settings.Enabled);
            // The time input receives "HH:mm:ss". A null TimeOfDayValue formats as an empty
            // string, which clears the picker.
            builder.AddAttribute(42, "value", BindConverter.FormatValue(TimeOfDayValue, "HH:mm:ss", CultureInfo.InvariantCulture));
            // The binder parses the posted string into TimeOnly?. An empty string becomes null,
            // which the setter stores as "04:00".
            builder.AddAttribute(43, "onchange", EventCallback.Factory.CreateBinder(this, (TimeOnly? value) => { TimeOfDayValue = value; }, TimeOfDayValue, "HH:mm:ss", CultureInfo.InvariantCulture));
            // Tells the renderer that the browser changes this attribute itself, so its value is
            // tracked for later diffs.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenComponent<ValdetorSimpleInputText>(44);
            builder.AddComponentParameter(45, "LabelText", "Output directory");
            builder.AddComponentParameter(46, "Value", Settings.OutputDirectory);
            builder.AddComponentParameter(47, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { Settings.OutputDirectory = value; }));
            builder.CloseComponent();

            builder.AddMarkupContent(48,
                "<p class=\"tw-text-xs tw-text-gray-500 tw-ml-2 tw--mt-2\">" +
                "Defaults to <code>C:\\valdetorBackup</code>. Set this to a different drive or a UNC " +
                "share (e.g. <code>\\\\nas01\\backups\\valdetor</code>) so backups survive a disk failure. " +
                "The solvoVex account must be able to write to this path.</p>");

            builder.OpenElement(49, "div");
            builder.AddAttribute(50, "class", "tw-flex tw-flex-col tw-space-y-1");
            builder.AddMarkupContent(51, "<label class=\"tw-text-sm tw-text-bodytext\">Keep newest N daily backups (older ones are auto-deleted)</label>");
            builder.OpenElement(52, "input");
            builder.AddAttribute(53, "type", "number");
            builder.AddAttribute(54, "min", "1");
            builder.AddAttribute(55, "max", "365");
            builder.AddAttribute(56, "class", "tw-border tw-border-gray-300 tw-rounded tw-px-2 tw-py-1 tw-w-32");
            builder.AddAttribute(57, "disabled", !Settings.Enabled);
            builder.AddAttribute(58, "value", BindConverter.FormatValue(Settings.KeepCount, CultureInfo.InvariantCulture));
            // min and max constrain only the browser control. The binder writes any integer that
            // parses directly into KeepCount, which is later passed as the --keep argument.
            builder.AddAttribute(59, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => { Settings.KeepCount = value; }, Settings.KeepCount, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            // Recent runs card
            builder.OpenElement(60, "div");
            builder.AddAttribute(61, "class", "tw-bg-white tw-rounded-lg tw-border tw-border-gray-200 tw-p-6");
            builder.AddMarkupContent(62, "<h3 class=\"tw-text-lg tw-font-semibold tw-text-headertext tw-mb-4\">Recent runs</h3>");
            if (IsLoading)
            {
                builder.AddMarkupContent(63, "<p class=\"tw-text-sm tw-text-gray-500\">Loading...</p>");
            }
            else if (RecentRuns.Count == 0)
            {
                builder.OpenElement(64, "p");
                builder.AddAttribute(65, "class", "tw-text-sm tw-text-gray-500");
                builder.AddMarkupContent(66, "No backups found in ");
                builder.OpenElement(67, "code");
                // The directory is added as encoded text inside the code element.
                builder.AddContent(68, Settings.OutputDirectory);
                builder.CloseElement();
                builder.AddMarkupContent(69, " yet. The first backup will appear here after the next scheduled run, or after you click \"Run a backup now\" below.");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(70, "table");
                builder.AddAttribute(71, "class", "tw-w-full tw-text-sm");
                builder.AddMarkupContent(72,
                    "<thead><tr class=\"tw-text-left tw-text-bodytext tw-border-b tw-border-gray-200\">" +
                    "<th class=\"tw-py-2 tw-pr-4\">When</th>" +
                    "<th class=\"tw-py-2 tw-pr-4\">Status</th>" +
                    "<th class=\"tw-py-2 tw-pr-4\">Size</th>" +
                    "<th class=\"tw-py-2 tw-pr-4\">File</th></tr></thead>");
                builder.OpenElement(73, "tbody");
                foreach (var run in RecentRuns)
                {
                    builder.OpenElement(74, "tr");
                    builder.AddAttribute(75, "class", "tw-border-b tw-border-gray-100");

                    builder.OpenElement(76, "td");
                    builder.AddAttribute(77, "class", "tw-py-2 tw-pr-4 tw-font-mono");
                    builder.AddContent(78, run.Timestamp.ToString("yyyy-MM-dd HH:mm:ss"));
                    builder.CloseElement();

                    builder.OpenElement(79, "td");
                    builder.AddAttribute(80, "class", "tw-py-2 tw-pr-4");
                    // OK is green, FAILED and CRASHED are red, and RUNNING and UNKNOWN fall to
                    // grey.
                    if (run.Status == "OK")
                    {
                        builder.OpenElement(81, "span");
                        builder.AddAttribute(82, "class", "tw-text-green-700");
                        builder.AddContent(83, run.Status);
                        builder.CloseElement();
                    }
                    else if (run.Status == "FAILED" || run.Status == "CRASHED")
                    {
                        builder.OpenElement(84, "span");
                        builder.AddAttribute(85, "class", "tw-text-red-700");
                        builder.AddContent(86, run.Status);
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(87, "span");
                        builder.AddAttribute(88, "class", "tw-text-gray-500");
                        builder.AddContent(89, run.Status);
                        builder.CloseElement();
                    }
                    builder.CloseElement();

                    builder.OpenElement(90, "td");
                    builder.AddAttribute(91, "class", "tw-py-2 tw-pr-4");
                    // Uses FormatBytes, so sizes appear as B, KB, MB or GB with two decimals.
                    builder.AddContent(92, FormatBytes(run.SizeBytes));
                    builder.CloseElement();

                    builder.OpenElement(93, "td");
                    builder.AddAttribute(94, "class", "tw-py-2 tw-pr-4 tw-truncate tw-max-w-xs");
                    // The cell truncates long names, so the full name is also given as a hover
                    // tooltip.
                    builder.AddAttribute(95, "title", run.FileName);
                    builder.AddContent(96, run.FileName);
                    builder.CloseElement();

                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            // Action buttons
            builder.OpenElement(97, "div");
            builder.AddAttribute(98, "class", "tw-flex tw-justify-between tw-space-x-4 tw-mt-6");

            builder.OpenComponent<SuperButton>(99);
            // Both buttons are disabled while either operation runs, so a save and a launch cannot
            // overlap from this page.
            builder.AddComponentParameter(100, "Disabled", RunningNow || SavingSettings);
            // The handler returns a Task, so the event callback awaits it and re-renders after it
            // completes.
            builder.AddComponentParameter(101, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleRunNowAsync));
            builder.AddAttribute(102, "ChildContent", (RenderFragment)(content =>
            {
                if (RunningNow)
                    content.AddMarkupContent(103, "<span>Starting backup...</span>");
                else
                    content.AddMarkupContent(104, "<span>Run a backup now</span>");
            }));
            builder.CloseComponent();

            builder.OpenComponent<SuperButton>(105);
            builder.AddComponentParameter(106, "Disabled", SavingSettings || RunningNow);
            // Opens the confirmation dialog only. The SavingSettings label switch happens later,
            // in HandleApplyChangesAsync.
            builder.AddComponentParameter(107, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleSaveClicked));
            builder.AddAttribute(108, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(109, "span");
                content.AddContent(110, SavingSettings ? L["Common.Saving"].Value : L["Common.SaveChanges"].Value);
                content.CloseElement();
            }));
            builder.CloseComponent();

            builder.CloseElement();
        }

        public void Dispose()
        {
            // Skipped when no subscription was made. Without this call, the bus could keep
            // invoking the handler on a disposed component.
            if (_confirmSaveSubscription.HasValue)
                SessionBus?.Unsubscribe(_confirmSaveSubscription.Value);
        }
    }
}
