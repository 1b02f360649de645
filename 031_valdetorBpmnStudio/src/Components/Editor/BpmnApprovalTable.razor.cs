/*
 * Renders a list of approval inbox rows as an AntDesign table, built in C# rather than markup.
 * BuildRenderTree hands the table a per-row fragment, and RenderColumns fills it with six columns,
 * delegating the diagram and action cells to their own methods. The diagram link and the Open
 * button navigate to the editor for the row's diagram. The decide and recall buttons change
 * nothing themselves; they only raise the parent's callbacks with the row and, for decisions, a
 * fixed verdict string. The status string picks both the tag colour and the localized label, and
 * timestamps show as relative text for up to a week, then as absolute local time.
 */
using AntDesign;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using valdetor.BpmnStudio.Resources;
using valdetor.DatabaseRepository.Implementation.Repositories;
using OneOf;
using System;
using System.Collections.Generic;

namespace valdetor.BpmnStudio.Components.Editor
{
    /// <summary>
    /// Holds no state beyond injected services and parameters, so every render is recomputed from
    /// Rows and the two flags.
    /// </summary>
    public class BpmnApprovalTable : ComponentBase
    {
        [Inject]
        private NavigationManager Nav { get; set; } = default!;

        [Inject]
        private IStringLocalizer<BpmnStudioResources> L { get; set; } = default!;

        /// <summary>
        /// The list is read on each render; the default empty list renders a table with no rows
        /// rather than failing on null.
        /// </summary>
        [Parameter, EditorRequired]
        public List<BpmnInboxRow> Rows { get; set; } = new();

        /// <summary>
        /// Controls both whether the three decision buttons appear and how wide the action column
        /// is (320 versus 200).
        /// </summary>
        [Parameter]
        public bool CanDecide { get; set; }

        /// <summary>
        /// Show a Recall button on Pending rows.
        /// </summary>
        [Parameter]
        public bool ShowRecall { get; set; }

        /// <summary>
        /// Fires when an approver clicks Approved / Rejected /
        /// RequestChanges.
        /// </summary>
        [Parameter]
        public EventCallback<(BpmnInboxRow row, string verdict)> OnDecideClick { get; set; }

        /// <summary>Fires when the requester hits Recall.</summary>
        [Parameter]
        public EventCallback<BpmnInboxRow> OnRecallClick { get; set; }

        /// <summary>
        /// Sequence numbers are fixed literals so Blazor's diff can match frames between renders;
        /// keep them constant and unique within each fragment when adding or moving calls.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Table<BpmnInboxRow>>(0);
            builder.AddComponentParameter(1, "DataSource", (IEnumerable<BpmnInboxRow>)Rows);
            // Pagination is off, so every row in Rows is shown on one page however many there are.
            builder.AddComponentParameter(2, "HidePagination", true);
            builder.AddComponentParameter(3, "Size", TableSize.Middle);
            // The table invokes this fragment once per data item; the returned fragment writes the
            // columns, and each column's cell content captures that row through the closure.
            builder.AddAttribute(4, "ChildContent", (RenderFragment<BpmnInboxRow>)(row => columns => RenderColumns(columns, row)));
            builder.CloseComponent();
        }

        private void RenderColumns(RenderTreeBuilder builder, BpmnInboxRow row)
        {
            // Diagram name, clickable, with the optional note underneath.
            builder.OpenComponent<Column<string>>(5);
            builder.AddComponentParameter(6, "Title", L["Page.Approvals.Column.Diagram"].Value);
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(cell => RenderDiagramCell(cell, row)));
            builder.CloseComponent();

            // Status tag.
            builder.OpenComponent<Column<string>>(25);
            builder.AddComponentParameter(26, "Title", L["Page.Approvals.Column.Status"].Value);
            builder.AddComponentParameter(27, "Width", "120");
            builder.AddAttribute(28, "ChildContent", (RenderFragment)(cell =>
            {
                cell.OpenComponent<Tag>(29);
                // The cast selects the string branch of OneOf, so StatusTagColor's names are
                // passed as preset colour names rather than TagColor values.
                cell.AddComponentParameter(30, "Color", (OneOf<TagColor, string>)StatusTagColor(row.Status));
                cell.AddAttribute(31, "ChildContent", (RenderFragment)(tag => tag.AddContent(32, StatusDisplay(row.Status))));
                cell.CloseComponent();
            }));
            builder.CloseComponent();

            // Revision number.
            builder.OpenComponent<Column<int>>(34);
            builder.AddComponentParameter(35, "Title", L["Page.Approvals.Column.Revision"].Value);
            builder.AddComponentParameter(36, "Width", "80");
            builder.AddAttribute(37, "ChildContent", (RenderFragment)(cell =>
            {
                cell.OpenComponent<Text>(38);
                cell.AddComponentParameter(39, "Type", (TextElementType?)TextElementType.Secondary);
                cell.AddComponentParameter(40, "Style", "font-family: var(--font-mono); font-size: 12px;");
                // The revision is prefixed with "v", so RevisionNumber 3 shows as "v3".
                cell.AddAttribute(41, "ChildContent", (RenderFragment)(text => text.AddContent(42, $"v{row.RevisionNumber}")));
                cell.CloseComponent();
            }));
            builder.CloseComponent();

