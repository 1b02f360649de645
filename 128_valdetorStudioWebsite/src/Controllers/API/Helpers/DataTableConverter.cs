using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using valdetor.Studio.Website.Controllers.API.DTOs;

namespace valdetor.Studio.Website.Controllers.API.Helpers
{
    /// <summary>
    /// Turns a block's output table into its API form: column names and type names side by side,
    /// every row as a list of values (database nulls as null), and the counts of both.
    /// </summary>
    public static class DataTableConverter
    {
        public static TableDto ConvertToTableDto(DataTable dataTable, string tableName)
        {
            var columns = dataTable.Columns.Cast<DataColumn>().ToList();
            var rows = dataTable.Rows.Cast<DataRow>()
                .Select(row => columns.Select(column => row.IsNull(column) ? null : row[column]).ToList())
                .ToList();

            return new TableDto
            {
                TableName = tableName,
                Columns = columns.Select(c => c.ColumnName).ToList(),
                ColumnTypes = columns.Select(c => c.DataType.Name).ToList(),
                Rows = rows,
                RowCount = rows.Count,
                ColumnCount = columns.Count
            };
        }
    }
}
