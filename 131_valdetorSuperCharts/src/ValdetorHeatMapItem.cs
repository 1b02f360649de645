using System.Data;

namespace valdetor.SuperCharts
{
    /// <summary>
    /// Represents a cell in a multi-value heat map with support for primary and secondary values
    /// </summary>
    public record ValdetorHeatMapItem
    {
        /// <summary>
        /// First dimension category (e.g., X-axis category)
        /// </summary>
        public string Column1 { get; set; }

        /// <summary>
        /// Second dimension category (e.g., Y-axis category)
        /// </summary>
        public string Column2 { get; set; }

        /// <summary>
        /// Primary value for heat color intensity
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Secondary value for display (e.g., log count when frequency is primary)
        /// </summary>
        public object SecondaryValue { get; set; }

        /// <summary>
        /// Formatted display value for the cell
        /// </summary>
        public string DisplayValue { get; set; }

        /// <summary>
        /// Row index in the data table
        /// </summary>
        public int Row { get; set; }

        /// <summary>
        /// Column index in the data table  
        /// </summary>
        public int Column { get; set; }

        /// <summary>
        /// Original data row reference
        /// </summary>
        public DataRow DataRow { get; set; }

        /// <summary>
        /// Original data column reference
        /// </summary>
        public DataColumn DataColumn { get; set; }

        /// <summary>
        /// Calculated heat color (usually CSS color string)
        /// </summary>
        public string HeatColor { get; set; }

        /// <summary>
        /// CSS class for dynamic text color based on background
        /// </summary>
        public string TextColorClass { get; set; }
    }
}
