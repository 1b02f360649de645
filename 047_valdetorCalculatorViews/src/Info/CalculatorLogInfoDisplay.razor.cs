/*
 * Shows the summary of an event log produced by a calculator block by copying its LogInfo output,
 * case and event column lists and mapped column names into fields the markup renders. The fields
 * are filled on initialization and again whenever the block raises its executed event, until the
 * view is disposed.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Reflection;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Model.Super;
using valdetor.Shared.Utils;
using valdetor.Studio.DashboardComponents.ValdetorPercentGrid;
using valdetor.Studio.DashboardComponents;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using valdetor.Engine.Discovery;
using valdetor.Studio.Helpers;
using System.Linq;

namespace valdetor.CalculatorViews.Info
{
    public partial class CalculatorLogInfoDisplay : ValdetorViewBase, IDisposable
    {
        private string caseIdColumnName = "";
        private string activityColumnName = "";
        private string timeColumnName = "";
        private string endTimeColumnName = "";
        private string resourceColumnName = "";

        public double MaxPercent { get; set; }

        public DataTable ActivityFrequencyTable { get; set; }

        public LogInfo data { get; set; }

        public ValdetorPercentGridOptions Options { get; set; }

        private ReadOnlyCollection<SuperColumn> CaseColumns;
        private ReadOnlyCollection<SuperColumn> EventColumns;

        [Inject]
        private ILogger<CalculatorLogInfoDisplay> Log { get; set; }

        /// <summary>
        /// Unchecked casts: a missing block or one that is not a CalculatorBlock throws, and
        /// non-LogInfo output returns null.
        /// </summary>
        public LogInfo GetLogInfo()
        {
            var block = this.ExistingBlock as CalculatorBlock;
            return (block.OutputData as LogInfo);
        }

        protected override void OnInitialized()
        {
            // Dispose removes this same handler, so the block keeps no reference to a disposed
            // view.
            if (ExistingBlock != null)
            {
                ExistingBlock.ExecutedEvent += OnBlockExecuted;
            }
            SetData();
        }
        private void OnBlockExecuted(BaseBlock block)
        {
            SetData();
        }
        public void Dispose()
        {
            if (ExistingBlock != null)
                ExistingBlock.ExecutedEvent -= OnBlockExecuted;
        }
        /// <summary>
        /// Any failure, such as output that is not LogInfo, is logged and shown to the user rather
        /// than thrown; fields assigned before the failing step keep their new values.
        /// </summary>
        private void SetData()
        {
            try
            {
                if (ExistingBlock != null)
                {
                    var block = this.ExistingBlock as CalculatorBlock;
                    data = block.OutputData as LogInfo;
                    ActivityFrequencyTable = data.ActivityFrequencyTable;
                    // Keying the grid id on the block id keeps grids of several blocks on one page
                    // distinct, e.g. "LogGrid_7" for block id 7.
                    var id = $"LogGrid_{ExistingBlock.BlockId}";
                    Options = new ValdetorPercentGridOptions()
                    {
                        Id = id,
                        Height = "360",
                    };
                    var superLog = block.OutputCaseView.CaseTable.Log;

                    caseIdColumnName = superLog.CaseTable.CaseIdColumnName;
                    activityColumnName = superLog.EventTable.ActivityColumnName;
                    timeColumnName = superLog.EventTable.TimeColumnName;
                    resourceColumnName = superLog.EventTable.ResourceColumnName;
                    endTimeColumnName = superLog.EventTable.StartTimeColumnName;

                    CaseColumns = block.OutputCaseView.CaseTable.ColumnList;
                    EventColumns = superLog.EventTable.ColumnList;
                }
            }
            catch (Exception ex)
            {
                Log.LogError(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
                MessageService.ShowError(ex);
            }
        }

        public int CaseCount
        {
            get
            {
                var block = this.ExistingBlock as CalculatorBlock;
                // Read from the output case view on every access rather than cached by SetData.
                return block.OutputCaseView.Rows.Count;
            }
        }
        public int EventCount
        {
            get
            {
                var block = this.ExistingBlock as CalculatorBlock;
                // Flattens the events of every case row on each read; cases with 3 and 4 events
                // give 7.
                return block.OutputCaseView.Rows.SelectMany(p => p.Events).Count();
            }
        }

        /// <summary>
        /// Unmapped columns show an italic placeholder; names are HTML-encoded because MarkupString
        /// is inserted as raw HTML, so "a&lt;b" renders as text.
        /// </summary>
        MarkupString GetOptionalColumn(string col )
        {
            if (string.IsNullOrWhiteSpace(col))
            {
                return (MarkupString)"<em>Not Selected</em>" ;
            }
            return (MarkupString)System.Net.WebUtility.HtmlEncode(col);

        }
    }
}
