/*
 * Shows the summary statistics of a duration calculator block as a one-row table: mean, median,
 * standard deviation, maximum and sample count. On initialization it subscribes to the block's
 * ExecutedEvent and builds the table; each later execution rebuilds the table on the renderer's
 * context and re-renders, and Dispose detaches the same handler. SetData reads the DurationStats
 * from the block's OutputData. InitializeDataTable must run before AddStatsRow, because the row is
 * created from the new table's columns. A failure sets Error, which hides the grid, and is logged
 * and passed to OnException; OnParametersSet clears Error on each parameter update.
 */
using Microsoft.AspNetCore.Components;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculators.Durations;
using System;
using System.Data;
using System.Linq;
using System.Reflection;
using Microsoft.Extensions.Logging;
using valdetor.Shared.Services;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Super.Components.Grid.SuperDataTable;


namespace valdetor.CalculatorViews.Durations
{
	/// <summary>
	/// Display Common Durations.
	/// </summary>
    public class CommonDurationsDisplay: ComponentBase, IDisposable
	{
        /// <summary>
        /// Block.
        /// </summary>
        [Parameter] public BaseBlock Block { get; set; }

        /// <summary>
        /// On Error call back.
        /// </summary>
        [Parameter] public EventCallback<Exception> OnException { get; set; }

        [Inject] private ILogger<CommonDurationsDisplay> Log { get; set; }
        [Inject] private MessageService MessageService { get; set; }

        /// <summary>
        /// Data.
        /// </summary>
        public DataTable Data { get; set; }

        /// <summary>
        /// Stats.
        /// </summary>
        public DurationStats Stats { get; set; }

        private bool IsDurationGridVisible { get; set; }

        private bool Error { get; set; }

        /// <summary>
        /// Holds the block that was actually subscribed to, so Dispose unsubscribes from that same
        /// instance even if the Block parameter has changed since.
        /// </summary>
        private BaseBlock _subscribedBlock;

        /// <summary>
        /// Override base event handler.
        /// </summary>
        protected override void OnInitialized()
        {
	        try
	        {
		        Error = false;
		        if (Block != null)
		        {
			        _subscribedBlock = Block;
			        Block.ExecutedEvent += OnBlockExecuted;
		        }

		        SetData();
	        }
	        catch (Exception ex)
	        {
		        Log.LogError(ex, $"{this.GetType().Name}::{MethodInfo.GetCurrentMethod()}");
		        Error = true;
				OnException.InvokeAsync(ex);
	        }
        }

        /// <summary>
        /// The event may be raised outside the component's render context. InvokeAsync moves the
        /// rebuild and re-render onto that context, and the discarded task means the block does not
        /// wait for it.
        /// </summary>
        private void OnBlockExecuted(object block)
        {
	        _ = InvokeAsync(() =>
	        {
		        SetData();
		        StateHasChanged();
	        });
        }

        /// <summary>
        /// Detach from the block.
        /// </summary>
        public void Dispose()
        {
	        if (_subscribedBlock != null)
		        _subscribedBlock.ExecutedEvent -= OnBlockExecuted;
        }

        /// <summary>
        /// Error Handling.
        /// </summary>
        protected override void OnParametersSet()
        {
			Error = false;
        }

        private DurationStats GetDurationStats()
        {
	        try
	        {
		        // A block that is not a CalculatorBlock, or whose OutputData is not DurationStats,
		        // yields null here, and SetData then stops without building a table.
		        CalculatorBlock existingBlock = this.Block as CalculatorBlock;
		        if (existingBlock != null)
			        return existingBlock.OutputData as DurationStats;
	        }
	        catch (Exception ex)
	        {
		        Log.LogError(ex, $"{this.GetType().Name}::{MethodInfo.GetCurrentMethod()}");
		        Error = true;
				OnException.InvokeAsync(ex);
	        }

	        return null;
        }

		/// <summary>
		/// Set Data.
		/// </summary>
		public void SetData()
        {
	        try
	        {
		        if (Block != null)
		        {
			        // When this returns null, Stats is set to null, which hides the grid, while
			        // Data keeps whatever table it held before.
			        this.Stats = GetDurationStats();
			        if (this.Stats == null)
				        return;

					// A new table is made on every call, so repeated executions replace the single
					// row instead of adding more rows.
					InitializeDataTable();
			        AddStatsRow(Stats);
		        }
	        }
	        catch (Exception ex)
	        {
		        Log.LogError(ex, $"{this.GetType().Name}::{MethodInfo.GetCurrentMethod()}");
		        Error = true;
				OnException.InvokeAsync(ex);

	        }
        }

        private void AddStatsRow(DurationStats stats)
        {
            var newRow = Data.NewRow();
			// SetData returns before calling this when Stats is null, so the zero-value branch is
			// only reached by other callers.
			if (stats != null)
			{
	            // Each duration is stored as formatted text rather than as a TimeSpan.
	            newRow["Mean"] = valdetor.Shared.Utils.FormattingHelper.FormatTimeSpan(Stats.Mean);
	            newRow["Median"] = valdetor.Shared.Utils.FormattingHelper.FormatTimeSpan(Stats.Median);
	            newRow["Stdev"] = valdetor.Shared.Utils.FormattingHelper.FormatTimeSpan(Stats.Stdev);
	            newRow["Max"] = valdetor.Shared.Utils.FormattingHelper.FormatTimeSpan(Stats.Max);
	            newRow["SampleCount"] = Stats.SamleCount;
			}
			else
			{
				newRow["Mean"] = new TimeSpan(0);
				newRow["Median"] = new TimeSpan(0);
				newRow["Stdev"] = new TimeSpan(0);
				newRow["Max"] = new TimeSpan(0);
				newRow["SampleCount"] = new TimeSpan(0);
			}
            Data.Rows.Add(newRow);
        }
        private void InitializeDataTable()
        {
	        Data = new DataTable();

	        // These columns are created without a type, so they hold strings and every value added
	        // to them is stored as text.
	        Data.Columns.Add(new DataColumn("Mean"));
	        Data.Columns.Add(new DataColumn("Median"));
	        Data.Columns.Add(new DataColumn("Stdev"));
	        Data.Columns.Add(new DataColumn("Max"));
	        Data.Columns.Add(new DataColumn("SampleCount"));
        }

        /// <summary>
        /// Render the statistics grid.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Both conditions are needed: a failed read sets Error, and a block without duration
            // output leaves Stats null.
            if (!Error && Stats != null)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "tw-flex-1");
                // When Block is null, the id is just the "block-display-" prefix.
                builder.AddAttribute(2, "id", $"block-display-{Block?.BlockId}");
                builder.OpenComponent<SuperDataTableGrid>(3);
                builder.AddAttribute(4, "GridData", Data);
                builder.AddAttribute(5, "EnableSearch", false);
                builder.AddAttribute(6, "EnableSort", false);
                builder.AddAttribute(7, "EnableFooter", false);
                // The grid is display-only: search, sort, footer and row selection are all turned
                // off.
                builder.AddAttribute(8, "SelectionMode", GridSelectionMode.None);
                builder.CloseComponent();
                builder.CloseElement();
            }
        }
    }
}
