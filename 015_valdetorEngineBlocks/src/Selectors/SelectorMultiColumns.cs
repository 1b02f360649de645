/*
 * Builds a new table from one of a calculator block's output tables. It keeps only the configured
 * columns that exist, can sort by one column, and can stop at a row limit. Missing or unusable
 * input gives a warning output. Failures while building the table are logged and returned as an
 * error output instead of being thrown. All settings, including sort and limit, round-trip as
 * JSON.
 */
using System;
using System.Collections.Generic;
using System.Data;
using valdetor.Engine.Helpers;
using valdetor.SuperLogging;
using Newtonsoft.Json;

namespace valdetor.Engine.Blocks.Selectors
{
    public class SelectorMultiColumns : SelectorBase
    {
        public SelectorMultiColumns()
        {
            // Because the list starts empty, a fresh selector finds no valid columns and returns
            // the warning output.
            ColumnNames = new List<string>();
        }

        public string FormatText { get; set; }

        public bool PanelDataReversed { get; set; }

        public int TableIndex { get; set; }

        public List<string> ColumnNames { get; set; }

        /// <summary>
        /// Zero or a negative value means there is no row limit.
        /// </summary>
        public int MaxRows { get; set; }

        public string SortColumnName { get; set; }

        public bool SortAscending { get; set; }

        public override SelectorOutput Select(CalculatorBlock block)
        {
            var selectorOutput = new SelectorOutput();

            if (block.OutputData == null)
                return new SelectorOutput {OutputValue = null, HasWarning = true, WarningMessage = "No data available"};

            if (block.OutputData.Tables == null)
                return new SelectorOutput {OutputValue = null, HasWarning = true, WarningMessage = "SelectorMultiColumns - The block.OutputData.Tables is null."};

            // An index outside the table collection throws here, before the try block, so the
            // exception reaches the caller.
            var sourceTable = block.OutputData.Tables[TableIndex];

            if (sourceTable == null)
                return new SelectorOutput
                {
                    OutputValue = null, HasWarning = true,
                    WarningMessage = $"The output of block with ID: {block.BlockId} is not a type DataTable."
                };

            // Keeps the requested names in their configured order and silently drops absent ones;
            // for ColumnNames [A, X, B] over a table with A and B, the result is [A, B]. A name
            // listed twice is kept twice, and adding it a second time to the new table throws,
            // which the catch turns into an error output.
            var originalColumns = new List<string>();
            foreach (var columnName in ColumnNames)
            {
                if (sourceTable.Columns.Contains(columnName))
                {
                    originalColumns.Add(columnName);
                }
            }

            if (originalColumns.Count == 0)
            {
                return new SelectorOutput
                {
                    OutputValue = null, HasWarning = true,
                    WarningMessage = $"The output of block with ID: {block.BlockId} does not contain any valid columns"
                };
            }
            try
            {
                // A null name means no sorting; a name that is not in the table falls back to the
                // first kept column.
                string sortColumnName = SortColumnName;
                if (sortColumnName != null)
                {
                    if (sourceTable.Columns.Contains(sortColumnName) == false)
                    {
                        sortColumnName = originalColumns[0];
                    }
                }

                var filteredTable = new DataTable();
                foreach (var columnName in originalColumns)
                {
                    var originalColumn = sourceTable.Columns[columnName];
                    ArgumentNullException.ThrowIfNull(originalColumn, "originalColumn");
                    filteredTable.Columns.Add(originalColumn.ColumnName, originalColumn.DataType);
                }

                // This sets the sort on the source table's own default view, so that order remains
                // on the table after this call.
                if (SortAscending)
                    sourceTable.DefaultView.Sort = sortColumnName;
                else sourceTable.DefaultView.Sort = sortColumnName == null ? null : sortColumnName + " DESC";

                var rowCount = 0;
                // ToTable copies the rows in the view's sorted order, and only the kept columns go
                // into each new row. With MaxRows 10, the loop stops right after the tenth row is
                // added.
                foreach (DataRow originalRow in sourceTable.DefaultView.ToTable().Rows)
                {
                    var newRow = filteredTable.NewRow();

                    foreach (var columnName in originalColumns)
                    {
                        newRow[columnName] = originalRow[columnName];
                    }

                    filteredTable.Rows.Add(newRow);
                    rowCount++;
                    if (MaxRows > 0 && rowCount >= MaxRows)
                        break;
                }

                selectorOutput.OutputValue = filteredTable;
                // The format text appears in ExtraOptions under the key FormatText only when one
                // is set.
                if (this.FormatText != null)
                    selectorOutput.ExtraOptions.Add("FormatText", this.FormatText);
            }
            catch (Exception error)
            {
                Log.Error(error, "SelectorMultiColumns - Select error");
                selectorOutput.OutputValue = null;
                selectorOutput.HasError = true;
                selectorOutput.ErrorMessage = "Error selecting multiple columns";
            }

            return selectorOutput;
        }

        /// <summary>
        /// Lists every column name of the table in column order, without filtering.
        /// </summary>
        public static string[] GetValidColumnNames(DataTable dataTable)
        {
            var returnValue = new List<string>();

            foreach (DataColumn column in dataTable.Columns)
            {
                returnValue.Add(column.ColumnName);
            }

            return returnValue.ToArray();
        }

        public override string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }

        public override void LoadSettingsFromText(string text)
        {
            SelectorMultiColumns obj = JsonConvert.DeserializeObject<SelectorMultiColumns>(text);
            if (obj != null)
            {
                // Copies each setting from the parsed object, including the ColumnNames list
                // itself; a null parse changes nothing.
                TableIndex = obj.TableIndex;
                FormatText = obj.FormatText;
                DefaultPanelSize = obj.DefaultPanelSize;
                DefaultPanelType = obj.DefaultPanelType;

                PanelDataReversed = obj.PanelDataReversed;
                ColumnNames = obj.ColumnNames;
                MaxRows = obj.MaxRows;
                SortColumnName = obj.SortColumnName;
                SortAscending = obj.SortAscending;
            }
        }

        public override bool IsDataTypeValid(Type dataType)
        {
            if (dataType == typeof(DataTable))
                return true;
            return false;
        }

        public override bool IsDataValid(object data)
        {
            // Valid data must be non-null and exactly a DataTable, not a subclass, with at least
            // two columns, so a one-column table is rejected.
            if (!this.IsDataTypeValid(data.GetType()))
                return false;
            if (!(data is DataTable dataTable))
                return false;
            if (dataTable.Columns.Count < 2)
                return false;
            return true;
        }
    }
}
