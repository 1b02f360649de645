/*
 * Renders a feature-impact explanation view as a Blazor component whose render tree is built by
 * hand. Two static tables of sample figures are turned into HTML strings once, during type
 * initialization, and each render inserts those cached strings as raw markup next to headings and
 * buttons. The two pickers come from a helper that wraps its elements in a region, so its sequence
 * numbers start over at zero. Only the title, subtitle, left column heading and button labels go
 * through the injected localizer; every other piece of text is fixed English.
 */
using System.Text;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace valdetor.Studio.Shared.Pages.AIStudio.Sections.Explain;

public class FeatureImpactSection : ComponentBase
{
    /// <summary>
    /// Shared by both pickers through AddSelect, so restyling one restyles the other.
    /// </summary>
    private const string SelectClass = "tw-px-3 tw-py-2 tw-rounded-lg tw-border tw-border-headertext/20 tw-bg-background tw-text-sm tw-text-headertext";
    private const string ColumnClass = "tw-w-1/2 tw-flex tw-flex-col tw-space-y-4";
    /// <summary>
    /// Opens a panel div that is left unclosed here; each markup builder starts from this string
    /// and must append the matching closing tag itself.
    /// </summary>
    private const string PanelOpen = "<div class=\"tw-flex-1 tw-p-4 tw-rounded-lg tw-border tw-border-headertext/10 tw-bg-containerwrapper tw-overflow-auto\">";

    /// <summary>
    /// Scores are display strings, and widths are bar lengths in percent, scaled so the top score
    /// is 100: 0.31 / 0.42 × 100 ≈ 73.8, shown as 74. Widths are not computed from scores, so
    /// editing one column means editing the other by hand.
    /// </summary>
    private static readonly (string Name, string Score, int Width)[] GlobalImpacts =
    {
        ("Time Since Start", "0.42", 100),
        ("Pending Activities", "0.31", 74),
        ("Customer Priority", "0.24", 57),
        ("Order Amount", "0.19", 45),
        ("Resource Load", "0.15", 36),
        ("Has Escalation", "0.12", 29),
        ("Day of Week", "0.08", 19),
        ("Region", "0.06", 14),
    };

    /// <summary>
    /// Increases picks the badge colour and side in BuildWaterfallMarkup. The base of 50% plus
    /// these changes gives 50 + 15 + 8 + 6 − 3 + 2 = 78, which matches the 78% written as fixed
    /// text in the heading and the final row; changing a row does not update those.
    /// </summary>
    private static readonly (string Label, string Change, bool Increases)[] CaseContributions =
    {
        ("+ Time Since Start: 36h", "+15%", true),
        ("+ Pending Activities: 4", "+8%", true),
        ("+ Customer Priority: High", "+6%", true),
        ("- Resource Load: Low", "-3%", false),
        ("+ Order Amount: $45K", "+2%", true),
    };

    /// <summary>
    /// Static initializers run in declaration order, so these two must stay below GlobalImpacts and
    /// CaseContributions; if they were moved above, the builders would read null arrays and the
    /// type initializer would throw.
    /// </summary>
    private static readonly string GlobalImpactMarkup = BuildGlobalImpactMarkup();
    private static readonly string WaterfallMarkup = BuildWaterfallMarkup();

    /// <summary>
    /// The framework sets this before the first render; null! only silences the nullable warning.
    /// </summary>
    [Inject]
    private Microsoft.Extensions.Localization.IStringLocalizer<Resources.SharedResources> L { get; set; } = null!;

    /// <summary>
    /// Sequence numbers are fixed literals tied to each call site, which lets the diff match frames
    /// across renders; they must stay unique and in increasing order within this method.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-h-full tw-p-6 tw-space-y-6");

