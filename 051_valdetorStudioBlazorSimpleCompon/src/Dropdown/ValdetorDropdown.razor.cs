/*
 * Keeps a menu open or closed through DropdownVisible. SelectionMenuActive records that the
 * pointer is inside the submenu, and blur and mouse-out handlers copy it into DropdownVisible, so
 * the menu stays open while it is set. HandleSelect clears both flags. When TriggerOnMouseOver is
 * set, the submenu mouse-in and mouse-out handlers also decide visibility from MouseInMenu and
 * MouseInSub. Most handlers report the resulting state through OnMenuToggled.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System.Threading.Tasks;

namespace valdetor.Studio.Blazor.SimpleComponents.Dropdown
{
    public partial class ValdetorDropdown
    {
        private bool DropdownVisible { get; set; } = false;

        private bool SelectionMenuActive { get; set; } = false;

        [Parameter] public RenderFragment DropdownToggleTemplate { get; set; }

        [Parameter] public RenderFragment ChildContent { get; set; }

        [Parameter] public string MenuClass { get; set; }

        [Parameter] public EventCallback<bool> OnMenuToggled { get; set; }

        [Parameter] public EventCallback<MouseEventArgs> OnMenuToggledClicked { get; set; }

        [Parameter] public string MenuContainerId { get; set; } = string.Empty;

        [Parameter] public string Positioning { get; set; }

        [Parameter] public bool TriggerOnMouseOver { get; set; } = false;

        public string Position { get; set; }

        public bool MouseInMenu { get; set; } = false;

        public bool MouseInSub { get; set; } = false;

        /// <summary>
        /// Position is computed only here. For example, Positioning "Absolute" gives "tw-absolute",
        /// while a null or empty value falls back to "tw-relative".
        /// </summary>
        protected override void OnInitialized()
        {
            if (!string.IsNullOrEmpty(Positioning))
                Position = GetPositioningClass();
            else
                Position = "tw-relative";
        }

        public string GetPositioningClass()
        {
            if (this.Positioning != null)
                return $"tw-{Positioning.ToLower()}";
            else
                return string.Empty;
        }

        public async Task HandleSelect()
        {
            DropdownVisible = false;
            SelectionMenuActive = false;
            await OnMenuToggled.InvokeAsync(DropdownVisible);
        }

        public async Task HandleOnMenuToggled(MouseEventArgs mouseEventArgs)
        {
            // The raw click is forwarded before the new open state is reported.
            DropdownVisible = !DropdownVisible;
            await OnMenuToggledClicked.InvokeAsync(mouseEventArgs);
            await OnMenuToggled.InvokeAsync(DropdownVisible);
        }

        public async Task HandleOnMenuToggled(bool state)
        {
            // Marks the pointer as inside the menu, which HandleSubMenuOnMouseOut later reads when
            // TriggerOnMouseOver is set.
            MouseInMenu = true;
            DropdownVisible = state;
            await OnMenuToggled.InvokeAsync(DropdownVisible);
        }

        public async Task HandleOnBlur()
        {
            MouseInMenu = false;
            MouseInSub = false;
            // Leaving focus clears both pointer flags, but the menu stays open if
            // SelectionMenuActive is still true.
            DropdownVisible = SelectionMenuActive;
            await OnMenuToggled.InvokeAsync(DropdownVisible);
        }

        public async Task HandleMenuOnMouseOut()
        {
            // Waiting 25 ms lets a HandleSubMenuOnMouseIn that arrives in that window set
            // SelectionMenuActive before it is read.
            await Task.Delay(25);
            DropdownVisible = SelectionMenuActive;
        }

        public async Task HandleSubMenuOnMouseOut()
        {
            await Task.Delay(25);
            MouseInSub = false;
            if (TriggerOnMouseOver)
            {
                // MouseInSub was just cleared, so only MouseInMenu can keep the menu open here. If
                // it is false, both visibility flags are turned off.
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
            // The component re-renders through InvokeAsync because this code runs after awaits.
            await InvokeAsync(StateHasChanged);
        }

        public async Task HandleSubMenuOnMouseIn()
        {
            MouseInSub = true;
            SelectionMenuActive = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        public RenderFragment GetMenuFragement()
        {
            return ChildContent;
        }
    }
}
