/*
 * Renders a fixed anomaly-detection dashboard. It has a header with a title and two filter
 * drop-downs, a scatter plot of case points and a table of anomaly types. A sidebar holds summary
 * figures, a severity breakdown and recent alerts. BuildRenderTree is the only method: it walks
 * the layout from top to bottom, opening and closing nested elements on the RenderTreeBuilder in
 * matching pairs. Headings and column labels come from the injected localizer L, while the plotted
 * points, counts, percentages and alert entries are literal markup strings. The class holds no
 * state and wires no events, so each render yields the same tree except for the localized text.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Studio.Shared.Resources;

namespace valdetor.Studio.Shared.Pages.AIStudio.Sections.Detect
{
	/// <summary>
	/// Declares no [Parameter] properties and overrides only BuildRenderTree, so everything it
	/// shows comes from the method body and the localizer.
	/// </summary>
	public class AnomaliesSection : ComponentBase
	{
		/// <summary>
		/// Injected before the first render. Every localized heading and label in BuildRenderTree
		/// reads through this property using keys from SharedResources, so a renamed key here needs
		/// the same key in that resource set.
		/// </summary>
		[Inject] private Microsoft.Extensions.Localization.IStringLocalizer<SharedResources> L { get; set; }
		/// <summary>
		/// Builds the whole layout in one pass. Each OpenElement must be matched by a CloseElement
		/// in nesting order; an unbalanced pair would attach the following siblings to the wrong
		/// parent. The first argument of each call is the sequence number Blazor's diff uses to
		/// match frames between renders. When elements are added or moved, keep these numbers
		/// unique and ascending in source order.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder __builder)
		{
			// Outermost column: fills the parent's height and stacks the header row above the main
			// body. It is closed by the last CloseElement in the method.
			__builder.OpenElement(0, "div");
			__builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-h-full tw-p-6 tw-space-y-6");
			// Header row: the title group on the left and the filter drop-downs on the right,
			// pushed apart by justify-between.
			__builder.OpenElement(2, "div");
			__builder.AddAttribute(3, "class", "tw-flex tw-items-center tw-justify-between");
			__builder.OpenElement(4, "div");
			__builder.AddAttribute(5, "class", "tw-flex tw-items-center tw-space-x-3");
			// AddMarkupContent inserts this HTML string as is, while AddContent encodes a string
			// as text, so edits here must stay well-formed HTML. The trailing line break and
			// spaces reproduce the whitespace between sibling elements.
			__builder.AddMarkupContent(6, "<div class=\"tw-w-10 tw-h-10 tw-rounded-lg tw-bg-primary/10 tw-flex tw-items-center tw-justify-center\"><i class=\"fas fa-exclamation-triangle tw-text-lg tw-text-primary\"></i></div>\r\n            ");
			__builder.OpenElement(7, "div");
			__builder.OpenElement(8, "h2");
			__builder.AddAttribute(9, "class", "tw-text-lg tw-font-semibold tw-text-headertext");
			// The indexer returns a LocalizedString. Casting to string takes its Value, which
			// AddContent then writes as encoded text.
			__builder.AddContent(10, (string)L["AIStudio.Anomalies.Title"]);
			__builder.CloseElement();
			// A whitespace-only frame with no content, kept between the title and the description
			// like the other such frames in this method.
			__builder.AddMarkupContent(11, "\r\n                ");
			__builder.OpenElement(12, "p");
			__builder.AddAttribute(13, "class", "tw-text-sm tw-text-bodytext");
			__builder.AddContent(14, (string)L["AIStudio.Anomalies.Description"]);
			__builder.CloseElement();
			// Closes the text block and then the title group, returning to the header row before
			// the filter group is added as its second child.
			__builder.CloseElement();
			__builder.CloseElement();
			__builder.AddMarkupContent(15, "\r\n        ");
			__builder.OpenElement(16, "div");
			__builder.AddAttribute(17, "class", "tw-flex tw-space-x-3");
			// Process selector. The option texts are literals, not localized, and with no value
			// attribute each option's value is its own text.
			__builder.OpenElement(18, "select");
			__builder.AddAttribute(19, "class", "tw-px-3 tw-py-2 tw-rounded-lg tw-border tw-border-headertext/20 tw-bg-background tw-text-sm tw-text-headertext");
			__builder.OpenElement(20, "option");
			__builder.AddContent(21, "Order Processing");
			__builder.CloseElement();
			__builder.AddMarkupContent(22, "\r\n                ");
			__builder.OpenElement(23, "option");
			__builder.AddContent(24, "Invoice Processing");
			__builder.CloseElement();
			__builder.AddMarkupContent(25, "\r\n                ");
			__builder.OpenElement(26, "option");
			__builder.AddContent(27, "Customer Onboarding");
			__builder.CloseElement();
			__builder.CloseElement();
			__builder.AddMarkupContent(28, "\r\n            ");
			// Time-range selector. No option has a selected attribute, so the browser shows the
			// first one, "Last 30 days", at the start.
			__builder.OpenElement(29, "select");
			__builder.AddAttribute(30, "class", "tw-px-3 tw-py-2 tw-rounded-lg tw-border tw-border-headertext/20 tw-bg-background tw-text-sm tw-text-headertext");
			__builder.OpenElement(31, "option");
			__builder.AddContent(32, "Last 30 days");
			__builder.CloseElement();
			__builder.AddMarkupContent(33, "\r\n                ");
			__builder.OpenElement(34, "option");
			__builder.AddContent(35, "Last 7 days");
			__builder.CloseElement();
			__builder.AddMarkupContent(36, "\r\n                ");
			__builder.OpenElement(37, "option");
			__builder.AddContent(38, "Last 90 days");
			__builder.CloseElement();
			__builder.CloseElement();
			// Closes the filter group and then the header row, so the next element becomes the
			// outer column's second child.
			__builder.CloseElement();
			__builder.CloseElement();
			__builder.AddMarkupContent(39, "\r\n\r\n    ");
			// Main body: a row that takes the remaining height (flex-1) and clips overflow. It
			// holds the plot-and-table column and the fixed-width sidebar.
			__builder.OpenElement(40, "div");
			__builder.AddAttribute(41, "class", "tw-flex tw-flex-1 tw-space-x-6 tw-overflow-hidden");
			// Left column; flex-1 lets it take whatever width the fixed sidebar leaves.
			__builder.OpenElement(42, "div");
			__builder.AddAttribute(43, "class", "tw-flex-1 tw-flex tw-flex-col tw-space-y-4");
			__builder.OpenElement(44, "h3");
			__builder.AddAttribute(45, "class", "tw-text-sm tw-font-semibold tw-text-headertext");
			__builder.AddContent(46, (string)L["AIStudio.Anomalies.ScatterPlot"]);
			__builder.CloseElement();
			__builder.AddMarkupContent(47, "\r\n            ");
			// Scatter plot written entirely as raw markup. Justify-between spaces the y-axis
			// labels evenly. The plot box is relatively positioned, so each point's left and
			// bottom percentages place it inside that box; for example left: 85%; bottom: 92% sits
			// near the top-right corner. The 19 small primary-coloured dots lie between 15% and
			// 23% from the bottom. The five larger ringed dots, three danger and two warning, sit
			// higher. The legend repeats the normal dot style and the danger style.
			__builder.AddMarkupContent(48, "<div class=\"tw-flex-1 tw-p-6 tw-rounded-lg tw-border tw-border-headertext/10 tw-bg-containerwrapper\"><div class=\"tw-flex tw-h-full\"><div class=\"tw-flex tw-flex-col tw-justify-between tw-text-xs tw-text-bodytext tw-pr-3\"><span>72h</span>\r\n                        <span>48h</span>\r\n                        <span>24h</span>\r\n                        <span>12h</span>\r\n                        <span>0</span></div>\r\n                    <div class=\"tw-flex-1 tw-relative tw-border-l tw-border-b tw-border-headertext/20\"><div class=\"tw-absolute tw-w-2 tw-h-2 tw-rounded-full tw-bg-primary/50\" style=\"left: 5%; bottom: 15%\"></div>\r\n                        <div class=\"tw-absolute tw-w-2 tw-h-2 tw-rounded-full tw-bg-primary/50\" style=\"left: 8%; bottom: 18%\"></div>\r\n                        <div class=\"tw-absolute tw-w-2 tw-h-2 tw-rounded-full tw-bg-primary/50\" style=\"left: 12%; bottom: 20%\"></div>\r\n                        <div class=\"tw-absolute tw-w-2 tw-h-2 tw-rounded-full tw-bg-primary/50\" style=\"left: 15%; bottom: 17%\"></div>\r\n                        <div class=\"tw-absolute tw-w-2 tw-h-2 tw-rounded-full tw-bg-primary/50\" style=\"left: 20%; bottom: 22%\"></div>\r\n                        <div class=\"tw-absolute tw-w-2 tw-h-2 tw-rounded-full tw-bg-primary/50\" style=\"left: 25%; bottom: 19%\"></div>\r\n                        <div class=\"tw-absolute tw-w-2 tw-h-2 tw-rounded-full tw-bg-primary/50\" style=\"left: 28%; bottom: 21%\"></div>\r\n                        <div class=\"tw-absolute tw-w-2 tw-h-2 tw-rounded-full tw-bg-primary/50\" style=\"left: 32%; bottom: 18%\"></div>\r\n                        <div class=\"tw-absolute tw-w-2 tw-h-2 tw-rounded-full tw-bg-primary/50\" style=\"left: 38%; bottom: 23%\"></div>\r\n                        <div class=\"tw-absolute tw-w-2 tw-h-2 tw-rounded-full tw-bg-primary/50\" style=\"left: 42%; bottom: 20%\"></div>\r\n                        <div class=\"tw-absolute tw-w-2 tw-h-2 tw-rounded-full tw-bg-primary/50\" style=\"left: 48%; bottom: 16%\"></div>\r\n                        <div class=\"tw-absolute tw-w-2 tw-h-2 tw-rounded-full tw-bg-primary/50\" style=\"left: 52%; bottom: 19%\"></div>\r\n                        <div class=\"tw-absolute tw-w-2 tw-h-2 tw-rounded-full tw-bg-primary/50\" style=\"left: 58%; bottom: 22%\"></div>\r\n                        <div class=\"tw-absolute tw-w-2 tw-h-2 tw-rounded-full tw-bg-primary/50\" style=\"left: 62%; bottom: 18%\"></div>\r\n                        <div class=\"tw-absolute tw-w-2 tw-h-2 tw-rounded-full tw-bg-primary/50\" style=\"left: 68%; bottom: 21%\"></div>\r\n                        <div class=\"tw-absolute tw-w-2 tw-h-2 tw-rounded-full tw-bg-primary/50\" style=\"left: 72%; bottom: 17%\"></div>\r\n                        <div class=\"tw-absolute tw-w-2 tw-h-2 tw-rounded-full tw-bg-primary/50\" style=\"left: 78%; bottom: 20%\"></div>\r\n                        <div class=\"tw-absolute tw-w-2 tw-h-2 tw-rounded-full tw-bg-primary/50\" style=\"left: 82%; bottom: 23%\"></div>\r\n                        <div class=\"tw-absolute tw-w-2 tw-h-2 tw-rounded-full tw-bg-primary/50\" style=\"left: 88%; bottom: 19%\"></div>\r\n\r\n                        <div class=\"tw-absolute tw-w-3 tw-h-3 tw-rounded-full tw-bg-danger tw-ring-2 tw-ring-danger/30\" style=\"left: 85%; bottom: 92%\"></div>\r\n                        <div class=\"tw-absolute tw-w-3 tw-h-3 tw-rounded-full tw-bg-danger tw-ring-2 tw-ring-danger/30\" style=\"left: 45%; bottom: 55%\"></div>\r\n                        <div class=\"tw-absolute tw-w-3 tw-h-3 tw-rounded-full tw-bg-danger tw-ring-2 tw-ring-danger/30\" style=\"left: 65%; bottom: 48%\"></div>\r\n                        <div class=\"tw-absolute tw-w-3 tw-h-3 tw-rounded-full tw-bg-warning tw-ring-2 tw-ring-warning/30\" style=\"left: 35%; bottom: 38%\"></div>\r\n                        <div class=\"tw-absolute tw-w-3 tw-h-3 tw-rounded-full tw-bg-warning tw-ring-2 tw-ring-warning/30\" style=\"left: 55%; bottom: 42%\"></div></div></div>\r\n                <div class=\"tw-flex tw-justify-between tw-text-xs tw-text-bodytext tw-mt-2 tw-pl-8\"><span>Cases</span>\r\n                    <span class=\"tw-flex tw-items-center tw-space-x-4\"><span class=\"tw-flex tw-items-center\"><span class=\"tw-w-2 tw-h-2 tw-rounded-full tw-bg-primary/50 tw-mr-1\"></span> Normal</span>\r\n                        <span class=\"tw-flex tw-items-center\"><span class=\"tw-w-2 tw-h-2 tw-rounded-full tw-bg-danger tw-mr-1\"></span> Anomaly (outside 2 std dev)</span></span></div></div>\r\n\r\n            ");
			// Anomalies card: a localized heading over a four-column table.
			__builder.OpenElement(49, "div");
			__builder.AddAttribute(50, "class", "tw-p-4 tw-rounded-lg tw-border tw-border-headertext/10 tw-bg-containerwrapper");
			__builder.OpenElement(51, "h4");
			__builder.AddAttribute(52, "class", "tw-text-sm tw-font-semibold tw-text-headertext tw-mb-3");
			// This indexer overload formats the localized string with 23 in its first placeholder.
			// That figure equals the sum of the table rows below, 8 + 7 + 5 + 3 = 23.
			__builder.AddContent(53, (string)L["AIStudio.Anomalies.DetectedAnomalies", new object[] { 23 }]);
			__builder.CloseElement();
			__builder.AddMarkupContent(54, "\r\n                ");
			__builder.OpenElement(55, "table");
			__builder.AddAttribute(56, "class", "tw-w-full tw-text-sm");
			__builder.OpenElement(57, "thead");
			__builder.OpenElement(58, "tr");
			// The header row is left-aligned; only the last header cell is right-aligned, so it
			// lines up with the right-aligned buttons in the body rows.
			__builder.AddAttribute(59, "class", "tw-text-left tw-text-bodytext tw-border-b tw-border-headertext/10");
			__builder.OpenElement(60, "th");
			__builder.AddAttribute(61, "class", "tw-pb-2 tw-font-medium");
			// This key comes from the Label. group, unlike the AIStudio.Anomalies keys used by the
			// other three headers.
			__builder.AddContent(62, (string)L["Label.Type"]);
			__builder.CloseElement();
			__builder.AddMarkupContent(63, "\r\n                            ");
			__builder.OpenElement(64, "th");
			__builder.AddAttribute(65, "class", "tw-pb-2 tw-font-medium");
			__builder.AddContent(66, (string)L["AIStudio.Anomalies.Count"]);
			__builder.CloseElement();
			__builder.AddMarkupContent(67, "\r\n                            ");
			__builder.OpenElement(68, "th");
			__builder.AddAttribute(69, "class", "tw-pb-2 tw-font-medium");
			__builder.AddContent(70, (string)L["AIStudio.Anomalies.Severity"]);
			__builder.CloseElement();
			__builder.AddMarkupContent(71, "\r\n                            ");
			__builder.OpenElement(72, "th");
			__builder.AddAttribute(73, "class", "tw-pb-2 tw-font-medium tw-text-right");
			__builder.AddContent(74, (string)L["AIStudio.Anomalies.Action"]);
			__builder.CloseElement();
			__builder.CloseElement();
			__builder.CloseElement();
			__builder.AddMarkupContent(75, "\r\n                    ");
			// Body rows are raw markup with literal, non-localized text. Severity badges use the
			// theme colours: danger for High, warning for Medium and success for Low. Grouping
			// counts by badge gives High 8, Medium 7 + 3 = 10 and Low 5, the same figures shown in
			// the severity card, so change them together.
			__builder.AddMarkupContent(76, "<tbody class=\"tw-text-headertext\"><tr class=\"tw-border-b tw-border-headertext/5\"><td class=\"tw-py-2\">Duration Outliers</td>\r\n                            <td class=\"tw-py-2\">8</td>\r\n                            <td class=\"tw-py-2\"><span class=\"tw-px-2 tw-py-0.5 tw-bg-danger/20 tw-text-danger tw-rounded tw-text-xs\">High</span></td>\r\n                            <td class=\"tw-py-2 tw-text-right\"><button class=\"tw-text-primary tw-text-xs hover:tw-underline\">Investigate</button></td></tr>\r\n                        <tr class=\"tw-border-b tw-border-headertext/5\"><td class=\"tw-py-2\">Unusual Path</td>\r\n                            <td class=\"tw-py-2\">7</td>\r\n                            <td class=\"tw-py-2\"><span class=\"tw-px-2 tw-py-0.5 tw-bg-warning/20 tw-text-warning tw-rounded tw-text-xs\">Medium</span></td>\r\n                            <td class=\"tw-py-2 tw-text-right\"><button class=\"tw-text-primary tw-text-xs hover:tw-underline\">Investigate</button></td></tr>\r\n                        <tr class=\"tw-border-b tw-border-headertext/5\"><td class=\"tw-py-2\">Resource Mismatch</td>\r\n                            <td class=\"tw-py-2\">5</td>\r\n                            <td class=\"tw-py-2\"><span class=\"tw-px-2 tw-py-0.5 tw-bg-success/20 tw-text-success tw-rounded tw-text-xs\">Low</span></td>\r\n                            <td class=\"tw-py-2 tw-text-right\"><button class=\"tw-text-primary tw-text-xs hover:tw-underline\">Review</button></td></tr>\r\n                        <tr><td class=\"tw-py-2\">Attribute Anomaly</td>\r\n                            <td class=\"tw-py-2\">3</td>\r\n                            <td class=\"tw-py-2\"><span class=\"tw-px-2 tw-py-0.5 tw-bg-warning/20 tw-text-warning tw-rounded tw-text-xs\">Medium</span></td>\r\n                            <td class=\"tw-py-2 tw-text-right\"><button class=\"tw-text-primary tw-text-xs hover:tw-underline\">Investigate</button></td></tr></tbody>");
			// Closes the table, then the anomalies card, then the left column.
			__builder.CloseElement();
			__builder.CloseElement();
			__builder.CloseElement();
			__builder.AddMarkupContent(77, "\r\n\r\n        ");
			// Sidebar with a fixed width (w-72), so only the left column changes width when the
			// row resizes. It stacks three cards.
			__builder.OpenElement(78, "div");
			__builder.AddAttribute(79, "class", "tw-w-72 tw-flex tw-flex-col tw-space-y-4");
			// Summary card: a localized heading over three label/value rows.
			__builder.OpenElement(80, "div");
			__builder.AddAttribute(81, "class", "tw-p-4 tw-rounded-lg tw-border tw-border-headertext/10 tw-bg-containerwrapper");
			__builder.OpenElement(82, "h4");
			__builder.AddAttribute(83, "class", "tw-text-sm tw-font-semibold tw-text-headertext tw-mb-3");
			__builder.AddContent(84, (string)L["AIStudio.Anomalies.DetectionSummary"]);
			__builder.CloseElement();
			__builder.AddMarkupContent(85, "\r\n                ");
			__builder.OpenElement(86, "div");
			__builder.AddAttribute(87, "class", "tw-space-y-3");
			// Each row puts a localized label on the left and a literal value on the right, pushed
			// apart by justify-between.
			__builder.OpenElement(88, "div");
			__builder.AddAttribute(89, "class", "tw-flex tw-justify-between tw-text-sm");
			__builder.OpenElement(90, "span");
			__builder.AddAttribute(91, "class", "tw-text-bodytext");
			__builder.AddContent(92, (string)L["AIStudio.Anomalies.TotalCasesAnalyzed"]);
			__builder.CloseElement();
			__builder.AddMarkupContent(93, "\r\n                        ");
			// A literal figure with its thousands separator written into the string, so it is not
			// reformatted for the current culture the way the labels are localized.
			__builder.AddMarkupContent(94, "<span class=\"tw-font-medium tw-text-headertext\">1,847</span>");
			__builder.CloseElement();
			__builder.AddMarkupContent(95, "\r\n                    ");
			__builder.OpenElement(96, "div");
			__builder.AddAttribute(97, "class", "tw-flex tw-justify-between tw-text-sm");
			__builder.OpenElement(98, "span");
			__builder.AddAttribute(99, "class", "tw-text-bodytext");
			__builder.AddContent(100, (string)L["AIStudio.Anomalies.AnomaliesDetected"]);
			__builder.CloseElement();
			__builder.AddMarkupContent(101, "\r\n                        ");
			// Shown in the danger colour. It matches the 23 passed to the table heading and the
			// table's row total.
			__builder.AddMarkupContent(102, "<span class=\"tw-font-medium tw-text-danger\">23</span>");
			__builder.CloseElement();
			__builder.AddMarkupContent(103, "\r\n                    ");
			__builder.OpenElement(104, "div");
			__builder.AddAttribute(105, "class", "tw-flex tw-justify-between tw-text-sm");
			__builder.OpenElement(106, "span");
			__builder.AddAttribute(107, "class", "tw-text-bodytext");
			__builder.AddContent(108, (string)L["AIStudio.Anomalies.AnomalyRate"]);
			__builder.CloseElement();
			__builder.AddMarkupContent(109, "\r\n                        ");
			// A literal percentage. Nothing computes it from the two figures above, so all three
			// must be updated together.
			__builder.AddMarkupContent(110, "<span class=\"tw-font-medium tw-text-headertext\">1.24%</span>");
			__builder.CloseElement();
			__builder.CloseElement();
			__builder.CloseElement();
			__builder.AddMarkupContent(111, "\r\n\r\n            ");
			// Severity card: a localized heading followed by one progress bar per severity level.
			__builder.OpenElement(112, "div");
			__builder.AddAttribute(113, "class", "tw-p-4 tw-rounded-lg tw-border tw-border-headertext/10 tw-bg-containerwrapper");
			__builder.OpenElement(114, "h4");
			__builder.AddAttribute(115, "class", "tw-text-sm tw-font-semibold tw-text-headertext tw-mb-3");
			__builder.AddContent(116, (string)L["AIStudio.Anomalies.BySeverity"]);
			__builder.CloseElement();
			__builder.AddMarkupContent(117, "\r\n                ");
			// Each bar is a track with an inner fill whose width is that level's share of the 23
			// anomalies: 8 / 23 ≈ 34.78% gives 35%, 10 / 23 ≈ 43.48% gives 43%, and 5 / 23 ≈
			// 21.74% gives 22%. The rounded widths add up to 100%. overflow-hidden on the track
			// clips the fill to the track's rounded shape.
			__builder.AddMarkupContent(118, "<div class=\"tw-space-y-3\"><div><div class=\"tw-flex tw-justify-between tw-text-sm tw-mb-1\"><span class=\"tw-text-bodytext\">High</span>\r\n                            <span class=\"tw-text-danger tw-font-medium\">8</span></div>\r\n                        <div class=\"tw-h-2 tw-bg-headertext/10 tw-rounded-full tw-overflow-hidden\"><div class=\"tw-h-full tw-bg-danger tw-rounded-full\" style=\"width: 35%\"></div></div></div>\r\n                    <div><div class=\"tw-flex tw-justify-between tw-text-sm tw-mb-1\"><span class=\"tw-text-bodytext\">Medium</span>\r\n                            <span class=\"tw-text-warning tw-font-medium\">10</span></div>\r\n                        <div class=\"tw-h-2 tw-bg-headertext/10 tw-rounded-full tw-overflow-hidden\"><div class=\"tw-h-full tw-bg-warning tw-rounded-full\" style=\"width: 43%\"></div></div></div>\r\n                    <div><div class=\"tw-flex tw-justify-between tw-text-sm tw-mb-1\"><span class=\"tw-text-bodytext\">Low</span>\r\n                            <span class=\"tw-text-success tw-font-medium\">5</span></div>\r\n                        <div class=\"tw-h-2 tw-bg-headertext/10 tw-rounded-full tw-overflow-hidden\"><div class=\"tw-h-full tw-bg-success tw-rounded-full\" style=\"width: 22%\"></div></div></div></div>");
			__builder.CloseElement();
			__builder.AddMarkupContent(119, "\r\n\r\n            ");
			// Alerts card, tinted with a danger border and background unlike the neutral summary
			// and severity cards.
			__builder.OpenElement(120, "div");
			__builder.AddAttribute(121, "class", "tw-p-4 tw-rounded-lg tw-border tw-border-danger/30 tw-bg-danger/5");
			__builder.OpenElement(122, "h4");
			__builder.AddAttribute(123, "class", "tw-text-sm tw-font-semibold tw-text-headertext tw-mb-3");
			// The bell icon markup comes before the localized text inside the same h4, so the icon
			// sits inline to the left of the heading text.
			__builder.AddMarkupContent(124, "<i class=\"fas fa-bell tw-text-danger tw-mr-2\"></i>");
			__builder.AddContent(125, (string)L["AIStudio.Anomalies.RecentAlerts"]);
			__builder.CloseElement();
			__builder.AddMarkupContent(126, "\r\n                ");
			// Alert list as raw markup. Each entry's dot uses the same danger and warning colours
			// as elsewhere, and the case numbers and relative times are fixed text.
			__builder.AddMarkupContent(127, "<div class=\"tw-space-y-2 tw-text-sm\"><div class=\"tw-flex tw-items-start tw-space-x-2\"><span class=\"tw-w-2 tw-h-2 tw-rounded-full tw-bg-danger tw-mt-1.5\"></span>\r\n                        <div><p class=\"tw-text-headertext\">Case #12839 - 72h duration</p>\r\n                            <p class=\"tw-text-xs tw-text-bodytext\">2 hours ago</p></div></div>\r\n                    <div class=\"tw-flex tw-items-start tw-space-x-2\"><span class=\"tw-w-2 tw-h-2 tw-rounded-full tw-bg-danger tw-mt-1.5\"></span>\r\n                        <div><p class=\"tw-text-headertext\">Case #12841 - Unusual path</p>\r\n                            <p class=\"tw-text-xs tw-text-bodytext\">5 hours ago</p></div></div>\r\n                    <div class=\"tw-flex tw-items-start tw-space-x-2\"><span class=\"tw-w-2 tw-h-2 tw-rounded-full tw-bg-warning tw-mt-1.5\"></span>\r\n                        <div><p class=\"tw-text-headertext\">Case #12844 - High cost variance</p>\r\n                            <p class=\"tw-text-xs tw-text-bodytext\">1 day ago</p></div></div></div>");
			// Closes, in order, the alerts card, the sidebar, the main body row and the outer
			// column, balancing every element still open.
			__builder.CloseElement();
			__builder.CloseElement();
			__builder.CloseElement();
			__builder.CloseElement();
		}
	}
}
