/*
 * Renders the icon strip and pop-up action menu in a dashboard or notebook panel's header, and
 * turns clicks on them into session-bus events, navigation or panel deletion. BuildRenderTree
 * draws the icons (analysis link, description, image export and a policy-gated menu button), and
 * draws the menu inside a full-size SuperDialog while DropdownVisible is set. A menu click stores
 * the mouse position, reloads the related dashboards and renders the menu hidden. When the dialog
 * raises OnOpenDialog, GetMenuDimensions measures the menu through JS interop and
 * CalculatePopupPosition rewrites MenuStyle so the menu fits in the viewport.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using valdetor.BlockViews.CommonViews.Process;
using valdetor.ComponentBus;
using valdetor.Engine.Blocks;
using valdetor.Engine.Blocks.Selectors;
using valdetor.Studio.Shared.Resources;
using valdetor.Shared.Enums;
using valdetor.Shared.Events;
using valdetor.Shared.Models;
using valdetor.Shared.Services;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Popup;
#nullable enable

namespace valdetor.Studio.Shared.Components.Dashboard;

public class PanelHeaderComponent : ComponentBase {
	/// <summary>
	/// Shared Tailwind classes for menu rows; the bordered variant adds a top border and is used
	/// for each Remove row, separating it from the items above.
	/// </summary>
	private const string MenuItemClass = "tw-w-full tw-cursor-pointer tw-flex tw-items-center tw-justify-between tw-px-4 tw-py-2 hover:tw-text-headertext-hover";
	private const string MenuItemBorderedClass = "tw-w-full tw-cursor-pointer tw-flex tw-items-center tw-justify-between tw-px-4 tw-py-2 hover:tw-text-headertext-hover tw-border-t-2";
	private const string MenuItemTextClass = "tw-flex-1 tw-px-3";

	[CascadingParameter]
	public required ValdetorApplicationState ApplicationState { get; set; }

	[Parameter]
	public bool ReadOnlyMode { get; set; }

	[Parameter]
	public EDashboardType DashboardType { get; set; }

	[Parameter]
	public DashboardBlock? DashboardBlock { get; set; }
	
	[Parameter]
	public Guid DashboardId { get; set; }
	
	[Parameter]
	public ValdetorDashboard? Dashboard { get; set; }
	
	[Parameter]
	public ValdetorNotebook? Notebook { get; set; }

	[Parameter]
	public DashboardPanelBase? Panel { get; set; }
	
	[Parameter]
	public Guid NotebookId { get; set; }
	
	[Parameter]
	public string PanelDragHandleClass { get; set; }
	
	[Parameter]
	public int X { get; set; }
	
	[Parameter]
	public int Y { get; set; }
	
	[Parameter]
	public bool Debug { get; set; }
	
	[Parameter]
	public bool Error { get; set; }

	[Parameter]
	public Guid? PanelReferenceId { get; set; }

	[Inject]
	public required ISessionBus SessionBus { get; set; }
	
	[Inject]
	public required NavigationManager Navigator { get; set; }

	[Inject]
	public required MessageService MessageService { get; set; }

	[Inject]
	public required IJSRuntime JSRuntime { get; set; }

	[Inject]
	public required IStringLocalizer<SharedResources> L { get; set; }

	/// <summary>
	/// Toggled by mouseover/mouseout on the "go to dashboard" row and its links; controls whether
	/// the list of related dashboards is drawn.
	/// </summary>
	public bool RelatedDropdownVisible { get; set; }
	/// <summary>
	/// Filled by GetRelatedDashboards on each menu click and read while rendering the notebook
	/// menu; starts as an empty list so the Any() check never meets an unset list.
	/// </summary>
	private List<ValdetorDashboard> RelatedDashboards { get; set; }
	public bool DropdownVisible { get; private set; }

	/// <summary>
	/// Unique per instance (set in OnInitialized) and rendered as the menu element's id, which
	/// GetMenuDimensions passes to getElementRect to measure that element.
	/// </summary>
	public string PanelHeaderId { get; set; }
	
	/// <summary>
	/// Both flags are computed once in OnInitialized, so later changes to the URL or to
	/// PanelReferenceId do not update them.
	/// </summary>
	public bool HidePanelIcons { get; private set; }
	public bool ShowExportButton { get; private set; }

	/// <summary>
	/// Client coordinates of the click that opened the menu; they position the menu until it has
	/// been measured.
	/// </summary>
	public double MenuPositionX {
		get;
		private set;
	}

	public double MenuPositionY {
		get;
		private set;
	}
	
	/// <summary>
	/// Inline CSS for the menu: first the click point with visibility hidden, then the fitted
	/// left/top/bottom/right values from GetMenuDimensions.
	/// </summary>
	public string MenuStyle { get; private set; }
	/// <summary>
	/// CSS placing the related-dashboards submenu beside the menu; CalculatePopupPosition sets it
	/// to "right:100%" when the menu overflows the right edge so the submenu opens to the left
	/// instead.
	/// </summary>
	public string RenderSubMenuPosition { get; private set; }

	/// <summary>
	/// True only when the block's data selector is a SelectorMultiColumns; it gates the "edit
	/// selector" menu row in both menu variants.
	/// </summary>
	public bool IsSelectorMultiColumns =>
		DashboardBlock?.DataSelector is SelectorMultiColumns;

	/// <summary>
	/// Runs once per component instance, before the first render.
	/// </summary>
	protected override void OnInitialized () {
		RelatedDashboards = [];
		PanelHeaderId = $"panel-header-{Guid.NewGuid()}";
		HidePanelIcons = CheckIfIsolatedViewerPage();
		// Export is offered only for a real reference id; null and Guid.Empty both hide the
		// button, and ExportAsImage repeats the same check.
		ShowExportButton = PanelReferenceId != null && PanelReferenceId != Guid.Empty;
	}

	private void ExportAsImage() {
		if (PanelReferenceId != null && PanelReferenceId != Guid.Empty) {
			// The export itself is done by whichever subscriber handles this event on the session
			// bus; this component only publishes the panel reference.
			SessionBus.Publish(new TriggerPanelExportImageEvent { PanelReferenceId = PanelReferenceId.Value });
		}
	}

	/// <summary>
	/// Matches any path that begins with "/viewer" regardless of case, so "/Viewer/abc?x=1" hides
	/// the header icons; the check uses path plus query of the absolute URI.
	/// </summary>
	public bool CheckIfIsolatedViewerPage() {
		return Navigator.ToAbsoluteUri(Navigator.Uri).PathAndQuery.StartsWith("/viewer", StringComparison.OrdinalIgnoreCase);
	}
	
	/// <summary>
	/// The null guards throw inside the try, so a missing Dashboard or Panel is reported to the
	/// user through MessageService like any error from the delete itself.
	/// </summary>
	private async Task RemovePanel() {
		try {
			ArgumentNullException.ThrowIfNull(Dashboard, nameof(Dashboard));
			ArgumentNullException.ThrowIfNull(Panel, nameof(Panel));
			await ApplicationState.DeleteDashboardPanel(Panel, Dashboard);
		} catch (Exception e) {
			MessageService.ShowError(e);
		}
	}

	/// <summary>
	/// Publishes an edit request carrying dashboard, panel and notebook ids; DashboardId and
	/// NotebookId are passed as given, even when one is Guid.Empty.
	/// </summary>
	private void EditPanel() {
		try {
			ArgumentNullException.ThrowIfNull(Panel, nameof(Panel));
			SessionBus.Publish(
				new EditDashbaordPanelEvent {
					DashboardId = DashboardId,
					PanelId = Panel.Id,
					NotebookId = NotebookId
				});
		} catch (Exception e) {
			MessageService.ShowError(e);
		}
	}

	/// <summary>
	/// Needs both Panel and DashboardBlock; if either is null the thrown ArgumentNullException is
	/// shown as an error instead of publishing.
	/// </summary>
	private void EditSelector() {
		try {
			ArgumentNullException.ThrowIfNull(Panel, nameof(Panel));
			ArgumentNullException.ThrowIfNull(DashboardBlock, nameof(DashboardBlock));
			SessionBus.Publish(
				new EditSelectorEvent {
					DashboardId = DashboardId,
					PanelId = Panel.Id,
					NotebookId = NotebookId,
					DashboardBlock = DashboardBlock
				});
		} catch (Exception e) {
			MessageService.ShowError(e);
		}
	}

	/// <summary>
	/// Does nothing for an empty NotebookId. The relative "analysis/{id}" path is resolved by
	/// NavigationManager against the app's base URI.
	/// </summary>
	private void NavigateToAnalysis() {
		if (NotebookId != Guid.Empty) {
			Navigator.NavigateTo($"analysis/{NotebookId}");
		}
	}

	/// <summary>
	/// Each click toggles the menu, so a second click on the icon closes it. Related dashboards are
	/// recomputed on every click, and the style keeps the menu invisible at the click point until
	/// GetMenuDimensions has measured and repositioned it.
	/// </summary>
	private void HandleMenuClicked(MouseEventArgs mouseEventArgs) {
		MenuPositionX = mouseEventArgs.ClientX;
		MenuPositionY = mouseEventArgs.ClientY;
		RelatedDashboards = GetRelatedDashboards();
		MenuStyle = $"left:{MenuPositionX}px;top:{MenuPositionY}px;visibility: hidden;";
		DropdownVisible = !DropdownVisible;
	}
	
	/// <summary>
	/// Calls the page's getElementRect and getViewport JS functions by name. If either returns
	/// null, MenuStyle keeps visibility hidden and the menu stays invisible. On success the new
	/// style has no visibility rule, which reveals the menu at the fitted position.
	/// </summary>
	private async Task GetMenuDimensions() {
		var objectRect = await JSRuntime.InvokeAsync<ElementRect>("getElementRect", PanelHeaderId);
		if (objectRect != null) {
			var dimension = await JSRuntime.InvokeAsync<SuperDocumentViewport>("getViewport");
			if (dimension != null) {
				var position = CalculatePopupPosition(objectRect, dimension);
				MenuStyle = $"left:{position.Left}px;top:{position.Top}px;bottom:{position.Bottom}px;right:{position.Right}px;";
			}
		}
	}

	/// <summary>
	/// Passes the current Panel, which may be null, to whatever handles the dashboard selector
	/// event.
	/// </summary>
	private void OpenDashboardSelector() {
		SessionBus.Publish(
			new OpenDashboardSelectorEvent {
				PanelBase = Panel
			});
	}

	/// <summary>
	/// Opens the source notebook read-only, with the panel title as the "navigate from" label and a
	/// single notebook entity link; nothing happens when Notebook is null.
	/// </summary>
	internal void OpenReadNotebook() {
		if (Notebook != null) {
			SessionBus.Publish(
				new OpenReadOnlyNotebookDialogEvent {
					Notebook = Notebook,
					NavigateFromTitle = Panel?.Title,
					EntityLinks = [
						(EntityTypeEnum.Notebook, Notebook.NotebookId)
					]
				});
		}
	}

	/// <summary>
	/// Sends the panel's description and title to be shown; the icon that triggers this is drawn
	/// only when the description is not blank.
	/// </summary>
	internal void OpenDescription() {
		if (Panel != null) {
			SessionBus.Publish(
				new OpenDashboardPanelDescriptionEvent {
					Description = Panel.Description,
					Title = Panel.Title
				});
		}
	}

	/// <summary>
	/// Finds every dashboard in the current project that has a panel whose InputBlockId equals this
	/// block's BlockId, then sorts them by Name. Without a DashboardBlock it returns an empty list,
	/// so the "go to dashboard" row is not drawn.
	/// </summary>
	private List<ValdetorDashboard>? GetRelatedDashboards() {
		if (DashboardBlock != null) {
			var dashboards = ApplicationState.GetCurrentProjectDashboardsOrdered()
				.Where(d => d.DashboardPanels
					.Any(x => x.InputBlockId == DashboardBlock.BlockId))
				.ToList();

			if (dashboards == null) {
				return null;
			}

			return dashboards
				.OrderBy(x => x.Name)
				.ToList();
		}
		return new List<ValdetorDashboard>();
	}

	/// <summary>
	/// Works on the measured rect of the rendered menu. If the whole rect is inside the viewport it
	/// returns the rect's own left/top. Otherwise it anchors each overflowing side to the opposite
	/// viewport edge and falls back to the original top or left for any axis left unset. Example
	/// with a 1000x800 viewport and rect left 900, top 100, width 200, height 150: the right edge
	/// overflows (1100 &gt; 1000), so right = 1000 - 900 = 100, the submenu flips to "right:100%",
	/// and top falls back to 100.
	/// </summary>
	private PopupPosition CalculatePopupPosition(ElementRect elementRect, SuperDocumentViewport elementViewport) {
			 // Default submenu side, reset on each measurement so a flip from an earlier opening
			 // does not persist.
			 RenderSubMenuPosition = "left:100%";
	    var popupWidth = elementRect.Width;
	    var popupHeight = elementRect.Height;
	    var popupTop = elementRect.Top;
	    var popupLeft = elementRect.Left;

	    var topExceed = popupTop < 0;
	    // Overflow tests compare the rect's edges with the viewport's client size; negative top or
	    // left means the menu starts above or left of the visible area.
	    var bottomExceed = popupTop + popupHeight > elementViewport.ClientHeight;
	    var leftExceed = popupLeft < 0;
	    var rightExceed = popupLeft + popupWidth > elementViewport.ClientWidth;

	    if (!topExceed && !bottomExceed && !leftExceed && !rightExceed) {
		    return new PopupPosition { Left = popupLeft, Top = popupTop };
	    }

	    double? top = null, bottom = null, right = null, left = null;

	    if (topExceed) {
		    top = elementViewport.ClientHeight - elementRect.Bottom + elementRect.Height / 2;
	    }

	    // Example: viewport height 800 and rect top 700, height 150 overflow the bottom (850 >
	    // 800), giving bottom = 800 - 700 - 75 = 25, so the menu is anchored 25px above the
	    // viewport's bottom edge.
	    if (bottomExceed) {
		    bottom = elementViewport.ClientHeight - elementRect.Top - elementRect.Height / 2;
	    }

	    if (leftExceed) {
		    left = elementViewport.ClientWidth - elementRect.Top + elementRect.Width;
		    RenderSubMenuPosition = "left:100%";
	    }

	    if (rightExceed) {
		    right = elementViewport.ClientWidth - elementRect.Left;
		    RenderSubMenuPosition = "right:100%";
	    }

	    // If neither vertical side overflowed, the top stays where the menu was measured; the same
	    // fallback follows for the horizontal axis.
	    if (top == null && bottom == null) {
		    top = popupTop;
	    }

	    if (left == null && right == null) {
		    left = popupLeft;
	    }

	    return new PopupPosition {
		    Left = left,
		    Top = top,
		    Bottom = bottom,
		    Right = right,
	    };
    }

	/// <summary>
	/// Sequence numbers are literal constants tied to each source position so Blazor's diff can
	/// match elements between renders; they must stay unique and unchanged when editing this
	/// method.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder builder) {
		// In the isolated viewer page no header icons are drawn, so the menu button, and with it
		// the dropdown, cannot be opened from here.
		if (!HidePanelIcons) {
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "tw-flex tw-items-center tw-justify-end tw-space-x-3 tw-p-2");

			// The analysis icon is shown only when the panel's notebook is not the notebook's own
			// dashboard; a notebook with no NotebookDashboard compares null against the id and so
			// also shows it.
			if (Notebook != null && Dashboard != null
				&& Notebook.NotebookDashboard?.DashboardId != Dashboard.DashboardId) {
				builder.OpenElement(2, "svg");
				builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenReadNotebook));
				builder.AddAttribute(4, "xmlns", "http://www.w3.org/2000/svg");
				builder.AddAttribute(5, "viewBox", "0 0 24 24");
				builder.AddAttribute(6, "fill", "currentColor");
				builder.AddAttribute(7, "class", "tw-w-3.5 tw-h-3.5 tw-shrink-0 tw-cursor-pointer");
				builder.OpenElement(8, "title");
				builder.AddContent(9, L["Dashboard.Panel.ViewAnalysis"]);
				builder.CloseElement();
				builder.AddMarkupContent(10, "<path d=\"M6.188 8.719c.439-.439.926-.801 1.444-1.087 2.887-1.591 6.589-.745 8.445 2.069l-2.246 2.245c-.644-1.469-2.243-2.305-3.834-1.949-.599.134-1.168.433-1.633.898l-4.304 4.306c-1.307 1.307-1.307 3.433 0 4.74 1.307 1.307 3.433 1.307 4.74 0l1.327-1.327c1.207.479 2.501.67 3.779.575l-2.929 2.929c-2.511 2.511-6.582 2.511-9.093 0s-2.511-6.582 0-9.093l4.304-4.306zm6.836-6.836l-2.929 2.929c1.277-.096 2.572.096 3.779.574l1.326-1.326c1.307-1.307 3.433-1.307 4.74 0 1.307 1.307 1.307 3.433 0 4.74l-4.305 4.305c-1.311 1.311-3.44 1.3-4.74 0-.303-.303-.564-.68-.727-1.051l-2.246 2.245c.236.358.481.667.796.982.812.812 1.846 1.417 3.036 1.704 1.542.371 3.194.166 4.613-.617.518-.286 1.005-.648 1.444-1.087l4.304-4.305c2.512-2.511 2.512-6.582.001-9.093-2.511-2.51-6.581-2.51-9.092 0z\"></path>");
				builder.CloseElement();
			}

			// Blank or whitespace-only descriptions hide the description icon.
			if (!string.IsNullOrWhiteSpace(Panel?.Description)) {
				builder.OpenElement(11, "svg");
				builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenDescription));
				builder.AddAttribute(13, "clip-rule", "evenodd");
				builder.AddAttribute(14, "fill-rule", "evenodd");
				builder.AddAttribute(15, "stroke-linejoin", "round");
				builder.AddAttribute(16, "stroke-miterlimit", "2");
				builder.AddAttribute(17, "viewBox", "0 0 24 24");
				builder.AddAttribute(18, "xmlns", "http://www.w3.org/2000/svg");
				builder.AddAttribute(19, "fill", "currentColor");
				builder.AddAttribute(20, "class", "tw-w-4 tw-h-4 tw-shrink-0 tw-cursor-pointer");
				builder.OpenElement(21, "title");
				builder.AddContent(22, L["Dashboard.Panel.ViewDescription"]);
				builder.CloseElement();
				builder.AddMarkupContent(23, "<path d=\"m15.985 17.031c-1.479 1.238-3.384 1.985-5.461 1.985-4.697 0-8.509-3.812-8.509-8.508s3.812-8.508 8.509-8.508c4.695 0 8.508 3.812 8.508 8.508 0 2.078-.747 3.984-1.985 5.461l4.749 4.75c.146.146.219.338.219.531 0 .587-.537.75-.75.75-.192 0-.384-.073-.531-.22zm-5.461-13.53c-3.868 0-7.007 3.14-7.007 7.007s3.139 7.007 7.007 7.007c3.866 0 7.007-3.14 7.007-7.007s-3.141-7.007-7.007-7.007zm.741 8.499h-4.5c-.414 0-.75.336-.75.75s.336.75.75.75h4.5c.414 0 .75-.336.75-.75s-.336-.75-.75-.75zm3-2.5h-7.5c-.414 0-.75.336-.75.75s.336.75.75.75h7.5c.414 0 .75-.336.75-.75s-.336-.75-.75-.75zm0-2.5h-7.5c-.414 0-.75.336-.75.75s.336.75.75.75h7.5c.414 0 .75-.336.75-.75s-.336-.75-.75-.75z\" fill-rule=\"nonzero\"></path>");
				builder.CloseElement();
			}

			if (ShowExportButton) {
				builder.OpenElement(24, "svg");
				builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ExportAsImage));
				builder.AddAttribute(26, "xmlns", "http://www.w3.org/2000/svg");
				builder.AddAttribute(27, "fill", "none");
				builder.AddAttribute(28, "viewBox", "0 0 24 24");
				builder.AddAttribute(29, "stroke-width", "2");
				builder.AddAttribute(30, "stroke", "currentColor");
				builder.AddAttribute(31, "class", "tw-w-4 tw-h-4 tw-shrink-0 tw-cursor-pointer");
				builder.OpenElement(32, "title");
				builder.AddContent(33, L["Dashboard.Panel.ExportAsImage"]);
				builder.CloseElement();
				builder.AddMarkupContent(34, "<path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M6.827 6.175A2.31 2.31 0 0 1 5.186 7.23c-.38.054-.757.112-1.134.175C2.999 7.58 2.25 8.507 2.25 9.574V18a2.25 2.25 0 0 0 2.25 2.25h15A2.25 2.25 0 0 0 21.75 18V9.574c0-1.067-.75-1.994-1.802-2.169a47.865 47.865 0 0 0-1.134-.175 2.31 2.31 0 0 1-1.64-1.055l-.822-1.316a2.192 2.192 0 0 0-1.736-1.039 48.774 48.774 0 0 0-5.232 0 2.192 2.192 0 0 0-1.736 1.039l-.821 1.316Z\"></path>\r\n<path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M16.5 12.75a4.5 4.5 0 1 1-9 0 4.5 4.5 0 0 1 9 0ZM18.75 10.5h.008v.008h-.008V10.5Z\"></path>");
				builder.CloseElement();
			}

			// The menu button is wrapped in AuthorizeView, so only users who satisfy the
			// "AnalysisManagePolicy" policy see it; other users get the other icons but no menu.
			builder.OpenComponent<AuthorizeView>(35);
			builder.AddComponentParameter(36, "Policy", "AnalysisManagePolicy");
			builder.AddAttribute(37, "Authorized", (RenderFragment<AuthenticationState>)(context => menuIconBuilder => {
				menuIconBuilder.OpenElement(38, "svg");
				menuIconBuilder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleMenuClicked));
				menuIconBuilder.AddAttribute(40, "clip-rule", "evenodd");
				menuIconBuilder.AddAttribute(41, "fill", "currentColor");
				menuIconBuilder.AddAttribute(42, "fill-rule", "evenodd");
				menuIconBuilder.AddAttribute(43, "stroke-linejoin", "round");
				menuIconBuilder.AddAttribute(44, "stroke-miterlimit", "2");
				menuIconBuilder.AddAttribute(45, "viewBox", "0 0 24 24");
				menuIconBuilder.AddAttribute(46, "xmlns", "http://www.w3.org/2000/svg");
				menuIconBuilder.AddAttribute(47, "class", "tw-w-5 tw-h-5 tw-shrink-0 tw-cursor-pointer");
				menuIconBuilder.AddMarkupContent(48, "<path d=\"m16.5 11.995c0-1.242 1.008-2.25 2.25-2.25s2.25 1.008 2.25 2.25-1.008 2.25-2.25 2.25-2.25-1.008-2.25-2.25zm-6.75 0c0-1.242 1.008-2.25 2.25-2.25s2.25 1.008 2.25 2.25-1.008 2.25-2.25 2.25-2.25-1.008-2.25-2.25zm-6.75 0c0-1.242 1.008-2.25 2.25-2.25s2.25 1.008 2.25 2.25-1.008 2.25-2.25 2.25-2.25-1.008-2.25-2.25z\"></path>");
				menuIconBuilder.CloseElement();
			}));
			builder.CloseComponent();

			builder.CloseElement();
		}

		// The dropdown is a full-size SuperDialog in empty-popup mode without a close button; its
		// OnOpenDialog callback triggers the measurement that makes the menu visible.
		if (DropdownVisible) {
			builder.OpenComponent<SuperDialog>(49);
			builder.AddComponentParameter(50, "Width", "100%");
			builder.AddComponentParameter(51, "Height", "100%");
			builder.AddComponentParameter(52, "HideCloseButton", true);
			builder.AddComponentParameter(53, "IsDialogShown", true);
			builder.AddComponentParameter(54, "EmptyPopupMode", true);
			builder.AddComponentParameter(55, "OnOpenDialog", EventCallback.Factory.Create(this, GetMenuDimensions));
			builder.AddAttribute(56, "EmptyContainerContent", (RenderFragment)(menuBuilder => {
				menuBuilder.OpenElement(57, "div");
				menuBuilder.AddAttribute(58, "class", "tw-w-full tw-h-full tw-relative");
				// The full-size backdrop closes the menu on any click; clicks on menu rows bubble
				// up to it too, so choosing an item also closes the menu after its handler runs.
				menuBuilder.AddAttribute(59, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { DropdownVisible = false; }));

				menuBuilder.OpenElement(60, "div");
				// This id must stay on the menu element itself, because GetMenuDimensions measures
				// the element with this id to fit it into the viewport.
				menuBuilder.AddAttribute(61, "id", PanelHeaderId);
				menuBuilder.AddAttribute(62, "class", "tw-absolute tw-bg-background tw-min-w-max tw-rounded-lg tw-shadow-lg tw-border tw-font-Poppins tw-text-sm tw-text-headertext");
				menuBuilder.AddAttribute(63, "style", MenuStyle);

				// A panel in error state offers only Remove, whatever the dashboard type.
				if (Error) {
					menuBuilder.OpenElement(64, "div");
					menuBuilder.AddAttribute(65, "class", MenuItemBorderedClass);
					menuBuilder.AddAttribute(66, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RemovePanel));
					menuBuilder.AddMarkupContent(67, "<i class=\"fas fa-trash-alt tw-p-1\"></i>\r\n");
					menuBuilder.OpenElement(68, "div");
					menuBuilder.AddAttribute(69, "class", MenuItemTextClass);
					menuBuilder.AddContent(70, L["Common.Remove"]);
					menuBuilder.CloseElement();
					menuBuilder.CloseElement();
				} else {
					// Dashboard panels get view-analysis, edit, optional edit-selector and remove
					// rows; notebook panels get add-to-dashboard, optional go-to-dashboard, edit,
					// optional edit-selector and remove rows. Any other type renders an empty menu
					// box.
					switch (DashboardType) {
						case EDashboardType.Dashboard:
							menuBuilder.OpenElement(71, "div");
							menuBuilder.AddAttribute(72, "class", MenuItemClass);
							menuBuilder.AddAttribute(73, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigateToAnalysis));
							menuBuilder.AddMarkupContent(74, "<i class=\"fas fa-chart-line tw-p-1\"></i>\r\n");
							menuBuilder.OpenElement(75, "div");
							menuBuilder.AddAttribute(76, "class", MenuItemTextClass);
							menuBuilder.AddContent(77, L["Dashboard.Panel.ViewAnalysis"]);
							menuBuilder.CloseElement();
							menuBuilder.CloseElement();

							menuBuilder.OpenElement(78, "div");
							menuBuilder.AddAttribute(79, "class", MenuItemClass);
							menuBuilder.AddAttribute(80, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, EditPanel));
							menuBuilder.AddMarkupContent(81, "<i class=\"fas fa-pencil-alt tw-p-1\"></i>\r\n");
							menuBuilder.OpenElement(82, "div");
							menuBuilder.AddAttribute(83, "class", MenuItemTextClass);
							menuBuilder.AddContent(84, L["Common.Edit"]);
							menuBuilder.CloseElement();
							menuBuilder.CloseElement();

							if (IsSelectorMultiColumns) {
								menuBuilder.OpenElement(85, "div");
								menuBuilder.AddAttribute(86, "class", MenuItemClass);
								menuBuilder.AddAttribute(87, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, EditSelector));
								menuBuilder.AddMarkupContent(88, "<i class=\"fas fa-sliders-h tw-p-1\"></i>\r\n");
								menuBuilder.OpenElement(89, "div");
								menuBuilder.AddAttribute(90, "class", MenuItemTextClass);
								menuBuilder.AddContent(91, L["Dashboard.Panel.EditSelector"]);
								menuBuilder.CloseElement();
								menuBuilder.CloseElement();
							}

							menuBuilder.OpenElement(92, "div");
							menuBuilder.AddAttribute(93, "class", MenuItemBorderedClass);
							menuBuilder.AddAttribute(94, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RemovePanel));
							menuBuilder.AddMarkupContent(95, "<i class=\"fas fa-trash-alt tw-p-1\"></i>\r\n");
							menuBuilder.OpenElement(96, "div");
							menuBuilder.AddAttribute(97, "class", MenuItemTextClass);
							menuBuilder.AddContent(98, L["Common.Remove"]);
							menuBuilder.CloseElement();
							menuBuilder.CloseElement();
							break;

						case EDashboardType.Notebook:
							menuBuilder.OpenElement(99, "div");
							menuBuilder.AddAttribute(100, "class", MenuItemClass);
							menuBuilder.AddAttribute(101, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenDashboardSelector));
							menuBuilder.AddMarkupContent(102, "<i class=\"fas fa-plus tw-p-1\"></i>\r\n");
							menuBuilder.OpenElement(103, "div");
							menuBuilder.AddAttribute(104, "class", MenuItemTextClass);
							menuBuilder.AddContent(105, L["Dashboard.Panel.AddToDashboard"]);
							menuBuilder.CloseElement();
							menuBuilder.CloseElement();

							// RelatedDashboards was loaded when the menu was opened, so dashboards
							// added later appear only after the menu is reopened.
							if (RelatedDashboards.Any()) {
								menuBuilder.OpenElement(106, "div");
								menuBuilder.AddAttribute(107, "class", "tw-relative tw-flex");

								menuBuilder.OpenElement(108, "div");
								menuBuilder.AddAttribute(109, "class", MenuItemClass);
								// The same mouseover/mouseout pair is also set on each link below,
								// so moving the pointer from this row into the submenu keeps the
								// list visible.
								menuBuilder.AddAttribute(110, "onmouseover", EventCallback.Factory.Create<MouseEventArgs>(this, () => { RelatedDropdownVisible = true; }));
								menuBuilder.AddAttribute(111, "onmouseout", EventCallback.Factory.Create<MouseEventArgs>(this, () => { RelatedDropdownVisible = false; }));
								menuBuilder.AddMarkupContent(112, "<i class=\"fas fa-directions tw-p-1\"></i>\r\n");
								menuBuilder.OpenElement(113, "div");
								menuBuilder.AddAttribute(114, "class", MenuItemTextClass);
								menuBuilder.AddContent(115, L["Dashboard.Panel.GoToDashboard"]);
								menuBuilder.CloseElement();
								menuBuilder.CloseElement();

								if (RelatedDropdownVisible) {
									menuBuilder.OpenElement(116, "div");
									menuBuilder.AddAttribute(117, "class", "tw-absolute tw-flex tw-flex-col  tw-bg-background tw-min-w-max tw-rounded-r-lg tw-shadow-lg tw-z-50");
									// Holds the side chosen by CalculatePopupPosition; before the
									// first measurement it is still unset and no position style is
									// applied.
									menuBuilder.AddAttribute(118, "style", RenderSubMenuPosition);

									// One NavLink per related dashboard, in the name order from
									// GetRelatedDashboards, each linking to that dashboard's page
									// by id.
									foreach (var dashboard in RelatedDashboards) {
										menuBuilder.OpenComponent<NavLink>(119);
										menuBuilder.AddComponentParameter(120, "class", "tw-w-full tw-cursor-pointer tw-bg-background tw-min-w-max tw-font-Poppins tw-text-sm tw-text-secondary");
										menuBuilder.AddComponentParameter(121, "href", $"dashboards/{dashboard.DashboardId}");
										menuBuilder.AddComponentParameter(122, "onmouseover", EventCallback.Factory.Create<MouseEventArgs>(this, () => { RelatedDropdownVisible = true; }));
										menuBuilder.AddComponentParameter(123, "onmouseout", EventCallback.Factory.Create<MouseEventArgs>(this, () => { RelatedDropdownVisible = false; }));
										// Each link's ChildContent lambda captures its own loop
										// variable, so every link shows the name of its own
										// dashboard.
										menuBuilder.AddAttribute(124, "ChildContent", (RenderFragment)(linkBuilder => {
											linkBuilder.OpenElement(125, "div");
											linkBuilder.AddAttribute(126, "class", "tw-flex tw-items-center tw-justify-between tw-px-4 tw-py-2 hover:tw-text-headertext-hover");
											linkBuilder.AddMarkupContent(127, "<svg class=\"object-contain tw-h-5 tw-p-1\" width=\"25\" height=\"25\" viewBox=\"0 0 25 25\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\"><path d=\"M23.0469 13.2812H14.4531C13.8059 13.2812 13.2812 13.8059 13.2812 14.4531V23.0469C13.2812 23.6941 13.8059 24.2188 14.4531 24.2188H23.0469C23.6941 24.2188 24.2188 23.6941 24.2188 23.0469V14.4531C24.2188 13.8059 23.6941 13.2812 23.0469 13.2812Z\" fill=\"currentColor\"></path>\r\n<path d=\"M10.5469 13.2812H1.95312C1.30592 13.2812 0.78125 13.8059 0.78125 14.4531V23.0469C0.78125 23.6941 1.30592 24.2188 1.95312 24.2188H10.5469C11.1941 24.2188 11.7188 23.6941 11.7188 23.0469V14.4531C11.7188 13.8059 11.1941 13.2812 10.5469 13.2812Z\" fill=\"currentColor\"></path>\r\n<path d=\"M23.0469 0.78125H14.4531C13.8059 0.78125 13.2812 1.30592 13.2812 1.95312V10.5469C13.2812 11.1941 13.8059 11.7188 14.4531 11.7188H23.0469C23.6941 11.7188 24.2188 11.1941 24.2188 10.5469V1.95312C24.2188 1.30592 23.6941 0.78125 23.0469 0.78125Z\" fill=\"currentColor\"></path>\r\n<path d=\"M10.5469 0.78125H1.95312C1.30592 0.78125 0.78125 1.30592 0.78125 1.95312V10.5469C0.78125 11.1941 1.30592 11.7188 1.95312 11.7188H10.5469C11.1941 11.7188 11.7188 11.1941 11.7188 10.5469V1.95312C11.7188 1.30592 11.1941 0.78125 10.5469 0.78125Z\" fill=\"currentColor\"></path></svg>\r\n");
											linkBuilder.OpenElement(128, "div");
											linkBuilder.AddAttribute(129, "class", MenuItemTextClass);
											linkBuilder.AddContent(130, dashboard.Name);
											linkBuilder.CloseElement();
											linkBuilder.CloseElement();
										}));
										menuBuilder.CloseComponent();
									}

									menuBuilder.CloseElement();
								}

								menuBuilder.CloseElement();
							}

							menuBuilder.OpenElement(131, "div");
							menuBuilder.AddAttribute(132, "class", MenuItemClass);
							menuBuilder.AddAttribute(133, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, EditPanel));
							menuBuilder.AddMarkupContent(134, "<i class=\"fas fa-pencil-alt tw-p-1\"></i>\r\n");
							menuBuilder.OpenElement(135, "div");
							menuBuilder.AddAttribute(136, "class", MenuItemTextClass);
							menuBuilder.AddContent(137, L["Common.Edit"]);
							menuBuilder.CloseElement();
							menuBuilder.CloseElement();

							if (IsSelectorMultiColumns) {
								menuBuilder.OpenElement(138, "div");
								menuBuilder.AddAttribute(139, "class", MenuItemClass);
								menuBuilder.AddAttribute(140, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, EditSelector));
								menuBuilder.AddMarkupContent(141, "<i class=\"fas fa-sliders-h tw-p-1\"></i>\r\n");
								menuBuilder.OpenElement(142, "div");
								menuBuilder.AddAttribute(143, "class", MenuItemTextClass);
								menuBuilder.AddContent(144, L["Dashboard.Panel.EditSelector"]);
								menuBuilder.CloseElement();
								menuBuilder.CloseElement();
							}

							// The Remove row uses the bordered class so it is set apart from the
							// edit actions above it.
							menuBuilder.OpenElement(145, "div");
							menuBuilder.AddAttribute(146, "class", MenuItemBorderedClass);
							menuBuilder.AddAttribute(147, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RemovePanel));
							menuBuilder.AddMarkupContent(148, "<i class=\"fas fa-trash-alt tw-p-1\"></i>\r\n");
							menuBuilder.OpenElement(149, "div");
							menuBuilder.AddAttribute(150, "class", MenuItemTextClass);
							menuBuilder.AddContent(151, L["Common.Remove"]);
							menuBuilder.CloseElement();
							menuBuilder.CloseElement();
							break;
					}
				}

				// The two closes end the positioned menu box and then the full-size backdrop
				// opened at the start of EmptyContainerContent.
				menuBuilder.CloseElement();
				menuBuilder.CloseElement();
			}));
			builder.CloseComponent();
		}
	}
}
