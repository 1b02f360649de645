/*
 * Renders one grid column header as a clickable bar: an icon chosen by the column's kind, the
 * column name with a tooltip listing column details, and a sort-direction icon. When sorting is
 * allowed, a click flips a sort order held by the component, which starts as the SortOrder
 * parameter, and reports the new order with the column through OnSort. BuildRenderTree writes the
 * markup by hand with sequence numbers. Each helper's output is wrapped in its own region so its
 * numbering can restart at zero. Icons are either fixed markup strings or SVG elements built from
 * path data filled with a theme color.
 */
using System.Text;
using System.Threading.Tasks;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Studio.ApplicationThemeManager;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Super.Components.Grid.SuperDataTable;

namespace valdetor.Studio.ShowDataGrid.SuperEvent
{
    public class SuperEventGridHeaderTemplate : ComponentBase
    {
        /// <summary>
        /// Theme color name that ApplicationTheme turns into the hex fill of every SVG icon path.
        /// </summary>
        private const string IconColorName = "secondary";

        /// <summary>
        /// Layout for the inner row: name block on the left, sort icon pushed to the right, with
        /// padding.
        /// </summary>
        private const string HeaderClass = "tw-flex tw-shrink-0 tw-items-center tw-space-x-4 tw-justify-between tw-cursor-pointer tw-flex tw-shrink-0 tw-items-center tw-space-x-4 tw-justify-between tw-cursor-pointer tw-py-2 tw-px-2";

        /// <summary>
        /// Font Awesome clock icon for Performance columns, emitted as raw markup.
        /// </summary>
        private const string TimeIconMarkup = "<i class=\"fas fa-clock tw-mr-2\"></i>";

        /// <summary>
        /// Font Awesome warning icon for ConformanceIssue columns, emitted as raw markup.
        /// </summary>
        private const string ErrorIconMarkup = "<i class=\"fas fa-exclamation-triangle tw-mr-2\"></i>";

        private const string AscendingIconMarkup = "<div class=\"tw-w-4 tw-flex tw-items-center tw-justify-center\"><svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-h-full tw-w-full\" viewBox=\"0 0 20 20\" fill=\"currentColor\"><path d=\"M3 3a1 1 0 000 2h11a1 1 0 100-2H3zM3 7a1 1 0 000 2h5a1 1 0 000-2H3zM3 11a1 1 0 100 2h4a1 1 0 100-2H3zM13 16a1 1 0 102 0v-5.586l1.293 1.293a1 1 0 001.414-1.414l-3-3a1 1 0 00-1.414 0l-3 3a1 1 0 101.414 1.414L13 10.414V16z\"></path></svg></div>";

        private const string DescendingIconMarkup = "<div class=\"tw-w-4 tw-flex tw-items-center tw-justify-center\"><svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-h-full tw-w-full\" viewBox=\"0 0 20 20\" fill=\"currentColor\"><path d=\"M3 3a1 1 0 000 2h11a1 1 0 100-2H3zM3 7a1 1 0 000 2h7a1 1 0 100-2H3zM3 11a1 1 0 100 2h4a1 1 0 100-2H3zM15 8a1 1 0 10-2 0v5.586l-1.293-1.293a1 1 0 00-1.414 1.414l3 3a1 1 0 001.414 0l3-3a1 1 0 00-1.414-1.414L15 13.586V8z\"></path></svg></div>";

        /// <summary>
        /// Same width (tw-w-4) as the arrow icons, so an order that is neither ascending nor
        /// descending still reserves the space.
        /// </summary>
        private const string EmptySortIconMarkup = "<div class=\"tw-w-4 tw-flex tw-items-center tw-justify-center\"></div>";

        /// <summary>
        /// Defines the 15x15 clip rectangle that the group in RenderEnrichmentIcon references as
        /// url(#clip0).
        /// </summary>
        private const string EnrichmentIconDefsMarkup = "<defs><clipPath id=\"clip0\"><rect width=\"15\" height=\"15\" fill=\"white\"></rect></clipPath></defs>";

