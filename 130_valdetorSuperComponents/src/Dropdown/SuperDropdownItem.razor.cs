/*
 * Renders its child content inside a div with a pointer cursor. A click forwards to HandleSelect
 * on the SuperDropdownClick received as a cascading value from an enclosing component.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace valdetor.Super.Components.Dropdown
{
    public class SuperDropdownItem : ComponentBase
    {
        [CascadingParameter]
        public SuperDropdownClick Dropdown { get; set; }

        [Parameter]
        public RenderFragment ChildContent { get; set; }

        /// <summary>
        /// Dropdown is set only through the cascading value, so this item must sit inside a
        /// component that cascades a SuperDropdownClick for a click to reach it.
        /// </summary>
        private void HandleOnItemSelected()
        {
            Dropdown.HandleSelect();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-cursor-pointer");
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnItemSelected));
            builder.AddContent(3, ChildContent);
            builder.CloseElement();
        }
    }
}
