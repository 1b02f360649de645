/*
 * Renders, by hand through RenderTreeBuilder, a view that lists the enriched datasets of the
 * current project and shows a process map for the selected one. On first initialization and on
 * every parameter update, LoadAvailableDatasets queries the database. It keeps the current
 * selection if that id is still listed; otherwise it picks the first dataset and calls
 * LoadDataset, which fetches the dataset record and takes its case view from GetOrLoadLogAsync.
 * BuildContent picks one screen from the shared flags Loading, DatasetLoading, CurrentCaseView and
 * SelectedDatasetId. The header picker opens a modal list, and choosing an entry goes through
 * SwitchDatasetAsync, which clears the case view before loading the new dataset.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using valdetor.BlockViews.CommonViews.Process;
using valdetor.DatabaseRepository;
using valdetor.Engine.Model.Super;
using valdetor.Shared.Services;
using valdetor.Studio.Shared.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.Studio.Shared.Pages.AIStudio.Sections.Simulate
{
    public class DigitalTwinSection : ComponentBase
    {
        /// <summary>
        /// Null is treated the same as "no project" by every HasProject check below, so the
        /// component then shows the prompt screen and skips all loading.
        /// </summary>
        [CascadingParameter]
        public ValdetorApplicationState? ApplicationState { get; set; }

        [Inject]
        public required ValdetorDbService DbService { get; set; }

        [Inject]
        public required MessageService MessageService { get; set; }

        [Inject]
        public required ILogger<DigitalTwinSection> Logger { get; set; }

        /// <summary>
        /// Localizer for every visible string except the two error toasts in LoadDataset, which are
        /// plain literals.
        /// </summary>
        [Inject]
        private IStringLocalizer<SharedResources> L { get; set; } = default!;

        /// <summary>
        /// Starts true so that, with a project present, the first render shows the dataset spinner
        /// before LoadAvailableDatasets has finished.
        /// </summary>
        private bool Loading { get; set; } = true;
        /// <summary>
        /// True only while LoadDataset is running; BuildContent checks it after Loading and the
        /// empty-list case, so it shows the map spinner only when datasets exist.
        /// </summary>
        private bool DatasetLoading { get; set; } = false;
        /// <summary>
        /// Can hold an id while CurrentCaseView is null, after a failed or empty load; BuildContent
        /// shows the "not loaded" warning for exactly that pair.
        /// </summary>
        private Guid? SelectedDatasetId { get; set; }
        private List<DatasetInfo> AvailableDatasets { get; set; } = new List<DatasetInfo>();
        private bool ShowDatasetSelector { get; set; } = false;
        private SuperCaseView? CurrentCaseView { get; set; }

        /// <summary>
        /// Trimmed copy of a dataset record, holding only what the picker and the header need.
        /// </summary>
        private class DatasetInfo
        {
            public Guid DatasetId { get; set; }
            public string DatasetName { get; set; } = string.Empty;
        }

        /// <summary>
        /// One instance is created per component and passed unchanged to the process map on every
        /// render.
        /// </summary>
        private ValdetorProcessMapSettings ProcessMapSettings { get; set; } = new ValdetorProcessMapSettings
        {
            ShowFlowAnimation = true,
            HideControls = false,
            ShowVariantPanel = true
        };

        /// <summary>
        /// Sequence numbers are fixed literals so Blazor's diff can match frames between renders;
        /// the overlay is emitted after the main column so its fixed layer covers the page.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-h-full tw-overflow-hidden");

            BuildHeader(builder, 2);

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "tw-flex-1 tw-overflow-hidden tw-px-6 tw-pb-6");
            BuildContent(builder, 5);
            builder.CloseElement();

            builder.CloseElement();

            // Same "more than one" rule as ToggleDatasetSelector, so if a reload leaves one
            // dataset while the flag is still true, the overlay simply stops rendering.
            if (ShowDatasetSelector && AvailableDatasets.Count > 1)
            {
                BuildDatasetSelector(builder, 6);
            }
        }

        /// <summary>
        /// Render the title bar with the dataset picker
        /// </summary>
        private void BuildHeader(RenderTreeBuilder builder, int sequence)
        {
            // The region gives this helper its own sequence space, which is why the numbers inside
            // restart at 0.
            builder.OpenRegion(sequence);

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-items-center tw-justify-between tw-p-6 tw-pb-4");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-flex tw-items-center tw-space-x-4");
            builder.AddMarkupContent(4, "<div class=\"tw-w-12 tw-h-12 tw-rounded-lg tw-bg-primary/10 tw-flex tw-items-center tw-justify-center\"><i class=\"fas fa-clone tw-text-xl tw-text-primary\"></i></div>");
            builder.OpenElement(5, "div");
            builder.OpenElement(6, "h2");
            builder.AddAttribute(7, "class", "tw-text-xl tw-font-semibold tw-text-headertext");
            builder.AddContent(8, L["AIStudio.DigitalTwin.Title"].Value);
            builder.CloseElement();
            builder.OpenElement(9, "p");
            builder.AddAttribute(10, "class", "tw-text-sm tw-text-bodytext tw-mt-1");
            builder.AddContent(11, L["AIStudio.DigitalTwin.Subtitle"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // The picker appears with a single dataset too, but clicking it then does nothing
            // because ToggleDatasetSelector returns early.
            if (AvailableDatasets.Count > 0)
            {
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "tw-flex tw-items-center tw-space-x-3");
                builder.OpenElement(14, "span");
                builder.AddAttribute(15, "class", "tw-text-sm tw-text-headertext-inactive");
                builder.AddContent(16, L["Label.Dataset"].Value);
                builder.AddContent(17, ":");
                builder.CloseElement();

                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleDatasetSelector));
                builder.AddAttribute(20, "class", "tw-px-3 tw-py-2 tw-text-sm tw-border tw-border-headertext/20 tw-rounded-lg tw-cursor-pointer tw-transition-colors hover:tw-bg-containerwrapper tw-min-w-48");
                builder.OpenElement(21, "div");
                builder.AddAttribute(22, "class", "tw-flex tw-items-center tw-justify-between");
                builder.OpenElement(23, "span");
                builder.AddAttribute(24, "class", "tw-font-medium tw-text-headertext tw-truncate");
                builder.AddContent(25, GetCurrentDatasetName());
                builder.CloseElement();
                builder.AddMarkupContent(26, "<i class=\"fas fa-chevron-down tw-text-xs tw-text-headertext-inactive tw-ml-2\"></i>");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();

            builder.CloseRegion();
        }

        /// <summary>
        /// Render the main area depending on the current state
        /// </summary>
        private void BuildContent(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);

            // The order of these branches sets precedence: no project, then the list spinner, then
            // the empty list, then the map spinner, then the map itself, then the failed
            // selection, then the idle prompt.
            if (ApplicationState?.HasProject() != true)
            {
                BuildMessage(builder, 0,
                    "fas fa-folder-open tw-text-4xl tw-text-headertext-inactive tw-mb-4",
                    L["AIStudio.NoProjectSelected"],
                    L["AIStudio.DigitalTwin.SelectProjectPrompt"],
                    "tw-text-sm tw-text-headertext-inactive");
            }
            else if (Loading)
            {
                // Shown while LoadAvailableDatasets holds Loading true, before it has built the
                // dataset list.
                BuildSpinner(builder, 1, L["AIStudio.DigitalTwin.LoadingDatasets"]);
            }
            else if (AvailableDatasets.Count == 0)
            {
                // Also reached after LoadAvailableDatasets catches an exception, because its catch
                // block empties the list.
                BuildMessage(builder, 2,
                    "fas fa-database tw-text-4xl tw-text-headertext-inactive tw-mb-4",
                    L["AIStudio.DigitalTwin.NoEnrichedDatasets"],
                    L["AIStudio.DigitalTwin.UploadPrompt"],
                    "tw-text-sm tw-text-headertext-inactive tw-mt-2");
            }
            else if (DatasetLoading)
            {
                BuildSpinner(builder, 3, L["AIStudio.DigitalTwin.LoadingProcessMap"]);
            }
            else if (CurrentCaseView != null)
            {
                // Reached only with a project present, which BuildProcessMap relies on when it
                // dereferences ApplicationState.
                BuildProcessMap(builder, 4);
            }
            else if (SelectedDatasetId.HasValue)
            {
                // A dataset id is selected but no case view exists: either Get returned null, the
                // log or its case view was null, or loading threw.
                BuildMessage(builder, 5,
                    "fas fa-exclamation-circle tw-text-4xl tw-text-warning tw-mb-4",
                    L["AIStudio.DigitalTwin.DatasetNotLoaded"],
                    L["AIStudio.DigitalTwin.DatasetNotLoadedPrompt"],
                    "tw-text-sm tw-text-headertext-inactive tw-mt-2");
            }
            else
            {
                // Reached when datasets exist but nothing is selected; LoadAvailableDatasets
                // normally selects the first one, so this is the fallback screen.
                BuildMessage(builder, 6,
                    "fas fa-mouse-pointer tw-text-4xl tw-text-headertext-inactive tw-mb-4",
                    L["AIStudio.DigitalTwin.SelectDataset"],
                    L["AIStudio.DigitalTwin.SelectDatasetPrompt"],
                    "tw-text-sm tw-text-headertext-inactive tw-mt-2");
            }

            builder.CloseRegion();
        }

        /// <summary>
        /// Render a centered icon with a title and a hint
        /// </summary>
        private static void BuildMessage(RenderTreeBuilder builder, int sequence, string iconClass, string title, string prompt, string promptClass)
        {
            // Static because it takes all of its text and classes as arguments; the region keeps
            // its numbering separate from that of the caller.
            builder.OpenRegion(sequence);

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-items-center tw-justify-center tw-h-full");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-text-center tw-text-bodytext");
            builder.OpenElement(4, "i");
            builder.AddAttribute(5, "class", iconClass);
            builder.CloseElement();
            builder.OpenElement(6, "p");
            builder.AddAttribute(7, "class", "tw-text-lg");
            builder.AddContent(8, title);
            builder.CloseElement();
            builder.OpenElement(9, "p");
            builder.AddAttribute(10, "class", promptClass);
            builder.AddContent(11, prompt);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseRegion();
        }

        /// <summary>
        /// Render a centered spinner with a caption
        /// </summary>
        private static void BuildSpinner(RenderTreeBuilder builder, int sequence, string text)
        {
            builder.OpenRegion(sequence);

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-items-center tw-justify-center tw-h-full");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-flex tw-flex-col tw-items-center tw-gap-3");
            builder.AddMarkupContent(4, "<div class=\"tw-animate-spin tw-w-8 tw-h-8 tw-border-4 tw-border-primary tw-border-t-transparent tw-rounded-full\"></div>");
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", "tw-text-bodytext");
            builder.AddContent(7, text);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseRegion();
        }

        /// <summary>
        /// Render the process map for the loaded case view
        /// </summary>
        private void BuildProcessMap(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-h-full tw-bg-containerwrapper-alternate tw-rounded-lg tw-overflow-hidden");
            builder.OpenComponent<ValdetorProcessMap>(2);
            // The null-forgiving operator holds because BuildContent calls this only after
            // HasProject() returned true.
            builder.AddComponentParameter(3, "TenantId", (Guid?)ApplicationState!.GetCurrentTenantId());
            builder.AddComponentParameter(4, "InputCaseView", CurrentCaseView);
            builder.AddComponentParameter(5, "ProcessMapSettings", ProcessMapSettings);
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseRegion();
        }

        /// <summary>
        /// Render the dataset selector dialog
        /// </summary>
        private void BuildDatasetSelector(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-fixed tw-inset-0 tw-bg-black/50 tw-flex tw-items-center tw-justify-center tw-z-50");
            // Clicking the dimmed backdrop calls the toggle, and since the overlay is open the
            // flag flips back to false, closing it.
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleDatasetSelector));

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "tw-bg-background tw-rounded-lg tw-shadow-2xl tw-max-w-2xl tw-w-full tw-max-h-[80vh] tw-overflow-hidden tw-m-4");
            // Stops clicks inside the dialog from reaching the backdrop handler, which would
            // otherwise close the dialog on every click.
            builder.AddEventStopPropagationAttribute(5, "onclick", true);

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "tw-px-6 tw-py-4 tw-bg-containerwrapper tw-border-b tw-border-headertext/20 tw-flex tw-items-center tw-justify-between");
            builder.OpenElement(8, "div");
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "tw-font-semibold tw-text-headertext");
            builder.AddContent(11, L["AIStudio.DigitalTwin.SelectDataset"].Value);
            builder.CloseElement();
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "tw-text-xs tw-text-headertext-inactive tw-mt-1");
            builder.AddContent(14, L["AIStudio.DigitalTwin.ChooseDatasetToVisualize"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(15, "button");
            builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleDatasetSelector));
            builder.AddAttribute(17, "class", "tw-text-headertext-inactive hover:tw-text-bodytext");
            builder.AddMarkupContent(18, "<i class=\"fas fa-times tw-text-xl\"></i>");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "tw-overflow-y-auto tw-max-h-[calc(80vh-80px)]");

            // Sorting affects display only; AvailableDatasets keeps the database order, so the
            // automatic first pick in LoadAvailableDatasets may not be the top row here.
            foreach (var dataset in AvailableDatasets.OrderBy(d => d.DatasetName))
            {
                var isSelected = dataset.DatasetId == SelectedDatasetId;

                builder.OpenElement(21, "div");
                // Each foreach iteration has its own dataset variable, so every row's lambda
                // switches to that row's id.
                builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SwitchDatasetAsync(dataset.DatasetId)));
                builder.AddAttribute(23, "class", "tw-px-6 tw-py-4 tw-cursor-pointer tw-transition-colors tw-border-b tw-border-headertext/10 last:tw-border-b-0 " + (isSelected ? "tw-bg-primary/10" : "hover:tw-bg-containerwrapper"));
                builder.OpenElement(24, "div");
                builder.AddAttribute(25, "class", "tw-flex tw-items-center tw-justify-between");
                builder.OpenElement(26, "div");
                builder.AddAttribute(27, "class", "tw-flex tw-items-start tw-space-x-3 tw-flex-1");
                // The two icons use different sequence numbers, so the diff sees a changed
                // selection as a different frame rather than changed text.
                if (isSelected)
                {
                    builder.AddMarkupContent(28, "<i class=\"fas fa-check-circle tw-text-primary tw-mt-1\"></i>");
                }
                else
                {
                    builder.AddMarkupContent(29, "<i class=\"far fa-circle tw-text-headertext-inactive tw-mt-1\"></i>");
                }
                builder.OpenElement(30, "div");
                builder.AddAttribute(31, "class", "tw-flex-1");
                builder.OpenElement(32, "div");
                builder.AddAttribute(33, "class", "tw-text-sm tw-font-medium tw-text-headertext");
                builder.AddContent(34, dataset.DatasetName);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                if (isSelected)
                {
                    builder.OpenElement(35, "span");
                    builder.AddAttribute(36, "class", "tw-text-xs tw-text-primary tw-font-medium");
                    builder.AddContent(37, L["Label.Current"].Value);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseRegion();
        }

        protected override async Task OnInitializedAsync()
        {
            // Blazor runs OnParametersSetAsync right after this, so the list loads twice at
            // startup; the second pass finds the selection still present and does not reload the
            // dataset.
            await LoadAvailableDatasets();
        }

        protected override async Task OnParametersSetAsync()
        {
            // Without a project, nothing is reloaded on parameter changes and the existing list
            // and selection stay as they were.
            if (ApplicationState?.HasProject() == true)
            {
                await LoadAvailableDatasets();
            }
        }

        /// <summary>
        /// Load all available enriched datasets for the current project
        /// </summary>
        private async Task LoadAvailableDatasets()
        {
            // Clears the spinner flag so BuildContent can fall through to the no-project message;
            // the dataset list is left unchanged.
            if (ApplicationState?.HasProject() != true)
            {
                Loading = false;
                return;
            }

            try
            {
                Loading = true;
                // Pushes the spinner render before the database query, which runs without
                // awaiting.
                await InvokeAsync(StateHasChanged);

                // The null-forgiving dereference below is covered by the HasProject guard above.
                var projectId = ApplicationState.GetCurrentProjectId();

                // Get all enriched datasets
                var enrichedDatasets = DbService.Database.Datasets.GetAllEnrichedDatasetsForProject(projectId);

                // Convert to DatasetInfo list with display names
                AvailableDatasets = enrichedDatasets.Select(d =>
                {
                    // Only the id and the name are copied, which is all the picker and
                    // GetCurrentDatasetName read.
                    return new DatasetInfo
                    {
                        DatasetId = d.DatasetId,
                        DatasetName = d.DatasetName
                    };
                }).ToList();

                // Select first dataset if available
                if (AvailableDatasets.Any() && (SelectedDatasetId == null || !AvailableDatasets.Any(d => d.DatasetId == SelectedDatasetId)))
                {
                    // Example: the previous selection is B and the new list is [A, C], so A is
                    // selected and loaded. If the list still contained B, B would stay selected
                    // and no reload would happen.
                    SelectedDatasetId = AvailableDatasets[0].DatasetId;
                    CurrentCaseView = null;
                    // Loading is cleared before LoadDataset so that its own DatasetLoading
                    // spinner, not the list spinner, is what renders while the dataset loads.
                    Loading = false;
                    await InvokeAsync(StateHasChanged);

                    // Load the dataset and create case view
                    await LoadDataset(SelectedDatasetId.Value);
                }
                else
                {
                    Loading = false;
                }
            }
            catch (Exception ex)
            {
                // The list is emptied so the empty-list message shows; SelectedDatasetId and
                // CurrentCaseView are left as they were.
                Logger.LogError(ex, "Error loading available datasets");
                Loading = false;
                AvailableDatasets = new List<DatasetInfo>();
            }
        }

        /// <summary>
        /// Load the selected dataset and create the case view
        /// </summary>
        private async Task LoadDataset(Guid datasetId)
        {
            try
            {
                // Set and rendered before the lookup so the map spinner replaces whatever was
                // shown.
                DatasetLoading = true;
                await InvokeAsync(StateHasChanged);

                var dataset = DbService.Database.Datasets.Get(datasetId);
                // On a missing record the flag is reset without a render call here; the event
                // callback or lifecycle step that started the load re-renders afterwards. The case
                // view keeps its earlier value, which both callers have already set to null.
                if (dataset == null)
                {
                    MessageService.ShowError("Dataset not found");
                    DatasetLoading = false;
                    return;
                }

                // Load the enriched log and get the case view using cache
                var log = await valdetor.Studio.TenantCache.ValdetorCache.GetOrLoadLogAsync(dataset);
                // A null log leaves CurrentCaseView null, which together with the selected id
                // renders the "not loaded" warning.
                CurrentCaseView = log?.CaseView;

                DatasetLoading = false;
                await InvokeAsync(StateHasChanged);

                Logger.LogInformation("Loaded dataset {DatasetName} for digital twin", dataset.DatasetName);
            }
            catch (Exception ex)
            {
                // Both the log and the user toast carry the failure, and the case view is cleared
                // so the warning screen replaces any map still on screen.
                Logger.LogError(ex, "Error loading dataset {DatasetId}", datasetId);
                MessageService.ShowError($"Error loading dataset: {ex.Message}");
                CurrentCaseView = null;
                DatasetLoading = false;
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Switch to a different dataset
        /// </summary>
        private async Task SwitchDatasetAsync(Guid newDatasetId)
        {
            // Choosing the current dataset only closes the list. It does not retry a load, even
            // when CurrentCaseView is null.
            if (SelectedDatasetId == newDatasetId)
            {
                ShowDatasetSelector = false;
                return;
            }

            SelectedDatasetId = newDatasetId;
            // The old map is dropped and the closed list is rendered before the awaited load, so
            // the stale map never shows beside the new selection.
            CurrentCaseView = null;
            ShowDatasetSelector = false;
            await InvokeAsync(StateHasChanged);

            // Load the new dataset
            await LoadDataset(newDatasetId);
        }

        /// <summary>
        /// Toggle the dataset selector dropdown
        /// </summary>
        private void ToggleDatasetSelector()
        {
            // Keeps the overlay shut with zero or one dataset, matching the render condition in
            // BuildRenderTree.
            if (AvailableDatasets.Count <= 1)
            {
                // No need to show selector if only one dataset
                return;
            }

            ShowDatasetSelector = !ShowDatasetSelector;
            // A direct call is enough here because this runs from a UI event on the renderer's
            // context, unlike the loaders, which use InvokeAsync.
            StateHasChanged();
        }

        /// <summary>
        /// Get the name of the currently selected dataset for display
        /// </summary>
        private string GetCurrentDatasetName()
        {
            // No selection gives the "no dataset" label before any lookup is tried.
            if (SelectedDatasetId == null)
                return L["AIStudio.DigitalTwin.NoDataset"];

            var currentDataset = AvailableDatasets.FirstOrDefault(d => d.DatasetId == SelectedDatasetId);
            // A selected id missing from the current list, for example after a reload dropped it,
            // shows the "unknown" label instead of a blank.
            return currentDataset?.DatasetName ?? L["AIStudio.DigitalTwin.UnknownDataset"];
        }
    }
}