        /// <summary>
        /// Path data for the Calculated column icon, drawn in a 15x15 viewBox; array order is
        /// drawing order.
        /// </summary>
        private static readonly string[] CalculatedIconPaths =
        {
            "M5.99687 0H0.986426C0.442529 0 0 0.442529 0 0.986426V5.99687C0 6.54079 0.442529 6.98329 0.986426 6.98329H5.99687C6.54079 6.98329 6.98329 6.54076 6.98329 5.99687V0.986426C6.98329 0.442529 6.54079 0 5.99687 0ZM6.51357 5.99687C6.51357 6.28178 6.28178 6.51357 5.99687 6.51357H0.986426C0.701514 6.51357 0.469717 6.28178 0.469717 5.99687V0.986426C0.469717 0.701514 0.701514 0.469717 0.986426 0.469717H5.99687C6.28178 0.469717 6.51357 0.701514 6.51357 0.986426V5.99687Z",
            "M14.0135 0H9.00303C8.4591 0 8.0166 0.442529 8.0166 0.986426V5.99687C8.0166 6.54079 8.4591 6.98329 9.00303 6.98329H14.0135C14.5574 6.98329 14.9999 6.54076 14.9999 5.99687V0.986426C14.9999 0.442529 14.5574 0 14.0135 0ZM14.5302 5.99687C14.5302 6.28178 14.2984 6.51357 14.0135 6.51357H9.00303C8.71812 6.51357 8.48632 6.28178 8.48632 5.99687V0.986426C8.48632 0.701514 8.71812 0.469717 9.00303 0.469717H14.0135C14.2984 0.469717 14.5302 0.701514 14.5302 0.986426V5.99687Z",
            "M5.99687 8.0166H0.986426C0.4425 8.0166 0 8.45913 0 9.00303V14.0135C0 14.5574 0.442529 14.9999 0.986426 14.9999H5.99687C6.54079 14.9999 6.98329 14.5574 6.98329 14.0135V9.00303C6.98329 8.4591 6.54079 8.0166 5.99687 8.0166ZM6.51357 14.0135C6.51357 14.2984 6.28178 14.5302 5.99687 14.5302H0.986426C0.701514 14.5302 0.469717 14.2984 0.469717 14.0135V9.00303C0.469717 8.71812 0.701514 8.48632 0.986426 8.48632H5.99687C6.28178 8.48632 6.51357 8.71812 6.51357 9.00303V14.0135Z",
            "M14.0135 8.0166H9.00303C8.4591 8.0166 8.0166 8.45913 8.0166 9.00303V14.0135C8.0166 14.5574 8.4591 14.9999 9.00303 14.9999H14.0135C14.5574 14.9999 14.9999 14.5574 14.9999 14.0135V9.00303C14.9999 8.4591 14.5574 8.0166 14.0135 8.0166ZM14.5302 14.0135C14.5302 14.2984 14.2984 14.5302 14.0135 14.5302H9.00303C8.71812 14.5302 8.48632 14.2984 8.48632 14.0135V9.00303C8.48632 8.71812 8.71812 8.48632 9.00303 8.48632H14.0135C14.2984 8.48632 14.5302 8.71812 14.5302 9.00303V14.0135Z",
            "M4.99505 3.25655H3.72679V1.98829C3.72679 1.85859 3.62164 1.75342 3.49191 1.75342C3.36219 1.75342 3.25704 1.85856 3.25704 1.98829V3.25655H1.98878C1.85908 3.25655 1.75391 3.3617 1.75391 3.49143C1.75391 3.62115 1.85905 3.7263 1.98878 3.7263H3.25704V4.99456C3.25704 5.12426 3.36219 5.22943 3.49191 5.22943C3.62164 5.22943 3.72679 5.12429 3.72679 4.99456V3.7263H4.99505C5.12475 3.7263 5.22992 3.62115 5.22992 3.49143C5.22992 3.3617 5.12475 3.25655 4.99505 3.25655Z",
            "M13.0117 3.25684H10.0054C9.87568 3.25684 9.77051 3.36198 9.77051 3.49171C9.77051 3.62144 9.87565 3.72658 10.0054 3.72658H13.0117C13.1413 3.72658 13.2465 3.62144 13.2465 3.49171C13.2465 3.36198 13.1414 3.25684 13.0117 3.25684Z",
            "M13.0117 11.2734H10.0054C9.87568 11.2734 9.77051 11.3786 9.77051 11.5083C9.77051 11.638 9.87565 11.7432 10.0054 11.7432H13.0117C13.1413 11.7432 13.2465 11.638 13.2465 11.5083C13.2465 11.3786 13.1414 11.2734 13.0117 11.2734Z",
            "M3.82351 11.5085L4.91005 10.4219C5.00177 10.3302 5.00177 10.1815 4.91005 10.0898C4.81832 9.99806 4.66961 9.99806 4.57791 10.0898L3.49137 11.1763L2.40484 10.0898C2.31311 9.99806 2.1644 9.99806 2.0727 10.0898C1.98097 10.1815 1.98097 10.3302 2.0727 10.4219L3.15924 11.5085L2.0727 12.595C1.98097 12.6867 1.98097 12.8354 2.0727 12.9271C2.11855 12.973 2.17867 12.9959 2.23876 12.9959C2.29885 12.9959 2.35896 12.973 2.40481 12.9271L3.49135 11.8406L4.57788 12.9271C4.62373 12.973 4.68385 12.9959 4.74393 12.9959C4.80402 12.9959 4.86414 12.973 4.90999 12.9271C5.00172 12.8354 5.00172 12.6867 4.90999 12.595L3.82351 11.5085Z",
            "M11.5095 9.77051C11.3798 9.77051 11.2734 9.87691 11.2734 10.0066C11.2734 10.1363 11.3798 10.2427 11.5095 10.2427C11.6392 10.2427 11.7456 10.1363 11.7456 10.0066C11.7457 9.87691 11.6393 9.77051 11.5095 9.77051Z",
            "M11.5095 12.7744C11.3798 12.7744 11.2734 12.8808 11.2734 13.0105C11.2734 13.1402 11.3798 13.2466 11.5095 13.2466C11.6392 13.2466 11.7456 13.1402 11.7456 13.0105C11.7457 12.8808 11.6393 12.7744 11.5095 12.7744Z"
        };

