/*
 * Holds a dropdown's open state: ToggleDropdown flips the flag and asks for a re-render so the
 * change shows at once.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace valdetor.Studio.Blazor.SimpleComponents.Dropdown;

public partial class ValdetorDropdown<T>
{
	[Parameter]
	public RenderFragment? SelectedItemRenderFragment { get; set; }

	[Parameter, EditorRequired]
	public RenderFragment? ChildContent { get; set; }

	private bool _Open = false;

	public void ToggleDropdown()
	{
		_Open = !_Open;
		StateHasChanged();
	}
}
