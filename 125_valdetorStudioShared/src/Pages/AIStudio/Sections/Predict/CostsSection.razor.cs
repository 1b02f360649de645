/*
 * Renders a fixed cost-prediction dashboard as a Blazor component by building its render tree in
 * code rather than markup. BuildRenderTree lays out a header, a scrolling column of case cards and
 * a sidebar of summary panels, and each part is drawn by a helper that wraps its output in a
 * region so its sequence numbers can restart at 0. Labels come from the injected localizer through
 * AddText, while figures, case titles and progress bars are written as literal HTML strings. Tone
 * names such as "danger" or "success" are spliced into Tailwind class names to colour borders,
 * text and bars.
 */
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace valdetor.Studio.Shared.Pages.AIStudio.Sections.Predict
{
    public class CostsSection : ComponentBase
    {
        /// <summary>
        /// Shared class fragments, reused across panels, breakdown rows and category rows so those
        /// pieces stay visually consistent.
        /// </summary>
        private const string NeutralPanel = "tw-border-headertext/10 tw-bg-containerwrapper";
        private const string BarTrack = "tw-h-2 tw-bg-headertext/10 tw-rounded-full tw-overflow-hidden";
        private const string SmallRow = "tw-flex tw-justify-between tw-text-sm";

        /// <summary>
        /// Localizer for every translated label; AddText is the only place it is read.
        /// </summary>
        [Inject] private IStringLocalizer<Resources.SharedResources> L { get; set; }

        /// <summary>
        /// Sequence numbers here are fixed per call site, which the diffing renderer relies on;
        /// helpers get their own number and open a region, so their inner numbering cannot collide
        /// with this method's.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-h-full tw-p-6 tw-space-y-6");
            RenderHeader(builder, 2);
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "tw-flex tw-flex-1 tw-space-x-6 tw-overflow-hidden");
            RenderPredictions(builder, 5);
            RenderSidebar(builder, 6);
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Draws the icon badge plus a localized title and description; the icon is static markup,
        /// while the two texts go through AddText.
        /// </summary>
        private void RenderHeader(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-items-center tw-space-x-3");
            builder.AddMarkupContent(2, "<div class=\"tw-w-10 tw-h-10 tw-rounded-lg tw-bg-primary/10 tw-flex tw-items-center tw-justify-center\"><i class=\"fas fa-dollar-sign tw-text-lg tw-text-primary\"></i></div>");
            builder.OpenElement(3, "div");
            AddText(builder, 4, "h2", "tw-text-lg tw-font-semibold tw-text-headertext", "AIStudio.Costs.Title");
            AddText(builder, 5, "p", "tw-text-sm tw-text-bodytext", "AIStudio.Costs.Description");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Builds the left column: a heading and a scrollable list holding one neutral card and two
        /// tone-coloured cards. Every case card shows fixed sample values passed in as literals.
        /// </summary>
        private void RenderPredictions(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex-1 tw-flex tw-flex-col tw-space-y-4");
            AddText(builder, 2, "h3", "tw-text-sm tw-font-semibold tw-text-headertext", "AIStudio.Costs.CaseCostPredictions");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "tw-flex-1 tw-overflow-auto tw-space-y-4");
            RenderTypicalCase(builder, 5);
            // The tone string drives all of this card's colours, e.g. "danger" yields the classes
            // tw-border-danger/30 and tw-bg-danger/5. Each trailing tuple becomes one label/amount
            // row.
            RenderFlaggedCase(builder, 6, "danger", "Case #12850 - Invoice Processing", "AIStudio.Costs.HighCostRisk",
                "TechFlow Inc", "$4,890", "145% above average for this process type", "AIStudio.Costs.CostDrivers",
                ("Multiple rework cycles", "+$1,200"),
                ("Senior resource involvement", "+$800"),
                ("Extended timeline", "+$450"));
            RenderFlaggedCase(builder, 7, "success", "Case #12852 - Customer Onboarding", "AIStudio.Costs.UnderBudget",
                "DataSync Ltd", "$1,560", "22% below average - efficient processing", "AIStudio.Costs.EfficiencyFactors",
                ("No rework required", "-$400"),
                ("Automated validation", "-$180"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Neutral-styled card with a predicted total, an overall bar, a range line and a three-row
        /// breakdown. The breakdown bars use the same numbers as their labels: 62, 26 and 12, which
        /// add up to 100.
        /// </summary>
        private void RenderTypicalCase(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-p-4 tw-rounded-lg tw-border " + NeutralPanel);
            builder.AddMarkupContent(2, "<div class=\"tw-flex tw-items-center tw-justify-between tw-mb-3\"><p class=\"tw-font-medium tw-text-headertext\">Case #12847 - Order Processing</p><span class=\"tw-text-xs tw-text-bodytext\">Acme Corporation</span></div>");
            RenderPredictedTotal(builder, 3, "$2,340", "headertext", "tw-mb-3");
            // The bar fill is set by an inline width, so 47 renders as style="width: 47%" inside
            // the track.
            builder.AddMarkupContent(4, Bar(BarTrack + " tw-mb-2", "primary", 47));
            builder.AddMarkupContent(5, "<p class=\"tw-text-xs tw-text-bodytext tw-mb-4\">Range: $2,100 - $2,580</p>");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "tw-space-y-2");
            // The ":" suffix is added as a separate text node after the localized heading, so
            // translations need not contain the colon.
            AddText(builder, 8, "p", "tw-text-xs tw-font-semibold tw-text-headertext", "AIStudio.Costs.CostBreakdown", ":");
            RenderBreakdownRow(builder, 9, "AIStudio.Costs.Labor", "primary", 62, "$1,450 (62%)");
            RenderBreakdownRow(builder, 10, "AIStudio.Costs.Materials", "success", 26, "$620 (26%)");
            RenderBreakdownRow(builder, 11, "AIStudio.Costs.Overhead", "warning", 12, "$270 (12%)");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Generic highlighted card. Tone is interpolated into the border, background, badge,
        /// total, note and factor-amount classes, so it must match a colour name the stylesheet
        /// defines. Title, client, note and factor strings are written into markup as-is, while
        /// badgeKey and factorsKey are resolved through the localizer.
        /// </summary>
        private void RenderFlaggedCase(RenderTreeBuilder builder, int sequence, string tone, string title, string badgeKey,
            string client, string total, string note, string factorsKey, params (string Label, string Amount)[] factors)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", $"tw-p-4 tw-rounded-lg tw-border tw-border-{tone}/30 tw-bg-{tone}/5");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-flex tw-items-center tw-justify-between tw-mb-3");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "tw-flex tw-items-center tw-space-x-2");
            builder.AddMarkupContent(6, $"<p class=\"tw-font-medium tw-text-headertext\">{title}</p>");
            AddText(builder, 7, "span", $"tw-px-2 tw-py-0.5 tw-bg-{tone}/20 tw-text-{tone} tw-rounded tw-text-xs tw-font-medium", badgeKey);
            builder.CloseElement();
            builder.AddMarkupContent(8, $"<span class=\"tw-text-xs tw-text-bodytext\">{client}</span>");
            builder.CloseElement();
            RenderPredictedTotal(builder, 9, total, tone, "tw-mb-2");
            builder.AddMarkupContent(10, $"<p class=\"tw-text-sm tw-text-{tone} tw-mb-4\">{note}</p>");
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "tw-space-y-2");
            AddText(builder, 13, "p", "tw-text-xs tw-font-semibold tw-text-headertext", factorsKey, ":");
            // Factor rows are joined into one HTML string and added as a single markup frame. An
            // empty factors array produces an empty list container; two tuples produce two rows.
            var rows = string.Concat(factors.Select(f =>
                $"<div class=\"tw-flex tw-justify-between\"><span class=\"tw-text-bodytext\">{f.Label}</span><span class=\"tw-text-{tone} tw-font-medium\">{f.Amount}</span></div>"));
            builder.AddMarkupContent(14, "<div class=\"tw-space-y-1 tw-text-sm\">" + rows + "</div>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// The amount is shown large in the tone colour, followed by the localized "predicted
        /// total" caption. The caller's marginClass is appended to the row so each card controls
        /// its spacing below.
        /// </summary>
        private void RenderPredictedTotal(RenderTreeBuilder builder, int sequence, string amount, string tone, string marginClass)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-items-baseline tw-space-x-2 " + marginClass);
            builder.AddMarkupContent(2, $"<span class=\"tw-text-2xl tw-font-bold tw-text-{tone}\">{amount}</span>");
            AddText(builder, 3, "span", "tw-text-sm tw-text-bodytext", "AIStudio.Costs.PredictedTotal");
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// A label, a proportional bar and the share text are placed on one line. The bar and share
        /// are concatenated into one markup frame at sequence 3.
        /// </summary>
        private void RenderBreakdownRow(RenderTreeBuilder builder, int sequence, string key, string tone, int percent, string share)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-items-center tw-space-x-3");
            AddText(builder, 2, "span", "tw-text-xs tw-text-bodytext tw-w-20", key);
            // Prefixing tw-flex-1 lets the track stretch to fill the space between the fixed-width
            // label and the fixed-width share text.
            builder.AddMarkupContent(3, Bar("tw-flex-1 " + BarTrack, tone, percent)
                + $"<span class=\"tw-text-xs tw-font-medium tw-text-headertext tw-w-16 tw-text-right\">{share}</span>");
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// The fixed-width right column stacks four panels in order: monthly summary, budget
        /// comparison, categories and accuracy.
        /// </summary>
        private void RenderSidebar(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-w-72 tw-flex tw-flex-col tw-space-y-4");
            RenderMonthlySummary(builder, 2);
            RenderBudget(builder, 3);
            RenderCategories(builder, 4);
            RenderAccuracy(builder, 5);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// OpenPanel leaves two elements open and uses sequences 0–4. That is why the rows here
        /// start at 5 and why two CloseElement calls follow.
        /// </summary>
        private void RenderMonthlySummary(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            OpenPanel(builder, NeutralPanel, "AIStudio.Costs.CostSummaryThisMonth", "tw-space-y-3");
            RenderValueRow(builder, 5, "AIStudio.Costs.TotalPredicted", "$156,780", "headertext");
            RenderValueRow(builder, 6, "AIStudio.Costs.AvgPerCase", "$847", "headertext");
            RenderValueRow(builder, 7, "AIStudio.Costs.HighCostCases", "12", "danger");
            RenderValueRow(builder, 8, "AIStudio.Costs.UnderBudgetCases", "45", "success");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// The first CloseElement ends the panel body after the variance row. The bar at sequence
        /// 10 then lands in the outer panel below the body, and the second CloseElement closes the
        /// panel itself.
        /// </summary>
        private void RenderBudget(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            OpenPanel(builder, "tw-border-warning/30 tw-bg-warning/5", "AIStudio.Costs.VsBudget", "tw-space-y-3");
            RenderValueRow(builder, 5, "AIStudio.Costs.Budget", "$150,000", "headertext");
            RenderValueRow(builder, 6, "AIStudio.Costs.Predicted", "$156,780", "headertext");
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "tw-pt-2 tw-border-t tw-border-headertext/10");
            RenderValueRow(builder, 9, "AIStudio.Costs.Variance", "+4.5% over", "warning");
            builder.CloseElement();
            builder.CloseElement();
            // Width 100 fills the whole track in the warning colour.
            builder.AddMarkupContent(10, Bar("tw-mt-3 " + BarTrack, "warning", 100));
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// The category bars take percentages of 63, 24 and 13, matching the share of each amount
        /// in the monthly total shown beside it.
        /// </summary>
        private void RenderCategories(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            OpenPanel(builder, NeutralPanel, "AIStudio.Costs.CostByCategory", "tw-space-y-3");
            RenderCategoryRow(builder, 5, "AIStudio.Costs.Labor", "$98,250", "primary", 63);
            RenderCategoryRow(builder, 6, "AIStudio.Costs.Materials", "$37,820", "success", 24);
            RenderCategoryRow(builder, 7, "AIStudio.Costs.Overhead", "$20,710", "warning", 13);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// The body class adds tw-text-sm, so the mean-error row overrides SmallRow with a class
        /// that omits the text size, keeping it the same as the two literal rows below.
        /// </summary>
        private void RenderAccuracy(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            OpenPanel(builder, NeutralPanel, "AIStudio.Costs.PredictionAccuracy", "tw-space-y-2 tw-text-sm");
            RenderValueRow(builder, 5, "AIStudio.Costs.MeanAbsError", "$127", "headertext", "tw-flex tw-justify-between");
            // These two rows are fixed markup with unlocalized labels, unlike the mean-error row
            // above, which uses a resource key.
            builder.AddMarkupContent(6, "<div class=\"tw-flex tw-justify-between\"><span class=\"tw-text-bodytext\">Within 10%</span><span class=\"tw-font-medium tw-text-success\">82%</span></div>");
            builder.AddMarkupContent(7, "<div class=\"tw-flex tw-justify-between\"><span class=\"tw-text-bodytext\">Within 25%</span><span class=\"tw-font-medium tw-text-success\">96%</span></div>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        // Opens the panel and its body; uses sequence numbers 0 to 4 of the caller's region.
        private void OpenPanel(RenderTreeBuilder builder, string toneClasses, string titleKey, string bodyClass)
        {
            // No region is opened here. The caller must already be inside its own region, must not
            // reuse sequences 0–4, and must close both the body div and the panel div.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-p-4 tw-rounded-lg tw-border " + toneClasses);
            AddText(builder, 2, "h4", "tw-text-sm tw-font-semibold tw-text-headertext tw-mb-3", titleKey);
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", bodyClass);
        }

        /// <summary>
        /// Key/value line whose label is localized and whose value is coloured by tone. rowClass
        /// defaults to SmallRow, which lays out the two ends of the row with justify-between.
        /// </summary>
        private void RenderValueRow(RenderTreeBuilder builder, int sequence, string key, string value, string tone, string rowClass = SmallRow)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", rowClass);
            AddText(builder, 2, "span", "tw-text-bodytext", key);
            builder.AddMarkupContent(3, $"<span class=\"tw-font-medium tw-text-{tone}\">{value}</span>");
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Two-part row: a label and amount line with a small bottom margin, followed by a
        /// full-width bar at the given percent.
        /// </summary>
        private void RenderCategoryRow(RenderTreeBuilder builder, int sequence, string key, string amount, string tone, int percent)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", SmallRow + " tw-mb-1");
            AddText(builder, 3, "span", "tw-text-bodytext", key);
            builder.AddMarkupContent(4, $"<span class=\"tw-text-headertext\">{amount}</span>");
            builder.CloseElement();
            builder.AddMarkupContent(5, Bar(BarTrack, tone, percent));
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Central helper for localized text. L[key].Value is the resolved string; if no resource
        /// matches, the localizer's usual behaviour returns the key itself. AddContent writes it as
        /// encoded text, not markup.
        /// </summary>
        private void AddText(RenderTreeBuilder builder, int sequence, string tag, string cssClass, string key, string suffix = null)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, tag);
            builder.AddAttribute(1, "class", cssClass);
            builder.AddContent(2, L[key].Value);
            // When suffix is null, sequence 3 is skipped. Skipping is valid because sequence
            // numbers only need to increase within the region.
            if (suffix != null)
            {
                builder.AddContent(3, suffix);
            }
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Builds a track div holding a fill div whose width is percent of the track. The value is
        /// not clamped, so the rendered width follows whatever integer the caller passes.
        /// </summary>
        private static string Bar(string trackClass, string tone, int percent)
        {
            return $"<div class=\"{trackClass}\"><div class=\"tw-h-full tw-bg-{tone} tw-rounded-full\" style=\"width: {percent}%\"></div></div>";
        }
    }
}