            // Submitted timestamp.
            builder.OpenComponent<Column<DateTime>>(45);
            builder.AddComponentParameter(46, "Title", L["Page.Approvals.Column.Submitted"].Value);
            builder.AddComponentParameter(47, "Width", "160");
            builder.AddAttribute(48, "ChildContent", (RenderFragment)(cell =>
            {
                cell.OpenComponent<Text>(49);
                cell.AddComponentParameter(50, "Type", (TextElementType?)TextElementType.Secondary);
                cell.AddAttribute(51, "ChildContent", (RenderFragment)(text => text.AddContent(52, FormatTimestamp(row.SubmittedAt))));
                cell.CloseComponent();
            }));
            builder.CloseComponent();

            // Due timestamp, or a dash when there is none.
            builder.OpenComponent<Column<DateTime?>>(54);
            builder.AddComponentParameter(55, "Title", L["Page.Approvals.Column.Due"].Value);
            builder.AddComponentParameter(56, "Width", "140");
            builder.AddAttribute(57, "ChildContent", (RenderFragment)(cell =>
            {
                cell.OpenElement(58, "span");
                cell.AddAttribute(59, "style", "color: var(--text-tertiary);");
                // A null DueAt shows an em dash. A set DueAt goes through FormatTimestamp, which
                // shows a future due date as an absolute local time rather than "ago" text.
                cell.AddContent(60, row.DueAt.HasValue ? FormatTimestamp(row.DueAt.Value) : "—");
                cell.CloseElement();
            }));
            builder.CloseComponent();

