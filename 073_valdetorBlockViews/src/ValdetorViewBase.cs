using System;
using Microsoft.AspNetCore.Components;
using valdetor.AMCharts.Components;
using valdetor.ComponentBus;
using valdetor.Shared.Services;
using valdetor.Engine.Blocks;
using valdetor.Engine.Blocks.Selectors;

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
        public SelectorBase FullCalculatorSelector { get; set; }

        [Parameter]
        public DashboardPanelBase PanelReference { get; set; }

        /// <summary>
        /// Whether the view starts collapsed; views that show only a summary override it.
        /// </summary>
        public virtual bool IsCollapsed => false;

        [Inject] protected ISessionBus SessionBus { get; set; }

        [Inject] protected MessageService MessageService { get; set; }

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
