/*
 * Builds a two-column page for a process case directly in code, with no markup template.
 * BuildRenderTree emits a header with the localized title and two dropdowns. Below it, a row holds
 * the narrative panel (a fixed HTML report plus three buttons) and a fixed-width side panel. The
 * side panel has case details, style radios, include checkboxes and an AI model note. Each helper
 * wraps its frames in a region so it can number its own frames from zero. Visible labels come from
 * the injected localizer, while the report, case details and select options are fixed strings.
 */
using valdetor.Studio.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace valdetor.Studio.Shared.Pages.AIStudio.Sections.Explain;

/// <summary>
/// Has no parameters or mutable state, so for a given culture every render produces the same tree;
/// only the localized strings can differ between renders.
/// </summary>
public class ProcessNarrativeSection : ComponentBase
{
    /// <summary>
    /// Shared Tailwind class lists. SelectClass styles both dropdowns, SecondaryButtonClass the
    /// Copy and Export buttons, CardClass and CardTitleClass all three side cards, and the Choice
    /// classes every radio and checkbox row, so editing one restyles all of them at once.
    /// </summary>
    private const string SelectClass = "tw-px-3 tw-py-2 tw-rounded-lg tw-border tw-border-headertext/20 tw-bg-background tw-text-sm tw-text-headertext";
    private const string SecondaryButtonClass = "tw-px-4 tw-py-2 tw-border tw-border-headertext/20 tw-text-headertext tw-rounded-lg tw-text-sm tw-font-medium hover:tw-bg-headertext/5";
    private const string CardClass = "tw-p-4 tw-rounded-lg tw-border tw-border-headertext/10 tw-bg-containerwrapper";
    private const string CardTitleClass = "tw-text-sm tw-font-semibold tw-text-headertext tw-mb-3";
    private const string ChoiceLabelClass = "tw-flex tw-items-center tw-space-x-2 tw-cursor-pointer";
    private const string ChoiceTextClass = "tw-text-sm tw-text-headertext";

    /// <summary>
    /// Inputs kept as raw HTML because AddChoiceList emits them with AddMarkupContent. The radios
    /// all carry name="style", so the browser groups them and allows only one selected at a time;
    /// checkboxes have no name and toggle independently.
    /// </summary>
    private const string RadioChecked = "<input type=\"radio\" name=\"style\" checked class=\"tw-text-primary\">";
    private const string Radio = "<input type=\"radio\" name=\"style\" class=\"tw-text-primary\">";
    private const string CheckboxChecked = "<input type=\"checkbox\" checked class=\"tw-text-primary tw-rounded\">";
    private const string Checkbox = "<input type=\"checkbox\" class=\"tw-text-primary tw-rounded\">";

    /// <summary>
    /// The timestamp text is part of this constant, not read from a clock, so it never changes
    /// between renders.
    /// </summary>
    private const string GeneratedAtMarkup = "<div class=\"tw-flex tw-items-center tw-space-x-2 tw-text-xs tw-text-bodytext\"><i class=\"fas fa-clock\"></i>\r\n                    <span>Generated: Feb 12, 2026, 2:30 PM</span></div>";

