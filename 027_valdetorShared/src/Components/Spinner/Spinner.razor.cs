/*
 * Renders a spinner div that is hidden through CSS visibility rather than removed, followed by an
 * optional label div styled with LabelCssClass.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace valdetor.Shared.Components.Spinner;

public class Spinner : ComponentBase
{
    [Parameter]
    public bool Visible { get; set; }

    [Parameter]
    public string Label { get; set; }

    [Parameter]
    public string LabelCssClass { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Because visibility:hidden is used instead of skipping the element, the spinner keeps its
        // layout space when Visible is false.
        string visibility = Visible ? "visible" : "hidden";

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "spinner-border spinner-border-xl");
        builder.AddAttribute(2, "role", "status");
        builder.AddAttribute(3, "style", "color: #009688; visibility: " + visibility);
        builder.CloseElement();

        // The label div is emitted only for a non-empty Label, whatever Visible is.
        if (!string.IsNullOrEmpty(Label))
        {
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", LabelCssClass);
            builder.AddContent(6, Label);
            builder.CloseElement();
        }
    }
}
