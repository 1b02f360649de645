/*
 * Defines a dashboard panel type labelled "Grid" that accepts only DataTable data, is rendered by
 * GridDashboardComponent, and has a default size of 6 by 3.
 */
using System;
using valdetor.Engine.Blocks;

namespace valdetor.Studio.Dashboard.Panels.Grid
{
    public class DashboardPanelGrid : DashboardPanelBase
    {
        public override string GetPanelTypeDisplayName()
        {
            return "Grid";
        }

        public override bool IsDataTypeValid(Type dataType)
        {
            // This is an exact type comparison, so a class derived from DataTable is rejected here
            // and also by IsDataValid.
            if (dataType == typeof(System.Data.DataTable))
                return true;
            return false;
        }

        public override bool IsDataValid(object data)
        {
            if (data == null)
                return false;
            if (!IsDataTypeValid(data.GetType()))
                return false;
            if (!(data is System.Data.DataTable))
                return false;
            return true;
        }

        public override Type GetDisplayComponentType()
        {
            return typeof(GridDashboardComponent);
        }

        public override int DefaultSizeX { get; set; } = 6;

        public override int DefaultSizeY { get; set; } = 3;
    }
}
