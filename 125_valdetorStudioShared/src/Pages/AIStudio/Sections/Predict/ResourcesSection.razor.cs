/*
 * Renders a resource-assignment panel as a Blazor component: a header, a scrolling column of four
 * assignment cards, and a side column with workload bars and a team summary grid. All output comes
 * from one BuildRenderTree pass that writes elements, attributes and text straight into the
 * RenderTreeBuilder. Headings, labels and button captions are looked up through the injected
 * localizer L on every render. Case details, names, percentages and loads are literal strings in
 * the calls. The component takes no parameters and keeps no state besides L, so its output changes
 * only with the localized strings.
 */
namespace valdetor.Studio.Shared.Pages.AIStudio.Sections.Predict
{
    /// <summary>
    /// ComponentBase calls BuildRenderTree each time it renders, and the framework assigns the
    /// [Inject] property before the first call.
    /// </summary>
    public class ResourcesSection : Microsoft.AspNetCore.Components.ComponentBase
    {
        /// <summary>
        /// The null! initializer only silences the nullable-reference warning, because this class
        /// never assigns L itself. If no IStringLocalizer&lt;SharedResources&gt; is registered, the
        /// component cannot be created, so L is never observed as null here.
        /// </summary>
        [Microsoft.AspNetCore.Components.Inject]
        private Microsoft.Extensions.Localization.IStringLocalizer<valdetor.Studio.Shared.Resources.SharedResources> L { get; set; } = null!;
        /// <summary>
        /// Every frame gets a constant sequence number, and the numbers rise in source order. The
        /// renderer's diff matches frames between renders by these numbers. Keep them unique and
        /// increasing within this method, or the diff may pair unrelated frames and patch the wrong
        /// node.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // This root column fills the parent's height with tw-h-full, so the body row can take
            // the leftover height and scroll inside it. Each OpenElement needs exactly one
            // CloseElement, and the last call in the method closes this div.
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-h-full tw-p-6 tw-space-y-6");
            // The header row holds an icon tile, then a block with the localized title stacked
            // above the description.
            __builder.OpenElement(2, "div");
            __builder.AddAttribute(3, "class", "tw-flex tw-items-center tw-space-x-3");
            // AddMarkupContent inserts its string as raw HTML without encoding, so it only suits
            // fixed markup. Text from data belongs in AddContent, which encodes it. This frame
            // draws the icon tile with Font Awesome classes and also carries the whitespace that
            // followed it in the source markup.
            __builder.AddMarkupContent(4, "<div class=\"tw-w-10 tw-h-10 tw-rounded-lg tw-bg-primary/10 tw-flex tw-items-center tw-justify-center\"><i class=\"fas fa-users-cog tw-text-lg tw-text-primary\"></i></div>\r\n        ");
            __builder.OpenElement(5, "div");
            __builder.OpenElement(6, "h2");
            __builder.AddAttribute(7, "class", "tw-text-lg tw-font-semibold tw-text-headertext");
            // The indexer returns a LocalizedString, and the string cast takes its value. With the
            // standard resource-manager localizer, a key with no entry yields the key text itself,
            // so a missing resource shows as the key on screen instead of throwing. The cast to
            // the non-generic interface only selects the indexer, since IStringLocalizer<T>
            // derives from it.
            __builder.AddContent(8, (string)((Microsoft.Extensions.Localization.IStringLocalizer)L)["AIStudio.Resources.Title"]);
            __builder.CloseElement();
            // Whitespace-only text frames like this sit between flex items. A flex container does
            // not lay out such text, so the frame has no visual effect, yet it still uses a
            // sequence number.
            __builder.AddMarkupContent(9, "\r\n            ");
            __builder.OpenElement(10, "p");
            __builder.AddAttribute(11, "class", "tw-text-sm tw-text-bodytext");
            __builder.AddContent(12, (string)((Microsoft.Extensions.Localization.IStringLocalizer)L)["AIStudio.Resources.Description"]);
            __builder.CloseElement();
            // Closes the text wrapper opened at sequence 5, and the next call closes the header
            // row from sequence 2. Nesting is tracked only by this Open/Close order.
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(13, "\r\n\r\n    ");
            // In this body row, tw-flex-1 takes the height left under the header and
            // tw-overflow-hidden keeps the columns inside it. Each column's own list therefore
            // scrolls instead of the whole panel growing. The left column flexes to the remaining
            // width, while the right column is fixed at tw-w-80.
            __builder.OpenElement(14, "div");
            __builder.AddAttribute(15, "class", "tw-flex tw-flex-1 tw-space-x-6 tw-overflow-hidden");
            // The left column stacks its heading above the card list with vertical spacing.
            __builder.OpenElement(16, "div");
            __builder.AddAttribute(17, "class", "tw-flex-1 tw-flex tw-flex-col tw-space-y-4");
            __builder.OpenElement(18, "h3");
            __builder.AddAttribute(19, "class", "tw-text-sm tw-font-semibold tw-text-headertext");
            // This indexer overload formats the resource value with the given arguments, so a {0}
            // placeholder shows 15. For example, a value of "Recommended ({0})" would render as
            // "Recommended (15)". The argument is a literal written in the call.
            __builder.AddContent(20, (string)((Microsoft.Extensions.Localization.IStringLocalizer)L)["AIStudio.Resources.RecommendedAssignments", new object[]{
15}]);
            __builder.CloseElement();
            __builder.AddMarkupContent(21, "\r\n            ");
            // tw-overflow-auto makes the cards scroll within the height the flex layout gives this
            // column.
            __builder.OpenElement(22, "div");
            __builder.AddAttribute(23, "class", "tw-flex-1 tw-overflow-auto tw-space-y-3");
            // This is the first of four cards built with the same frames: an initials avatar, a
            // case line, a best-match line, a score chip, an Assign button, then a row of tag
            // chips. Each card uses its own block of 27 sequence numbers: 24–50, 52–78, 80–106 and
            // 108–134. Adding a card between them means shifting the numbers that follow so they
            // still rise.
            __builder.OpenElement(24, "div");
            __builder.AddAttribute(25, "class", "tw-p-4 tw-rounded-lg tw-border tw-border-headertext/10 tw-bg-containerwrapper");
            // justify-between pushes the avatar-and-text group to the left and the Assign button
            // to the card's right edge.
            __builder.OpenElement(26, "div");
            __builder.AddAttribute(27, "class", "tw-flex tw-items-start tw-justify-between");
            __builder.OpenElement(28, "div");
            __builder.AddAttribute(29, "class", "tw-flex tw-items-start tw-space-x-3");
            // The avatar initials and the case line after it are fixed markup and are not
            // localized.
            __builder.AddMarkupContent(30, "<div class=\"tw-w-10 tw-h-10 tw-rounded-full tw-bg-primary/20 tw-flex tw-items-center tw-justify-center\"><span class=\"tw-text-primary tw-font-semibold\">SC</span></div>\r\n                            ");
            __builder.OpenElement(31, "div");
            __builder.AddMarkupContent(32, "<p class=\"tw-font-medium tw-text-headertext\">Case #12847 - Order Review</p>\r\n                                ");
            __builder.OpenElement(33, "p");
            __builder.AddAttribute(34, "class", "tw-text-sm tw-text-bodytext");
            // Only the label comes from the localizer. The ": " separator and the matched name
            // after it are fixed, and the name is added as markup, so it is inserted unencoded.
            __builder.AddContent(35, (string)((Microsoft.Extensions.Localization.IStringLocalizer)L)["AIStudio.Resources.BestMatch"]);
            __builder.AddContent(36, ": ");
            __builder.AddMarkupContent(37, "<span class=\"tw-font-medium tw-text-primary\">Sarah Chen</span>");
            __builder.CloseElement();
            __builder.AddMarkupContent(38, "\r\n                                ");
            __builder.OpenElement(39, "div");
            __builder.AddAttribute(40, "class", "tw-flex tw-items-center tw-space-x-2 tw-mt-1");
            __builder.OpenElement(41, "span");
            __builder.AddAttribute(42, "class", "tw-px-2 tw-py-0.5 tw-bg-success/20 tw-text-success tw-rounded tw-text-xs");
            // The score chip shows a localized label followed by a literal suffix; the percentage
            // is text in the next call, not a computed number. tw-bg-success/20 uses an opacity
            // modifier, tinting the chip with the success color at 20% opacity.
            __builder.AddContent(43, (string)((Microsoft.Extensions.Localization.IStringLocalizer)L)["AIStudio.Resources.MatchScore"]);
            __builder.AddContent(44, ": 94%");
            __builder.CloseElement();
            // These three calls close, in order, the chip row, the text block and the
            // avatar-and-text group. The button that follows must land inside the justify-between
            // row, not inside the group.
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(45, "\r\n                        ");
            __builder.OpenElement(46, "button");
            __builder.AddAttribute(47, "class", "tw-px-3 tw-py-1.5 tw-bg-primary tw-text-white tw-rounded tw-text-sm tw-font-medium hover:tw-bg-primary/90");
            __builder.AddContent(48, (string)((Microsoft.Extensions.Localization.IStringLocalizer)L)["AIStudio.Resources.Assign"]);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(49, "\r\n                    ");
            // The tag chips form one markup block: two topic tags and a load badge. The badge's
            // color class is written into the literal rather than chosen from the load number.
            // Changing a load level therefore means editing both the text and the color classes.
            __builder.AddMarkupContent(50, "<div class=\"tw-mt-3 tw-flex tw-flex-wrap tw-gap-2 tw-text-xs\"><span class=\"tw-px-2 tw-py-1 tw-bg-headertext/10 tw-text-bodytext tw-rounded\">Order Processing</span>\r\n                        <span class=\"tw-px-2 tw-py-1 tw-bg-headertext/10 tw-text-bodytext tw-rounded\">Approvals</span>\r\n                        <span class=\"tw-px-2 tw-py-1 tw-bg-success/10 tw-text-success tw-rounded\">Load: 3 cases (Low)</span></div>");
            // Closes this card; the next card starts after a whitespace frame.
            __builder.CloseElement();
            __builder.AddMarkupContent(51, "\r\n\r\n                ");
            // The second card repeats the first card's frames shifted by 28 sequence numbers (24
            // becomes 52), keeping the same relative order.
            __builder.OpenElement(52, "div");
            __builder.AddAttribute(53, "class", "tw-p-4 tw-rounded-lg tw-border tw-border-headertext/10 tw-bg-containerwrapper");
            __builder.OpenElement(54, "div");
            __builder.AddAttribute(55, "class", "tw-flex tw-items-start tw-justify-between");
            __builder.OpenElement(56, "div");
            __builder.AddAttribute(57, "class", "tw-flex tw-items-start tw-space-x-3");
            __builder.AddMarkupContent(58, "<div class=\"tw-w-10 tw-h-10 tw-rounded-full tw-bg-primary/20 tw-flex tw-items-center tw-justify-center\"><span class=\"tw-text-primary tw-font-semibold\">MJ</span></div>\r\n                            ");
            __builder.OpenElement(59, "div");
            __builder.AddMarkupContent(60, "<p class=\"tw-font-medium tw-text-headertext\">Case #12850 - Invoice Validation</p>\r\n                                ");
            __builder.OpenElement(61, "p");
            __builder.AddAttribute(62, "class", "tw-text-sm tw-text-bodytext");
            __builder.AddContent(63, (string)((Microsoft.Extensions.Localization.IStringLocalizer)L)["AIStudio.Resources.BestMatch"]);
            __builder.AddContent(64, ": ");
            __builder.AddMarkupContent(65, "<span class=\"tw-font-medium tw-text-primary\">Mike Johnson</span>");
            __builder.CloseElement();
            __builder.AddMarkupContent(66, "\r\n                                ");
            __builder.OpenElement(67, "div");
            __builder.AddAttribute(68, "class", "tw-flex tw-items-center tw-space-x-2 tw-mt-1");
            __builder.OpenElement(69, "span");
            __builder.AddAttribute(70, "class", "tw-px-2 tw-py-0.5 tw-bg-success/20 tw-text-success tw-rounded tw-text-xs");
            __builder.AddContent(71, (string)((Microsoft.Extensions.Localization.IStringLocalizer)L)["AIStudio.Resources.MatchScore"]);
            __builder.AddContent(72, ": 87%");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(73, "\r\n                        ");
            __builder.OpenElement(74, "button");
            __builder.AddAttribute(75, "class", "tw-px-3 tw-py-1.5 tw-bg-primary tw-text-white tw-rounded tw-text-sm tw-font-medium hover:tw-bg-primary/90");
            __builder.AddContent(76, (string)((Microsoft.Extensions.Localization.IStringLocalizer)L)["AIStudio.Resources.Assign"]);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(77, "\r\n                    ");
            // Here the load badge uses warning classes to match the "Medium" label, whereas the
            // "Low" cards use success classes.
            __builder.AddMarkupContent(78, "<div class=\"tw-mt-3 tw-flex tw-flex-wrap tw-gap-2 tw-text-xs\"><span class=\"tw-px-2 tw-py-1 tw-bg-headertext/10 tw-text-bodytext tw-rounded\">Finance</span>\r\n                        <span class=\"tw-px-2 tw-py-1 tw-bg-headertext/10 tw-text-bodytext tw-rounded\">Validation</span>\r\n                        <span class=\"tw-px-2 tw-py-1 tw-bg-warning/10 tw-text-warning tw-rounded\">Load: 5 cases (Medium)</span></div>");
            __builder.CloseElement();
            __builder.AddMarkupContent(79, "\r\n\r\n                ");
            // The third card follows the same layout, with its block starting at sequence 80.
            __builder.OpenElement(80, "div");
            __builder.AddAttribute(81, "class", "tw-p-4 tw-rounded-lg tw-border tw-border-headertext/10 tw-bg-containerwrapper");
            __builder.OpenElement(82, "div");
            __builder.AddAttribute(83, "class", "tw-flex tw-items-start tw-justify-between");
            __builder.OpenElement(84, "div");
            __builder.AddAttribute(85, "class", "tw-flex tw-items-start tw-space-x-3");
            __builder.AddMarkupContent(86, "<div class=\"tw-w-10 tw-h-10 tw-rounded-full tw-bg-primary/20 tw-flex tw-items-center tw-justify-center\"><span class=\"tw-text-primary tw-font-semibold\">LW</span></div>\r\n                            ");
            __builder.OpenElement(87, "div");
            __builder.AddMarkupContent(88, "<p class=\"tw-font-medium tw-text-headertext\">Case #12852 - Customer Complaint</p>\r\n                                ");
            __builder.OpenElement(89, "p");
            __builder.AddAttribute(90, "class", "tw-text-sm tw-text-bodytext");
            __builder.AddContent(91, (string)((Microsoft.Extensions.Localization.IStringLocalizer)L)["AIStudio.Resources.BestMatch"]);
            __builder.AddContent(92, ": ");
            __builder.AddMarkupContent(93, "<span class=\"tw-font-medium tw-text-primary\">Lisa Wang</span>");
            __builder.CloseElement();
            __builder.AddMarkupContent(94, "\r\n                                ");
            __builder.OpenElement(95, "div");
            __builder.AddAttribute(96, "class", "tw-flex tw-items-center tw-space-x-2 tw-mt-1");
            __builder.OpenElement(97, "span");
            __builder.AddAttribute(98, "class", "tw-px-2 tw-py-0.5 tw-bg-success/20 tw-text-success tw-rounded tw-text-xs");
            __builder.AddContent(99, (string)((Microsoft.Extensions.Localization.IStringLocalizer)L)["AIStudio.Resources.MatchScore"]);
            __builder.AddContent(100, ": 91%");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(101, "\r\n                        ");
            __builder.OpenElement(102, "button");
            __builder.AddAttribute(103, "class", "tw-px-3 tw-py-1.5 tw-bg-primary tw-text-white tw-rounded tw-text-sm tw-font-medium hover:tw-bg-primary/90");
            __builder.AddContent(104, (string)((Microsoft.Extensions.Localization.IStringLocalizer)L)["AIStudio.Resources.Assign"]);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(105, "\r\n                    ");
            __builder.AddMarkupContent(106, "<div class=\"tw-mt-3 tw-flex tw-flex-wrap tw-gap-2 tw-text-xs\"><span class=\"tw-px-2 tw-py-1 tw-bg-headertext/10 tw-text-bodytext tw-rounded\">Customer Service</span>\r\n                        <span class=\"tw-px-2 tw-py-1 tw-bg-headertext/10 tw-text-bodytext tw-rounded\">Escalation</span>\r\n                        <span class=\"tw-px-2 tw-py-1 tw-bg-success/10 tw-text-success tw-rounded\">Load: 2 cases (Low)</span></div>");
            __builder.CloseElement();
            __builder.AddMarkupContent(107, "\r\n\r\n                ");
            // The fourth and last card starts at sequence 108, and its block ends at 134.
            __builder.OpenElement(108, "div");
            __builder.AddAttribute(109, "class", "tw-p-4 tw-rounded-lg tw-border tw-border-headertext/10 tw-bg-containerwrapper");
            __builder.OpenElement(110, "div");
            __builder.AddAttribute(111, "class", "tw-flex tw-items-start tw-justify-between");
            __builder.OpenElement(112, "div");
            __builder.AddAttribute(113, "class", "tw-flex tw-items-start tw-space-x-3");
            __builder.AddMarkupContent(114, "<div class=\"tw-w-10 tw-h-10 tw-rounded-full tw-bg-primary/20 tw-flex tw-items-center tw-justify-center\"><span class=\"tw-text-primary tw-font-semibold\">ED</span></div>\r\n                            ");
            __builder.OpenElement(115, "div");
            __builder.AddMarkupContent(116, "<p class=\"tw-font-medium tw-text-headertext\">Case #12855 - Return Request</p>\r\n                                ");
            __builder.OpenElement(117, "p");
            __builder.AddAttribute(118, "class", "tw-text-sm tw-text-bodytext");
            __builder.AddContent(119, (string)((Microsoft.Extensions.Localization.IStringLocalizer)L)["AIStudio.Resources.BestMatch"]);
            __builder.AddContent(120, ": ");
            __builder.AddMarkupContent(121, "<span class=\"tw-font-medium tw-text-primary\">Emma Davis</span>");
            __builder.CloseElement();
            __builder.AddMarkupContent(122, "\r\n                                ");
            __builder.OpenElement(123, "div");
            __builder.AddAttribute(124, "class", "tw-flex tw-items-center tw-space-x-2 tw-mt-1");
            __builder.OpenElement(125, "span");
            __builder.AddAttribute(126, "class", "tw-px-2 tw-py-0.5 tw-bg-success/20 tw-text-success tw-rounded tw-text-xs");
            __builder.AddContent(127, (string)((Microsoft.Extensions.Localization.IStringLocalizer)L)["AIStudio.Resources.MatchScore"]);
            __builder.AddContent(128, ": 85%");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(129, "\r\n                        ");
            __builder.OpenElement(130, "button");
            __builder.AddAttribute(131, "class", "tw-px-3 tw-py-1.5 tw-bg-primary tw-text-white tw-rounded tw-text-sm tw-font-medium hover:tw-bg-primary/90");
            __builder.AddContent(132, (string)((Microsoft.Extensions.Localization.IStringLocalizer)L)["AIStudio.Resources.Assign"]);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(133, "\r\n                    ");
            __builder.AddMarkupContent(134, "<div class=\"tw-mt-3 tw-flex tw-flex-wrap tw-gap-2 tw-text-xs\"><span class=\"tw-px-2 tw-py-1 tw-bg-headertext/10 tw-text-bodytext tw-rounded\">Returns</span>\r\n                        <span class=\"tw-px-2 tw-py-1 tw-bg-headertext/10 tw-text-bodytext tw-rounded\">Logistics</span>\r\n                        <span class=\"tw-px-2 tw-py-1 tw-bg-success/10 tw-text-success tw-rounded\">Load: 3 cases (Low)</span></div>");
            __builder.CloseElement();
            // Closes the scrolling list (sequence 22), and the next call closes the left column
            // (sequence 16). The right column that follows is a sibling inside the body row.
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(135, "\r\n\r\n        ");
            // The right column has a fixed width. Its forecast list grows and scrolls like the
            // left list, so the team summary box below stays in view while the list scrolls.
            __builder.OpenElement(136, "div");
            __builder.AddAttribute(137, "class", "tw-w-80 tw-flex tw-flex-col tw-space-y-4");
            __builder.OpenElement(138, "h3");
            __builder.AddAttribute(139, "class", "tw-text-sm tw-font-semibold tw-text-headertext");
            __builder.AddContent(140, (string)((Microsoft.Extensions.Localization.IStringLocalizer)L)["AIStudio.Resources.TeamWorkloadForecast"]);
            __builder.CloseElement();
            __builder.AddMarkupContent(141, "\r\n            ");
            // The whole forecast list is one raw markup frame, so its five member cards have no
            // sequence numbers of their own and are diffed as a single frame. Each card sets its
            // bar fill with an inline width, e.g. width: 75% for a bar three quarters full. Each
            // card pairs its bar color, border and badge classes by hand: success for OK and
            // Available, warning for Near limit, danger for At capacity at 95%.
            __builder.AddMarkupContent(142, "<div class=\"tw-flex-1 tw-overflow-auto tw-space-y-3\"><div class=\"tw-p-3 tw-rounded-lg tw-border tw-border-headertext/10 tw-bg-containerwrapper\"><div class=\"tw-flex tw-items-center tw-justify-between tw-mb-2\"><div class=\"tw-flex tw-items-center tw-space-x-2\"><div class=\"tw-w-8 tw-h-8 tw-rounded-full tw-bg-primary/20 tw-flex tw-items-center tw-justify-center\"><span class=\"tw-text-primary tw-text-xs tw-font-semibold\">SC</span></div>\r\n                            <span class=\"tw-text-sm tw-font-medium tw-text-headertext\">Sarah Chen</span></div>\r\n                        <span class=\"tw-px-2 tw-py-0.5 tw-bg-success/20 tw-text-success tw-rounded tw-text-xs\">OK</span></div>\r\n                    <div class=\"tw-h-2 tw-bg-headertext/10 tw-rounded-full tw-overflow-hidden\"><div class=\"tw-h-full tw-bg-success tw-rounded-full\" style=\"width: 40%\"></div></div>\r\n                    <p class=\"tw-text-xs tw-text-bodytext tw-mt-1\">4 cases - Capacity available</p></div>\r\n\r\n                <div class=\"tw-p-3 tw-rounded-lg tw-border tw-border-warning/30 tw-bg-warning/5\"><div class=\"tw-flex tw-items-center tw-justify-between tw-mb-2\"><div class=\"tw-flex tw-items-center tw-space-x-2\"><div class=\"tw-w-8 tw-h-8 tw-rounded-full tw-bg-primary/20 tw-flex tw-items-center tw-justify-center\"><span class=\"tw-text-primary tw-text-xs tw-font-semibold\">MJ</span></div>\r\n                            <span class=\"tw-text-sm tw-font-medium tw-text-headertext\">Mike Johnson</span></div>\r\n                        <span class=\"tw-px-2 tw-py-0.5 tw-bg-warning/20 tw-text-warning tw-rounded tw-text-xs\">Near limit</span></div>\r\n                    <div class=\"tw-h-2 tw-bg-headertext/10 tw-rounded-full tw-overflow-hidden\"><div class=\"tw-h-full tw-bg-warning tw-rounded-full\" style=\"width: 75%\"></div></div>\r\n                    <p class=\"tw-text-xs tw-text-bodytext tw-mt-1\">6 cases - Approaching capacity</p></div>\r\n\r\n                <div class=\"tw-p-3 tw-rounded-lg tw-border tw-border-headertext/10 tw-bg-containerwrapper\"><div class=\"tw-flex tw-items-center tw-justify-between tw-mb-2\"><div class=\"tw-flex tw-items-center tw-space-x-2\"><div class=\"tw-w-8 tw-h-8 tw-rounded-full tw-bg-primary/20 tw-flex tw-items-center tw-justify-center\"><span class=\"tw-text-primary tw-text-xs tw-font-semibold\">LW</span></div>\r\n                            <span class=\"tw-text-sm tw-font-medium tw-text-headertext\">Lisa Wang</span></div>\r\n                        <span class=\"tw-px-2 tw-py-0.5 tw-bg-success/20 tw-text-success tw-rounded tw-text-xs\">Available</span></div>\r\n                    <div class=\"tw-h-2 tw-bg-headertext/10 tw-rounded-full tw-overflow-hidden\"><div class=\"tw-h-full tw-bg-success tw-rounded-full\" style=\"width: 20%\"></div></div>\r\n                    <p class=\"tw-text-xs tw-text-bodytext tw-mt-1\">2 cases - High availability</p></div>\r\n\r\n                <div class=\"tw-p-3 tw-rounded-lg tw-border tw-border-danger/30 tw-bg-danger/5\"><div class=\"tw-flex tw-items-center tw-justify-between tw-mb-2\"><div class=\"tw-flex tw-items-center tw-space-x-2\"><div class=\"tw-w-8 tw-h-8 tw-rounded-full tw-bg-primary/20 tw-flex tw-items-center tw-justify-center\"><span class=\"tw-text-primary tw-text-xs tw-font-semibold\">JS</span></div>\r\n                            <span class=\"tw-text-sm tw-font-medium tw-text-headertext\">John Smith</span></div>\r\n                        <span class=\"tw-px-2 tw-py-0.5 tw-bg-danger/20 tw-text-danger tw-rounded tw-text-xs\">At capacity</span></div>\r\n                    <div class=\"tw-h-2 tw-bg-headertext/10 tw-rounded-full tw-overflow-hidden\"><div class=\"tw-h-full tw-bg-danger tw-rounded-full\" style=\"width: 95%\"></div></div>\r\n                    <p class=\"tw-text-xs tw-text-bodytext tw-mt-1\">7 cases - Do not assign more</p></div>\r\n\r\n                <div class=\"tw-p-3 tw-rounded-lg tw-border tw-border-headertext/10 tw-bg-containerwrapper\"><div class=\"tw-flex tw-items-center tw-justify-between tw-mb-2\"><div class=\"tw-flex tw-items-center tw-space-x-2\"><div class=\"tw-w-8 tw-h-8 tw-rounded-full tw-bg-primary/20 tw-flex tw-items-center tw-justify-center\"><span class=\"tw-text-primary tw-text-xs tw-font-semibold\">ED</span></div>\r\n                            <span class=\"tw-text-sm tw-font-medium tw-text-headertext\">Emma Davis</span></div>\r\n                        <span class=\"tw-px-2 tw-py-0.5 tw-bg-success/20 tw-text-success tw-rounded tw-text-xs\">Available</span></div>\r\n                    <div class=\"tw-h-2 tw-bg-headertext/10 tw-rounded-full tw-overflow-hidden\"><div class=\"tw-h-full tw-bg-success tw-rounded-full\" style=\"width: 30%\"></div></div>\r\n                    <p class=\"tw-text-xs tw-text-bodytext tw-mt-1\">3 cases - Good availability</p></div></div>\r\n\r\n            ");
            // The team summary box is a two-column grid in which each localized label div is
            // followed by its literal value div, so labels and values pair up by position.
            __builder.OpenElement(143, "div");
            __builder.AddAttribute(144, "class", "tw-p-4 tw-rounded-lg tw-border tw-border-headertext/10 tw-bg-containerwrapper");
            __builder.OpenElement(145, "h4");
            __builder.AddAttribute(146, "class", "tw-text-sm tw-font-semibold tw-text-headertext tw-mb-2");
            __builder.AddContent(147, (string)((Microsoft.Extensions.Localization.IStringLocalizer)L)["AIStudio.Resources.TeamSummary"]);
            __builder.CloseElement();
            __builder.AddMarkupContent(148, "\r\n                ");
            __builder.OpenElement(149, "div");
            __builder.AddAttribute(150, "class", "tw-grid tw-grid-cols-2 tw-gap-2 tw-text-sm");
            __builder.OpenElement(151, "div");
            __builder.AddAttribute(152, "class", "tw-text-bodytext");
            // Labels and values must stay adjacent. The grid fills cells left to right, so adding
            // or dropping one div shifts every later value into the label column.
            __builder.AddContent(153, (string)((Microsoft.Extensions.Localization.IStringLocalizer)L)["AIStudio.Resources.TotalActive"]);
            __builder.CloseElement();
            __builder.AddMarkupContent(154, "\r\n                    ");
            // The literal 22 equals the sum of the forecast cards' case counts: 4 + 6 + 2 + 7 + 3.
            // Both are fixed text, so editing a card's count does not update this total.
            __builder.AddMarkupContent(155, "<div class=\"tw-text-right tw-font-medium tw-text-headertext\">22 cases</div>\r\n                    ");
            __builder.OpenElement(156, "div");
            __builder.AddAttribute(157, "class", "tw-text-bodytext");
            __builder.AddContent(158, (string)((Microsoft.Extensions.Localization.IStringLocalizer)L)["AIStudio.Resources.AvgUtilization"]);
            __builder.CloseElement();
            __builder.AddMarkupContent(159, "\r\n                    ");
            __builder.AddMarkupContent(160, "<div class=\"tw-text-right tw-font-medium tw-text-headertext\">68%</div>\r\n                    ");
            __builder.OpenElement(161, "div");
            __builder.AddAttribute(162, "class", "tw-text-bodytext");
            __builder.AddContent(163, (string)((Microsoft.Extensions.Localization.IStringLocalizer)L)["AIStudio.Resources.AvailableSlots"]);
            __builder.CloseElement();
            __builder.AddMarkupContent(164, "\r\n                    ");
            // Only this value uses tw-text-success, so the slot count takes the theme's success
            // color, while the other two values use the header text color.
            __builder.AddMarkupContent(165, "<div class=\"tw-text-right tw-font-medium tw-text-success\">13 slots</div>");
            // This call and the four after it close the grid (149), the summary box (143), the
            // right column (136), the body row (14) and finally the root div (0). Adding or
            // removing one of them leaves the tree mis-nested.
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
}
