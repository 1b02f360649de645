/*
 * Shows a dialog sized 75% by 80% that lists conformance issues in a read-only data grid under a
 * localized heading. The dialog is always rendered as open. Closing it only raises OnClose with
 * true, so the parent decides whether to stop rendering this component. The grid allows sorting
 * and filtering but no row, column or cell selection, and shows five columns defined by property
 * expressions.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using valdetor.Engine.Model.Super;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Grid;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace valdetor.Studio.Shared.Components.Variants
{
    public class VariantConformanceIssuesDialog : ComponentBase
    {
        [Parameter]
        public EventCallback<bool> OnClose { get; set; }

        [Parameter]
        public List<SuperConformanceIssue> ConformanceIssues { get; set; } = null;

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SuperDialog>(0);
            builder.AddComponentParameter(1, "Width", "75%");
            builder.AddComponentParameter(2, "Height", "80%");
            builder.AddComponentParameter(3, "IsDialogShown", true);
            // EventCallback.Factory.Create binds the handler to this component as receiver, so
            // this component is re-rendered after the close handler runs.
            builder.AddComponentParameter(4, "OnCloseDialog", EventCallback.Factory.Create(this, () => OnClose.InvokeAsync(true)));
            builder.AddAttribute(5, "Header", (RenderFragment)(header =>
            {
                header.OpenElement(6, "div");
                header.AddAttribute(7, "class", "tw-font-Poppins tw-font-semibold tw-text-xl");
                header.AddContent(8, (string)L["Variant.ConformanceIssues"]);
                header.CloseElement();
            }));
            builder.AddAttribute(9, "Body", (RenderFragment)(body =>
            {
                body.OpenElement(10, "div");
                body.AddAttribute(11, "class", "tw-flex tw-flex-col tw-w-full tw-h-full");

                body.OpenComponent<SuperDataGrid<SuperConformanceIssue>>(12);
                // ConformanceIssues starts as null and is handed to the grid unchanged, so the
                // grid receives null until a parent sets the parameter.
                body.AddComponentParameter(13, "Items", (ICollection<SuperConformanceIssue>)ConformanceIssues);
                body.AddComponentParameter(14, "GridSelectionMode", ESuperDataGridSelectionMode.None);
                body.AddComponentParameter(15, "GridDataType", ESuperDataGridType.Object);
                body.AddComponentParameter(16, "AllowSorting", true);
                body.AddComponentParameter(17, "AllowFiltering", true);
                body.AddComponentParameter(18, "AllowColumnSelection", false);
                body.AddComponentParameter(19, "AllowCellSelection", false);
                body.AddAttribute(20, "ChildContent", (RenderFragment)(columns =>
                {
                    // Each AddColumn call takes two consecutive sequence numbers: the first column
                    // uses 21 for the column component and 22 for its Expression, and the next
                    // call starts at 24.
                    AddColumn(columns, 21, x => x.RuleGroupName);
                    AddColumn(columns, 24, x => x.RuleName);
                    AddColumn(columns, 27, x => x.Severity);
                    AddColumn(columns, 30, x => x.Source);
                    AddColumn(columns, 33, x => x.Notes);
                }));
                body.CloseComponent();

                body.CloseElement();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Adds one grid column whose Expression parameter is the expression tree itself, not a
        /// compiled delegate.
        /// </summary>
        private static void AddColumn(RenderTreeBuilder builder, int sequence, Expression<Func<SuperConformanceIssue, object>> expression)
        {
            builder.OpenComponent<SuperDataGridColumn<SuperConformanceIssue>>(sequence);
            builder.AddComponentParameter(sequence + 1, "Expression", expression);
            builder.CloseComponent();
        }
    }
}
