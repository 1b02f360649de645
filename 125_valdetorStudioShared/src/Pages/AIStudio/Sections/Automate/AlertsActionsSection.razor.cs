using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Studio.Shared.Pages.Actions;

namespace valdetor.Studio.Shared.Pages.AIStudio.Sections.Automate;

/// <summary>
/// AI Studio Automate Alerts & Actions Section
/// Shows the existing actions overview
/// </summary>
public class AlertsActionsSection : ComponentBase
{
    /// <summary>
    /// Hosts the actions overview page in a full-height container that clips any overflow. No
    /// parameters are passed to it.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-h-full tw-overflow-hidden");
        builder.OpenComponent<ActionsIndex>(2);
        builder.CloseComponent();
        builder.CloseElement();
    }
}