    /// <summary>
    /// The whole report is one raw HTML string that Blazor inserts as a single markup frame,
    /// without encoding and without going through L. Its text is therefore never localized, and any
    /// edit must keep the HTML well formed.
    /// </summary>
    private const string NarrativeMarkup = "<div class=\"tw-flex-1 tw-p-6 tw-rounded-lg tw-border tw-border-headertext/10 tw-bg-containerwrapper tw-overflow-auto\"><div class=\"tw-prose tw-prose-sm tw-max-w-none\"><h3 class=\"tw-text-lg tw-font-semibold tw-text-headertext tw-mb-4 tw-pb-2 tw-border-b tw-border-headertext/10\">\r\n                        Case #12847 Summary\r\n                    </h3>\r\n\r\n                    <div class=\"tw-space-y-4 tw-text-sm tw-text-bodytext\"><p>\r\n                            This <span class=\"tw-font-semibold tw-text-headertext\">order processing case</span> was initiated on\r\n                            <span class=\"tw-font-semibold tw-text-headertext\">February 10th</span> for customer\r\n                            <span class=\"tw-font-semibold tw-text-headertext\">Acme Corporation</span> (Enterprise segment).\r\n                            The order involves custom product configuration with a total value of\r\n                            <span class=\"tw-font-semibold tw-text-headertext\">$45,000</span>.\r\n                        </p>\r\n\r\n                        <div class=\"tw-p-4 tw-rounded-lg tw-bg-warning/10 tw-border tw-border-warning/20\"><h4 class=\"tw-font-semibold tw-text-headertext tw-mb-2\">Current Status</h4>\r\n                            <p>\r\n                                The case is currently in the <span class=\"tw-font-semibold tw-text-primary\">\"Review Order\"</span> phase\r\n                                and has been active for <span class=\"tw-font-semibold tw-text-headertext\">36 hours</span>. Based on\r\n                                similar cases, there is a <span class=\"tw-font-semibold tw-text-danger\">78% probability</span> of\r\n                                SLA breach if current pace continues.\r\n                            </p></div>\r\n\r\n                        <div><h4 class=\"tw-font-semibold tw-text-headertext tw-mb-2\">Key Observations</h4>\r\n                            <ul class=\"tw-space-y-2 tw-ml-4\"><li class=\"tw-flex tw-items-start tw-space-x-2\"><i class=\"fas fa-circle tw-text-xs tw-text-primary tw-mt-1.5\"></i>\r\n                                    <span>This case has experienced <span class=\"tw-font-semibold tw-text-headertext\">one rework cycle</span>\r\n                                    during validation, adding approximately 8 hours to the process</span></li>\r\n                                <li class=\"tw-flex tw-items-start tw-space-x-2\"><i class=\"fas fa-circle tw-text-xs tw-text-primary tw-mt-1.5\"></i>\r\n                                    <span>The assigned reviewer has <span class=\"tw-font-semibold tw-text-headertext\">5 other high-priority cases</span>,\r\n                                    which may contribute to processing delays</span></li>\r\n                                <li class=\"tw-flex tw-items-start tw-space-x-2\"><i class=\"fas fa-circle tw-text-xs tw-text-primary tw-mt-1.5\"></i>\r\n                                    <span>Similar Enterprise custom orders average <span class=\"tw-font-semibold tw-text-headertext\">4.2 days</span>\r\n                                    to complete, compared to 2.4 days for standard orders</span></li></ul></div>\r\n\r\n                        <div class=\"tw-p-4 tw-rounded-lg tw-bg-success/10 tw-border tw-border-success/20\"><h4 class=\"tw-font-semibold tw-text-headertext tw-mb-2\">Recommendations</h4>\r\n                            <p>\r\n                                Consider <span class=\"tw-font-semibold tw-text-success\">escalating to a senior reviewer</span> or\r\n                                <span class=\"tw-font-semibold tw-text-success\">redistributing workload</span> to meet the 48-hour\r\n                                SLA target. The customer's Enterprise status warrants priority attention to maintain relationship quality.\r\n                            </p></div>\r\n\r\n                        <div class=\"tw-mt-4 tw-pt-4 tw-border-t tw-border-headertext/10\"><h4 class=\"tw-font-semibold tw-text-headertext tw-mb-2\">Predicted Outcomes</h4>\r\n                            <div class=\"tw-grid tw-grid-cols-3 tw-gap-4\"><div class=\"tw-text-center tw-p-3 tw-rounded-lg tw-bg-headertext/5\"><p class=\"tw-text-2xl tw-font-bold tw-text-danger\">78%</p>\r\n                                    <p class=\"tw-text-xs tw-text-bodytext\">SLA Breach Risk</p></div>\r\n                                <div class=\"tw-text-center tw-p-3 tw-rounded-lg tw-bg-headertext/5\"><p class=\"tw-text-2xl tw-font-bold tw-text-warning\">1.8 days</p>\r\n                                    <p class=\"tw-text-xs tw-text-bodytext\">Est. Remaining</p></div>\r\n                                <div class=\"tw-text-center tw-p-3 tw-rounded-lg tw-bg-headertext/5\"><p class=\"tw-text-2xl tw-font-bold tw-text-headertext\">$2,340</p>\r\n                                    <p class=\"tw-text-xs tw-text-bodytext\">Est. Total Cost</p></div></div></div></div></div></div>\r\n\r\n            ";

