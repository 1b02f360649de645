/*
 * Holds one row of hex cells, along with its row index and vertical offset.
 */
namespace valdetor.BlockViews.CommonViews.HexComponent
{
    public record HexGridGroupRowData<TItem>
    {
        public int Index { get; set; }
        public int Transform { get; set; }
        public List<HexComponentData<TItem>> HexData { get; set; } = new();
    }
}
