/*
 * Provides the dashboard copilot. Once the base class has recorded a tenant, it renders a
 * UnifiedCopilotPanel wired with this panel's assistant ID, the current project's first
 * dataset-bearing investigation, localized texts and the shared collapsed state; otherwise it
 * shows a spinner with an initializing message. GetBaseKnowledgeAsync is handed to that panel as a
 * delegate, so loading knowledge never happens during this component's own render. Knowledge is
 * read through BaseKnowledgeLoader for the dataset that GetPrimaryDatasetId picks, and every
 * failure path returns an empty segment array instead of throwing.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using valdetor.Engine.FilterAndCalculator;
using valdetor.Studio.CoPilot;
using valdetor.Studio.Shared.Resources;
using valdetor.Engine.Blocks;
using valdetor.DatabaseRepository;

namespace valdetor.Studio.Shared.Components.Copilot
{
    /// <summary>
    /// Dashboard Copilot panel with specific assistant ID and configuration.
    /// </summary>
    public class DashboardCopilotPanel : CopilotPanelBase
    {
        // Hardcoded dashboard assistant GUID - change quickly if assistant needs replacement
        private static readonly Guid DASHBOARD_ASSISTANT_ID = Guid.Parse("C07118A9-A236-40FB-96A5-3A8C3954A045");

        [Inject]
        private IStringLocalizer<SharedResources> L { get; set; }

        [Inject]
        public required ValdetorDbService DbService { get; set; }

        /// <summary>
        /// Every dashboard panel targets the single static GUID above, so replacing that constant
        /// retargets all of them.
        /// </summary>
        protected override Guid AssistantId => DASHBOARD_ASSISTANT_ID;
        /// <summary>
        /// Shown in the base-class log messages and passed to the child as BaseKnowledgeSource.
        /// </summary>
        protected override string PanelName => "Dashboard";

        /// <summary>
        /// Lack of a project, lack of a dataset, no sections and any exception all end in an empty
        /// array, so this method never returns null.
        /// </summary>
        protected override async Task<KnowledgeSegment[]> GetBaseKnowledgeAsync()
        {
            try
            {
                var currentProject = ApplicationState.GetCurrentProject();
                if (currentProject == null)
                {
                    Logger.LogWarning("No current project available");
                    return Array.Empty<KnowledgeSegment>();
                }

                // Get the primary dataset ID from the current project
                var datasetId = GetPrimaryDatasetId();
                // Guid.Empty is the value GetPrimaryDatasetId returns when no investigation
                // carries a dataset.
                if (datasetId == Guid.Empty)
                {
                    Logger.LogWarning("No primary dataset ID found");
                    return Array.Empty<KnowledgeSegment>();
                }

                // Load base knowledge using the dataset investigation pattern (only needs project + dataset)
                var baseKnowledge = await BaseKnowledgeLoader.LoadBaseKnowledgeForDatasetAsync(
                    datasetId,
                    DbService.Database,
                    currentProject,
                    null,
                    Logger,
                    id => BaseKnowledgeLoader.EnsureBaseKnowledgeInvestigationAndSyncAsync(id, currentProject.ProjectId, DbService.Database, currentProject, ApplicationState.GetCurrentUserId(), Logger));

                // A null or empty MessageSections is only logged here; execution still reaches the
                // return below, which maps null to an empty array.
                if (baseKnowledge.MessageSections == null || !baseKnowledge.MessageSections.Any())
                {
                    Logger.LogWarning("Dashboard Copilot: No base knowledge sections loaded for dataset {DatasetId}", datasetId);
                }

                // ToArray builds a new array from the sections, and the null-conditional plus ??
                // turn a missing list into an empty one.
                return baseKnowledge.MessageSections?.ToArray() ?? Array.Empty<KnowledgeSegment>();
            }
            catch (Exception ex)
            {
                // Covers failures from the project lookup, the loader and the sync callback alike,
                // so the copilot still opens without base knowledge.
                Logger.LogError(ex, "Error getting dashboard base knowledge - copilot will work with assistant instructions only");
                return Array.Empty<KnowledgeSegment>();
            }
        }

        /// <summary>
        /// Walks the project's Investigations in their stored order and takes the first whose
        /// DatasetId is not empty; investigations with datasets [Empty, A, B] yield A. A null
        /// project or a null list yields Guid.Empty.
        /// </summary>
        private Guid GetPrimaryDatasetId()
        {
            var project = ApplicationState.GetCurrentProject();
            var investigation = project?.Investigations?.FirstOrDefault(i =>
                i.DatasetId != Guid.Empty);

            return investigation?.DatasetId ?? Guid.Empty;
        }

        /// <summary>
        /// Sequence numbers 0–12 (copilot branch) and 13–20 (placeholder) are fixed, distinct
        /// constants that Blazor's diffing depends on; keep them unique and unchanged when adding
        /// parameters.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // Both fields are set together only when the base OnInitializedAsync found a tenant;
            // with no tenant the placeholder branch renders instead.
            if (_initialized && _currentTenantId != Guid.Empty)
            {
                __builder.OpenComponent<UnifiedCopilotPanel>(0);
                __builder.AddComponentParameter(1, "TenantId", _currentTenantId);
                __builder.AddComponentParameter(2, "AssistantId", AssistantId);
                // Re-evaluated on each render, so the child receives whatever dataset the current
                // project offers at that moment.
                __builder.AddComponentParameter(3, "DatasetId", GetPrimaryDatasetId());
                // Passed as a delegate rather than awaited, so the child decides when knowledge is
                // loaded.
                __builder.AddComponentParameter(4, "GetBaseKnowledgeAsync", new Func<Task<KnowledgeSegment[]>>(GetBaseKnowledgeAsync));
                __builder.AddComponentParameter(5, "BaseKnowledgeSource", PanelName);
                __builder.AddComponentParameter(6, "CurrentUserDisplayName", ApplicationState.GetCurrentUserDisplayName());
                __builder.AddComponentParameter(7, "CoPilotSetting", CoPilotSetting);
                __builder.AddComponentParameter(8, "Collapsed", _collapsed);
                // Bound to this component, so a collapse toggle in the child updates _collapsed
                // and ApplicationState.CopilotPanelCollapsed and re-renders this panel.
                __builder.AddComponentParameter(9, "CollapsedChanged", EventCallback.Factory.Create<bool>(this, HandleCollapsedChanged));
                __builder.AddComponentParameter(10, "CopilotTitle", (string)L["Copilot.Dashboard.Title"]);
                __builder.AddComponentParameter(11, "CopilotTagLine", (string)L["Copilot.Dashboard.TagLine"]);
                __builder.AddComponentParameter(12, "EmptyStateMessage", (string)L["Copilot.Dashboard.EmptyStateMessage"]);
                __builder.CloseComponent();
            }
            else
            {
                // Placeholder: centered spinner with a localized initializing caption.
                __builder.OpenElement(13, "div");
                __builder.AddAttribute(14, "class", "tw-flex tw-items-center tw-justify-center tw-p-8 tw-h-full");
                __builder.OpenElement(15, "div");
                __builder.AddAttribute(16, "class", "tw-flex tw-flex-col tw-items-center tw-space-y-3");
                __builder.AddMarkupContent(17, "<div class=\"tw-animate-spin tw-rounded-full tw-h-10 tw-w-10 tw-border-b-2 tw-border-primary\"></div>\r\n            ");
                __builder.OpenElement(18, "span");
                __builder.AddAttribute(19, "class", "tw-text-sm tw-text-bodytext");
                __builder.AddContent(20, (string)L["Copilot.Panel.InitializingCopilot"]);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
        }
    }
}
