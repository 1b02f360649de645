/*
 * Tracks whether a dropdown menu is open and changes that state in response to clicks, the Enter,
 * Space and Escape keys, focus loss and mouse hover; most of these paths then report the new state
 * to the parent through OnMenuToggled. DropdownVisible is the main flag, while SelectionMenuActive
 * records that the pointer is in a submenu; blur and mouse-out copy it back into DropdownVisible.
 * When AutoElevate is true, the items container calls UpdateMenuVisiblity after its first render,
 * and JS later calls back ShowMenuContent or CloseMenuFromJs. Otherwise, unless hover mode is on,
 * OnAfterRenderAsync adds a JS click-outside listener when the menu opens and removes it when the
 * menu closes.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace valdetor.Studio.Shared.Components.Dropdown
{
	public partial class ValdetorDropdown : ComponentBase, IDisposable
	{
		[Parameter]
		public string MenuContainerId { get; set; } = string.Empty;

		/// <summary>
		/// Holds DropdownVisible as of the previous render, so OnAfterRenderAsync reacts only to
		/// open/close transitions and not to every render.
		/// </summary>
		private bool _previousDropdownVisible = false;
		private bool DropdownVisible { get; set; } = false;
		/// <summary>
		/// Set while the pointer is in a submenu; HandleOnBlur and HandleMenuOnMouseOut copy it
		/// into DropdownVisible, so the menu stays open in that case.
		/// </summary>
		private bool SelectionMenuActive { get; set; } = false;

		[Inject]
		public required IJSRuntime JSRuntime { get; set; }

		public string Position { get; set; } = string.Empty;

		[Parameter]
		public RenderFragment DropdownToggleTemplate { get; set; }

		[Parameter]
		public RenderFragment ChildContent { get; set; }

		[Parameter]
		public string MenuClass { get; set; }

		[Parameter]
		public EventCallback<bool> OnMenuToggled { get; set; }

		[Parameter]
		public EventCallback<MouseEventArgs> OnMenuToggledClicked { get; set; }

		[Parameter]
		public bool TriggerOnMouseOver { get; set; }

		public bool MouseInMenu { get; set; } = false;
        public bool MouseInSub { get; set; } = false;

        [Parameter]
		public string Positioning { get; set; }

		[Parameter]
		public bool? AutoElevate { get; set; }

		[Parameter]
		public DropdownHorizontalAnchor HorizontalAnchor { get; set; } = DropdownHorizontalAnchor.Right;

		[Parameter]
		public bool? ScrollIntoView { get; set; }

		[Parameter]
		public DropdownVerticalAnchor VerticalAnchor { get; set; }

		[Parameter]
		public string AriaLabel { get; set; }

		public string TriggerElementID { get; private set; }

		public bool ShowDropDownContent { get; private set; }

		private DotNetObjectReference<ValdetorDropdown> _dotNetRef;

		/// <summary>
		/// Example: AutoElevate true gives false whatever the hover setting; AutoElevate null or
		/// false with TriggerOnMouseOver false gives true.
		/// </summary>
		private bool UseClickOutsideListener => (AutoElevate != true) && !TriggerOnMouseOver;

		protected override void OnInitialized()
		{
			// Only an unset AutoElevate shows content at once; once AutoElevate is set, only
			// ShowMenuContent turns it on later.
			if (!AutoElevate.HasValue)
			{
				ShowDropDownContent = true;
			}
			// A new GUID per instance keeps DOM ids unique, so the JS lookups by id stay apart
			// when a page holds several dropdowns.
			TriggerElementID = $"dropdown-trigger-{Guid.NewGuid()}";
			if (string.IsNullOrEmpty(MenuContainerId))
			{
				// A caller-supplied id is kept; one is generated only for null or empty.
				MenuContainerId = $"menuContainer-{Guid.NewGuid()}";
			}
			if (!string.IsNullOrEmpty(Positioning))
			{
				// Example: Positioning "Absolute" becomes the class "tw-absolute".
				Position = GetPositioningClass();
			}
			else
			{
				Position = "tw-relative";
			}
		}

		protected override async Task OnAfterRenderAsync(bool firstRender)
		{
			if (UseClickOutsideListener)
			{
				// The listener is added once on each hidden-to-visible change, and removed only on
				// the reverse change.
				if (DropdownVisible && !_previousDropdownVisible)
				{
					await AddClickOutsideListenerAsync();
				}
				else if (!DropdownVisible && _previousDropdownVisible)
				{
					await RemoveClickOutsideListenerAsync();
				}
			}
			// Updated after the checks, so the next render compares against this render's state.
			_previousDropdownVisible = DropdownVisible;
		}

		public string GetPositioningClass()
		{
			if (Positioning != null)
			{
				return "tw-" + Positioning.ToLower();
			}
			return string.Empty;
		}

		public async Task HandleSelect()
		{
			DropdownVisible = false;
			SelectionMenuActive = false;

			await CleanupAutoElevateContainerAsync();
			await OnMenuToggled.InvokeAsync(DropdownVisible);
		}

		public async Task CloseMenu()
		{
			DropdownVisible = false;
			SelectionMenuActive = false;
			await CleanupAutoElevateContainerAsync();
			await Task.Delay(1);
			await InvokeAsync(StateHasChanged);
		}

		public async Task HandleOnMenuToggled(MouseEventArgs mouseEventArgs)
		{
			// OnMenuToggledClicked receives the raw mouse arguments before OnMenuToggled receives
			// the new state.
			DropdownVisible = !DropdownVisible;
			await OnMenuToggledClicked.InvokeAsync(mouseEventArgs);
			await OnMenuToggled.InvokeAsync(DropdownVisible);
		}

		public async Task HandleOnMenuToggled(bool state)
		{
			// Marks the pointer as inside the menu, so a later HandleSubMenuOnMouseOut keeps the
			// menu open.
			MouseInMenu = true;
			DropdownVisible = state;
			await OnMenuToggled.InvokeAsync(DropdownVisible);
		}

		public async Task HandleKeyDown(KeyboardEventArgs e)
		{
			// Keyboard toggles pass empty MouseEventArgs, so OnMenuToggledClicked fires for them
			// too; Escape closes the menu only when it is open.
			if (e.Key == "Enter" || e.Key == " ")
			{
				await HandleOnMenuToggled(new MouseEventArgs());
			}
			else if (e.Key == "Escape")
			{
				if (DropdownVisible)
				{
					await CloseMenu();
				}
			}
		}

		public async Task HandleOnBlur()
		{
			MouseInMenu = false;
			MouseInSub = false;
			DropdownVisible = SelectionMenuActive;
			// Invoked unconditionally so consumers are still notified when the menu was
			// already hidden by HandleMenuOnMouseOut before blur fires.
			await OnMenuToggled.InvokeAsync(DropdownVisible);
		}

		public async Task HandleMenuOnMouseOut()
        {
			// The 25 ms wait means a submenu mouse-in arriving within that window sets
			// SelectionMenuActive first and keeps the menu open.
			await Task.Delay(25);
			DropdownVisible = SelectionMenuActive;
		}

		public async Task HandleSubMenuOnMouseOut()
        {
			await Task.Delay(25);
			MouseInSub = false;
			// Example: leaving the submenu back into the menu keeps it open through MouseInMenu;
			// leaving both closes it and clears SelectionMenuActive.
			if (TriggerOnMouseOver == true)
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
			MouseInSub = true;
			SelectionMenuActive = true;
			await Task.Delay(1);
			await InvokeAsync(StateHasChanged);
		}

		public RenderFragment GetMenuFragement()
		{
			return ChildContent;
		}

		public async Task UpdateMenuVisiblity(string containerId)
		{
			// JS is called only when AutoElevate is true and the menu is currently visible.
			if (AutoElevate.HasValue && DropdownVisible && AutoElevate.Value)
			{
				// Anchors are passed as enum names; the object reference lets JS call the
				// JSInvokable methods below.
				await JSRuntime.InvokeVoidAsync("bringElementToFront", containerId, TriggerElementID, $"{HorizontalAnchor}", $"{VerticalAnchor}", DotNetObjectReference.Create(this));
			}
		}

		[JSInvokable]
		public async Task ShowMenuContent()
		{
			// For AutoElevate dropdowns this is the only path that makes the content visible.
			ShowDropDownContent = true;
			await InvokeAsync(StateHasChanged);
		}

		[JSInvokable]
		public async Task CloseMenuFromJs()
		{
			// Calls from JS do not trigger a render on their own, so StateHasChanged is requested
			// explicitly.
			DropdownVisible = false;
			SelectionMenuActive = false;
			await CleanupAutoElevateContainerAsync();
			await OnMenuToggled.InvokeAsync(DropdownVisible);
			await InvokeAsync(StateHasChanged);
		}

		private async Task CleanupAutoElevateContainerAsync()
		{
			// Hides the content again, so the next opening waits for another ShowMenuContent.
			if (AutoElevate == true)
			{
				ShowDropDownContent = false;
				try
				{
					await JSRuntime.InvokeVoidAsync("disposeDropdownMenu");
				}
				catch (JSDisconnectedException)
				{
				}
				catch (Exception ex)
				{
					Serilog.Log.Error(ex, "ValdetorDropdown: failed to cleanup AutoElevate container");
				}
			}
		}

		private async Task AddClickOutsideListenerAsync()
		{
			try
			{
				// Created lazily and reused across openings; Dispose releases it.
				if (_dotNetRef == null)
				{
					_dotNetRef = DotNetObjectReference.Create(this);
				}
				await JSRuntime.InvokeVoidAsync("addClickOutsideListener", TriggerElementID, MenuContainerId, _dotNetRef);
			}
			catch (JSDisconnectedException)
			{
			}
			catch (Exception ex)
			{
				Serilog.Log.Error(ex, "ValdetorDropdown: failed to add click-outside listener for trigger {TriggerId}", TriggerElementID);
			}
		}

		private async Task RemoveClickOutsideListenerAsync()
		{
			try
			{
				await JSRuntime.InvokeVoidAsync("removeClickOutsideListener");
			}
			catch (JSDisconnectedException)
			{
			}
			catch (Exception ex)
			{
				Serilog.Log.Error(ex, "ValdetorDropdown: failed to remove click-outside listener");
			}
		}

		public void Dispose()
		{
			// Dispose is synchronous, so the JS calls are started without awaiting them, and
			// exceptions thrown when they start are ignored.
			if (JSRuntime != null)
			{
				try
				{
					if (AutoElevate.HasValue && AutoElevate.Value)
					{
						JSRuntime.InvokeVoidAsync("disposeDropdownMenu");
					}
					JSRuntime.InvokeVoidAsync("removeClickOutsideListener");
				}
				catch (Exception)
				{
				}
			}
			_dotNetRef?.Dispose();
		}
	}
}
