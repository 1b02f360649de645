/*
 * Extension methods that return the smallest or largest value of a named DataTable column as a
 * double, or 0 when the table is null, empty or lacks the column.
 */
using System;
using System.Data;
using System.Linq;

namespace valdetor.DotNet.Extensions
{
    public static class SuperExtensions
    {
        public static double GetMinValue(this DataTable table, string columnName)
        {
            if (table == null || table.Rows.Count == 0)
            {
                return 0;
            }

            if (!table.Columns.Contains(columnName))
            {
                return 0;
            }

            // A DBNull cell comes back from Field as null and converts to 0, so it can win here;
            // non-numeric text throws.
            return table.AsEnumerable()
                .Select(row => Convert.ToDouble(row.Field<object>(columnName)))
                .ToList()
                .Min();
        }

        public static double GetMaxValue(this DataTable table, string columnName)
        {
            if (table == null || table.Rows.Count == 0)
            {
                return 0;
            }

            if (!table.Columns.Contains(columnName))
            {
                return 0;
            }

            // Null cells count as 0 here too, as in GetMinValue.
            return table.AsEnumerable()
                .Select(row => Convert.ToDouble(row.Field<object>(columnName)))
                .ToList()
                .Max();
        }
    }
}
