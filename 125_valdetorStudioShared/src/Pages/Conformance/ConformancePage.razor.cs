using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using valdetor.DatabaseRepository;
using valdetor.Engine.Model.Super;
using valdetor.Shared.Services;
using valdetor.Studio.Shared.Components.AITeammate;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.TenantCache;

namespace valdetor.Studio.Shared.Pages.Conformance
{
    /// <summary>
    /// Lists the current project's datasets, loads the log of the one the user picks through the cache and hosts the
    /// conformance assistant on that log.
    /// </summary>
    public class ConformancePage : ComponentBase
    {
        [CascadingParameter]
        public ValdetorApplicationState? ApplicationState { get; set; }

        [Inject]
        public required ValdetorDbService DbService { get; set; }

        [Inject]
        public required MessageService MessageService { get; set; }

        [Inject]
        public required ILogger<ConformancePage> Logger { get; set; }

        [Inject]
        private IStringLocalizer<SharedResources> L { get; set; } = default!;

        private List<ConformanceDatasetInfo> Datasets { get; set; } = new List<ConformanceDatasetInfo>();
        private Guid SelectedDatasetId { get; set; }
        private SuperLog? EventLog { get; set; }
        private bool DatasetLoading { get; set; }

        private bool HasProject => ApplicationState?.HasProject() ?? false;

        /// <summary>
        /// The list is read again whenever the cascading state changes, so a project switch shows its own datasets.
        /// </summary>
        protected override void OnParametersSet()
        {
            if (!HasProject)
            {
                Datasets = new List<ConformanceDatasetInfo>();
                return;
            }

            Datasets = DbService.Database.Datasets.GetUserOperableDatasetsForProject(ApplicationState!.GetCurrentProjectId())
                .OrderBy(d => d.DatasetName)
                .Select(d => new ConformanceDatasetInfo { DatasetId = d.DatasetId, DatasetName = d.DatasetName, IsLoaded = ValdetorCache.IsLogLoaded(d.DatasetId) })
                .ToList();
        }

        private async Task SelectDatasetAsync(ConformanceDatasetInfo dataset)
        {
            SelectedDatasetId = dataset.DatasetId;
            EventLog = null;
            DatasetLoading = true;
            await InvokeAsync(StateHasChanged);

            try
            {
                var tblDataset = DbService.Database.Datasets.Get(dataset.DatasetId);
                EventLog = tblDataset == null ? null : await ValdetorCache.GetOrLoadLogAsync(tblDataset);
                dataset.IsLoaded = EventLog != null;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error loading dataset {DatasetId} for conformance", dataset.DatasetId);
                MessageService.ShowError($"Error loading dataset: {ex.Message}");
            }

            DatasetLoading = false;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-h-full tw-overflow-hidden");

            if (!HasProject)
            {
                BuildMessage(builder, 2, L["AIStudio.NoProjectSelected"]);
            }
            else if (Datasets.Count == 0)
            {
                BuildMessage(builder, 3, L["Conformance.NoDatasets"]);
            }
            else
            {
                BuildDatasetList(builder, 4);
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", "tw-flex-1 tw-overflow-hidden");
                if (DatasetLoading)
                {
                    BuildMessage(builder, 7, L["Conformance.LoadingDataset"]);
                }
                else if (EventLog != null)
                {
                    builder.OpenComponent<ConformanceTeammatePanel>(8);
                    builder.AddComponentParameter(9, "TenantId", ApplicationState!.GetCurrentTenantId());
                    builder.AddComponentParameter(10, "DatasetId", SelectedDatasetId);
                    builder.AddComponentParameter(11, "CaseView", EventLog.CaseView);
                    builder.AddComponentParameter(12, "EventLog", EventLog);
                    builder.CloseComponent();
                }
                else if (SelectedDatasetId != Guid.Empty)
                {
                    BuildMessage(builder, 13, L["Conformance.DatasetNotLoaded"]);
                }
                else
                {
                    BuildMessage(builder, 14, L["Conformance.SelectDataset"]);
                }
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// One row per dataset; a loaded log is marked so the user sees which pick opens at once.
        /// </summary>
        private void BuildDatasetList(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-w-64 tw-flex tw-flex-col tw-border-r tw-border-headertext/20 tw-overflow-y-auto");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-px-4 tw-py-3 tw-text-sm tw-font-semibold tw-text-headertext");
            builder.AddContent(4, L["Label.Dataset"].Value);
            builder.CloseElement();
            foreach (var dataset in Datasets)
            {
                builder.OpenElement(5, "button");
                builder.AddAttribute(6, "class", "conformance-dataset tw-flex tw-items-center tw-justify-between tw-px-4 tw-py-2 tw-text-left tw-text-sm " + (dataset.DatasetId == SelectedDatasetId ? "tw-bg-primary/10 tw-text-primary" : "tw-text-bodytext hover:tw-bg-containerwrapper"));
                builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectDatasetAsync(dataset)));
                builder.OpenElement(8, "span");
                builder.AddAttribute(9, "class", "tw-truncate");
                builder.AddContent(10, dataset.DatasetName);
                builder.CloseElement();
                if (dataset.IsLoaded)
                {
                    builder.AddMarkupContent(11, "<i class=\"fas fa-check-circle tw-text-success tw-ml-2\"></i>");
                }
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseRegion();
        }

        private static void BuildMessage(RenderTreeBuilder builder, int sequence, string text)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-flex-1 tw-items-center tw-justify-center tw-h-full tw-text-bodytext");
            builder.AddContent(2, text);
            builder.CloseElement();
            builder.CloseRegion();
        }
    }
}
