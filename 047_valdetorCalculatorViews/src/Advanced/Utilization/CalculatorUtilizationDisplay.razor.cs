/*
 * Shows a utilization calculator block's result table in a grid and lets a click on a category
 * open the matching cases in a data dialog. After the first render, a background task subscribes
 * to the block's executed event, loads the table, and registers a percentage formatter and a link
 * style before switching off the loading state. Each later block execution reloads the table
 * through the same SetData path. Sorting replaces the held table with the grid's sorted copy, and
 * Dispose removes the event subscription.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculators.Advanced;
using valdetor.Engine.Model.Super;
using valdetor.Shared.Events;
using valdetor.Super.Components.Grid.SuperDataTable;
using valdetor.Types.Formatters;

namespace valdetor.CalculatorViews.Advanced.Utilization
{
    public partial class CalculatorUtilizationDisplay : IDisposable
    {
        public CalculatorUtilization Calculator { get; private set; }

        public Engine.FilterAndCalculator.Calculators.CalculatorOutputBase Output { get; private set; }

        public DataTable Data { get; private set; }

        bool IsLoading { get; set; }

        public SuperCaseView FilteredData { get; private set; }

        private List<SuperDataTableColumnFormatter> Formatters { get; set; }

        private List<SuperDataTableLinkColumnStyle> Links { get; set; }

        /// <summary>
        /// Formatters and Links start empty here so that SetFormatters and SetLinks can append to
        /// them later.
        /// </summary>
        protected override void OnInitialized()
        {
            IsLoading = true;
            Formatters = new List<SuperDataTableColumnFormatter>();
            Links = new List<SuperDataTableLinkColumnStyle>();
        }

        /// <summary>
        /// Loading runs only once, on the first render, and only while IsLoading is still set. It
        /// runs through Task.Run, so the render is not held up. The task then returns to the
        /// renderer through InvokeAsync before it calls StateHasChanged.
        /// </summary>
        protected override Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender && IsLoading)
            {
                _ = Task.Run(async () =>
                {
                    try
                    {
                        // With no block, IsLoading stays true and nothing is subscribed.
                        if (ExistingBlock != null)
                        {
                            ExistingBlock.ExecutedEvent += OnBlockExecuted;

                            SetData();
                            SetFormatters();
                            SetLinks();

                            IsLoading = false;

                            await Task.Delay(1);
                            await InvokeAsync(StateHasChanged);
                        }
                    }
                    catch (Exception ex)
                    {
                        RaiseException(ex);
                    }
                });
            }
            return base.OnAfterRenderAsync(firstRender);
        }

        private void OnBlockExecuted(BaseBlock block) => SetData();

        /// <summary>
        /// Unsubscribing stops the block from keeping this component alive and from calling SetData
        /// after the component is gone.
        /// </summary>
        public void Dispose()
        {
            if (ExistingBlock != null)
            {
                ExistingBlock.ExecutedEvent -= OnBlockExecuted;
            }
        }

        /// <summary>
        /// Fails when ExistingBlock is not a CalculatorBlock, because the cast yields null. The
        /// exception then goes to RaiseException, and the earlier values are kept.
        /// </summary>
        private void SetData()
        {
            try
            {
                Calculator = (ExistingBlock as CalculatorBlock).Calculator;
                Output = (ExistingBlock as CalculatorBlock).OutputData;
                Data = Output.GetFirstTable();

                if (Data != null)
                {
                    // The grid shows these three columns first, in this order, and any other
                    // columns follow them.
                    List<string> order = new List<string> { "Category", "Utilization", "Total Active Time" };
                    Data = SetColumnsOrder(Data, order);
                }
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }

        private void SetFormatters()
        {
            if (Formatters != null)
            {
                Formatters.Add(new SuperDataTableColumnFormatter
                {
                    ColumnName = "Utilization",
                    Format = DisplayFormat.Percentage
                });
            }
        }

        private void SetLinks()
        {
            if (Links != null)
            {
                Links.Add(new SuperDataTableLinkColumnStyle
                {
                    ColumnName = "Category",
                    StlyeCSS = "tw-underline tw-cursor-pointer"
                });
            }
        }

        /// <summary>
        /// Works on a copy, so the block's own output table keeps its column order. For example,
        /// columns [Total Active Time, Category, Utilization] become [Category, Utilization, Total
        /// Active Time]. If a listed column is missing, the indexer returns null and SetOrdinal
        /// throws. The original table is then returned unchanged.
        /// </summary>
        private DataTable SetColumnsOrder(DataTable table, List<string> columnNames)
        {
            try
            {
                int i = 0;
                DataTable newTable = table.Copy();

                foreach (var column in columnNames)
                {
                    newTable.Columns[column].SetOrdinal(i);
                    i++;
                }
                return newTable;

            }
            catch (Exception e)
            {
                RaiseException(e);
                return table;
            }
        }

        /// <summary>
        /// Keeps the grid's sorted table, so Data matches what is on screen.
        /// </summary>
        private void HandleOnGridSorted((string columnName, bool desc, DataTable table) args)
        {
            try
            {
                Data = args.table;
            }
            catch (Exception exception)
            {
                RaiseException(exception);
            }
        }

        /// <summary>
        /// Only clicks in the Category column act. The row's Category text selects the matching
        /// cases from the block's output case view. These are published as a dialog titled with the
        /// table name.
        /// </summary>
        private void HandleOnLinkClicked((DataColumn column, DataRow row) args)
        {
            try
            {
                if (args.row != null && args.column != null)
                {
                    if (args.column.ColumnName == "Category")
                    {
                        FilteredData = Calculator.GetCategoryData(ExistingBlock.OutputCaseView, args.row.Field<string>("Category"));

                        SessionBus.Publish(new ShowDataDialogEvent()
                        {
                            CaseView = FilteredData,
                            InvestigationId = InvestigationId,
                            Title = Data.TableName
                        });
                    }
                }
            }
            catch (Exception exception)
            {
                RaiseException(exception);
            }
        }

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

        private void HandleOnException(Exception ex)
        {
            RaiseException(ex);
        }

        /// <summary>
        /// On a dashboard the grid fills its container. Anywhere else it gets a fixed height.
        /// </summary>
        private string GetGridHeight()
        {
            if (IsDisplayingOnDashboard == true)
                return "height: 100%";

            return "height: 500px; max-height: 550px;";
        }
    }
}
