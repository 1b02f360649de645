using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace valdetor.BlockViews.Visualization.Shared;

/// <summary>
/// A container component that wraps an SVG element with pan and zoom functionality.
/// Provides mouse wheel zoom, drag-to-pan, and optional control buttons.
/// </summary>
public class PanZoomSvgContainer : ComponentBase, IAsyncDisposable
{
    [Inject]
    private IJSRuntime JsRuntime { get; set; } = null!;

    /// <summary>
    /// The child content (SVG element) to wrap with pan-zoom functionality.
    /// </summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// The width of the SVG content in pixels.
    /// </summary>
    [Parameter]
    public double? Width { get; set; }

    /// <summary>
    /// The height of the SVG content in pixels.
    /// </summary>
    [Parameter]
    public double? Height { get; set; }

    /// <summary>
    /// The minimum height of the container.
    /// </summary>
    [Parameter]
    public string MinHeight { get; set; } = "400px";

    /// <summary>
    /// The maximum height of the container (optional).
    /// </summary>
    [Parameter]
    public string? MaxHeight { get; set; }

    /// <summary>
    /// Whether to show zoom control buttons (Zoom In, Zoom Out, Reset).
    /// </summary>
    [Parameter]
    public bool ShowControls { get; set; } = true;

    /// <summary>
    /// Whether to automatically fit the content to the container on initialization.
    /// </summary>
    [Parameter]
    public bool AutoFit { get; set; } = true;

    /// <summary>
    /// Additional CSS class for the container.
    /// </summary>
    [Parameter]
    public string? ContainerClass { get; set; }

    /// <summary>
    /// Unique element ID for the pan-zoom wrapper.
    /// </summary>
    private readonly string _elementId = $"panzoom-{Guid.NewGuid():N}";

    /// <summary>
    /// Reference to the JavaScript module.
    /// </summary>
    private IJSObjectReference? _superPanzoomModule;

    /// <summary>
    /// Whether the component has been initialized.
    /// </summary>
    private bool _initialized;

    /// <summary>
    /// Gets the combined container style.
    /// </summary>
    private string ContainerStyle
    {
        get
        {
            // MinHeight is always emitted; max-height is added only for a non-empty MaxHeight,
            // e.g. "min-height: 400px; max-height: 800px".
            var styles = new List<string> { $"min-height: {MinHeight}" };
            if (!string.IsNullOrEmpty(MaxHeight))
            {
                styles.Add($"max-height: {MaxHeight}");
            }
            return string.Join("; ", styles);
        }
    }

    /// <summary>
    /// Gets the wrapper style.
    /// </summary>
    private string WrapperStyle => "cursor: grab;";

