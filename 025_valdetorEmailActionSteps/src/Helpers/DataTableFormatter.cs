/*
 * Builds display copies of a DataTable for email output. FormatEmailTable is the main path. It
 * takes per-column settings, which GetBlockColumnDisplaySetttings can read from a block's JSON. It
 * sets captions through OverrideDisplayNameFromSettings and fills each row through SetRowValue,
 * which passes every non-null value to a formatter from DisplayFormatterFactory. Format is a
 * separate, simpler path that copies columns of common primitive types and their values without
 * any formatting.
 */
using valdetor.Engine.Blocks;
using valdetor.Super.Components.Grid.SuperDataTable;
using valdetor.Types.Formatters;
using System;
using System.Data;
using System.Linq;

namespace valdetor.Email.ActionSteps.Helpers
{
    internal static class DataTableFormatter
    {
        public static DataTable Format(DataTable table, System.Globalization.CultureInfo cultureInfo, DataColumnDisplaySettings displaySettings)
        {
            var formattedTable = new DataTable(table.TableName);

            foreach (DataColumn column in table.Columns)
            {
                // Columns of any type not in this list, such as byte arrays or custom objects, are
                // left out of the copy, and their values are not carried over.
                if (column.DataType == typeof(string) ||
                    column.DataType == typeof(int) ||
                    column.DataType == typeof(DateTime) ||
                    column.DataType == typeof(TimeSpan) ||
                    column.DataType == typeof(long) ||
                    column.DataType == typeof(short) ||
                    column.DataType == typeof(float) ||
                    column.DataType == typeof(double) ||
                    column.DataType == typeof(bool) ||
                    column.DataType == typeof(decimal))
                {
                    var newColumn = new DataColumn(column.ColumnName, column.DataType);
                    if (string.IsNullOrEmpty(column.Caption))
                    {
                        newColumn.Caption = column.ColumnName;
                    }
                    else
                    {
                        newColumn.Caption = column.Caption;
                    }
                    formattedTable.Columns.Add(newColumn);
                }
            }

            foreach (DataRow row in table.Rows)
            {
                var newRow = formattedTable.NewRow();
                // Loops over the copy's columns rather than the source's, so each source row is
                // read only for the kept columns, by name.
                foreach (DataColumn column in formattedTable.Columns)
                {
                    newRow[column.ColumnName] = row[column.ColumnName];
                }
                formattedTable.Rows.Add(newRow);
            }

            return formattedTable;
        }

        public static DataTable FormatEmailTable(DataTable emailTable, DataColumnDisplaySettings displaySettings, System.Globalization.CultureInfo cultureInfo)
        {
            // Without settings, the same input table instance is returned, with its original
            // column types and no formatting.
            if (displaySettings == null)
            {
                return emailTable;
            }

            var formattedTable = new DataTable(emailTable.TableName);

            foreach (DataColumn column in emailTable.Columns)
            {
                // Every result column is typed string, whatever its source type, so each cell ends
                // up stored as text.
                var newColumn = new DataColumn(column.ColumnName, typeof(string)) { Caption = column.Caption };
                var newColumnWithDisplayName = OverrideDisplayNameFromSettings(column, newColumn, displaySettings);

                formattedTable.Columns.Add(newColumnWithDisplayName);
            }

            foreach (DataRow row in emailTable.Rows)
            {
                var newRow = formattedTable.NewRow();

                // SetRowValue is given the source columns, and each one has a same-named column in
                // the result.
                var newRowWithValue = SetRowValue(row, newRow, emailTable.Columns, displaySettings, cultureInfo);
                formattedTable.Rows.Add(newRowWithValue);
            }

            return formattedTable;
        }