        // Header with title and pickers
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "tw-flex tw-items-center tw-justify-between");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "tw-flex tw-items-center tw-space-x-3");
        builder.AddMarkupContent(6, "<div class=\"tw-w-10 tw-h-10 tw-rounded-lg tw-bg-primary/10 tw-flex tw-items-center tw-justify-center\"><i class=\"fas fa-chart-bar tw-text-lg tw-text-primary\"></i></div>");
        builder.OpenElement(7, "div");
        builder.OpenElement(8, "h2");
        builder.AddAttribute(9, "class", "tw-text-lg tw-font-semibold tw-text-headertext");
        builder.AddContent(10, L["AIStudio.FeatureImpact.Title"].Value);
        builder.CloseElement();
        builder.OpenElement(11, "p");
        builder.AddAttribute(12, "class", "tw-text-sm tw-text-bodytext");
        builder.AddContent(13, L["AIStudio.FeatureImpact.Subtitle"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "tw-flex tw-space-x-3");
        // Each picker takes a single sequence number here, because AddSelect numbers its own
        // children inside a region.
        AddSelect(builder, 16, "SLA Breach Predictor", "Activity Predictor", "Duration Estimator");
        AddSelect(builder, 17, "Case #12847", "Case #12850", "Case #12852");
        builder.CloseElement();
        builder.CloseElement();

        // Content columns
        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "tw-flex tw-flex-1 tw-space-x-6 tw-overflow-hidden");

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", ColumnClass);
        builder.OpenElement(22, "h3");
        builder.AddAttribute(23, "class", "tw-text-sm tw-font-semibold tw-text-headertext");
        builder.AddContent(24, L["AIStudio.FeatureImpact.SHAPGlobal"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(25, GlobalImpactMarkup);
        builder.CloseElement();

        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", ColumnClass);
        // Unlike the left heading, this heading is fixed text and repeats the case and percentage
        // from the waterfall data.
        builder.AddMarkupContent(28, "<h3 class=\"tw-text-sm tw-font-semibold tw-text-headertext\">Waterfall: Case #12847 (Prediction: 78% Breach)</h3>");
        builder.AddMarkupContent(29, WaterfallMarkup);

        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "tw-flex tw-space-x-3");
        builder.OpenElement(32, "button");
        builder.AddAttribute(33, "class", "tw-px-4 tw-py-2 tw-bg-primary tw-text-white tw-rounded-lg tw-text-sm tw-font-medium hover:tw-bg-primary/90");
        builder.AddMarkupContent(34, "<i class=\"fas fa-download tw-mr-2\"></i>");
        builder.AddContent(35, L["AIStudio.FeatureImpact.ExportAnalysis"].Value);
        builder.CloseElement();
        builder.OpenElement(36, "button");
        builder.AddAttribute(37, "class", "tw-px-4 tw-py-2 tw-border tw-border-headertext/20 tw-text-headertext tw-rounded-lg tw-text-sm tw-font-medium hover:tw-bg-headertext/5");
        builder.AddMarkupContent(38, "<i class=\"fas fa-eye tw-mr-2\"></i>");
        builder.AddContent(39, L["AIStudio.FeatureImpact.ViewAllCases"].Value);
        builder.CloseElement();
        builder.CloseElement();

        // Closes the right column, then the content row, then the root div opened first.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Emits a select element with one option per string, in argument order; with no strings the
    /// select is empty. The region allows the loop to reuse sequence numbers 2 and 3 for every
    /// option without clashing with the caller's numbers. No value or change handler is attached,
    /// so choosing an option changes nothing else on the page.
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
    /// Each row is a label-and-score line above a track whose inner bar is Width percent wide; the
    /// strings are appended exactly as they appear in the table.
    /// </summary>
    private static string BuildGlobalImpactMarkup()
    {
        var markup = new StringBuilder(PanelOpen).Append("<div class=\"tw-space-y-4\">");
        foreach (var (name, score, width) in GlobalImpacts)
        {
            markup.Append("<div><div class=\"tw-flex tw-justify-between tw-text-sm tw-mb-1\">")
                .Append("<span class=\"tw-text-headertext tw-font-medium\">").Append(name).Append("</span>")
                .Append("<span class=\"tw-text-primary tw-font-bold\">").Append(score).Append("</span></div>")
                .Append("<div class=\"tw-h-4 tw-bg-headertext/10 tw-rounded-full tw-overflow-hidden\">")
                .Append("<div class=\"tw-h-full tw-bg-primary tw-rounded-full\" style=\"width: ").Append(width).Append("%\"></div></div></div>");
        }
        // The first closing tag ends the list and the second ends the panel opened by PanelOpen.
        return markup.Append("</div></div>").ToString();
    }

    /// <summary>
    /// Lays out a base row at 50%, one row per contribution, a final 78% row, and then a summary
    /// paragraph, all inside one panel.
    /// </summary>
    private static string BuildWaterfallMarkup()
    {
        const string spacer = "<div class=\"tw-flex-1\"></div>";
        var markup = new StringBuilder(PanelOpen).Append("<div class=\"tw-space-y-3\">");

        markup.Append("<div class=\"tw-flex tw-items-center tw-py-2 tw-border-b tw-border-headertext/10\">")
            .Append("<span class=\"tw-w-40 tw-text-sm tw-text-bodytext\">Base value (avg)</span>")
            .Append("<div class=\"tw-flex-1 tw-flex tw-items-center tw-justify-center\"><div class=\"tw-px-4 tw-py-1 tw-bg-headertext/10 tw-rounded tw-text-sm tw-font-medium tw-text-headertext\">50%</div></div></div>");

        foreach (var (label, change, increases) in CaseContributions)
        {
            // Increases are styled as danger and decreases as success, since here a higher value
            // means a higher chance of breach.
            var badge = increases
                ? "<div class=\"tw-px-3 tw-py-1 tw-bg-danger/20 tw-text-danger tw-rounded tw-text-sm tw-font-medium\">" + change + "</div>"
                : "<div class=\"tw-px-3 tw-py-1 tw-bg-success/20 tw-text-success tw-rounded tw-text-sm tw-font-medium\">" + change + "</div>";

            markup.Append("<div class=\"tw-flex tw-items-center tw-py-2\">")
                .Append("<span class=\"tw-w-40 tw-text-sm tw-text-bodytext\">").Append(label).Append("</span>")
                .Append("<div class=\"tw-flex-1 tw-flex tw-items-center\">")
                .Append(increases ? spacer + badge : badge + spacer)
                .Append("</div></div>");
        }

        // The last Append in this chain closes the space-y-3 list, so the summary box below sits
        // in the panel but outside the list's spacing.
        markup.Append("<div class=\"tw-flex tw-items-center tw-py-2 tw-border-t tw-border-headertext/10 tw-mt-2\">")
            .Append("<span class=\"tw-w-40 tw-text-sm tw-font-semibold tw-text-headertext\">= Final Prediction</span>")
            .Append("<div class=\"tw-flex-1 tw-flex tw-items-center tw-justify-center\"><div class=\"tw-px-4 tw-py-1 tw-bg-danger tw-text-white tw-rounded tw-text-sm tw-font-bold\">78%</div></div></div>")
            .Append("</div>");

        // Fixed prose that restates the top contributions; it is not generated from
        // CaseContributions.
        markup.Append("<div class=\"tw-mt-6 tw-p-4 tw-rounded-lg tw-bg-primary/5 tw-border tw-border-primary/20\"><p class=\"tw-text-sm tw-text-bodytext\">")
            .Append("<span class=\"tw-font-semibold tw-text-headertext\">This case is predicted to breach SLA</span> primarily due to ")
            .Append("the <span class=\"tw-text-danger tw-font-medium\">36-hour duration</span> and ")
            .Append("<span class=\"tw-text-danger tw-font-medium\">4 pending activities</span>. The high customer priority ")
            .Append("also increases breach likelihood. Low resource load provides a small mitigating factor.")
            .Append("</p></div>");

        // Closes the panel div opened by PanelOpen.
        return markup.Append("</div>").ToString();
    }
}
