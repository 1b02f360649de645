/*
 * Writes DataTables as comma-separated text, either to a byte array or to a file, and builds
 * random test tables for charts. Both writers emit a header row of column names and then one
 * record per row, with each cell turned into text by string interpolation. The two generators pick
 * a random row count and random column types, and use the caller's column names unless those are
 * null or empty.
 */
using System;
using System.Data;
using System.IO;
using System.Collections.Generic;
using NReco.Csv;
using valdetor.Engine.SuperMath;

namespace valdetor.Engine.ScriptEngine
{
    public class DataTableHelper
    {
        /// <summary>
        /// Returns the CSV as UTF-8 bytes, the StreamWriter default. Cells go through string
        /// interpolation, so DBNull becomes an empty field and numbers and dates use the current
        /// culture's format.
        /// </summary>
        public static byte[] WriteToCsvByteArray(DataTable table)
        {
            using var stream = new MemoryStream();
            using var streamWriter = new StreamWriter(stream);
            CsvWriter csvWriter = new CsvWriter(streamWriter, ",");

            var columns = table.Columns;
            foreach (DataColumn column in columns)
            {
                csvWriter.WriteField(column.ColumnName);
            }
            csvWriter.NextRecord();
            foreach (DataRow row in table.Rows)
            {
                foreach (DataColumn column in columns)
                {
                    csvWriter.WriteField($"{row[column.ColumnName]}");
                }
                csvWriter.NextRecord();
            }
            // StreamWriter buffers its output; without this flush, ToArray could miss the tail of
            // the text.
            streamWriter.Flush();
            return stream.ToArray();
        }


        /// <summary>
        /// File.Create overwrites an existing file. Disposing the writer at the end of the inner
        /// using flushes the buffered text before the stream closes.
        /// </summary>
        public static void WriteToCsvFile(DataTable table, string filename)
        {
            using (FileStream fs = File.Create(filename))
            {
                using (StreamWriter fsw = new StreamWriter(fs))
                {
                    CsvWriter writer = new CsvWriter(fsw, ",");

                    var columns = table.Columns;
                    foreach (DataColumn column in columns)
                    {
                        writer.WriteField(column.ColumnName);
                    }
                    writer.NextRecord();
                    foreach (DataRow row in table.Rows)
                    {
                        foreach (DataColumn column in columns)
                        {
                            writer.WriteField($"{row[column.ColumnName]}");
                        }
                        writer.NextRecord();
                    }
                }
            }
        }

        /// <summary>
        /// Builds a two-column table: category then value. The row count comes from Random.Next, so
        /// it lies in [minRows, maxRows), and equal bounds give exactly minRows rows. maxRows below
        /// minRows throws ArgumentOutOfRangeException.
        /// </summary>
        public static DataTable GenerateRandomSingleSeries(int minRows, int maxRows, string categoryColumnName = null, string valueColumnName = null)
        {
            var rnd = new Random();
            var rows = rnd.Next(minRows, maxRows);

            var categories = new List<object>();
            Type categoryType;
            // A coin flip between string categories and DateTime categories within 2020.
            if (rnd.Next(2) == 0)
            {
                categoryType = typeof(string);
                for (var i = 0; i < rows; i++)
                {
                    categories.Add(RandomHelper.GetRandomString(3, 30, 0.05));
                }
            }
            else
            {
                categoryType = typeof(DateTime);
                for (var i = 0; i < rows; i++)
                {
                    categories.Add(RandomHelper.GetRandomDateTimeInYear(2020));
                }
            }

            var values = new List<object>();

            Type valueType;
            // Picks one of four value column types; each draws values in about 10 to 1010, with
            // the integer cases ending below 1000.
            var number = rnd.Next(4);
            switch (number)
            {
                case 0:
                    valueType = typeof(int);
                    for (var i = 0; i < rows; i++)
                    {
                        values.Add(rnd.Next(10, 1000));
                    }
                    break;
                case 1:
                    valueType = typeof(long);
                    for (var i = 0; i < rows; i++)
                    {
                        values.Add((long)rnd.Next(10, 1000));
                    }
                    break;
                case 2:
                    valueType = typeof(float);
                    for (var i = 0; i < rows; i++)
                    {
                        values.Add(10.0 + rnd.NextDouble() * 1000.0);
                    }
                    break;
                default:
                    valueType = typeof(double);
                    for (var i = 0; i < rows; i++)
                    {
                        values.Add(10.0 + rnd.NextDouble() * 1000.0);
                    }
                    break;
            }

            var table = new DataTable(nameof(GenerateRandomSingleSeries));

            // Generated names have no digits. If the two chosen names are equal, Columns.Add
            // throws DuplicateNameException.
            var catName = !string.IsNullOrEmpty(categoryColumnName) ? categoryColumnName : RandomHelper.GetRandomStringNoNumbers(1, 20, 0);
            var valName = !string.IsNullOrEmpty(valueColumnName) ? valueColumnName : RandomHelper.GetRandomStringNoNumbers(1, 20, 0);

            table.Columns.Add(catName, categoryType);
            table.Columns.Add(valName, valueType);

            for (int i = 0; i < rows; i++)
            {
                var row = table.NewRow();
                row[0] = categories[i];
                row[1] = values[i];

                table.Rows.Add(row);
            }
            return table;
        }

