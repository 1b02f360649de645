/*
 * Finds where a new panel of a given width and height can go on a 12-column dashboard grid.
 * ConstructMap turns the existing panels into one bool array per row, with each occupied cell set
 * to true. FindEmptySpace then scans that grid row by row, left to right, for the first free run
 * that is wide enough and also free downward for the panel's height. If nothing fits, the panel is
 * placed just below the lowest occupied row.
 */
using System;
using System.Collections.Generic;
using valdetor.Engine.Blocks;

namespace valdetor.Studio.Dashboard
{
    public static class DashboardHelper
    {
        /// <summary>
        /// Rows are added only when a panel reaches below the current last row, so the list length
        /// equals the largest Row + SizeY. Each panel must lie within columns 0 to 11.
        /// </summary>
        private static List<bool[]> ConstructMap(DashboardPanelBase[] entries)
        {
            var map = new List<bool[]>();

            foreach (var entry in entries)
            {
                if (entry.Row + entry.SizeY > map.Count)
                {
                    var count = entry.Row + entry.SizeY - map.Count;

                    for (int i = 0; i < count; i++)
                    {
                        map.Add(new bool[12]);
                    }
                }

                for (int r = entry.Row; r < entry.Row + entry.SizeY; r++)
                {
                    for (int c = entry.Column; c < entry.Column + entry.SizeX; c++)
                    {
                        map[r][c] = true;
                    }
                }
            }

            return map;
        }

        public static (int Column, int Row) FindEmptySpace(DashboardPanelBase[] entries, int sizeX, int sizeY)
        {
            // With no panels the map would be empty, so the top-left corner is returned directly.
            if (entries.Length == 0)
            {
                return (0, 0);
            }

            var map = ConstructMap(entries);

            for (int r = 0; r < map.Count; r++)
            {
                int width = 0;

                for (int c = 0; c < 12; c++)
                {
                    if (map[r][c])
                    {
                        width = 0;
                    }
                    else
                    {
                        // width counts the consecutive free cells ending at column c, so once it
                        // reaches sizeX the candidate starts at column c - sizeX + 1.
                        width++;

                        if (width >= sizeX)
                        {
                            if (r == map.Count - 1)
                            {
                                // on the bottom no need to worry about height
                                return (c - sizeX + 1, r);
                            }
                            else
                            {
                                // not on the bottom let's confirm height
                                bool foundSpace = true;

                                // Every column of the run is checked downward, but only as far
                                // as the map reaches; rows past the map are free.
                                for (int h = r; h < r + sizeY && h < map.Count && foundSpace; h++)
                                {
                                    for (int x = c - sizeX + 1; x <= c; x++)
                                    {
                                        if (map[h][x])
                                        {
                                            // The run starts again after the taken column.
                                            width = c - x;
                                            foundSpace = false;
                                            break;
                                        }
                                    }
                                }

                                // Example: one panel at Row 0, Column 0, sized 6 by 3, gives three
                                // rows with columns 0 to 5 taken. A 6 by 3 request reaches width 6
                                // at c = 11 in row 0, and columns 6 to 11 are free in rows 0 to 2,
                                // so (6, 0) is returned.
                                if (foundSpace)
                                {
                                    return (c - sizeX + 1, r);
                                }
                            }
                        }
                    }
                }
            }

            // Reached when no row has room, which includes any sizeX above 12; row map.Count is
            // the first row below every panel.
            return (0, map.Count);
        }
    }
}
