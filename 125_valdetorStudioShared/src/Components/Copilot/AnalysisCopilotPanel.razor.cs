using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using valdetor.DatabaseRepository;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator;
using valdetor.Studio.CoPilot;
using valdetor.Studio.ExportData;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.Studio.Shared.Components.Copilot
{
    /// <summary>
    /// Copilot panel specifically for the Analysis/Data Explorer page.
    /// Uses the valdetor Analysis Assistant (C07118A9-A236-40FB-96A5-3A8C3954A045)
    /// </summary>
    public class AnalysisCopilotPanel : CopilotPanelBase
    {
        /// <summary>
        /// The notebook ID to provide context for the copilot.
        /// Used to load the base knowledge for the dataset.
        /// </summary>
        [Parameter]
        public Guid? NotebookId { get; set; }

        /// <summary>
        /// Database service for loading base knowledge.
        /// </summary>
        [Inject]
        public required ValdetorDbService DbService { get; set; }

        /// <summary>
        /// valdetor Analysis Assistant ID.
        /// </summary>
        private static readonly Guid ANALYSIS_ASSISTANT_ID = Guid.Parse("C07118A9-A236-40FB-96A5-3A8C3954A045");

        protected override Guid AssistantId => ANALYSIS_ASSISTANT_ID;

        protected override string PanelName => "Analysis";

        /// <summary>
        /// Override to load base knowledge from the dataset.
        /// The base knowledge is loaded server-side and passed to the copilot.
        /// </summary>
        protected override async Task<KnowledgeSegment[]> GetBaseKnowledgeAsync()
        {
            // Any failure leaves the copilot with an empty knowledge array, so it still runs on
            // the assistant's instructions alone.
            try
            {
                var currentProject = ApplicationState.GetCurrentProject();
                if (currentProject == null)
                {
                    Logger.LogWarning("No current project available");
                    return Array.Empty<KnowledgeSegment>();
                }

                // Get the dataset ID from the current notebook
                var datasetId = GetDatasetId();
                if (datasetId == Guid.Empty)
                {
                    Logger.LogWarning("No dataset ID found for notebook {NotebookId}", NotebookId);
                    return Array.Empty<KnowledgeSegment>();
                }

                // Load and sync base knowledge from the dataset (with auto-refresh)
                var baseKnowledge = await BaseKnowledgeLoader.LoadBaseKnowledgeForDatasetAsync(
                    datasetId,
                    DbService.Database,
                    currentProject,
                    null,
                    logger: Logger,
                    ensureInvestigationAndSyncCallback: (dbId) => BaseKnowledgeLoader.EnsureBaseKnowledgeInvestigationAndSyncAsync(
                        dbId, currentProject!.ProjectId, DbService.Database, currentProject,
                        ApplicationState.GetCurrentUserId(), logger: Logger));

                // Missing or empty sections are only logged; the return below still yields an
                // array, never null.
                if (baseKnowledge.MessageSections == null || !baseKnowledge.MessageSections.Any())
                {
                    Logger.LogWarning("Copilot: No base knowledge sections loaded for dataset {DatasetId}", datasetId);
                }

                // Pass all sections to copilot
                return baseKnowledge.MessageSections?.ToArray() ?? Array.Empty<KnowledgeSegment>();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error getting analysis base knowledge - copilot will work with assistant instructions only");
                return Array.Empty<KnowledgeSegment>();
            }
        }

        /// <summary>
        /// Gets the dataset ID from the current notebook.
        /// The data explorer has a notebook with a dataset that contains the process data.
        /// </summary>
        private Guid GetDatasetId()
        {
            if (NotebookId == null)
            {
                return Guid.Empty;
            }

            var currentProject = ApplicationState.GetCurrentProject();
            if (currentProject == null)
            {
                return Guid.Empty;
            }

            // Search all investigations for the notebook
            foreach (var investigation in currentProject.Investigations)
            {
                // The first investigation whose notebook list holds the notebook wins, and later
                // matches are ignored.
                var notebook = investigation.NotebookList.FirstOrDefault(nb => nb.NotebookId == NotebookId.Value);
                if (notebook != null)
                {
                    return investigation.DatasetId;
                }
            }

            // Guid.Empty means "no dataset", and GetBaseKnowledgeAsync stops on it.
            return Guid.Empty;
        }

        /// <summary>
        /// Override to pass additional parameters to the copilot panel.
        /// Adds BaseKnowledgeSource.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // The copilot is built only once initialization has finished and a tenant is known;
            // until then the spinner markup renders instead, so no child parameters are evaluated
            // early.
            if (_initialized && _currentTenantId != Guid.Empty)
            {
                // Sequence numbers 0 to 14 are fixed literals that Blazor's diffing uses to match
                // frames between renders; keep each one unique and unchanged when editing.
                __builder.OpenComponent<UnifiedCopilotPanel>(0);
                __builder.AddComponentParameter(1, "TenantId", _currentTenantId);
                __builder.AddComponentParameter(2, "AssistantId", AssistantId);
                // The dataset lookup runs again on every render, so it follows the current project
                // and NotebookId.
                __builder.AddComponentParameter(3, "DatasetId", GetDatasetId());
                __builder.AddComponentParameter(4, "NotebookId", NotebookId);
                // A delegate is passed rather than the loaded segments, so the child decides when
                // base knowledge loads, and each call re-reads the current project and dataset.
                __builder.AddComponentParameter(5, "GetBaseKnowledgeAsync", (Func<Task<KnowledgeSegment[]>>)GetBaseKnowledgeAsync);
                // PanelName doubles as the label for the knowledge source.
                __builder.AddComponentParameter(6, "BaseKnowledgeSource", PanelName);
                __builder.AddComponentParameter(7, "CurrentUserDisplayName", ApplicationState.GetCurrentUserDisplayName());
                __builder.AddComponentParameter(8, "CoPilotSetting", CoPilotSetting);
                __builder.AddComponentParameter(9, "Collapsed", _collapsed);
                // Using this component as the receiver makes a collapse toggle re-render this
                // panel with the new _collapsed value.
                __builder.AddComponentParameter(10, "CollapsedChanged", EventCallback.Factory.Create<bool>(this, HandleCollapsedChanged));
                __builder.AddComponentParameter(11, "CopilotTitle", "AI Copilot");
                __builder.AddComponentParameter(12, "CopilotTagLine", "Your AI Companion");
                __builder.AddComponentParameter(13, "EmptyStateMessage", "Ask me anything about your process...");
                __builder.CloseComponent();
            }
            else
            {
                __builder.AddMarkupContent(14, "<div class=\"tw-flex tw-items-center tw-justify-center tw-p-8 tw-h-full\"><div class=\"tw-flex tw-flex-col tw-items-center tw-space-y-3\"><div class=\"tw-animate-spin tw-rounded-full tw-h-10 tw-w-10 tw-border-b-2 tw-border-primary\"></div>\r\n            <span class=\"tw-text-sm tw-text-bodytext\">Initializing Copilot...</span></div></div>");
            }
        }
    }
}