        /// <summary>
        /// Path data for the Derived column icon, drawn inside the clip group.
        /// </summary>
        private static readonly string[] EnrichmentIconPaths =
        {
            "M15 7.5C15 3.35791 11.6421 -1.46779e-07 7.5 -3.27835e-07C3.35791 -5.08892e-07 -1.46779e-07 3.35791 -3.27835e-07 7.5C-5.08892e-07 11.6421 3.35791 15 7.5 15C11.6401 14.9954 14.9954 11.6401 15 7.5ZM0.5 7.5C0.5 3.63403 3.63403 0.5 7.5 0.5C11.366 0.5 14.5 3.63403 14.5 7.5C14.5 11.366 11.366 14.5 7.5 14.5C3.63586 14.4956 0.504394 11.3641 0.5 7.5Z",
            "M9.75327 9.38525L9.75327 8.82276C9.75327 8.66744 9.62734 8.54151 9.47202 8.54151L8.90952 8.54151C8.7542 8.54151 8.62827 8.66744 8.62827 8.82276L7.08923 8.82276L6.5454 7.69776L10.3158 7.69776L10.3158 8.01581C10.3156 8.11963 10.3728 8.21508 10.4642 8.2641C10.5557 8.31313 10.6668 8.30777 10.7532 8.2501L11.6531 7.65052C11.7314 7.59833 11.7783 7.51058 11.7783 7.41651C11.7783 7.32244 11.7314 7.23469 11.6531 7.1825L10.7532 6.58293C10.6668 6.52525 10.5557 6.51989 10.4642 6.56892C10.3728 6.61794 10.3156 6.71339 10.3158 6.81721L10.3158 7.13526L5.57284 7.13526L6.51025 6.01026L7.58114 6.01026C7.70844 6.23081 7.96799 6.33821 8.21395 6.27229C8.45977 6.20651 8.63088 5.98362 8.63088 5.72902C8.63088 5.47441 8.45977 5.25152 8.21395 5.18574C7.96799 5.11983 7.70844 5.22722 7.58114 5.44777L6.37828 5.44777C6.29478 5.44763 6.21554 5.48457 6.16198 5.5487L4.84006 7.13526L4.05014 7.13526C3.92284 6.91471 3.66328 6.80732 3.41733 6.87324C3.17151 6.93902 3.0004 7.1619 3.0004 7.41651C3.0004 7.67112 3.17151 7.894 3.41733 7.95978C3.66328 8.0257 3.92284 7.91831 4.05014 7.69776L5.9207 7.69776L6.65952 9.22664C6.70649 9.32359 6.80482 9.38525 6.91262 9.38525L8.62827 9.38525C8.62827 9.54057 8.7542 9.6665 8.90952 9.6665L9.47202 9.6665C9.62734 9.6665 9.75327 9.54057 9.75327 9.38525Z"
        };

        /// <summary>
        /// Must be set before rendering, because RenderColumnTypeIcon reads it unchecked; it is
        /// also sent back in every sort result.
        /// </summary>
        [Parameter]
        public SuperColumn Column { get; set; }

