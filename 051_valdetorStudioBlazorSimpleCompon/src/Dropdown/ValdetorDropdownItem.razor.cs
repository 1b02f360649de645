using Microsoft.AspNetCore.Components;

namespace valdetor.Studio.Blazor.SimpleComponents.Dropdown
{
    public partial class ValdetorDropdownItem
    {
        /// <summary>
        /// Cascaded by the parent ValdetorDropdown. When it is null, a click on the item does
        /// nothing.
        /// </summary>
        [CascadingParameter] public ValdetorDropdown Dropdown { get; set; }

        [Parameter] public RenderFragment ChildContent { get; set; }

        private void HandleOnItemSelected()
        {
            if (Dropdown != null)
                Dropdown.HandleSelect();
        }
    }
}
