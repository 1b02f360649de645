/*
 * Defines the bar chart panel type. It names ColumnChartDashboardComponent as its display
 * component and accepts only a DataTable with exactly two columns: a numeric category, string or
 * DateTime column first, and a numeric value column second.
 */
using valdetor.Engine.Blocks;
using System;
using System.Data;

namespace valdetor.Studio.Dashboard.Panels.ColumnChart
{
    public class DashboardPanelBarChart : DashboardPanelBase
    {
        public override Type GetDisplayComponentType()
        {
            return typeof(ColumnChartDashboardComponent);
        }

        public override string GetPanelTypeDisplayName()
        {
            return "Bar Chart";
        }

        public override bool IsDataTypeValid(Type dataType)
        {
            return dataType == typeof(DataTable);
        }

        public override bool IsDataValid(object data)
        {
            // null values are not valid
            if (data == null)
                return false;
            if (!IsDataTypeValid(data.GetType()))
                return false;

            if (!(data is DataTable))
                return false;

            DataTable dataTable = (DataTable)data;

            // Exactly two columns are required, so a one-column table fails here and so does a
            // three-column table.
            if (dataTable.Columns.Count != 2)
                return false;

            // The value column must be one of the six listed numeric types; a decimal column, for
            // example, is not listed and fails.
            if (dataTable.Columns[1].DataType != typeof(Int16) && dataTable.Columns[1].DataType != typeof(Int32) && dataTable.Columns[1].DataType != typeof(Int64) && dataTable.Columns[1].DataType != typeof(float) && dataTable.Columns[1].DataType != typeof(double) && dataTable.Columns[1].DataType != typeof(byte))
                return false;

            // The category column allows the same numeric types as the value column, plus string
            // and DateTime.
            if (dataTable.Columns[0].DataType != typeof(Int16) && dataTable.Columns[0].DataType != typeof(Int32) && dataTable.Columns[0].DataType != typeof(Int64) && dataTable.Columns[0].DataType != typeof(float) && dataTable.Columns[0].DataType != typeof(double) && dataTable.Columns[0].DataType != typeof(byte) && dataTable.Columns[0].DataType != typeof(string) && dataTable.Columns[0].DataType != typeof(DateTime))
                return false;

            return true;
        }

        public override int DefaultSizeX { get; set; } = 6;

        public override int DefaultSizeY { get; set; } = 3;
    }
}