        /// <summary>
        /// Gates both the click handling in SortColumn and the display of the sort icon.
        /// </summary>
        [Parameter]
        public bool AllowSorting { get; set; }

        /// <summary>
        /// Read only in OnInitialized, which runs once per instance, so later changes from the
        /// parent do not reach _sortOrder.
        /// </summary>
        [Parameter]
        public GridSortOrder SortOrder { get; set; }

        /// <summary>
        /// Only decides whether the sort icon is shown; the toggle in SortColumn ignores it.
        /// </summary>
        [Parameter]
        public bool IsSorted { get; set; }

        /// <summary>
        /// The component's own sort state: SortColumn changes it and RenderSortIcon reads it.
        /// </summary>
        private GridSortOrder _sortOrder { get; set; }

        /// <summary>
        /// Gets the new order and the column after each toggle; an unassigned EventCallback does
        /// nothing when invoked.
        /// </summary>
        [Parameter]
        public EventCallback<SuperGridSortResult> OnSort { get; set; }

        /// <summary>
        /// When not null or empty, replaces Column.DisplayName as the header text.
        /// </summary>
        [Parameter]
        public string ColumnName { get; set; }

        #region Initialization
        protected override void OnInitialized()
        {
            _sortOrder = SortOrder;
        }
        #endregion
        #region Common Routines

        /// <summary>
        /// Example: ColumnName null or "" with Column.DisplayName "Duration" gives "Duration";
        /// ColumnName "Time" gives "Time". The fallback needs Column to be set.
        /// </summary>
        private string GetColumnName()
        {
            if (string.IsNullOrEmpty(ColumnName))
                return Column.DisplayName;
            return ColumnName;
        }
        #endregion

        #region Event Handler Routines

        /// <summary>
        /// Any order other than Ascending becomes Ascending, so a first click from an unset order
        /// sorts ascending. Later clicks alternate: Ascending, Descending, Ascending. Because the
        /// callback is created with this component as receiver, the header re-renders after the
        /// handler completes.
        /// </summary>
        private async Task SortColumn()
        {
            if (AllowSorting)
            {
                if (_sortOrder == GridSortOrder.Ascending)
                    _sortOrder = GridSortOrder.Descending;
                else
                    _sortOrder = GridSortOrder.Ascending;

                var result = new SuperGridSortResult
                {
                    SortOrder = _sortOrder,
                    Column = Column
                };

                // Awaited, so the parent's handler finishes before this header re-renders with the
                // new icon.
                await OnSort.InvokeAsync(result);
            }
        }

        /// <summary>
        /// Tooltip text with one line per property. It is an empty string when Column is null.
        /// </summary>
        private string GetColumnDetails()
        {
            var builder = new StringBuilder();
            if (Column != null)
            {
                builder.AppendLine($"Display Name: {Column.DisplayName}");
                builder.AppendLine($"Name: {Column.ColumnName}");
                builder.AppendLine($"Type: {Column.DataType}");
                builder.AppendLine($"Calculated: {Column.IsCalculated}");
            }

            return builder.ToString();
        }
        #endregion

        #region Rendering

