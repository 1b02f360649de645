using Microsoft.AspNetCore.Components;

namespace valdetor.BlockViews
{
    /// <summary>
    /// The base of a dataset operator's (enrichment's) view component.
    /// </summary>
    public abstract class ValdetorDatasetOperatorViewBase : ComponentBase
    {
    }
}
