/*
 * Holds one item's placement (X, Y), size (W, H) with minimum and maximum bounds, the item's own
 * Id and the Id of its grid.
 */
namespace valdetor.Blazor.Gridstack.Grid
{
    public class GridItemOptions
    {
        public bool AutoPosition { get; set; } = false;
        public int W { get; set; } = 1;
        public int H { get; set; } = 1;
        public int X { get; set; } = 0;
        public int Y { get; set; } = 0;
        public int MinW { get; set; } = 1;
        public int MinH { get; set; } = 1;
        public int MaxW { get; set; } = 12;
        public int MaxH { get; set; } = 12;
        public Guid Id { get; set; }

        /// <summary>
        /// Stays empty until GridStackGridItem copies in its cascading grid's GridId during
        /// initialization.
        /// </summary>
        public Guid GridId { get; set; }
    }
}
