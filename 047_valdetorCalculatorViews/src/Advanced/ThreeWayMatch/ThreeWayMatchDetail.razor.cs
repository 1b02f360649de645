/*
 * Fills a grid of three-way-match mismatch rows for one result type and opens case detail when a
 * row is clicked. OnInitialized runs only when Calculator, Result, SuperLog and Type are all set.
 * It fixes MappedCaseIdColumnName before building the column list and the DataTable schema, then
 * LoadData fills the rows. The fixed columns come first, followed by every non-hidden case-table
 * column. HandleRowClicked and HandleCloseDialog toggle ShowCaseData and SelectedCaseRow as a
 * pair.
 */
namespace valdetor.CalculatorViews.Advanced.ThreeWayMatch
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Dynamic;
    using BlockViews.CommonViews;
    using Engine.Blocks;
    using Engine.FilterAndCalculator.Calculators.Advanced;
    using Engine.FilterAndCalculator.Calculators.ShowData;
    using Engine.Model.Super;
    using Engine.Types;
    using Microsoft.AspNetCore.Components;
    using Microsoft.Extensions.Logging;
    using Shared.Services;
    using Super.Components.Dialog;
    using Super.Components.Grid;
    using Super.Components.Grid.SuperDataTable;

    public partial class ThreeWayMatchDetail
    {
        [Inject]
        private ILogger<ThreeWayMatchDetail> Log { get; set; }

        [Inject]
        private MessageService MessageService { get; set; }

        [Parameter]
        public Calculator3WayMatch Calculator { get; set; }

        [Parameter]
        public SuperLog SuperLog { get; set; }

        [Parameter]
        public ThreeWayMatchResult Result { get; set; }

        [Parameter]
        public BaseBlock Block { get; set; }

        [Parameter]
        public string Type { get; set; }

        [Parameter]
        public string FilterValue { get; set; }

        /// <summary>
        /// Caps how many mismatch rows LoadData copies into GridData; the default of 20 keeps at
        /// most 20 rows.
        /// </summary>
        [Parameter]
        public int MaxRows { get; set; } = 20;

        public bool ShowCaseData { get; set; }

        public SuperCaseRow SelectedCaseRow { get; set; }

        private List<ExpandoObject> Data { get; set; }

        private List<string> Tools { get; set; }

        public List<string> ContextMenu { get; set; }

        private List<string> ColumnNames { get; set; }

        /// <summary>
        /// Set in OnInitialized before GetColumnNames and InitializeGridData, since both use it as
        /// the first column name.
        /// </summary>
        public string MappedCaseIdColumnName { get; private set; }

        private string FilterCol { get; set; } = "Text";

        private bool AllowExcelExport { get; set; } = true;

        private bool AllowPagging { get; set; } = true;

        private bool AllowSelection { get; set; } = true;

        private bool AllowFiltering { get; set; } = true;

        private bool AllowResizing { get; set; } = true;

        private bool AutoFit { get; set; } = true;

        public DataTable GridData { get; private set; }

        /// <summary>
        /// The method sets the threeWayMatchResult values, the calculator and the values of the tools.
        /// </summary>
        protected override void OnInitialized()
        {
            try
            {
                // If any of these is null, nothing is built, and GridData, Data and ColumnNames
                // stay null.
                if (Calculator != null && Result != null && SuperLog != null && Type != null)
                {
                    Tools = new List<string>();
                    ContextMenu = new List<string> { "Copy" };
                    // initialising the values for the Tools that will be present in the grid 
                    Tools.Add("Search");
                    Tools.Add("ExcelExport");
                    MappedCaseIdColumnName = "CaseID";
                    // ColumnNames must list the same names in the same order as the columns
                    // InitializeGridData adds; both loops skip hidden case columns for that
                    // reason.
                    ColumnNames = GetColumnNames();
                    Data = new List<ExpandoObject>();
                    InitializeGridData();
                    LoadData();
                }

            }
            catch (Exception e)
            {
                // Any failure is logged with the type and method name and shown to the user, so
                // initialization never throws out of the component.
                Log.LogError(e, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                MessageService.ShowError(e);
            }
        }

        private void InitializeGridData()
        {
            // DataTable column names must be unique, so an activity name equal to "Text",
            // "Difference" or a case column name throws here, and OnInitialized reports it.
            GridData = new DataTable();
            // adds columns for the grid display
            GridData.Columns.Add(new DataColumn(MappedCaseIdColumnName));
            GridData.Columns.Add(new DataColumn("Text"));
            // each activity is a column in this calculator
            GridData.Columns.Add(new DataColumn(Calculator.Activity1Name));
            GridData.Columns.Add(new DataColumn(Calculator.Activity2Name));
            GridData.Columns.Add(new DataColumn(Calculator.Activity3Name));
            GridData.Columns.Add(new DataColumn("Difference"));
            SuperTable caseTable = SuperLog.CaseTable;
            // adds columns that are not hidden in SuperLog
            foreach (SuperColumn c in caseTable.ColumnList)
            {
                if (!c.Hidden)
                {
                    GridData.Columns.Add(new DataColumn(c.ColumnName));
                }
            }
        }

        public void HandleRowClicked(GridSelectionResult args)
        {
            try
            {
                if (args != null)
                {
                    DataRow row = args.Row;
                    if (row != null)
                    {
                        // The cell value is formatted through interpolation, so a null or DBNull
                        // cell gives an empty id string.
                        string id = $"{row[ "CaseId" ]}";
                        CalculatorBlock cb = new CalculatorBlock()
                        {
                            Calculator = new CalculatorShowCaseData(id),
                            ParentBlock = Block

                        };
                        // Executing the block with a fresh Guid fills its OutputData with the case
                        // data for the id above.
                        cb.Execute(Guid.NewGuid());

                        // If the output is not a CalculatorOutputCaseRow, the cast gives null and
                        // the next line throws; the catch below then logs the error and shows it.
                        CalculatorOutputCaseRow caseRowOutput = cb.OutputData as CalculatorOutputCaseRow;
                        SelectedCaseRow = caseRowOutput.CaseRow;

                        ShowCaseData = true;
                    }
                }
            }
            catch (Exception e)
            {
                Log.LogError(e, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");

                MessageService.ShowError(e);
            }
        }
        /// <summary>
        /// Clears both values that HandleRowClicked set, so the next click starts with no stale
        /// case row.
        /// </summary>
        public void HandleCloseDialog()
        {
            ShowCaseData = false;
            SelectedCaseRow = null;
        }


        private void LoadData()
        {
            // adds limits for the number of rows that should display (to prevent performance issues)
            int n = 0;

            // splits list filter to the correct list (Values or Quantities)
            ThreeWayRow[] rows = Type.Equals("Value") ? Result.WrongValues : Result.WrongQuantities;
            // Type must be exactly "Value" (case-sensitive) to pick WrongValues; any other string
            // selects WrongQuantities.
            foreach (ThreeWayRow row in rows)
            {
                DataRow dataRow = CreateDetailRow(row);

                GridData.Rows.Add(dataRow);
                n++;

                // The check comes after the add, so MaxRows 20 with 50 mismatches adds 20 rows,
                // but MaxRows 0 still adds one row.
                if (n >= MaxRows)
                {
                    break;
                }
            }
        }
        private DataRow CreateDetailRow(ThreeWayRow row)
        {
            // NewRow uses GridData's schema but is not part of the table until LoadData calls
            // Rows.Add.
            DataRow newRow = GridData.NewRow();
            newRow[ MappedCaseIdColumnName ] = row.CaseRow.CaseIdString;
            newRow[ "Text" ] = row.WrongTextName;
            newRow[ Calculator.Activity1Name ] = row.Value1;
            newRow[ Calculator.Activity2Name ] = row.Value2;
            newRow[ Calculator.Activity3Name ] = row.Value3;
            newRow[ "Difference" ] = row.WrongValue;

            // formats extra context columns for grid display
            SuperTable caseTable = SuperLog.CaseTable;
            foreach (SuperColumn col in caseTable.ColumnList)
            {
                if (!col.Hidden)
                {
                    // Formatting with "{0}" turns a null case value into an empty string. Skipping
                    // hidden columns matches InitializeGridData, so every name assigned here
                    // exists in the table.
                    newRow[ col.ColumnName ] = string.Format("{0}",
                        row.CaseRow.GetValue(col.ColumnName));
                }
            }
            return newRow;
        }
        private List<string> GetColumnNames()
        {
            // The order here must match InitializeGridData, since both describe the same grid
            // columns.
            List<string> colNames = new List<string> { MappedCaseIdColumnName, "Text", Calculator.Activity1Name, Calculator.Activity2Name, Calculator.Activity3Name, "Difference" };
            // adds columns that are not hidden in SuperLog
            SuperTable caseTable = SuperLog.CaseTable;
            foreach (SuperColumn c in caseTable.ColumnList)
            {
                if (!c.Hidden)
                {
                    colNames.Add(c.ColumnName);
                }
            }
            return colNames;
        }
    }
}
