/*
 * Describes the pie chart panel type: its display name, its default 4 by 3 size, the component
 * that renders it, and which data it accepts. IsDataValid accepts only a DataTable with exactly
 * two columns, a category and a numeric value. PieChartDashboardComponent then reads those columns
 * by position.
 */
using System;
using System.Data;
using valdetor.Engine.Blocks;

namespace valdetor.Studio.Dashboard.Panels.PieChart
{
    public class DashboardPanelPieChart : DashboardPanelBase
    {
        public DashboardPanelPieChart() : base()
        {
        }

        public override string GetPanelTypeDisplayName()
        {
            return "Pie Chart";
        }

        /// <summary>
        /// Compares the exact runtime type, so a class derived from DataTable is rejected.
        /// </summary>
        public override bool IsDataTypeValid(Type dataType)
        {
            if (dataType == typeof(DataTable))
                return true;

            return false;
        }

        /// <summary>
        /// Checks in this order: not null, exact DataTable type, exactly two columns, a numeric
        /// second column, then a first column that is numeric, string or DateTime. For example,
        /// columns (Region string, Sales int) pass. Columns (Region string, Sales decimal) fail,
        /// and so does any table with a third column.
        /// </summary>
        public override bool IsDataValid(object data)
        {
            if (data == null)
                return false;

            if (!IsDataTypeValid(data.GetType()))
                return false;

            if (!(data is DataTable table))
                return false;

            if (table.Columns.Count != 2)
                return false;

            if (table.Columns[1].DataType != typeof(short) &&
                table.Columns[1].DataType != typeof(int) &&
                table.Columns[1].DataType != typeof(long) &&
                table.Columns[1].DataType != typeof(float) &&
                table.Columns[1].DataType != typeof(double) &&
                table.Columns[1].DataType != typeof(byte))
                return false;

            if (table.Columns[0].DataType != typeof(short) &&
                table.Columns[0].DataType != typeof(int) &&
                table.Columns[0].DataType != typeof(long) &&
                table.Columns[0].DataType != typeof(float) &&
                table.Columns[0].DataType != typeof(double) &&
                table.Columns[0].DataType != typeof(byte) &&
                table.Columns[0].DataType != typeof(string) &&
                table.Columns[0].DataType != typeof(DateTime))
                return false;

            return true;
        }

        /// <summary>
        /// This overrided method allows the developer to create types that inherit DashboardPanelBase specifying another component type other then DashboardComponentBase.
        /// </summary>
        public override Type GetDisplayComponentType()
        {
            return typeof(PieChartDashboardComponent);
        }

        /// <summary>
        /// PieChartDashboardComponent condenses the chart whenever the panel's width is not above
        /// this value.
        /// </summary>
        public override int DefaultSizeX { get; set; } = 4;

        public override int DefaultSizeY { get; set; } = 3;
    }
}
