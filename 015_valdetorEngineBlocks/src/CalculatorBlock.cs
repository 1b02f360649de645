/*
 * Runs a calculator object against the case view of the parent block and passes that view on
 * unchanged, keeping the calculator's result as separate output data. Execute clears the old state
 * and stops early for a disabled block. Otherwise it gives the calculator whatever context its
 * interfaces ask for (database details, the notebook, case views from before earlier filters),
 * calls Calculate, and turns the result into error or warning flags. Saving and loading settings
 * and output are handed to the calculator's own string methods. Knowledge text is built from
 * OutputData, so it needs a prior execution or load.
 */
using valdetor.Engine.FilterAndCalculator;
using valdetor.Engine.FilterAndCalculator.Calculator.Database;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Model.Super;
using valdetor.SuperLogging;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace valdetor.Engine.Blocks
{
    public class CalculatorBlock : BaseBlock
    {
        /// <summary>
        /// Because this is dynamic, calls such as Calculate, SaveSettingsToString or ToEnglish are
        /// bound at runtime, so a calculator that lacks one fails with a runtime binder exception
        /// instead of a compile error.
        /// </summary>
        public dynamic Calculator { get; set; }

        /// <summary>
        /// Set by Execute or LoadOutputFromString and read by SaveOutputToString, SaveBlockPackage
        /// and GenerateChatText; it stays null until one of the setters has run.
        /// </summary>
        public CalculatorOutputBase OutputData;

        /// <summary>
        /// Returns null instead of throwing when the block has no notebook, so
        /// DatabaseCalculatorInformation can still be built.
        /// </summary>
        public string GetDatabaseConnectionString()
        {
            if (Notebook == null)
                return null;
            return Notebook.DatabaseConnectionString;
        }

        /// <summary>
        /// Has the same null fallback as GetDatabaseConnectionString and feeds NoteBookId of the
        /// database information.
        /// </summary>
        private Guid? GetNotebookId()
        {
            if (Notebook == null)
                return null;
            return Notebook.NotebookId;
        }

        public CalculatorBlock()
        {

        }

        public CalculatorBlock(string title, object calculator)
        {
            Title = title;
            Calculator = calculator;
        }


        public override BlockTypeEnum GetBlockType()
        {
            return BlockTypeEnum.Calculator;
        }

        public override string GetOperatorTypeName()
        {
            if (Calculator == null)
                return "";
            return Calculator.GetType().Name;
        }

        /// <summary>
        /// The view passed downstream is always the parent's OutputCaseView (or null without a
        /// parent); the calculator only fills OutputData and the error or warning state.
        /// </summary>
        public override void Execute(Guid executionId)
        {
            try
            {
                ClearExecute();
                // A disabled block copies the parent's view and reports itself executed without
                // running the calculator, starting the action log or raising the executed event.
                if (Disabled)
                {
                    OutputCaseView = this.ParentBlock?.OutputCaseView;
                    this.HasExecuted = true;
                    this.IsExecuting = false;
                    return;
                }
            }
            catch (Exception ex)
            {
                this.HasError = true;
                this.ErrorException = ex;
                this.ErrorMessage = "Calculator clearing error: " + ex.Message;
            }

#pragma warning disable 0168
            // initialize the actionLog for these calcuated calculator
            var actionLogItem =
              ActionLog.StartLogAction(
                      "Execute",
                      "Execute",
                      "Engine",
                      nameof(CalculatorBlock),
                      this.BlockId,
                      (Calculator?.GetType()?.Name is null) ? "N/A" : $"{Calculator.GetType().Name}",
                      this.Notebook?.NotebookId,
                      this.Notebook?.Name,
                      executionId,
                      BaseBlock.CaseCount(this.ParentBlock?.OutputCaseView),
                      BaseBlock.EventCount(this.ParentBlock?.OutputCaseView)
                      );

            Stopwatch timer = Stopwatch.StartNew();

            try
            {
                this.IsExecuting = true;
                this.HasError = false;

                // With no parent the calculator is not run, the view is set to null and
                // HasExecuted is not set, yet the action log still records success.
                if (ParentBlock == null)
                {
                    this.OutputCaseView = null;
                }
                else
                {
                    try
                    {
                        // Each injection step has its own try, so a failure is logged and the
                        // remaining steps and the calculation still run.
                        var databaseCalculator = Calculator as IDatabaseCalculator;
                        if (databaseCalculator != null)
                        {
                            var info = new DatabaseCalculatorInformation()
                            {
                                DatabaseConnectionString = this.GetDatabaseConnectionString(),
                                NoteBookId = this.GetNotebookId()
                            };
                            databaseCalculator.SetDatabaseCalculatorInformation(info);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Error setting connectionstring: " + ex.Message);
                    }
                    try
                    {
                        var needNotebook = Calculator as INeedNotebook;
                        if (needNotebook != null)
                            needNotebook.QueryNotebook = (IQueryNotebook)this.Notebook;
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Error setting notebook on calculator: " + ex.Message);
                    }
                    try
                    {
                        // Only calculators that ask for at least one previous filter get the
                        // before and after views.
                        var usePrevious = Calculator as IUsePreviousFilters;
                        if (usePrevious != null && usePrevious.NumberOfFilters > 0)
                        {
                            Log.Information("usePreviousFilters is not null");
                            if (ParentBlock != null)
                            {
                                usePrevious.AfterCaseView = ParentBlock.OutputCaseView;

                                BaseBlock block = ParentBlock;
                                int filterCount = 0;
                                // Walks up the chain counting FilterBlocks. Example with Root ->
                                // F1 -> F2 -> this and NumberOfFilters 2: F2 counts 1 and moves to
                                // F1, F1 counts 2 and moves to Root, so BeforeCaseView becomes
                                // Root's view. The loop stops at a block with no parent, and that
                                // block is never counted.
                                while (block.ParentBlock != null && filterCount < usePrevious.NumberOfFilters)
                                {
                                    if (block is FilterBlock)
                                        filterCount += 1;
                                    block = block.ParentBlock;
                                }
                                // When fewer matching filters are found, BeforeCaseView is left as
                                // it was.
                                if (filterCount == usePrevious.NumberOfFilters)
                                {
                                    usePrevious.BeforeCaseView = block.OutputCaseView;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Error setting connectionstring: " + ex.Message);
                    }

                    // A missing calculator throws here and the outer catch turns it into the
                    // block's error state.
                    ArgumentNullException.ThrowIfNull(Calculator);

                    if (ParentBlock != null)
                    {
                        // Calculate gets the parent's view, and its returned object becomes
                        // OutputData.
                        this.OutputData = Calculator.Calculate(ParentBlock.OutputCaseView);

                        this.OutputCaseView = this.ParentBlock.OutputCaseView;
                        this.HasExecuted = true;
                        // A null Result, or one with IsOk true, counts as success; only the Error
                        // and Warning result types set flags.
                        if (OutputData.Result != null && OutputData.Result.IsOk == false)
                        {
                            if (OutputData.Result.ResultType == BlockResultTypeEnum.Error)
                            {
                                this.HasError = true;
                                this.ErrorMessage = OutputData.Result.GetFullMessage();
                            }
                            else if (OutputData.Result.ResultType == BlockResultTypeEnum.Warning)
                            {
                                this.HasWarning = true;
                                this.WarningMessage = OutputData.Result.GetFullMessage();
                            }
                        }

                        try
                        {
                            // The duration is recorded only on this success path, just before
                            // listeners are notified.
                            this.ExecutionDuration = timer.Elapsed;
                            RaiseExecutedEvent();
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex, "Calculator block event error: " + ex.Message);
                        }
                    }
                }
                this.IsExecuting = false;
                actionLogItem.OutcomeSuccess();
            }
            catch (Exception ex)
            {
                // Even on failure the block passes the parent's view on and raises the executed
                // event, so downstream blocks can still proceed.
                this.HasError = true;
                this.IsExecuting = false;
                string error = "";
                try
                {
                    // Getting the type name is wrapped separately so that a failure here cannot
                    // stop the error from being recorded.
                    error = $"{Calculator?.GetType()}";
                }
                catch
                {
                }
                Log.Error(ex, $"Calculator error: {error} (BlockId {BlockId}, Title {Title})");

                this.ErrorException = ex;
                this.ErrorMessage = "Calculator error: " + ex.Message + " - " + error;

                if (ParentBlock != null)
                {
                    this.OutputCaseView = this.ParentBlock.OutputCaseView;
                    this.HasExecuted = true;
                    try
                    {
                        RaiseExecutedEvent();
                    }
                    catch (Exception ex2)
                    {
                        Log.Error(ex2, "Calculator block event error2: " + ex.Message);
                    }
                }
                actionLogItem.OutcomeError(ex);
            }
#pragma warning restore 0168
        }

        /// <summary>
        /// The case view is passed through untouched; all computed data lives in OutputData.
        /// </summary>
        public override bool AlterCaseView
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Throws when no calculator is set, unlike LoadOperatorSettingsFromString, which catches
        /// the failure and records it as the block's error.
        /// </summary>
        public override string SaveOperatorSettingsToString()
        {
            ArgumentNullException.ThrowIfNull(Calculator);

            return Calculator.SaveSettingsToString();
        }

        public override void LoadOperatorSettingsFromString(string text)
        {
            try
            {
                ArgumentNullException.ThrowIfNull(Calculator);

                Calculator.LoadSettingsFromText(text);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Couldn't load settings for calculator " + GetOperatorTypeName());
                this.HasError = true;
                this.ErrorMessage = "Couldn't load settings";
                this.ErrorException = ex;
            }
        }

        /// <summary>
        /// Replaces OutputData with whatever the calculator deserializes, without executing.
        /// </summary>
        public override void LoadOutputFromString(string text)
        {
            ArgumentNullException.ThrowIfNull(Calculator);

            this.OutputData = Calculator.LoadOutputFromString(text);
        }

        public override string SaveOutputToString()
        {
            ArgumentNullException.ThrowIfNull(Calculator);

            return Calculator.SaveOutputToString(OutputData);
        }


        /// <summary>
        /// Returns null when there is no parent view or no calculator, because the calculator
        /// describes itself relative to that view.
        /// </summary>
        public override string OperatorToEnglish()
        {
            if (ParentBlock?.OutputCaseView == null)
                return null;

            return Calculator?.ToEnglish(ParentBlock.OutputCaseView);
        }


        /// <summary>
        /// Builds a calculator from a simple type name by scanning every loaded assembly and
        /// creating the first type whose Name matches. Namespaces are ignored, the match is not
        /// checked to be a calculator, and Activator needs a public parameterless constructor.
        /// </summary>
        public static object GenerateCalculator(string blockOperatorName)
        {
            if (blockOperatorName == null)
                return null;

            var calculatorActivityFrequency = new CalculatorActivityFrequency();

            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (var type in assembly.GetTypes())
                {
                    if (type.Name == blockOperatorName)
                        return Activator.CreateInstance(type);
                }
            }
            return null;
        }

        /// <summary>
        /// The directory is created even when there is no output to write into it.
        /// </summary>
        public override void SaveBlockPackage(string blockDir)
        {
            System.IO.Directory.CreateDirectory(blockDir);
            if (OutputData != null)
                OutputData.SaveCalculatorPackage(blockDir);
        }

        #region GenerateBaseKnowledge

        /// <summary>
        /// Generates formatted plain text content for this calculator block's knowledge base entry.
        /// </summary>
        private string GenerateChatText()
        {
            // Returns an empty string when the calculator produces no chat text, so the title and
            // description are only added alongside real content.
            var content = new StringBuilder();

            // Throws when the block has never been executed or loaded, because the text comes
            // entirely from OutputData.
            ArgumentNullException.ThrowIfNull(OutputData);

            // Generate the complete chat text in the calculator
            var chatText = OutputData.GenerateChatText();

            if (!String.IsNullOrEmpty(chatText))
            {
                content.AppendLine($"Block Title: {Title}");
                if (!String.IsNullOrWhiteSpace(Description))
                {
                    content.AppendLine($"Block Description : {Description}");
                }

                content.AppendLine(chatText);
            }

            return content.ToString();
        }


        /// <summary>
        /// Generates a BaseKnowledge record for this calculator block based on its results.
        /// Call this after the block has been executed to generate knowledge from its outputs.
        /// </summary>
        public BaseKnowledge GenerateBaseKnowledge()
        {
            // The segment title falls back to "Untitled Block", but the raw Title, which may be
            // null, is passed as the final argument.
            var content = GenerateChatText();
            return BaseKnowledge.FromMessageSection(
                new KnowledgeSegment(this.Title ?? "Untitled Block", content),
                "Block",
                this.Title);
        }
        #endregion GenerateBaseKnowledge
    }
}
