using System;
using System.Collections.Generic;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;

namespace valdetor.Engine.Blocks
{
    /// <summary>
    /// Holds panels laid out on a grid twelve cells wide; each panel takes the dashboard's id when
    /// added.
    /// </summary>
    public class ValdetorDashboard
    {
        public ValdetorDashboard(string name)
        {
            this.Name = name;
            // Every new dashboard gets a fresh id, and each added panel is stamped with it.
            this.DashboardId = Guid.NewGuid();
            this._dashboardPanelList = new List<DashboardPanelBase>();
        }

        public string Name { get; set; }

        public string Description { get; set; }

        public DateTime DateCreated { get; set; }

        public Guid? CreatedByUserId { get; set; }

        public string CreatedByUserDisplayName { get; set; }

        public DateTime? DateModified { get; set; }

        public Guid? ModifiedByUserId { get; set; }

        public string ModifiedByUserDisplayName { get; set; }

        public decimal DashboardOrder { get; set; }

        public string ThumbnailUrl { get; set; }

        public bool IsNotebookDashboard { get; set; }

        public bool IsOperationCenter { get; set; }

        public int? DashboardType { get; set; }

        public byte[] DashboardPackage { get; set; }

        public CopilotInitialStatusEnum InitialCopilotStatus { get; set; } = CopilotInitialStatusEnum.CopilotExpanded;

        public Guid DashboardId { get; set; }

        /// <summary>
        /// Returns all dashboard panels
        /// </summary>
        public DashboardPanelBase[] DashboardPanels
        {
            get
            {
                // Returns a copy, so callers cannot add or remove panels without going through the
                // methods below.
                return this._dashboardPanelList.ToArray();
            }
        }

        /// <summary>
        /// Adds a dashboard panel to the end of the dashboard
        /// </summary>
        /// <param name="panel">A dashboard panel to be added</param>
        /// <param name="findEmptySpace">Find an empty spot in the dashboard, and move the panel there</param>
        public void AddDashboardPanel(DashboardPanelBase panel, Boolean findEmptySpace = false)
        {
            // Placement is worked out against the panels already present, before this one is
            // added, so the panel never collides with itself.
            if (findEmptySpace)
            {
                (int column, int row) = ValdetorDashboard.FindEmptySpace(this.DashboardPanels, panel.SizeX, panel.SizeY);
                panel.Column = column;
                panel.Row = row;
            }
            // Overwrites any dashboard id the panel carried before.
            panel.DashboardId = this.DashboardId;
            _dashboardPanelList.Add(panel);
        }

        public void RemoveDashboardPanel(Guid panelId)
        {
            var panel = _dashboardPanelList.Find(p => p.Id == panelId);
            // An unknown id throws instead of being ignored silently.
            ArgumentNullException.ThrowIfNull(panel, nameof(panel));
            _dashboardPanelList.Remove(panel);
        }

        public void SetPanel(int index, DashboardPanelBase panel)
        {
            // Replaces the slot as is: the panel's DashboardId is not set here and no bounds or
            // overlap check is made.
            _dashboardPanelList[index] = panel;
        }

        private readonly List<DashboardPanelBase> _dashboardPanelList;

        /// <summary>
        ///  Constructs a "map" that tells which spaces are taken
        /// </summary>
        private static List<bool[]> ConstructMap(DashboardPanelBase[] entries)
        {
            const int DASHBOARD_GRID_WIDTH = 12;           // Grid is 12 cell units wide
            var map = new List<bool[]>();

            foreach (var t in entries)
            {
                // Expand the rows in the data structure
                if (t.Row + t.SizeY > map.Count)
                {
                    var newYCount = (t.Row + t.SizeY - map.Count);
                    for (var n = 0; n < newYCount; n++)
                    {
                        var row = new bool[DASHBOARD_GRID_WIDTH];
                        map.Add(row);
                    }
                }

                // Fill out the map
                for (var y = t.Row; y < t.Row + t.SizeY; y++)
                {
                    for (var x = t.Column; x < t.Column + t.SizeX; x++)
                    {
                        // A panel whose Column + SizeX goes past 12 throws
                        // IndexOutOfRangeException here.
                        map[y][x] = true;
                    }
                }
            }

            return map;
        }

        /// <summary>
        /// Finds empty space in Dashboard, where panels can be added
        /// </summary>
        private static (int column, int row) FindEmptySpace(DashboardPanelBase[] entries, int sizeX, int sizeY)
        {
            // With no panels the map would be empty, so the origin is returned straight away.
            if (entries.Length == 0)
                return (0, 0);                  // If no entries yet, place in the upper left corner

            var map = ConstructMap(entries);

            // Search for places where new objects can fit
            for (int row = 0; row < map.Count; row++)
            {
                var width = 0;
                for (int col = 0; col < ValdetorDashboard.DASHBOARD_GRID_WIDTH; col++)
                {
                    if (map[row][col])
                    {
                        width = 0;              // Cell is taken, reset the width
                        continue;
                    }

                    // Counts consecutive free cells in this row. A run of 3 ending at col 5 with
                    // sizeX 3 gives start column 3.
                    width++;                    // Cell is free, count how wide of a wearea we have

                    if (width >= sizeX)
                    {
                        // We might have found an empty spot

                        if (row == map.Count - 1)
                            return (col - sizeX + 1, row);      // We are at the last row, found the place

                        // Check if cells down are free for the size we need
                        var isFree = true;
                        // Every column of the run is checked downward, but only as far as
                        // the map reaches. Rows past the map are treated as free.
                        for (int ySub = row; ySub < row + sizeY && ySub < map.Count && isFree; ySub++)
                        {
                            for (int xSub = col - sizeX + 1; xSub <= col; xSub++)
                            {
                                if (map[ySub][xSub])
                                {
                                    // Cell is taken
                                    width = col - xSub; // Restart the run after the taken column
                                    isFree = false; // Mark as taken
                                    break;
                                }
                            }
                        }

                        if (isFree)
                            return (col - sizeX + 1, row);      // We found an empty space with dimensions we need
                    }
                }
            }

            // Did not find space in the existing rows, place the new Panel in the first column of a new row
            return (0, map.Count);
        }

        /// <summary>
        /// Dashboard grid width
        /// </summary>
        const int DASHBOARD_GRID_WIDTH = 12;
    }
}
