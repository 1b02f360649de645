/*
 * Renders one activity as an SVG group: a rounded rectangle placed by a translate transform, a
 * label centered inside it and an optional native title tooltip. The label is shortened to a
 * maximum length, and its color is set to black or white from the fill color's luminance so it
 * stays readable.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace valdetor.BlockViews.Visualization.Shared;

/// <summary>
/// A reusable Blazor component that renders a BPMN activity node as an SVG rect with centered text.
/// </summary>
public class SvgActivityNode : ComponentBase
{
    [Parameter]
    public double X { get; set; }

    [Parameter]
    public double Y { get; set; }

    [Parameter]
    public double Width { get; set; } = 100;

    [Parameter]
    public double Height { get; set; } = 30;

    [Parameter]
    public string Label { get; set; } = "";

    [Parameter]
    public double CornerRadius { get; set; } = 4;

    [Parameter]
    public string BorderColor { get; set; } = "#9CA3AF";

    [Parameter]
    public double BorderWidth { get; set; } = 1;

    [Parameter]
    public double FontSize { get; set; } = 11;

    [Parameter]
    public string? BackgroundColor { get; set; }

    [Parameter]
    public string? TooltipText { get; set; }

    [Parameter]
    public int? MaxLabelLength { get; set; }

    private string ResolvedBackgroundColor => BackgroundColor ?? "#E5E7EB";
    private string TextColor => GetTextColorForBackground(ResolvedBackgroundColor);
    /// <summary>
    /// A null MaxLabelLength means 15 characters; zero or a negative value turns truncation off,
    /// because TruncateText returns the text unchanged for it.
    /// </summary>
    private int EffectiveMaxLength => MaxLabelLength ?? 15;
    private string DisplayText => TruncateText(Label, EffectiveMaxLength);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "g");
        // Child coordinates are relative to X,Y, so the text below is centered at Width/2,
        // Height/2; invariant formatting keeps a period as the decimal separator.
        builder.AddAttribute(1, "transform", System.FormattableString.Invariant($"translate({X},{Y})"));

        builder.OpenElement(2, "rect");
        builder.AddAttribute(3, "width", System.FormattableString.Invariant($"{Width}"));
        builder.AddAttribute(4, "height", System.FormattableString.Invariant($"{Height}"));
        builder.AddAttribute(5, "rx", CornerRadius);
        builder.AddAttribute(6, "ry", CornerRadius);
        builder.AddAttribute(7, "fill", ResolvedBackgroundColor);
        builder.AddAttribute(8, "stroke", BorderColor);
        builder.AddAttribute(9, "stroke-width", BorderWidth);
        builder.CloseElement();

        builder.OpenElement(11, "text");
        builder.AddAttribute(12, "x", System.FormattableString.Invariant($"{Width / 2}"));
        builder.AddAttribute(13, "y", System.FormattableString.Invariant($"{Height / 2}"));
        builder.AddAttribute(14, "text-anchor", "middle");
        builder.AddAttribute(15, "dominant-baseline", "middle");
        builder.AddAttribute(16, "fill", TextColor);
        builder.AddAttribute(17, "font-size", FontSize);
        builder.AddContent(18, DisplayText);
        builder.CloseElement();

        if (!string.IsNullOrEmpty(TooltipText))
        {
            builder.OpenElement(19, "title");
            builder.AddContent(20, TooltipText);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private static string TruncateText(string? text, int maxLength)
    {
        if (string.IsNullOrEmpty(text))
            return "";

        if (maxLength <= 0)
            return text;

        // The tail is replaced with two dots so the result is exactly maxLength characters: with
        // maxLength 15, a 20-character label keeps its first 13 characters plus "..".
        if (text.Length > maxLength)
        {
            return text[..(maxLength - 2)] + "..";
        }

        return text;
    }

    private static string GetTextColorForBackground(string? backgroundColor)
    {
        if (string.IsNullOrEmpty(backgroundColor))
            return "#000000";

        try
        {
            // FromHtml accepts hex strings and named colors; any string it can't parse throws and
            // gets black text from the catch below.
            var color = System.Drawing.ColorTranslator.FromHtml(backgroundColor);
            return IsDarkBackground(color) ? "#FFFFFF" : "#000000";
        }
        catch
        {
            return "#000000";
        }
    }

    private static bool IsDarkBackground(System.Drawing.Color color)
    {
        // Weighted channel sum on a 0–255 scale: the default fill #E5E7EB gives 0.299*229 +
        // 0.587*231 + 0.114*235 ≈ 230.9, which is not below 128, so the label is black.
        double luminance = (0.299 * color.R) + (0.587 * color.G) + (0.114 * color.B);
        return luminance < 128;
    }
}
