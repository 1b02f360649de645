/*
 * Renders the "/loaded" route as a single PageTitle component with the fixed text "Page Title" and
 * nothing else on the page.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace valdetor.Studio.Shared.Pages;

[Route("/loaded")]
public class LoadedPage : ComponentBase
{

    #region html

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<PageTitle>(0);
        // ChildContent takes a RenderFragment, so the title text is written by a nested builder
        // delegate.
        __builder.AddAttribute(1, "ChildContent", (RenderFragment)(__builder2 => { __builder2.AddContent(2, "Page Title"); }));
        __builder.CloseComponent();
    }

    #endregion
}
