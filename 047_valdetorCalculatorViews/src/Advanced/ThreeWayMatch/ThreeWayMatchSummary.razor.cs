namespace valdetor.CalculatorViews.Advanced.ThreeWayMatch
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Dynamic;
    using System.Globalization;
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

    public partial class ThreeWayMatchSummary
    {
        [Inject]
        private ILogger<ThreeWayMatchSummary> Log { get; set; }

        [Inject]
        private MessageService MessageService { get; set; }

        [Parameter]
        public Calculator3WayMatch Calculator { get; set; }

        [Parameter]
        public ThreeWayMatchResult Result { get; set; }

        [Parameter]
        public string Type { get; set; }

        [Parameter]
        public BaseBlock Block { get; set; }

        [Parameter]
        public SuperLog SuperLog { get; set; }

        private List<ExpandoObject> Data { get; set; }

        private List<string> Tools { get; set; }

        public List<string> ContextMenu { get; set; }

        private bool IsDetailDialogVisible { get; set; }

        private string WrongTextCol { get; set; }

        private string FilterValue { get; set; }

        private bool AllowExcelExport { get; set; } = true;

        private bool AllowPagging { get; set; } = true;

        private bool AllowSelection { get; set; } = true;

        private bool AllowFiltering { get; set; } = true;

        private bool AllowResizing { get; set; } = true;

        private bool AutoFit { get; set; }

        private List<string> ColumnNames { get; set; }

        public DataTable GridData { get; private set; }

        /// <summary>
        /// The method is called when the component parameters are set. It initializes the calculator,
        /// threeWayMatchResult values, and the values of the tools.
        /// </summary>
        protected override void OnParametersSet()
        {
            try
            {
                // The table is rebuilt on every parameter update, so the summary always reflects
                // the current Result and Type.
                if (Calculator != null && Result != null && Type != null)
                {
                    InitializeProperties();

                    // WrongTextCol is the column read when a summary row is clicked
                    WrongTextCol = ColumnNames[ 0 ];

                    Tools = new List<string>();
                    ContextMenu = new List<string> { "Copy" };
                    // initializing the value for the Tools that can be present in the grid. 
                    Tools.Add("Search");
                    Tools.Add("ExcelExport");
                }
            }
            catch (Exception e)
            {
                Log.LogError(e, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");

                MessageService.ShowError(e);
            }
        }

        private void InitializeProperties()
        {
            ColumnNames = GetColumnNames();
            Data = new List<ExpandoObject>();
            // The columns must be created before LoadData, because CreateSummaryRow fills cells by
            // position.
            InitializeDataTable();
            LoadData();
        }

        private void InitializeDataTable()
        {
            // columns are created rather than values because this assigns the columns but necessitates a manual insertion
            GridData = new DataTable();
            foreach (string s in ColumnNames)
            {
                GridData.Columns.Add(new DataColumn(s));
            }
        }

        private void LoadData()
        {
            List<string> colNames = GetColumnNames();

            // 4 type of summaries are created so the maximum count is 4
            for( int i = 0; i < 4 ; i++)
            {
                // splits list filter to the correct threeWayMatch list (Values or Quantities)
                ThreeWaySummary summary = Type.Equals("Value") ? Result.SummaryValues[ i ] : Result.SummaryQuantities[ i ];
                // Each summary becomes one grid row, so the grid always has exactly four rows.
                DataRow row = CreateSummaryRow(summary, colNames);
                GridData.Rows.Add(row);
            }
        }

        private DataRow CreateSummaryRow(ThreeWaySummary summary, List<string> colNames)
        {
            // The positions 0 to 5 follow the order of GetColumnNames: text, count, difference
            // total, then activities 1 to 3. Reordering either side misaligns the columns.
            DataRow newRow = GridData.NewRow();
            // adds text
            newRow[ 0 ] = summary.WrongText;
            // adds count
            newRow[ 1 ] = summary.Count;
            // adds abs difference
            newRow[ 2 ] = summary.AbsDifferenceSummary;
            // adds abs values for activities
            newRow[ 3 ] = summary.AbsSummary1;
            newRow[ 4 ] = summary.AbsSummary2;
            newRow[ 5 ] = summary.AbsSummary3;

            return newRow;
        }
        private string GetFormattedValue(double d)
        {
            // The comparison is ordinal and case-sensitive. Only "Value" gets currency formatting.
            // For example, 1234.5 shows as $1,234.50, while quantities show as 1,234.50 in the
            // current culture.
            if (Type.Equals("Value"))
            {
                // uses CultureInfo US to always have the symbol $ on display
                return d.ToString("C2",
                    new CultureInfo("en-US"));
            }
            else
            {
                return string.Format("{0:n2}", d);
            }
        }
        /// <summary>
        /// gets the column names for the summary grid (from which 4 summaries will be generated)
        /// </summary>
        private List<string> GetColumnNames()
        {
            // The count header depends on Type. For example, "Value" produces "Value Count".
            return new List<string> { "Wrong Text", Type + " Count", "Difference Total", Calculator.Activity1Name, Calculator.Activity2Name, Calculator.Activity3Name };
        }

        private void HandleOnCellClick(GridSelectionResult args)
        {
            try
            {
                if (args != null)
                {
                    // The text is read by column name rather than from the clicked cell, so
                    // clicking any cell in a row opens that row's group.
                    string text = ($"{args.Row[ WrongTextCol ]}");

                    // A row with empty text opens nothing, because the detail view needs a
                    // non-empty FilterValue to render.
                    if (!string.IsNullOrEmpty(text))
                    {
                        FilterValue = text;
                        IsDetailDialogVisible = true;
                    }
                }
            }
            catch (Exception e)
            {
                Log.LogError(e, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                MessageService.ShowError(e);
            }
        }
        public void HandleCloseDialog()
        {
            IsDetailDialogVisible = false;
            // An empty FilterValue also fails the detail view's render check, so its content is
            // hidden until the next click.
            FilterValue = string.Empty;
        }
    }
}
