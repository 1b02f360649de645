/*
 * Renders one menu entry; selecting it closes the cascaded ValdetorDropdown through HandleSelect,
 * which hides the menu, cleans up the elevated container and raises OnMenuToggled.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace valdetor.Studio.Shared.Components.Dropdown
{
	public partial class ValdetorDropdownItem : ComponentBase
	{
		[CascadingParameter]
		public required ValdetorDropdown Dropdown { get; set; }

		[Parameter]
		public RenderFragment ChildContent { get; set; }

		/// <summary>
		/// Does nothing when no ValdetorDropdown is cascaded.
		/// </summary>
		private async void HandleOnItemSelected()
		{
			if (Dropdown != null)
			{
				await Dropdown.HandleSelect();
			}
		}
	}
}
