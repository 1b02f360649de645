/*
 * Wraps a dropdown's items in an element with a unique id. After the first render, it asks the
 * cascaded dropdown to elevate that element when AutoElevate is true, or scrolls it into view when
 * AutoElevate is unset and ScrollIntoView is true. Disposing it also disposes the JS menu for
 * AutoElevate dropdowns.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace valdetor.Studio.Shared.Components.Dropdown
{
	public partial class ValdetorDropdownItemsContainer : ComponentBase, IDisposable
	{
		[Parameter(CaptureUnmatchedValues = true)]
		public IDictionary<string, object> AdditionalAttributes { get; set; }

		[CascadingParameter]
		public ValdetorDropdown Dropdown { get; set; }

		[Parameter]
		public RenderFragment ChildContent { get; set; }

		public string ContainerId { get; private set; }

		[Inject]
		public IJSRuntime JSRuntime { get; set; }

		protected override void OnInitialized()
		{
			ContainerId = $"dropdown-{Guid.NewGuid()}";
		}

		protected override async Task OnAfterRenderAsync(bool firstRender)
		{
			if (firstRender)
			{
				// AutoElevate false does neither, because the else-if branch runs only when
				// AutoElevate is null.
				if (Dropdown?.AutoElevate != null)
				{
					if (Dropdown.AutoElevate.Value)
					{
						await Dropdown.UpdateMenuVisiblity(ContainerId);
					}
				}
				else if (Dropdown?.ScrollIntoView == true)
				{
					await JSRuntime.InvokeVoidAsync("scrollDropdownIntoView", ContainerId);
				}
			}
		}

		public void Dispose()
		{
			if (JSRuntime != null)
			{
				try
				{
					if (Dropdown?.AutoElevate != null)
					{
						if (Dropdown.AutoElevate.Value)
						{
							JSRuntime.InvokeVoidAsync("disposeDropdownMenu");
						}
					}
				}
				catch (Exception)
				{
				}
			}
		}
	}
}