    /// <summary>
    /// Label-value rows for the Case Information card; like the report, these labels and values are
    /// fixed English text rather than localizer lookups.
    /// </summary>
    private const string CaseInformationMarkup = "<div class=\"tw-space-y-3\"><div class=\"tw-flex tw-justify-between tw-text-sm\"><span class=\"tw-text-bodytext\">Case ID</span>\r\n                        <span class=\"tw-font-medium tw-text-headertext\">#12847</span></div>\r\n                    <div class=\"tw-flex tw-justify-between tw-text-sm\"><span class=\"tw-text-bodytext\">Process</span>\r\n                        <span class=\"tw-font-medium tw-text-headertext\">Order Processing</span></div>\r\n                    <div class=\"tw-flex tw-justify-between tw-text-sm\"><span class=\"tw-text-bodytext\">Customer</span>\r\n                        <span class=\"tw-font-medium tw-text-headertext\">Acme Corp</span></div>\r\n                    <div class=\"tw-flex tw-justify-between tw-text-sm\"><span class=\"tw-text-bodytext\">Start Date</span>\r\n                        <span class=\"tw-font-medium tw-text-headertext\">Feb 10, 2026</span></div>\r\n                    <div class=\"tw-flex tw-justify-between tw-text-sm\"><span class=\"tw-text-bodytext\">Current Activity</span>\r\n                        <span class=\"tw-font-medium tw-text-primary\">Review Order</span></div></div>";

    /// <summary>
    /// Supplied by the framework's injection before the first render; AddLocalizedElement and
    /// AddButton read it on every render, so every heading, button label and choice label follows
    /// the current culture.
    /// </summary>
    [global::Microsoft.AspNetCore.Components.InjectAttribute] private global::Microsoft.Extensions.Localization.IStringLocalizer<global::valdetor.Studio.Shared.Resources.SharedResources> L { get; set; }

