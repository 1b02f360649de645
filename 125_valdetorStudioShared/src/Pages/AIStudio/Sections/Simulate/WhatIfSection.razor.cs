/*
 * Builds, by hand, a Blazor render tree for a what-if simulation panel. It has a header, a left
 * column with scenario sliders and impact bars, and a right column with a results table, a summary
 * and action buttons. BuildRenderTree walks the layout top to bottom and hands repeated shapes to
 * helpers. Each helper takes a starting sequence number and uses a fixed block of numbers after
 * it. Headings and labels pass through the injected localizer L, while every displayed figure,
 * slider position and bar width is a literal string or number written into the calls.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using valdetor.Studio.Shared.Resources;

namespace valdetor.Studio.Shared.Pages.AIStudio.Sections.Simulate
{
    /// <summary>
    /// Has no parameters, fields or lifecycle overrides, so each render gives the same tree apart
    /// from the text L returns.
    /// </summary>
    public class WhatIfSection : ComponentBase
    {
        /// <summary>
        /// Whitespace written as markup between sibling elements; CellIndent is four spaces deeper
        /// than RowIndent and is used between cells, RowIndent between rows and label/value pairs.
        /// </summary>
        private const string CellIndent = "\r\n                                ";
        private const string RowIndent = "\r\n                            ";

        /// <summary>
        /// Set by dependency injection before the first render; the null! initializer only silences
        /// the nullable warning and is never read.
        /// </summary>
        [Inject]
        private IStringLocalizer<SharedResources> L { get; set; } = null!;

        /// <summary>
        /// Blazor diffs by sequence number, so each call site keeps a fixed number and leaves room
        /// for the helper it calls: AddText uses 3 numbers, AddIconButton 4, AddImpactBar 6, and
        /// AddSlider and AddMetricRow 9 each. For example, AddSlider at 26 uses 26 to 34, so the
        /// next caller number is 35.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Root container; every OpenElement below is matched in order, and the last of the
            // four CloseElement calls at the end of the method closes this div.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-h-full tw-p-6 tw-space-y-6");

            // Header
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-flex tw-items-center tw-space-x-3");
            // The icon tile is emitted as one raw markup block, so it takes a single sequence
            // number.
            builder.AddMarkupContent(4, "<div class=\"tw-w-10 tw-h-10 tw-rounded-lg tw-bg-primary/10 tw-flex tw-items-center tw-justify-center\"><i class=\"fas fa-random tw-text-lg tw-text-primary\"></i></div>\r\n        ");
            builder.OpenElement(5, "div");
            // AddText at 6 uses 6, 7 and 8, which is why the following markup starts at 9.
            AddText(builder, 6, "h2", "tw-text-lg tw-font-semibold tw-text-headertext", "AIStudio.WhatIf.Title");
            builder.AddMarkupContent(9, "\r\n            ");
            AddText(builder, 10, "p", "tw-text-sm tw-text-bodytext", "AIStudio.WhatIf.Subtitle");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(13, "\r\n\r\n    ");

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "tw-flex tw-flex-1 tw-space-x-6 tw-overflow-hidden");

            // Left column
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "tw-w-96 tw-flex tw-flex-col tw-space-y-4");

            // Scenario configuration
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "tw-p-4 tw-rounded-lg tw-border tw-border-headertext/10 tw-bg-containerwrapper");
            AddText(builder, 20, "h3", "tw-text-sm tw-font-semibold tw-text-headertext tw-mb-4", "AIStudio.WhatIf.ScenarioConfiguration");
            builder.AddMarkupContent(23, "\r\n                ");
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "tw-space-y-5");
            // Shows $5,000 as the current value and $10,000 as the new one, with the range thumb
            // at 70 out of the input's default 0 to 100.
            AddSlider(builder, 26, "AIStudio.WhatIf.ApprovalThreshold", "$5,000", "$10,000", 70);
            builder.AddMarkupContent(35, "\r\n\r\n                    ");
            AddSlider(builder, 36, "AIStudio.WhatIf.TeamSize", "8", "10", 60);
            builder.AddMarkupContent(45, "\r\n\r\n                    ");
            builder.OpenElement(46, "div");
            builder.OpenElement(47, "div");
            builder.AddAttribute(48, "class", "tw-flex tw-justify-between tw-items-center tw-text-sm");
            AddText(builder, 49, "span", "tw-text-bodytext", "AIStudio.WhatIf.AutoApproveLowRisk");
            builder.AddMarkupContent(52, RowIndent);
            // The toggle is static markup drawn in the "on" position; its Off and On labels are
            // literal English, not localized.
            builder.AddMarkupContent(53, "<div class=\"tw-flex tw-items-center tw-space-x-3\"><span class=\"tw-text-headertext/50\">Off</span>\r\n                                <div class=\"tw-w-10 tw-h-5 tw-bg-primary tw-rounded-full tw-relative tw-cursor-pointer\"><div class=\"tw-absolute tw-right-0.5 tw-top-0.5 tw-w-4 tw-h-4 tw-bg-white tw-rounded-full tw-shadow\"></div></div>\r\n                                <span class=\"tw-text-primary tw-font-medium\">On</span></div>");
            // Closes the toggle row opened at 47, then its wrapper opened at 46.
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(54, "\r\n\r\n                    ");
            AddSlider(builder, 55, "AIStudio.WhatIf.MaxQueueSize", "50", "75", 65);
            // Closes the tw-space-y-5 list at 24, so the Run Simulation button sits below the
            // sliders inside the scenario card.
            builder.CloseElement();
            builder.AddMarkupContent(64, "\r\n\r\n                ");
            // Uses 65 to 68, so the next number is 69.
            AddIconButton(builder, 65, "tw-w-full tw-mt-6 tw-px-4 tw-py-3 tw-bg-primary tw-text-white tw-rounded-lg tw-text-sm tw-font-medium hover:tw-bg-primary/90", "play", "AIStudio.WhatIf.RunSimulation");
            builder.CloseElement();
            builder.AddMarkupContent(69, "\r\n\r\n            ");

            // Impact visualization
            builder.OpenElement(70, "div");
            builder.AddAttribute(71, "class", "tw-p-4 tw-rounded-lg tw-border tw-border-headertext/10 tw-bg-containerwrapper");
            AddText(builder, 72, "h4", "tw-text-sm tw-font-semibold tw-text-headertext tw-mb-3", "AIStudio.WhatIf.ImpactVisualization");
            builder.AddMarkupContent(75, "\r\n                ");
            builder.OpenElement(76, "div");
            builder.AddAttribute(77, "class", "tw-space-y-3");
            // The base bar is 60% wide and the success bar drawn over it is 44%, shown with the
            // label "-26%", which matches the cycle-time row in the table.
            AddImpactBar(builder, 78, "AIStudio.WhatIf.CycleTime", "tw-bg-danger/50", 60, 44, "-26%");
            builder.AddMarkupContent(84, "\r\n                    ");
            AddImpactBar(builder, 85, "AIStudio.WhatIf.Throughput", "tw-bg-primary/50", 45, 62, "+38%");
            builder.AddMarkupContent(91, "\r\n                    ");
            builder.OpenElement(92, "div");
            AddText(builder, 93, "p", "tw-text-xs tw-text-bodytext tw-mb-1", "AIStudio.WhatIf.Quality");
            builder.AddMarkupContent(96, "\r\n                        ");
            builder.OpenElement(97, "div");
            builder.AddAttribute(98, "class", "tw-flex tw-items-center tw-space-x-2");
            // Quality is built inline rather than through AddImpactBar because it has a single 50%
            // bar and ends in a localized NoChange label instead of a green percentage.
            builder.AddMarkupContent(99, "<div class=\"tw-flex-1 tw-h-3 tw-bg-headertext/10 tw-rounded-full tw-overflow-hidden tw-relative\"><div class=\"tw-absolute tw-inset-y-0 tw-left-0 tw-bg-primary tw-rounded-full\" style=\"width: 50%\"></div></div>" + RowIndent);
            AddText(builder, 100, "span", "tw-text-xs tw-text-bodytext tw-font-medium", "AIStudio.WhatIf.NoChange");
            // These five closes end, in order, the Quality flex row (97), the Quality block (92),
            // the bar list (76), the impact card (70) and the left column (16).
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(103, "\r\n\r\n        ");

            // Simulation results
            builder.OpenElement(104, "div");
            builder.AddAttribute(105, "class", "tw-flex-1 tw-flex tw-flex-col tw-space-y-4");
            AddText(builder, 106, "h3", "tw-text-sm tw-font-semibold tw-text-headertext", "AIStudio.WhatIf.SimulationResults");
            builder.AddMarkupContent(109, "\r\n            ");
            builder.OpenElement(110, "div");
            builder.AddAttribute(111, "class", "tw-flex-1 tw-overflow-auto");
            builder.OpenElement(112, "div");
            builder.AddAttribute(113, "class", "tw-p-4 tw-rounded-lg tw-border tw-border-headertext/10 tw-bg-containerwrapper");
            builder.OpenElement(114, "table");
            builder.AddAttribute(115, "class", "tw-w-full tw-text-sm");
            builder.OpenElement(116, "thead");
            builder.OpenElement(117, "tr");
            builder.AddAttribute(118, "class", "tw-text-left tw-border-b tw-border-headertext/10");
            AddText(builder, 119, "th", "tw-pb-3 tw-font-semibold tw-text-headertext", "AIStudio.WhatIf.Metric");
            builder.AddMarkupContent(122, CellIndent);
            AddText(builder, 123, "th", "tw-pb-3 tw-font-semibold tw-text-headertext tw-text-center", "AIStudio.WhatIf.Current");
            builder.AddMarkupContent(126, CellIndent);
            AddText(builder, 127, "th", "tw-pb-3 tw-font-semibold tw-text-headertext tw-text-center", "AIStudio.WhatIf.Simulated");
            builder.AddMarkupContent(130, CellIndent);
            AddText(builder, 131, "th", "tw-pb-3 tw-font-semibold tw-text-headertext tw-text-right", "AIStudio.WhatIf.Change");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(134, "\r\n                        ");
            builder.OpenElement(135, "tbody");
            // Each row uses nine numbers, from 136 to 144, so the separator after it is 145.
            AddMetricRow(builder, 136, "AIStudio.WhatIf.AvgCycleTime", "4.2 days", "3.1 days", "-26%", "tw-text-success", true);
            builder.AddMarkupContent(145, RowIndent);
            AddMetricRow(builder, 146, "AIStudio.WhatIf.CasesPerDay", "45", "62", "+38%", "tw-text-success", true);
            builder.AddMarkupContent(155, RowIndent);
            AddMetricRow(builder, 156, "AIStudio.WhatIf.SLACompliance", "78%", "91%", "+13 pts", "tw-text-success", true);
            builder.AddMarkupContent(165, RowIndent);
            AddMetricRow(builder, 166, "AIStudio.WhatIf.CostPerCase", "$847", "$723", "-15%", "tw-text-success", true);
            builder.AddMarkupContent(175, RowIndent);
            AddMetricRow(builder, 176, "AIStudio.WhatIf.ResourceUtilization", "89%", "94%", "+5 pts", "tw-text-success", true);
            builder.AddMarkupContent(185, RowIndent);
            AddMetricRow(builder, 186, "AIStudio.WhatIf.BottleneckTime", "8.5 hours", "4.2 hours", "-51%", "tw-text-success", true);
            builder.AddMarkupContent(195, RowIndent);
            // The only row passed bordered false, so it draws no bottom rule as the table's last
            // row, and it uses the warning colour for its rise.
            AddMetricRow(builder, 196, "AIStudio.WhatIf.ErrorRate", "3.2%", "3.4%", "+0.2 pts", "tw-text-warning", false);
            // Closes tbody, table and the card div at 112; the scroll container at 110 stays open
            // for the summary and actions.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(204, "\r\n\r\n                ");

            // Summary
            builder.OpenElement(205, "div");
            builder.AddAttribute(206, "class", "tw-mt-4 tw-p-4 tw-rounded-lg tw-border tw-border-success/30 tw-bg-success/5");
            builder.OpenElement(207, "div");
            builder.AddAttribute(208, "class", "tw-flex tw-items-start tw-space-x-3");
            builder.AddMarkupContent(209, "<div class=\"tw-w-10 tw-h-10 tw-rounded-lg tw-bg-success/20 tw-flex tw-items-center tw-justify-center tw-flex-shrink-0\"><i class=\"fas fa-check-circle tw-text-success tw-text-lg\"></i></div>\r\n                        ");
            builder.OpenElement(210, "div");
            AddText(builder, 211, "h4", "tw-font-semibold tw-text-headertext tw-mb-1", "AIStudio.WhatIf.SimulationSummary");
            builder.AddMarkupContent(214, RowIndent);
            // The summary paragraph is literal English markup, so it is not translated and does
            // not follow the figures given to the rows above.
            builder.AddMarkupContent(215, "<p class=\"tw-text-sm tw-text-bodytext\">\r\n                                This scenario shows significant improvements across all key metrics. Increasing the approval threshold to $10,000\r\n                                and enabling auto-approve for low-risk cases would reduce cycle time by 26% while improving SLA compliance by 13 points.\r\n                                The slight increase in error rate (0.2 pts) is within acceptable tolerance.\r\n                            </p>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(216, "\r\n\r\n                ");

            // Actions
            builder.OpenElement(217, "div");
            builder.AddAttribute(218, "class", "tw-mt-4 tw-flex tw-space-x-3");
            AddIconButton(builder, 219, "tw-px-4 tw-py-2 tw-bg-primary tw-text-white tw-rounded-lg tw-text-sm tw-font-medium hover:tw-bg-primary/90", "save", "AIStudio.WhatIf.SaveScenario");
            builder.AddMarkupContent(223, "\r\n                    ");
            AddIconButton(builder, 224, "tw-px-4 tw-py-2 tw-border tw-border-headertext/20 tw-text-headertext tw-rounded-lg tw-text-sm tw-font-medium hover:tw-bg-headertext/5", "download", "AIStudio.WhatIf.ExportResults");
            builder.AddMarkupContent(228, "\r\n                    ");
            AddIconButton(builder, 229, "tw-px-4 tw-py-2 tw-border tw-border-headertext/20 tw-text-headertext tw-rounded-lg tw-text-sm tw-font-medium hover:tw-bg-headertext/5", "redo", "AIStudio.WhatIf.Reset");
            builder.CloseElement();

            // Closes the scroll container (110), the right column (104), the two-column row (14)
            // and the root div (0).
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Uses sequence, sequence+1 and sequence+2; AddContent HTML-encodes the localized string,
        /// so translations are shown as text even if they contain angle brackets.
        /// </summary>
        private void AddText(RenderTreeBuilder builder, int sequence, string element, string cssClass, string key)
        {
            builder.OpenElement(sequence, element);
            builder.AddAttribute(sequence + 1, "class", cssClass);
            builder.AddContent(sequence + 2, L[key].Value);
            builder.CloseElement();
        }

        /// <summary>
        /// Uses sequence through sequence+8, with sequence+3 to +5 taken by the nested AddText. The
        /// current and new values are interpolated into raw markup without encoding, so callers
        /// must pass markup-free text. Position becomes the range input's value attribute; with no
        /// min or max set, 60 places the thumb at 60% of the track.
        /// </summary>
        private void AddSlider(RenderTreeBuilder builder, int sequence, string labelKey, string currentValue, string newValue, int position)
        {
            builder.OpenElement(sequence, "div");
            builder.OpenElement(sequence + 1, "div");
            builder.AddAttribute(sequence + 2, "class", "tw-flex tw-justify-between tw-text-sm tw-mb-2");
            AddText(builder, sequence + 3, "span", "tw-text-bodytext", labelKey);
            builder.AddMarkupContent(sequence + 6, RowIndent);
            builder.AddMarkupContent(sequence + 7, $"<div class=\"tw-flex tw-space-x-4\"><span class=\"tw-text-headertext/50\">{currentValue}</span>{CellIndent}<span class=\"tw-text-primary tw-font-medium\">{newValue}</span></div>");
            builder.CloseElement();
            builder.AddMarkupContent(sequence + 8, $"\r\n                        <input type=\"range\" class=\"tw-w-full tw-h-2 tw-bg-headertext/10 tw-rounded-lg tw-appearance-none tw-cursor-pointer\" value=\"{position}\">");
            builder.CloseElement();
        }

        /// <summary>
        /// Uses sequence through sequence+5, with the label taking sequence+1 to +3. Both bars are
        /// absolutely positioned from the left edge, and the success bar comes later in the markup,
        /// so it paints over the base bar. With 45 and 62, the base colour is covered and green
        /// extends past it. With 60 and 44, the last 16% of the base bar stays visible.
        /// </summary>
        private void AddImpactBar(RenderTreeBuilder builder, int sequence, string labelKey, string baseClass, int baseWidth, int newWidth, string change)
        {
            builder.OpenElement(sequence, "div");
            AddText(builder, sequence + 1, "p", "tw-text-xs tw-text-bodytext tw-mb-1", labelKey);
            builder.AddMarkupContent(sequence + 4, "\r\n                        ");
            builder.AddMarkupContent(sequence + 5,
                "<div class=\"tw-flex tw-items-center tw-space-x-2\"><div class=\"tw-flex-1 tw-h-3 tw-bg-headertext/10 tw-rounded-full tw-overflow-hidden tw-relative\">" +
                $"<div class=\"tw-absolute tw-inset-y-0 tw-left-0 {baseClass} tw-rounded-full\" style=\"width: {baseWidth}%\"></div>{CellIndent}" +
                $"<div class=\"tw-absolute tw-inset-y-0 tw-left-0 tw-bg-success tw-rounded-full\" style=\"width: {newWidth}%\"></div></div>{RowIndent}" +
                $"<span class=\"tw-text-xs tw-text-success tw-font-medium\">{change}</span></div>");
            builder.CloseElement();
        }

        /// <summary>
        /// Uses sequence through sequence+8. When bordered is false, sequence+1 is simply skipped,
        /// which Blazor allows because numbers only need to rise within a block.
        /// </summary>
        private void AddMetricRow(RenderTreeBuilder builder, int sequence, string labelKey, string current, string simulated, string change, string changeClass, bool bordered)
        {
            builder.OpenElement(sequence, "tr");
            if (bordered)
            {
                // The class attribute must come right after OpenElement and before any content,
                // which is why this optional step precedes the label cell.
                builder.AddAttribute(sequence + 1, "class", "tw-border-b tw-border-headertext/5");
            }
            AddText(builder, sequence + 2, "td", "tw-py-3 tw-text-bodytext", labelKey);
            builder.AddMarkupContent(sequence + 5, CellIndent);
            // The current, simulated and change cells are raw markup, so their strings and
            // changeClass go into the HTML unencoded, and only the label cell is localized.
            builder.AddMarkupContent(sequence + 6, $"<td class=\"tw-py-3 tw-text-center tw-text-headertext\">{current}</td>{CellIndent}");
            builder.AddMarkupContent(sequence + 7, $"<td class=\"tw-py-3 tw-text-center tw-text-headertext tw-font-medium\">{simulated}</td>{CellIndent}");
            builder.AddMarkupContent(sequence + 8, $"<td class=\"tw-py-3 tw-text-right {changeClass} tw-font-medium\">{change}</td>");
            builder.CloseElement();
        }

        /// <summary>
        /// Uses sequence through sequence+3. The icon name forms the Font Awesome class, so "play"
        /// becomes fa-play, and the label goes through AddContent with HTML encoding.
        /// </summary>
        private void AddIconButton(RenderTreeBuilder builder, int sequence, string cssClass, string icon, string labelKey)
        {
            builder.OpenElement(sequence, "button");
            builder.AddAttribute(sequence + 1, "class", cssClass);
            builder.AddMarkupContent(sequence + 2, $"<i class=\"fas fa-{icon} tw-mr-2\"></i>");
            builder.AddContent(sequence + 3, L[labelKey].Value);
            builder.CloseElement();
        }
    }
}
