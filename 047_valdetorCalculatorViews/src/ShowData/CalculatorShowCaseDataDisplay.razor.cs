/*
 * Shows one case produced by a calculator block: a summary of the case's own column values above a
 * grid with one row per event. OnInitialized subscribes to the block's ExecutedEvent and calls
 * SetData, which takes the case row from the block output and then builds the visible event column
 * names, the event rows and the grid options, in that order. BuildRenderTree draws the summary and
 * grid only once all four of those fields are set, and otherwise draws a "Not a valid caseId"
 * message. Dispose removes the handler added in OnInitialized, and failures in SetData or GetRows
 * go to RaiseException.
 */
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculators.ShowData;
using valdetor.Engine.Model.Super;
using valdetor.Studio.DashboardComponents.ValdetorGenericGrid;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Dynamic;

namespace valdetor.CalculatorViews.ShowData
{
    public class CalculatorShowCaseDataDisplay : ValdetorViewBase, IDisposable
    {
        [Microsoft.AspNetCore.Components.Inject]
        private ILogger<CalculatorShowCaseDataDisplay> Log { get; set; }
        /// <summary>
        /// Case taken from the block output; while it is null, GetColumnNames and GetRows leave
        /// their lists empty and the fallback message renders.
        /// </summary>
        private SuperCaseRow CaseRow { get; set; }
        private CalculatorBlock Block { get; set; }
        /// <summary>
        /// Non-hidden event column names in table order; this same list instance is also handed to
        /// the grid options.
        /// </summary>
        private List<string> ColumnNames { get; set; }
        private List<ExpandoObject> Rows { get; set; }
        private ValdetorGenericGridOptions Options { get; set; }
        /// <summary>
        /// Starts from a new list on each call, so a repeated SetData replaces the names rather
        /// than adding to them.
        /// </summary>
        public void GetColumnNames()
        {
            ColumnNames = new List<string>();
            if(CaseRow != null)
            {
                foreach (var item in CaseRow.Table.Log.EventTable.ColumnList)
                {
                    if(!item.Hidden)
                    {
                        ColumnNames.Add(item.ColumnName);
                    }
                }
            }
        }
        /// <summary>
        /// Builds one dynamic row per event, keyed by visible column name; for example, columns A
        /// (visible), B (hidden) and C (visible) with two events give two rows, each with keys A
        /// and C.
        /// </summary>
        public void GetRows()
        {
            try
            {
                // Assigned before the loop, so rows added before a failure stay in the list that
                // is rendered.
                Rows = new List<ExpandoObject>();
                if(CaseRow != null)
                {
                    foreach (var eventItem in CaseRow.Events)
                    {
                        var row = new ExpandoObject();
                        foreach (var columnItem in CaseRow.Table.Log.EventTable.ColumnList)
                        {
                            if(!columnItem.Hidden && columnItem.ColumnName != null)
                            {
                                // TryAdd keeps the first value when a column name repeats instead
                                // of throwing; formatting with "{0}" turns a null value into an
                                // empty string, and the cast passes the value as one format
                                // argument.
                                row.TryAdd(columnItem.ColumnName, String.Format("{0}", (object)eventItem.GetValue(columnItem.ColumnName)));
                            }
                        }
                        Rows.Add(row);
                    }
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }
        /// <summary>
        /// The subscription comes before the first SetData so that later executions reload the
        /// data; with no block, SetData still runs and its failure goes to RaiseException.
        /// </summary>
        protected override void OnInitialized()
        {
            if (ExistingBlock != null)
            {
                this.ExistingBlock.ExecutedEvent += this.OnBlockExecuted;
            }
            this.SetData();
        }
        /// <summary>
        /// The block argument is ignored; data is always reloaded from ExistingBlock.
        /// </summary>
        private void OnBlockExecuted(BaseBlock block)
        {
            this.SetData();
        }
        /// <summary>
        /// Removes the same handler so the block no longer holds a reference to this component.
        /// </summary>
        public void Dispose()
        {
            if (this.ExistingBlock != null)
                this.ExistingBlock.ExecutedEvent -= this.OnBlockExecuted;
        }
        /// <summary>
        /// CaseRow must be set before GetColumnNames and GetRows because both read it, and Options
        /// is built last from the finished ColumnNames list.
        /// </summary>
        public void SetData()
        {
            try
            {
                this.Block = this.ExistingBlock as CalculatorBlock;
                // If the block is not a CalculatorBlock or its output is not a
                // CalculatorOutputCaseRow, the cast gives null, the member access throws and
                // earlier field values are kept.
                var output = this.Block.OutputData as CalculatorOutputCaseRow;
                this.CaseRow = output.CaseRow;
                GetColumnNames();
                GetRows();
                Options = new ValdetorGenericGridOptions() { ColumnNames = ColumnNames };
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Sequence numbers belong to source positions, so every column in the loop reuses 11 to
        /// 18.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (this.ExistingBlock != null)
            {
                builder.OpenComponent<BlockDescription>(0);
                builder.AddAttribute(1, "Description", this.ExistingBlock.Description);
                builder.CloseComponent();
            }
            // After a first failed SetData, CaseRow is still null and only the description and
            // fallback message render.
            if (Rows != null && ColumnNames != null && CaseRow != null && Options != null)
            {
                builder.AddMarkupContent(2, "<h4 class=\"mb-3 ml-2\" style=\"font-weight: 400; color: #212121\">Summary</h4>");
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "row");

                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", "col-3");
                builder.AddMarkupContent(7, "<p style=\"font-weight:500; margin-bottom:4px; font-size:0.9rem\">Case ID</p>");
                builder.OpenElement(8, "p");
                builder.AddAttribute(9, "style", "font-size:0.9rem; font-weight:300");
                builder.AddContent(10, CaseRow.CaseIdString);
                builder.CloseElement();
                builder.CloseElement();

                // Summary cells come from the case table's columns, not the event table, and no
                // Hidden flag is checked here.
                foreach (var column in CaseRow.Table.ColumnList)
                {
                    builder.OpenElement(11, "div");
                    builder.AddAttribute(12, "class", "col-3");
                    builder.OpenElement(13, "p");
                    builder.AddAttribute(14, "style", "font-weight:500; margin-bottom:4px; font-size:0.9rem");
                    builder.AddContent(15, column.ColumnName);
                    builder.CloseElement();
                    builder.OpenElement(16, "p");
                    builder.AddAttribute(17, "style", "font-size:0.9rem; font-weight:300");
                    builder.AddContent(18, String.Format("{0}", CaseRow.GetValue(column.ColumnName)));
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.CloseElement();

                builder.OpenComponent<ValdetorGenericGrid>(19);
                builder.AddAttribute(20, "Options", Options);
                builder.AddAttribute(21, "Data", Rows);
                builder.CloseComponent();
                // Returning skips the fallback message below.
                return;
            }
            builder.AddMarkupContent(22, "<div>\r\n        Not a valid caseId\r\n    </div>");
        }
    }
}
