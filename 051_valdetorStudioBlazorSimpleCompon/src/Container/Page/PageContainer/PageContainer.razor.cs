/*
 * Declares the PageContent fragment, a required parameter that anyone using the generic page
 * container must supply.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;

namespace valdetor.Studio.Blazor.SimpleComponents.Container.Page.PageContainer;

public partial class PageContainer<TItem>
{
	[Parameter, EditorRequired] public RenderFragment PageContent { get; set; }
}
