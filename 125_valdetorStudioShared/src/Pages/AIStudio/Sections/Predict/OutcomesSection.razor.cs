/*
 * Renders a static outcome-prediction dashboard for business cases as a Blazor component, built by
 * hand on a RenderTreeBuilder instead of Razor markup. BuildRenderTree opens a root column, adds
 * the header, then puts the prediction list and side panel side by side. Each helper writes its
 * own closed element subtree, so the order of calls sets the on-screen order. All shown values
 * come from constants, the sample array or localized strings, so every render emits the same
 * output.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using valdetor.Studio.Shared.Resources;

namespace valdetor.Studio.Shared.Pages.AIStudio.Sections.Predict
{
    /// <summary>
    /// Outcomes Section - AI Predictions for Business Processes
    /// Shows sample predictions of outcomes
    /// like SLA breaches, escalations, and success rates for cases/orders.
    /// </summary>
    public class OutcomesSection : ComponentBase
    {
        /// <summary>
        /// Tailwind class strings shared by the selects, the side-panel cards and their titles, so
        /// the three cards stay alike.
        /// </summary>
        private const string SelectClass = "tw-px-3 tw-py-2 tw-rounded-lg tw-border tw-border-headertext/20 tw-bg-background tw-text-sm tw-text-headertext";
        private const string CardClass = "tw-p-4 tw-rounded-lg tw-border tw-border-headertext/10 tw-bg-containerwrapper";
        private const string PanelTitleClass = "tw-text-sm tw-font-semibold tw-text-headertext tw-mb-3";

        /// <summary>
        /// Items for the first header dropdown, written as option text in array order.
        /// </summary>
        private static readonly string[] ProcessOptions =
        {
            "Order Processing",
            "Invoice Processing",
            "Customer Onboarding"
        };

        private static readonly string[] PredictorOptions =
        {
            "SLA Breach Predictor",
            "Escalation Predictor",
            "Success Predictor"
        };

        /// <summary>
        /// Fixed sample cases. Each one becomes a single card in RenderPredictionList, in this
        /// order; the first card shows a bar at 78% in the "danger" color.
        /// </summary>
        private static readonly PredictionSample[] SamplePredictions =
        {
            new PredictionSample("Case #12847 - Order Processing", "Acme Corporation - Enterprise", "2 min ago", "Will breach SLA?", 78, "danger", "High", "success", "36h 22m"),
            new PredictionSample("Case #12844 - Customer Onboarding", "TechStart Inc - Startup", "5 min ago", "Will require escalation?", 23, "success", "Medium", "warning", "12h 45m"),
            new PredictionSample("Case #12841 - Invoice Processing", "Global Systems Ltd - Enterprise", "1 min ago", "Will complete successfully?", 91, "success", "Very High", "primary", "4h 12m"),
            new PredictionSample("Case #12838 - Order Processing", "DataFlow Corp - SMB", "8 min ago", "Will breach SLA?", 45, "warning", "Medium", "warning", "18h 05m")
        };

        /// <summary>
        /// Localizer for the titles and labels; its indexer returns a LocalizedString, which
        /// converts implicitly to the string parameters of the helpers below.
        /// </summary>
        [Inject]
        private IStringLocalizer<SharedResources> L { get; set; }

        /// <summary>
        /// Writes the root column with the header on top and a flex row below; the row holds the
        /// list first and the fixed-width side panel after it.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-h-full tw-p-6 tw-space-y-6");
            RenderHeader(builder);

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-flex tw-flex-1 tw-space-x-6 tw-overflow-hidden");
            RenderPredictionList(builder);
            RenderSidePanel(builder);
            // Closes the row div, then the root div; each OpenElement needs its matching
            // CloseElement, or the frames that follow would nest inside the wrong parent.
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Builds the header: an icon badge with a localized title and description on the left, and
        /// the two dropdowns on the right.
        /// </summary>
        private void RenderHeader(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-items-center tw-justify-between");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-flex tw-items-center tw-space-x-3");
            // The icon badge is added as one raw HTML string, so it creates no separate element or
            // attribute frames.
            builder.AddMarkupContent(4, "<div class=\"tw-w-10 tw-h-10 tw-rounded-lg tw-bg-primary/10 tw-flex tw-items-center tw-justify-center\"><i class=\"fas fa-bullseye tw-text-lg tw-text-primary\"></i></div>");
            builder.OpenElement(5, "div");
            RenderText(builder, "h2", "tw-text-lg tw-font-semibold tw-text-headertext", L["AIStudio.Outcomes.Title"]);
            RenderText(builder, "p", "tw-text-sm tw-text-bodytext", L["AIStudio.Outcomes.Description"]);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "tw-flex tw-items-center tw-space-x-3");
            RenderSelect(builder, ProcessOptions);
            RenderSelect(builder, PredictorOptions);
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Writes the "active predictions" heading, then a scrollable column with one card for each
        /// entry in SamplePredictions.
        /// </summary>
        private void RenderPredictionList(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex-1 tw-flex tw-flex-col tw-space-y-4");
            // The second indexer argument fills the resource's format placeholder, so the heading
            // shows the number 47 in whatever text the resource string defines.
            RenderText(builder, "h3", "tw-text-sm tw-font-semibold tw-text-headertext", L["AIStudio.Outcomes.ActivePredictions", 47]);

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-flex-1 tw-overflow-auto tw-space-y-4");
            foreach (var prediction in SamplePredictions)
            {
                RenderPredictionCard(builder, prediction);
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Builds the fixed-width right column from three cards: model metrics, the yes/no
        /// distribution and today's counts.
        /// </summary>
        private void RenderSidePanel(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-w-72 tw-flex tw-flex-col tw-space-y-4");

            // Model performance
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", CardClass);
            RenderText(builder, "h4", PanelTitleClass, L["AIStudio.Outcomes.ModelPerformance"]);
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "tw-space-y-3");
            RenderMetricRow(builder, L["AIStudio.Outcomes.Accuracy"], "87.3%");
            RenderMetricRow(builder, L["AIStudio.Outcomes.Precision"], "84.1%");
            RenderMetricRow(builder, L["AIStudio.Outcomes.Recall"], "89.7%");
            // This label is a literal and is not looked up in the localizer, unlike the three rows
            // above it.
            RenderMetricRow(builder, "F1 Score", "86.8%");
            builder.CloseElement();
            builder.CloseElement();

            // Prediction distribution
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", CardClass);
            RenderText(builder, "h4", PanelTitleClass, L["AIStudio.Outcomes.PredictionDistribution"]);
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "tw-space-y-3");
            // The two shares, 34 and 66, add up to 100, so the two bars fill complementary widths.
            RenderDistributionBar(builder, "YES (Breach)", 34, "danger");
            RenderDistributionBar(builder, "NO (On Track)", 66, "success");
            builder.CloseElement();
            // A literal HTML footnote. It is not localized and is written as raw markup.
            builder.AddMarkupContent(10, "<p class=\"tw-text-xs tw-text-headertext-inactive tw-mt-3\">Last 24h: 156 predictions</p>");
            builder.CloseElement();

            // Today's summary
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", CardClass);
            RenderText(builder, "h4", PanelTitleClass, L["AIStudio.Outcomes.TodaysSummary"]);
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "tw-grid tw-grid-cols-2 tw-gap-3");
            // Each tile puts its count in its color, for example "danger" gives tw-text-danger on
            // "12", above a localized label.
            RenderSummaryTile(builder, "47", "primary", L["AIStudio.Outcomes.Active"]);
            RenderSummaryTile(builder, "89", "success", L["AIStudio.Outcomes.Completed"]);
            RenderSummaryTile(builder, "12", "danger", L["AIStudio.Outcomes.HighRisk"]);
            RenderSummaryTile(builder, "23", "warning", L["AIStudio.Outcomes.MediumRisk"]);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Writes one element with a class and a text child; AddContent HTML-encodes the text, so
        /// localized strings are shown literally and not parsed as markup.
        /// </summary>
        private static void RenderText(RenderTreeBuilder builder, string tag, string cssClass, string text)
        {
            builder.OpenElement(0, tag);
            builder.AddAttribute(1, "class", cssClass);
            builder.AddContent(2, text);
            builder.CloseElement();
        }

        /// <summary>
        /// Writes a select with one option for each array entry. The options carry only display
        /// text, with no value attribute, and the select gets no event handler.
        /// </summary>
        private static void RenderSelect(RenderTreeBuilder builder, string[] options)
        {
            builder.OpenElement(0, "select");
            builder.AddAttribute(1, "class", SelectClass);
            foreach (var option in options)
            {
                builder.OpenElement(2, "option");
                builder.AddContent(3, option);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        /// <summary>
        /// Builds a whole card as one markup string. The record's values are placed into the HTML
        /// without encoding.
        /// </summary>
        private static void RenderPredictionCard(RenderTreeBuilder builder, PredictionSample prediction)
        {
            // Color and ConfidenceColor are built into class names: Color "danger" gives
            // tw-bg-danger on the bar and tw-text-danger on the label. Percent 78 sets the inline
            // width to 78% and the label to "78% YES".
            builder.AddMarkupContent(0,
                $"<div class=\"{CardClass}\">" +
                "<div class=\"tw-flex tw-items-center tw-justify-between tw-mb-3\">" +
                $"<div><p class=\"tw-font-medium tw-text-headertext\">{prediction.CaseTitle}</p>" +
                $"<p class=\"tw-text-xs tw-text-bodytext\">{prediction.Customer}</p></div>" +
                $"<span class=\"tw-text-xs tw-text-headertext-inactive\">Updated: {prediction.Updated}</span></div>" +
                $"<div class=\"tw-mb-2\"><p class=\"tw-text-sm tw-text-bodytext tw-mb-1\">{prediction.Question}</p>" +
                "<div class=\"tw-flex tw-items-center tw-space-x-3\">" +
                "<div class=\"tw-flex-1 tw-h-3 tw-bg-headertext/10 tw-rounded-full tw-overflow-hidden\">" +
                $"<div class=\"tw-h-full tw-bg-{prediction.Color} tw-rounded-full\" style=\"width: {prediction.Percent}%\"></div></div>" +
                $"<span class=\"tw-text-sm tw-font-semibold tw-text-{prediction.Color}\">{prediction.Percent}% YES</span></div></div>" +
                "<div class=\"tw-flex tw-items-center tw-space-x-4 tw-text-xs tw-text-bodytext\">" +
                $"<span class=\"tw-px-2 tw-py-0.5 tw-bg-{prediction.ConfidenceColor}/20 tw-text-{prediction.ConfidenceColor} tw-rounded\">Confidence: {prediction.Confidence}</span>" +
                $"<span>Elapsed: {prediction.Elapsed}</span></div></div>");
        }

        /// <summary>
        /// Writes a label and value pair on one line, justified to opposite ends; both go through
        /// AddContent, so both are encoded.
        /// </summary>
        private static void RenderMetricRow(RenderTreeBuilder builder, string label, string value)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-justify-between tw-text-sm");
            builder.OpenElement(2, "span");
            builder.AddAttribute(3, "class", "tw-text-bodytext");
            builder.AddContent(4, label);
            builder.CloseElement();
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", "tw-font-medium tw-text-headertext");
            builder.AddContent(7, value);
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Writes a labeled bar as raw markup. The percent sets both the text and the inline width,
        /// and color picks the tw-text- and tw-bg- variants.
        /// </summary>
        private static void RenderDistributionBar(RenderTreeBuilder builder, string label, int percent, string color)
        {
            builder.AddMarkupContent(0,
                "<div><div class=\"tw-flex tw-justify-between tw-text-sm tw-mb-1\">" +
                $"<span class=\"tw-text-bodytext\">{label}</span>" +
                $"<span class=\"tw-text-{color}\">{percent}%</span></div>" +
                "<div class=\"tw-h-2 tw-bg-headertext/10 tw-rounded-full tw-overflow-hidden\">" +
                $"<div class=\"tw-h-full tw-bg-{color} tw-rounded-full\" style=\"width: {percent}%\"></div></div></div>");
        }

        /// <summary>
        /// Writes a tinted tile. The bg class appends /5 to the color for a faint background. The
        /// value goes in as markup, and the label goes through RenderText and is encoded.
        /// </summary>
        private static void RenderSummaryTile(RenderTreeBuilder builder, string value, string color, string label)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", $"tw-text-center tw-p-2 tw-bg-{color}/5 tw-rounded");
            builder.AddMarkupContent(2, $"<p class=\"tw-text-xl tw-font-bold tw-text-{color}\">{value}</p>");
            RenderText(builder, "p", "tw-text-xs tw-text-bodytext", label);
            builder.CloseElement();
        }

        /// <summary>
        /// Immutable data for one prediction card. Color styles the probability bar and its
        /// percentage, and ConfidenceColor styles the confidence badge.
        /// </summary>
        private sealed record PredictionSample(
            string CaseTitle,
            string Customer,
            string Updated,
            string Question,
            int Percent,
            string Color,
            string Confidence,
            string ConfidenceColor,
            string Elapsed);
    }
}
