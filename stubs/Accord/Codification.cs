// Stand-in for the Accord.Statistics package (Accord.NET), which no registry serves.
// Only what valdetor calls: a Codification built on a DataTable that turns its text columns into
// integer codes (Apply) and tells the column names in the table's order (Columns[i].ColumnName).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;

namespace Accord.Statistics.Filters
{
    public class Codification
    {
        private readonly List<Dictionary<string, int>?> _codes = new List<Dictionary<string, int>?>();

        /// <summary>
        /// Learns the codes from the table: each text column gets the codes 0, 1, 2 ... for its
        /// distinct values in the order they first appear; other columns are kept as they are.
        /// </summary>
        public Codification(DataTable data)
        {
            var columns = new List<Options>();
            foreach (DataColumn column in data.Columns)
            {
                columns.Add(new Options(column.ColumnName));
                if (column.DataType != typeof(string))
                {
                    _codes.Add(null);
                    continue;
                }

                var codes = new Dictionary<string, int>();
                foreach (DataRow row in data.Rows)
                {
                    if (row[column] is string text && !codes.ContainsKey(text))
                    {
                        codes[text] = codes.Count;
                    }
                }
                _codes.Add(codes);
            }
            Columns = new ReadOnlyCollection<Options>(columns);
        }

        /// <summary>The codified columns, in the order of the table the codification was built on.</summary>
        public ReadOnlyCollection<Options> Columns { get; }

        /// <summary>
        /// A new table with the same columns and rows, where each text value is replaced by its code
        /// (an int); missing values stay DBNull. A text value the codification has not seen throws.
        /// </summary>
        public DataTable Apply(DataTable data)
        {
            var result = new DataTable(data.TableName);
            for (int i = 0; i < data.Columns.Count; i++)
            {
                var type = i < _codes.Count && _codes[i] != null ? typeof(int) : data.Columns[i].DataType;
                result.Columns.Add(data.Columns[i].ColumnName, type);
            }

            foreach (DataRow row in data.Rows)
            {
                var values = new object[data.Columns.Count];
                for (int i = 0; i < data.Columns.Count; i++)
                {
                    var value = row[i];
                    var codes = i < _codes.Count ? _codes[i] : null;
                    if (codes != null && value is string text)
                    {
                        if (!codes.TryGetValue(text, out var code))
                        {
                            throw new ArgumentException($"The value '{text}' of column '{data.Columns[i].ColumnName}' has no code");
                        }
                        values[i] = code;
                    }
                    else
                    {
                        values[i] = value;
                    }
                }
                result.Rows.Add(values);
            }
            return result;
        }

        /// <summary>The settings of one codified column.</summary>
        public class Options
        {
            public Options(string columnName)
            {
                ColumnName = columnName;
            }

            public string ColumnName { get; }
        }
    }
}