        /// <summary>
        /// Outer sticky div (click target) &gt; row div &gt; [name block: type icon + name] and
        /// [sort icon block].
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-sticky tw-top-0");
            // The whole header is the click target, so clicks on the icon or name also sort.
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SortColumn));
            // Stops the click from reaching handlers on enclosing elements of the grid.
            builder.AddEventStopPropagationAttribute(3, "onclick", true);
            builder.AddAttribute(4, "style", "min-width:200px;max-width:50vw;");

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", HeaderClass);

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "tw-flex tw-cursor-pointer tw-flex-1 tw-overflow-hidden");

            // Region so the helper's sequence numbers 0 to 3 don't collide with this method's
            // numbers.
            builder.OpenRegion(9);
            RenderColumnTypeIcon(builder);
            builder.CloseRegion();

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "tw-overflow-ellipsis tw-overflow-hidden tw-whitespace-nowrap tw-font-semibold");
            // Computed on every render from the current Column properties.
            builder.AddAttribute(12, "title", GetColumnDetails());
            builder.AddContent(13, GetColumnName());
            builder.CloseElement();

            // Closes the name block opened with sequence 7.
            builder.CloseElement();

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "tw-flex tw-items-center tw-space-x-2");
            // Without both flags the right-hand div stays empty.
            if (AllowSorting && IsSorted)
            {
                builder.OpenRegion(16);
                RenderSortIcon(builder);
                builder.CloseRegion();
            }
            builder.CloseElement();

            // Closes the row div, then the outer sticky div.
            builder.CloseElement();
            builder.CloseElement();
        }

        private void RenderColumnTypeIcon(RenderTreeBuilder builder)
        {
            // Column must be set here because it is dereferenced without a check. Data
            // columns, and any kind not listed, render no icon.
            switch (Column.ColumnType)
            {
                // Calculated and Derived icons are built as SVG elements, the other icons as fixed
                // markup. Each case uses a distinct sequence number.
                case SuperColumnType.Calculated:
                    builder.OpenRegion(0);
                    RenderCalculatedIcon(builder);
                    builder.CloseRegion();
                    break;
                case SuperColumnType.Performance:
                    builder.AddMarkupContent(1, TimeIconMarkup);
                    break;
                case SuperColumnType.ConformanceIssue:
                    builder.AddMarkupContent(2, ErrorIconMarkup);
                    break;
                case SuperColumnType.Derived:
                    builder.OpenRegion(3);
                    RenderEnrichmentIcon(builder);
                    builder.CloseRegion();
                    break;
                // Data columns show no icon, so the name starts at the left edge.
                case SuperColumnType.Data:
                    break;
            }
        }

        /// <summary>
        /// Leaves both the div and the svg open; callers add children, then close the svg and then
        /// the div.
        /// </summary>
        private static void OpenIconSvg(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-w-7");
            builder.OpenElement(2, "svg");
            builder.AddAttribute(3, "width", "20");
            builder.AddAttribute(4, "height", "20");
            builder.AddAttribute(5, "viewBox", "0 0 15 15");
            builder.AddAttribute(6, "fill", "none");
            builder.AddAttribute(7, "xmlns", "http://www.w3.org/2000/svg");
        }

        /// <summary>
        /// Each path reuses sequence numbers 0 to 2 inside the loop. Callers wrap the call in a
        /// region so the repeated entries stay in their own scope. The theme color is looked up
        /// once per path.
        /// </summary>
        private static void AddIconPaths(RenderTreeBuilder builder, string[] paths)
        {
            foreach (var path in paths)
            {
                builder.OpenElement(0, "path");
                builder.AddAttribute(1, "d", path);
                builder.AddAttribute(2, "fill", ApplicationTheme.GetHexColorFromName(IconColorName));
                builder.CloseElement();
            }
        }

        /// <summary>
        /// The outer region isolates OpenIconSvg's numbering from the caller's. The inner region
        /// does the same for the path loop.
        /// </summary>
        private static void RenderCalculatedIcon(RenderTreeBuilder builder)
        {
            builder.OpenRegion(0);
            OpenIconSvg(builder);

            builder.OpenRegion(1);
            AddIconPaths(builder, CalculatedIconPaths);
            builder.CloseRegion();

            // Closes the svg, then the wrapping div, both opened by OpenIconSvg.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Paths go inside a group clipped to the 15x15 rectangle. The defs holding that rectangle
        /// are added after the group, inside the same svg.
        /// </summary>
        private static void RenderEnrichmentIcon(RenderTreeBuilder builder)
        {
            builder.OpenRegion(0);
            OpenIconSvg(builder);

            builder.OpenElement(1, "g");
            builder.AddAttribute(2, "clip-path", "url(#clip0)");
            builder.OpenRegion(3);
            AddIconPaths(builder, EnrichmentIconPaths);
            builder.CloseRegion();
            builder.CloseElement();

            // Sequence 4 follows the group's numbers 1 to 3 within this region.
            builder.AddMarkupContent(4, EnrichmentIconDefsMarkup);

            // Closes the svg, then the div, from OpenIconSvg.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Uses _sortOrder, not the SortOrder parameter, so the icon follows the clicks. Any other
        /// value renders the empty placeholder.
        /// </summary>
        private void RenderSortIcon(RenderTreeBuilder builder)
        {
            switch (_sortOrder)
            {
                case GridSortOrder.Ascending:
                    builder.AddMarkupContent(0, AscendingIconMarkup);
                    break;
                case GridSortOrder.Descending:
                    builder.AddMarkupContent(1, DescendingIconMarkup);
                    break;
                default:
                    builder.AddMarkupContent(2, EmptySortIconMarkup);
                    break;
            }
        }
        #endregion
    }
}
