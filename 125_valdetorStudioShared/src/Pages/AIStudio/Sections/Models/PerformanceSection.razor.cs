/*
 * Renders a model performance dashboard from constant markup, localized labels and fixed figures.
 * At the top is a header with a title and two drop-downs. Below it, a trend chart sits beside a
 * side panel of metric, distribution, health and action cards. It holds no state and reads only
 * the localizer, so each render produces the same tree apart from the label texts. BuildRenderTree
 * lays out the header above a row holding the chart and the panel. Each Render and Add helper
 * wraps its output in a region, so its own sequence numbers start at zero without clashing with
 * the caller's.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using valdetor.Studio.Shared.Resources;

namespace valdetor.Studio.Shared.Pages.AIStudio.Sections.Models;

/// <summary>
/// AI Studio Models Performance Section
/// Displays model performance metrics, trends, and alerts
/// </summary>
public class PerformanceSection : ComponentBase
{
    /// <summary>
    /// Set by the injector before the first render; default! only silences the nullable warning.
    /// </summary>
    [Inject] private IStringLocalizer<SharedResources> L { get; set; } = default!;

    /// <summary>
    /// Class lists shared by the helpers and cards, so every select box and card in the section
    /// looks the same.
    /// </summary>
    private const string SelectClass = "tw-px-3 tw-py-2 tw-rounded-lg tw-border tw-border-headertext/20 tw-bg-background tw-text-sm tw-text-headertext";
    private const string CardClass = "tw-p-4 tw-rounded-lg tw-border tw-border-headertext/10 tw-bg-containerwrapper";
    private const string CardTitleClass = "tw-text-sm tw-font-semibold tw-text-headertext tw-mb-3";
    /// <summary>
    /// Dots are absolutely placed inside the chart area by inline left and bottom percentages, so
    /// this class carries size, colour and position mode but no coordinates.
    /// </summary>
    private const string DotClass = "tw-absolute tw-w-3 tw-h-3 tw-rounded-full tw-bg-success tw-border-2 tw-border-white";

    /// <summary>
    /// AddMarkupContent emits these constants as raw HTML, so they hold only fixed text and no
    /// localized or user-supplied values.
    /// </summary>
    private const string HeaderIconMarkup =
        "<div class=\"tw-w-10 tw-h-10 tw-rounded-lg tw-bg-primary/10 tw-flex tw-items-center tw-justify-center\">" +
        "<i class=\"fas fa-heartbeat tw-text-lg tw-text-primary\"></i></div>";

    /// <summary>
    /// The y axis runs from 60% at the bottom to 100% at the top in five evenly spaced labels, so
    /// each quarter of the height is 10 points. The dashed threshold at bottom 25% therefore marks
    /// 70%, and a dot at bottom 68% sits near 87%. Polyline points use the 0–100 viewBox with y
    /// counted from the top, so point 5,32 lands on the dot at left 5%, bottom 68%.
    /// preserveAspectRatio none stretches the viewBox to the box so line and dots agree, and
    /// non-scaling-stroke keeps the line thin while it stretches.
    /// </summary>
    private const string TrendChartMarkup =
        "<div class=\"tw-flex-1 tw-p-6 tw-rounded-lg tw-border tw-border-headertext/10 tw-bg-containerwrapper\">" +
        "<div class=\"tw-flex tw-h-full\">" +
        "<div class=\"tw-flex tw-flex-col tw-justify-between tw-text-xs tw-text-bodytext tw-pr-3\">" +
        "<span>100%</span> <span>90%</span> <span>80%</span> <span>70%</span> <span>60%</span></div>" +
        "<div class=\"tw-flex-1 tw-relative tw-border-l tw-border-b tw-border-headertext/20\">" +
        "<div class=\"tw-absolute tw-w-full tw-border-t tw-border-dashed tw-border-warning\" style=\"bottom: 25%\"></div>" +
        "<span class=\"tw-absolute tw-right-0 tw-text-xs tw-text-warning\" style=\"bottom: 25%\">Threshold</span>" +
        "<div class=\"" + DotClass + "\" style=\"left: 5%; bottom: 68%\"></div>" +
        "<div class=\"" + DotClass + "\" style=\"left: 20%; bottom: 70%\"></div>" +
        "<div class=\"" + DotClass + "\" style=\"left: 35%; bottom: 65%\"></div>" +
        "<div class=\"" + DotClass + "\" style=\"left: 50%; bottom: 72%\"></div>" +
        "<div class=\"" + DotClass + "\" style=\"left: 65%; bottom: 68%\"></div>" +
        "<div class=\"" + DotClass + "\" style=\"left: 80%; bottom: 70%\"></div>" +
        "<div class=\"" + DotClass + " tw-ring-4 tw-ring-success/20\" style=\"left: 95%; bottom: 68%\"></div>" +
        "<svg class=\"tw-absolute tw-inset-0 tw-w-full tw-h-full\" preserveAspectRatio=\"none\" viewBox=\"0 0 100 100\">" +
        "<polyline fill=\"none\" stroke=\"rgb(var(--color-success))\" stroke-width=\"0.5\" points=\"5,32 20,30 35,35 50,28 65,32 80,30 95,32\" vector-effect=\"non-scaling-stroke\"></polyline></svg>" +
        "</div></div>" +
        "<div class=\"tw-flex tw-justify-between tw-text-xs tw-text-bodytext tw-mt-2 tw-pl-8\">" +
        "<span>Mon</span> <span>Tue</span> <span>Wed</span> <span>Thu</span> <span>Fri</span> <span>Sat</span> <span>Sun</span></div>" +
        "<div class=\"tw-mt-4 tw-pt-4 tw-border-t tw-border-headertext/10 tw-flex tw-justify-between tw-text-sm\">" +
        "<span class=\"tw-text-bodytext\">Current: <span class=\"tw-font-semibold tw-text-success\">87.3%</span></span> " +
        "<span class=\"tw-text-bodytext\">Avg (7d): <span class=\"tw-font-semibold tw-text-headertext\">86.8%</span></span> " +
        "<span class=\"tw-text-bodytext\">Trend: <span class=\"tw-font-semibold tw-text-success\">Stable</span></span></div>" +
        "</div>";

    /// <summary>
    /// Each bar's inline width equals its printed percentage, and 34% plus 66% make 100%, so the
    /// two bars together account for one full track.
    /// </summary>
    private const string DistributionMarkup =
        "<div class=\"tw-space-y-3\">" +
        "<div><div class=\"tw-flex tw-justify-between tw-text-sm tw-mb-1\"><span class=\"tw-text-bodytext\">Breach</span> " +
        "<span class=\"tw-text-danger tw-font-medium\">34%</span></div>" +
        "<div class=\"tw-h-3 tw-bg-headertext/10 tw-rounded-full tw-overflow-hidden\"><div class=\"tw-h-full tw-bg-danger tw-rounded-full\" style=\"width: 34%\"></div></div></div>" +
        "<div><div class=\"tw-flex tw-justify-between tw-text-sm tw-mb-1\"><span class=\"tw-text-bodytext\">No Breach</span> " +
        "<span class=\"tw-text-success tw-font-medium\">66%</span></div>" +
        "<div class=\"tw-h-3 tw-bg-headertext/10 tw-rounded-full tw-overflow-hidden\"><div class=\"tw-h-full tw-bg-success tw-rounded-full\" style=\"width: 66%\"></div></div></div>" +
        "</div>";

    private const string ConfidenceMarkup =
        "<div class=\"tw-mt-3 tw-pt-3 tw-border-t tw-border-headertext/10 tw-text-sm tw-text-bodytext\">" +
        "Confidence avg: <span class=\"tw-font-medium tw-text-headertext\">78%</span></div>";

    /// <summary>
    /// An icon-only button; because it has no text, it can stay raw markup.
    /// </summary>
    private const string SettingsButtonMarkup =
        "<button class=\"tw-px-4 tw-py-2 tw-border tw-border-headertext/20 tw-text-headertext tw-rounded-lg tw-text-sm tw-font-medium hover:tw-bg-headertext/5\">" +
        "<i class=\"fas fa-cog\"></i></button>";

    /// <summary>
    /// The outer column stacks the header over a row. Only that row flexes and hides overflow, so
    /// the chart and the fixed-width side panel share the remaining height.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-h-full tw-p-6 tw-space-y-6");
        RenderHeader(builder, 2);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "tw-flex tw-flex-1 tw-space-x-6 tw-overflow-hidden");
        RenderTrend(builder, 5);
        RenderSidePanel(builder, 6);
        builder.CloseElement();

        builder.CloseElement();
    }

    private void RenderHeader(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-flex tw-items-center tw-justify-between");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "tw-flex tw-items-center tw-space-x-3");
        builder.AddMarkupContent(4, HeaderIconMarkup);
        builder.OpenElement(5, "div");
        // The localizer's indexer returns a LocalizedString, which converts implicitly to its
        // Value string when it is passed to AddText.
        AddText(builder, 6, "h2", "tw-text-lg tw-font-semibold tw-text-headertext", L["AIStudio.Performance.Title"]);
        AddText(builder, 7, "p", "tw-text-sm tw-text-bodytext", L["AIStudio.Performance.Subtitle"]);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "tw-flex tw-space-x-3");
        // No option is marked selected, so the browser starts each drop-down on its first
        // argument.
        AddSelect(builder, 10, "SLA Breach Predictor", "Next Activity Model", "Duration Estimator");
        AddSelect(builder, 11, "Last 7 days", "Last 30 days", "Last 90 days");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseRegion();
    }

    private void RenderTrend(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-flex-1 tw-flex tw-flex-col tw-space-y-4");
        AddText(builder, 2, "h3", "tw-text-sm tw-font-semibold tw-text-headertext", L["AIStudio.Performance.PerformanceTrend"]);
        builder.AddMarkupContent(3, TrendChartMarkup);
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void RenderSidePanel(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-w-80 tw-flex tw-flex-col tw-space-y-4");

        // Metrics summary
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", CardClass);
        AddText(builder, 4, "h4", CardTitleClass, L["AIStudio.Performance.MetricsSummary"]);
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "tw-space-y-3");
        // Values arrive as preformatted strings and are printed as given; the class argument
        // colours only the value span, which is why accuracy alone uses the success colour.
        AddMetric(builder, 7, L["AIStudio.Performance.Predictions"], "tw-text-headertext", "15,847");
        AddMetric(builder, 8, L["Prediction.Accuracy"], "tw-text-success", "87.3%");
        AddMetric(builder, 9, L["Prediction.Precision"], "tw-text-headertext", "84.1%");
        AddMetric(builder, 10, L["Prediction.Recall"], "tw-text-headertext", "89.7%");
        AddMetric(builder, 11, L["Prediction.F1Score"], "tw-text-headertext", "86.8%");
        builder.CloseElement();
        builder.CloseElement();

        // Prediction distribution
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", CardClass);
        AddText(builder, 14, "h4", CardTitleClass, L["AIStudio.Performance.PredictionDistribution"]);
        builder.AddMarkupContent(15, DistributionMarkup);
        // Appended after the bars in the same card; its top border separates it from them.
        builder.AddMarkupContent(16, ConfidenceMarkup);
        builder.CloseElement();

        // Health alerts
        builder.OpenElement(17, "div");
        // This card swaps CardClass for a success-tinted border and background but keeps the
        // shared title style.
        builder.AddAttribute(18, "class", "tw-p-4 tw-rounded-lg tw-border tw-border-success/30 tw-bg-success/5");
        AddText(builder, 19, "h4", CardTitleClass, L["AIStudio.Performance.HealthAlerts"]);
        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "tw-space-y-2");
        AddHealthCheck(builder, 22, L["AIStudio.Performance.AccuracyAboveThreshold"]);
        AddHealthCheck(builder, 23, L["AIStudio.Performance.NoDriftDetected"]);
        AddHealthCheck(builder, 24, L["AIStudio.Performance.VolumeNormalRange"]);
        builder.CloseElement();
        builder.CloseElement();

        // Actions
        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "tw-flex tw-space-x-2");
        builder.OpenElement(27, "button");
        builder.AddAttribute(28, "class", "tw-flex-1 tw-px-4 tw-py-2 tw-bg-primary tw-text-white tw-rounded-lg tw-text-sm tw-font-medium hover:tw-bg-primary/90");
        // The export button is built from elements, not a markup constant, because its label is
        // localized and must go through AddContent, which encodes text.
        builder.AddMarkupContent(29, "<i class=\"fas fa-download tw-mr-2\"></i>");
        builder.AddContent(30, L["AIStudio.Performance.Export"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(31, SettingsButtonMarkup);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// The region gives each text element its own numbering, so callers can pass consecutive
    /// sequence numbers no matter how many frames the helper adds.
    /// </summary>
    private static void AddText(RenderTreeBuilder builder, int sequence, string element, string cssClass, string text)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, element);
        builder.AddAttribute(1, "class", cssClass);
        builder.AddContent(2, text);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Options have no value attribute, so each option's value is its text. Every option reuses
    /// sequence numbers 2 and 3, so the diff matches options by position. An empty options array
    /// yields an empty select.
    /// </summary>
    private static void AddSelect(RenderTreeBuilder builder, int sequence, params string[] options)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "select");
        builder.AddAttribute(1, "class", SelectClass);
        foreach (var option in options)
        {
            builder.OpenElement(2, "option");
            builder.AddContent(3, option);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// valueClass is appended after a space to the fixed weight class; for example
    /// "tw-text-success" gives "tw-font-medium tw-text-success".
    /// </summary>
    private static void AddMetric(RenderTreeBuilder builder, int sequence, string label, string valueClass, string value)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-flex tw-justify-between tw-text-sm");
        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "tw-text-bodytext");
        builder.AddContent(4, label);
        builder.CloseElement();
        builder.OpenElement(5, "span");
        builder.AddAttribute(6, "class", "tw-font-medium " + valueClass);
        builder.AddContent(7, value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Every item shows the same green check icon whatever its text says; only the label differs
    /// between calls.
    /// </summary>
    private static void AddHealthCheck(RenderTreeBuilder builder, int sequence, string text)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-flex tw-items-center tw-space-x-2 tw-text-sm");
        builder.AddMarkupContent(2, "<i class=\"fas fa-check-circle tw-text-success\"></i>");
        builder.OpenElement(3, "span");
        builder.AddAttribute(4, "class", "tw-text-bodytext");
        builder.AddContent(5, text);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }
}
