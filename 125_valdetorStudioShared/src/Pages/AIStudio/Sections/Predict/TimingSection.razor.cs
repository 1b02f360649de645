/*
 * Renders a fixed timing dashboard as a Blazor render tree. At the top is a header with a title, a
 * description and a three-option select; below it is a row with a scrollable timeline of five case
 * cards beside a fixed-width sidebar of summary panels. BuildRenderTree opens the two outer
 * containers and calls BuildHeader, BuildTimeline and BuildSidebar in that order. Each helper
 * appends frames to the same builder and closes every element it opens. The only state is the
 * injected localizer, used for headings and status labels; case numbers, times, percentages and
 * counts are literal text or markup.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using valdetor.Studio.Shared.Resources;

namespace valdetor.Studio.Shared.Pages.AIStudio.Sections.Predict;

/// <summary>
/// Derives directly from ComponentBase and supplies its markup in code, with no parameters,
/// lifecycle overrides or event handlers, so every render yields the same tree apart from the
/// localized strings.
/// </summary>
public class TimingSection : ComponentBase
{
    /// <summary>
    /// Dependency injection sets this before the first render; the default! initializer only
    /// silences the nullable warning, so the property is still null inside a constructor. Keys are
    /// looked up against the SharedResources resource set.
    /// </summary>
    [Inject] private IStringLocalizer<SharedResources> L { get; set; } = default!;

    /// <summary>
    /// Blazor calls this on each render. The helper calls must stay in this order and inside the
    /// open elements shown: the header sits directly in the outer column, while the timeline and
    /// the sidebar must both fall between the OpenElement with sequence 27 and its CloseElement so
    /// that they share one flex row.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Outer column: h-full fills the parent's height and space-y-6 separates the header from
        // the row below.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-h-full tw-p-6 tw-space-y-6");
        // BuildHeader uses sequence numbers 2 through 25, so numbering here resumes at 26. A frame
        // added inside a helper needs a number that keeps the whole series ascending and fixed per
        // call site, so that render diffing can match frames between renders; otherwise the later
        // ranges have to be shifted.
        BuildHeader(builder);
        // Whitespace-only text frames keep the gaps between sibling elements. Inside these flex
        // containers they produce no visible box, but each one still takes a sequence number.
        builder.AddMarkupContent(26, "\r\n\r\n    ");
        // flex-1 lets this row take the height left after the header, and overflow-hidden clips it
        // so that the timeline's own overflow-auto list scrolls instead of the page growing.
        builder.OpenElement(27, "div");
        builder.AddAttribute(28, "class", "tw-flex tw-flex-1 tw-space-x-6 tw-overflow-hidden");
        // The timeline uses sequences 29 to 111 and the sidebar uses 113 to 161, with 112 spent on
        // the separator between them.
        BuildTimeline(builder);
        builder.AddMarkupContent(112, "\r\n\r\n        ");
        BuildSidebar(builder);
        // The first CloseElement ends the row opened at sequence 27 and the second ends the outer
        // column; both rely on the helpers leaving the open and close calls balanced.
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Builds a row with the icon and the two localized heading lines on the left and the process
    /// select on the right, with justify-between pushing them to opposite ends. It opens three
    /// elements around the title block and closes all of them, then the select, then the row,
    /// before returning.
    /// </summary>
    private void BuildHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "tw-flex tw-items-center tw-justify-between");

        // Inner group in which space-x-3 spaces the icon tile away from the text block.
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "tw-flex tw-items-center tw-space-x-3");
        // The icon tile is static, so it goes in as one markup frame rather than separate element
        // frames; AddMarkupContent inserts the string as raw HTML without encoding it.
        builder.AddMarkupContent(6, "<div class=\"tw-w-10 tw-h-10 tw-rounded-lg tw-bg-primary/10 tw-flex tw-items-center tw-justify-center\"><i class=\"fas fa-clock tw-text-lg tw-text-primary\"></i></div>\r\n            ");
        builder.OpenElement(7, "div");
        builder.OpenElement(8, "h2");
        builder.AddAttribute(9, "class", "tw-text-lg tw-font-semibold tw-text-headertext");
        // AddContent writes the localized string as a text node, so any HTML characters in a
        // translation appear as text instead of being parsed.
        builder.AddContent(10, L["AIStudio.Timing.Title"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(11, "\r\n                ");
        builder.OpenElement(12, "p");
        builder.AddAttribute(13, "class", "tw-text-sm tw-text-bodytext");
        builder.AddContent(14, L["AIStudio.Timing.Description"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(15, "\r\n        ");
        // The options carry no value attributes, so under HTML rules each option's value is its
        // text. The first option starts selected because none is marked selected.
        builder.OpenElement(16, "select");
        builder.AddAttribute(17, "class", "tw-px-3 tw-py-2 tw-rounded-lg tw-border tw-border-headertext/20 tw-bg-background tw-text-sm tw-text-headertext");
        builder.OpenElement(18, "option");
        builder.AddContent(19, "Order Processing");
        builder.CloseElement();
        builder.AddMarkupContent(20, "\r\n            ");
        builder.OpenElement(21, "option");
        builder.AddContent(22, "Invoice Processing");
        builder.CloseElement();
        builder.AddMarkupContent(23, "\r\n            ");
        builder.OpenElement(24, "option");
        builder.AddContent(25, "Customer Onboarding");
        builder.CloseElement();
        builder.CloseElement();

        // Closes the header row opened at sequence 2.
        builder.CloseElement();
    }

    /// <summary>
    /// Builds the timeline column: a heading, then a scrolling list with a row of day ticks and
    /// five case cards. Each card is a bordered box holding a header row (title block plus status
    /// pill), a progress bar and a footer row with estimated completion and remaining time.
    /// Success, danger and warning cards use that colour for border, background, pill and bar. The
    /// two in-progress cards use a neutral box with a primary-coloured pill and bar.
    /// </summary>
    private void BuildTimeline(RenderTreeBuilder builder)
    {
        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "class", "tw-flex-1 tw-flex tw-flex-col tw-space-y-4");
        builder.OpenElement(31, "h3");
        builder.AddAttribute(32, "class", "tw-text-sm tw-font-semibold tw-text-headertext");
        // This indexer overload passes 12 as a format argument, which the localizer substitutes
        // into the resource string's placeholder.
        builder.AddContent(33, L["AIStudio.Timing.TimelineView", 12].Value);
        builder.CloseElement();
        builder.AddMarkupContent(34, "\r\n            ");
        // flex-1 with overflow-auto makes this list the part that scrolls when the cards exceed
        // the height the row allows.
        builder.OpenElement(35, "div");
        builder.AddAttribute(36, "class", "tw-flex-1 tw-overflow-auto tw-space-y-4");
        // Tick labels: a fixed w-32 first column, followed by four flex-1 spans that split the
        // remaining width equally.
        builder.AddMarkupContent(37, "<div class=\"tw-flex tw-items-center tw-text-xs tw-text-headertext-inactive tw-px-4 tw-py-2 tw-border-b tw-border-headertext/10\"><span class=\"tw-w-32\">NOW</span>\r\n                    <span class=\"tw-flex-1 tw-text-center\">+1d</span>\r\n                    <span class=\"tw-flex-1 tw-text-center\">+2d</span>\r\n                    <span class=\"tw-flex-1 tw-text-center\">+3d</span>\r\n                    <span class=\"tw-flex-1 tw-text-center\">+4d</span></div>\r\n\r\n                ");

        // Highlighted cards like this one have a localized subtitle, so the title block is opened
        // as a real element and only the literal title line is markup. The neutral cards further
        // down have all-literal title blocks and put the whole block in one markup frame.
        builder.OpenElement(38, "div");
        builder.AddAttribute(39, "class", "tw-p-4 tw-rounded-lg tw-border tw-border-success/30 tw-bg-success/5");
        builder.OpenElement(40, "div");
        builder.AddAttribute(41, "class", "tw-flex tw-items-center tw-justify-between tw-mb-3");
        builder.OpenElement(42, "div");
        builder.AddMarkupContent(43, "<p class=\"tw-font-medium tw-text-headertext\">Case #12850 - Order Processing</p>\r\n                            ");
        builder.OpenElement(44, "p");
        builder.AddAttribute(45, "class", "tw-text-xs tw-text-success");
        // The subtitle and the pill text come from localized keys, while the case title and the
        // times stay literal.
        builder.AddContent(46, L["AIStudio.Timing.CompletingSoon"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(47, "\r\n                        ");
        builder.OpenElement(48, "span");
        builder.AddAttribute(49, "class", "tw-px-2 tw-py-1 tw-bg-success/20 tw-text-success tw-rounded tw-text-xs tw-font-medium");
        builder.AddContent(50, L["AIStudio.Timing.OnTrack"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(51, "\r\n                    ");
        // The outer track clips the inner fill through overflow-hidden and rounded-full. The
        // fill's width comes only from the inline percentage in the style attribute, so changing
        // the progress shown means editing that string.
        builder.AddMarkupContent(52, "<div class=\"tw-relative tw-h-4 tw-bg-headertext/10 tw-rounded-full tw-overflow-hidden tw-mb-2\"><div class=\"tw-absolute tw-inset-y-0 tw-left-0 tw-bg-success tw-rounded-full\" style=\"width: 8%\"></div></div>\r\n                    ");
        // The completion and remaining texts are literal; nothing computes them from the bar width
        // or from any clock.
        builder.AddMarkupContent(53, "<div class=\"tw-flex tw-justify-between tw-text-xs tw-text-bodytext\"><span>Est. completion: Feb 12, 6:15 PM</span>\r\n                        <span class=\"tw-font-medium tw-text-success\">Remaining: 3h 47m</span></div>");
        builder.CloseElement();
        builder.AddMarkupContent(54, "\r\n\r\n                ");

        // Neutral in-progress card: containerwrapper background with a faint border, and the
        // primary colour for the pill and the bar.
        builder.OpenElement(55, "div");
        builder.AddAttribute(56, "class", "tw-p-4 tw-rounded-lg tw-border tw-border-headertext/10 tw-bg-containerwrapper");
        builder.OpenElement(57, "div");
        builder.AddAttribute(58, "class", "tw-flex tw-items-center tw-justify-between tw-mb-3");
        // The whole title block is one markup frame because both lines are literal. The second
        // paragraph sits where highlighted cards show a localized status line.
        builder.AddMarkupContent(59, "<div><p class=\"tw-font-medium tw-text-headertext\">Case #12847 - Order Processing</p>\r\n                            <p class=\"tw-text-xs tw-text-bodytext\">Acme Corporation</p></div>\r\n                        ");
        builder.OpenElement(60, "span");
        builder.AddAttribute(61, "class", "tw-px-2 tw-py-1 tw-bg-primary/20 tw-text-primary tw-rounded tw-text-xs tw-font-medium");
        // Uses the same InProgress key as the card opened at sequence 84, so both pills change
        // together when that resource changes.
        builder.AddContent(62, L["AIStudio.Timing.InProgress"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(63, "\r\n                    ");
        builder.AddMarkupContent(64, "<div class=\"tw-relative tw-h-4 tw-bg-headertext/10 tw-rounded-full tw-overflow-hidden tw-mb-2\"><div class=\"tw-absolute tw-inset-y-0 tw-left-0 tw-bg-primary tw-rounded-full\" style=\"width: 35%\"></div></div>\r\n                    ");
        builder.AddMarkupContent(65, "<div class=\"tw-flex tw-justify-between tw-text-xs tw-text-bodytext\"><span>Est. completion: Feb 14, 2:30 PM</span>\r\n                        <span class=\"tw-font-medium\">Remaining: 1d 4h 22m</span></div>");
        builder.CloseElement();
        builder.AddMarkupContent(66, "\r\n\r\n                ");

        // Danger-tinted card; its subtitle and its pill read two different keys,
        // LongRunningSlaAtRisk and AtRisk.
        builder.OpenElement(67, "div");
        builder.AddAttribute(68, "class", "tw-p-4 tw-rounded-lg tw-border tw-border-danger/30 tw-bg-danger/5");
        builder.OpenElement(69, "div");
        builder.AddAttribute(70, "class", "tw-flex tw-items-center tw-justify-between tw-mb-3");
        builder.OpenElement(71, "div");
        builder.AddMarkupContent(72, "<p class=\"tw-font-medium tw-text-headertext\">Case #12839 - Customer Onboarding</p>\r\n                            ");
        builder.OpenElement(73, "p");
        builder.AddAttribute(74, "class", "tw-text-xs tw-text-danger");
        builder.AddContent(75, L["AIStudio.Timing.LongRunningSlaAtRisk"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(76, "\r\n                        ");
        builder.OpenElement(77, "span");
        builder.AddAttribute(78, "class", "tw-px-2 tw-py-1 tw-bg-danger/20 tw-text-danger tw-rounded tw-text-xs tw-font-medium");
        builder.AddContent(79, L["AIStudio.Timing.AtRisk"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(80, "\r\n                    ");
        builder.AddMarkupContent(81, "<div class=\"tw-relative tw-h-4 tw-bg-headertext/10 tw-rounded-full tw-overflow-hidden tw-mb-2\"><div class=\"tw-absolute tw-inset-y-0 tw-left-0 tw-bg-danger tw-rounded-full\" style=\"width: 85%\"></div></div>\r\n                    ");
        builder.AddMarkupContent(82, "<div class=\"tw-flex tw-justify-between tw-text-xs tw-text-bodytext\"><span>Est. completion: Feb 16, 10:00 AM</span>\r\n                        <span class=\"tw-font-medium tw-text-danger\">Remaining: 3d 21h 32m</span></div>");
        builder.CloseElement();
        builder.AddMarkupContent(83, "\r\n\r\n                ");

        // Second neutral card, built the same way as the one opened at sequence 55 and differing
        // only in literal text and bar width.
        builder.OpenElement(84, "div");
        builder.AddAttribute(85, "class", "tw-p-4 tw-rounded-lg tw-border tw-border-headertext/10 tw-bg-containerwrapper");
        builder.OpenElement(86, "div");
        builder.AddAttribute(87, "class", "tw-flex tw-items-center tw-justify-between tw-mb-3");
        builder.AddMarkupContent(88, "<div><p class=\"tw-font-medium tw-text-headertext\">Case #12852 - Invoice Processing</p>\r\n                            <p class=\"tw-text-xs tw-text-bodytext\">Global Systems Ltd</p></div>\r\n                        ");
        builder.OpenElement(89, "span");
        builder.AddAttribute(90, "class", "tw-px-2 tw-py-1 tw-bg-primary/20 tw-text-primary tw-rounded tw-text-xs tw-font-medium");
        builder.AddContent(91, L["AIStudio.Timing.InProgress"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(92, "\r\n                    ");
        builder.AddMarkupContent(93, "<div class=\"tw-relative tw-h-4 tw-bg-headertext/10 tw-rounded-full tw-overflow-hidden tw-mb-2\"><div class=\"tw-absolute tw-inset-y-0 tw-left-0 tw-bg-primary tw-rounded-full\" style=\"width: 52%\"></div></div>\r\n                    ");
        builder.AddMarkupContent(94, "<div class=\"tw-flex tw-justify-between tw-text-xs tw-text-bodytext\"><span>Est. completion: Feb 13, 11:45 AM</span>\r\n                        <span class=\"tw-font-medium\">Remaining: 21h 17m</span></div>");
        builder.CloseElement();
        builder.AddMarkupContent(95, "\r\n\r\n                ");

        // Warning-tinted card, the last one in the list.
        builder.OpenElement(96, "div");
        builder.AddAttribute(97, "class", "tw-p-4 tw-rounded-lg tw-border tw-border-warning/30 tw-bg-warning/5");
        builder.OpenElement(98, "div");
        builder.AddAttribute(99, "class", "tw-flex tw-items-center tw-justify-between tw-mb-3");
        builder.OpenElement(100, "div");
        builder.AddMarkupContent(101, "<p class=\"tw-font-medium tw-text-headertext\">Case #12836 - Order Processing</p>\r\n                            ");
        builder.OpenElement(102, "p");
        builder.AddAttribute(103, "class", "tw-text-xs tw-text-warning");
        builder.AddContent(104, L["AIStudio.Timing.ApproachingDeadline"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(105, "\r\n                        ");
        builder.OpenElement(106, "span");
        builder.AddAttribute(107, "class", "tw-px-2 tw-py-1 tw-bg-warning/20 tw-text-warning tw-rounded tw-text-xs tw-font-medium");
        // The pill reads the shared Common.Warning key rather than a timing-specific one.
        builder.AddContent(108, L["Common.Warning"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(109, "\r\n                    ");
        builder.AddMarkupContent(110, "<div class=\"tw-relative tw-h-4 tw-bg-headertext/10 tw-rounded-full tw-overflow-hidden tw-mb-2\"><div class=\"tw-absolute tw-inset-y-0 tw-left-0 tw-bg-warning tw-rounded-full\" style=\"width: 70%\"></div></div>\r\n                    ");
        builder.AddMarkupContent(111, "<div class=\"tw-flex tw-justify-between tw-text-xs tw-text-bodytext\"><span>Est. completion: Feb 15, 3:00 PM</span>\r\n                        <span class=\"tw-font-medium tw-text-warning\">Remaining: 2d 4h 32m</span></div>");
        builder.CloseElement();

        // The first CloseElement ends the scrolling list opened at sequence 35; the second ends
        // the timeline column opened at 29.
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Builds the fixed w-72 sidebar with three stacked panels: SLA status counts, accuracy figures
    /// and average duration by process type. The timeline beside it is flex-1, so it takes whatever
    /// width this column leaves. Only the panel headings and the SLA row labels are localized; the
    /// rest of each panel is literal markup.
    /// </summary>
    private void BuildSidebar(RenderTreeBuilder builder)
    {
        builder.OpenElement(113, "div");
        builder.AddAttribute(114, "class", "tw-w-72 tw-flex tw-flex-col tw-space-y-4");

        // SLA panel: a localized heading and then three label-and-count rows.
        builder.OpenElement(115, "div");
        builder.AddAttribute(116, "class", "tw-p-4 tw-rounded-lg tw-border tw-border-headertext/10 tw-bg-containerwrapper");
        builder.OpenElement(117, "h4");
        builder.AddAttribute(118, "class", "tw-text-sm tw-font-semibold tw-text-headertext tw-mb-3");
        builder.AddContent(119, L["AIStudio.Timing.SlaStatus"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(120, "\r\n                ");
        builder.OpenElement(121, "div");
        builder.AddAttribute(122, "class", "tw-space-y-3");
        // Each row pairs a localized label span, built as an element so AddContent can encode it,
        // with a literal count pill added as one markup frame.
        builder.OpenElement(123, "div");
        builder.AddAttribute(124, "class", "tw-flex tw-justify-between tw-items-center");
        builder.OpenElement(125, "span");
        builder.AddAttribute(126, "class", "tw-text-sm tw-text-bodytext");
        builder.AddContent(127, L["AIStudio.Timing.OnTrack"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(128, "\r\n                        ");
        builder.AddMarkupContent(129, "<span class=\"tw-px-2 tw-py-1 tw-bg-success/20 tw-text-success tw-rounded tw-text-sm tw-font-medium\">8 cases</span>");
        builder.CloseElement();
        builder.AddMarkupContent(130, "\r\n                    ");
        builder.OpenElement(131, "div");
        builder.AddAttribute(132, "class", "tw-flex tw-justify-between tw-items-center");
        builder.OpenElement(133, "span");
        builder.AddAttribute(134, "class", "tw-text-sm tw-text-bodytext");
        builder.AddContent(135, L["AIStudio.Timing.AtRisk"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(136, "\r\n                        ");
        builder.AddMarkupContent(137, "<span class=\"tw-px-2 tw-py-1 tw-bg-warning/20 tw-text-warning tw-rounded tw-text-sm tw-font-medium\">3 cases</span>");
        builder.CloseElement();
        builder.AddMarkupContent(138, "\r\n                    ");
        builder.OpenElement(139, "div");
        builder.AddAttribute(140, "class", "tw-flex tw-justify-between tw-items-center");
        builder.OpenElement(141, "span");
        builder.AddAttribute(142, "class", "tw-text-sm tw-text-bodytext");
        builder.AddContent(143, L["AIStudio.Timing.Breached"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(144, "\r\n                        ");
        builder.AddMarkupContent(145, "<span class=\"tw-px-2 tw-py-1 tw-bg-danger/20 tw-text-danger tw-rounded tw-text-sm tw-font-medium\">1 case</span>");
        builder.CloseElement();
        // Closes the rows container and then the SLA panel.
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(146, "\r\n\r\n            ");

        builder.OpenElement(147, "div");
        builder.AddAttribute(148, "class", "tw-p-4 tw-rounded-lg tw-border tw-border-headertext/10 tw-bg-containerwrapper");
        builder.OpenElement(149, "h4");
        builder.AddAttribute(150, "class", "tw-text-sm tw-font-semibold tw-text-headertext tw-mb-3");
        builder.AddContent(151, L["AIStudio.Timing.AccuracyLast30Days"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(152, "\r\n                ");
        // Each metric row is a label and a value pushed apart by justify-between. All the text is
        // literal, so nothing here changes between renders or cultures.
        builder.AddMarkupContent(153, "<div class=\"tw-space-y-3\"><div class=\"tw-flex tw-justify-between tw-text-sm\"><span class=\"tw-text-bodytext\">Mean Abs Error</span>\r\n                        <span class=\"tw-font-medium tw-text-headertext\">4.2 hours</span></div>\r\n                    <div class=\"tw-flex tw-justify-between tw-text-sm\"><span class=\"tw-text-bodytext\">Within 10%</span>\r\n                        <span class=\"tw-font-medium tw-text-success\">78% accurate</span></div>\r\n                    <div class=\"tw-flex tw-justify-between tw-text-sm\"><span class=\"tw-text-bodytext\">Within 25%</span>\r\n                        <span class=\"tw-font-medium tw-text-success\">94% accurate</span></div></div>");
        builder.CloseElement();
        builder.AddMarkupContent(154, "\r\n\r\n            ");

        builder.OpenElement(155, "div");
        builder.AddAttribute(156, "class", "tw-p-4 tw-rounded-lg tw-border tw-border-headertext/10 tw-bg-containerwrapper");
        builder.OpenElement(157, "h4");
        builder.AddAttribute(158, "class", "tw-text-sm tw-font-semibold tw-text-headertext tw-mb-3");
        builder.AddContent(159, L["AIStudio.Timing.AvgDurationByType"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(160, "\r\n                ");
        // Each process type gets a label row and a thin track whose fill width is a literal
        // percentage in the style attribute; nothing computes those widths from the durations
        // shown beside them.
        builder.AddMarkupContent(161, "<div class=\"tw-space-y-3\"><div><div class=\"tw-flex tw-justify-between tw-text-sm tw-mb-1\"><span class=\"tw-text-bodytext\">Order Processing</span>\r\n                            <span class=\"tw-text-headertext\">2.4 days</span></div>\r\n                        <div class=\"tw-h-2 tw-bg-headertext/10 tw-rounded-full tw-overflow-hidden\"><div class=\"tw-h-full tw-bg-primary tw-rounded-full\" style=\"width: 60%\"></div></div></div>\r\n                    <div><div class=\"tw-flex tw-justify-between tw-text-sm tw-mb-1\"><span class=\"tw-text-bodytext\">Invoice Processing</span>\r\n                            <span class=\"tw-text-headertext\">1.8 days</span></div>\r\n                        <div class=\"tw-h-2 tw-bg-headertext/10 tw-rounded-full tw-overflow-hidden\"><div class=\"tw-h-full tw-bg-primary tw-rounded-full\" style=\"width: 45%\"></div></div></div>\r\n                    <div><div class=\"tw-flex tw-justify-between tw-text-sm tw-mb-1\"><span class=\"tw-text-bodytext\">Customer Onboarding</span>\r\n                            <span class=\"tw-text-headertext\">4.1 days</span></div>\r\n                        <div class=\"tw-h-2 tw-bg-headertext/10 tw-rounded-full tw-overflow-hidden\"><div class=\"tw-h-full tw-bg-primary tw-rounded-full\" style=\"width: 100%\"></div></div></div></div>");
        builder.CloseElement();

        // Closes the sidebar column opened at sequence 113, leaving the surrounding row for
        // BuildRenderTree to close.
        builder.CloseElement();
    }
}
