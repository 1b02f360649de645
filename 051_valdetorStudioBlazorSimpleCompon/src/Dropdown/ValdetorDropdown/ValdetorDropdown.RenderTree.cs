using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace valdetor.Studio.Blazor.SimpleComponents.Dropdown;

/// <summary>
/// The render tree of ValdetorDropdown&lt;T&gt; (it has no .razor): the selected item, which opens and
/// closes the menu on click, and the menu's ChildContent while it is open.
/// </summary>
public partial class ValdetorDropdown<T> : ComponentBase
{
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "tw-relative");
		builder.OpenElement(2, "div");
		builder.AddAttribute(3, "class", "tw-cursor-pointer");
		builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleDropdown));
		builder.AddContent(5, SelectedItemRenderFragment);
		builder.CloseElement();
		if (_Open)
		{
			builder.OpenElement(6, "div");
			builder.AddAttribute(7, "class", "tw-absolute tw-z-50");
			builder.AddContent(8, ChildContent);
			builder.CloseElement();
		}
		builder.CloseElement();
	}
}
