/*
 * Renders the project-setup wizard step as a hand-built Blazor render tree. It shows one of three
 * views: a spinner while loading, a failure panel when an error message is set, or the editable
 * project details, four column-mapping selects and an optional sample-data preview. Every input
 * writes straight back into the shared AIProjectWizardState through bind callbacks, so the parent
 * owns all edited values and this component keeps no state of its own. Each section is wrapped in
 * its own region, which lets each helper number its frames from zero. GetConfidenceClass picks the
 * badge colour for the confidence percentage shown beside each select.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using valdetor.Studio.Shared.Components.AIProjectWizard.Models;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Shared.Services.ColumnAnalysis;

namespace valdetor.Studio.Shared.Components.AIProjectWizard.Steps
{
    /// <summary>
    /// Step 1: Project Setup - Review and edit project details and column mappings.
    /// </summary>
    public class ProjectSetupStep : ComponentBase
    {
        /// <summary>
        /// Shared Tailwind class strings. InputClass styles both the name input and the description
        /// textarea, and the textarea appends tw-resize-none.
        /// </summary>
        private const string InputClass = "tw-border tw-border-containerwrapper tw-rounded tw-px-3 tw-py-2 tw-text-secondary tw-bg-background focus:tw-outline-none focus:tw-border-primary";
        private const string SelectClass = "tw-flex-1 tw-border tw-border-containerwrapper tw-rounded tw-px-3 tw-py-2 tw-text-secondary tw-bg-background focus:tw-outline-none focus:tw-border-primary tw-text-sm";
        private const string PanelClass = "tw-bg-containerwrapper/30 tw-rounded-lg tw-p-4";

        /// <summary>
        /// Labels are looked up by resource key; ColumnsAndRows also takes format arguments for the
        /// column count and row count.
        /// </summary>
        [Inject]
        private IStringLocalizer<SharedResources> L { get; set; } = null!;

        /// <summary>
        /// Must be supplied by the parent. It is only dereferenced in the non-loading, non-error
        /// branch, but that branch throws if it is null.
        /// </summary>
        [Parameter]
        public AIProjectWizardState State { get; set; } = null!;

        [Parameter]
        public bool IsLoading { get; set; }

        [Parameter]
        public string? LoadingStatus { get; set; }

        [Parameter]
        public string? ErrorMessage { get; set; }

        /// <summary>
        /// IsLoading takes precedence over ErrorMessage, and an empty error string counts as no
        /// error. Each branch gets its own fixed sequence number so the diff never confuses one
        /// view's frames with another's.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-space-y-4 tw-h-full tw-overflow-y-auto");
            if (IsLoading)
            {
                RenderLoading(builder, 2);
            }
            else if (!string.IsNullOrEmpty(ErrorMessage))
            {
                RenderError(builder, 3);
            }
            else
            {
                RenderProjectDetails(builder, 4);
                RenderColumnMapping(builder, 5);
                // The preview panel is omitted entirely when there are no sample rows, rather than
                // showing an empty table.
                if (State.SampleRows.Any())
                {
                    RenderDataPreview(builder, 6);
                }
            }
            builder.CloseElement();
        }

        /// <summary>
        /// The region resets sequence numbering, so the 0–8 used here cannot clash with the numbers
        /// used in BuildRenderTree or the other helpers.
        /// </summary>
        private void RenderLoading(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-items-center tw-justify-center tw-py-12 tw-flex-1");
            builder.AddMarkupContent(2, "<div class=\"tw-animate-spin tw-rounded-full tw-h-12 tw-w-12 tw-border-4 tw-border-primary tw-border-t-transparent\"></div>");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "tw-mt-4 tw-text-bodytext tw-font-semibold");
            builder.AddContent(5, L["AIWizard.Setup.AnalyzingData"].Value);
            builder.CloseElement();
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "tw-text-sm tw-text-bodytext/70 tw-mt-2");
            builder.AddContent(8, LoadingStatus);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Shows a fixed localized heading above the raw ErrorMessage text, which is centred and
        /// limited in width.
        /// </summary>
        private void RenderError(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-items-center tw-justify-center tw-py-8 tw-flex-1");
            builder.AddMarkupContent(2, "<svg class=\"tw-w-16 tw-h-16 tw-text-danger\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M12 8v4m0 4h.01M21 12a9 9 0 11-18 0 9 9 0 0118 0z\"></path></svg>");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "tw-mt-4 tw-text-danger tw-font-semibold");
            builder.AddContent(5, L["AIWizard.Setup.AnalysisFailed"].Value);
            builder.CloseElement();
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "tw-mt-2 tw-text-bodytext tw-text-center tw-max-w-md");
            builder.AddContent(8, ErrorMessage);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        private void RenderProjectDetails(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", PanelClass);

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-flex tw-items-center tw-justify-between tw-mb-3");
            builder.OpenElement(4, "h3");
            builder.AddAttribute(5, "class", "tw-font-semibold tw-text-secondary");
            builder.AddContent(6, L["AIWizard.Setup.ProjectDetails"].Value);
            builder.CloseElement();
            // The AI badge appears only while State reports the name as AI-generated; this
            // component never changes that flag.
            if (State.IsProjectNameAiGenerated)
            {
                builder.OpenElement(7, "span");
                builder.AddAttribute(8, "class", "tw-text-xs tw-bg-primary/10 tw-text-primary tw-px-2 tw-py-1 tw-rounded-full tw-flex tw-items-center tw-space-x-1");
                builder.AddMarkupContent(9, "<svg class=\"tw-w-3 tw-h-3\" fill=\"currentColor\" viewBox=\"0 0 24 24\"><path d=\"M12 0c-6.627 0-12 5.373-12 12s5.373 12 12 12 12-5.373 12-12-5.373-12-12-12zm1 18h-2v-6h-3l4-7v7h3l-2 6z\"></path></svg>");
                builder.OpenElement(10, "span");
                builder.AddContent(11, L["AIWizard.Setup.AIGenerated"].Value);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "tw-space-y-3");

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "tw-flex tw-flex-col tw-space-y-1");
            builder.OpenElement(16, "label");
            builder.AddAttribute(17, "class", "tw-font-semibold tw-text-sm tw-text-secondary");
            builder.AddContent(18, L["AIWizard.Setup.ProjectName"].Value);
            // The asterisk only marks the field visually; nothing in this component enforces a
            // non-empty name.
            builder.AddContent(19, " *");
            builder.CloseElement();
            builder.OpenElement(20, "input");
            builder.AddAttribute(21, "type", "text");
            builder.AddAttribute(22, "class", InputClass);
            builder.AddAttribute(23, "placeholder", L["AIWizard.Setup.EnterProjectName"].Value);
            builder.AddAttribute(24, "value", BindConverter.FormatValue(State.ProjectName));
            // oninput writes State.ProjectName on every keystroke, not on blur.
            // SetUpdatesAttributeName below tells the renderer that this event updates "value", so
            // the diff treats the browser's current text as already applied instead of overwriting
            // it.
            builder.AddAttribute(25, "oninput", EventCallback.Factory.CreateBinder(this, value => State.ProjectName = value, State.ProjectName));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "tw-flex tw-flex-col tw-space-y-1");
            builder.OpenElement(28, "label");
            builder.AddAttribute(29, "class", "tw-font-semibold tw-text-sm tw-text-secondary");
            builder.AddContent(30, L["Label.Description"].Value);
            builder.CloseElement();
            builder.OpenElement(31, "textarea");
            builder.AddAttribute(32, "class", InputClass + " tw-resize-none");
            builder.AddAttribute(33, "rows", "2");
            builder.AddAttribute(34, "placeholder", L["AIWizard.Setup.EnterProjectDescription"].Value);
            builder.AddAttribute(35, "value", BindConverter.FormatValue(State.ProjectDescription));
            // Same per-keystroke binding pattern as the name field, targeting
            // State.ProjectDescription.
            builder.AddAttribute(36, "oninput", EventCallback.Factory.CreateBinder(this, value => State.ProjectDescription = value, State.ProjectDescription));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        private void RenderColumnMapping(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", PanelClass);

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-flex tw-items-center tw-justify-between tw-mb-3");
            builder.OpenElement(4, "h3");
            builder.AddAttribute(5, "class", "tw-font-semibold tw-text-secondary");
            builder.AddContent(6, L["AIWizard.Setup.ColumnMapping"].Value);
            builder.CloseElement();
            builder.OpenElement(7, "span");
            builder.AddAttribute(8, "class", "tw-text-xs tw-text-bodytext");
            // Row count is formatted with N0 in the current culture, so 12345 shows as "12,345"
            // under an English culture before being inserted into the localized sentence.
            builder.AddContent(9, L["AIWizard.Setup.ColumnsAndRows", State.DetectedColumns.Count, State.TotalRowCount.ToString("N0")].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "tw-grid tw-grid-cols-1 tw-gap-3");
            // Case id and resource offer every detected column, activity offers only
            // StringColumns, and timestamp only DateTimeColumns. Only resource is optional and
            // gets a "none" entry. Sequences 12–15 give each select its own region.
            RenderColumnSelect(builder, 12, "AIWizard.Setup.CaseId", true, State.CaseIdColumn,
                value => State.CaseIdColumn = value, State.DetectedColumns, false, State.CaseIdConfidence);
            RenderColumnSelect(builder, 13, "AIWizard.Setup.Activity", true, State.ActivityColumn,
                value => State.ActivityColumn = value, State.StringColumns, false, State.ActivityConfidence);
            RenderColumnSelect(builder, 14, "AIWizard.Setup.Timestamp", true, State.TimestampColumn,
                value => State.TimestampColumn = value, State.DateTimeColumns, false, State.TimestampConfidence);
            RenderColumnSelect(builder, 15, "AIWizard.Setup.Resource", false, State.ResourceColumn,
                value => State.ResourceColumn = value, State.DetectedColumns, true, State.ResourceConfidence);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Renders one labelled select bound to a single State property. value is the current
        /// selection, setValue is the lambda that writes it back, columns are the choices,
        /// includeNone adds a blank first option, and confidence drives the optional percentage
        /// badge.
        /// </summary>
        private void RenderColumnSelect(RenderTreeBuilder builder, int sequence, string labelKey, bool required,
            string? value, Action<string?> setValue, IEnumerable<DetectedColumn> columns, bool includeNone, int confidence)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-items-center tw-space-x-3");

            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "class", "tw-w-28 tw-font-semibold tw-text-sm tw-text-secondary");
            builder.AddContent(4, L[labelKey].Value);
            if (required)
            {
                builder.AddContent(5, " *");
            }
            builder.CloseElement();

            builder.OpenElement(6, "select");
            builder.AddAttribute(7, "class", SelectClass);
            builder.AddAttribute(8, "value", BindConverter.FormatValue(value));
            // onchange fires only when the user commits a selection, and the binder passes the
            // option's value string to setValue.
            builder.AddAttribute(9, "onchange", EventCallback.Factory.CreateBinder(this, setValue, value));
            builder.SetUpdatesAttributeName("value");
            // The extra option carries no column name, letting an optional mapping be cleared.
            if (includeNone)
            {
                builder.OpenElement(10, "option");
                builder.AddAttribute(11, "value");
                builder.AddContent(12, L["AIWizard.Setup.NoneOptional"].Value);
                builder.CloseElement();
            }
            // Options are sorted by Name with the default string comparer. Each option shows its
            // name and detected type, e.g. "Date (DateTime)", but only the name is the bound
            // value. All iterations reuse sequences 13–18, which Blazor allows inside a loop.
            foreach (var column in columns.OrderBy(c => c.Name))
            {
                builder.OpenElement(13, "option");
                builder.AddAttribute(14, "value", column.Name);
                builder.AddContent(15, column.Name);
                builder.AddContent(16, " (");
                builder.AddContent(17, column.DetectedType);
                builder.AddContent(18, ")");
                builder.CloseElement();
            }
            builder.CloseElement();

            // A confidence of zero or less hides the badge, so GetConfidenceClass is only called
            // with positive values.
            if (confidence > 0)
            {
                builder.OpenElement(19, "span");
                builder.AddAttribute(20, "class", GetConfidenceClass(confidence) + " tw-text-xs tw-px-2 tw-py-1 tw-rounded");
                builder.AddContent(21, confidence);
                builder.AddContent(22, "%");
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseRegion();
        }

        private void RenderDataPreview(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", PanelClass);
            builder.OpenElement(2, "h3");
            builder.AddAttribute(3, "class", "tw-font-semibold tw-text-secondary tw-mb-3");
            builder.AddContent(4, L["AIWizard.Setup.DataPreview"].Value);
            builder.CloseElement();

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "tw-border tw-border-containerwrapper tw-rounded tw-overflow-auto tw-max-h-36");
            builder.OpenElement(7, "table");
            builder.AddAttribute(8, "class", "tw-w-full tw-text-xs");

            builder.OpenElement(9, "thead");
            builder.AddAttribute(10, "class", "tw-bg-containerwrapper tw-sticky tw-top-0");
            builder.OpenElement(11, "tr");
            // Header cells follow DetectedColumns in order, while body cells below are emitted
            // positionally from each row. Columns line up only if every row lists its values in
            // that same order.
            foreach (var column in State.DetectedColumns)
            {
                builder.OpenElement(12, "th");
                builder.AddAttribute(13, "class", "tw-px-2 tw-py-1.5 tw-text-left tw-text-secondary tw-font-semibold tw-whitespace-nowrap");
                builder.AddContent(14, column.Name);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(15, "tbody");
            // At most three sample rows are shown, however many State holds.
            foreach (var row in State.SampleRows.Take(3))
            {
                builder.OpenElement(16, "tr");
                builder.AddAttribute(17, "class", "tw-border-t tw-border-containerwrapper");
                foreach (var cell in row)
                {
                    builder.OpenElement(18, "td");
                    builder.AddAttribute(19, "class", "tw-px-2 tw-py-1.5 tw-text-bodytext tw-whitespace-nowrap tw-max-w-[150px] tw-truncate");
                    // Cells are truncated at 150px, so the title attribute exposes the full value
                    // on hover.
                    builder.AddAttribute(20, "title", cell);
                    builder.AddContent(21, cell);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Thresholds are checked top-down: 95 or 90 gives green, 89 or 70 gives yellow, and 69
        /// down to 1 gives orange.
        /// </summary>
        private string GetConfidenceClass(int confidence)
        {
            return confidence switch
            {
                >= 90 => "tw-bg-green-100 tw-text-green-700",
                >= 70 => "tw-bg-yellow-100 tw-text-yellow-700",
                _ => "tw-bg-orange-100 tw-text-orange-700"
            };
        }
    }
}
