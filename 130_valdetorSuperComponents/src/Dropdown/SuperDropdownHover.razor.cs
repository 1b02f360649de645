/*
 * Renders a hover dropdown as a wrapper div that holds two children: a toggle area filled from
 * DropdownToggleTemplate, and a menu div filled from ChildContent. The menu div is identified by
 * MenuContainerId, which is either supplied by the caller or generated when the component starts.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace valdetor.Super.Components.Dropdown
{
    public class SuperDropdownHover : ComponentBase
    {
        [Inject]
        public required IJSRuntime JSRuntime { get; set; }

        [Parameter]
        public RenderFragment DropdownToggleTemplate { get; set; }

        [Parameter]
        public RenderFragment ChildContent { get; set; }

        [Parameter]
        public string MenuContainerId { get; set; }

        [Parameter]
        public string MenuClass { get; set; }

        private Task<IJSObjectReference> _jsModule;

        private Task<IJSObjectReference> JSModule => _jsModule ??= JSRuntime.InvokeAsync<IJSObjectReference>(
            "import", "./_content/valdetor/Super.Components/js/components.js").AsTask();

        /// <summary>
        /// When the caller passes no MenuContainerId (null or empty), an id of the form
        /// menu-&lt;guid&gt; is stored once at initialization, so the menu div rendered below has a
        /// unique id.
        /// </summary>
        protected override void OnInitialized()
        {
            if (string.IsNullOrEmpty(MenuContainerId))
            {
                MenuContainerId = $"menu-{Guid.NewGuid()}";
            }
        }

        public Task HandleOnMenuToggle()
        {
            return Task.CompletedTask;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The same valueless attribute is added to the wrapper, the toggle and the menu
            // elements, so style rules keyed on it match all three. A new element meant to share
            // those styles needs it too.
            const string scope = "b-0cqv3dob7e";

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "super-dropdown tw-relative tw-h-full");
            builder.AddAttribute(2, scope);

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "super-dropdown-btn focus:tw-outline-none tw-relative tw-h-full");
            builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnMenuToggle));
            builder.AddAttribute(6, scope);
            builder.AddContent(7, DropdownToggleTemplate);
            builder.CloseElement();

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "id", MenuContainerId);
            // The menu class is interpolated as given, so a null MenuClass yields
            // "dropdown-content " with a trailing space.
            builder.AddAttribute(11, "class", $"dropdown-content {MenuClass}");
            builder.AddAttribute(12, scope);
            builder.AddContent(13, ChildContent);
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
