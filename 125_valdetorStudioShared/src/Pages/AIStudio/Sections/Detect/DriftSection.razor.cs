/*
 * Renders a model drift dashboard. It has a header with a title and two dropdowns, an alert banner
 * with a retrain prompt, and a two-column body. The body holds an accuracy-over-time chart beside
 * cards for feature drift, process drift, model statistics and actions. Everything is built in one
 * pass of BuildRenderTree, with no parameters, fields or lifecycle overrides, so for a given
 * culture each render yields the same tree. Headings and labels come through the injected
 * localizer L. Every number, chart point and status badge, and several labels, are literal text.
 * Nothing on the page binds input or raises events back into the component.
 */
namespace valdetor.Studio.Shared.Pages.AIStudio.Sections.Detect
{
    /// <summary>
    /// Holds no state of its own beyond the injected localizer, so a rerender can only change what
    /// is shown through the current culture's strings.
    /// </summary>
    public class DriftSection : global::Microsoft.AspNetCore.Components.ComponentBase
    {
        #pragma warning disable 1998
        /// <summary>
        /// Builds the tree as a flat sequence of open, attribute, content and close calls. Each
        /// OpenElement must be matched by a CloseElement in nesting order. Attributes must follow
        /// their OpenElement before any child content. The integer first argument is a sequence
        /// number that the renderer's diff uses to pair frames between renders, so the numbers stay
        /// literal and increasing; computing or reusing them would make the diff match the wrong
        /// frames.
        /// </summary>
        protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // The outer column fills its parent's height; the flex-1 body row further down depends
            // on this full height to take the leftover space.
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-h-full tw-p-6 tw-space-y-6");
            __builder.OpenElement(2, "div");
            __builder.AddAttribute(3, "class", "tw-flex tw-items-center tw-justify-between");
            __builder.OpenElement(4, "div");
            __builder.AddAttribute(5, "class", "tw-flex tw-items-center tw-space-x-3");
            // A static icon tile goes in as one raw markup frame: the renderer inserts the HTML
            // without encoding it and diffs it as a single string rather than element by element.
            __builder.AddMarkupContent(6, "<div class=\"tw-w-10 tw-h-10 tw-rounded-lg tw-bg-primary/10 tw-flex tw-items-center tw-justify-center\"><i class=\"fas fa-chart-line tw-text-lg tw-text-primary\"></i></div>\r\n            ");
            __builder.OpenElement(7, "div");
            __builder.OpenElement(8, "h2");
            __builder.AddAttribute(9, "class", "tw-text-lg tw-font-semibold tw-text-headertext");
            // The injected localizer is cast to the non-generic IStringLocalizer and indexed by
            // key. The LocalizedString is added as text content, so it is HTML-encoded. With a
            // resource-backed localizer, a missing key yields the key itself, e.g. the heading
            // would read AIStudio.Drift.Title.
            __builder.AddContent(10, (global::Microsoft.Extensions.Localization.LocalizedString)((global::Microsoft.Extensions.Localization.IStringLocalizer)this.L)["AIStudio.Drift.Title"]);
            __builder.CloseElement();
            // Whitespace-only markup frames keep the source spacing as text nodes between
            // siblings. They have their own literal sequence numbers, so removing one renumbers
            // nothing, though it may change spacing between inline content.
            __builder.AddMarkupContent(11, "\r\n                ");
            __builder.OpenElement(12, "p");
            __builder.AddAttribute(13, "class", "tw-text-sm tw-text-bodytext");
            __builder.AddContent(14, (global::Microsoft.Extensions.Localization.LocalizedString)((global::Microsoft.Extensions.Localization.IStringLocalizer)this.L)["AIStudio.Drift.Description"]);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(15, "\r\n        ");
            __builder.OpenElement(16, "div");
            __builder.AddAttribute(17, "class", "tw-flex tw-space-x-3");
            // The model dropdown lists three literal options with no value attributes, no binding
            // and no change handler. The chosen option lives only in the browser's select element,
            // and the component never reads it, so nothing else on the page follows it.
            __builder.OpenElement(18, "select");
            __builder.AddAttribute(19, "class", "tw-px-3 tw-py-2 tw-rounded-lg tw-border tw-border-headertext/20 tw-bg-background tw-text-sm tw-text-headertext");
            __builder.OpenElement(20, "option");
            __builder.AddContent(21, "Activity Predictor");
            __builder.CloseElement();
            __builder.AddMarkupContent(22, "\r\n                ");
            __builder.OpenElement(23, "option");
            __builder.AddContent(24, "SLA Breach Predictor");
            __builder.CloseElement();
            __builder.AddMarkupContent(25, "\r\n                ");
            __builder.OpenElement(26, "option");
            __builder.AddContent(27, "Duration Estimator");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(28, "\r\n            ");
            __builder.OpenElement(29, "select");
            __builder.AddAttribute(30, "class", "tw-px-3 tw-py-2 tw-rounded-lg tw-border tw-border-headertext/20 tw-bg-background tw-text-sm tw-text-headertext");
            __builder.OpenElement(31, "option");
            // With no selected attribute, the browser initially shows the first option, Last 90
            // days, even though the options are not in numeric order.
            __builder.AddContent(32, "Last 90 days");
            __builder.CloseElement();
            __builder.AddMarkupContent(33, "\r\n                ");
            __builder.OpenElement(34, "option");
            __builder.AddContent(35, "Last 30 days");
            __builder.CloseElement();
            __builder.AddMarkupContent(36, "\r\n                ");
            __builder.OpenElement(37, "option");
            __builder.AddContent(38, "Last 180 days");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(39, "\r\n\r\n    ");
            __builder.OpenElement(40, "div");
            // A danger-tinted banner laid out as a row: the icon and text sit on the left, and
            // justify-between pushes the retrain button to the right.
            __builder.AddAttribute(41, "class", "tw-p-4 tw-rounded-lg tw-border tw-border-danger/30 tw-bg-danger/5 tw-flex tw-items-center tw-justify-between");
            __builder.OpenElement(42, "div");
            __builder.AddAttribute(43, "class", "tw-flex tw-items-center tw-space-x-3");
            __builder.AddMarkupContent(44, "<div class=\"tw-w-10 tw-h-10 tw-rounded-lg tw-bg-danger/20 tw-flex tw-items-center tw-justify-center\"><i class=\"fas fa-exclamation-circle tw-text-lg tw-text-danger\"></i></div>\r\n            ");
            __builder.OpenElement(45, "div");
            // This headline is literal English and reads the same in every culture. Its 18% lines
            // up with the statistics card below: baseline 87.3% minus current 69.2% is 18.1
            // points.
            __builder.AddMarkupContent(46, "<p class=\"tw-font-semibold tw-text-danger\">Drift Alert: Accuracy dropped 18% in last 30 days</p>\r\n                ");
            __builder.OpenElement(47, "p");
            __builder.AddAttribute(48, "class", "tw-text-sm tw-text-bodytext");
            __builder.AddContent(49, (global::Microsoft.Extensions.Localization.LocalizedString)((global::Microsoft.Extensions.Localization.IStringLocalizer)this.L)["AIStudio.Drift.RecommendationRetrain"]);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(50, "\r\n        ");
            // The button has no event attribute, so clicking it runs no component code. Its label
            // is localized, unlike the sidebar's Retrain Model button.
            __builder.OpenElement(51, "button");
            __builder.AddAttribute(52, "class", "tw-px-4 tw-py-2 tw-bg-primary tw-text-white tw-rounded-lg tw-text-sm tw-font-medium hover:tw-bg-primary/90");
            __builder.AddContent(53, (global::Microsoft.Extensions.Localization.LocalizedString)((global::Microsoft.Extensions.Localization.IStringLocalizer)this.L)["AIStudio.Drift.RetrainModel"]);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(54, "\r\n\r\n    ");
            __builder.OpenElement(55, "div");
            // The body row takes the remaining height through flex-1 and hides overflow, so a
            // short viewport clips the chart and sidebar instead of scrolling. The chart column
            // grows while the sidebar keeps a fixed width.
            __builder.AddAttribute(56, "class", "tw-flex tw-flex-1 tw-space-x-6 tw-overflow-hidden");
            __builder.OpenElement(57, "div");
            __builder.AddAttribute(58, "class", "tw-flex-1 tw-flex tw-flex-col tw-space-y-4");
            __builder.OpenElement(59, "h3");
            __builder.AddAttribute(60, "class", "tw-text-sm tw-font-semibold tw-text-headertext");
            __builder.AddContent(61, (global::Microsoft.Extensions.Localization.LocalizedString)((global::Microsoft.Extensions.Localization.IStringLocalizer)this.L)["AIStudio.Drift.ModelPerformanceDrift"]);
            __builder.CloseElement();
            __builder.AddMarkupContent(62, "\r\n            ");
            // The whole chart is one static markup block. Justify-between spreads the y-axis
            // labels 100% to 50% evenly, so each 10-point step is 20% of the plot height. The 70%
            // threshold is two steps above 50%, which is why the dashed line sits at bottom: 40%.
            // Dots are placed by CSS percentages. The SVG polylines use raw coordinates and share
            // endpoints at 250,15 and 350,35, so the success, warning and danger segments join
            // into one line.
            __builder.AddMarkupContent(63, "<div class=\"tw-flex-1 tw-p-6 tw-rounded-lg tw-border tw-border-headertext/10 tw-bg-containerwrapper\"><div class=\"tw-flex tw-h-full\"><div class=\"tw-flex tw-flex-col tw-justify-between tw-text-xs tw-text-bodytext tw-pr-3\"><span>100%</span>\r\n                        <span>90%</span>\r\n                        <span>80%</span>\r\n                        <span>70%</span>\r\n                        <span>60%</span>\r\n                        <span>50%</span></div>\r\n                    <div class=\"tw-flex-1 tw-relative tw-border-l tw-border-b tw-border-headertext/20\"><div class=\"tw-absolute tw-w-full tw-border-t tw-border-dashed tw-border-warning\" style=\"bottom: 40%\"></div>\r\n                        <span class=\"tw-absolute tw-right-0 tw-text-xs tw-text-warning\" style=\"bottom: 40%\">Threshold (70%)</span>\r\n\r\n                        <svg class=\"tw-absolute tw-inset-0 tw-w-full tw-h-full\" preserveAspectRatio=\"none\"><polyline fill=\"none\" stroke=\"rgb(var(--color-success))\" stroke-width=\"3\" points=\"0,15 50,12 100,18 150,15 200,12 250,15\"></polyline>\r\n                            <polyline fill=\"none\" stroke=\"rgb(var(--color-warning))\" stroke-width=\"3\" points=\"250,15 300,25 350,35\"></polyline>\r\n                            <polyline fill=\"none\" stroke=\"rgb(var(--color-danger))\" stroke-width=\"3\" points=\"350,35 400,50 450,55\"></polyline></svg>\r\n\r\n                        <div class=\"tw-absolute tw-w-3 tw-h-3 tw-rounded-full tw-bg-success tw-border-2 tw-border-white\" style=\"left: 0%; bottom: 85%\"></div>\r\n                        <div class=\"tw-absolute tw-w-3 tw-h-3 tw-rounded-full tw-bg-success tw-border-2 tw-border-white\" style=\"left: 11%; bottom: 88%\"></div>\r\n                        <div class=\"tw-absolute tw-w-3 tw-h-3 tw-rounded-full tw-bg-success tw-border-2 tw-border-white\" style=\"left: 22%; bottom: 82%\"></div>\r\n                        <div class=\"tw-absolute tw-w-3 tw-h-3 tw-rounded-full tw-bg-success tw-border-2 tw-border-white\" style=\"left: 33%; bottom: 85%\"></div>\r\n                        <div class=\"tw-absolute tw-w-3 tw-h-3 tw-rounded-full tw-bg-success tw-border-2 tw-border-white\" style=\"left: 44%; bottom: 88%\"></div>\r\n                        <div class=\"tw-absolute tw-w-3 tw-h-3 tw-rounded-full tw-bg-success tw-border-2 tw-border-white\" style=\"left: 55%; bottom: 85%\"></div>\r\n                        <div class=\"tw-absolute tw-w-3 tw-h-3 tw-rounded-full tw-bg-warning tw-border-2 tw-border-white\" style=\"left: 66%; bottom: 75%\"></div>\r\n                        <div class=\"tw-absolute tw-w-3 tw-h-3 tw-rounded-full tw-bg-warning tw-border-2 tw-border-white\" style=\"left: 77%; bottom: 65%\"></div>\r\n                        <div class=\"tw-absolute tw-w-3 tw-h-3 tw-rounded-full tw-bg-danger tw-border-2 tw-border-white\" style=\"left: 88%; bottom: 50%\"></div>\r\n                        <div class=\"tw-absolute tw-w-3 tw-h-3 tw-rounded-full tw-bg-danger tw-border-2 tw-border-white tw-ring-4 tw-ring-danger/20\" style=\"left: 95%; bottom: 45%\"></div>\r\n\r\n                        <div class=\"tw-absolute tw-px-2 tw-py-1 tw-bg-danger tw-text-white tw-text-xs tw-rounded tw-font-medium\" style=\"right: 5%; bottom: 38%\">\r\n                            DRIFT\r\n                        </div></div></div>\r\n                <div class=\"tw-flex tw-justify-between tw-text-xs tw-text-bodytext tw-mt-2 tw-pl-8\"><span>Nov</span>\r\n                    <span>Dec</span>\r\n                    <span>Jan</span>\r\n                    <span>Feb</span></div></div>");
            __builder.CloseElement();
            __builder.AddMarkupContent(64, "\r\n\r\n        ");
            __builder.OpenElement(65, "div");
            // The sidebar column has the fixed w-80 width and stacks four blocks top to bottom:
            // feature drift, process drift, model statistics, then the action buttons.
            __builder.AddAttribute(66, "class", "tw-w-80 tw-flex tw-flex-col tw-space-y-4");
            __builder.OpenElement(67, "div");
            __builder.AddAttribute(68, "class", "tw-p-4 tw-rounded-lg tw-border tw-border-headertext/10 tw-bg-containerwrapper");
            __builder.OpenElement(69, "h4");
            __builder.AddAttribute(70, "class", "tw-text-sm tw-font-semibold tw-text-headertext tw-mb-3");
            __builder.AddContent(71, (global::Microsoft.Extensions.Localization.LocalizedString)((global::Microsoft.Extensions.Localization.IStringLocalizer)this.L)["AIStudio.Drift.DataDistributionDrift"]);
            __builder.CloseElement();
            __builder.AddMarkupContent(72, "\r\n                ");
            // Feature names and their DRIFT, OK or WARNING badges are fixed here. Each row's
            // danger, success or warning colour class is set by hand, not derived from any value.
            __builder.AddMarkupContent(73, "<div class=\"tw-space-y-3\"><div class=\"tw-flex tw-items-center tw-justify-between tw-text-sm\"><span class=\"tw-text-bodytext\">Order Amount</span>\r\n                        <span class=\"tw-px-2 tw-py-0.5 tw-bg-danger/20 tw-text-danger tw-rounded tw-text-xs tw-font-medium\">DRIFT</span></div>\r\n                    <div class=\"tw-flex tw-items-center tw-justify-between tw-text-sm\"><span class=\"tw-text-bodytext\">Customer Type</span>\r\n                        <span class=\"tw-px-2 tw-py-0.5 tw-bg-success/20 tw-text-success tw-rounded tw-text-xs tw-font-medium\">OK</span></div>\r\n                    <div class=\"tw-flex tw-items-center tw-justify-between tw-text-sm\"><span class=\"tw-text-bodytext\">Region</span>\r\n                        <span class=\"tw-px-2 tw-py-0.5 tw-bg-success/20 tw-text-success tw-rounded tw-text-xs tw-font-medium\">OK</span></div>\r\n                    <div class=\"tw-flex tw-items-center tw-justify-between tw-text-sm\"><span class=\"tw-text-bodytext\">Product Category</span>\r\n                        <span class=\"tw-px-2 tw-py-0.5 tw-bg-warning/20 tw-text-warning tw-rounded tw-text-xs tw-font-medium\">WARNING</span></div>\r\n                    <div class=\"tw-flex tw-items-center tw-justify-between tw-text-sm\"><span class=\"tw-text-bodytext\">Day of Week</span>\r\n                        <span class=\"tw-px-2 tw-py-0.5 tw-bg-success/20 tw-text-success tw-rounded tw-text-xs tw-font-medium\">OK</span></div></div>");
            __builder.CloseElement();
            __builder.AddMarkupContent(74, "\r\n\r\n            ");
            __builder.OpenElement(75, "div");
            __builder.AddAttribute(76, "class", "tw-p-4 tw-rounded-lg tw-border tw-border-headertext/10 tw-bg-containerwrapper");
            __builder.OpenElement(77, "h4");
            __builder.AddAttribute(78, "class", "tw-text-sm tw-font-semibold tw-text-headertext tw-mb-3");
            __builder.AddContent(79, (global::Microsoft.Extensions.Localization.LocalizedString)((global::Microsoft.Extensions.Localization.IStringLocalizer)this.L)["AIStudio.Drift.ProcessDrift"]);
            __builder.CloseElement();
            __builder.AddMarkupContent(80, "\r\n                ");
            // Each metric row follows one pattern: a localized label span on the left and a
            // literal value span on the right, separated by justify-between. A new row copies the
            // pattern with sequence numbers not used elsewhere in this method.
            __builder.OpenElement(81, "div");
            __builder.AddAttribute(82, "class", "tw-space-y-3");
            __builder.OpenElement(83, "div");
            __builder.AddAttribute(84, "class", "tw-flex tw-justify-between tw-text-sm");
            __builder.OpenElement(85, "span");
            __builder.AddAttribute(86, "class", "tw-text-bodytext");
            __builder.AddContent(87, (global::Microsoft.Extensions.Localization.LocalizedString)((global::Microsoft.Extensions.Localization.IStringLocalizer)this.L)["AIStudio.Drift.NewActivities"]);
            __builder.CloseElement();
            __builder.AddMarkupContent(88, "\r\n                        ");
            // The value and its colour class are both literal, so the warning, danger or success
            // tint of each metric never reacts to the number shown.
            __builder.AddMarkupContent(89, "<span class=\"tw-font-medium tw-text-warning\">2</span>");
            __builder.CloseElement();
            __builder.AddMarkupContent(90, "\r\n                    ");
            __builder.OpenElement(91, "div");
            __builder.AddAttribute(92, "class", "tw-flex tw-justify-between tw-text-sm");
            __builder.OpenElement(93, "span");
            __builder.AddAttribute(94, "class", "tw-text-bodytext");
            __builder.AddContent(95, (global::Microsoft.Extensions.Localization.LocalizedString)((global::Microsoft.Extensions.Localization.IStringLocalizer)this.L)["AIStudio.Drift.RemovedActivities"]);
            __builder.CloseElement();
            __builder.AddMarkupContent(96, "\r\n                        ");
            __builder.AddMarkupContent(97, "<span class=\"tw-font-medium tw-text-headertext\">0</span>");
            __builder.CloseElement();
            __builder.AddMarkupContent(98, "\r\n                    ");
            __builder.OpenElement(99, "div");
            __builder.AddAttribute(100, "class", "tw-flex tw-justify-between tw-text-sm");
            __builder.OpenElement(101, "span");
            __builder.AddAttribute(102, "class", "tw-text-bodytext");
            __builder.AddContent(103, (global::Microsoft.Extensions.Localization.LocalizedString)((global::Microsoft.Extensions.Localization.IStringLocalizer)this.L)["AIStudio.Drift.PathChanges"]);
            __builder.CloseElement();
            __builder.AddMarkupContent(104, "\r\n                        ");
            __builder.AddMarkupContent(105, "<span class=\"tw-font-medium tw-text-warning\">14%</span>");
            __builder.CloseElement();
            __builder.AddMarkupContent(106, "\r\n                    ");
            __builder.OpenElement(107, "div");
            __builder.AddAttribute(108, "class", "tw-flex tw-justify-between tw-text-sm");
            __builder.OpenElement(109, "span");
            __builder.AddAttribute(110, "class", "tw-text-bodytext");
            __builder.AddContent(111, (global::Microsoft.Extensions.Localization.LocalizedString)((global::Microsoft.Extensions.Localization.IStringLocalizer)this.L)["AIStudio.Drift.AvgDurationChange"]);
            __builder.CloseElement();
            __builder.AddMarkupContent(112, "\r\n                        ");
            __builder.AddMarkupContent(113, "<span class=\"tw-font-medium tw-text-danger\">+23%</span>");
            __builder.CloseElement();
            __builder.AddMarkupContent(114, "\r\n                    ");
            __builder.OpenElement(115, "div");
            __builder.AddAttribute(116, "class", "tw-flex tw-justify-between tw-text-sm");
            __builder.OpenElement(117, "span");
            __builder.AddAttribute(118, "class", "tw-text-bodytext");
            __builder.AddContent(119, (global::Microsoft.Extensions.Localization.LocalizedString)((global::Microsoft.Extensions.Localization.IStringLocalizer)this.L)["AIStudio.Drift.VolumeChange"]);
            __builder.CloseElement();
            __builder.AddMarkupContent(120, "\r\n                        ");
            __builder.AddMarkupContent(121, "<span class=\"tw-font-medium tw-text-success\">-12%</span>");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(122, "\r\n\r\n            ");
            __builder.OpenElement(123, "div");
            __builder.AddAttribute(124, "class", "tw-p-4 tw-rounded-lg tw-border tw-border-headertext/10 tw-bg-containerwrapper");
            __builder.OpenElement(125, "h4");
            __builder.AddAttribute(126, "class", "tw-text-sm tw-font-semibold tw-text-headertext tw-mb-3");
            // The model statistics card repeats the label and value row pattern of the process
            // drift card above.
            __builder.AddContent(127, (global::Microsoft.Extensions.Localization.LocalizedString)((global::Microsoft.Extensions.Localization.IStringLocalizer)this.L)["AIStudio.Drift.ModelStatistics"]);
            __builder.CloseElement();
            __builder.AddMarkupContent(128, "\r\n                ");
            __builder.OpenElement(129, "div");
            __builder.AddAttribute(130, "class", "tw-space-y-3");
            __builder.OpenElement(131, "div");
            __builder.AddAttribute(132, "class", "tw-flex tw-justify-between tw-text-sm");
            __builder.OpenElement(133, "span");
            __builder.AddAttribute(134, "class", "tw-text-bodytext");
            __builder.AddContent(135, (global::Microsoft.Extensions.Localization.LocalizedString)((global::Microsoft.Extensions.Localization.IStringLocalizer)this.L)["AIStudio.Drift.CurrentAccuracy"]);
            __builder.CloseElement();
            __builder.AddMarkupContent(136, "\r\n                        ");
            // The current accuracy, 69.2%, sits below the chart's 70% threshold, in line with its
            // danger colour; the baseline below uses the neutral header colour.
            __builder.AddMarkupContent(137, "<span class=\"tw-font-medium tw-text-danger\">69.2%</span>");
            __builder.CloseElement();
            __builder.AddMarkupContent(138, "\r\n                    ");
            __builder.OpenElement(139, "div");
            __builder.AddAttribute(140, "class", "tw-flex tw-justify-between tw-text-sm");
            __builder.OpenElement(141, "span");
            __builder.AddAttribute(142, "class", "tw-text-bodytext");
            __builder.AddContent(143, (global::Microsoft.Extensions.Localization.LocalizedString)((global::Microsoft.Extensions.Localization.IStringLocalizer)this.L)["AIStudio.Drift.BaselineAccuracy"]);
            __builder.CloseElement();
            __builder.AddMarkupContent(144, "\r\n                        ");
            __builder.AddMarkupContent(145, "<span class=\"tw-font-medium tw-text-headertext\">87.3%</span>");
            __builder.CloseElement();
            __builder.AddMarkupContent(146, "\r\n                    ");
            __builder.OpenElement(147, "div");
            __builder.AddAttribute(148, "class", "tw-flex tw-justify-between tw-text-sm");
            __builder.OpenElement(149, "span");
            __builder.AddAttribute(150, "class", "tw-text-bodytext");
            __builder.AddContent(151, (global::Microsoft.Extensions.Localization.LocalizedString)((global::Microsoft.Extensions.Localization.IStringLocalizer)this.L)["AIStudio.Drift.LastRetrained"]);
            __builder.CloseElement();
            __builder.AddMarkupContent(152, "\r\n                        ");
            // The ages are literal relative phrases, so they never advance with real time.
            __builder.AddMarkupContent(153, "<span class=\"tw-font-medium tw-text-headertext\">45 days ago</span>");
            __builder.CloseElement();
            __builder.AddMarkupContent(154, "\r\n                    ");
            __builder.OpenElement(155, "div");
            __builder.AddAttribute(156, "class", "tw-flex tw-justify-between tw-text-sm");
            __builder.OpenElement(157, "span");
            __builder.AddAttribute(158, "class", "tw-text-bodytext");
            __builder.AddContent(159, (global::Microsoft.Extensions.Localization.LocalizedString)((global::Microsoft.Extensions.Localization.IStringLocalizer)this.L)["AIStudio.Drift.TrainingDataAge"]);
            __builder.CloseElement();
            __builder.AddMarkupContent(160, "\r\n                        ");
            __builder.AddMarkupContent(161, "<span class=\"tw-font-medium tw-text-warning\">90+ days</span>");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(162, "\r\n\r\n            ");
            __builder.OpenElement(163, "div");
            __builder.AddAttribute(164, "class", "tw-space-y-2");
            // This button is entirely static markup, so its Retrain Model label is literal
            // English. The banner's retrain button and the export button just below use localized
            // strings instead.
            __builder.AddMarkupContent(165, "<button class=\"tw-w-full tw-px-4 tw-py-2 tw-bg-primary tw-text-white tw-rounded-lg tw-text-sm tw-font-medium hover:tw-bg-primary/90\"><i class=\"fas fa-sync-alt tw-mr-2\"></i>Retrain Model\r\n                </button>\r\n                ");
            __builder.OpenElement(166, "button");
            __builder.AddAttribute(167, "class", "tw-w-full tw-px-4 tw-py-2 tw-border tw-border-headertext/20 tw-text-headertext tw-rounded-lg tw-text-sm tw-font-medium hover:tw-bg-headertext/5");
            // The icon is its own raw frame ahead of the label, so the localized text can still be
            // added as encoded content inside the same button.
            __builder.AddMarkupContent(168, "<i class=\"fas fa-download tw-mr-2\"></i>");
            __builder.AddContent(169, (global::Microsoft.Extensions.Localization.LocalizedString)((global::Microsoft.Extensions.Localization.IStringLocalizer)this.L)["AIStudio.Drift.ExportReport"]);
            __builder.CloseElement();
            __builder.CloseElement();
            // These final closes unwind the sidebar, the body row and the outer column, in that
            // order. A missing or extra CloseElement would leave the tree unbalanced.
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
        #pragma warning restore 1998
        /// <summary>
        /// Dependency injection sets this property before the component's first render, so it is
        /// available throughout BuildRenderTree. The generic argument ties lookups to the resources
        /// associated with SharedResources. The private setter is used only by injection.
        /// </summary>
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private global::Microsoft.Extensions.Localization.IStringLocalizer<valdetor.Studio.Shared.Resources.SharedResources> L { get; set; }
    }
}
