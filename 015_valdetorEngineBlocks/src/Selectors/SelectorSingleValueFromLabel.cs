/*
 * Finds the row of an output table whose label column matches a configured label text and returns
 * the cell from a chosen value column. Select walks a fixed chain of checks (table index, table
 * type, both column names, label match), and each failure returns an output carrying a warning
 * message instead of a value. The static helpers let a caller list the columns that can serve as
 * label and value columns before those settings are chosen. Settings persist as JSON through
 * SaveSettingsToString and LoadSettingsFromText.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using valdetor.Engine.Helpers;
using Newtonsoft.Json;

namespace valdetor.Engine.Blocks.Selectors
{
    [JsonObject(MemberSerialization.OptIn)]
    public class SelectorSingleValueFromLabel : SelectorBase
    {
        [JsonProperty]
        public string FormatText { get; set; }

        [JsonProperty]
        public int TableIndex { get; set; }

        [JsonProperty]
        public string LabelColumnName { get; set; }

        [JsonProperty]
        public string LabelName { get; set; }

        [JsonProperty]
        public string ValueColumnName { get; set; }

        public override SelectorOutput Select(CalculatorBlock block)
        {
            if (block.OutputData is not object && block.OutputData is not object)
                return new SelectorOutput { OutputValue = null, HasWarning = true, WarningMessage = "No data available" };

            // TableIndex is zero-based, so with TableCount 2 only indices 0 and 1 pass.
            if (block.OutputData.TableCount <= TableIndex)
                return new SelectorOutput { OutputValue = null, HasWarning = true, WarningMessage = $"The output of block with title: {block.Title} doesn't have the table with index {TableIndex}." };

            ArgumentNullException.ThrowIfNull(block.OutputData.Tables, nameof(block.OutputData.Tables));
            var dataTable = block.OutputData.Tables[TableIndex];
            // An `is not` pattern is also true for null, so a missing table entry gets this
            // warning too.
            if (dataTable is not DataTable)
                return new SelectorOutput { OutputValue = null, HasWarning = true, WarningMessage = "The output of block with title: " + block.Title + " is not a type DataTable." };

            ArgumentNullException.ThrowIfNull(LabelColumnName, nameof(LabelColumnName));
            if (!dataTable.Columns.Contains(LabelColumnName))
                return new SelectorOutput { OutputValue = null, HasWarning = true, WarningMessage = "The output of block with title: " + block.Title + " does not contain a column with name: " + LabelColumnName };

            ArgumentNullException.ThrowIfNull(ValueColumnName, nameof(ValueColumnName));
            if (!dataTable.Columns.Contains(ValueColumnName))
                return new SelectorOutput { OutputValue = null, HasWarning = true, WarningMessage = $"The output of block with title: {block.Title} does not contain a column with name: {ValueColumnName}" };

            // Labels are compared by their interpolated text, so an int cell 5 matches LabelName
            // "5". Field<object> turns a database null into null, which formats as "", so an empty
            // label text matches empty cells. A null LabelName never matches, because "" is not
            // equal to null.
            var rows = dataTable.AsEnumerable().Select(row => new { row, labelValue = row.Field<object>(LabelColumnName) }).Where(b => $"{b.labelValue}" == LabelName).Select(b => b.row);
            // Only the first matching row is used. Duplicate labels are screened out only when the
            // label column is chosen through IsColumnValidAsLabelColumn, not here.
            var foundRow = rows.FirstOrDefault();
            if (foundRow == null)
                return new SelectorOutput { OutputValue = null, HasWarning = true, WarningMessage = $"The output of block with title: {block.Title} does not contain a label with the value: {LabelName} in the column: {LabelColumnName}" };

            var output = new SelectorOutput
            {
                OutputValue = foundRow[ValueColumnName]
            };
            // Unlike the other selectors, a null FormatText is allowed here and simply leaves out
            // the option.
            if (FormatText != null)
            {
                output.ExtraOptions.Add("FormatText", FormatText);
            }

            return output;
        }

        /// <summary>
        /// Keeps the table's column order and includes each column that passes
        /// IsColumnValidAsLabelColumn.
        /// </summary>
        public static string[] GetValidLabelColumnNames(DataTable dataTable)
        {
            var returnList = new List<string>();

            foreach (DataColumn dataColumn in dataTable.Columns)
            {
                if (IsColumnValidAsLabelColumn(dataTable, dataColumn.ColumnName))
                {
                    returnList.Add(dataColumn.ColumnName);
                }
            }

            return returnList.ToArray();
        }

        public static bool IsColumnValidAsLabelColumn(DataTable dataTable, string labelColumnName)
        {
            if (!dataTable.Columns.Contains(labelColumnName))
                return false;
            var column = dataTable.Columns[labelColumnName];

            if (column == null)
                return false;

            // Only string, bool, int, long and DateTime columns qualify, and their text forms must
            // also be unique across all rows.
            if ((column.DataType == typeof(string) || column.DataType == typeof(bool) || column.DataType == typeof(int) || column.DataType == typeof(long) || column.DataType == typeof(DateTime)) && IsUniqueLabelColumnName(dataTable, labelColumnName))
                return true;
            return false;
        }

        private static bool IsUniqueLabelColumnName(DataTable dataTable, string labelColumnName)
        {
            if (!dataTable.Columns.Contains(labelColumnName))
                return false;
            // Uniqueness is judged on the same interpolated text that Select compares, which uses
            // the current culture. Two DateTime values that differ only in milliseconds can format
            // alike and then count as duplicates. An empty table gives 0 == 0 and passes.
            var list = dataTable.AsEnumerable().Select(row => new { row, labelValue = row.Field<object>(labelColumnName) }).Select(b => new { b, textValue = $"{b.labelValue}" }).Select(b => b.textValue).ToArray();
            var count = list.Length;
            var uniqueCount = list.Distinct().Count();
            return count == uniqueCount;
        }

        /// <summary>
        /// Every column except the label column is offered, with no check on its type.
        /// </summary>
        public static string[] GetValidValueColumnNames(DataTable dataTable, string labelColumnName)
        {
            var returnList = new List<string>();

            foreach (DataColumn dataColumn in dataTable.Columns)
            {
                if (dataColumn.ColumnName != labelColumnName)
                {
                    returnList.Add(dataColumn.ColumnName);
                }
            }

            return returnList.ToArray();
        }


        public override string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }

        /// <summary>
        /// Properties missing from the JSON come back as defaults on the new instance and overwrite
        /// the current values, for example a TableIndex of 0.
        /// </summary>
        public override void LoadSettingsFromText(string text)
        {
            var newSelector = JsonConvert.DeserializeObject<SelectorSingleValueFromLabel>(text);
            if (newSelector != null)
            {
                FormatText = newSelector.FormatText;
                TableIndex = newSelector.TableIndex;

                DefaultPanelSize = newSelector.DefaultPanelSize;
                DefaultPanelType = newSelector.DefaultPanelType;

                LabelColumnName = newSelector.LabelColumnName;
                LabelName = newSelector.LabelName;
                ValueColumnName = newSelector.ValueColumnName;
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
            // At least two columns are needed, one for the label and one for the value.
            if (table.Columns.Count < 2)
                return false;
            return true;
        }
    }
}
