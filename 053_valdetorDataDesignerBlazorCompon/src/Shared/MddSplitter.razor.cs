/*
 * Lays out two panels separated by a drag bar, side by side or stacked, using flex layout.
 * Resizing and collapsing are done in browser script through the mddSplitter JavaScript object.
 * After the first render, OnAfterRenderAsync passes the element ids and size limits to
 * mddSplitter.init and marks the instance initialized. ToggleCollapseAsync and DisposeAsync only
 * talk to the script once that flag is set. The minimum sizes, orientation and collapse settings
 * reach the script only at that first call.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Microsoft.JSInterop.Infrastructure;

namespace valdetor.DataDesigner.Blazor.Components.Shared
{
    public class MddSplitter : ComponentBase, IAsyncDisposable
    {
        /// <summary>
        /// Each id gets a fresh GUID in N format, 32 hex digits with no hyphens, so several
        /// splitters on one page never share element ids in the script lookups.
        /// </summary>
        private readonly string _containerId = $"mdd-splitter-{Guid.NewGuid():N}";
        private readonly string _barId = $"mdd-bar-{Guid.NewGuid():N}";
        private readonly string _panel1Id = $"mdd-panel1-{Guid.NewGuid():N}";
        private readonly string _panel2Id = $"mdd-panel2-{Guid.NewGuid():N}";
        /// <summary>
        /// This flag is set only after init has completed, so a toggle or dispose that comes before
        /// then skips the script call.
        /// </summary>
        private bool _initialized;

        [Inject]
        public required IJSRuntime JSRuntime { get; set; }

        [Parameter]
        public MddSplitterOrientation Orientation { get; set; }

        /// <summary>
        /// This is used as a raw CSS flex-basis value, so any CSS length such as "20%" or "250px"
        /// works here.
        /// </summary>
        [Parameter]
        public string Panel1Size { get; set; } = "20%";

        [Parameter]
        public int Panel1MinSize { get; set; } = 150;

        [Parameter]
        public int Panel2MinSize { get; set; } = 300;

        [Parameter]
        public int BarSize { get; set; } = 4;

        [Parameter]
        public bool Collapsible { get; set; } = false;

        [Parameter]
        public int CollapseThreshold { get; set; } = 50;

        [Parameter]
        public RenderFragment? Panel1 { get; set; }

        [Parameter]
        public RenderFragment? Panel2 { get; set; }

        /// <summary>
        /// Init waits for the first render because the script needs the container, bar and panel
        /// elements to already exist in the DOM.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                var orientation = Orientation == MddSplitterOrientation.Vertical ? "vertical" : "horizontal";
                await JSRuntime.InvokeVoidAsync(
                    "mddSplitter.init",
                    _containerId, _barId, _panel1Id, _panel2Id,
                    orientation, Panel1MinSize, Panel2MinSize,
                    Collapsible, CollapseThreshold);
                _initialized = true;
            }
        }

        /// <summary>
        /// Returns false without calling the script when the splitter is not yet initialized.
        /// Otherwise it returns whatever boolean mddSplitter.toggleCollapse gives back.
        /// </summary>
        public async Task<bool> ToggleCollapseAsync()
        {
            if (!_initialized)
                return false;
            return await JSRuntime.InvokeAsync<bool>("mddSplitter.toggleCollapse", _containerId);
        }

        /// <summary>
        /// The script cleanup runs only if init ran. A JSDisconnectedException is swallowed because
        /// the browser side is already gone, so there is nothing left to clean up.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            if (_initialized)
            {
                try
                {
                    await JSRuntime.InvokeVoidAsync("mddSplitter.dispose", _containerId);
                }
                catch (JSDisconnectedException)
                {
                    // Circuit disconnected, ignore
                }
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // Container
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "id", _containerId);
            __builder.AddAttribute(2, "class", $"tw-flex {OrientationClass} tw-w-full tw-h-full tw-overflow-hidden");

            // First panel
            __builder.OpenElement(3, "div");
            __builder.AddAttribute(4, "id", _panel1Id);
            __builder.AddAttribute(5, "class", "tw-overflow-auto");
            // flex-shrink 0 keeps the first panel at its basis, while the second panel grows with
            // flex-1 to fill the rest. Its zero minimum width and height let it shrink below its
            // content's size.
            __builder.AddAttribute(6, "style", $"flex-basis: {Panel1Size}; flex-shrink: 0;");
            __builder.AddContent(7, Panel1);
            __builder.CloseElement();

            // Drag bar
            __builder.AddMarkupContent(8, "\r\n    ");
            __builder.OpenElement(9, "div");
            __builder.AddAttribute(10, "id", _barId);
            __builder.AddAttribute(11, "class", BarClasses);
            __builder.AddAttribute(12, "style", BarStyle);
            __builder.CloseElement();

            // Second panel
            __builder.AddMarkupContent(13, "\r\n    ");
            __builder.OpenElement(14, "div");
            __builder.AddAttribute(15, "id", _panel2Id);
            __builder.AddAttribute(16, "class", "tw-flex-1 tw-overflow-hidden tw-min-w-0 tw-min-h-0");
            __builder.AddContent(17, Panel2);
            __builder.CloseElement();

            __builder.CloseElement(); // container
        }

        /// <summary>
        /// Horizontal places the panels side by side in a row; any other value stacks them in a
        /// column.
        /// </summary>
        private string OrientationClass => Orientation == MddSplitterOrientation.Horizontal ? "tw-flex-row" : "tw-flex-col";

        private string BarClasses
        {
            get
            {
                var cursorClass = Orientation == MddSplitterOrientation.Horizontal ? "tw-cursor-col-resize" : "tw-cursor-row-resize";
                return $"tw-bg-neutral-700 hover:tw-bg-neutral-500 tw-transition-colors tw-flex-shrink-0 {cursorClass}";
            }
        }

        /// <summary>
        /// The bar's thickness runs along the split axis. For example, with BarSize 4 and
        /// Horizontal orientation the style is "width: 4px; min-width: 4px;", and the min-width
        /// keeps the flex layout from squeezing it.
        /// </summary>
        private string BarStyle => Orientation == MddSplitterOrientation.Horizontal
            ? $"width: {BarSize}px; min-width: {BarSize}px;"
            : $"height: {BarSize}px; min-height: {BarSize}px;";
    }
}
