using Microsoft.AspNetCore.Components;

namespace valdetor.BlockViews
{
    /// <summary>
    /// The base of a dataset operator's (enrichment's) view component: the block it shows, how it
    /// is shown, where it lives, and the callback for a block the view changed.
    /// </summary>
    public abstract class ValdetorDatasetOperatorViewBase : ComponentBase
    {
        [Parameter] public valdetor.Engine.EnrichmentAPI.EnrichmentBlock? ExistingBlock { get; set; }
        [Parameter] public EBlockViewMode ViewMode { get; set; }
        [Parameter] public Guid NotebookId { get; set; }
        [Parameter] public Guid ProjectId { get; set; }
        [Parameter] public Guid TenantId { get; set; }
        [Parameter] public EventCallback<valdetor.Engine.EnrichmentAPI.EnrichmentBlock> OnUpdate { get; set; }
    }
}
