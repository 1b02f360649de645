/*
 * Shows a calculator block's case-outcome-by-category results as a sortable, exportable grid, and
 * opens case data from clicked cells. After the first render, a background task subscribes to the
 * block's executed event and loads the calculator, its output and first table, then triggers a
 * re-render. SetData reorders the columns, sets the default sort and the link styles, and runs
 * again after each later execution. A cell click flows from the grid through both
 * HandleOnLinkClicked overloads, which build a case view and publish it in a data dialog event.
 * Dispose removes the event subscription.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.FilterAndCalculator.Calculators.Advanced;
using valdetor.Engine.Model.Super;
using valdetor.Shared.Events;
using valdetor.Super.Components.Grid.SuperDataTable;
using valdetor.BlockViews;
using valdetor.Studio.Blazor.Grid;
using System.Collections.Generic;
using System.Data;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace valdetor.CalculatorViews.Advanced.CaseOutcomeByCategory
{
    /// <summary>
    /// Blazor component built in code rather than markup; it also takes part in the dashboard panel
    /// contract, although that contract is left empty here.
    /// </summary>
    public class CalculatorCaseOutcomeByCategoryDisplay : valdetor.BlockViews.ValdetorViewBase, ICalculatorDashboardPanel, IDisposable
    {
        /// <summary>
        /// Gets the calculator being displayed.
        /// </summary>
        /// <value>
        /// The calculator.
        /// </value>
        public CalculatorCaseOutcomeByCategory Calculator { get; private set; }
        /// <summary>
        /// Gets the output of the calculator execution.
        /// </summary>
        /// <value>
        /// The output.
        /// </value>
        public CalculatorOutputBase Output { get; private set; }
        /// <summary>
        /// Gets the data table containing the calculator results.
        /// </summary>
        public DataTable Data { get; private set; }
        /// <summary>
        /// Gets columns that will open on-click
        /// </summary>
        public List<string> LinkColumn { get; private set; }

        /// <summary>
        /// Gets the grid formatter.
        /// </summary>
        private IGridFormatter Formatter { get; set; } = null;
        /// <summary>
        /// Gets or sets whether the display is loading.
        /// </summary>
        private bool IsLoading { get; set; }

        /// <summary>
        /// Gets the case view opened from a clicked link.
        /// </summary>
        public SuperCaseView FilteredData { get; private set; }

        /// <summary>
        /// Sort Columns in the UI.
        /// </summary>
        private GridSortResult SortOption { get; set; }
        /// <summary>
        /// Link Columns in the UI.
        /// </summary>
        public List<SuperDataTableLinkColumnStyle> ValidLinkColumns { get; private set; }

        /// <summary>
        /// Starts in the loading state, so the first render shows the spinner until the background
        /// load finishes.
        /// </summary>
        protected override void OnInitialized()
        {
            IsLoading = true;
        }

        /// <summary>
        /// Loading runs only once, after the first render and off the render thread, so the spinner
        /// is painted before the block data is read.
        /// </summary>
        protected override Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender && IsLoading)
            {
                Task.Run(() => 
                {
                    try
                    {
                        // With no block, IsLoading stays true, but BuildRenderTree returns before
                        // the spinner whenever ExistingBlock is null.
                        if (this.ExistingBlock != null)
                        {
                            // Subscribing here means later executions of the block refresh the
                            // data through HandleOnBlockExecuted.
                            this.ExistingBlock.ExecutedEvent += HandleOnBlockExecuted;
                            SetData();
                            IsLoading = false;
                            // Allow UI to render. 
                            Task.Delay(1);
                            // StateHasChanged must run on the renderer's dispatcher, so
                            // InvokeAsync marshals the call from the background task.
                            InvokeAsync(StateHasChanged);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors from the background task are reported through RaiseException,
                        // because nothing awaits this task.
                        RaiseException(ex);
                    }
                });
            }
            return base.OnAfterRenderAsync(firstRender);
        }

        /// <summary>
        /// Re-reads the calculator, output and table so that the next render shows the newest
        /// results.
        /// </summary>
        private void HandleOnBlockExecuted(BaseBlock block)
        {
            this.SetData();
        }

        /// <summary>
        /// Unsubscribing stops the block from holding a reference to the component and calling it
        /// after disposal.
        /// </summary>
        public void Dispose()
        {
            if (this.ExistingBlock != null)
            {
                this.ExistingBlock.ExecutedEvent -= HandleOnBlockExecuted;
            }
        }

        /// <summary>
        /// The block is assumed to be a CalculatorBlock; otherwise the cast gives null, the access
        /// throws, and RaiseException reports the error.
        /// </summary>
        private void SetData()
        {
            try
            {
                this.Calculator = ((this.ExistingBlock as CalculatorBlock).Calculator);
                this.Output = ((this.ExistingBlock as CalculatorBlock).OutputData);
                this.Data = this.Output.GetFirstTable();
                // Ordering, sorting and link settings are applied only when the table has columns;
                // an empty or missing table keeps their earlier values.
                if (this.Data != null && this.Data.Columns.Count > 0)
                {
                    List<string> arrangedColumns = new List<string>()
                    {
                        "Category",
                        "Percentage",
                        "Count",
                        "Total"
                    };                    
                    this.Data = SetColumnsOrder(this.Data, arrangedColumns);
                    this.SortOption = SetSortOption();
                    SetLinkStyle();
                    // After reordering, indexes 0 and 3 are Category and Total, the two columns
                    // that HandleOnLinkClicked acts on.
                    this.LinkColumn = new List<string>() { this.Data.Columns[0].ColumnName, this.Data.Columns[3].ColumnName };
                }

                Formatter = new CaseOutcomeByCategoryFormatter();
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Only the Category column gets the underline and pointer style. If the table has no rows,
        /// ValidLinkColumns keeps its earlier value, which may be null.
        /// </summary>
        private void SetLinkStyle()
        {
            if (this.Data.Rows.Count > 0)
            {
                this.ValidLinkColumns = new List<SuperDataTableLinkColumnStyle>()
                {
                    new SuperDataTableLinkColumnStyle()
                    {
                        ColumnName = this.Data.Columns[0].ColumnName,
                        StlyeCSS = "tw-underline tw-cursor-pointer"
                    }
                };
            }
        }

        /// <summary>
        /// By default the grid sorts by Percentage, highest first. This needs a Percentage column,
        /// or the column lookup gives null.
        /// </summary>
        private GridSortResult SetSortOption()
        {
            GridSortResult option = new GridSortResult
            {
                Column = this.Data.Columns["Percentage"],
                SortOrder = GridSortOrder.Descending,
            };
            return option;
        }

        /// <summary>
        /// Moves each named column to the next position in turn on a copy of the table. For
        /// example, with the list Category, Percentage, Count, Total, they take positions 0 to 3,
        /// and any other columns follow them in their earlier order. If a name is missing, the
        /// lookup gives null and SetOrdinal throws; the error is reported and the unchanged input
        /// table is returned.
        /// </summary>
        public DataTable SetColumnsOrder(DataTable table, List<string> columnNames)
        {
            try
            {
                int ordinal = 0;
                DataTable outputTable = table.Copy();
                foreach (string column in columnNames)
                {
                    outputTable.Columns[column].SetOrdinal(ordinal);
                    ordinal++;
                }
                return outputTable;
            }
            catch (Exception ex)
            {
                RaiseException(ex);
                return table;
            }
        }

        /// <summary>
        /// The grid passes back its sorted table, and storing it keeps Data in line with what the
        /// user sees.
        /// </summary>
        private void HandleOnGridSorted((string, bool, DataTable) args)
        {
            try
            {
                this.Data = args.Item3;
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }
        
        /// <summary>
        /// Item1 is the clicked column and Item2 the row. The row's Category value is converted to
        /// the language type of the attribute column in the parent block's log, so the calculator
        /// gets a typed key; for example, the text "3" becomes the integer 3 if that column is an
        /// integer type.
        /// </summary>
        private void HandleOnLinkClicked((DataColumn, DataRow) args)
        {
            try
            {
                if (args.Item2 != null && args.Item1 != null)
                {
                    SuperColumn column = this.ExistingBlock.ParentBlock.OutputCaseView.Log.GetColumn(this.Calculator.AttributeName);
                    dynamic value = Convert.ChangeType(args.Item2["Category"], column.GetLanguageType());
                    // Total opens every case of the category. Category opens the filtered set. Any
                    // other column opens nothing.
                    if (args.Item1.ColumnName == "Total")
                    {
                        FilteredData = Calculator.GetCategoryData(this.ExistingBlock.OutputCaseView, value);
                    }
                    else if (args.Item1.ColumnName == "Category")
                    {
                        FilteredData = Calculator.GetFilteredCategoryData(this.ExistingBlock.OutputCaseView, value);
                    }
                    else
                    {
                        return;
                    }
                }

                // The dialog is published only for a link column, or when the cell or row is
                // missing, in which case it shows whatever FilteredData already holds.
                SessionBus.Publish(new ShowDataDialogEvent()
                {
                    CaseView = FilteredData,
                    InvestigationId = this.InvestigationId,
                    Title = this.Data.TableName,
                });
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Grid selection callback; it unpacks the clicked column and row into the tuple overload,
        /// and ignores a null selection.
        /// </summary>
        private void HandleOnLinkClicked(GridSelectionResult args)
        {
            try
            {
                if (args != null)
                {
                    HandleOnLinkClicked((args.Column, args.Row));
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }
        /// <summary>
        /// Forwards an exception to the base class's RaiseException.
        /// </summary>
        private void HandleOnException(Exception ex)
        {
            RaiseException(ex);
        }

        #region support for maintaining the displayed panel on the dashboard
        /// <summary>
        /// An empty list means the panel offers no other display types to choose from.
        /// </summary>
        public List<string> GetDashboardPanelDisplayTypes()
        {
            return new List<string>();
        }

        /// <summary>
        /// Empty string, since there are no display types or settings to store for this panel.
        /// </summary>
        public string GetCurrentDisplayType()
        {
            return string.Empty;
        }

        public string GetCurrentDisplaySettings()
        {
            return string.Empty;
        }

        /// <summary>
        /// Off the dashboard the grid is a fixed 500px tall; on the dashboard it fills its
        /// container. Both are capped by the 550px max-height set in BuildRenderTree.
        /// </summary>
        private string GetGridHeight()
        {
            if (!IsDisplayingOnDashboard)
            {
                return $"500px";
            }
            return "100%";
        }
        #endregion

        /// <summary>
        /// Sequence numbers are fixed constants so Blazor's diffing can match elements between
        /// renders. The block description appears only outside the dashboard.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (this.ExistingBlock == null)
            {
                return;
            }

            if (IsLoading)
            {
                builder.AddMarkupContent(0,
                    "<div class=\"tw-w-full tw-h-24\">" +
                    "<div class=\"tw-flex tw-justify-center tw-items-center tw-space-x-2 tw-h-full\">" +
                    "<svg class=\"tw-animate-spin tw-h-5 tw-w-5 tw-text-primary\" xmlns=\"http://www.w3.org/2000/svg\" fill=\"none\" viewBox=\"0 0 24 24\">" +
                    "<circle class=\"tw-opacity-25\" cx=\"12\" cy=\"12\" r=\"10\" stroke=\"currentColor\" stroke-width=\"4\"></circle>" +
                    "<path class=\"tw-opacity-75\" fill=\"currentColor\" d=\"M4 12a8 8 0 018-8V0C5.373 0 0 5.373 0 12h4zm2 5.291A7.962 7.962 0 014 12H0c0 3.042 1.135 5.824 3 7.938l3-2.647z\"></path></svg>" +
                    "<p class=\"tw-text-primary tw-font-Poppins tw-font-medium\">Loading</p></div></div>");
                return;
            }

            if (!IsDisplayingOnDashboard)
            {
                builder.OpenComponent<BlockDescription>(1);
                builder.AddComponentParameter(2, "Description", this.ExistingBlock.Description);
                builder.CloseComponent();
            }

            builder.OpenElement(3, "div");
            // A new Guid is made on every render, so this id changes each time the component
            // re-renders.
            builder.AddAttribute(4, "id", $"block-display-{Guid.NewGuid()}");
            builder.AddAttribute(5, "class", "tw-w-full tw-p-4");
            builder.AddAttribute(6, "style", "height: " + GetGridHeight() + "; max-height: 550px");
            builder.OpenComponent<SuperDataTableGrid>(7);
            builder.AddComponentParameter(8, "GridData", this.Data);
            builder.AddComponentParameter(9, "EnableSort", true);
            builder.AddComponentParameter(10, "EnableFooter", true);
            builder.AddComponentParameter(11, "EnableExport", true);
            builder.AddComponentParameter(12, "SortOption", this.SortOption);
            builder.AddComponentParameter(13, "LinkedColumnStyles", this.ValidLinkColumns);
            builder.AddComponentParameter(14, "SelectionMode", GridSelectionMode.Cell);
            // Cell selection mode sends each clicked cell to the GridSelectionResult overload of
            // HandleOnLinkClicked.
            builder.AddComponentParameter(15, "OnDataSelected", EventCallback.Factory.Create<GridSelectionResult>(this, new Action<GridSelectionResult>(HandleOnLinkClicked)));
            builder.CloseComponent();
            builder.CloseElement();
        }
    }

}
