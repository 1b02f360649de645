/*
 * Copies chosen columns of a table made by an earlier notebook block into a new table, which can
 * be sorted and limited in row count. Calculate ignores the case view passed to it. It asks
 * QueryNotebook for the table at TableIndex of the block InputBlockId, keeps only those
 * ColumnNames the table has, and lets CreateTable copy the rows. An unset setting, an unset
 * notebook, an absent table or no matching column each gives an empty table with no columns
 * instead of an error. The settings round-trip as JSON without the notebook reference.
 */
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using valdetor.SuperLogging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Info
{
    /// <summary>
    /// this calculator does not get executed directly
    /// the settings are used in the notebook model
    /// </summary>
    public class CalculatorSelectData : CalculatorBase, ICalculator<CalculatorOutputBase>, INeedNotebook
    {
        public event CalculateProgressChangedEventHandler ProgressEvent;

        /// <summary>
        /// The Guid of the previous calculator block
        /// </summary>
        public Guid InputBlockId { get; set; }

        /// <summary>
        /// Position of the wanted table among the input block's tables; null makes Calculate return
        /// an empty table and GetSourceColumnNames return no columns.
        /// </summary>
        public int? TableIndex { get; set; }

        /// <summary>
        /// Order here sets the output column order; names the source table lacks are dropped
        /// without notice.
        /// </summary>
        public string[] ColumnNames { get; set; }

        /// <summary>
        /// Null copies every row; the cap is checked only after a row is added, so a value of 0
        /// still yields one row when the source has any.
        /// </summary>
        public int? MaxRows { get; set; } = null;

        /// <summary>
        /// Ignored when null, when its column name is empty, or when the source table has no such
        /// column.
        /// </summary>
        public SortColumn SortBy { get; set; }

        /// <summary>
        /// Left out of the saved JSON and not copied by LoadSettingsFromText, so the notebook must
        /// be assigned separately before Calculate or the source-table getters can return data.
        /// </summary>
        [JsonIgnore]
        public IQueryNotebook QueryNotebook { get; set; }

        public string ToEnglish(SuperCaseView caseView)
        {
            return null;
        }

        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }

        /// <summary>
        /// Perform the calculation and return the result
        /// </summary>
        /// <param name="caseView">The caseview with the data where the calculator should be run against</param>
        /// <returns>The result as a calculator result</returns>
        public CalculatorOutputBase Calculate(SuperCaseView caseView)
        {
            if (ColumnNames == null || !TableIndex.HasValue)
            {
                return EmptyTable();
            }

            // The data comes from the notebook, not from caseView.
            var resultTable = GetTableFromPreviousCalculator(TableIndex.Value);
            if (resultTable == null)
            {
                return EmptyTable();
            }

            // find the set of columns
            var usedColumnNames = new List<string>();
            foreach (var columnName in ColumnNames)
            {
                if (resultTable.Columns.Contains(columnName))
                {
                    usedColumnNames.Add(columnName);
                }
            }

            if (usedColumnNames.Count == 0)
            {
                return EmptyTable();
            }

            // Progress is reported only once the table is built, and a failing progress handler is
            // logged and swallowed so it cannot discard the finished result.
            DataTable table = CreateTable(resultTable, usedColumnNames);
            try
            {
                ProgressEvent?.Invoke(100);
            }
            catch (Exception exception)
            {
                Log.Error(exception, exception.Message ?? "");
            }

            return new CalculatorOutputBase(GetType().Name ?? "", null, table);
        }

        /// <summary>
        /// Gives a named table with no columns and no rows.
        /// </summary>
        private CalculatorOutputBase EmptyTable()
        {
            var table = new DataTable("CalculatorSelectData");
            return new CalculatorOutputBase(GetType().Name ?? "", null, table);
        }

        /// <summary>
        /// A null return signals "no data" to every caller in this class.
        /// </summary>
        private DataTable GetTableFromPreviousCalculator(int tableIndex)
        {
            if (QueryNotebook != null)
            {
                return QueryNotebook.GetCalculatorDataTableByIndex(InputBlockId, tableIndex);
            }

            return null;
        }

        private DataTable
            CreateTable(DataTable sourceTable, List<string> usedColumnNames)
        {
            // New columns take the name, data type and caption of the source columns, so values
            // copy across without conversion.
            var table1 = new DataTable("CalculatorSelectData");

            foreach (var columnName in usedColumnNames)
            {
                var column = sourceTable.Columns[columnName];
                if (column != null)
                {
                    var column1 = new DataColumn()
                    {
                        ColumnName = column.ColumnName,
                        DataType = column.DataType,
                        Caption = column.Caption
                    };
                    table1.Columns.Add(column1);
                }
            }

            // The DataView sorts for reading only and leaves the source table's own row order
            // untouched; a sort string looks like "Amount DESC".
            var dataView = new DataView(sourceTable);
            // The sort column must exist in the source table but need not be one of the selected
            // columns.
            if (SortBy != null && !string.IsNullOrEmpty(SortBy.ColumnName) && sourceTable.Columns.Contains(SortBy.ColumnName))
            {
                dataView.Sort = SortBy.ColumnName;
                if (SortBy.SortOrder == SortOrderEnum.Descending)
                {
                    dataView.Sort += " DESC";
                }
                else
                {
                    dataView.Sort += " ASC";
                }
            }

            int count = 0;
            foreach (DataRowView inputRow in dataView)
            {
                var row = table1.NewRow();
                foreach (var columnName in usedColumnNames)
                {
                    if (columnName != null)
                    {
                        row[columnName] = inputRow[columnName];
                    }
                }
                table1.Rows.Add(row);

                count++;
                // With MaxRows 3 and 10 source rows, rows 1 to 3 are added, count reaches 3 and
                // the loop stops.
                if (MaxRows != null)
                {
                    if (count >= MaxRows.Value)
                    {
                        break;
                    }
                }
            }

            return table1;
        }

        /// <summary>
        /// Validate to make sure the settings are correct for the current caseViews.  If the settings are invalid then return false
        /// </summary>
        /// <param name="caseView">The caseview that gets checked</param>
        /// <returns>The true if the calculator is valid</returns>
        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            return new CalculatorResult(BlockResultTypeEnum.Success);
        }

        /// <summary>
        /// Lists every column of the input table whatever ColumnNames holds, as the table's own
        /// DataColumn objects; an unset TableIndex or an absent table gives an empty array.
        /// </summary>
        public DataColumn[] GetSourceColumnNames()
        {
            var resultList = new List<DataColumn>();
            if (TableIndex.HasValue)
            {
                var sourceTable = GetTableFromPreviousCalculator(TableIndex.Value);
                if (sourceTable != null)
                {
                    foreach (DataColumn dataColumn in sourceTable.Columns)
                    {
                        resultList.Add(dataColumn);
                    }
                }

                return resultList.ToArray();
            }
            else
            {
                return new DataColumn[0];
            }
        }

        public DataTable GetSourceTable()
        {
            if (TableIndex.HasValue)
            {
                return GetTableFromPreviousCalculator(TableIndex.Value);
            }

            return null;
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }

        /// <summary>
        /// Copies only the five listed settings, so QueryNotebook is kept; JSON that deserializes
        /// to null leaves the current settings as they are.
        /// </summary>
        public void LoadSettingsFromText(string text)
        {
            var jsonLoaded = JsonConvert.DeserializeObject<CalculatorSelectData>(text);

            if (jsonLoaded != null)
            {
                InputBlockId = jsonLoaded.InputBlockId;
                TableIndex = jsonLoaded.TableIndex;
                ColumnNames = jsonLoaded.ColumnNames;
                SortBy = jsonLoaded.SortBy;
                MaxRows = jsonLoaded.MaxRows;
            }
        }
    }
}
