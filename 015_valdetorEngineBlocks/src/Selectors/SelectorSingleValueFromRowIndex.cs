/*
 * Picks one cell from an output table by sorting the rows on a chosen column and taking the row at
 * a 1-based position. Select checks the table index, the table type, both column names and the row
 * range in order, and returns a warning output for the first that fails. A null OutputData,
 * ValueColumnName, SortColumnName or FormatText throws instead. Settings persist as JSON through
 * SaveSettingsToString and LoadSettingsFromText.
 */
using System;
using System.Data;
using System.Linq;
using valdetor.Engine.Helpers;
using Newtonsoft.Json;

namespace valdetor.Engine.Blocks.Selectors
{
    [JsonObject(MemberSerialization.OptIn)]
    public class SelectorSingleValueFromRowIndex : SelectorBase
    {
        [JsonProperty]
        public string FormatText { get; set; }

        [JsonProperty]
        public int TableIndex { get; set; }

        [JsonProperty]
        public string ValueColumnName { get; set; }

        [JsonProperty]
        public int RowIndex { get; set; }

        [JsonProperty]
        public string SortColumnName { get; set; }

        [JsonProperty]
        public bool SortAscending { get; set; }

        public override SelectorOutput Select(CalculatorBlock block)
        {
            // Unlike the other selectors, missing output data throws here instead of giving a
            // warning.
            ArgumentNullException.ThrowIfNull(block.OutputData, nameof(block.OutputData));
            if (block.OutputData.TableCount <= this.TableIndex)
                return new SelectorOutput { OutputValue = null, HasWarning = true, WarningMessage = $"The output of block with ID: {block.BlockId} doesn't have the table with index {this.TableIndex}." };

            ArgumentNullException.ThrowIfNull(block.OutputData.Tables, nameof(block.OutputData.Tables));
            var dataTable = block.OutputData.Tables[this.TableIndex];
            if (dataTable is not DataTable)
                return new SelectorOutput { OutputValue = null, HasWarning = true, WarningMessage = $"The output of block with ID: {block.BlockId} is not a type DataTable." };

            ArgumentNullException.ThrowIfNull(ValueColumnName, nameof(ValueColumnName));
            if (!dataTable.Columns.Contains(ValueColumnName))
                return new SelectorOutput { OutputValue = null, HasWarning = true, WarningMessage = $"The output of block with ID: {block.BlockId} does not contain a column with name: {ValueColumnName}" };

            ArgumentNullException.ThrowIfNull(SortColumnName, nameof(SortColumnName));
            if (!dataTable.Columns.Contains(SortColumnName))
                return new SelectorOutput { OutputValue = null, HasWarning = true, WarningMessage = $"The output of block with ID: {block.BlockId} does not contain a column with name: {SortColumnName}" };

            // RowIndex is 1-based: 1 means the first row after sorting.
            if (RowIndex <= 0)
                return new SelectorOutput { OutputValue = null, HasWarning = true, WarningMessage = "The RowIndex value must be greater than 0" };
            // Valid positions run from 1 to Rows.Count inclusive. With 3 rows, 3 passes and 4 is
            // rejected.
            if (RowIndex > dataTable.Rows.Count)
                return new SelectorOutput { OutputValue = null, HasWarning = true, WarningMessage = $"The {nameof(RowIndex)} value must be greater less than {dataTable.Rows.Count}" };

            // The sort compares the column objects with the default comparer, with database nulls read as null.
            var rows = SortAscending ? dataTable.AsEnumerable().OrderBy(row => row.IsNull(SortColumnName) ? null : row[SortColumnName]) : dataTable.AsEnumerable().OrderByDescending(row => row.IsNull(SortColumnName) ? null : row[SortColumnName]);
            // The default comparer puts nulls first, and OrderBy keeps equal keys in table order.
            // Sort values 3, 1 and null in ascending order become null, 1, 3, so RowIndex 2 skips
            // one row and returns the row holding 1. In descending order the nulls move to the
            // end.
            var foundRow = rows.Skip(RowIndex - 1).FirstOrDefault();

            if (foundRow == null)
                return new SelectorOutput { OutputValue = null, HasWarning = true, WarningMessage = $"The output of block with ID: {block.BlockId} does not contain the rowIndex: {RowIndex} in the column: {SortColumnName}" };

            var value = foundRow[ValueColumnName];

            var output = new SelectorOutput
            {
                OutputValue = value
            };

            // This check runs only after a value has been found, so a null FormatText throws only
            // when every lookup succeeds.
            ArgumentNullException.ThrowIfNull(FormatText, nameof(FormatText));
            output.ExtraOptions.Add("FormatText", FormatText);
            return output;
        }

        public override string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }

        public override void LoadSettingsFromText(string text)
        {
            // When the text is "null", the result is null and all current settings stay as they
            // are.
            var newSelector = JsonConvert.DeserializeObject<SelectorSingleValueFromRowIndex>(text);
            if (newSelector != null)
            {
                FormatText = newSelector.FormatText;
                TableIndex = newSelector.TableIndex;

                DefaultPanelSize = newSelector.DefaultPanelSize;
                DefaultPanelType = newSelector.DefaultPanelType;

                ValueColumnName = newSelector.ValueColumnName;
                RowIndex = newSelector.RowIndex;
                SortColumnName = newSelector.SortColumnName;
                SortAscending = newSelector.SortAscending;
            }
        }

        public override bool IsDataTypeValid(Type dataType)
        {
            if (dataType == typeof(DataTable))
            {
                return true;
            }

            return false;
        }

        public override bool IsDataValid(object data)
        {
            if (!IsDataTypeValid(data.GetType()))
                return false;
            var table = data as DataTable;
            if (table == null)
                return false;
            // Only one column is needed, because the value column and the sort column may be the
            // same column.
            if (table.Columns.Count == 0)
                return false;
            return true;
        }
    }
}
