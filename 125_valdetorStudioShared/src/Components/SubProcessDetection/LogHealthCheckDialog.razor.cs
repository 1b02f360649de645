/*
 * Scans one tenant, project and dataset for sub-process signals after the first render, showing a
 * progress component until the scan finishes. The report is then projected into Findings, a
 * summary line and a runtime label, and StateHasChanged swaps the spinner for a dialog listing
 * findings with severity styling. Dismissing a finding only edits the in-memory list. Preview
 * Split and Close are forwarded to parent callbacks, and any exceptions they throw are logged and
 * shown through the message service instead of escaping the component.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Shared.Services;
using valdetor.Studio.Shared.Services.SubProcessDetection;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Status;
using valdetor.SuperLogging;

namespace valdetor.Studio.Shared.Components.SubProcessDetection
{
    /// <summary>
    /// Log health check dialog. Runs the sub-process signal scan against a (tenant, project, dataset)
    /// triple, then renders one row per finding with Preview Split, Dismiss, and Close. The dialog never
    /// filters the log itself; the Preview Split request is handed to the parent through OnPreviewSplit.
    /// </summary>
    public class LogHealthCheckDialog : ComponentBase
    {
        /// <summary>
        /// Reached through HandleOnClose from both the dialog's close event and the footer Close
        /// button.
        /// </summary>
        [Parameter]
        public EventCallback OnClose { get; set; }

        /// <summary>
        /// Receives the clicked finding. The button is rendered only for findings whose Action.Kind
        /// is not the default value.
        /// </summary>
        [Parameter]
        public EventCallback<HealthFinding> OnPreviewSplit { get; set; }

        /// <summary>
        /// The three ids are passed unchanged to RunHealthCheckAsync. They are read only on the
        /// first render, so changing them later does not rerun the scan.
        /// </summary>
        [Parameter]
        public required Guid TenantId { get; set; }

        [Parameter]
        public required Guid ProjectId { get; set; }

        [Parameter]
        public required Guid DatasetId { get; set; }

        [Inject]
        public required IHealthCheckService HealthCheckService { get; set; }

        /// <summary>
        /// Shows errors thrown by the parent's callbacks. Scan failures go to ErrorMessage instead.
        /// </summary>
        [Inject]
        public required MessageService MessageService { get; set; }

        // The dialog opens immediately and the scan happens inside OnAfterRenderAsync rather than
        // OnInitializedAsync, so the user sees the spinner the instant the dialog mounts.
        protected bool Loading { get; set; } = true;

        /// <summary>
        /// Set only in the scan's catch blocks. When true, the body shows the error box and
        /// suppresses the clean-process message.
        /// </summary>
        protected bool HasError { get; set; } = false;

        /// <summary>
        /// For HealthCheckException this carries the exception's own message. Any other failure
        /// gets generic text, and the details go only to the log.
        /// </summary>
        protected string? ErrorMessage { get; set; }

        /// <summary>
        /// Assigned once in OnInitialized and never updated while the scan runs.
        /// </summary>
        protected string? CurrentLoadingStatus { get; set; }

        /// <summary>
        /// Starts as an empty array so Count and foreach work before a report exists or after a
        /// failed scan.
        /// </summary>
        protected IReadOnlyList<HealthFinding> Findings { get; private set; } = Array.Empty<HealthFinding>();

        // Finding signal ids the user has dismissed while this dialog is open; nothing persists
        // across dialog opens. The handler removes the row from Findings; the dialog never writes
        // to the database or the analysis.
        private readonly HashSet<string> _dismissedSignalIds = new();

        /// <summary>
        /// Stays null when the scan fails, so the summary line is left out of the body.
        /// </summary>
        protected string? LogSummaryLine { get; private set; }

        /// <summary>
        /// Also stays null on failure, which leaves only the title in the header.
        /// </summary>
        protected string? RuntimeText { get; private set; }

        /// <summary>
        /// Runs before the first render, so the progress component shows this text from its very
        /// first frame.
        /// </summary>
        protected override void OnInitialized()
        {
            CurrentLoadingStatus = "Scanning log for sub-process signals...";
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // OnAfterRenderAsync runs after every render, including the one triggered by
            // StateHasChanged below. Without this guard, every re-render would start a new scan.
            if (firstRender != true)
            {
                return;
            }

            try
            {
                HealthReport report = await HealthCheckService.RunHealthCheckAsync(TenantId, ProjectId, DatasetId);
                BuildViewModel(report);
            }
            catch (HealthCheckException errorException)
            {
                Log.Error(errorException, $"Health check failed for dataset {errorException.DatasetId} in project {errorException.ProjectId}");
                HasError = true;
                ErrorMessage = "Could not analyse the log: " + errorException.Message;
            }
            catch (Exception errorException)
            {
                Log.Error(errorException, "Unexpected error running health check in LogHealthCheckDialog");
                HasError = true;
                ErrorMessage = "Could not analyse the log. Please close and try again.";
            }
            finally
            {
                Loading = false;
                // After-render hooks do not trigger a re-render on their own, so StateHasChanged
                // is needed to replace the spinner. The finally block ensures this happens on
                // success and on failure alike.
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Project the domain <see cref="HealthReport"/> into the small surface of fields the render
        /// tree reads. Hides dismissed findings up front so the rendering is a straightforward
        /// <c>foreach (var finding in Findings)</c> with no further filtering or grouping logic.
        /// Done once in the after-render hook so StateHasChanged sees a fully populated VM.
        /// </summary>
        private void BuildViewModel(HealthReport report)
        {
            // ToList materialises the filtered sequence: Findings needs an IReadOnlyList for
            // Count, and later changes to the dismissed set will not retroactively alter this
            // list.
            Findings = report.Findings
                .Where(finding => _dismissedSignalIds.Contains(finding.SignalId) == false)
                .ToList();

            LogSummaryLine = FormatLogSummary(report.LogSummary);
            // Formats with one decimal in the current culture, e.g. 4.27 seconds becomes "Scanned
            // in 4.3s".
            RuntimeText = $"Scanned in {report.RuntimeSeconds:0.0}s";
        }

        /// <summary>
        /// Compact one-line headline above the findings list: case count, event count, distinct
        /// activities, and the date range. A missing date falls back to "time range unknown" rather
        /// than rendering "from ? to ?" so an unset dataset timestamp does not look like a bug.
        /// </summary>
        private static string FormatLogSummary(LogSummary summary)
        {
            // Both bounds must be present. If only one is set, the whole range falls back to "time
            // range unknown".
            string dateFragment = summary.EarliestEvent != null && summary.LatestEvent != null
                ? $"{summary.EarliestEvent.Value:yyyy-MM-dd} to {summary.LatestEvent.Value:yyyy-MM-dd}"
                : "time range unknown";

            // N0 adds culture-specific digit grouping, e.g. 12345 cases becomes "12,345 cases" in
            // an English culture. The activity count is not grouped.
            return $"{summary.CaseCount:N0} cases, {summary.EventCount:N0} events, {summary.DistinctActivityCount} distinct activities, {dateFragment}.";
        }

        /// <summary>
        /// Severity-to-CSS-class mapping for the per-row border.
        /// </summary>
        protected static string GetFindingBorderClass(HealthFindingSeverity severity)
        {
            // Any value other than Red or Yellow, including an undefined enum value, falls through
            // to the success colour.
            return severity switch
            {
                HealthFindingSeverity.Red => "tw-border-danger/40",
                HealthFindingSeverity.Yellow => "tw-border-warning/40",
                _ => "tw-border-success/40"
            };
        }

        /// <summary>
        /// Uses the same three-way split as the border class, so the dot and the border always
        /// agree on colour.
        /// </summary>
        protected static string GetSeverityDotClass(HealthFindingSeverity severity)
        {
            return severity switch
            {
                HealthFindingSeverity.Red => "tw-bg-danger",
                HealthFindingSeverity.Yellow => "tw-bg-warning",
                _ => "tw-bg-success"
            };
        }

        /// <summary>
        /// Gives screen readers a text meaning for the colour-only dot, with the same fallback to
        /// green.
        /// </summary>
        protected static string GetSeverityAriaLabel(HealthFindingSeverity severity)
        {
            return severity switch
            {
                HealthFindingSeverity.Red => "Severity red: splitting strongly recommended",
                HealthFindingSeverity.Yellow => "Severity yellow: review recommended",
                _ => "Severity green: informational"
            };
        }

        /// <summary>
        /// Catching here keeps a failing parent handler from escaping the click handler. The dialog
        /// stays open and the user sees the error.
        /// </summary>
        protected async Task HandlePreviewSplitAsync(HealthFinding finding)
        {
            try
            {
                await OnPreviewSplit.InvokeAsync(finding);
            }
            catch (Exception exception)
            {
                Log.Error(exception, $"Preview split failed for signal {finding.SignalId} in LogHealthCheckDialog");
                MessageService.ShowError(exception);
            }
        }

        protected void HandleDismissFinding(HealthFinding finding)
        {
            // Hide the row locally without re-running the scan: add the signal id to the dismissed
            // set and rebuild the visible list so the next StateHasChanged hides the row.
            _dismissedSignalIds.Add(finding.SignalId);
            // Removes by SignalId, so every finding sharing that id disappears at once. No
            // explicit StateHasChanged is needed because the event callback re-renders this
            // component after the handler returns.
            Findings = Findings.Where(f => f.SignalId != finding.SignalId).ToList();
        }

        /// <summary>
        /// Shared by the dialog's close event and the footer button, so both get the same logging
        /// and error display.
        /// </summary>
        protected async Task HandleOnClose()
        {
            try
            {
                await OnClose.InvokeAsync();
            }
            catch (Exception exception)
            {
                Log.Error(exception, $"Close handler failed in LogHealthCheckDialog");
                MessageService.ShowError(exception);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // While the scan is running, only the progress component is rendered; the SuperDialog
            // does not exist until Loading turns false.
            if (Loading)
            {
                builder.OpenComponent<SuperProgressComponent>(0);
                builder.AddComponentParameter(1, "CurrentLoadingStatus", CurrentLoadingStatus);
                builder.CloseComponent();
                return;
            }

            builder.OpenComponent<SuperDialog>(2);
            builder.AddComponentParameter(3, "Width", "70%");
            builder.AddComponentParameter(4, "Height", "85%");
            builder.AddComponentParameter(5, "IsDialogShown", true);
            builder.AddComponentParameter(6, "OnCloseDialog", EventCallback.Factory.Create(this, HandleOnClose));
            // Fragment sequence numbers are spaced (header 8–13, body 15–57, footer 59–65) so that
            // each source position keeps one constant number for diffing.
            builder.AddAttribute(7, "Header", new RenderFragment(RenderHeader));
            builder.AddAttribute(14, "Body", new RenderFragment(RenderBody));
            builder.AddAttribute(58, "Footer", new RenderFragment(RenderFooter));
            builder.CloseComponent();
        }

        private void RenderHeader(RenderTreeBuilder builder)
        {
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "tw-w-full tw-items-center tw-flex tw-space-x-2");
            builder.AddMarkupContent(10, "<p class=\"tw-text-xl tw-font-semibold\">Log Health Check <span class=\"tw-text-sm tw-font-normal tw-text-orange-500\">(Alpha)</span></p>");
            // Absent when the scan failed, because RuntimeText is only set by BuildViewModel.
            if (RuntimeText != null)
            {
                builder.OpenElement(11, "span");
                builder.AddAttribute(12, "class", "tw-text-sm tw-text-headertext-inactive");
                builder.AddContent(13, RuntimeText);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        private void RenderBody(RenderTreeBuilder builder)
        {
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "tw-flex tw-flex-col tw-h-full tw-w-full tw-space-y-4 tw-overflow-hidden");

            if (LogSummaryLine != null)
            {
                builder.OpenElement(17, "div");
                builder.AddAttribute(18, "class", "tw-text-sm tw-text-bodytext tw-px-1");
                builder.AddContent(19, LogSummaryLine);
                builder.CloseElement();
            }

            if (HasError)
            {
                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "class", "tw-bg-danger/10 tw-border tw-border-danger/40 tw-text-danger tw-rounded tw-p-3");
                builder.AddMarkupContent(22, "<strong>Health check failed.</strong>");
                builder.OpenElement(23, "div");
                builder.AddContent(24, ErrorMessage);
                builder.CloseElement();
                builder.CloseElement();
            }

            // Also appears once the user has dismissed every finding, since it checks only the
            // current list and not whether the scan found anything.
            if (HasError == false && Findings.Count == 0)
            {
                builder.AddMarkupContent(25, "<div class=\"tw-bg-success/10 tw-border tw-border-success/40 tw-text-bodytext tw-rounded tw-p-4\">"
                    + "<p class=\"tw-font-semibold tw-text-success\">Looks like one clean process.</p>"
                    + "<p class=\"tw-text-sm\">No splits suggested. Proceed with the analysis as a single cohort.</p></div>");
            }

            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "tw-flex tw-flex-col tw-flex-1 tw-overflow-y-auto tw-space-y-3 tw-pr-1");
            // foreach gives each iteration its own finding variable, so every button's lambda
            // captures its own row. Because each row reuses the same sequence numbers, rows are
            // matched by position during diffing.
            foreach (HealthFinding finding in Findings)
            {
                builder.OpenElement(28, "div");
                builder.AddAttribute(29, "class", "tw-flex tw-flex-row tw-space-x-3 tw-border tw-rounded tw-p-3 " + GetFindingBorderClass(finding.Severity));

                builder.OpenElement(30, "div");
                builder.AddAttribute(31, "class", "tw-flex-shrink-0 tw-w-3 tw-h-3 tw-mt-2 tw-rounded-full " + GetSeverityDotClass(finding.Severity));
                builder.AddAttribute(32, "aria-label", GetSeverityAriaLabel(finding.Severity));
                builder.CloseElement();

                builder.OpenElement(34, "div");
                builder.AddAttribute(35, "class", "tw-flex tw-flex-col tw-flex-1 tw-space-y-2");

                builder.OpenElement(36, "div");
                builder.AddAttribute(37, "class", "tw-font-semibold tw-text-headertext");
                builder.AddContent(38, finding.Headline);
                builder.CloseElement();

                builder.OpenElement(40, "div");
                builder.AddAttribute(41, "class", "tw-text-sm tw-text-bodytext");
                builder.AddContent(42, finding.Detail);
                builder.CloseElement();

                builder.OpenElement(44, "div");
                builder.AddAttribute(45, "class", "tw-flex tw-space-x-2 tw-pt-1");
                // A default Kind means no split is proposed. Such rows show review-only text and
                // neither button, so they cannot be dismissed.
                if (finding.Action.Kind == default)
                {
                    builder.AddMarkupContent(46, "<span class=\"tw-text-sm tw-italic tw-text-headertext-inactive\">No split proposed. Review only.</span>");
                }
                else
                {
                    builder.OpenComponent<SuperButton>(47);
                    builder.AddComponentParameter(48, "ButtonStyle", ButtonStyle.Secondary);
                    builder.AddComponentParameter(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandlePreviewSplitAsync(finding)));
                    builder.AddAttribute(50, "ChildContent", new RenderFragment(content => content.AddContent(51, "Preview split")));
                    builder.CloseComponent();

                    builder.OpenComponent<SuperButton>(53);
                    builder.AddComponentParameter(54, "ButtonStyle", ButtonStyle.Secondary);
                    builder.AddComponentParameter(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleDismissFinding(finding)));
                    builder.AddAttribute(56, "ChildContent", new RenderFragment(content => content.AddContent(57, "Dismiss")));
                    builder.CloseComponent();
                }
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Holds only the Close button, which goes through the same HandleOnClose as the dialog's
        /// own close event.
        /// </summary>
        private void RenderFooter(RenderTreeBuilder builder)
        {
            builder.OpenElement(59, "div");
            builder.AddAttribute(60, "class", "tw-flex tw-justify-end tw-w-full tw-space-x-2");
            builder.OpenComponent<SuperButton>(61);
            builder.AddComponentParameter(62, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnClose));
            builder.AddComponentParameter(63, "ButtonStyle", ButtonStyle.Secondary);
            builder.AddAttribute(64, "ChildContent", new RenderFragment(content => content.AddContent(65, "Close")));
            builder.CloseComponent();
            builder.CloseElement();
        }
    }
}
