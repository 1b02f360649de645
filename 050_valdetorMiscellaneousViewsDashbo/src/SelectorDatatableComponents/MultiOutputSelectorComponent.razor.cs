/*
 * Exposes a SelectorMultiColumns value as a Blazor parameter for the component's markup.
 */
using valdetor.Engine.Blocks.Selectors;
using Microsoft.AspNetCore.Components;

namespace valdetor.MiscellaneousViews.Dashboard.SelectorDatatableComponents;

public partial class MultiOutputSelectorComponent : ComponentBase
{
    [Parameter] public SelectorMultiColumns Selector { get; set; }
}
