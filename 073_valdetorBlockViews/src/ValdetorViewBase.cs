using System;
using Microsoft.AspNetCore.Components;
using valdetor.AMCharts.Components;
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

        // A view that overrides this with true starts folded in its panel header.
        public virtual bool IsCollapsed => false;
    }
}
