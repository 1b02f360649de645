/*
 * Renders a DataTable as a read-only HTML table. It adds a sticky header row, a leading 1-based
 * row-number column, alternating row shading and an optional row-count footer. A null table and a
 * table with zero rows each get their own short message instead of a table, and rendering stops
 * there. Every cell value is turned into text, with database nulls shown as the word NULL.
 */
using System;
using System.Data;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace valdetor.DataDesigner.Blazor.Components.Shared
{
    public class MddDataGrid : ComponentBase
    {
        [Parameter]
        public DataTable? Data { get; set; }

        [Parameter]
        public bool ShowRowCount { get; set; } = true;

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // A table with columns but no rows still takes this path, so its column names are
            // never shown.
            if (Data == null || Data.Rows.Count == 0)
            {
                __builder.OpenElement(0, "div");
                __builder.AddAttribute(1, "class", "tw-p-4 tw-text-neutral-500 tw-text-sm");
                if (Data == null)
                    __builder.AddMarkupContent(2, "<span>No data to display.</span>");
                else
                    __builder.AddMarkupContent(3, "<span>Query returned 0 rows.</span>");
                __builder.CloseElement();
                return;
            }

            __builder.OpenElement(4, "div");
            __builder.AddAttribute(5, "class", "tw-h-full tw-text-xs tw-font-mono");

            // Table with sticky header
            __builder.OpenElement(6, "table");
            __builder.AddAttribute(7, "class", "tw-w-full tw-border-collapse");

            // Header
            __builder.OpenElement(8, "thead");
            __builder.AddAttribute(9, "class", "tw-sticky tw-top-0 tw-z-10");

            __builder.OpenElement(10, "tr");
            __builder.AddAttribute(11, "class", "tw-bg-neutral-800");

            // The first header cell labels the row-number column that each body row fills in.
            __builder.AddMarkupContent(12, "<th class=\"tw-px-2 tw-py-1.5 tw-text-left tw-text-neutral-400 tw-font-semibold tw-border-b tw-border-neutral-600 tw-whitespace-nowrap\">#</th>");

            foreach (DataColumn col in Data.Columns)
            {
                __builder.OpenElement(13, "th");
                __builder.AddAttribute(14, "class", "tw-px-2 tw-py-1.5 tw-text-left tw-text-neutral-400 tw-font-semibold tw-border-b tw-border-neutral-600 tw-whitespace-nowrap");
                __builder.AddContent(15, col.ColumnName);
                __builder.CloseElement();
            }

            __builder.CloseElement(); // tr
            __builder.CloseElement(); // thead

            // Body
            __builder.AddMarkupContent(16, "\r\n            ");
            __builder.OpenElement(17, "tbody");

            // The counter starts at 0 and is raised before use, so numbering is 1-based. Row 1 is
            // odd and gets tw-bg-neutral-900, while row 2 is even and gets the lighter /50 shade.
            int rowNum = 0;
            foreach (DataRow row in Data.Rows)
            {
                rowNum++;
                var bgClass = rowNum % 2 == 0 ? "tw-bg-neutral-900/50" : "tw-bg-neutral-900";

                __builder.OpenElement(18, "tr");
                __builder.AddAttribute(19, "class", $"{bgClass} hover:tw-bg-neutral-700/50");

                // Row number
                __builder.OpenElement(20, "td");
                __builder.AddAttribute(21, "class", "tw-px-2 tw-py-1 tw-text-neutral-500 tw-border-b tw-border-neutral-800 tw-whitespace-nowrap");
                __builder.AddContent(22, rowNum);
                __builder.CloseElement();

                foreach (DataColumn col in Data.Columns)
                {
                    __builder.OpenElement(23, "td");
                    // Cells do not wrap and are cut off at 400 pixels wide, so long values appear
                    // truncated in the grid.
                    __builder.AddAttribute(24, "class", "tw-px-2 tw-py-1 tw-text-neutral-200 tw-border-b tw-border-neutral-800 tw-whitespace-nowrap tw-max-w-[400px] tw-truncate");
                    // Both DBNull and a null value print as "NULL", so a real string "NULL" looks
                    // the same as a missing value. Every other value uses its ToString output.
                    __builder.AddContent(25, row[col] is DBNull ? "NULL" : row[col]?.ToString() ?? "NULL");
                    __builder.CloseElement();
                }

                __builder.CloseElement(); // tr
            }

            __builder.CloseElement(); // tbody
            __builder.CloseElement(); // table

            // Row count footer
            if (ShowRowCount)
            {
                __builder.OpenElement(26, "div");
                __builder.AddAttribute(27, "class", "tw-px-2 tw-py-1.5 tw-text-neutral-500 tw-bg-neutral-800 tw-border-t tw-border-neutral-700");
                __builder.AddContent(28, Data.Rows.Count);
                __builder.AddMarkupContent(29, " row(s)\r\n            ");
                __builder.CloseElement();
            }

            __builder.CloseElement(); // div.tw-h-full
        }
    }
}
