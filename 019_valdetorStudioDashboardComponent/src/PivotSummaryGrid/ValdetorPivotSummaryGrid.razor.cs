/*
 * Shows a pivot summary as a three-column table whose headers sort the data, with the nested rows
 * drawn by ValdetorPivotLayeredRow starting at layer 1. When the parent passes a new PivotLayers
 * array reference, OnParametersSet sets Reset and clears Ready, so the next render shows a
 * spinner. OnAfterRenderAsync then clears the flag, applies the initial sort and re-renders the
 * table. Header clicks and the initial sort share HandleOnGridColumnSort, which reorders every
 * level of the layers recursively and reports the column, direction and sorted array through
 * Sorted. Link clicks from the rows are passed on through OnLinkClicked.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Engine.FilterAndCalculator.Calculators.Pivot;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.Studio.DashboardComponents.PivotSummaryGrid
{
    /// <summary>
    /// Renders layered pivot data as a sortable table and hands the nested rows to
    /// ValdetorPivotLayeredRow. Nothing is rendered while PivotLayers is null or empty.
    /// </summary>
    public class ValdetorPivotSummaryGrid : ComponentBase
    {
        /// <summary>
        /// Class list shared by all three header cells built in BuildHeaderCell.
        /// </summary>
        private const string HeaderCellClass = "tw-pl-4 tw-py-2 tw-sticky tw-top-0 tw-bg-background tw-cursor-pointer tw-text-left";

        private const string HeaderTitleClass = "tw-font-Poppins tw-font-medium tw-text-sm tw-text-secondary tw-cursor-pointer";

        /// <summary>
        /// Shown in place of the table while Ready is false; its absolute classes position it
        /// inside the relative outer div.
        /// </summary>
        private const string LoadingSpinnerMarkup =
            "<svg class=\"tw-absolute tw-animate-spin tw-h-5 tw-w-5 tw-text-primary tw-top-1/2 tw-left-1/2\" xmlns=\"http://www.w3.org/2000/svg\" fill=\"none\" viewBox=\"0 0 24 24\">\r\n" +
            "    <circle class=\"tw-opacity-25\" cx=\"12\" cy=\"12\" r=\"10\" stroke=\"currentColor\" stroke-width=\"4\"></circle>\r\n" +
            "    <path class=\"tw-opacity-75\" fill=\"currentColor\" d=\"M4 12a8 8 0 018-8V0C5.373 0 0 5.373 0 12h4zm2 5.291A7.962 7.962 0 014 12H0c0 3.042 1.135 5.824 3 7.938l3-2.647z\"></path>\r\n" +
            "</svg>\r\n";

        [Parameter]
        public PivotLayer[] PivotLayers
        {
            get; set;
        }

        /// <summary>
        /// Last PivotLayers reference seen, compared by reference in OnParametersSet to spot a new
        /// array from the parent.
        /// </summary>
        private PivotLayer[] oldPivotLayers
        {
            get; set;
        }

        [Parameter]
        public List<int> LinkEnabledLayers
        {
            get; set;
        }

        [Parameter]
        public EventCallback<Dictionary<int, PivotLayer>> OnLinkClicked
        {
            get; set;
        }

        [Parameter]
        public List<PivotLayeredRowStyle> PivotLayeredRowStyles
        {
            get; set;
        }

        /// <summary>
        /// Column key for the initial sort: "Category", "Value" or "GroupPercentage"; null falls
        /// back to "Category". Each sort overwrites it.
        /// </summary>
        [Parameter]
        public string SortedColumn
        {
            get; set;
        }

        [Parameter]
        public string DefaultColumnWidth
        {
            get; set;
        } = "200px";

        /// <summary>
        /// Starting direction for the initial sort; each sort writes the current direction back
        /// here.
        /// </summary>
        [Parameter]
        public bool IsAsc
        {
            get; set;
        }

        /// <summary>
        /// Raised after every sort, initial or manual, with the column, direction and sorted
        /// top-level array.
        /// </summary>
        [Parameter]
        public EventCallback<(string sortedColumn, bool isAsc, PivotLayer[] pivotLayers)> Sorted
        {
            get; set;
        }

        /// <summary>
        /// Current sort column and direction (true means ascending); both the header arrow and the
        /// toggling read it.
        /// </summary>
        private KeyValuePair<string, bool> ColumnSortOrder
        {
            get; set;
        }

        /// <summary>
        /// Set when a new PivotLayers array arrives, so the next OnAfterRenderAsync redoes the
        /// initial sort.
        /// </summary>
        private bool Reset
        {
            get; set;
        }

        /// <summary>
        /// While false, the spinner is rendered instead of the table.
        /// </summary>
        private bool Ready
        {
            get; set;
        }

        protected override void OnInitialized()
        {
            // An empty key makes the first sort treat its column as new instead of toggling it.
            ColumnSortOrder = new KeyValuePair<string, bool>(string.Empty, IsAsc);
        }

        protected override void OnParametersSet()
        {
            // This is a reference comparison, so a parent that re-sends the same array, including
            // the one reported by Sorted, does not trigger a reset.
            if (oldPivotLayers != PivotLayers)
            {
                oldPivotLayers = PivotLayers;
                Reset = true;
                Ready = false;
            }
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // The spinner is cleared on the first render and after every later reset.
            if (firstRender || Reset)
            {
                Ready = true;
                Reset = false;

                if (PivotLayers != null && PivotLayers.Length > 0)
                {
                    // The initial sort passes isManual false, so its direction comes from IsAsc.
                    // It is skipped when PivotLayers is null or empty. Clearing the sorted column
                    // first keeps a reset from flipping the direction.
                    ColumnSortOrder = new KeyValuePair<string, bool>(string.Empty, IsAsc);
                    await HandleOnGridColumnSort(SortedColumn ?? "Category", false);
                }

                // Ready changed after the render, so another render is requested to swap the
                // spinner for the table. Reset is already false, so that render does not repeat
                // this block.
                StateHasChanged();
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // With no data, neither the spinner nor the table is rendered, and OnAfterRenderAsync
            // skips the sort.
            if (PivotLayers == null || PivotLayers.Length == 0)
            {
                return;
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-relative tw-w-full tw-h-full tw-border tw-rounded-lg tw-border-primary tw-overflow-auto");

            if (!Ready)
            {
                builder.AddMarkupContent(2, LoadingSpinnerMarkup);
            }
            else
            {
                builder.OpenElement(3, "table");
                builder.AddAttribute(4, "class", "tw-table-fixed tw-w-full");

                builder.OpenElement(5, "thead");
                builder.OpenElement(6, "tr");
                builder.AddAttribute(7, "class", "tw-border-b ");
                // The column key passed here must match a case in Sort, or clicking the header
                // reorders nothing.
                BuildHeaderCell(builder, 8, "Category", "Category");
                BuildHeaderCell(builder, 9, "Value", "Value");
                BuildHeaderCell(builder, 10, "GroupPercentage", "Group Percentage");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(11, "tbody");
                // Layer 1 is the top level. The link callback is wrapped so that clicks in the
                // rows come back through HandleLinkClickedEvent.
                builder.OpenComponent<ValdetorPivotLayeredRow>(12);
                builder.AddAttribute(13, "PivotLayers", PivotLayers);
                builder.AddAttribute(14, "Layer", 1);
                builder.AddAttribute(15, "LinkEnabledLayers", LinkEnabledLayers);
                builder.AddAttribute(16, "OnLinkClicked", EventCallback.Factory.Create<Dictionary<int, PivotLayer>>(this, HandleLinkClickedEvent));
                builder.AddAttribute(17, "PivotLayeredRowStyles", PivotLayeredRowStyles);
                builder.CloseComponent();
                builder.CloseElement();

                builder.CloseElement();
            }

            builder.CloseElement();
        }

        private void BuildHeaderCell(RenderTreeBuilder builder, int sequence, string columnName, string title)
        {
            // The region gives each cell its own sequence numbering, so the numbers 0 to 6 below
            // can repeat across the three calls.
            builder.OpenRegion(sequence);

            builder.OpenElement(0, "th");
            builder.AddAttribute(1, "class", HeaderCellClass);
            builder.AddAttribute(2, "style", "width: " + DefaultColumnWidth + ";");
            // Header clicks are manual sorts, so a newly chosen column starts ascending and a
            // repeated click reverses the direction.
            builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleOnGridColumnSort(columnName, true)));
            builder.AddMarkupContent(4, "<span class=\"" + HeaderTitleClass + "\">" + title + "</span>\r\n");

            // Only the sorted column gets the arrow; it points up when ascending and is rotated
            // 180 degrees when descending.
            if (ColumnSortOrder.Key.Equals(columnName))
            {
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", "fas fa-arrow-up tw-ml-2 tw-transition-transform " + (ColumnSortOrder.Value ? "" : "fa-rotate-180"));
                builder.CloseElement();
            }

            builder.CloseElement();

            builder.CloseRegion();
        }

        private async Task HandleLinkClickedEvent(Dictionary<int, PivotLayer> args)
        {
            await OnLinkClicked.InvokeAsync(args);
        }

        private async Task HandleOnGridColumnSort(string columnName, bool isManual = true)
        {
            if (!ColumnSortOrder.Key.Equals(columnName))
            {
                // The expression isManual ? isManual : IsAsc gives true for a click and IsAsc for
                // the initial sort. For example, with IsAsc false and SortedColumn "Value", the
                // initial call sets ("Value", false). Clicking "Value" then flips it to true, and
                // clicking "Category" sets ("Category", true).
                ColumnSortOrder = new KeyValuePair<string, bool>(columnName, isManual ? isManual : IsAsc);
            }
            else
            {
                ColumnSortOrder = new KeyValuePair<string, bool>(columnName, !ColumnSortOrder.Value);
            }

            // Writing the result back into the parameters keeps them consistent with what Sorted
            // reports to the parent.
            SortedColumn = ColumnSortOrder.Key;
            IsAsc = ColumnSortOrder.Value;
            PivotLayers = Sort(PivotLayers, SortedColumn, IsAsc);
            // Storing the sorted array as the last one seen means OnParametersSet will not treat
            // it as new if the parent passes it back after Sorted.
            oldPivotLayers = PivotLayers;
            await Sorted.InvokeAsync((SortedColumn, IsAsc, PivotLayers));
        }

        private PivotLayer[] Sort(PivotLayer[] pivotLayers, string sortColumn, bool isAsc)
        {
            // This is also the base case for the recursion when a layer has null or empty
            // SubLayers.
            if (pivotLayers == null || pivotLayers.Length == 0)
            {
                return pivotLayers;
            }

            // An unknown column leaves this level's order unchanged, but the code still recurses
            // into the sublayers.
            switch (sortColumn)
            {
                case "Category":
                    // OrderBy and OrderByDescending produce new arrays and keep items with equal
                    // keys in their current order.
                    if (isAsc) pivotLayers = pivotLayers.OrderBy(x => x.Category).ToArray();
                    else pivotLayers = pivotLayers.OrderByDescending(x => x.Category).ToArray();
                    break;

                case "Value":
                    if (isAsc) pivotLayers = pivotLayers.OrderBy(x => x.Value).ToArray();
                    else pivotLayers = pivotLayers.OrderByDescending(x => x.Value).ToArray();
                    break;

                case "GroupPercentage":
                    if (isAsc) pivotLayers = pivotLayers.OrderBy(x => x.GroupPercentage).ToArray();
                    else pivotLayers = pivotLayers.OrderByDescending(x => x.GroupPercentage).ToArray();
                    break;
            }

            // Every level is sorted by the same column and direction. SubLayers is reassigned on
            // each layer object, so those objects change even though the top-level array is new.
            foreach (var pl in pivotLayers)
            {
                pl.SubLayers = Sort(pl.SubLayers, sortColumn, isAsc);
            }

            return pivotLayers;
        }
    }
}
