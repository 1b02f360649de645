using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace valdetor.Super.ProcessMap;

/// <summary>
/// A wrapper component that renders its child content within a positioned div,
/// allowing the child to determine its own width based on content.
/// </summary>
public class ProcessEdgeLabelWrapper : ComponentBase
{
    /// <summary>
    /// The map we are rendering the element on.
    /// </summary>
    [CascadingParameter] public ProcessMiningMapV303? ProcessMap { get; set; }

    /// <summary>
    /// The edge component that contains the label
    /// </summary>
    [Parameter] public EdgeComponent? EdgeComponent { get; set; }

    /// <summary>
    /// Z-Index of edge label
    /// </summary>
    private int _zIndex = 30;
    /// <summary>
    /// OnInitialized copies ZIndex into StyleText, so a later change shows only after the next
    /// hover or leave.
    /// </summary>
    public int ZIndex { get => _zIndex; set => _zIndex = value; }

    /// <summary>
    /// Indicates if we are hiding the edge
    /// </summary>
    public bool EdgeHidden { get; private set; } = false;

    /// <summary>
    /// stle text to add the label
    /// </summary>
    public string? StyleText { get; private set; }

    protected override void OnInitialized()
    {
        StyleText = $"z-index:{ZIndex}"; // default value.
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            if (ProcessMap != null)
            {
                // Registering only on the first render adds each label to the map once.
                await ProcessMap.AddRenderedLabels(this);
            }
        }
    }

    /// <summary>
     /// Update color of group edge
     /// </summary>
     /// <param name="color">The color to add to the group edge</param>
    public async Task UpdateGroupEdgeColor(string? color, int? zIndex, bool callback = true)
    {
        try
        {
            if (EdgeComponent != null)
            {
                EdgeComponent.UpdateEdgeColor(color, zIndex);
            }

            if (callback)
            {
                // Passing callback false updates the edge without notifying subscribers. The color
                // passed on can be null even though the Action takes string.
                OnUpdateEdgeColor?.Invoke(color);
            }
        }
        catch (Exception ex)
        {
            if (ProcessMap != null)
            {
                await ProcessMap.ThrowErrorException(ex);
            }
        }
    }

    public Action<string> OnUpdateEdgeColor { get; set; }

    /// <summary>
    /// Update width of group edge
    /// </summary>
    /// <param name="strokeWidth">The stroke width to apply to the group edge</param>
    public void SetGroupEdgeWidth(double strokeWidth)
    {
        if (EdgeComponent != null)
        {
            EdgeComponent.SetEdgeWidth(strokeWidth);
        }

        StateHasChanged();
    }

    private async Task HandleHightlightEdge(bool hovering)
    {
        try
        {
            if (hovering)
            {
                // On hover the label goes one level above ZIndex to draw over neighbouring labels,
                // and the edge gets ZIndex. On leave the edge gets null.
                StyleText = $"z-index:{ZIndex + 1};";
                await UpdateGroupEdgeColor(EdgeComponent?.HoverColor, ZIndex, true);
            }
            else
            {
                StyleText = $"z-index:{ZIndex}";
                await UpdateGroupEdgeColor(EdgeComponent?.Color, null, true);
            }
        }
        catch (Exception ex)
        {
            if (ProcessMap != null)
            {
                await ProcessMap.ThrowErrorException(ex);
            }
        }
    }

    /// <summary>
    /// Show or hide edge based on value of isHidden flag
    /// </summary>
    /// <param name="isHidden">if true, hide edge. If false, show edge</param>
    public void SetEdgeVisiblity(bool isHidden = false)
    {
        EdgeHidden = isHidden;
        EdgeComponent?.SetEdgeVisiblity(EdgeHidden);
        StateHasChanged();
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // A hidden edge renders nothing, including its child content and pointer handlers.
        if (!EdgeHidden)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "tw-absolute tw-left-1/2 tw-top-1/2 tw-transform tw--translate-x-1/2 tw--translate-y-1/2 panzoom-exclude tw-cursor-pointer");
            // The label is centred on the merged edge's midpoint. Example: midpoint (120,40) with
            // the default style gives "left:120px; top:40px;z-index:30". A missing midpoint leaves
            // the values empty.
            __builder.AddAttribute(2, "style", $"left:{EdgeComponent?.MergedEdge?.MidPoint?.X}px; top:{EdgeComponent?.MergedEdge?.MidPoint?.Y}px;{StyleText}");
            // An EventCallback created with this as receiver re-renders the component after the
            // handler, which is how the StyleText changes show without StateHasChanged.
            __builder.AddAttribute(3, "onpointerenter", EventCallback.Factory.Create<PointerEventArgs>(this, () => HandleHightlightEdge(true)));
            __builder.AddAttribute(4, "onpointerleave", EventCallback.Factory.Create<PointerEventArgs>(this, () => HandleHightlightEdge(false)));
            // The wrapper cascades itself with IsFixed, so descendants can reach it but are not
            // re-rendered when it changes.
            __builder.OpenComponent<CascadingValue<ProcessEdgeLabelWrapper>>(5);
            __builder.AddAttribute(6, "Value", this);
            __builder.AddAttribute(7, "IsFixed", true);
            __builder.AddAttribute(8, "ChildContent", (RenderFragment)(childBuilder =>
            {
                childBuilder.AddContent(9, ChildContent);
            }));
            __builder.CloseComponent();
            __builder.CloseElement();
        }
    }

    /// <summary>
    /// The content to be rendered inside the wrapper.
    /// </summary>
    [Parameter] public RenderFragment? ChildContent { get; set; }
}
