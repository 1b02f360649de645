/*
 * Builds a fixed risk-assessment dashboard by writing the Blazor render tree in code.
 * BuildRenderTree lays out a header, three summary stat cards, a scrollable list of case cards
 * taken from the HighRiskCases table, and a side column of three panels whose bodies are prebuilt
 * HTML constants. Each helper numbers its own frames from 0, so the caller wraps every helper call
 * in OpenRegion/CloseRegion. The injected localizer L supplies headings, labels and button text by
 * resource key. Case numbers, process names, factors and recommendations appear as literal
 * strings, so the output depends only on this fixed data and the resources for the current
 * culture.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using valdetor.Studio.Shared.Resources;

namespace valdetor.Studio.Shared.Pages.AIStudio.Sections.Predict;

/// <summary>
/// Overrides BuildRenderTree directly, so every element, attribute and sequence number below is
/// written by hand, and open and close calls must stay balanced.
/// </summary>
public class RisksSection : ComponentBase
{
    /// <summary>
    /// LabelKey is a localizer key, not display text. Color is a theme token spliced into class
    /// names such as tw-bg-{Color}. Percent is used both as the CSS width of the fill and as the
    /// printed label.
    /// </summary>
    private sealed record RiskBar(string LabelKey, string Color, int Percent);

    /// <summary>
    /// Text is shown verbatim, not looked up. Color drives both the chip background at 20% opacity
    /// and its text color.
    /// </summary>
    private sealed record RiskFactor(string Text, string Color);

    /// <summary>
    /// Card, recommendation and button classes are stored as whole strings because the cases differ
    /// in more than one color token; the third case, for example, has a neutral card and an
    /// outlined button. ScoreColor is only a token, ButtonKey is a localizer key, and
    /// Recommendation is literal text.
    /// </summary>
    private sealed record RiskCase(
        string CardClass,
        string CaseNumber,
        string Process,
        int Score,
        string ScoreColor,
        RiskBar[] Bars,
        RiskFactor[] Factors,
        string RecommendationClass,
        string Recommendation,
        string ButtonClass,
        string ButtonKey);

    /// <summary>
    /// Cards render in array order, here by descending score (87, 72, 34). An empty Factors array
    /// suppresses the factor box, as with the third case. The array is static and shared by all
    /// instances; its records are immutable, but its slots are not.
    /// </summary>
    private static readonly RiskCase[] HighRiskCases =
    {
        new RiskCase(
            "tw-p-4 tw-rounded-lg tw-border tw-border-danger/30 tw-bg-danger/5",
            "Case #12839",
            "Order Processing - Enterprise",
            87,
            "danger",
            new[]
            {
                new RiskBar("AIStudio.Risks.ComplianceRisk", "danger", 92),
                new RiskBar("AIStudio.Risks.FraudProbability", "warning", 15),
                new RiskBar("AIStudio.Risks.QualityRisk", "warning", 45)
            },
            new[]
            {
                new RiskFactor("Missing approval", "danger"),
                new RiskFactor("Unusual amount", "danger"),
                new RiskFactor("Rush order", "warning")
            },
            "tw-text-xs tw-text-danger tw-font-medium",
            "Recommendation: Manual review required",
            "tw-px-3 tw-py-1.5 tw-bg-danger tw-text-white tw-rounded tw-text-xs tw-font-medium hover:tw-bg-danger/90",
            "AIStudio.Risks.ReviewNow"),
        new RiskCase(
            "tw-p-4 tw-rounded-lg tw-border tw-border-warning/30 tw-bg-warning/5",
            "Case #12844",
            "Invoice Processing - SMB",
            72,
            "warning",
            new[]
            {
                new RiskBar("AIStudio.Risks.ComplianceRisk", "warning", 38),
                new RiskBar("AIStudio.Risks.FraudProbability", "danger", 68),
                new RiskBar("AIStudio.Risks.QualityRisk", "success", 24)
            },
            new[]
            {
                new RiskFactor("New vendor", "danger"),
                new RiskFactor("Large transaction", "danger"),
                new RiskFactor("No history", "warning")
            },
            "tw-text-xs tw-text-warning tw-font-medium",
            "Recommendation: Verify vendor credentials",
            "tw-px-3 tw-py-1.5 tw-bg-warning tw-text-white tw-rounded tw-text-xs tw-font-medium hover:tw-bg-warning/90",
            "AIStudio.Risks.Investigate"),
        new RiskCase(
            "tw-p-4 tw-rounded-lg tw-border tw-border-headertext/10 tw-bg-containerwrapper",
            "Case #12847",
            "Customer Onboarding - Enterprise",
            34,
            "primary",
            new[]
            {
                new RiskBar("AIStudio.Risks.ComplianceRisk", "success", 18),
                new RiskBar("AIStudio.Risks.FraudProbability", "success", 5),
                new RiskBar("AIStudio.Risks.QualityRisk", "warning", 42)
            },
            new RiskFactor[0],
            "tw-text-xs tw-text-bodytext",
            "Recommendation: Continue monitoring",
            "tw-px-3 tw-py-1.5 tw-border tw-border-headertext/20 tw-text-headertext tw-rounded tw-text-xs tw-font-medium hover:tw-bg-headertext/5",
            "Common.ViewDetails")
    };

    /// <summary>
    /// Inserted unescaped through AddMarkupContent. The score bands and case counts are literal
    /// text and are not computed from HighRiskCases; by these bands, the 87 case falls in High
    /// (70+) and the 34 case in Low (0-39).
    /// </summary>
    private const string RiskLevelMarkup =
        "<div class=\"tw-space-y-2\">" +
        "<div class=\"tw-flex tw-items-center tw-space-x-2\"><span class=\"tw-w-3 tw-h-3 tw-rounded-full tw-bg-danger\"></span>" +
        "<span class=\"tw-text-sm tw-text-bodytext tw-flex-1\">High (70+)</span>" +
        "<span class=\"tw-text-sm tw-font-medium tw-text-headertext\">5 cases</span></div>" +
        "<div class=\"tw-flex tw-items-center tw-space-x-2\"><span class=\"tw-w-3 tw-h-3 tw-rounded-full tw-bg-warning\"></span>" +
        "<span class=\"tw-text-sm tw-text-bodytext tw-flex-1\">Medium (40-69)</span>" +
        "<span class=\"tw-text-sm tw-font-medium tw-text-headertext\">12 cases</span></div>" +
        "<div class=\"tw-flex tw-items-center tw-space-x-2\"><span class=\"tw-w-3 tw-h-3 tw-rounded-full tw-bg-success\"></span>" +
        "<span class=\"tw-text-sm tw-text-bodytext tw-flex-1\">Low (0-39)</span>" +
        "<span class=\"tw-text-sm tw-font-medium tw-text-headertext\">30 cases</span></div>" +
        "</div>";

    /// <summary>
    /// The fill widths are typed in, not computed. They equal each flagged count over the 47 active
    /// cases in the first stat card, rounded: 12/47 ≈ 25.5% gives 26%, 3/47 ≈ 6.4% gives 6%, and
    /// 7/47 ≈ 14.9% gives 15%.
    /// </summary>
    private const string RiskTypeMarkup =
        "<div class=\"tw-space-y-3\">" +
        "<div><div class=\"tw-flex tw-justify-between tw-text-sm tw-mb-1\"><span class=\"tw-text-bodytext\">Compliance</span>" +
        "<span class=\"tw-text-warning\">12 flagged</span></div>" +
        "<div class=\"tw-h-2 tw-bg-headertext/10 tw-rounded-full tw-overflow-hidden\"><div class=\"tw-h-full tw-bg-warning tw-rounded-full\" style=\"width: 26%\"></div></div></div>" +
        "<div><div class=\"tw-flex tw-justify-between tw-text-sm tw-mb-1\"><span class=\"tw-text-bodytext\">Fraud</span>" +
        "<span class=\"tw-text-danger\">3 flagged</span></div>" +
        "<div class=\"tw-h-2 tw-bg-headertext/10 tw-rounded-full tw-overflow-hidden\"><div class=\"tw-h-full tw-bg-danger tw-rounded-full\" style=\"width: 6%\"></div></div></div>" +
        "<div><div class=\"tw-flex tw-justify-between tw-text-sm tw-mb-1\"><span class=\"tw-text-bodytext\">Quality</span>" +
        "<span class=\"tw-text-primary\">7 flagged</span></div>" +
        "<div class=\"tw-h-2 tw-bg-headertext/10 tw-rounded-full tw-overflow-hidden\"><div class=\"tw-h-full tw-bg-primary tw-rounded-full\" style=\"width: 15%\"></div></div></div>" +
        "</div>";

    /// <summary>
    /// Seven bars, bottom-aligned by tw-items-end, with heights set as percentages of the h-16 row.
    /// Each bar sits above the day label in the same position, so adding or removing a bar means
    /// changing the labels to match.
    /// </summary>
    private const string RiskTrendMarkup =
        "<div class=\"tw-flex tw-items-end tw-justify-between tw-h-16 tw-space-x-1\">" +
        "<div class=\"tw-flex-1 tw-bg-danger/50 tw-rounded-t\" style=\"height: 60%\"></div>" +
        "<div class=\"tw-flex-1 tw-bg-danger/50 tw-rounded-t\" style=\"height: 75%\"></div>" +
        "<div class=\"tw-flex-1 tw-bg-warning/50 tw-rounded-t\" style=\"height: 55%\"></div>" +
        "<div class=\"tw-flex-1 tw-bg-warning/50 tw-rounded-t\" style=\"height: 45%\"></div>" +
        "<div class=\"tw-flex-1 tw-bg-warning/50 tw-rounded-t\" style=\"height: 50%\"></div>" +
        "<div class=\"tw-flex-1 tw-bg-success/50 tw-rounded-t\" style=\"height: 35%\"></div>" +
        "<div class=\"tw-flex-1 tw-bg-success/50 tw-rounded-t\" style=\"height: 30%\"></div>" +
        "</div>" +
        "<div class=\"tw-flex tw-justify-between tw-text-xs tw-text-headertext-inactive tw-mt-1\">" +
        "<span>Mon</span><span>Tue</span><span>Wed</span><span>Thu</span><span>Fri</span><span>Sat</span><span>Sun</span>" +
        "</div>" +
        "<p class=\"tw-text-xs tw-text-success tw-mt-2 tw-text-center\">Trending down - 18% improvement</p>";

    /// <summary>
    /// Set by injection before the first render, so BuildRenderTree can use it. default! only
    /// silences the nullable warning. With the standard localizer, a missing key yields a
    /// LocalizedString whose Value is the key itself.
    /// </summary>
    [Inject] private IStringLocalizer<SharedResources> L { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The literal sequence numbers 0–34 must stay unique and constant per call site within
        // this method, because Blazor's diff matches frames by these numbers across renders.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-h-full tw-p-6 tw-space-y-6");

        // Header
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "tw-flex tw-items-center tw-space-x-3");
        // The icon box is emitted as one static markup frame; fas fa-shield-alt is a Font Awesome
        // icon class.
        builder.AddMarkupContent(4, "<div class=\"tw-w-10 tw-h-10 tw-rounded-lg tw-bg-primary/10 tw-flex tw-items-center tw-justify-center\"><i class=\"fas fa-shield-alt tw-text-lg tw-text-primary\"></i></div>");
        builder.OpenElement(5, "div");
        builder.OpenElement(6, "h2");
        builder.AddAttribute(7, "class", "tw-text-lg tw-font-semibold tw-text-headertext");
        builder.AddContent(8, L["AIStudio.Risks.Title"].Value);
        builder.CloseElement();
        builder.OpenElement(9, "p");
        builder.AddAttribute(10, "class", "tw-text-sm tw-text-bodytext");
        builder.AddContent(11, L["AIStudio.Risks.Description"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Summary cards
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "tw-grid tw-grid-cols-3 tw-gap-4");
        // A region starts a separate sequence space, which lets RenderStatCard reuse 0–10 without
        // clashing with this method's 0–34. Without it, the diff would misalign frames.
        builder.OpenRegion(14);
        // This card's subtitle is passed as a literal, while the other two cards use localized
        // subtitles.
        RenderStatCard(builder, "warning", "12", L["AIStudio.Risks.ComplianceAtRisk"].Value, "of 47 active cases");
        builder.CloseRegion();
        builder.OpenRegion(15);
        RenderStatCard(builder, "danger", "3", L["AIStudio.Risks.FraudFlagged"].Value, L["AIStudio.Risks.RequiresInvestigation"].Value);
        builder.CloseRegion();
        builder.OpenRegion(16);
        RenderStatCard(builder, "primary", "7", L["AIStudio.Risks.QualityIssues"].Value, L["AIStudio.Risks.MonitoringRequired"].Value);
        builder.CloseRegion();
        builder.CloseElement();

        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "tw-flex tw-flex-1 tw-space-x-6 tw-overflow-hidden");

        // High risk cases
        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "tw-flex-1 tw-flex tw-flex-col tw-space-y-4");
        builder.OpenElement(21, "h3");
        builder.AddAttribute(22, "class", "tw-text-sm tw-font-semibold tw-text-headertext");
        builder.AddContent(23, L["AIStudio.Risks.HighRiskCases"].Value);
        builder.CloseElement();
        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "tw-flex-1 tw-overflow-auto tw-space-y-4");
        // Each iteration opens a region with the same number, 26, which Blazor accepts inside
        // loops. Without @key, cards are diffed by position in the array.
        foreach (var riskCase in HighRiskCases)
        {
            builder.OpenRegion(26);
            RenderCaseCard(builder, riskCase);
            builder.CloseRegion();
        }
        builder.CloseElement();
        builder.CloseElement();

        // Risk distribution
        builder.OpenElement(27, "div");
        builder.AddAttribute(28, "class", "tw-w-72 tw-flex tw-flex-col tw-space-y-4");
        builder.OpenElement(29, "h3");
        builder.AddAttribute(30, "class", "tw-text-sm tw-font-semibold tw-text-headertext");
        builder.AddContent(31, L["AIStudio.Risks.RiskDistribution"].Value);
        builder.CloseElement();
        // Each panel gets its own region for the same reason as the stat cards: RenderPanel
        // numbers its frames from 0.
        builder.OpenRegion(32);
        RenderPanel(builder, "AIStudio.Risks.ByRiskLevel", RiskLevelMarkup);
        builder.CloseRegion();
        builder.OpenRegion(33);
        RenderPanel(builder, "AIStudio.Risks.ByRiskType", RiskTypeMarkup);
        builder.CloseRegion();
        builder.OpenRegion(34);
        RenderPanel(builder, "AIStudio.Risks.RiskTrend7Days", RiskTrendMarkup);
        builder.CloseRegion();
        builder.CloseElement();

        // The first close ends the two-column row opened at 17; the second ends the root div
        // opened at 0.
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Static because it needs no localizer, so callers pass already-localized strings. The color
    /// token fills three class names: "danger" gives tw-border-danger/30, tw-bg-danger/5 and
    /// tw-text-danger. value is a string and is shown exactly as passed.
    /// </summary>
    private static void RenderStatCard(RenderTreeBuilder builder, string color, string value, string label, string subtitle)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", $"tw-p-4 tw-rounded-lg tw-border tw-border-{color}/30 tw-bg-{color}/5 tw-text-center");
        builder.OpenElement(2, "p");
        builder.AddAttribute(3, "class", $"tw-text-3xl tw-font-bold tw-text-{color}");
        builder.AddContent(4, value);
        builder.CloseElement();
        builder.OpenElement(5, "p");
        builder.AddAttribute(6, "class", "tw-text-sm tw-text-bodytext");
        builder.AddContent(7, label);
        builder.CloseElement();
        builder.OpenElement(8, "p");
        builder.AddAttribute(9, "class", "tw-text-xs tw-text-headertext-inactive");
        builder.AddContent(10, subtitle);
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// An instance method because the score caption, factor heading and button text come from L.
    /// The card is a header row (case and process on the left, score on the right), then the bars,
    /// an optional factor box and a footer.
    /// </summary>
    private void RenderCaseCard(RenderTreeBuilder builder, RiskCase riskCase)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", riskCase.CardClass);

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "tw-flex tw-items-center tw-justify-between tw-mb-3");
        builder.OpenElement(4, "div");
        builder.OpenElement(5, "p");
        builder.AddAttribute(6, "class", "tw-font-medium tw-text-headertext");
        builder.AddContent(7, riskCase.CaseNumber);
        builder.CloseElement();
        builder.OpenElement(8, "p");
        builder.AddAttribute(9, "class", "tw-text-sm tw-text-bodytext");
        builder.AddContent(10, riskCase.Process);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "tw-text-right");
        builder.OpenElement(13, "p");
        // ScoreColor is spliced into the class name, and the int Score is rendered through the
        // numeric AddContent overload, so 87 is shown as "87".
        builder.AddAttribute(14, "class", $"tw-text-2xl tw-font-bold tw-text-{riskCase.ScoreColor}");
        builder.AddContent(15, riskCase.Score);
        builder.CloseElement();
        builder.OpenElement(16, "p");
        builder.AddAttribute(17, "class", "tw-text-xs tw-text-bodytext");
        builder.AddContent(18, L["AIStudio.Risks.RiskScore"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "tw-space-y-2 tw-mb-4");
        // Each bar gets region 21 so RenderRiskBar can number its frames from 0, with sequence 21
        // repeated on every iteration.
        foreach (var bar in riskCase.Bars)
        {
            builder.OpenRegion(21);
            RenderRiskBar(builder, bar);
            builder.CloseRegion();
        }
        builder.CloseElement();

        // The factor box is skipped entirely when the array is empty, which is the case for the
        // third card. A null Factors would throw here, but every RiskCase in the table supplies an
        // array.
        if (riskCase.Factors.Length > 0)
        {
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "tw-p-3 tw-rounded tw-bg-headertext/5");
            builder.OpenElement(24, "p");
            builder.AddAttribute(25, "class", "tw-text-xs tw-font-semibold tw-text-headertext tw-mb-1");
            builder.AddContent(26, L["AIStudio.Risks.RiskFactors"].Value);
            // The colon is a separate text frame after the localized heading, so the resource text
            // should not end with its own colon.
            builder.AddContent(27, ":");
            builder.CloseElement();
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "tw-flex tw-flex-wrap tw-gap-1");
            // Chips repeat sequence numbers 30–32 on each pass without a region, which is the
            // usual loop pattern. Each chip takes both its background and text color from
            // factor.Color.
            foreach (var factor in riskCase.Factors)
            {
                builder.OpenElement(30, "span");
                builder.AddAttribute(31, "class", $"tw-px-2 tw-py-0.5 tw-bg-{factor.Color}/20 tw-text-{factor.Color} tw-rounded tw-text-xs");
                builder.AddContent(32, factor.Text);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(33, "div");
        builder.AddAttribute(34, "class", "tw-mt-3 tw-flex tw-items-center tw-justify-between");
        builder.OpenElement(35, "span");
        builder.AddAttribute(36, "class", riskCase.RecommendationClass);
        builder.AddContent(37, riskCase.Recommendation);
        builder.CloseElement();
        builder.OpenElement(38, "button");
        builder.AddAttribute(39, "class", riskCase.ButtonClass);
        // ButtonKey is looked up at render time, so each case shows a different localized label,
        // such as the key AIStudio.Risks.ReviewNow for the first case.
        builder.AddContent(40, L[riskCase.ButtonKey].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// For ComplianceRisk with danger and 92, the fill gets tw-bg-danger and "width: 92%", and the
    /// right-hand label reads "92%" in tw-text-danger. Percent is not clamped: a value over 100 is
    /// clipped visually by the track's tw-overflow-hidden, while the label still prints the raw
    /// number.
    /// </summary>
    private void RenderRiskBar(RenderTreeBuilder builder, RiskBar bar)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-flex tw-items-center tw-space-x-3");
        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "tw-text-xs tw-text-bodytext tw-w-28");
        builder.AddContent(4, L[bar.LabelKey].Value);
        builder.CloseElement();
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "tw-flex-1 tw-h-2 tw-bg-headertext/10 tw-rounded-full tw-overflow-hidden");
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", $"tw-h-full tw-bg-{bar.Color} tw-rounded-full");
        builder.AddAttribute(9, "style", $"width: {bar.Percent}%");
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(10, "span");
        builder.AddAttribute(11, "class", $"tw-text-xs tw-font-medium tw-text-{bar.Color} tw-w-10 tw-text-right");
        builder.AddContent(12, $"{bar.Percent}%");
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// titleKey is localized for the h4 heading. contentMarkup is added unescaped as a single
    /// markup frame, so it must be complete, well-formed HTML; the only callers pass the three
    /// constants above.
    /// </summary>
    private void RenderPanel(RenderTreeBuilder builder, string titleKey, string contentMarkup)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-p-4 tw-rounded-lg tw-border tw-border-headertext/10 tw-bg-containerwrapper");
        builder.OpenElement(2, "h4");
        builder.AddAttribute(3, "class", "tw-text-xs tw-font-semibold tw-text-headertext tw-mb-3");
        builder.AddContent(4, L[titleKey].Value);
        builder.CloseElement();
        builder.AddMarkupContent(5, contentMarkup);
        builder.CloseElement();
    }
}
