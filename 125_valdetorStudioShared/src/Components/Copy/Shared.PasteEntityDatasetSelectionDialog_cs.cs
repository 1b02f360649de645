/*
 * Shows a dialog that pairs each incoming source dataset with a target dataset from the current
 * project, then hands the finished pairing to the parent. On the first render it loads the targets
 * and fills a map keyed by source DatasetId with Guid.Empty. A second render replaces the spinner
 * with one PasteEntityDatasetSelector per source. Each selector reports its choice through
 * HandleOnTargetChanged, which updates the map and checks whether every source has a target. The
 * Paste button stays disabled until then, and clicking it passes that same map to OnPaste.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using valdetor.DatabaseRepository;
using valdetor.SolutionIO;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Status;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.Studio.Shared.Components.Copy
{
    public class PasteEntityDatasetSelectionDialog: ComponentBase
    {
        #region Cascading Parameters

        [CascadingParameter]
        public ValdetorApplicationState ApplicationState { get; set; }

        #endregion

        #region Parameters

        [Parameter]
        public IEnumerable<Datasets.Dataset> SourceDatasets { get; set; }

        [Parameter]
        public EventCallback<Exception> OnException { get; set; }

        [Parameter]
        public bool Visible { get; set; }

        [Parameter]
        public EventCallback OnClose { get; set; }

        [Parameter]
        public EventCallback<Dictionary<Guid, Guid>> OnPaste { get; set; }

        #endregion

        #region InjectProperty

        [Inject]
        public ValdetorDbService DbService { get; set; }

        [Inject]
        public required IStringLocalizer<Studio.Shared.Resources.SharedResources> L { get; set; }

        #endregion

        private IEnumerable<Datasets.Dataset> TargetDatasets { get; set; }

        private bool Loading { get; set; }

        private bool Pasting { get; set; }

        /// <summary>
        /// Keyed by source DatasetId; a value of Guid.Empty means no target has been chosen yet for
        /// that source.
        /// </summary>
        private Dictionary<Guid, Guid> DatasetSelectionMap { get; set; }

        /// <summary>
        /// Starts false and is set only by HandleOnTargetChanged, so with no sources (and so no
        /// selectors to report) the Paste button stays disabled.
        /// </summary>
        private bool AllowPaste { get; set; }

        protected override void OnInitialized()
        {
            DatasetSelectionMap = new Dictionary<Guid, Guid>();
            // Set before the first render so the body shows the spinner and the footer buttons are
            // left out until the data is in.
            Loading = true;
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                try
                {
                    // Loading here rather than in OnInitialized lets the dialog appear with its
                    // spinner first; if loading throws, the next line is skipped, Loading stays
                    // true and the exception goes to OnException.
                    LoadData();

                    Loading = false;

                    await Task.Delay(1);
                    // OnAfterRenderAsync does not re-render by itself, so this explicit render is
                    // what swaps the spinner for the selectors and footer.
                    await InvokeAsync(StateHasChanged);
                }
                catch (Exception ex)
                {
                    await OnException.InvokeAsync(ex);
                }
            }
        }

        private void LoadData()
        {
            var datasetIo = new DatasetIO(DbService.Database);
            TargetDatasets = datasetIo.LoadEnriched(ApplicationState.GetCurrentProjectId());

            if (SourceDatasets != null)
            {
                foreach (var sourceDataset in SourceDatasets)
                {
                    // Add throws on a repeated DatasetId, which the catch in OnAfterRenderAsync
                    // routes to OnException; each entry starts at Guid.Empty, so paste is blocked
                    // until a target is picked.
                    DatasetSelectionMap.Add(sourceDataset.DatasetId, Guid.Empty);
                }
            }
        }

        private string GetSourceDatasetLabel(Datasets.Dataset source)
        {
            if (source != null)
            {
                var pm = string.IsNullOrEmpty(source.ProcessName) ? "Generic" : source.ProcessName;

                return $"{source.Name} ({pm})";
            }

            return "Dataset";
        }

        private string GetTargetDatasetValue(Datasets.Dataset source)
        {
            if(source != null)
            {
                return DatasetSelectionMap[source.DatasetId].ToString();
            }

            return string.Empty;
        }

        private async Task HandleOnTargetChanged((Guid sourceId, Guid targetId) args)
        {
            try
            {
                // Ids not seeded in LoadData are ignored rather than added, so the map keeps
                // exactly the sources it was built from.
                if (DatasetSelectionMap.ContainsKey(args.sourceId))
                {
                    DatasetSelectionMap[args.sourceId] = args.targetId;
                }

                // Example: map {A: Empty, B: Empty}; after (A, X) it is {A: X, B: Empty} and
                // AllowPaste is false; after (B, Y) every value is set and it becomes true.
                // Selectors that pick a default on their first render also come through here, so
                // paste can become allowed without user input.
                AllowPaste = DatasetSelectionMap.All(d => d.Value != Guid.Empty);
            }
            catch (Exception ex)
            {
                await OnException.InvokeAsync(ex);
            }
        }

        private async Task HandleOnPaste()
        {
            Pasting = true;

            await Task.Delay(1);
            // Renders once with Pasting set so the Paste button shows its loading state before the
            // parent's paste work runs.
            await InvokeAsync(StateHasChanged);

            // The dictionary itself is passed, not a copy, so the parent receives the same object
            // this dialog holds.
            await OnPaste.InvokeAsync(DatasetSelectionMap);
        }

        private async Task HandleOnClose()
        {
            // The local value is replaced whenever the parent supplies parameters again, so the
            // parent's own state decides whether the dialog stays closed.
            Visible = false;

            await OnClose.InvokeAsync();
        }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<SuperDialog>(0);
            __builder.AddComponentParameter(1, "IsDialogShown", Visible);
            __builder.AddComponentParameter(2, "Width", "60%");
            // Closing the dialog and the Cancel button share this handler.
            __builder.AddComponentParameter(3, "OnCloseDialog", EventCallback.Factory.Create(this, HandleOnClose));
            __builder.AddAttribute(4, "Header", (RenderFragment)(__builder2 =>
            {
                __builder2.OpenElement(5, "p");
                __builder2.AddAttribute(6, "class", "tw-text-xl tw-font-semibold");
                __builder2.AddContent(7, L["Copy.DatasetSelection"].Value);
                __builder2.CloseElement();
            }));
            __builder.AddAttribute(8, "Body", (RenderFragment)(__builder2 =>
            {
                if (Loading)
                {
                    __builder2.OpenElement(9, "div");
                    __builder2.AddAttribute(10, "class", "tw-flex tw-w-full tw-h-full tw-justify-center tw-items-center");
                    __builder2.OpenComponent<SuperLoadingComponent>(11);
                    __builder2.AddComponentParameter(12, "Text", L["Common.Loading"].Value);
                    __builder2.CloseComponent();
                    __builder2.CloseElement();
                    return;
                }

                if (SourceDatasets != null)
                {
                    foreach (var sourceDataset in SourceDatasets)
                    {
                        // Every selector uses the same sequence number inside the loop, so across
                        // renders they are matched to sources by position.
                        __builder2.OpenComponent<PasteEntityDatasetSelector>(13);
                        __builder2.AddComponentParameter(14, "SourceDataset", sourceDataset);
                        __builder2.AddComponentParameter(15, "TargetDatasets", TargetDatasets);
                        __builder2.AddComponentParameter(16, "OnTargetChanged", EventCallback.Factory.Create<(Guid sourceId, Guid targetId)>(this, HandleOnTargetChanged));
                        __builder2.CloseComponent();
                    }
                }
            }));
            __builder.AddAttribute(17, "Footer", (RenderFragment)(__builder2 =>
            {
                if (!Loading)
                {
                    __builder2.OpenElement(18, "div");
                    __builder2.AddAttribute(19, "class", "tw-flex tw-justify-end tw-w-full tw-space-x-2");
                    __builder2.OpenComponent<SuperButton>(20);
                    __builder2.AddComponentParameter(21, "CssClass", "tw-bg-primary tw-w-24 tw-h-12 tw-rounded-lg tw-text-white tw-text-sm tw-flex tw-justify-center tw-items-center");
                    __builder2.AddComponentParameter(22, "Loading", Pasting);
                    __builder2.AddComponentParameter(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnPaste));
                    // Disabled until every source in the map has a non-empty target.
                    __builder2.AddComponentParameter(24, "Disabled", !AllowPaste);
                    __builder2.AddAttribute(25, "ChildContent", (RenderFragment)(__builder3 =>
                    {
                        __builder3.AddContent(26, L["Action.Paste"].Value);
                    }));
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(27, "\r\n                ");
                    __builder2.OpenComponent<SuperButton>(28);
                    __builder2.AddComponentParameter(29, "CssClass", "tw-bg-background tw-text-primary tw-w-24 tw-h-12 tw-rounded-lg tw-text-sm tw-flex tw-justify-center tw-items-center tw-border tw-border-primary");
                    __builder2.AddComponentParameter(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnClose));
                    __builder2.AddAttribute(31, "ChildContent", (RenderFragment)(__builder3 =>
                    {
                        __builder3.AddContent(32, L["Action.Cancel"].Value);
                    }));
                    __builder2.CloseComponent();
                    __builder2.CloseElement();
                }
            }));
            __builder.CloseComponent();
        }
    }
}
