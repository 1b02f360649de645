using System;
using System.Data;
using valdetor.Engine.Blocks;
using valdetor.Studio.DashboardComponents;
using Microsoft.AspNetCore.Components;
using valdetor.Studio.DashboardComponents.ValdetorPercentGrid;

namespace valdetor.CalculatorViews.Frequency.EventFrequencyByEventColumn;

public partial class CalculatorEventFrequencyByEventColumnDisplay
{
    private ValdetorPercentGridOptions Options { get; set; }
    private DataTable Data { get; set; }

    /// <summary>
    /// Called when the block is initialized by the framework
    /// </summary>
    protected override void OnInitialized()
    {
        try
        {
            if (ExistingBlock != null)
            {
                // Subscribing here makes each later run of the calculation rebuild the grid data
                // and options; Dispose removes the handler.
                ExistingBlock.ExecutedEvent += OnBlockExecuted;
            }
            // Loads the current output immediately, since no executed event may follow.
            SetData();
        }
        catch (Exception exception)
        {
            RaiseException (exception);
        }
    }

    private void OnBlockExecuted(BaseBlock block)
    {
        SetData();
    }

    /// <summary>
    /// Sets the view data
    /// </summary>
    private void SetData()
    {
        try
        {
            if (ExistingBlock != null)
            {
                // Any non-calculator block makes this cast yield null, so the next line throws and
                // the error is raised through RaiseException instead of showing data.
                var calculatorBlock = ExistingBlock as CalculatorBlock; 
                Data = calculatorBlock.OutputData.GetFirstTable();
                
                // Create grid options
                var gridId = $"Grid_{ExistingBlock.BlockId}";
                // The grid id reuses the block id, so each block gets its own id, while the
                // wrapping div id changes on every render.
                Options = new ValdetorPercentGridOptions()
                {
                    Id = gridId,
                    Title = "",
                    TooltipVisible = true,
                    LegendVisible = true,
                    Height = "360"
                };
            }
        }
        catch (Exception exception)
        {
            RaiseException (exception);
        }
    }

    /// <summary>
    /// Handle exceptions from the grid component
    /// </summary>
    private void HandleOnDisplayException(Exception ex)
    {
        // Grid errors go to the same host handler as load errors.
        RaiseException (ex);
    }

    /// <summary>
    /// Cleanup when disposed
    /// </summary>
    public void Dispose()
    {
        if (ExistingBlock != null)
        {
            ExistingBlock.ExecutedEvent -= OnBlockExecuted;
        }
    }
}