    /// <summary>
    /// Frame order here is DOM order: the header first, then a flex row whose first child (the
    /// narrative panel) grows and whose second (the side panel) stays at tw-w-72. The literal
    /// sequence numbers 0–8 only need to be unique within this method, because each Build helper
    /// consumes one number and opens its own region.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-h-full tw-p-6 tw-space-y-6");
        BuildHeader(builder, 2);
        // Whitespace-only markup frames add text nodes between elements; they do not affect the
        // flex layout but keep the emitted HTML spaced.
        builder.AddMarkupContent(3, "\r\n\r\n    ");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "tw-flex tw-flex-1 tw-space-x-6 tw-overflow-hidden");
        BuildNarrativePanel(builder, 6);
        builder.AddMarkupContent(7, "\r\n\r\n        ");
        BuildSidePanel(builder, 8);
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Left side: an icon tile beside a localized title and subtitle. Right side: two dropdowns.
    /// The whole header sits inside one region at the caller's sequence, so its internal numbers
    /// 0–14 cannot collide with BuildRenderTree's.
    /// </summary>
    private void BuildHeader(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-flex tw-items-center tw-justify-between");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "tw-flex tw-items-center tw-space-x-3");
        builder.AddMarkupContent(4, "<div class=\"tw-w-10 tw-h-10 tw-rounded-lg tw-bg-primary/10 tw-flex tw-items-center tw-justify-center\"><i class=\"fas fa-comments tw-text-lg tw-text-primary\"></i></div>\r\n            ");
        builder.OpenElement(5, "div");
        AddLocalizedElement(builder, 6, "h2", "tw-text-lg tw-font-semibold tw-text-headertext", "AIStudio.ProcessNarrative.Title");
        builder.AddMarkupContent(7, "\r\n                ");
        AddLocalizedElement(builder, 8, "p", "tw-text-sm tw-text-bodytext", "AIStudio.ProcessNarrative.Subtitle");
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(9, "\r\n        ");
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "tw-flex tw-space-x-3");
        // No option carries a selected attribute, so the browser shows the first one of each list
        // initially; these option texts are passed as plain strings and are not localized.
        AddSelect(builder, 12, "Case #12847", "Case #12850", "Case #12852");
        builder.AddMarkupContent(13, "\r\n            ");
        AddSelect(builder, 14, "Executive Summary", "Detailed Analysis", "Technical Report");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Stacks a heading row, the fixed report and a button row. Its tw-flex-1 makes it take the
    /// width left over beside the side panel.
    /// </summary>
    private void BuildNarrativePanel(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-flex-1 tw-flex tw-flex-col tw-space-y-4");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "tw-flex tw-items-center tw-justify-between");
        AddLocalizedElement(builder, 4, "h3", "tw-text-sm tw-font-semibold tw-text-headertext", "AIStudio.ProcessNarrative.GeneratedNarrative");
        builder.AddMarkupContent(5, "\r\n                ");
        builder.AddMarkupContent(6, GeneratedAtMarkup);
        builder.CloseElement();

        builder.AddMarkupContent(7, "\r\n            ");
        builder.AddMarkupContent(8, NarrativeMarkup);

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "tw-flex tw-space-x-3");
        // Only Regenerate uses the filled primary style inline; the other two buttons share
        // SecondaryButtonClass.
        AddButton(builder, 11, "tw-px-4 tw-py-2 tw-bg-primary tw-text-white tw-rounded-lg tw-text-sm tw-font-medium hover:tw-bg-primary/90", "fa-sync-alt", "AIStudio.ProcessNarrative.Regenerate");
        builder.AddMarkupContent(12, "\r\n                ");
        AddButton(builder, 13, SecondaryButtonClass, "fa-copy", "Common.Copy");
        builder.AddMarkupContent(14, "\r\n                ");
        AddButton(builder, 15, SecondaryButtonClass, "fa-file-pdf", "AIStudio.ProcessNarrative.ExportPDF");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Four stacked blocks, three of them cards. OpenCard leaves each card's div open, and the
    /// CloseElement after the card's content closes it; every OpenCard needs exactly one matching
    /// CloseElement, or the following blocks would end up nested inside that card.
    /// </summary>
    private void BuildSidePanel(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-w-72 tw-flex tw-flex-col tw-space-y-4");

        OpenCard(builder, 2, "AIStudio.ProcessNarrative.CaseInformation");
        builder.AddMarkupContent(3, CaseInformationMarkup);
        builder.CloseElement();

        builder.AddMarkupContent(4, "\r\n\r\n            ");
        OpenCard(builder, 5, "AIStudio.ProcessNarrative.NarrativeStyle");
        // Four style choices in one radio group; Executive Summary starts checked, matching the
        // second dropdown's first option.
        AddChoiceList(builder, 6,
            (RadioChecked, "AIStudio.ProcessNarrative.ExecutiveSummary"),
            (Radio, "AIStudio.ProcessNarrative.DetailedAnalysis"),
            (Radio, "AIStudio.ProcessNarrative.TechnicalReport"),
            (Radio, "AIStudio.ProcessNarrative.CustomerFacing"));
        builder.CloseElement();

        builder.AddMarkupContent(7, "\r\n\r\n            ");
        OpenCard(builder, 8, "AIStudio.ProcessNarrative.IncludeInReport");
        // Five independent checkboxes, of which the first three start checked.
        AddChoiceList(builder, 9,
            (CheckboxChecked, "AIStudio.ProcessNarrative.Predictions"),
            (CheckboxChecked, "AIStudio.ProcessNarrative.Recommendations"),
            (CheckboxChecked, "AIStudio.ProcessNarrative.CostAnalysis"),
            (Checkbox, "AIStudio.ProcessNarrative.HistoricalComparison"),
            (Checkbox, "AIStudio.ProcessNarrative.ActivityTimeline"));
        builder.CloseElement();

        builder.AddMarkupContent(10, "\r\n\r\n            ");
        // The AI model note is built inline rather than with OpenCard because it uses a
        // primary-tinted border and background instead of CardClass.
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "tw-p-4 tw-rounded-lg tw-border tw-border-primary/20 tw-bg-primary/5");
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "tw-flex tw-items-center tw-space-x-2 tw-mb-2");
        builder.AddMarkupContent(15, "<i class=\"fas fa-robot tw-text-primary\"></i>\r\n                    ");
        AddLocalizedElement(builder, 16, "span", "tw-text-sm tw-font-semibold tw-text-headertext", "AIStudio.ProcessNarrative.AIModel");
        builder.CloseElement();
        builder.AddMarkupContent(17, "\r\n                ");
        AddLocalizedElement(builder, 18, "p", "tw-text-xs tw-text-bodytext", "AIStudio.ProcessNarrative.AIModelDescription");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Looks the key up in L at render time and writes its Value with AddContent, so the text is
    /// HTML-encoded and any tags in a resource string appear literally. The region lets the element
    /// use sequence numbers 0–2 whatever number the caller passes.
    /// </summary>
    private void AddLocalizedElement(RenderTreeBuilder builder, int sequence, string elementName, string cssClass, string key)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, elementName);
        builder.AddAttribute(1, "class", cssClass);
        builder.AddContent(2, L[key].Value);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Static because it needs no localizer. Inside the loop, sequence numbers 2–4 repeat on each
    /// iteration, as Blazor expects for frames emitted in a loop. A separator goes only between
    /// options, so three options give two whitespace frames; an empty list yields an empty select.
    /// </summary>
    private static void AddSelect(RenderTreeBuilder builder, int sequence, params string[] options)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "select");
        builder.AddAttribute(1, "class", SelectClass);
        for (var i = 0; i < options.Length; i++)
        {
            if (i > 0)
            {
                builder.AddMarkupContent(2, "\r\n                ");
            }
            builder.OpenElement(3, "option");
            builder.AddContent(4, options[i]);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// The icon name is spliced into the icon tag's class list: "fa-copy" becomes &lt;i class="fas
    /// fa-copy tw-mr-2"&gt;&lt;/i&gt;. That tag is raw markup, while the localized label after it
    /// is encoded text.
    /// </summary>
    private void AddButton(RenderTreeBuilder builder, int sequence, string cssClass, string icon, string key)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "class", cssClass);
        builder.AddMarkupContent(2, "<i class=\"fas " + icon + " tw-mr-2\"></i>");
        builder.AddContent(3, L[key].Value);
        builder.CloseElement();
        builder.CloseRegion();
    }

    // Opens a card container with its title; the caller closes it.
    private void OpenCard(RenderTreeBuilder builder, int sequence, string titleKey)
    {
        // The div is opened before the region and stays open after CloseRegion, which is what lets
        // the caller add content into the card. The title and whitespace use region-local numbers
        // 2 and 3, so a caller that calls OpenCard(…, 2, …) and then uses 3 itself does not clash
        // with them.
        builder.OpenElement(sequence, "div");
        builder.AddAttribute(sequence, "class", CardClass);
        builder.OpenRegion(sequence);
        AddLocalizedElement(builder, 2, "h4", CardTitleClass, titleKey);
        builder.AddMarkupContent(3, "\r\n                ");
        builder.CloseRegion();
    }

    /// <summary>
    /// Each tuple pairs raw input markup with a localization key for its text. Separators are added
    /// only between rows, so five choices give four whitespace frames, and sequence numbers 2–6
    /// repeat on each pass.
    /// </summary>
    private void AddChoiceList(RenderTreeBuilder builder, int sequence, params (string Input, string Key)[] choices)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-space-y-2");
        for (var i = 0; i < choices.Length; i++)
        {
            if (i > 0)
            {
                builder.AddMarkupContent(2, "\r\n                    ");
            }
            // Wrapping both the input and its text in one label makes a click on the text toggle
            // the input, with no id/for pairing needed.
            builder.OpenElement(3, "label");
            builder.AddAttribute(4, "class", ChoiceLabelClass);
            // The input HTML and the trailing whitespace are joined into a single markup frame, so
            // both appear before the localized span.
            builder.AddMarkupContent(5, choices[i].Input + "\r\n                        ");
            AddLocalizedElement(builder, 6, "span", ChoiceTextClass, choices[i].Key);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseRegion();
    }
}
