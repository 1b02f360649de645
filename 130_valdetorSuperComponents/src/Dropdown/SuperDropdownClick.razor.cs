/*
 * Renders a toggle area and a menu container, and hides or shows the menu by adding or dropping a
 * hidden class according to DropdownVisible. A click on the toggle flips visibility. Blurring the
 * focusable outer div hides the menu unless the pointer is over it, which the container's
 * mouseover and mouseout track in SelectionMenuActive. The component passes itself as a cascading
 * value to ChildContent, so descendants can reach HandleSelect, HandleOnMenuToggled(bool) and the
 * sub-menu handlers. HandleSelect, both toggle overloads and blur report the new visibility
 * through OnMenuToggled.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Threading.Tasks;

namespace valdetor.Super.Components.Dropdown
{
    public class SuperDropdownClick : ComponentBase
    {
        /// <summary>
        /// Decides whether BuildRenderTree appends tw-hidden to the menu container's class.
        /// </summary>
        private bool DropdownVisible { get; set; }

        /// <summary>
        /// True while the pointer is over the menu container. Blur and menu mouse-out copy it into
        /// DropdownVisible, so losing focus while pointing into the menu keeps the menu open.
        /// </summary>
        private bool SelectionMenuActive { get; set; }

        [Parameter]
        public RenderFragment? DropdownToggleTemplate { get; set; }
        [Parameter]
        public RenderFragment ChildContent { get; set; } = default!;
        [Parameter]
        public string MenuClass { get; set; }
        [Parameter]
        public string? MenuContainerId { get; set; } = string.Empty;
        [Parameter]
        public EventCallback<bool> OnMenuToggled { get; set; }

        [Parameter]
        public bool TriggerOnMouseOver { get; set; }

        public bool MouseInMenu { get; set; }

        public bool MouseInSub { get; set; }

        /// <summary>
        /// Closes the menu and clears SelectionMenuActive. The callback and re-render are queued
        /// through InvokeAsync and not awaited, so the caller returns before OnMenuToggled has run.
        /// </summary>
        public void HandleSelect()
        {
            DropdownVisible = false;
            SelectionMenuActive = false;
            _ = InvokeAsync(async () =>
            {
                await OnMenuToggled.InvokeAsync(DropdownVisible);
                StateHasChanged();
            });
        }

        public async Task HandleOnMenuToggled()
        {
            DropdownVisible = !DropdownVisible;
            await OnMenuToggled.InvokeAsync(DropdownVisible);
        }

        /// <summary>
        /// Also sets MouseInMenu, which HandleSubMenuOnMouseOut reads to keep the menu open in
        /// mouse-over mode.
        /// </summary>
        public async Task HandleOnMenuToggled(bool state)
        {
            MouseInMenu = true;
            DropdownVisible = state;
            await OnMenuToggled.InvokeAsync(DropdownVisible);
        }

        /// <summary>
        /// Clears both mouse flags. The menu then stays visible only if the pointer is over the
        /// container at that moment.
        /// </summary>
        public async Task HandleOnBlur()
        {
            MouseInMenu = false;
            MouseInSub = false;
            DropdownVisible = SelectionMenuActive;
            await OnMenuToggled.InvokeAsync(DropdownVisible);
        }

        /// <summary>
        /// The 25 ms delay lets events raised in the meantime, such as the container's mouseover,
        /// update SelectionMenuActive before it is read. Unlike the other handlers, this one does
        /// not raise OnMenuToggled.
        /// </summary>
        public async Task HandleMenuOnMouseOut()
        {
            await Task.Delay(25);
            DropdownVisible = SelectionMenuActive;

        }
        /// <summary>
        /// MouseInSub is cleared before the check, so in mouse-over mode only MouseInMenu decides
        /// whether the menu stays open. When TriggerOnMouseOver is false, no flag but MouseInSub
        /// changes, yet a re-render is still requested.
        /// </summary>
        public async Task HandleSubMenuOnMouseOut()
        {
            await Task.Delay(25);
            MouseInSub = false;
            if (TriggerOnMouseOver)
            {
                if (MouseInMenu || MouseInSub)
                {
                    DropdownVisible = true;
                    SelectionMenuActive = true;
                }
                else
                {
                    DropdownVisible = false;
                    SelectionMenuActive = false;
                }
            }

            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        public async Task HandleSubMenuOnMouseIn()
        {
            // Marking the selection menu active here keeps a following blur or menu mouse-out from
            // hiding the menu.
            MouseInSub = true;
            SelectionMenuActive = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-relative");
            builder.AddAttribute(2, "tabindex", "-1");
            // tabindex -1 lets the div take focus, so onblur fires when focus leaves the whole
            // dropdown.
            builder.AddAttribute(3, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, HandleOnBlur));

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnMenuToggled));
            // Stops the toggle click from reaching handlers on outer elements.
            builder.AddEventStopPropagationAttribute(6, "onclick", true);
            builder.AddAttribute(7, "class", "focus:tw-outline-none tw-relative tw-h-full");
            builder.AddContent(8, DropdownToggleTemplate);
            builder.CloseElement();

            builder.AddMarkupContent(9, "\r\n    ");

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "id", MenuContainerId);
            // An empty MenuContainerId or a null MenuClass still yields a valid attribute; the
            // hidden state only adds tw-hidden after a space.
            builder.AddAttribute(12, "class", MenuClass + " " + (DropdownVisible ? "" : "tw-hidden"));
            builder.AddAttribute(13, "onmouseover", EventCallback.Factory.Create<MouseEventArgs>(this, () => { SelectionMenuActive = true; }));
            builder.AddAttribute(14, "onmouseout", EventCallback.Factory.Create<MouseEventArgs>(this, () => { SelectionMenuActive = false; }));
            // Descendants receive this instance, not a copy of its state, so their calls change
            // what this component renders.
            builder.OpenComponent<CascadingValue<SuperDropdownClick>>(15);
            builder.AddComponentParameter(16, "Value", this);
            builder.AddComponentParameter(17, "ChildContent", (RenderFragment)(content =>
            {
                content.AddContent(18, ChildContent);
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
