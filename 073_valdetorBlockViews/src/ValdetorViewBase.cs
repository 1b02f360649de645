using System;
using Microsoft.AspNetCore.Components;
using valdetor.AMCharts.Components;
using valdetor.ComponentBus;
using valdetor.Shared.Services;
using valdetor.Engine.Blocks;
using valdetor.Engine.Blocks.Selectors;
using valdetor.Shared.Events;
using valdetor.Super.Components;

namespace valdetor.BlockViews
{
    /// <summary>
    /// The base of a block's view component: the parameters a host (a dashboard panel, a notebook
    /// page) hands every view it renders for a block.
    /// </summary>
    public abstract class ValdetorViewBase : ComponentBase
    {
        [Parameter]
        public BaseBlock ExistingBlock { get; set; }

        [Parameter]
        public bool IsDisplayingOnDashboard { get; set; }

        [Parameter]
        public EBlockViewMode ViewMode { get; set; }

        [Parameter]
        public Guid? NotebookId { get; set; }

        [Parameter]
        public Guid? InvestigationId { get; set; }

        [Parameter]
        public Guid ProjectId { get; set; }

        [Parameter]
        public Guid? CurrentUserId { get; set; }

        [Parameter]
        public string CurrentUserDisplayName { get; set; }

        [Parameter]
        public Guid? TenantId { get; set; }

        [Parameter]
        public Colors Colors { get; set; }

        [Parameter]
        public SelectorFullCalculator FullCalculatorSelector { get; set; }

        [Parameter]
        public DashboardPanelBase PanelReference { get; set; }

        /// <summary>
        /// Where the view hands back its block when it changed it; every host passes it.
        /// </summary>
        [Parameter]
        public EventCallback<BaseBlock> OnUpdate { get; set; }

        private bool? isExportMode;

        /// <summary>
        /// Whether the view renders for an export (no controls); unless set, follows the export view modes.
        /// </summary>
        [Parameter]
        public bool IsExportMode
        {
            get => isExportMode ?? ViewMode is EBlockViewMode.Export or EBlockViewMode.ExportImage or EBlockViewMode.ExportChart;
            set => isExportMode = value;
        }

        /// <summary>
        /// Whether the view starts collapsed; views that show only a summary override it.
        /// </summary>
        public virtual bool IsCollapsed => false;

        [Inject] protected ISessionBus SessionBus { get; set; }

        [Inject] protected MessageService MessageService { get; set; }

        [Inject] protected SharedComponentData ComponentData { get; set; }

        /// <summary>
        /// Shares the block's current display settings, which the notebook then saves with the block.
        /// </summary>
        protected void PublishDisplaySettings() => SessionBus?.Publish(new UpdateDisplaySettings { BlockId = ExistingBlock.BlockId, DisplaySettings = ExistingBlock.DisplaySettings });

        /// <summary>
        /// Reports a failure found by the view as an error message.
        /// </summary>
        protected void RaiseError(string message) => MessageService?.ShowError(message);

        /// <summary>
        /// As RaiseError, naming the method that found it in the message.
        /// </summary>
        protected void RaiseError(string message, string file, string method) => MessageService?.ShowError($"{method}: {message}");

        /// <summary>
        /// Reports a failure of the view as an error message instead of letting it escape the
        /// render.
        /// </summary>
        protected void RaiseException(Exception exception) => MessageService?.ShowError(exception);

        /// <summary>
        /// As RaiseException, naming the method that failed in the message.
        /// </summary>
        protected void RaiseException(Exception exception, string file, string method) => MessageService?.ShowError($"{method}: {exception?.Message}", exception);
    }
}
