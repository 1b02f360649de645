/*
 * Renders a scrollable, virtualized table of process variants in which most columns can be
 * switched on or off by parameters. GetGridTemplateStyle builds one CSS grid column list from the
 * same flags that decide which header cells BuildRenderTree emits and which cells BuildRow emits
 * for each item, so all three must keep the same column order. Blazor's Virtualize component
 * produces rows lazily through a template that calls BuildRow. Clicks on rows, icons and names are
 * forwarded to optional parent callbacks, and two optional toggles flip local parameter values and
 * report them back through their Changed callbacks.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;

namespace valdetor.Shared.Components.VariantList
{
    /// <summary>
    /// VariantListDisplay using Blazor Virtualize component
    /// for handling large variant lists
    /// </summary>
    public class VariantListDisplay : ComponentBase
    {
        /// <summary>
        /// List of variants to display with all supported fields
        /// This enables Virtualize for optimal performance with large datasets
        /// </summary>
        [Parameter] public List<VariantListItem>? Items { get; set; }

        /// <summary>
        /// Show or hide the row number column
        /// </summary>
        [Parameter] public bool ShowRowNumber { get; set; } = true;

        /// <summary>
        /// Color mapping for activities (activity name -> color)
        /// </summary>
        [Parameter] public Dictionary<string, System.Drawing.Color>? ActivityColors { get; set; }

        /// <summary>
        /// Show edit button column
        /// </summary>
        [Parameter] public bool ShowEditButton { get; set; } = false;

        /// <summary>
        /// Show severity icon column (for conformance severity mode)
        /// </summary>
        [Parameter] public bool ShowSeverityIcon { get; set; } = false;

        /// <summary>
        /// Show conformance status icon column (green check / yellow warning / red X)
        /// Enabled by default
        /// </summary>
        [Parameter] public bool ShowConformanceIcon { get; set; } = true;

        /// <summary>
        /// Show variant name column
        /// </summary>
        [Parameter] public bool ShowVariantName { get; set; } = false;

        /// <summary>
        /// Show fitness score column (for conformance display)
        /// </summary>
        [Parameter] public bool ShowFitnessColumn { get; set; } = true;

        /// <summary>
        /// Show average duration column
        /// </summary>
        [Parameter] public bool ShowDurationColumn { get; set; } = false;

        /// <summary>
        /// Show footer with variant count
        /// </summary>
        [Parameter] public bool ShowFooter { get; set; } = true;

        /// <summary>
        /// Show control bar with toggles (De-Stutter, Show Activity Names)
        /// </summary>
        [Parameter] public bool ShowControls { get; set; } = false;

        /// <summary>
        /// De-Stutter toggle state
        /// </summary>
        [Parameter] public bool RemoveStutter { get; set; } = false;

        /// <summary>
        /// Callback when De-Stutter toggle changes
        /// </summary>
        [Parameter] public EventCallback<bool> RemoveStutterChanged { get; set; }

        /// <summary>
        /// Show Activity Names toggle state
        /// </summary>
        [Parameter] public bool ShowActivityNames { get; set; } = true;

        /// <summary>
        /// Callback when Show Activity Names toggle changes
        /// </summary>
        [Parameter] public EventCallback<bool> ShowActivityNamesChanged { get; set; }

        /// <summary>
        /// Handler for De-Stutter toggle click
        /// </summary>
        private async Task HandleRemoveStutterToggle()
        {
            // Flips the local copy first so the switch redraws at once, then tells the parent;
            // when the parent re-renders, the value it passes replaces this one.
            RemoveStutter = !RemoveStutter;
            await RemoveStutterChanged.InvokeAsync(RemoveStutter);
        }

        /// <summary>
        /// Handler for Show Activity Names toggle click
        /// </summary>
        private async Task HandleShowActivityNamesToggle()
        {
            // Same pattern as the De-Stutter toggle; the new value also reaches every row through
            // the ShowActivityNames parameter of ActivityBadgeSequence.
            ShowActivityNames = !ShowActivityNames;
            await ShowActivityNamesChanged.InvokeAsync(ShowActivityNames);
        }

        /// <summary>
        /// Get CSS class for toggle track based on state
        /// Uses themed CSS variables (Primary for on, Gray for off)
        /// </summary>
        private static string GetToggleClass(bool isOn)
        {
            // The two class strings differ only in the track color: primary when on, gray when
            // off.
            return isOn
                ? "tw-relative tw-inline-flex tw-h-6 tw-w-11 tw-flex-shrink-0 tw-cursor-pointer tw-rounded-full tw-border-2 tw-border-transparent tw-bg-primary tw-transition-colors tw-duration-200 tw-ease-in-out focus:tw-outline-none"
                : "tw-relative tw-inline-flex tw-h-6 tw-w-11 tw-flex-shrink-0 tw-cursor-pointer tw-rounded-full tw-border-2 tw-border-transparent tw-bg-gray-300 tw-transition-colors tw-duration-200 tw-ease-in-out focus:tw-outline-none";
        }

        /// <summary>
        /// Get CSS class for toggle knob position
        /// </summary>
        private static string GetToggleKnobClass(bool isOn)
        {
            // The knob classes differ only in translate-x, which slides the knob to the right end
            // of the track when on.
            return isOn
                ? "tw-pointer-events-none tw-inline-block tw-h-5 tw-w-5 tw-transform tw-rounded-full tw-bg-white tw-shadow tw-ring-0 tw-transition tw-duration-200 tw-ease-in-out tw-translate-x-5"
                : "tw-pointer-events-none tw-inline-block tw-h-5 tw-w-5 tw-transform tw-rounded-full tw-bg-white tw-shadow tw-ring-0 tw-transition tw-duration-200 tw-ease-in-out tw-translate-x-0";
        }

        /// <summary>
        /// Get the maximum number of activities to display per variant
        /// </summary>
        [Parameter] public int MaxVisibleActivities { get; set; } = 50;

        /// <summary>
        /// Function to convert activity or event codes to display names
        /// </summary>
        [Parameter] public Func<string, string> GetActivityDisplayName { get; set; }

        /// <summary>
        /// Callback when a row is clicked
        /// </summary>
        [Parameter] public EventCallback<VariantListItem> OnRowClick { get; set; }

        /// <summary>
        /// Callback when an activity is clicked within a variant's activity sequence
        /// </summary>
        [Parameter] public EventCallback<string> OnActivityClick { get; set; }

        /// <summary>
        /// Callback when edit button is clicked
        /// </summary>
        [Parameter] public EventCallback<VariantListItem> OnEditClick { get; set; }

        /// <summary>
        /// Callback when severity icon is clicked
        /// </summary>
        [Parameter] public EventCallback<VariantListItem> OnSeverityClick { get; set; }

        /// <summary>
        /// Callback when variant name is clicked
        /// </summary>
        [Parameter] public EventCallback<VariantListItem> OnVariantNameClick { get; set; }

        /// <summary>
        /// Generate dynamic grid template style based on visible columns
        /// </summary>
        private string GetGridTemplateStyle()
        {
            // Columns are appended in the same order that the header and BuildRow emit their
            // cells, so a change here needs the same change in both places. With the default flags
            // the result is "grid-template-columns: 48px 56px 72px 80px 64px 1fr;".
            List<string> columns = new List<string>();

            // Row number column (fixed width) - center aligned content
            if (ShowRowNumber)
            {
                columns.Add("48px");
            }

            // Edit button column (fixed width)
            if (ShowEditButton)
            {
                columns.Add("40px");
            }

            // Severity icon column (fixed width)
            if (ShowSeverityIcon)
            {
                columns.Add("32px");
            }

            // Conformance status icon column (fixed width) - center aligned content
            if (ShowConformanceIcon)
            {
                columns.Add("56px");
            }

            // Variant name column - 15rem (240px) max width, truncate with ellipsis
            if (ShowVariantName)
            {
                // minmax lets the name column shrink to 120px or grow to 15rem, which matches the
                // max-width set on the name cell in BuildRow.
                columns.Add("minmax(120px, 15rem)");
            }

            // Fitness column (fixed width) - right aligned
            if (ShowFitnessColumn)
            {
                columns.Add("72px");
            }

            // Cases column - right aligned
            columns.Add("80px");

            // Percentage column - right aligned
            columns.Add("64px");

            // Average duration column (if enabled) - right aligned
            if (ShowDurationColumn)
            {
                // The cases and percentage columns before this carry no flag and are always
                // present; the activities column added next is always last and takes the remaining
                // width.
                columns.Add("100px");
            }

            // Activities column takes remaining space - also the overflow column
            columns.Add("1fr");

            // Join with spaces
            return $"grid-template-columns: {string.Join(" ", columns)};";
        }

        /// <summary>
        /// Get background class based on conformance level
        /// </summary>
        private static string GetRowBackgroundClass(VariantListItem item)
        {
            // Without a conformance result the row gets no tint, even when ConformanceLevel is
            // set; Unknown or any unlisted level also yields no tint.
            if (!item.IsConforming.HasValue)
            {
                return "";
            }

            switch (item.ConformanceLevel)
            {
                case VariantConformanceLevel.Conforming:
                    return "tw-bg-success/5";
                case VariantConformanceLevel.Borderline:
                    // Borderline rows also get a left border, so they are marked by more than the
                    // background color.
                    return "tw-bg-warning/10 tw-border-l-4 tw-border-l-warning";
                case VariantConformanceLevel.NonConforming:
                    return "tw-bg-danger/5";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Get status icon class based on conformance level
        /// </summary>
        private static string GetStatusIconClass(VariantListItem item)
        {
            // A missing conformance result and an unlisted level both fall back to the same
            // question-mark icon.
            if (!item.IsConforming.HasValue)
            {
                return "fas fa-question-circle tw-text-headertext-inactive";
            }

            switch (item.ConformanceLevel)
            {
                case VariantConformanceLevel.Conforming:
                    return "fas fa-check-circle tw-text-success";
                case VariantConformanceLevel.Borderline:
                    return "fas fa-exclamation-triangle tw-text-warning";
                case VariantConformanceLevel.NonConforming:
                    return "fas fa-times-circle tw-text-danger";
                default:
                    return "fas fa-question-circle tw-text-headertext-inactive";
            }
        }

        /// <summary>
        /// Get fitness text color based on conformance level.
        /// Uses themed CSS color tokens for Light/Dark mode support.
        /// </summary>
        private static string GetFitnessColorClass(VariantListItem item)
        {
            // A colored value needs both a conformance result and a score; if either is missing
            // the muted color is used, while an unlisted level gives the normal body color
            // instead.
            if (!item.IsConforming.HasValue || !item.FitnessScore.HasValue)
            {
                return "tw-text-headertext-inactive";
            }

            switch (item.ConformanceLevel)
            {
                case VariantConformanceLevel.Conforming:
                    return "tw-text-success";
                case VariantConformanceLevel.Borderline:
                    return "tw-text-warning";
                case VariantConformanceLevel.NonConforming:
                    return "tw-text-danger";
                default:
                    return "tw-text-bodytext";
            }
        }

        /// <summary>
        /// Format duration for display
        /// </summary>
        private static string FormatDuration(TimeSpan duration)
        {
            // Picks the largest unit that reaches one and shows it with one decimal: 90 minutes
            // gives "1.5h", 36 hours gives "1.5d" and 45 seconds gives "45.0s". A negative
            // duration fails every test and ends in seconds, so minus two hours gives "-7200.0s".
            if (duration.TotalDays >= 1)
            {
                return $"{duration.TotalDays:F1}d";
            }
            if (duration.TotalHours >= 1)
            {
                return $"{duration.TotalHours:F1}h";
            }
            if (duration.TotalMinutes >= 1)
            {
                return $"{duration.TotalMinutes:F1}m";
            }
            return $"{duration.TotalSeconds:F1}s";
        }

        /// <summary>
        /// Handle row click event
        /// </summary>
        private async Task HandleRowClick(VariantListItem item)
        {
            // Calls the parent only when it bound a handler; BuildRow attaches this to every row,
            // so clicking a row with no handler bound does nothing.
            if (OnRowClick.HasDelegate)
            {
                await OnRowClick.InvokeAsync(item);
            }
        }

        /// <summary>
        /// Handle edit button click
        /// </summary>
        private async Task HandleEditClick(VariantListItem item)
        {
            // Reached only from the edit icon, whose click does not propagate, so OnRowClick does
            // not fire as well.
            if (OnEditClick.HasDelegate)
            {
                await OnEditClick.InvokeAsync(item);
            }
        }

        /// <summary>
        /// Handle severity icon click
        /// </summary>
        private async Task HandleSeverityClick(VariantListItem item)
        {
            if (OnSeverityClick.HasDelegate)
            {
                await OnSeverityClick.InvokeAsync(item);
            }
        }

        /// <summary>
        /// Handle variant name click
        /// </summary>
        private async Task HandleVariantNameClick(VariantListItem item)
        {
            if (OnVariantNameClick.HasDelegate)
            {
                await OnVariantNameClick.InvokeAsync(item);
            }
        }

        /// <summary>
        /// Get the severity icon class and title, or null when no severity is set
        /// </summary>
        private static (string CssClass, string Title)? GetSeverityIcon(string? severity)
        {
            // ToLower makes the match ignore case, so "HIGH" and "High" both map to the high icon;
            // null, empty or any other text returns null, which BuildRow renders as a gray
            // placeholder.
            switch (severity?.ToLower())
            {
                case "high":
                    return ("fas fa-exclamation-triangle tw-text-danger hover:tw-text-opacity-75 tw-cursor-pointer", "High Severity");
                case "medium":
                    return ("fas fa-exclamation-triangle tw-text-yellow-500 hover:tw-text-opacity-75 tw-cursor-pointer", "Medium Severity");
                case "low":
                    return ("fas fa-exclamation-triangle tw-text-yellow-300 hover:tw-text-opacity-75 tw-cursor-pointer", "Low Severity");
                default:
                    return null;
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Outer column layout: an optional control bar, then a scrolling body that holds the
            // sticky header and the rows, then an optional footer.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-h-full tw-w-full tw-overflow-hidden");

            // Control bar with toggles
            if (ShowControls)
            {
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "tw-flex tw-space-x-4 tw-justify-end tw-py-2 tw-px-3 tw-border-b tw-border-containerwrapper");

                // Each toggle sits in its own region so BuildToggle can reuse its sequence numbers
                // 0 to 9 in both calls without the diffing confusing the frames of the two
                // switches.
                builder.OpenRegion(4);
                BuildToggle(builder, "De-Stutter", RemoveStutter, HandleRemoveStutterToggle);
                builder.CloseRegion();

                builder.OpenRegion(5);
                BuildToggle(builder, "Show Activity Names", ShowActivityNames, HandleShowActivityNamesToggle);
                builder.CloseRegion();

                builder.CloseElement();
            }

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "tw-flex-grow tw-overflow-auto tw-scrollbar-thin tw-scrollbar-thumb-gray-300 tw-scrollbar-track-transparent tw-scrollbar-thumb-rounded-full");
            builder.OpenElement(8, "div");
            // min-width: max-content lets the grid grow wider than the viewport, so the outer div
            // scrolls horizontally instead of squeezing the columns.
            builder.AddAttribute(9, "style", "min-width: max-content;");

            // Header row
            builder.OpenElement(10, "div");
            // Sticky top-0 keeps the header in view while the rows scroll inside the same overflow
            // container.
            builder.AddAttribute(11, "class", "tw-grid tw-gap-2 tw-px-3 tw-py-2 tw-bg-containerwrapper tw-sticky tw-top-0 tw-z-10 tw-border-b tw-border-containerwrapper tw-text-xs tw-font-semibold tw-text-headertext tw-uppercase");
            // The header uses the same template string as every row; each row is its own grid, so
            // columns line up only while these strings stay identical.
            builder.AddAttribute(12, "style", GetGridTemplateStyle());
            if (ShowRowNumber)
            {
                builder.AddMarkupContent(13, "<div class=\"tw-text-center\">No.</div>");
            }
            if (ShowEditButton)
            {
                // The edit and severity headers are empty divs that still take up their grid
                // cells, so the later headers stay above their columns.
                builder.AddMarkupContent(14, "<div></div>");
            }
            if (ShowSeverityIcon)
            {
                builder.AddMarkupContent(15, "<div></div>");
            }
            if (ShowConformanceIcon)
            {
                builder.AddMarkupContent(16, "<div class=\"tw-text-center\">Status</div>");
            }
            if (ShowVariantName)
            {
                builder.AddMarkupContent(17, "<div>Variant</div>");
            }
            if (ShowFitnessColumn)
            {
                builder.AddMarkupContent(18, "<div class=\"tw-text-right\">Fitness</div>");
            }
            builder.AddMarkupContent(19, "<div class=\"tw-text-right\">Cases</div>");
            builder.AddMarkupContent(20, "<div class=\"tw-text-right\">%</div>");
            if (ShowDurationColumn)
            {
                builder.AddMarkupContent(21, "<div class=\"tw-text-right\">Avg Duration</div>");
            }
            builder.AddMarkupContent(22, "<div>Activities</div>");
            builder.CloseElement();

            // Variant rows
            if (Items != null && Items.Count > 0)
            {
                // Virtualize calls this template for each item it renders, and each call writes
                // one row into the builder it is given.
                RenderFragment<VariantListItem> rowTemplate = item => rowBuilder => BuildRow(rowBuilder, item);

                builder.OpenComponent<Virtualize<VariantListItem>>(23);
                // Virtualize takes Items as an ICollection, which the list already is.
                builder.AddComponentParameter(24, "Items", Items);
                // Estimated row height in pixels, which Virtualize uses to size the space for rows
                // that are not rendered.
                builder.AddComponentParameter(25, "ItemSize", 44f);
                builder.AddComponentParameter(26, "ChildContent", rowTemplate);
                builder.CloseComponent();
            }
            else
            {
                // A null list and an empty list both show this message.
                builder.AddMarkupContent(27, "<div class=\"tw-p-8 tw-text-center tw-text-headertext-inactive tw-text-sm\">No variants to display</div>");
            }

            // Closes the min-width wrapper first, then the scroll container.
            builder.CloseElement();
            builder.CloseElement();

            // Footer
            if (ShowFooter && Items != null)
            {
                // The footer also appears for an empty list, reading "Total: 0 variants", but not
                // when Items is null.
                builder.OpenElement(28, "div");
                builder.AddAttribute(29, "class", "tw-flex tw-items-center tw-justify-end tw-px-3 tw-py-2 tw-border-t tw-border-containerwrapper tw-text-xs tw-text-bodytext tw-bg-containerwrapper");
                builder.AddContent(30, "Total: ");
                // Counts every item in the list, not only the rows Virtualize has rendered.
                builder.AddContent(31, Items.Count);
                builder.AddContent(32, " variants");
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Render a labelled toggle switch
        /// </summary>
        private void BuildToggle(RenderTreeBuilder builder, string label, bool isOn, Func<Task> onToggle)
        {
            // BuildRenderTree calls this inside a region, so these sequence numbers can start
            // again at 0.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-items-center tw-space-x-2");

            builder.OpenElement(2, "span");
            builder.AddAttribute(3, "class", "tw-text-sm tw-text-bodytext");
            builder.AddContent(4, label);
            builder.CloseElement();

            builder.OpenElement(5, "button");
            builder.AddAttribute(6, "type", "button");
            builder.AddAttribute(7, "class", GetToggleClass(isOn));
            // Passing this as the receiver makes the component re-render after the handler
            // finishes, so the switch shows its new state.
            builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onToggle));
            builder.OpenElement(9, "span");
            builder.AddAttribute(10, "class", GetToggleKnobClass(isOn));
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Render a single variant row
        /// </summary>
        private void BuildRow(RenderTreeBuilder builder, VariantListItem item)
        {
            // Runs once for each rendered item inside the Virtualize template; the cells below
            // must follow the column order of GetGridTemplateStyle.
            builder.OpenElement(0, "div");
            // Pointer and hover classes appear only when a row handler exists, which matches
            // HandleRowClick ignoring clicks otherwise.
            builder.AddAttribute(1, "class", "tw-grid tw-gap-2 tw-px-3 tw-py-2 tw-border-b tw-border-containerwrapper last:tw-border-b-0 " + GetRowBackgroundClass(item) + " " + (OnRowClick.HasDelegate ? "tw-cursor-pointer hover:tw-bg-containerwrapper-alternate" : ""));
            builder.AddAttribute(2, "style", GetGridTemplateStyle());
            builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleRowClick(item)));

            // Row number
            if (ShowRowNumber)
            {
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "tw-text-center tw-text-sm tw-text-bodytext tw-self-center");
                builder.AddContent(6, item.RowNumber);
                builder.CloseElement();
            }

            // Edit button
            if (ShowEditButton)
            {
                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", "tw-self-center");
                builder.OpenElement(9, "i");
                builder.AddAttribute(10, "class", "fas fa-edit tw-text-headertext hover:tw-text-primary tw-cursor-pointer");
                builder.AddAttribute(11, "title", "Edit Variant");
                builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleEditClick(item)));
                // Stops the click from also reaching the row's onclick, so pressing edit does not
                // fire OnRowClick as well.
                builder.AddEventStopPropagationAttribute(13, "onclick", true);
                builder.CloseElement();
                builder.CloseElement();
            }

            // Severity icon
            if (ShowSeverityIcon)
            {
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "tw-self-center");
                var severityIcon = GetSeverityIcon(item.Severity);
                if (severityIcon.HasValue)
                {
                    builder.OpenElement(16, "i");
                    builder.AddAttribute(17, "class", severityIcon.Value.CssClass);
                    builder.AddAttribute(18, "title", severityIcon.Value.Title);
                    builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleSeverityClick(item)));
                    builder.AddEventStopPropagationAttribute(20, "onclick", true);
                    builder.CloseElement();
                }
                else
                {
                    // An empty or unrecognized severity still fills the cell with a gray minus
                    // icon, so the column is never blank.
                    builder.AddMarkupContent(21, "<i class=\"fas fa-minus-circle tw-text-gray-300\"></i>");
                }
                builder.CloseElement();
            }

            // Conformance status icon
            if (ShowConformanceIcon)
            {
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "tw-text-center tw-self-center");
                builder.OpenElement(24, "i");
                builder.AddAttribute(25, "class", GetStatusIconClass(item));
                builder.CloseElement();
                builder.CloseElement();
            }

            // Variant name
            if (ShowVariantName)
            {
                // Falls back from name to id to a generated label such as "Variant 7"; only null
                // triggers the fallback, so an empty name shows as blank.
                string variantLabel = item.VariantName ?? item.VariantId ?? $"Variant {item.RowNumber}";

                builder.OpenElement(26, "div");
                builder.AddAttribute(27, "class", "tw-self-center tw-overflow-hidden tw-text-ellipsis");
                builder.AddAttribute(28, "style", "max-width: 15rem;");
                // The name is underlined and clickable only when a handler exists, and its click
                // does not propagate to the row.
                if (OnVariantNameClick.HasDelegate)
                {
                    builder.OpenElement(29, "span");
                    builder.AddAttribute(30, "class", "tw-text-sm tw-font-medium tw-underline tw-cursor-pointer hover:tw-text-primary");
                    builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleVariantNameClick(item)));
                    builder.AddEventStopPropagationAttribute(32, "onclick", true);
                    builder.AddContent(33, variantLabel);
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(34, "span");
                    builder.AddAttribute(35, "class", "tw-text-sm tw-font-medium");
                    builder.AddContent(36, variantLabel);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            // Fitness
            if (ShowFitnessColumn)
            {
                builder.OpenElement(37, "div");
                builder.AddAttribute(38, "class", "tw-text-right tw-text-sm tw-font-medium tw-self-center " + GetFitnessColorClass(item));
                if (item.FitnessScore.HasValue)
                {
                    // FitnessScore is a fraction, so 0.873 is shown as "87.3%".
                    builder.AddContent(39, (item.FitnessScore.Value * 100).ToString("F1"));
                    builder.AddContent(40, "%");
                }
                else
                {
                    builder.AddMarkupContent(41, "<span class=\"tw-text-headertext-inactive\">-</span>");
                }
                builder.CloseElement();
            }

            // Cases
            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "tw-text-right tw-text-sm tw-text-bodytext tw-self-center");
            // N0 adds group separators for the current culture, e.g. 12345 shows as "12,345" in
            // English cultures.
            builder.AddContent(44, item.CaseCount.ToString("N0"));
            builder.CloseElement();

            // Percentage
            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", "tw-text-right tw-text-sm tw-text-bodytext tw-self-center");
            // Percentage is shown as stored, without multiplying by 100, so 12.34 shows as
            // "12.3%".
            builder.AddContent(47, item.Percentage.ToString("F1"));
            builder.AddContent(48, "%");
            builder.CloseElement();

            // Average duration
            if (ShowDurationColumn)
            {
                builder.OpenElement(49, "div");
                builder.AddAttribute(50, "class", "tw-text-right tw-text-sm tw-text-bodytext tw-self-center");
                if (item.AverageDuration.HasValue)
                {
                    builder.AddContent(51, FormatDuration(item.AverageDuration.Value));
                }
                else
                {
                    builder.AddMarkupContent(52, "<span class=\"tw-text-headertext-inactive\">-</span>");
                }
                builder.CloseElement();
            }

            // Activities
            builder.OpenElement(53, "div");
            builder.AddAttribute(54, "class", "tw-self-center");
            builder.OpenComponent<ActivityBadgeSequence>(55);
            // Precomputed badges are used when present; otherwise they are built from the plain
            // Activities names, which default to an empty array.
            builder.AddComponentParameter(56, "ProcessedActivities", item.ProcessedActivities ?? ActivityBadgeHelpers.FromActivityNames(item.Activities));
            builder.AddComponentParameter(57, "ActivityColors", ActivityColors);
            builder.AddComponentParameter(58, "ShowActivityNames", ShowActivityNames);
            builder.AddComponentParameter(59, "GetDisplayName", GetActivityDisplayName);
            builder.AddComponentParameter(60, "MaxVisible", MaxVisibleActivities);
            // Passes the parent's activity click callback on to the badge sequence of this row.
            builder.AddComponentParameter(61, "OnActivityClick", EventCallback.Factory.Create<string>(this, OnActivityClick));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
