// Stand-in for the DustInTheWind.ConsoleTools package, which no registry serves.
// Only what valdetor calls: a DataGrid built from a DataTable, whose header row can be shown or
// hidden, written to the console as a bordered text table (Display).
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace DustInTheWind.ConsoleTools.Controls.Tables
{
    public class DataGrid
    {
        private readonly string[] _headers;
        private readonly List<string[]> _rows;

        private DataGrid(string[] headers, List<string[]> rows)
        {
            _headers = headers;
            _rows = rows;
        }

        public HeaderRow HeaderRow { get; } = new HeaderRow();

        public static DataGrid BuildFrom(DataTable dataTable)
        {
            var headers = dataTable.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray();
            var rows = dataTable.Rows.Cast<DataRow>()
                .Select(r => r.ItemArray.Select(v => v == null || v == DBNull.Value ? string.Empty : Convert.ToString(v)).ToArray())
                .ToList();
            return new DataGrid(headers, rows);
        }

        public void Display() => Console.Write(ToText());

        private string ToText()
        {
            var widths = _headers.Select((h, i) => Math.Max(HeaderRow.IsVisible ? h.Length : 0, _rows.Select(r => r[i].Length).DefaultIfEmpty(0).Max())).ToArray();
            var border = "+" + string.Join("+", widths.Select(w => new string('-', w + 2))) + "+";
            var text = new StringBuilder().AppendLine(border);
            if (HeaderRow.IsVisible)
                text.AppendLine(Line(_headers, widths)).AppendLine(border);
            foreach (var row in _rows)
                text.AppendLine(Line(row, widths));
            return text.AppendLine(border).ToString();
        }

        private static string Line(string[] cells, int[] widths)
            => "| " + string.Join(" | ", cells.Select((c, i) => c.PadRight(widths[i]))) + " |";
    }

    public class HeaderRow
    {
        public bool IsVisible { get; set; }
    }
}
