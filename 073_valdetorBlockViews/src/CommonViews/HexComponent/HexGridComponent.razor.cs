/*
 * Groups Items into rows of four hex cells when the component initializes. Each cell wraps one
 * item together with the shared color and trigger selectors. Each row gets its index and a
 * vertical offset. CellWidth drives the rem width strings for cells and spacers. RowGroups is
 * rebuilt only in OnInitialized, so parameter changes after that do not regroup the items.
 */
using Microsoft.AspNetCore.Components;
using System.Linq.Expressions;

namespace valdetor.BlockViews.CommonViews.HexComponent
{
    [CascadingTypeParameter(nameof(TItem))]
    public partial class HexGridComponent<TItem> : ComponentBase
    {
        [Parameter]
        public string Title { get; set; } = string.Empty;

        [Parameter]
        public IEnumerable<TItem>? Items { get; set; }

        [Parameter]
        public Expression<Func<TItem, string>>? ColorProperty { get; set; }

        [Parameter]
        public Expression<Func<TItem, int>>? CountProperty { get; set; }

        [Parameter]
        public Predicate<TItem>? TriggerProperty { get; set; }

        public double CellWidth { get; set; } = 5;

        public int ColumnCount { get; set; } = 4;

        public List<HexGridGroupRowData<TItem>> RowGroups { get; private set; } = new List<HexGridGroupRowData<TItem>>();

        protected override void OnInitialized()
        {
            RowGroups = new List<HexGridGroupRowData<TItem>>();
            if (Items != null)
            {
                // Chunk(4) splits the cells into rows of at most four, so 10 items give rows of 4,
                // 4 and 2.
                var dataList = Items
                    .Select((x, index) => new HexComponentData<TItem>
                    {
                        Data = x,
                        ColorProperty = ColorProperty,
                        TriggerProperty = TriggerProperty
                    }).Chunk(4).ToList();

                foreach (var dataItem in dataList)
                {
                    RowGroups.Add(new HexGridGroupRowData<TItem>()
                    {
                        HexData = dataItem.ToList(),
                        Index = dataList.IndexOf(dataItem),
                        Transform = dataList.IndexOf(dataItem) * 50 * -1
                    });
                }
            }
        }

        private string GetCellWidth()
        {
            return $"{CellWidth}rem";
        }

        /// <summary>
        /// With the default CellWidth of 5, this gives 2.5 and RowStartSpacerWidth gives 1.25.
        /// </summary>
        public double CellSpacerWidth
        {
            get
            {
                return CellWidth / 2;
            }
        }

        public double RowStartSpacerWidth
        {
            get
            {
                return CellWidth / 4;
            }
        }

        private string GetCellSpacerWidth()
        {
            // The invariant culture keeps the decimal point, so the result is "2.5rem" and not
            // "2,5rem" under cultures that use a comma.
            return FormattableString.Invariant($"{CellSpacerWidth}rem");
        }

        private string GetRowStartSpacerWidth()
        {
            return FormattableString.Invariant($"{RowStartSpacerWidth}rem");
        }
    }
}
