/*
 * Shows a dialog that previews a finding's suggested cohort split and turns it into one notebook
 * per cohort. OnParametersSet copies the cohorts, headline and subtitle off the Finding parameter
 * and builds one display card per cohort. BuildRenderTree reads only those copies plus the
 * Applying and HasError flags. HandleApplySplitAsync creates the notebooks in cohort order, raises
 * OnApplied with their ids, and on any failure logs the error, sets the error flags and shows the
 * message both inline and through MessageService. The Cancel button and the dialog's own close
 * both go through HandleOnClose.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Studio.Shared.Services;
using valdetor.Studio.Shared.Services.SubProcessDetection;
using valdetor.Shared.Services;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using valdetor.SuperLogging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.Studio.Shared.Components.SubProcessDetection
{
    /// <summary>
    /// Preview dialog for the cohort split finding card. Lays out one card per
    /// <see cref="CohortPreview"/> in the finding's suggested split.
    ///
    /// The <c>Apply split</c> button creates one cohort notebook per <see cref="CohortPreview"/> via
    /// <see cref="NotebookService.CreateCohortNotebookFromFilter"/>. The button is disabled when
    /// there are no cohorts to apply.
    /// </summary>
    public class CohortPreviewDialog : ComponentBase
    {
        /// <summary>
        /// Raised by both the Cancel button and the dialog's close control, always through
        /// HandleOnClose.
        /// </summary>
        [Parameter]
        public EventCallback OnClose { get; set; } = default!;

        /// <summary>
        /// Fires once all cohort notebooks have been created, with the ids of the new notebooks.
        /// </summary>
        [Parameter]
        public EventCallback<IReadOnlyList<Guid>> OnApplied { get; set; } = default!;

        /// <summary>
        /// Source of every value the dialog shows; it is read again each time parameters are set.
        /// </summary>
        [Parameter]
        public required HealthFinding Finding { get; set; }

        /// <summary>
        /// Passed unchanged to every cohort notebook creation call.
        /// </summary>
        [Parameter]
        public required Guid SourceNotebookId { get; set; }

        /// <summary>
        /// May be null; it is forwarded as is to the notebook service.
        /// </summary>
        [Parameter]
        public Guid? CreatedBy { get; set; }

        [Inject]
        public required NotebookService NotebookService { get; set; }

        [Inject]
        public required MessageService MessageService { get; set; }

        /// <summary>
        /// True only while HandleApplySplitAsync runs; it drives the Apply button's loading state.
        /// </summary>
        protected bool Applying { get; set; } = false;
        /// <summary>
        /// Shows the inline error panel and hides the "no cohorts" message until the next apply
        /// attempt clears it.
        /// </summary>
        protected bool HasError { get; set; } = false;
        protected string? ErrorMessage { get; set; } = null;

        /// <summary>
        /// Starts empty, so the first render before OnParametersSet shows nothing and the Apply
        /// button stays disabled.
        /// </summary>
        protected IReadOnlyList<CohortPreview> Cohorts { get; private set; } = Array.Empty<CohortPreview>();
        protected IReadOnlyList<CohortCardModel> CohortCards { get; private set; } = Array.Empty<CohortCardModel>();
        protected string FindingHeadline { get; private set; } = string.Empty;
        protected string? HeadlineSubtitle { get; private set; } = null;
        protected string ApplyButtonText { get; private set; } = "Apply split";

        /// <summary>
        /// Pre-projects the suggested-split summary stats into view models the template iterates.
        /// </summary>
        protected override void OnParametersSet()
        {
            // The same list is used for the Apply loop, the button label and the cards, so all
            // three always agree on the count.
            Cohorts = Finding.Action.Cohorts;
            FindingHeadline = Finding.Headline;
            HeadlineSubtitle = BuildSubtitle(Finding);
            // With 3 cohorts the label reads "Apply split (3 cohorts)"; with none it falls back to
            // the plain label.
            ApplyButtonText = Cohorts.Count > 0 ? $"Apply split ({Cohorts.Count} cohorts)" : "Apply split";
            // Cards are rebuilt in cohort order on every parameter set, so card order matches the
            // order in which notebooks are created.
            CohortCards = Cohorts.Select(BuildCard).ToList();
        }

        /// <summary>
        /// Returns null when the action has no axis, and BuildRenderTree then leaves the subtitle
        /// span out of the header.
        /// </summary>
        private static string? BuildSubtitle(HealthFinding finding)
        {
            if (finding.Action.Axis != null)
            {
                return $"Split by {finding.Action.Axis}";
            }

            return null;
        }

        /// <summary>
        /// Turns one cohort into the three display strings and the activity list that the card
        /// markup uses.
        /// </summary>
        private static CohortCardModel BuildCard(CohortPreview cohort)
        {
            // The pattern match unwraps a nullable median, so a missing value prints "n/a" rather
            // than a formatted zero.
            var durationLine = cohort.MedianDurationSeconds is { } median
                ? "Median duration: " + FormatDuration(median)
                : "Median duration: n/a";

            // Shows at most the first five activities; an empty list becomes a single placeholder
            // line so the section is never blank.
            var topActivities = cohort.TopActivities.Count == 0
                ? new List<string> { "(no activities reported)" }
                : cohort.TopActivities.Take(5).ToList();

            var card = new CohortCardModel
            {
                Cohort = cohort,
                CaseCountLine = $"{cohort.CaseCount:N0} cases ({cohort.CaseSharePercent:P0} of log)",
                DurationLine = durationLine,
                TopActivitiesDisplay = topActivities
            };

            return card;
        }

        /// <summary>
        /// Picks the largest unit whose threshold the value reaches. 45 gives "45s", 90 gives
        /// "1.5m", 5400 gives "1.5h" and 129600 gives "1.5d".
        /// </summary>
        private static string FormatDuration(double seconds)
        {
            if (seconds < 60)
            {
                // Rounds to whole seconds, so 59.6 prints as "60s" even though it stays in the
                // seconds branch.
                return $"{seconds:0}s";
            }

            if (seconds < 3600)
            {
                // "0.#" keeps at most one decimal and drops a trailing zero, so 120 seconds prints
                // "2m", not "2.0m".
                return $"{seconds / 60.0:0.#}m";
            }

            if (seconds < 86400)
            {
                return $"{seconds / 3600.0:0.#}h";
            }

            return $"{seconds / 86400.0:0.#}d";
        }

        /// <summary>
        /// Creates one cohort notebook per suggested cohort from the source notebook and reports
        /// the new notebook ids through <see cref="OnApplied"/>.
        /// </summary>
        protected async Task HandleApplySplitAsync()
        {
            // Guards direct calls; the button is already disabled in this case.
            if (Cohorts.Count == 0)
            {
                return;
            }

            try
            {
                Applying = true;
                // Clears any error from an earlier attempt so a retry starts with the panel
                // hidden.
                HasError = false;
                // Renders before the loop so the loading state appears; the creation calls are not
                // awaited, so the loop runs to completion without yielding.
                await InvokeAsync(StateHasChanged);

                // Pre-sized to the cohort count, since each successful iteration adds exactly one
                // id.
                var createdIds = new List<Guid>(Cohorts.Count);
                foreach (var cohort in Cohorts)
                {
                    var cohortNotebook = NotebookService.CreateCohortNotebookFromFilter(
                        sourceNotebookId: SourceNotebookId,
                        cohortName: cohort.Name,
                        filterOperatorName: cohort.FilterOperatorName,
                        filterConfiguration: cohort.FilterConfiguration,
                        createdBy: CreatedBy);

                    // A null result is turned into an exception so it takes the same path as a
                    // thrown one. Ids already collected are dropped, and OnApplied is not raised.
                    if (cohortNotebook == null)
                    {
                        throw new System.InvalidOperationException(
                            $"Failed to create cohort notebook '{cohort.Name}' from source {SourceNotebookId}");
                    }

                    createdIds.Add(cohortNotebook.NotebookId);
                }

                Log.Information($"CohortPreviewDialog: created {createdIds.Count} cohort notebooks from {SourceNotebookId} for signal {Finding.SignalId}");
                // Raised only after every cohort succeeded. An exception thrown by the handler is
                // also caught below and reported as an apply failure.
                await OnApplied.InvokeAsync(createdIds);
            }
            catch (System.Exception ex)
            {
                Log.Error(ex, $"Apply split failed for signal {Finding.SignalId} in CohortPreviewDialog");
                HasError = true;
                // Kept for the inline panel, while ShowError reports the same exception through
                // the shared message service.
                ErrorMessage = ex.Message;
                MessageService.ShowError(ex);
            }
            finally
            {
                // Runs on success and on failure alike, so the button never stays stuck in its
                // loading state.
                Applying = false;
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Catches exceptions from the parent's close handler, logs them and shows them, instead of
        /// letting them reach the renderer.
        /// </summary>
        protected async Task HandleOnClose()
        {
            try
            {
                await OnClose.InvokeAsync();
            }
            catch (System.Exception ex)
            {
                Log.Error(ex, "Close handler failed in CohortPreviewDialog");
                MessageService.ShowError(ex);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SuperDialog>(0);
            builder.AddAttribute(1, "Width", "80%");
            builder.AddAttribute(2, "Height", "80%");
            // Always true, so the dialog is visible for as long as this component is rendered.
            builder.AddAttribute(3, "IsDialogShown", true);
            builder.AddAttribute(4, "OnCloseDialog", EventCallback.Factory.Create(this, HandleOnClose));
            builder.AddAttribute(5, "Header", (RenderFragment)(headerBuilder =>
            {
                headerBuilder.OpenElement(6, "div");
                headerBuilder.AddAttribute(7, "class", "tw-w-full tw-items-center tw-flex tw-space-x-2");
                headerBuilder.AddMarkupContent(8, "<p class=\"tw-text-xl tw-font-semibold\">Preview cohort split</p>");
                if (HeadlineSubtitle != null)
                {
                    headerBuilder.OpenElement(9, "span");
                    headerBuilder.AddAttribute(10, "class", "tw-text-sm tw-text-headertext-inactive");
                    headerBuilder.AddContent(11, HeadlineSubtitle);
                    headerBuilder.CloseElement();
                }
                headerBuilder.CloseElement();
            }));
            builder.AddAttribute(12, "Body", (RenderFragment)(bodyBuilder =>
            {
                bodyBuilder.OpenElement(13, "div");
                bodyBuilder.AddAttribute(14, "class", "tw-flex tw-flex-col tw-h-full tw-w-full tw-space-y-3 tw-overflow-hidden");
                bodyBuilder.OpenElement(15, "div");
                bodyBuilder.AddAttribute(16, "class", "tw-text-bodytext tw-text-sm tw-px-1");
                bodyBuilder.AddContent(17, FindingHeadline);
                bodyBuilder.CloseElement();
                // The error panel sits above the cards. The cards stay visible so the user can
                // retry.
                if (HasError)
                {
                    bodyBuilder.OpenElement(18, "div");
                    bodyBuilder.AddAttribute(19, "class", "tw-bg-danger/10 tw-border tw-border-danger/40 tw-text-danger tw-rounded tw-p-3");
                    bodyBuilder.AddMarkupContent(20, "<strong>Apply split failed.</strong>");
                    bodyBuilder.OpenElement(21, "div");
                    bodyBuilder.AddContent(22, ErrorMessage);
                    bodyBuilder.CloseElement();
                    bodyBuilder.CloseElement();
                }
                // Hidden while an error shows, so the two messages never appear together.
                if (Cohorts.Count == 0 && !HasError)
                {
                    bodyBuilder.AddMarkupContent(23, "<div class=\"tw-text-headertext-inactive tw-italic\">No cohorts to preview for this finding.</div>");
                }
                bodyBuilder.OpenElement(24, "div");
                bodyBuilder.AddAttribute(25, "class", "tw-flex tw-flex-row tw-flex-wrap tw-gap-3 tw-overflow-y-auto tw-pr-1");
                // Iterates the prebuilt CohortCards rather than Cohorts, so no formatting happens
                // during rendering.
                foreach (var card in CohortCards)
                {
                    bodyBuilder.OpenElement(26, "div");
                    bodyBuilder.AddAttribute(27, "class", "tw-flex tw-flex-col tw-bg-background tw-border tw-rounded tw-p-3 tw-space-y-2");
                    bodyBuilder.AddAttribute(28, "style", "min-width: 18rem; max-width: 22rem; flex: 1 1 18rem;");
                    bodyBuilder.OpenElement(29, "div");
                    bodyBuilder.AddAttribute(30, "class", "tw-font-semibold tw-text-headertext");
                    bodyBuilder.AddContent(31, card.Cohort.Name);
                    bodyBuilder.CloseElement();
                    bodyBuilder.OpenElement(33, "div");
                    bodyBuilder.AddAttribute(34, "class", "tw-text-xs tw-text-headertext-inactive");
                    bodyBuilder.AddContent(35, card.CaseCountLine);
                    bodyBuilder.CloseElement();
                    bodyBuilder.OpenElement(37, "div");
                    bodyBuilder.AddAttribute(38, "class", "tw-text-xs tw-text-headertext-inactive");
                    bodyBuilder.AddContent(39, card.DurationLine);
                    bodyBuilder.CloseElement();
                    bodyBuilder.OpenElement(41, "div");
                    bodyBuilder.AddAttribute(42, "class", "tw-pt-1 tw-border-t tw-border-headertext/10 tw-text-xs tw-text-bodytext");
                    bodyBuilder.AddMarkupContent(43, "<span class=\"tw-font-medium\">Top activities:</span>");
                    bodyBuilder.OpenElement(44, "div");
                    bodyBuilder.AddAttribute(45, "class", "tw-pt-1 tw-flex tw-flex-col tw-space-y-0.5");
                    foreach (var activity in card.TopActivitiesDisplay)
                    {
                        bodyBuilder.OpenElement(46, "span");
                        bodyBuilder.AddContent(47, activity);
                        bodyBuilder.CloseElement();
                    }
                    bodyBuilder.CloseElement();
                    bodyBuilder.CloseElement();
                    bodyBuilder.CloseElement();
                }
                bodyBuilder.CloseElement();
                bodyBuilder.CloseElement();
            }));
            builder.AddAttribute(48, "Footer", (RenderFragment)(footerBuilder =>
            {
                footerBuilder.OpenElement(49, "div");
                footerBuilder.AddAttribute(50, "class", "tw-flex tw-justify-end tw-w-full tw-space-x-2");
                footerBuilder.OpenComponent<SuperButton>(51);
                footerBuilder.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnClose));
                footerBuilder.AddAttribute(53, "ButtonStyle", ButtonStyle.Secondary);
                footerBuilder.AddAttribute(54, "ChildContent", (RenderFragment)(cancelBuilder =>
                {
                    cancelBuilder.AddMarkupContent(55, "Cancel");
                }));
                footerBuilder.CloseComponent();
                footerBuilder.OpenComponent<SuperButton>(57);
                footerBuilder.AddAttribute(58, "Loading", Applying);
                // Disabled only when there are no cohorts. While Applying, it relies on the
                // button's Loading state.
                footerBuilder.AddAttribute(59, "Disabled", Cohorts.Count == 0);
                footerBuilder.AddAttribute(60, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleApplySplitAsync));
                footerBuilder.AddAttribute(61, "ChildContent", (RenderFragment)(applyBuilder =>
                {
                    applyBuilder.AddContent(62, ApplyButtonText);
                }));
                footerBuilder.CloseComponent();
                footerBuilder.CloseElement();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// View-model for one cohort tile. Built in <see cref="OnParametersSet"/>.
        /// </summary>
        public class CohortCardModel
        {
            public required CohortPreview Cohort { get; init; }
            public required string CaseCountLine { get; init; }
            public required string DurationLine { get; init; }
            public required List<string> TopActivitiesDisplay { get; init; }
        }
    }
}
