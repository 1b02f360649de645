/*
 * Narrows a parent block's case view through an IFilter and publishes the result as this block's
 * output. Execute checks the parent and the filter, passes a disabled block's input straight
 * through, and otherwise runs the filter, records its duration and raises the executed event. A
 * FilterWarningException or any other failure still passes the parent's view through unchanged,
 * but flags a warning or an error. Settings are saved and loaded as text through the filter
 * itself, and filters can be built by reflection from a type name.
 */
using valdetor.SuperLogging;
using valdetor.Engine.FilterAndCalculator.Filter;
using System;
using System.Linq;
using System.Diagnostics;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.Blocks
{
    /// <summary>
    /// Filter Block - Has an engine filter as the operator
    /// </summary>
    public class FilterBlock : BaseBlock
    {
        /// <summary>
        /// Leaves Filter null: Execute then ends in the error path, and saving or loading settings
        /// throws until a filter is assigned.
        /// </summary>
        public FilterBlock()
        {
            // empty require new parameter to param constructor
        }
        /// <inheritdoc/>
        public FilterBlock(string title, IFilter filter)
        {
            Title = title;
            Filter = filter;
        }

        /// <summary>
        /// Filter operator, the logic that provides the cases that pass through this filter
        /// </summary>
        public IFilter? Filter { get; set; }

        /// <summary>
        /// Get the type of block
        /// </summary>
        /// <returns></returns>
        public override BlockTypeEnum GetBlockType()
        {
            return Blocks.BlockTypeEnum.Filter;
        }

        /// <summary>
        /// Gets the operator type name
        /// </summary>
        /// <returns></returns>
        public override string GetOperatorTypeName()
        {
            // Gives the filter's runtime class name, or an empty string when none is set; the
            // settings-load error message uses it.
            if (Filter != null)
            {
                return Filter.GetType().Name;
            }

            return "";
        }

        /// <summary>
        /// Execute the filter block
        /// </summary>
        /// <param name="executionId"></param>
        public override void Execute(Guid executionId)
        {
            // Checked before the action log is started because the log reads case and event counts
            // from the parent's output.
            if (ParentBlock == null)
            {
                throw new Exception("Parent block is null");
            }

            var actionLog = ActionLog.StartLogAction
                ("Execute", "Execute", "Engine", "FilterBlock", BlockId, Filter?.GetType().Name, Notebook?.NotebookId, Notebook?.Name, executionId, CaseCount(ParentBlock.OutputCaseView), EventCount(ParentBlock.OutputCaseView));
            Stopwatch sw = Stopwatch.StartNew();

            try
            {
                ClearExecute();

                // A disabled block hands on its parent's view unchanged and returns without
                // raising the executed event or recording an outcome in the action log.
                if (Disabled)
                {
                    OutputCaseView = ParentBlock.OutputCaseView;
                    
                    HasExecuted = true;
                    IsExecuting = false;
                    return;
                }

                IsExecuting = true;
                HasError = false;

                if (ParentBlock == null)
                {
                    OutputCaseView = null;
                }
                else if (ParentBlock.OutputCaseView == null)
                {
                    // These exceptions land in the general catch below, which flags the error and
                    // still passes the parent's view on.
                    throw new InvalidOperationException(
                        $"Filter block '{Title}' cannot run: parent block '{ParentBlock.Title}' produced no case view. " +
                        "Verify that the parent block executed successfully and emitted data before this filter.");
                }
                else if (Filter is null)
                {
                    throw new InvalidOperationException(
                        $"Filter block '{Title}' cannot run: no filter is configured. " +
                        "Assign a filter in the block editor and re-run the notebook.");
                }
                else
                {
                    // The duration is read after filtering, so it covers the filter's own run
                    // time; event handler errors are logged and do not fail the block.
                    OutputCaseView = Filter.Filter(ParentBlock.OutputCaseView);
                    HasExecuted = true;
                    
                    try
                    {
                        ExecutionDuration = sw.Elapsed;
                        RaiseExecutedEvent();
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Filter block event error: " + ex.Message);
                    }
                }

                // Reached only when no exception occurred.
                IsExecuting = false;
                actionLog.OutcomeSuccess();
            }
            catch (FilterWarningException warningEx)
            {
                // On a warning, output equals input and the executed event is still raised, but no
                // outcome is recorded in the action log.
                HasWarning = true;
                IsExecuting = false;
                WarningMessage = warningEx.Message;
                // Don't filter - output = input when filter doesn't apply
                if (ParentBlock != null)
                {
                    OutputCaseView = ParentBlock.OutputCaseView;
                    HasExecuted = true;
                    
                    try
                    {
                        RaiseExecutedEvent();
                    }
                    catch (Exception ex)
                    {
                        Log.Warning("Filter block event error2: " + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                // On error, the parent's view is still passed on so later blocks have input;
                // details go into ErrorException and ErrorMessage and the outcome is recorded as
                // an error.
                HasError = true;
                IsExecuting = false;
                
                if (ParentBlock != null)
                {
                    OutputCaseView = ParentBlock.OutputCaseView;
                    HasExecuted = true;
                    
                    try
                    {
                        RaiseExecutedEvent();
                    }
                    catch (Exception ex2)
                    {
                        Log.Error(ex2, "Filter block event error2: " + ex2.Message);
                    }
                }

                {
                    var filterName = "";
                    try
                    {
                        filterName = "Filter";
                    }
                    catch
                    {
                        // ignore
                    }

                    Log.Error(ex, $"Filter block error. {filterName}. BlockId: {BlockId}, Block Title: {Title}, Notebook Name: {Notebook?.Name}");
                    ErrorException = ex;
                    ErrorMessage = $"Filter block error for {filterName}. BlockId: {BlockId}, Block Title: {Title}, Notebook Name: {Notebook?.Name}, Error: {ex.Message}";
                }
                actionLog.OutcomeError(ex);
            }
        }

        /// <summary>
        /// Null if the parent, its view or this block's output is missing; otherwise
        /// SuperCaseView.GetRemovedCases works out the result from the parent's view and this
        /// block's output.
        /// </summary>
        public SuperCaseView? GetRemovedCases()
        {
            if (ParentBlock == null)
            {
                return null;
            }

            if (ParentBlock.OutputCaseView == null)
            {
                return null;
            }

            if (OutputCaseView == null)
            {
                return null;
            }

            return SuperCaseView.GetRemovedCases(ParentBlock.OutputCaseView, OutputCaseView);
        }

        /// <summary>
        /// Get the settings for the filter so we can save it
        /// </summary>
        /// <returns></returns>
        public override string SaveOperatorSettingsToString()
        {
            if (Filter == null)
            {
                throw new Exception("Filter is null");
            }

            return Filter.SaveSettingsToString();
        }

        /// <summary>
        /// Load the filter settings from a string doesn't save back
        /// </summary>
        /// <param name="text"></param>
        /// <exception cref="Exception"></exception>
        public override void LoadOperatorSettingsFromString(string text)
        {
            if (Filter == null)
            {
                throw new Exception("Filter is null");
            }

            // Load failures do not throw: the block is flagged with an error, a short message and
            // the caught exception.
            try
            {
                Filter.LoadSettingsFromText(text);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Couldn't load settings for filter: " + GetOperatorTypeName());
                HasError = true;
                ErrorMessage = "Couldn't load settings";
                ErrorException = ex;
            }
        }

        public override string? OperatorToEnglish()
        {
            // The text needs the parent's view; the result is null when that view or the filter is
            // missing.
            if (ParentBlock?.OutputCaseView == null)
            {
                return null;
            }

            return Filter?.ToEnglish(ParentBlock.OutputCaseView);
        }

        /// <summary>
        /// Create the filter block based on the name of the filter operator
        /// </summary>
        /// <param name="operatorName"></param>
        /// <returns></returns>
        public static IFilter? CreateFilterFromOperatorName(string operatorName)
        {
            if (operatorName == null)
            {
                return null;
            }

            valdetor.Engine.FilterAndCalculator.Filter.Attribute.FilterAttribute filterAttribute = new valdetor.Engine.FilterAndCalculator.Filter.Attribute.FilterAttribute();

            // Every loaded assembly and type is scanned and only the simple type name is compared,
            // so the first match in any namespace is used; if that type is not an IFilter, the
            // result is null and the search stops there.
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (var type in assembly.GetTypes())
                {
                    if (type.Name == operatorName)
                    {
                        return Activator.CreateInstance(type) as IFilter;
                    }
                }
            }

            return null;

        }
    }
}