        /// <summary>
        /// Builds a three-column table: category, subcategory and value, with the categories
        /// cycling over fixed labels. The row count and value types are drawn as in
        /// GenerateRandomSingleSeries.
        /// </summary>
        public static DataTable GenerateRandomTreemapData(int minRows, int maxRows, string categoryColumnName = null, string subCategoryColumnName = null, string valueColumnName = null)
        {
            var rnd = new Random();
            var rows = rnd.Next(minRows, maxRows);

            // Generate unique categories and subcategories
            var categories = new List<object>();
            var subCategories = new List<object>();
            var categoryType = typeof(string);

            // Integer division with a floor of one. For 10 rows this gives 3 categories and 2
            // subcategories, and for fewer than 3 rows a single category.
            var categoryCount = Math.Max(1, rows / 3);
            for (var i = 0; i < categoryCount; i++)
            {
                // Zero-padded labels such as "Category0001" keep the text order the same as the
                // numeric order.
                categories.Add($"Category{i + 1:0000}");
            }

            var subCategoryCount = Math.Max(1, rows / 4);
            for (var i = 0; i < subCategoryCount; i++)
            {
                subCategories.Add($"Sub{i + 1:0000}");
            }

            var values = new List<object>();
            Type valueType;
            var number = rnd.Next(4);
            switch (number)
            {
                case 0:
                    valueType = typeof(int);
                    for (var i = 0; i < rows; i++)
                    {
                        values.Add(rnd.Next(10, 1000));
                    }
                    break;
                case 1:
                    valueType = typeof(long);
                    for (var i = 0; i < rows; i++)
                    {
                        values.Add((long)rnd.Next(10, 1000));
                    }
                    break;
                case 2:
                    valueType = typeof(float);
                    for (var i = 0; i < rows; i++)
                    {
                        values.Add(10.0 + rnd.NextDouble() * 1000.0);
                    }
                    break;
                default:
                    valueType = typeof(double);
                    for (var i = 0; i < rows; i++)
                    {
                        values.Add(10.0 + rnd.NextDouble() * 1000.0);
                    }
                    break;
            }

            var table = new DataTable(nameof(GenerateRandomTreemapData));

            var catName = !string.IsNullOrEmpty(categoryColumnName) ? categoryColumnName : RandomHelper.GetRandomStringNoNumbers(1, 20, 0);
            var subCatName = !string.IsNullOrEmpty(subCategoryColumnName) ? subCategoryColumnName : RandomHelper.GetRandomStringNoNumbers(1, 20, 0);
            var valName = !string.IsNullOrEmpty(valueColumnName) ? valueColumnName : RandomHelper.GetRandomStringNoNumbers(1, 20, 0);

            table.Columns.Add(catName, categoryType);
            table.Columns.Add(subCatName, categoryType);
            table.Columns.Add(valName, valueType);

            for (int i = 0; i < rows; i++)
            {
                var row = table.NewRow();
                // Assigns labels round-robin. With 10 rows, row 5 gets categories[5 % 3], which is
                // "Category0003", and subCategories[5 % 2], which is "Sub0002", so each category
                // repeats every third row.
                row[0] = categories[i % categories.Count];
                row[1] = subCategories[i % subCategories.Count];
                row[2] = values[i];

                table.Rows.Add(row);
            }
            return table;
        }
    }
}
