/*
 * Builds a preview table of chosen log attributes, sorted and capped at MaxRows, along with a case
 * view limited to the rows shown. CreateTable works in one of two modes. If any chosen column is
 * an event attribute, each row is an event and case attributes are read from the event's case;
 * otherwise each row is a case. ValidateAndSuggest makes a JSON copy of the settings and repairs
 * its column names against the log's visible columns. It then repairs the sort column against
 * those repaired names and returns the copy as JSON. RunCustomExport fills an Excel template held
 * in the settings with a title, a user name and a data table.
 */
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.FilterAndCalculator.Helpers;
using valdetor.Engine.Helpers;
using valdetor.Engine.IO.Excel;
using valdetor.Engine.Model;
using valdetor.Engine.Model.English;
using valdetor.Engine.Model.Super;
using valdetor.SuperLogging;
using valdetor.Types;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Info
{
    /// <summary>
    /// this calculator does not get executed directly
    /// the settings are used in the notebook model
    /// </summary>
    public class CalculatorShowData : CalculatorBase, ICalculator<CalculatorOutputBase>
    {
        public event CalculateProgressChangedEventHandler ProgressEvent;

        /// <summary>
        /// Looked up in caseView.Log; unknown names are skipped when building the table and the
        /// text, and null makes Calculate throw.
        /// </summary>
        public string[] CaseColumnNames { get; set; }

        /// <summary>
        /// Default 100; ToEnglish mentions the limit only when it differs from this default.
        /// </summary>
        public int MaxRows { get; set; } = 100;

        public SortColumn SortBy { get; set; }

        /// <summary>
        /// Serialized with the other settings, so the template bytes travel inside the saved
        /// settings text.
        /// </summary>
        public CustomExport CustomExportSettings { get; set; }

        public string ToEnglish(SuperCaseView caseView)
        {
            // No text is produced until columns are configured.
            if (CaseColumnNames == null)
            {
                return null;
            }

            var caseColumns = new List<SuperColumn>();
            foreach (var columnName in CaseColumnNames)
            {
                if (caseView.Log.HasColumn(columnName))
                {
                    var column = caseView.Log.GetColumn(columnName);
                    if (column != null)
                    {
                        caseColumns.Add(column);
                    }
                }
            }

            var stringBuilder = new StringBuilder();
            foreach (var superColumn in caseColumns)
            {
                if (stringBuilder.Length > 0)
                {
                    stringBuilder.Append(", ");
                }

                stringBuilder.Append(superColumn.ShowAttributeName());
            }

            // With MaxRows 20 this gives " and show only the first 20 rows".
            string maxRowMessage = null;
            if (MaxRows != 100)
            {
                maxRowMessage = $" and show only the first {MaxRows} rows";
            }

            string sortMessage = null;
            if (SortBy != null)
            {
                // The sort is described only when its column is one of the shown columns, although
                // CreateTable will sort by any column the log has. With two columns A and B, a
                // descending sort on B and MaxRows 20 the text is "show attributes A, B sorted by
                // B Descending and show only the first 20 rows", where A and B are the
                // ShowAttributeName results.
                var superColumn = caseColumns.Where(p => p.ColumnName == SortBy.ColumnName)
                    .FirstOrDefault();
                if (superColumn != null)
                {
                    sortMessage = $" sorted by {superColumn.ShowAttributeName()} {SortBy.SortOrder}";
                }
            }

            return $"show attributes {stringBuilder}{sortMessage}{maxRowMessage}";
        }

        /// <summary>
        /// Requires CustomExportSettings and its BinaryData, else throws ValdetorEngineException.
        /// Only the first sheet of the template is used: "#USER#" and "#TITLE#" get the given
        /// strings and "#DATA#" gets the table rows, and the workbook is returned as bytes.
        /// </summary>
        public byte[] RunCustomExport(DataTable table, string calculatorTitle, string userName)
        {
            if (CustomExportSettings == null)
            {
                throw new ValdetorEngineException("CustomExportSettings is null");
            }

            if (CustomExportSettings.BinaryData == null)
            {
                throw new ValdetorEngineException("CustomExportSettings.BinaryData is null");
            }

            var excelReader = new ExcelReader();
            ValdetorExcelWorkBook book = ValdetorExcelWorkBook.LoadFromBinary(CustomExportSettings.BinaryData);

            var sheet = book.GetFirstSheet();
            sheet.ReplaceData("#USER#", userName);
            sheet.ReplaceData("#TITLE#", calculatorTitle);

            sheet.MergeData("#DATA#", table);

            return book.SaveAsBinary();
        }

        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            // An empty column list fails at once, before any name lookup.
            if (CaseColumnNames == null || !CaseColumnNames.Any())
            {
                return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.InvalidSettings,
                    "CaseColumnNames can't be empty");
            }

            var retVal = new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.Success);
            // The save-then-load round trip gives an independent copy, so suggestions never change
            // this instance's settings.
            var suggestedOperator = new CalculatorShowData();
            suggestedOperator.LoadSettingsFromText(SaveSettingsToString());

            // Must run before SuggestSortBy, which checks the sort column against the names
            // repaired here and returns early if this step set an error on retVal.
            SuggestCaseColumnNames(caseView, suggestedOperator, retVal);

            SuggestSortBy(caseView, suggestedOperator, retVal);

            retVal.SuggestedOperatorSettings = suggestedOperator.SaveSettingsToString();

            return retVal;
        }

        private void SuggestCaseColumnNames(SuperCaseView caseView, CalculatorShowData suggestedOperator,
            ValidationAndSuggestionReturn retVal)
        {
            // Only columns that are not hidden count as valid candidates.
            var validColumns = GetValidColumns(caseView);
            var suggestionResult =
                NameSuggestionHelper.SuggestColumn(CaseColumnNames, validColumns, nameof(CaseColumnNames));

            if (!suggestionResult.HasError)
            {
                if (suggestionResult.ValueWasChanged)
                {
                    foreach (var changedText in suggestionResult.SuggestionText)
                    {
                        retVal.AddChangedText(changedText);
                    }
                }

                // On success the suggested names replace the copy's list even when nothing
                // changed.
                suggestedOperator.CaseColumnNames = suggestionResult.SuggestedItem.Select(a => a.ColumnName)
                    .ToArray();
            }
            else
            {
                // On error the copy keeps its original names and retVal carries the error result
                // and message.
                retVal.ChangeResult(suggestionResult.Result, suggestionResult.ErrorMessage);
            }
        }

        private void SuggestSortBy(SuperCaseView caseView, CalculatorShowData suggestedOperator,
            ValidationAndSuggestionReturn retVal)
        {
            if (!retVal.Success)
            {
                return;
            }

            // With no sort configured there is nothing to repair, and the copy keeps its loaded
            // SortBy.
            if (SortBy == null || SortBy.ColumnName == null)
            {
                return;
            }

            try
            {
                // The sort column has to be one of the repaired display columns. The query is
                // deferred, so a failing GetColumn call is raised while SuggestColumn enumerates
                // it and lands in the catch below.
                IEnumerable<SuperColumn> validColumns = suggestedOperator.CaseColumnNames
                    .Select(colName => caseView.Log.GetColumn(colName));

                var sortByColumnResult =
                    NameSuggestionHelper.SuggestColumn(SortBy.ColumnName, validColumns, "SortBy.ColumnName");

                if (!sortByColumnResult.HasError)
                {
                    if (sortByColumnResult.ValueWasChanged)
                    {
                        retVal.AddChangedText(sortByColumnResult.SuggestionText);
                    }

                    // Keeps the sort order loaded into the copy, which matches this instance's
                    // order, and falls back to Ascending only when the copy has no SortBy.
                    suggestedOperator.SortBy = new SortColumn()
                    {
                        ColumnName = sortByColumnResult.SuggestedItem.ColumnName,
                        SortOrder = suggestedOperator.SortBy?.SortOrder ?? SortOrderEnum.Ascending
                    };
                }
                else
                {
                    retVal.ChangeResult(sortByColumnResult.Result, sortByColumnResult.ErrorMessage);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "[CalculatorShowData] exception while trying to suggest 'SortBy'.");
                // After any failure the sort falls back to the first display column, ascending,
                // and retVal stays unchanged. An empty or null column list gives a null column
                // name.
                suggestedOperator.SortBy = new SortColumn
                {
                    ColumnName = suggestedOperator.CaseColumnNames?.FirstOrDefault(),
                    SortOrder = SortOrderEnum.Ascending
                };
            }
        }

        /// <summary>
        /// Perform the calculation and return the result
        /// </summary>
        /// <param name="caseView">The caseview with the data where the calculator should be run against</param>
        /// <returns>The result as a calculator result</returns>
        public CalculatorOutputBase Calculate(SuperCaseView caseView)
        {
            // The empty-list case is not rejected here; it yields a table holding only the CaseRow
            // column.
            if (CaseColumnNames == null)
            {
                throw new ValdetorEngineException("CaseColumnNames cannot be null");
            }

            (DataTable dataTable, SuperCaseView caseView) dataTableResult = CreateTable(caseView);

            var table1 = dataTableResult.dataTable;
            var caseview = dataTableResult.caseView;
            try
            {
                ProgressEvent?.Invoke(100);
            }
            catch (Exception exception)
            {
                Log.Error(exception, exception.Message ?? "");
            }

            // The output carries the reduced case view, which holds only the rows shown, in place
            // of the input view.
            return new CalculatorOutputBase(GetType().Name ?? "", null, table1) { OutputCaseView = caseview };
        }

        private (DataTable dataTable, SuperCaseView caseView)
            CreateTable(SuperCaseView caseView)
        {
            if (CaseColumnNames == null)
            {
                throw new ApplicationException("CaseColumnNames == null");
            }

            var table1 = new DataTable("CalculatorShowData");

            // A single event column is enough to switch the whole table to one row per event.
            bool showsEventData = false;
            var caseColumns = new List<SuperColumn>();

            foreach (var columnName in CaseColumnNames)
            {
                if (caseView.Log.HasColumn(columnName))
                {
                    var column = caseView.Log.GetColumn(columnName);
                    if (column != null)
                    {
                        if (column.Source == SourceEnum.Event)
                        {
                            showsEventData = true;
                        }

                        caseColumns.Add(column);
                    }
                }
            }

            // Columns follow the order of CaseColumnNames, with CLR types mapped by TypeHelper
            // from each attribute's data type.
            foreach (var superColumn in caseColumns)
            {
                var column1 = new DataColumn()
                {
                    ColumnName = superColumn.ColumnName,
                    DataType = TypeHelper.GetType(superColumn.DataType),
                    Caption = superColumn.DisplayName
                };
                table1.Columns.Add(column1);
            }

            // Every table gets this extra column holding the source case object. It is typed
            // object so it can hold that row, and it carries a "Hidden" extended property.
            var columnCaseRow = new DataColumn()
            {
                ColumnName = "CaseRow",
                DataType = typeof(object)
            };
            columnCaseRow.ExtendedProperties.Add("Hidden", true);

            table1.Columns.Add(columnCaseRow);

            if (showsEventData)
            {
                IEnumerable<SuperEventRow> eventRows = null;
                // Sorting needs the column to exist in the log; an order other than Ascending or
                // Descending leaves eventRows null, and the unsorted fallback below is used.
                if (SortBy != null && !string.IsNullOrEmpty(SortBy.ColumnName) &&
                    caseView.Log.HasColumn(SortBy.ColumnName))
                {
                    if (SortBy.SortOrder == SortOrderEnum.Ascending)
                    {
                        // Take follows OrderBy, so the first MaxRows of the sorted sequence are
                        // kept; with 5000 events and MaxRows 100 all are sorted and the top 100
                        // stay.
                        eventRows = caseView.GetAllEvents()
                            .OrderBy(p => p.GetValue(SortBy.ColumnName))
                            .Take(MaxRows);
                    }
                    else if (SortBy.SortOrder == SortOrderEnum.Descending)
                    {
                        eventRows = caseView.GetAllEvents()
                            .OrderByDescending(p => p.GetValue(SortBy.ColumnName))
                            .Take(MaxRows);
                    }
                }

                if (eventRows == null)
                {
                    eventRows = caseView.GetAllEvents().Take(MaxRows);
                }

                // eventRows is a deferred LINQ query, so each enumeration repeats GetAllEvents and
                // any sort: inside GenerateCaseViewFromEventRows if it reads the rows, and again
                // in the loop below.
                SuperCaseView newCaseView = caseView.Log.GenerateCaseViewFromEventRows(eventRows, false);

                foreach (var eventRow in eventRows)
                {
                    var row = table1.NewRow();
                    foreach (var superColumn in caseColumns)
                    {
                        if (superColumn.ColumnName != null)
                        {
                            object value = null;
                            // Event attributes are read from the event itself and case attributes
                            // from its case; an event without a case leaves its case attributes
                            // empty.
                            if (superColumn.Source == SourceEnum.Event)
                            {
                                value = eventRow.GetValue(superColumn.ColumnName);
                            }
                            else if (eventRow.Case != null)
                            {
                                value = eventRow.Case.GetValue(superColumn.ColumnName);
                            }

                            // A null value is stored as DBNull.Value, the DataTable marker for a
                            // missing value.
                            if (value != null)
                            {
                                row[superColumn.ColumnName] = value;
                            }
                            else
                            {
                                row[superColumn.ColumnName] = DBNull.Value;
                            }
                        }
                    }

                    // Holds the event's case, so several event rows can point to the same case
                    // object.
                    row["CaseRow"] = eventRow.Case;
                    table1.Rows.Add(row);
                }

                return (table1, newCaseView);
            }
            else
            {
                IEnumerable<SuperCaseRow> resultRows = null;
                // In case mode the sort column is looked up in the case table rather than the
                // whole log, and unlike event mode there is no empty-name check before HasColumn.
                if (SortBy != null && caseView.CaseTable.HasColumn(SortBy.ColumnName))
                {
                    if (SortBy.SortOrder == SortOrderEnum.Ascending)
                    {
                        resultRows = caseView.Rows
                            .OrderBy(p => p.GetValue(SortBy.ColumnName))
                            .Take(MaxRows);
                    }
                    else if (SortBy.SortOrder == SortOrderEnum.Descending)
                    {
                        resultRows = caseView.Rows
                            .OrderByDescending(p => p.GetValue(SortBy.ColumnName))
                            .Take(MaxRows);
                    }
                }

                if (resultRows == null)
                {
                    resultRows = caseView.Rows
                        .Take(MaxRows);
                }

                // A new view over the same case table, limited to the rows shown.
                SuperCaseView newCaseView = new SuperCaseView(caseView.CaseTable, resultRows);

                foreach (var superCaseRow in resultRows)
                {
                    var row = table1.NewRow();
                    foreach (var superColumn in caseColumns)
                    {
                        if (superColumn.ColumnName != null)
                        {
                            var value = superCaseRow.GetValue(superColumn.ColumnName);
                            if (value != null)
                            {
                                row[superColumn.ColumnName] = value;
                            }
                            else
                            {
                                row[superColumn.ColumnName] = DBNull.Value;
                            }
                        }
                    }

                    row["CaseRow"] = superCaseRow;
                    table1.Rows.Add(row);
                }

                return (table1, newCaseView);
            }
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
        /// Gives the candidate columns that name suggestions are checked against, leaving out
        /// hidden ones.
        /// </summary>
        public static SuperColumn[] GetValidColumns(SuperCaseView caseView)
        {
            return caseView.Log.GetAllColumns()
                .Where(column => !column.Hidden)
                .ToArray();
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }

        /// <summary>
        /// Copies four settings; a MaxRows absent from the JSON comes back as 100 through the
        /// property initializer of the deserialized instance.
        /// </summary>
        public void LoadSettingsFromText(string text)
        {
            var jsonLoaded = JsonConvert.DeserializeObject<CalculatorShowData>(text);

            if (jsonLoaded != null)
            {
                CaseColumnNames = jsonLoaded.CaseColumnNames;
                SortBy = jsonLoaded.SortBy;
                MaxRows = jsonLoaded.MaxRows;
                CustomExportSettings = jsonLoaded.CustomExportSettings;
            }
        }
    }

    public class ColumnMapping
    {
        public string ColumnName { get; set; }

        public string FormattedName { get; set; }
    }

    /// <summary>
    /// Template settings read by RunCustomExport, where BinaryData holds the workbook bytes passed
    /// to ValdetorExcelWorkBook.LoadFromBinary.
    /// </summary>
    public class CustomExport
    {
        public string ButtonName { get; set; } = null;

        public byte[] BinaryData { get; set; } = null;
    }

    public class ExcelMergeHelper
    {
    }
}