        private static DataRow SetRowValue(DataRow existingRow, DataRow newRow, DataColumnCollection columns, DataColumnDisplaySettings displaySettings, System.Globalization.CultureInfo cultureInfo)
        {
            try
            {
                foreach (DataColumn column in columns)
                {
                    // Null cells skip the settings lookup and formatting, and are copied through
                    // as DBNull.
                    if (existingRow[column.ColumnName] != DBNull.Value)
                    {
                        // Matching uses exact, case-sensitive column names; if several settings
                        // share a name, the first in the list wins.
                        var setting = displaySettings.DataColumnSettings.FirstOrDefault(x => x.ColumnName == column.ColumnName);
                        if (setting != null)
                        {
                            var value = existingRow[setting.ColumnName];
                            // Passes null as the type, so the factory gets only the setting's
                            // Format and the culture; a null formatter leaves the raw value in the
                            // cell.
                            var format = DisplayFormatterFactory.CreateFormatter(setting.Format, new DisplayFormatterOption
                            {
                                Culture = cultureInfo
                            }, null);

                            if (format != null)
                            {
                                value = ((IDisplayFormatter<object>)format).Format(existingRow[setting.ColumnName]);
                            }
                            newRow[setting.ColumnName] = value;
                            Console.WriteLine($"Formatted: {value}, {setting.ColumnName}, {setting.DisplayName}, {setting.Format}");

                        }
                        else
                        {
                            var value = existingRow[column.ColumnName];
                            // With no setting, the factory gets the column's data type and a fixed
                            // cast format value; when it returns null, the raw value is stored.
                            var format = DisplayFormatterFactory.CreateFormatter((DisplayFormat)99999, new DisplayFormatterOption
                            {
                                Culture = cultureInfo
                            }, column.DataType);

                            if (format != null)
                            {
                                value = ((IDisplayFormatter<object>)format).Format(existingRow[column.ColumnName]);
                            }
                            newRow[column.ColumnName] = value;
                            Console.WriteLine($"Unformatted: {value}");

                        }
                    }
                    else
                    {
                        newRow[column.ColumnName] = existingRow[column.ColumnName];
                        var value = newRow[column.ColumnName];
                        Console.WriteLine($"Unformatted: {value}");

                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, such as a failed cast to IDisplayFormatter<object>, ends the
                // loop. Columns not yet set keep their defaults, and the partly filled row is
                // still returned and added to the table.
                Console.WriteLine(e);
            }

            return newRow;
        }

        private static DataColumn OverrideDisplayNameFromSettings(DataColumn existingDataColumn, DataColumn newDataColumn, DataColumnDisplaySettings displaySettings)
        {
            try
            {
                // Uses the same first-match, case-sensitive lookup as SetRowValue; a missing
                // setting or an empty DisplayName keeps the caption copied from the source column.
                var displayDataColumnDisplaySetting = displaySettings.DataColumnSettings.FirstOrDefault(x => x.ColumnName == existingDataColumn.ColumnName);

                if (displayDataColumnDisplaySetting != null)
                {
                    if (!string.IsNullOrEmpty(displayDataColumnDisplaySetting.DisplayName))
                    {
                        newDataColumn.Caption = displayDataColumnDisplaySetting.DisplayName;
                    }
                }
            }
            catch (Exception e)
            {
                // Errors, for example a null DataColumnSettings list, are written to the console,
                // and the column is returned with its source caption.
                Console.WriteLine(e);
            }

            return newDataColumn;
        }

        public static DataColumnDisplaySettings GetBlockColumnDisplaySetttings(BaseBlock block)
        {
            try
            {
                // A null block or an empty DisplaySettings string yields null, which makes
                // FormatEmailTable return its table unformatted.
                if (block != null && !string.IsNullOrEmpty(block.DisplaySettings))
                {
                    // System.Text.Json with default options matches property names
                    // case-sensitively, so the JSON must spell DataColumnSettings exactly; a JSON
                    // null literal also returns null.
                    var options = System.Text.Json.JsonSerializer.Deserialize<DataColumnDisplaySettings>(block.DisplaySettings);
                    return options;
                }
            }
            catch { }

            // Invalid JSON or a type mismatch throws inside the try, is swallowed, and also ends
            // here with null.
            return null;
        }
    }
}
