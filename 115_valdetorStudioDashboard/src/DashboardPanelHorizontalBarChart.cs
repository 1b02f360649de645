/*
 * Describes the horizontal bar chart panel type: a default size of 6 by 3,
 * BarChartDashboardComponent as the component that displays it, and checks that accept only a
 * two-column DataTable.
 */
using System;
using System.Data;
using valdetor.Engine.Blocks;
using valdetor.Studio.Dashboard.Panels.BarChart;

namespace valdetor.Studio.Dashboard
{
    public class DashboardPanelHorizontalBarChart : DashboardPanelBase
    {
        public override int DefaultSizeX { get; set; } = 6;
        public override int DefaultSizeY { get; set; } = 3;

        public override Type GetDisplayComponentType()
        {
            return typeof(BarChartDashboardComponent);
        }

        public override string GetPanelTypeDisplayName()
        {
            return "Horizontal Bar Chart";
        }

        public override bool IsDataTypeValid(Type dataType)
        {
            // The match is exact, so a class derived from DataTable is rejected.
            if (dataType == typeof(DataTable))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Column 0 may be any listed integer or floating type, String or DateTime. Column 1 may be
        /// any listed integer or floating type or TimeSpan. Decimal is not listed for either
        /// column. Example: a (String, Int32) table passes, while a (String, Decimal) table or one
        /// with three columns returns false.
        /// </summary>
        public override bool IsDataValid(dynamic data)
        {
            if (data == null)
            {
                return false;
            }

            // Because data is dynamic, GetType is resolved at runtime, and anything that is not
            // exactly a DataTable returns false before the cast.
            if (!IsDataTypeValid(data.GetType()))
            {
                return false;
            }

            DataTable table = data as DataTable;

            if (table == null)
            {
                return false;
            }

            if (table.Columns.Count != 2)
            {
                return false;
            }

            if (table.Columns[1].DataType != typeof(Int16)
              && table.Columns[1].DataType != typeof(Int32)
              && table.Columns[1].DataType != typeof(Int64)
              && table.Columns[1].DataType != typeof(Single)
              && table.Columns[1].DataType != typeof(Double)
              && table.Columns[1].DataType != typeof(Byte)
              && table.Columns[1].DataType != typeof(TimeSpan))
            {
                return false;
            }

            if (table.Columns[0].DataType != typeof(Int16)
              && table.Columns[0].DataType != typeof(Int32)
              && table.Columns[0].DataType != typeof(Int64)
              && table.Columns[0].DataType != typeof(Single)
              && table.Columns[0].DataType != typeof(Double)
              && table.Columns[0].DataType != typeof(Byte)
              && table.Columns[0].DataType != typeof(String)
              && table.Columns[0].DataType != typeof(DateTime))
            {
                return false;
            }

            return true;
        }
    }
}