    /// <summary>
    /// Gets the inner content style, optionally with fixed dimensions.
    /// </summary>
    private string ContentStyle
    {
        get
        {
            var styles = new List<string>();
            // Width and Height are optional; when both are null the style is empty and the content
            // sizes itself.
            if (Width.HasValue) styles.Add(FormattableString.Invariant($"width: {Width.Value}px"));
            if (Height.HasValue) styles.Add(FormattableString.Invariant($"height: {Height.Value}px"));
            return string.Join("; ", styles);
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pan-zoom-svg-container tw-relative tw-w-full tw-h-full");
        builder.AddAttribute(2, "style", ContainerStyle);

        if (ShowControls)
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "tw-absolute tw-top-2 tw-right-2 tw-z-10 tw-flex tw-gap-1 tw-bg-background tw-rounded tw-shadow tw-p-1");

            builder.OpenElement(5, "button");
            builder.AddAttribute(6, "type", "button");
            builder.AddAttribute(7, "class", "tw-px-2 tw-py-1 tw-text-sm tw-bg-containerwrapper-alternate hover:tw-bg-containerwrapper tw-rounded");
            builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ZoomIn));
            builder.AddAttribute(9, "title", "Zoom In");
            builder.AddContent(10, "+");
            builder.CloseElement();

            // Sequence numbers skip 11 and 18 but stay constant per call site, which is what
            // Blazor's diffing relies on.
            builder.OpenElement(12, "button");
            builder.AddAttribute(13, "type", "button");
            builder.AddAttribute(14, "class", "tw-px-2 tw-py-1 tw-text-sm tw-bg-containerwrapper-alternate hover:tw-bg-containerwrapper tw-rounded");
            builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ZoomOut));
            builder.AddAttribute(16, "title", "Zoom Out");
            builder.AddContent(17, "-");
            builder.CloseElement();

            builder.OpenElement(19, "button");
            builder.AddAttribute(20, "type", "button");
            builder.AddAttribute(21, "class", "tw-px-2 tw-py-1 tw-text-sm tw-bg-containerwrapper-alternate hover:tw-bg-containerwrapper tw-rounded");
            builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetZoom));
            builder.AddAttribute(23, "title", "Reset");
            builder.AddContent(24, "Reset");
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "tw-w-full tw-h-full tw-overflow-hidden");
        builder.AddAttribute(27, "style", WrapperStyle);

        // This div carries the id the JS module targets; its top-left transform origin keeps
        // scaling anchored at the content's corner.
        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "id", _elementId);
        builder.AddAttribute(30, "class", "tw-origin-top-left");

        builder.OpenElement(31, "div");
        builder.AddAttribute(32, "style", ContentStyle);
        builder.AddContent(33, ChildContent);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The JS module can only find the wrapper div by id once it exists in the DOM, so setup waits
    /// for the first render and runs only once.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            await InitializePanZoomAsync();
        }
    }

    private async Task InitializePanZoomAsync()
    {
        try
        {
            // Importing the module and initializing are both inside one try, so a failed import or
            // init is logged and leaves _initialized false, which turns every zoom button into a
            // no-op.
            _superPanzoomModule = await JsRuntime.InvokeAsync<IJSObjectReference>(
                "import", "./_content/valdetor.Super.ProcessMap/js/superpanzoom.js");

            if (_superPanzoomModule != null)
            {
                // _elementId is generated once per instance and reused for every later call, so
                // the JS side can keep separate state for several containers on one page.
                await _superPanzoomModule.InvokeVoidAsync("initializePanZoom", _elementId, AutoFit);
                _initialized = true;
            }
        }
        catch (Exception ex)
        {
            valdetor.SuperLogging.Log.Error(ex, $"Failed to initialize pan/zoom for {_elementId}");
        }
    }

    private async Task ZoomIn()
    {
        // Clicks that arrive before initialization finishes, or after it failed, return without
        // calling into JS.
        if (!_initialized || _superPanzoomModule == null) return;
        try
        {
            await _superPanzoomModule.InvokeVoidAsync("panZoomIn", _elementId);
        }
        catch (Exception)
        {
            // Ignore errors
        }
    }

    private async Task ZoomOut()
    {
        if (!_initialized || _superPanzoomModule == null) return;
        try
        {
            await _superPanzoomModule.InvokeVoidAsync("panZoomOut", _elementId);
        }
        catch (Exception)
        {
            // Ignore errors
        }
    }

    private async Task ResetZoom()
    {
        if (!_initialized || _superPanzoomModule == null) return;
        try
        {
            await _superPanzoomModule.InvokeVoidAsync("panZoomReset", _elementId);
        }
        catch (Exception)
        {
            // Ignore errors
        }
    }

    /// <summary>
    /// The JS state is disposed first and the module reference second, each in its own try, so a
    /// failure in the first step does not skip releasing the module.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        try
        {
            if (_initialized && _superPanzoomModule != null)
            {
                await _superPanzoomModule.InvokeVoidAsync("disposePanZoom", _elementId);
            }
        }
        catch (JSDisconnectedException)
        {
            // Expected when navigating away quickly
        }
        catch (Exception)
        {
            // Ignore other cleanup errors
        }

        // This second block catches only JSDisconnectedException, so any other error from
        // releasing the module propagates out of DisposeAsync.
        try
        {
            if (_superPanzoomModule != null)
            {
                await _superPanzoomModule.DisposeAsync();
            }
        }
        catch (JSDisconnectedException)
        {
            // Expected when navigating away quickly
        }
    }
}
