/*
 * Holds one grid cell's raw value, its display text, a selection flag and a Guid id.
 */
using System;

namespace valdetor.Super.Components.Grid
{
    public class GridCellItem
    {
        public object Value { get; set; }

        public string DisplayValue { get; set; }

        public bool Selected { get; set; }

        public Guid Id { get; set; }
    }
}
