/*
 * Renders a thin progress bar as an outer progress div wrapping one progress-bar div. The inner
 * div's width and styling are set from the two parameters.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace valdetor.Shared.Components.ProgressBar;

public class ProgressBar : ComponentBase
{
    [Parameter]
    public int Progress { get; set; }

    [Parameter]
    public bool Indefinite { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        string barClass = Indefinite ? "progress-bar-striped progress-bar-animated" : "";
        // When Indefinite is set, the bar fills the full width and gets the striped, animated
        // classes. Otherwise Progress is written unchanged as a percentage, so 40 gives width:40%.
        int width = Indefinite ? 100 : Progress;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "progress");
        builder.AddAttribute(2, "style", "height: 0.7rem");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "progress-bar " + barClass);
        builder.AddAttribute(5, "role", "progressbar");
        builder.AddAttribute(6, "style", "width:" + width.ToString() + "%; height: 0.7rem;");
        builder.AddAttribute(7, "aria-valuenow", "100");
        builder.AddAttribute(8, "aria-valuemin", "0");
        builder.AddAttribute(9, "aria-valuemax", "100");
        builder.CloseElement();

        builder.CloseElement();
    }
}
