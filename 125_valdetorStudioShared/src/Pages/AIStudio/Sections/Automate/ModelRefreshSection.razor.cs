/*
 * Builds a model-refresh dashboard by writing the Blazor render tree directly in code, with no
 * Razor markup. BuildRenderTree defines local helper functions that share the builder and one
 * sequence counter, then calls them in page order to emit a header, a five-stage lifecycle
 * pipeline, an automation-rules table, and a side panel with activity, statistics and buttons.
 * Every Open must be balanced by a Close in nesting order: helpers close what they open, and the
 * top-level code closes its containers explicitly. Stage states, dates, counts and toggle
 * positions are hard-coded, and no element has an event handler attached.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using valdetor.Studio.Shared.Resources;

namespace valdetor.Studio.Shared.Pages.AIStudio.Sections.Automate
{
    public class ModelRefreshSection : ComponentBase
    {
        /// <summary>
        /// Set by dependency injection before rendering; the null! initializer only satisfies
        /// nullability checks. Lookups through the indexer return LocalizedString values, which are
        /// cast or implicitly converted to string below.
        /// </summary>
        [Inject] private IStringLocalizer<SharedResources> L { get; set; } = null!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Each frame takes the next number, so a given sequence of helper calls always
            // produces the same numbering, which Blazor's diffing compares between renders; for
            // example, Open("div", "x") uses 0 for the element and 1 for its class.
            var seq = 0;

            // Uses one sequence number, or two when a class is given; passing null omits the class
            // attribute instead of writing an empty one.
            void Open(string element, string? cssClass)
            {
                builder.OpenElement(seq++, element);
                if (cssClass != null)
                {
                    builder.AddAttribute(seq++, "class", cssClass);
                }
            }

            // Takes no sequence number and closes whatever element was opened most recently, so
            // each call must pair with an earlier Open.
            void Close() => builder.CloseElement();

            // The string is inserted as raw HTML without encoding and counts as one frame, which
            // lets the helpers below emit whole nested fragments in one step.
            void Markup(string markup) => builder.AddMarkupContent(seq++, markup);

            void Text(string element, string? cssClass, string key)
            {
                Open(element, cssClass);
                // Unlike Markup, AddContent encodes the text, so localized strings are shown
                // literally.
                builder.AddContent(seq++, (string)L[key]);
                Close();
            }

            // Emits one pipeline column: a round icon badge written as raw markup, then a label
            // and a status line, both localized; the background and icon arguments are spliced
            // into class attributes.
            void Stage(string circleBackground, string icon, string labelKey, string statusKey, string statusClass)
            {
                Open("div", "tw-flex tw-flex-col tw-items-center");
                Markup("<div class=\"tw-w-16 tw-h-16 tw-rounded-full " + circleBackground +
                       " tw-flex tw-items-center tw-justify-center tw-mb-2\"><i class=\"fas " + icon +
                       " tw-text-xl\"></i></div>");
                Text("span", "tw-text-sm tw-font-medium tw-text-headertext", labelKey);
                Text("span", statusClass, statusKey);
                Close();
            }

            // The bar stretches to fill the gap between two stages, and its colour marks that step
            // as finished or still waiting.
            void Connector(string background) =>
                Markup("<div class=\"tw-flex-1 tw-h-1 " + background + " tw-mx-2\"></div>");

            // Only draws a switch: true gives a primary-coloured track with the knob on the right,
            // false a grey track with the knob on the left. The whole cell is one markup frame.
            void Toggle(bool enabled)
            {
                var track = enabled ? "tw-bg-primary" : "tw-bg-headertext/20";
                var knob = enabled ? "tw-right-0.5" : "tw-left-0.5";
                Markup("<td class=\"tw-py-3 tw-text-center\"><div class=\"tw-w-10 tw-h-5 " + track +
                       " tw-rounded-full tw-relative tw-mx-auto tw-cursor-pointer\"><div class=\"tw-absolute " + knob +
                       " tw-top-0.5 tw-w-4 tw-h-4 tw-bg-white tw-rounded-full tw-shadow\"></div></div></td>");
            }

            // Writes one table row (tr > td > div > span, then an action cell and a toggle cell).
            // triggerText arrives already resolved, so callers can pass either a localized value
            // or a plain literal.
            void RuleRow(string? rowClass, string icon, string triggerText, string actionKey, bool enabled)
            {
                Open("tr", rowClass);
                Open("td", "tw-py-3 tw-text-bodytext");
                Open("div", "tw-flex tw-items-center tw-space-x-2");
                Markup("<i class=\"fas " + icon + "\"></i> ");
                Open("span", null);
                builder.AddContent(seq++, triggerText);
                // These three Closes end the span, the div and the first td in that order.
                Close();
                Close();
                Close();
                Text("td", "tw-py-3 tw-text-headertext", actionKey);
                Toggle(enabled);
                Close();
            }

            // Returns HTML instead of writing it, so several items can be concatenated into a
            // single Markup call; title, detail and date go into the markup unencoded.
            string ActivityItem(string circleBackground, string icon, string title, string detail, string date) =>
                "<div class=\"tw-flex tw-items-start tw-space-x-3\"><div class=\"tw-w-8 tw-h-8 tw-rounded-full " +
                circleBackground + " tw-flex tw-items-center tw-justify-center tw-flex-shrink-0\"><i class=\"fas " +
                icon + " tw-text-xs\"></i></div>" +
                "<div><p class=\"tw-text-sm tw-text-headertext\">" + title + "</p>" +
                "<p class=\"tw-text-xs tw-text-bodytext\">" + detail + "</p>" +
                "<p class=\"tw-text-xs tw-text-bodytext\">" + date + "</p></div></div>";

            // The label is localized and encoded, while the value and its colour class are written
            // as raw markup.
            void StatRow(string labelKey, string value, string valueClass)
            {
                Open("div", "tw-flex tw-justify-between tw-text-sm");
                Text("span", "tw-text-bodytext", labelKey);
                Markup("<span class=\"tw-font-medium " + valueClass + "\">" + value + "</span>");
                Close();
            }

            // Only renders an icon followed by localized text; no click handler or type attribute
            // is added.
            void Button(string cssClass, string icon, string key)
            {
                Open("button", cssClass);
                Markup("<i class=\"fas " + icon + "\"></i>");
                builder.AddContent(seq++, (string)L[key]);
                Close();
            }

            // Root container, closed by the final Close at the end of the method.
            Open("div", "tw-flex tw-flex-col tw-h-full tw-p-6 tw-space-y-6");

            // Header
            Open("div", "tw-flex tw-items-center tw-space-x-3");
            Markup("<div class=\"tw-w-10 tw-h-10 tw-rounded-lg tw-bg-primary/10 tw-flex tw-items-center tw-justify-center\"><i class=\"fas fa-sync-alt tw-text-lg tw-text-primary\"></i></div>");
            Open("div", null);
            Text("h2", "tw-text-lg tw-font-semibold tw-text-headertext", "AIStudio.ModelRefresh.Title");
            Text("p", "tw-text-sm tw-text-bodytext", "AIStudio.ModelRefresh.Subtitle");
            Close();
            Close();

            // Lifecycle pipeline
            Open("div", "tw-p-6 tw-rounded-lg tw-border tw-border-headertext/10 tw-bg-containerwrapper");
            Text("h3", "tw-text-sm tw-font-semibold tw-text-headertext tw-mb-4", "AIStudio.ModelRefresh.LifecyclePipeline");
            // Five stages separated by four connectors: the first three stages and their two
            // connectors use the success colour, and from the Validate-to-Deploy connector onward
            // everything is grey and marked Pending.
            Open("div", "tw-flex tw-items-center tw-justify-between");
            Stage("tw-bg-success", "fa-database tw-text-white", "AIStudio.ModelRefresh.StageData", "AIStudio.ModelRefresh.Done", "tw-text-xs tw-text-success");
            Connector("tw-bg-success");
            Stage("tw-bg-success", "fa-brain tw-text-white", "AIStudio.ModelRefresh.StageTrain", "AIStudio.ModelRefresh.Done", "tw-text-xs tw-text-success");
            Connector("tw-bg-success");
            Stage("tw-bg-success", "fa-check-circle tw-text-white", "AIStudio.ModelRefresh.StageValidate", "AIStudio.ModelRefresh.Done", "tw-text-xs tw-text-success");
            Connector("tw-bg-headertext/20");
            Stage("tw-bg-headertext/20", "fa-rocket tw-text-headertext/50", "AIStudio.ModelRefresh.StageDeploy", "AIStudio.ModelRefresh.Pending", "tw-text-xs tw-text-bodytext");
            Connector("tw-bg-headertext/20");
            Stage("tw-bg-headertext/20", "fa-chart-line tw-text-headertext/50", "AIStudio.ModelRefresh.StageMonitor", "AIStudio.ModelRefresh.Pending", "tw-text-xs tw-text-bodytext");
            Close();
            // The last-run and next-run text is fixed English and does not go through the
            // localizer.
            Markup("<div class=\"tw-mt-4 tw-pt-4 tw-border-t tw-border-headertext/10 tw-flex tw-justify-between tw-text-sm tw-text-bodytext\"><span>Last run: Feb 10, 2026 at 2:00 AM</span> <span>Next scheduled: Feb 17, 2026 at 2:00 AM</span></div>");
            Close();

            // Row holding the rules column and the side panel; closed by the second-to-last Close.
            Open("div", "tw-flex tw-flex-1 tw-space-x-6 tw-overflow-hidden");

            // Automation rules
            Open("div", "tw-flex-1 tw-flex tw-flex-col tw-space-y-4");
            Open("div", "tw-flex tw-items-center tw-justify-between");
            Text("h3", "tw-text-sm tw-font-semibold tw-text-headertext", "AIStudio.ModelRefresh.AutomationRules");
            Button("tw-px-3 tw-py-1.5 tw-bg-primary tw-text-white tw-rounded-lg tw-text-xs tw-font-medium hover:tw-bg-primary/90", "fa-plus tw-mr-1", "AIStudio.ModelRefresh.AddRule");
            Close();
            Open("div", "tw-flex-1 tw-overflow-auto");
            Open("div", "tw-p-4 tw-rounded-lg tw-border tw-border-headertext/10 tw-bg-containerwrapper");
            Open("table", "tw-w-full tw-text-sm");
            Open("thead", null);
            Open("tr", "tw-text-left tw-border-b tw-border-headertext/10");
            Text("th", "tw-pb-3 tw-font-semibold tw-text-headertext", "AIStudio.ModelRefresh.Trigger");
            Text("th", "tw-pb-3 tw-font-semibold tw-text-headertext", "AIStudio.ModelRefresh.Action");
            Text("th", "tw-pb-3 tw-font-semibold tw-text-headertext tw-text-center", "Label.Status");
            Close();
            Close();
            Open("tbody", null);
            // L[...] is converted implicitly from LocalizedString to string to fit the triggerText
            // parameter.
            RuleRow("tw-border-b tw-border-headertext/5", "fa-calendar tw-text-primary", L["AIStudio.ModelRefresh.WeeklySchedule"], "AIStudio.ModelRefresh.RetrainModel", true);
            // This trigger text, like the one in the last row, is a literal and is shown exactly
            // as written.
            RuleRow("tw-border-b tw-border-headertext/5", "fa-chart-line tw-text-danger", "Accuracy < 80%", "AIStudio.ModelRefresh.AlertRetrain", true);
            RuleRow("tw-border-b tw-border-headertext/5", "fa-exclamation-triangle tw-text-warning", L["AIStudio.ModelRefresh.DataDriftDetected"], "AIStudio.ModelRefresh.QueueRetrain", true);
            // The last row has no bottom-border class and its toggle is drawn off.
            RuleRow(null, "fa-rocket tw-text-success", "New model > current", "AIStudio.ModelRefresh.AutoDeploy", false);
            // These five Closes end tbody, table, the card, the scroll area and the rules column,
            // in that order.
            Close();
            Close();
            Close();
            Close();
            Close();

            // Side panel
            Open("div", "tw-w-80 tw-flex tw-flex-col tw-space-y-4");

            Open("div", "tw-p-4 tw-rounded-lg tw-border tw-border-headertext/10 tw-bg-containerwrapper");
            Text("h4", "tw-text-sm tw-font-semibold tw-text-headertext tw-mb-3", "AIStudio.ModelRefresh.RecentActivity");
            // The three activity entries and their wrapper become one raw markup frame.
            Markup("<div class=\"tw-space-y-3\">" +
                   ActivityItem("tw-bg-success/20", "fa-check tw-text-success", "Retrained model v2.4", "Accuracy: 87.3%", "Feb 10, 2026") +
                   ActivityItem("tw-bg-success/20", "fa-check tw-text-success", "Retrained model v2.3", "Accuracy: 85.1%", "Feb 3, 2026") +
                   ActivityItem("tw-bg-primary/20", "fa-rocket tw-text-primary", "Auto-deployed v2.2", "Outperformed v2.1", "Jan 27, 2026") +
                   "</div>");
            Close();

            Open("div", "tw-p-4 tw-rounded-lg tw-border tw-border-headertext/10 tw-bg-containerwrapper");
            Text("h4", "tw-text-sm tw-font-semibold tw-text-headertext tw-mb-3", "AIStudio.ModelRefresh.PipelineStatistics");
            Open("div", "tw-space-y-3");
            // Statistic values are fixed strings, not computed from any data.
            StatRow("AIStudio.ModelRefresh.TotalRetrains", "24", "tw-text-headertext");
            StatRow("AIStudio.ModelRefresh.AutoDeploys", "8", "tw-text-headertext");
            StatRow("AIStudio.ModelRefresh.AvgImprovement", "+2.3%", "tw-text-success");
            StatRow("AIStudio.ModelRefresh.FailedRuns", "1", "tw-text-headertext");
            Close();
            Close();

            // Stacks the two action buttons vertically.
            Open("div", "tw-space-y-2");
            Button("tw-w-full tw-px-4 tw-py-2 tw-bg-primary tw-text-white tw-rounded-lg tw-text-sm tw-font-medium hover:tw-bg-primary/90", "fa-play tw-mr-2", "AIStudio.ModelRefresh.RunPipelineNow");
            Button("tw-w-full tw-px-4 tw-py-2 tw-border tw-border-headertext/20 tw-text-headertext tw-rounded-lg tw-text-sm tw-font-medium hover:tw-bg-headertext/5", "fa-cog tw-mr-2", "AIStudio.ModelRefresh.ConfigureSchedule");
            Close();

            // Closes the side panel; the next Close ends the shared row.
            Close();
            Close();

            Close();
        }
    }
}
