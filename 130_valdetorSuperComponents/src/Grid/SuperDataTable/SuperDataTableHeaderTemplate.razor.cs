/*
 * Renders one DataTable column header: an optional icon, a display name whose tooltip shows the
 * column name and type, and a sort-direction icon. Clicking the header flips the local SortOrder
 * and raises OnSort with the column and new order. The parent decides which column counts as
 * sorted and passes that back through IsSorted. SortOrder is seeded once in OnInitialized from
 * SortOption, so later changes to SortOption do not reach it. The shown name prefers the
 * formatter's DisplayName, then the column Caption, then ColumnName.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Super.Components.Extensions;

namespace valdetor.Super.Components.Grid.SuperDataTable
{
    public class SuperDataTableHeaderTemplate : ComponentBase
    {
        [Parameter]
        public DataColumn Column { get; set; }

        [Parameter]
        public bool EnableSort { get; set; }

        [Parameter]
        public bool EnableFilter { get; set; }
        [Parameter]
        public GridSortResult SortOption { get; set; }
        [Parameter]
        public bool IsSorted { get; set; }
        [Parameter]
        public EventCallback<GridSortResult> OnSort { get; set; }
        [Parameter]
        public EventCallback<GridFilterResult> OnFilter { get; set; }

        [Parameter]
        public SuperDataTableColumnFormatter ColumnFormatter { get; set; }

        [Parameter]
        public bool ShowHeaderIcon { get; set; }

        [Parameter]
        public RenderFragment<DataColumn> HeaderIconContent { get; set; }


        /// <summary>
        /// Local sort state: seeded from SortOption, flipped by SortColumn, and read when choosing
        /// the sort icon.
        /// </summary>
        public GridSortOrder SortOrder { get; set; }

        /// <summary>
        /// Runs once per component instance. A null SortOption starts at Ascending, so the first
        /// click requests Descending.
        /// </summary>
        protected override void OnInitialized()
        {

            if (SortOption == null)
            {
                SortOrder = GridSortOrder.Ascending;
                return;
            }

            SortOrder = SortOption.SortOrder;
        }

        /// <summary>
        /// Ascending becomes Descending; every other value, Descending included, becomes Ascending.
        /// Without EnableSort the click does nothing and OnSort is not raised.
        /// </summary>
        private async Task SortColumn()
        {
            if (!EnableSort)
            {
                return;
            }

            switch (SortOrder)
            {
                case GridSortOrder.Ascending:
                    SortOrder = GridSortOrder.Descending;
                    break;
                default:
                    SortOrder = GridSortOrder.Ascending;
                    break;
            }

            // Raised on every click while sorting is enabled, even when this column is not
            // currently the sorted one.
            await OnSort.InvokeAsync(new GridSortResult()
            {
                SortOrder = SortOrder,
                Column = Column
            });
        }

        /// <summary>
        /// Builds the tooltip as two lines, one per AppendLine, or an empty string when Column is
        /// null.
        /// </summary>
        private string GetColumnDetails()
        {
            var details = new System.Text.StringBuilder();

            if (Column != null)
            {
                details.AppendLine($"Name: {Column.ColumnName}");
                details.AppendLine($"Type: {Column.DataType}");
            }

            return details.ToString();
        }

        /// <summary>
        /// Fallback chain: a formatter with no DisplayName falls through to Caption, then to
        /// ColumnName. With no usable formatter and no Column, the result is empty.
        /// </summary>
        private string GetDisplayName()
        {
            if (ColumnFormatter != null && !string.IsNullOrEmpty(ColumnFormatter.DisplayName))
            {
                return ColumnFormatter.DisplayName;
            }

            if (Column != null)
            {
                if (!string.IsNullOrEmpty(Column.Caption))
                {
                    return Column.Caption;
                }

                return Column.ColumnName;
            }

            return string.Empty;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-sticky tw-top-0");
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SortColumn));
            // Keeps the sort click from reaching handlers on the row or table around the header.
            builder.AddEventStopPropagationAttribute(3, "onclick", true);
            builder.AddAttribute(4, "style", "min-width:200px;");

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "tw-flex tw-shrink-0 tw-items-center tw-space-x-4 tw-justify-between tw-cursor-pointer tw-p-2");

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "tw-flex tw-cursor-pointer tw-flex-1 tw-overflow-hidden tw-items-center tw-space-x-2");
            // HeaderIconContent must be set whenever ShowHeaderIcon is true, because it is invoked
            // with the column directly.
            if (ShowHeaderIcon)
            {
                builder.AddContent(9, HeaderIconContent(Column));
            }
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "tw-overflow-ellipsis tw-overflow-hidden tw-whitespace-nowrap tw-font-semibold");
            builder.AddAttribute(12, "title", GetColumnDetails());
            builder.AddContent(13, GetDisplayName());
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(14, "\r\n        ");

            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "tw-flex tw-items-center tw-space-x-2");
            // Shows the icon only for the sorted column. Any SortOrder value other than the two
            // directions renders an empty placeholder of the same width.
            if (EnableSort && IsSorted)
            {
                switch (SortOrder)
                {
                    case GridSortOrder.Ascending:
                        builder.AddMarkupContent(17, "<div class=\"tw-w-4 tw-flex tw-items-center tw-justify-center\"><svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-h-full tw-w-full\" viewBox=\"0 0 20 20\" fill=\"currentColor\"><path d=\"M3 3a1 1 0 000 2h11a1 1 0 100-2H3zM3 7a1 1 0 000 2h5a1 1 0 000-2H3zM3 11a1 1 0 100 2h4a1 1 0 100-2H3zM13 16a1 1 0 102 0v-5.586l1.293 1.293a1 1 0 001.414-1.414l-3-3a1 1 0 00-1.414 0l-3 3a1 1 0 101.414 1.414L13 10.414V16z\"></path></svg></div>");
                        break;
                    case GridSortOrder.Descending:
                        builder.AddMarkupContent(18, "<div class=\"tw-w-4 tw-flex tw-items-center tw-justify-center\"><svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-h-full tw-w-full\" viewBox=\"0 0 20 20\" fill=\"currentColor\"><path d=\"M3 3a1 1 0 000 2h11a1 1 0 100-2H3zM3 7a1 1 0 000 2h7a1 1 0 100-2H3zM3 11a1 1 0 100 2h4a1 1 0 100-2H3zM15 8a1 1 0 10-2 0v5.586l-1.293-1.293a1 1 0 00-1.414 1.414l3 3a1 1 0 001.414 0l3-3a1 1 0 00-1.414-1.414L15 13.586V8z\"></path></svg></div>");
                        break;
                    default:
                        builder.AddMarkupContent(19, "<div class=\"tw-w-4 tw-flex tw-items-center tw-justify-center\"></div>");
                        break;
                }
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
