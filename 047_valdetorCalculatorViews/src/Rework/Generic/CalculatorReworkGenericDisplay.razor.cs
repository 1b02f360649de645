/*
 * Shows a calculator block's output as a grid. On initialization it subscribes to the block's
 * executed event, loads the output's first table, and sets a descending sort on
 * TotalAddedTimeForAll, a link style on the first column and time formatting for three added-time
 * columns. Each later execution reloads only the table and its column lists. Clicking a cell in
 * the link column takes that row's CaseView value and publishes a ShowDataDialogEvent on the
 * session bus. Dispose removes the event handler, and caught exceptions go to RaiseException.
 */
using Microsoft.AspNetCore.Components;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculator.ReWork;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Model.Super;
using valdetor.Shared.Events;
using valdetor.Shared.Helpers;
using valdetor.Super.Components.Grid.SuperDataTable;
using valdetor.Types.Formatters;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Action = System.Action;

namespace valdetor.CalculatorViews.Rework.Generic
{
    public partial class CalculatorReworkGenericDisplay : IDisposable
    {
        public CalculatorReworkGeneric Calculator { get; set; }

        public CalculatorOutputBase Output { get; set; }

        public DataTable Data { get; private set; }

        /// <summary>
        /// Holds only the first column's name and is rebuilt on each SetData call.
        /// </summary>
        public List<string> LinkColumn { get; private set; }

        /// <summary>
        /// Names of every column except the last one, refilled in place on each reload.
        /// </summary>
        public List<string> DisplayedColumns { get; private set; }

        /// <summary>
        /// Case view from the most recently clicked link row; a click without a row keeps the
        /// earlier value, which may still be null.
        /// </summary>
        public SuperCaseView FilteredData { get; private set; }

        private GridSortResult SortOption { get; set; }

        private List<SuperDataTableLinkColumnStyle> Links { get; set; }

        private List<SuperDataTableColumnFormatter> Formatters { get; set; }

        protected override void OnInitialized()
        {
            try
            {
                // Created before the block check, so these lists are non-null even when there is
                // no block.
                DisplayedColumns = new List<string>();
                SortOption = new GridSortResult();
                Links = new List<SuperDataTableLinkColumnStyle>();
                Formatters = new List<SuperDataTableColumnFormatter>();

                if (ExistingBlock != null)
                {
                    //Trigger when execution finish
                    ExistingBlock.ExecutedEvent += OnBlockExecuted;

                    // SetData must run first, because the sort, link and formatter setup below
                    // read Data.
                    SetData();
                    SetSortOption(Data.Columns["TotalAddedTimeForAll"], isAsc: false);
                    SetLinks();
                    SetFormatters();
                }
            }
            catch (Exception ex)
            {
                this.RaiseException(ex);
            }
        }

        /// <summary>
        /// Reloads the table and column lists only; sort, links and formatters keep their values
        /// from initialization.
        /// </summary>
        private void OnBlockExecuted(BaseBlock block)
        {
            SetData();
        }

        public void Dispose()
        {
            if (ExistingBlock != null)
                ExistingBlock.ExecutedEvent -= OnBlockExecuted;
        }

        private void SetData()
        {
            try
            {
                Calculator = (ExistingBlock as CalculatorBlock).Calculator;
                Output = (ExistingBlock as CalculatorBlock)?.OutputData;
                // Only the first output table is shown; when it is null, the column lists keep
                // their previous contents.
                Data = Output.GetFirstTable();

                if (Data != null)
                {
                    LinkColumn = new List<string>() { Data.Columns[0].ColumnName };
                    DisplayedColumns.Clear();

                    // The bound Count - 1 leaves out the last column, e.g. four columns give
                    // indexes 0 to 2 in DisplayedColumns.
                    for (int i = 0; i < Data.Columns.Count - 1; i++)
                    {
                        DisplayedColumns.Add(Data.Columns[i].ColumnName);
                    }
                }
            }
            catch (Exception ex)
            {
                this.RaiseException(ex);
            }
        }

        private void SetSortOption(DataColumn column, bool isAsc)
        {
            if (SortOption != null)
            {
                SortOption.Column = column;
                SortOption.SortOrder = isAsc ? GridSortOrder.Ascending : GridSortOrder.Descending;
            }
        }

        private void SetLinks()
        {
            if (Data != null && Links != null)
            {
                // Cleared so there is a single entry, since the GridSelectionResult click handler
                // reads only the first one.
                Links.Clear();
                Links.Add(new SuperDataTableLinkColumnStyle()
                {
                    ColumnName = Data.Columns[0].ColumnName,
                    StlyeCSS = "tw-underline tw-cursor-pointer"
                });
            }
        }

        private void SetFormatters()
        {
            if (Formatters != null)
            {
                Formatters.Clear();
                // Matched to grid columns by name; three added-time columns get time display.
                Formatters.Add(new SuperDataTableColumnFormatter()
                {
                    ColumnName = "AverageAddedTimePerRepetition",
                    Format = DisplayFormat.Time
                });

                Formatters.Add(new SuperDataTableColumnFormatter()
                {
                    ColumnName = "TotalAddedTimePerCase",
                    Format = DisplayFormat.Time
                });

                Formatters.Add(new SuperDataTableColumnFormatter()
                {
                    ColumnName = "TotalAddedTimeForAll",
                    Format = DisplayFormat.Time
                });
            }
        }

        private void HandleOnGridSorted(GridSortResult args)
        {
            try
            {
                if (args != null)
                {
                    // Stores the grid's chosen column and direction in SortOption, mapping any
                    // order other than Ascending to descending.
                    SetSortOption(args.Column, args.SortOrder == GridSortOrder.Ascending);
                }
            }
            catch (Exception ex)
            {
                this.RaiseException(ex);
            }
        }

        private void HandleOnLinkClicked((DataColumn, DataRow) args)
        {
            try
            {
                if (args.Item2 != null && args.Item1 != null)
                {
                    // Reads the row's CaseView column as the case view to show.
                    FilteredData = args.Item2.Field<SuperCaseView>("CaseView");
                }

                // Published even when the column or row is missing, in which case the dialog gets
                // the previous FilteredData.
                SessionBus.Publish(new ShowDataDialogEvent()
                {
                    CaseView = FilteredData,
                    InvestigationId = InvestigationId
                });
            }
            catch (Exception ex)
            {
                this.RaiseException(ex);
            }
        }

        private void HandleOnLinkClicked(GridSelectionResult args)
        {
            try
            {
                if (args != null)
                {
                    // The link column is the first Links entry; clicks on any other column, or
                    // with no links set, do nothing.
                    var col = Links.FirstOrDefault()?.ColumnName;
                    if (!string.IsNullOrEmpty(col))
                    {
                        if (args.Column.ColumnName.Equals(col))
                            HandleOnLinkClicked((args.Column, args.Row));
                    }
                }
            }
            catch (Exception ex)
            {
                this.RaiseException(ex);
            }
        }

        private void HandleOnException(Exception ex)
        {
            this.RaiseException(ex);
        }

        public List<string> GetDashboardPanelDisplayTypes()
        {
            // These three members return only empty values: an empty list and empty strings.
            return new List<string>();
        }

        public string GetCurrentDisplayType()
        {
            return string.Empty;
        }

        public string GetCurrentDisplaySettings()
        {
            return string.Empty;
        }
    }
}
