using valdetor.Engine.Blocks.Selectors;
using valdetor.Engine.FilterAndCalculator;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using Newtonsoft.Json;
using valdetor.SuperLogging;
using System;
using System.Diagnostics;

namespace valdetor.Engine.Blocks
{
    /// <summary>
    /// This is the Dashboard block class that contains the execute function which
    /// selects the data to display in the dashboard.
    /// </summary>
    public class DashboardBlock : BaseBlock
    {
        /// <summary>
        /// This is the output of the dashboard block once the data select function is executed.
        /// </summary>
        public SelectorOutput Output = null;

        /// <summary>
        /// The selector block that is used to select the data to display in the dashboard.
        /// </summary>
        public SelectorBase DataSelector { get; set; }

        /// <summary>
        /// This function returns the specific block type used to categorize the block.
        /// </summary>
        /// <returns>BlockTypeEnum.Dashboard</returns>
        public override BlockTypeEnum GetBlockType()
        {
            return BlockTypeEnum.Dashboard;
        }

        /// <summary>
        /// Returns the human readable name of the operator type
        /// </summary>
        /// <returns></returns>
        public override string GetOperatorTypeName()
        {
            if (DataSelector != null)
            {
                return DataSelector.GetType().Name;
            }
            return "";
        }

        /// <summary>
        /// This function executes the calculate data selector and returns the output of the selector in the 
        /// output parameter of the class.
        /// </summary>
        public override void Execute(Guid executionId)
        {
            // Case and event counts are read from the parent's current output before this block
            // runs.
            var actionLogItem = ActionLog.StartLogAction("Execute",
                "Execute",
                "Engine",
                "DashboardBlock",
                BlockId,
                DataSelector?.GetType().Name ?? "N/A",
                Notebook?.NotebookId,
                Notebook?.Name,
                executionId,
                 DashboardBlock.CaseCount(ParentBlock?.OutputCaseView),
                 DashboardBlock.EventCount(ParentBlock?.OutputCaseView));

            try
            {
                var timer = Stopwatch.StartNew();
                // Clears previous results first. Later steps only ever set the warning and error
                // flags to true, so a stale error would otherwise survive a clean run.
                ClearExecute();

                IsExecuting = true;

                if (ParentBlock == null)
                {
                    // With no parent, Output is left untouched, no executed event is raised, and
                    // the action is still logged as a success.
                    OutputCaseView = null;
                }
                else
                {
                    // The parent needs to be a calculator block.
                    var calculatorBlock = ParentBlock as CalculatorBlock;
                    if (calculatorBlock == null)
                    {
                        // Only the finally block covers this throw. IsExecuting is reset, but the
                        // exception leaves Execute with no outcome recorded in the action log.
                        throw new ArgumentException("Parent block should be a calculator block");
                    }

                    // Set before the selector check, so the parent's case view is passed through
                    // even when a missing DataSelector throws.
                    OutputCaseView = ParentBlock.OutputCaseView;
                    if (DataSelector == null)
                        throw new ArgumentNullException("DataSelector");
                    try
                    {
                        Output = DataSelector.Select(calculatorBlock);

                        if (Output != null)
                        {
                            // A selector result can carry both a warning and an error, and both
                            // are copied.
                            if (Output.HasWarning)
                            {
                                HasWarning = true;
                                WarningMessage = Output.WarningMessage;
                            }

                            if (Output.HasError)
                            {
                                HasError = true;
                                ErrorMessage = Output.ErrorMessage;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Selector exceptions are absorbed here. The block is still marked
                        // executed and the event still fires, with Output null.
                        Log.Error(ex, "Selector error in dashboard block execute");
                        HasError = true;
                        ErrorMessage = "Error selecting data for the dashboard";
                        ErrorException = ex;
                        Output = null;
                        actionLogItem.OutcomeError(ex);
                    }

                    ExecutionDuration = timer.Elapsed;
                    HasExecuted = true;
                    try
                    {
                        // Exceptions from event handlers are logged and not rethrown, so they do
                        // not stop this block's execution.
                        RaiseExecutedEvent();
                    }
                    catch (Exception ex2)
                    {
                        Log.Error(ex2, $"DashboardBlock block event error: {ex2.Message}");
                        actionLogItem.OutcomeError(ex2);
                    }
                }
                actionLogItem.OutcomeSuccess();
            }
            finally
            {
                IsExecuting = false;
            }
        }

        /// <summary>
        /// This function returns the metadata for the operator
        /// </summary>
        /// <returns></returns>
        public override string SaveOperatorSettingsToString()
        {
            // The block's settings are exactly the selector's settings. A DataSelector must be
            // assigned before saving or loading.
            if (DataSelector == null)
                throw new ArgumentNullException("DataSelector");

            return DataSelector.SaveSettingsToString();
        }

        /// <summary>
        /// This function loads the operator from a string representation of the settings
        /// </summary>
        /// <param name="text">The JSON string to load the settings from.</param>
        public override void LoadOperatorSettingsFromString(string text)
        {
            if (DataSelector == null)
                throw new ArgumentNullException("DataSelector");

            try
            {
                DataSelector.LoadSettingsFromText(text);
            }
            catch (Exception ex)
            {
                // A settings load failure is recorded as the block's error state instead of
                // propagating to the caller.
                Log.Error(ex, $"Couldn't load settings for dashboard block: {GetOperatorTypeName()}");
                HasError = true;
                ErrorMessage = $"Couldn't load settings";
                ErrorException = ex;
            }
        }
    }
}