            // Actions.
            builder.OpenComponent<ActionColumn>(63);
            builder.AddComponentParameter(64, "Title", "");
            // The wider width leaves room for the three extra decision buttons that CanDecide adds
            // to each row.
            builder.AddComponentParameter(65, "Width", CanDecide ? "320" : "200");
            builder.AddAttribute(66, "ChildContent", (RenderFragment)(cell => RenderActionCell(cell, row)));
            builder.CloseComponent();
        }

        private void RenderDiagramCell(RenderTreeBuilder builder, BpmnInboxRow row)
        {
            builder.OpenElement(8, "a");
            // The anchor has no href, so navigation happens only through this handler, which
            // ignores the mouse event and calls OpenDiagram.
            builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, _ => OpenDiagram(row)));
            builder.AddAttribute(10, "style", "cursor:pointer; color:inherit;");

            builder.OpenComponent<Icon>(11);
            builder.AddComponentParameter(12, "Type", IconType.Outline.File);
            builder.AddComponentParameter(13, "Style", "margin-right: 8px; color: var(--text-tertiary);");
            builder.CloseComponent();

            builder.OpenComponent<Text>(15);
            builder.AddComponentParameter(16, "Strong", true);
            builder.AddAttribute(17, "ChildContent", (RenderFragment)(text => text.AddContent(18, row.DiagramName)));
            builder.CloseComponent();

            builder.CloseElement();

            // The note line is written only when Note has visible characters; null, empty or
            // whitespace-only notes add nothing under the name.
            if (!string.IsNullOrWhiteSpace(row.Note))
            {
                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "style", "font-size: 12px; color: var(--text-tertiary); margin-top: 2px; padding-left: 24px;");
                // The note is wrapped in literal double quotes, so a Note of fix labels shows as
                // "fix labels". AddContent writes it as text, not markup.
                builder.AddContent(22, $"\"{row.Note}\"");
                builder.CloseElement();
            }
        }

        private void RenderActionCell(RenderTreeBuilder builder, BpmnInboxRow row)
        {
            // The Open button is rendered on every row, whatever CanDecide and ShowRecall are.
            builder.OpenComponent<Button>(67);
            builder.AddComponentParameter(68, "Type", (ButtonType?)ButtonType.Default);
            builder.AddComponentParameter(69, "Size", ButtonSize.Small);
            builder.AddComponentParameter(70, "Icon", IconType.Outline.Eye);
            builder.AddComponentParameter(71, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenDiagram(row)));
            builder.AddAttribute(72, "ChildContent", (RenderFragment)(text => text.AddContent(73, L["Page.Approvals.Button.Open"].Value)));
            builder.CloseComponent();

            // Each decision button passes the row together with a hard-coded verdict: "Rejected",
            // "RequestChanges" or "Approved". The parent's handler receives exactly these strings.
            if (CanDecide)
            {
                builder.OpenComponent<Button>(74);
                builder.AddComponentParameter(75, "Danger", true);
                builder.AddComponentParameter(76, "Size", ButtonSize.Small);
                builder.AddComponentParameter(77, "Icon", IconType.Outline.Close);
                // The lambda returns the Task from InvokeAsync, so the factory's Func<Task>
                // overload is used. The event is awaited, and with this as receiver the component
                // re-renders after the parent's handler completes.
                builder.AddComponentParameter(78, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDecideClick.InvokeAsync((row, "Rejected"))));
                builder.AddAttribute(79, "ChildContent", (RenderFragment)(text => text.AddContent(80, L["Page.Approvals.Button.Reject"].Value)));
                builder.CloseComponent();

                builder.OpenComponent<Button>(82);
                builder.AddComponentParameter(83, "Size", ButtonSize.Small);
                builder.AddComponentParameter(84, "Icon", IconType.Outline.Edit);
                builder.AddComponentParameter(85, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDecideClick.InvokeAsync((row, "RequestChanges"))));
                builder.AddAttribute(86, "ChildContent", (RenderFragment)(text => text.AddContent(87, L["Page.Approvals.Button.RequestChanges"].Value)));
                builder.CloseComponent();

                builder.OpenComponent<Button>(89);
                builder.AddComponentParameter(90, "Type", (ButtonType?)ButtonType.Primary);
                builder.AddComponentParameter(91, "Size", ButtonSize.Small);
                builder.AddComponentParameter(92, "Icon", IconType.Outline.Check);
                builder.AddComponentParameter(93, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDecideClick.InvokeAsync((row, "Approved"))));
                builder.AddAttribute(94, "ChildContent", (RenderFragment)(text => text.AddContent(95, L["Page.Approvals.Button.Approve"].Value)));
                builder.CloseComponent();
            }

            // Recall needs both the flag and a status exactly equal to "Pending"; the ==
            // comparison is ordinal and case-sensitive, so "pending" shows no button.
            if (ShowRecall && row.Status == "Pending")
            {
                builder.OpenComponent<Button>(96);
                builder.AddComponentParameter(97, "Danger", true);
                builder.AddComponentParameter(98, "Size", ButtonSize.Small);
                builder.AddComponentParameter(99, "Icon", IconType.Outline.Rollback);
                builder.AddComponentParameter(100, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnRecallClick.InvokeAsync(row)));
                builder.AddAttribute(101, "ChildContent", (RenderFragment)(text => text.AddContent(102, L["Page.Approvals.Button.Recall"].Value)));
                builder.CloseComponent();
            }
        }

        private void OpenDiagram(BpmnInboxRow row)
        {
            // The route uses the row's BpmnDiagramId, so every row for the same diagram opens the
            // same editor page.
            Nav.NavigateTo($"/bpmn/editor/{row.BpmnDiagramId}");
        }

        /// <summary>
        /// Withdrawn and any unrecognised status, including null, both map to the "default" preset
        /// colour.
        /// </summary>
        private static string StatusTagColor(string status) => status switch
        {
            "Pending"     => "processing",
            "Approved"    => "success",
            "Rejected"    => "error",
            "Withdrawn"   => "default",
            _             => "default",
        };

        /// <summary>
        /// An unrecognised status is shown as its raw string. A null status also falls through to
        /// the discard arm and returns null, which renders as empty tag content.
        /// </summary>
        private string StatusDisplay(string status) => status switch
        {
            "Pending"     => L["Page.Approvals.Status.Pending"].Value,
            "Approved"    => L["Page.Approvals.Status.Approved"].Value,
            "Rejected"    => L["Page.Approvals.Status.Rejected"].Value,
            "Withdrawn"   => L["Page.Approvals.Status.Withdrawn"].Value,
            _             => status,
        };

        /// <summary>
        /// Short relative display: "2 hr ago" / "3 days ago". Values
        /// older than a week are shown as "yyyy-MM-dd HH:mm" local time.
        /// </summary>
        private static string FormatTimestamp(DateTime utc)
        {
            // ToLocalTime treats a Kind of Unspecified as UTC and leaves a Local value unchanged,
            // so callers should pass UTC or Local-kind values.
            var local = utc.ToLocalTime();
            // A time in the future gives a negative delta. It is shown as an absolute local time,
            // so a due date ahead of now shows that date.
            var delta = DateTime.Now - local;
            if (delta < TimeSpan.Zero) return local.ToString("yyyy-MM-dd HH:mm");
            if (delta.TotalSeconds < 60) return "just now";
            // Each branch truncates with an int cast. A delta of 90 minutes fails this test, then
            // gives TotalHours 1.5, which shows as "1 hr ago".
            if (delta.TotalMinutes < 60) return $"{(int)delta.TotalMinutes} min ago";
            if (delta.TotalHours   < 24) return $"{(int)delta.TotalHours} hr ago";
            // The plural depends on the unrounded days, so 1.9 days shows "1 day ago" and exactly
            // 2.0 shows "2 days ago". From 7 days onward the absolute format below is used.
            if (delta.TotalDays    <  7) return $"{(int)delta.TotalDays} day{(delta.TotalDays >= 2 ? "s" : "")} ago";
            return local.ToString("yyyy-MM-dd HH:mm");
        }
    }
}
