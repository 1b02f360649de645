namespace valdetor.Engine.Blocks
{
    using valdetor.Engine.FilterAndCalculator;
    using valdetor.Engine.Helpers;
    using valdetor.Engine.Model.Super;
    using valdetor.SuperLogging;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;

    /// <summary>
    /// Base of all notebook blocks. Each block reads its input from ParentBlock.OutputCaseView and
    /// exposes its own OutputCaseView to its children. The result flags below are reset by
    /// ClearExecute.
    /// </summary>
    public class BaseBlock
    {
        public string? Title { get; set; }

        public string? Description { get; set; }

        public bool AutoTitle { get; set; }

        public bool Disabled { get; set; }

        public BaseBlock? ParentBlock { get; set; }

        public SuperCaseView? OutputCaseView { get; set; }

        /// <summary>
        /// Used to create a tree view of blocks on a user interface.
        /// </summary>
        public bool HasExecuted { get; set; }

        /// <summary>
        /// Is executing is used to know when a block has has started executing, but not yet completed the execution.
        /// This setting is int eh user interface and clearing will clear this setting as well.
        /// </summary>
        public bool IsExecuting { get; set; }

        public Guid? DisabledByUserId { get; set; }

        /// <summary>
        /// Reason the block was disabled
        /// </summary>
        [JsonProperty("DisableReason")]
        public string? DisabledReason { get; set; }


        public int? ImportanceScore { get; set; }

        public int? ImportanceScoreDefault { get; set; }
        public EmailFrequencyEnum EmailFrequency { get; set; }
        public DateTime DateCreated { get; set; }
        public Guid? CreatedByUserId { get; set; }
        public string? CreatedByUserDisplayName { get; set; }
        public string? EmailSettings { get; set; }
        public DateTime? DateModified { get; set; }
        public Guid? ModifiedByUserId { get; set; }
        public string? ModifiedByUserDisplayName { get; set; }
        public DateTime? TimeExecuted { get; set; }

        /// <summary>
        /// The later of the creation and modification dates. For example, created at t=10 and
        /// modified at t=9 gives t=10. Falls back to DateCreated when the block was never modified.
        /// </summary>
        [JsonIgnore]
        public DateTime LastModifiedDate
        {
            get
            {
                if (this.DateModified == null)
                    return DateCreated;
                if (this.DateCreated > this.DateModified.Value)
                    return this.DateCreated;
                return this.DateModified.Value;
            }
        }

        public bool DontSaveToDatabase { get; set; }

        public bool FeedbackRequired { get; set; }

        public delegate void ExecutedDelegate(BaseBlock block);

        public event ExecutedDelegate? ClearedEvent;

        public event ExecutedDelegate? ExecutedEvent;

        public bool HasError { get; set; }

        public string? ErrorMessage { get; set; }

        /// <summary>
        /// Not serialized: a reloaded block keeps HasError and ErrorMessage but loses the
        /// exception.
        /// </summary>
        [JsonIgnore]
        public Exception? ErrorException { get; set; }

        public bool HasWarning { get; set; }

        public string? WarningMessage { get; set; }

        /// <summary>
        /// Not serialized; the prompt exists only in memory.
        /// </summary>
        [JsonIgnore]
        public string? Prompt { get; set; }

        /// <summary>
        /// Prompt Id for prompts using pipeline
        /// </summary>
        [JsonIgnore]
        public int? PromptId { get; set; }

        /// <summary>
        /// A convenience connection to notebook.Investigation
        /// </summary>
        public ValdetorInvestigation? Investigation
        {
            get
            {
                if (this.Notebook != null)
                    return this.Notebook.Investigation;
                return null;
            }
        }

        /// <summary>
        /// Gets that if this notebook is used for operation center
        /// </summary>
        public bool IsUsedForOperationCenter
        {
            get
            {
                // False when there is no notebook or no investigation.
                if (this.Investigation != null && this.Investigation.IsUsedForOperationCenter)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// A convenience connection to notebook.Investigation.ProcessName
        /// </summary>
        public string? ProcessName
        {
            get
            {
                if (this.Investigation != null)
                    return this.Investigation.ProcessName;
                return null;
            }
        }

        /// <summary>
        /// Error outranks Warning, so a block with both flags set reports Error.
        /// </summary>
        public BlockResultTypeEnum ExecutionResult
        {
            get
            {
                if (HasError)
                    return BlockResultTypeEnum.Error;
                if (HasWarning)
                    return BlockResultTypeEnum.Warning;
                return BlockResultTypeEnum.Success;
            }
        }

        /// <summary>
        /// Returns true if there are no errors or warnings
        /// </summary>
        public bool IsOk
        {
            get
            {
                if (this.ExecutionResult == BlockResultTypeEnum.Success)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// The id of this block
        /// </summary>
        public Guid BlockId { get; set; }

        /// <summary>
        /// The templated block id, null if block was not created from a template.
        /// </summary>
        public Guid? TemplateId { get; set; }

        /// <summary>
        /// Display settings are settings for things like the maximum differences between two blocks.
        /// </summary>
        public string? DisplaySettings { get; set; }

        public TimeSpan ExecutionDuration { get; set; }

        /// <summary>
        /// WE have various block types, we identify anomalyBlocks by their properties. We want to know if an anomaly block should add or remove cases.
        /// This is what this flag does. It lets us know if this block should lead to adjustment of the existing case view cases.
        /// </summary>
        public virtual bool AlterCaseView => true;

        /// <summary>
        /// The notebook this block was associated with, we had to attach a notebook for the execution.
        /// </summary>
        public ValdetorNotebook? Notebook { get; set; }

        /// <summary>
        /// Id of the block this block was created from
        /// </summary>
        public Guid? CopiedFromId { get; set; }

        /// <summary>
        /// TimeExecuted is stamped in UTC before handlers run, so they can read it. A handler
        /// exception marks the block as errored and is logged, not rethrown. Handlers after a
        /// throwing one in the invocation list are not called.
        /// </summary>
        public void RaiseExecutedEvent()
        {
            try
            {
                TimeExecuted = DateTime.UtcNow;
                this.ExecutedEvent?.Invoke(this);
            }
            catch (Exception ex)
            {
                HasError = true;
                ErrorMessage = "Block error executed event. Block Title: " + Title;
                Log.Error(ex, $"Block error executed event. Block Title: {Title}, Block Id: {BlockId}");
            }
        }

        /// <summary>
        /// TimeExecuted is reset to null before handlers run. Handler failures are treated as in
        /// RaiseExecutedEvent.
        /// </summary>
        public void RaiseClearedEvent()
        {
            try
            {
                TimeExecuted = null;
                this.ClearedEvent?.Invoke(this);
            }
            catch (Exception ex)
            {
                HasError = true;
                ErrorMessage = "Block error cleared event. Block Title: " + Title;
                Log.Error(ex, $"Block error cleared event. Block Title: {Title}, Block Id: {BlockId}");
            }
        }

        /// <summary>
        /// Every new block gets a fresh id, so a restored id has to be assigned after construction.
        /// </summary>
        public BaseBlock() : base()
        {
            BlockId = Guid.NewGuid();
        }

        /// <summary>
        /// Resets the result state and the output view, then raises ClearedEvent. IsExecuting is
        /// not touched here. A handler failure during the event can set HasError again.
        /// </summary>
        public void ClearExecute()
        {
            HasExecuted = false;
            HasWarning = false;
            HasError = false;
            ErrorException = null;
            ErrorMessage = null;
            WarningMessage = null;
            OutputCaseView = null;
            this.RaiseClearedEvent();
        }

        /// <summary>
        /// Finishes the block with the given message. Warnings and the output view are cleared
        /// before ExecutedEvent is raised.
        /// </summary>
        public void SetExecutedWithError(string message)
        {
            this.HasExecuted = true;
            this.HasWarning = false;
            this.HasError = true;
            this.ErrorException = null;
            this.ErrorMessage = message;
            this.WarningMessage = null;
            OutputCaseView = null;
            this.RaiseExecutedEvent();
        }

        /// <summary>
        /// Returns the block type for this block.
        /// </summary>
        /// <returns></returns>
        public virtual BlockTypeEnum GetBlockType()
        {
            // Concrete blocks must override this, GetOperatorTypeName and
            // SaveOperatorSettingsToString, because SaveToJson calls all three and the base
            // versions throw.
            throw new ArgumentException();
        }

        /// <summary>
        /// This is used for UI generation and categorizes blocks. For instance is this is a filter, we return the filter operator type, i.e. FilterCaseInDateRange
        /// </summary>
        /// <returns></returns>
        public virtual string GetOperatorTypeName()
        {
            throw new ArgumentException();
        }

        /// <summary>
        /// Executes the block, relies on the current data store pased by the parent or to the constructor
        /// </summary>
        public virtual void Execute(Guid executionId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Saves operator settings as a string
        /// </summary>
        /// <returns></returns>
        public virtual string SaveOperatorSettingsToString()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Loads the operator settings to a string
        /// </summary>
        /// <param name="text"></param>
        public virtual void LoadOperatorSettingsFromString(string text)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Blocks with no output to persist return an empty string; LoadOutputFromString is a no-op
        /// to match.
        /// </summary>
        public virtual string SaveOutputToString()
        {
            return string.Empty;
        }

        public virtual void LoadOutputFromString(string text)
        {

        }

        /// <summary>
        /// This function returns this block as a JSON, it's best used inside of save block so that the operator type data is included.
        /// </summary>
        /// <returns></returns>
        public string SaveToJson()
        {
            // Only these fields are persisted. Results, error state, dates, user ids and Notebook
            // are not part of the saved settings.
            BlockSettings blockSettings = new BlockSettings
            {
                BlockType = this.GetBlockType(),
                BlockId = this.BlockId,
                Title = this.Title,
                Description = this.Description,
                OperatorTypeName = this.GetOperatorTypeName(),
                OperatorSettings = this.SaveOperatorSettingsToString(),
                AutoTitle = this.AutoTitle,
                Disabled = this.Disabled,
                DisplaySettings = this.DisplaySettings,
                FeedbackRequired = this.FeedbackRequired
            };
            return ValdetorJson.SerializeObject(blockSettings);
        }
        /// <summary>
        /// Converts a json string that was created by SaveToJson to a block settings class
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static BlockSettings ConvertToSettingsObject(string text)
        {
            // Malformed text throws, and nothing is caught here. The JSON literal null gives null.
            return JsonConvert.DeserializeObject<BlockSettings>(text);
        }

        /// <summary>
        /// Returns the number of cases in the case view, or 0 if there is none
        /// </summary>
        /// <returns></returns>
        [SuppressMessage("SonarQube", "S2486:Generic exceptions should not be ignored", Justification = "Just want to prevent failure of operation.", Scope = "member")]
        [SuppressMessage("Usage", "CA1031:Do not catch general exception types", Justification = "Just want to prevent failure of operation.", Scope = "member")]
        public static int CaseCount(SuperCaseView? caseView)
        {
            // A null view and a null Rows both count as 0, so callers such as logging can pass a
            // missing parent's view.
            if (caseView == null)
                return 0;
            if (caseView.Rows == null)
                return 0;
            return caseView.Rows.Count;
        }

        /// <summary>
        /// Returns the number of events in the case view, or 0 if there is none
        /// </summary>
        /// <returns></returns>
        public static int EventCount(SuperCaseView? caseView)
        {
            // Unlike CaseCount, Rows is not checked here; only a null view gives 0.
            if (caseView == null)
                return 0;
            return caseView.GetEventCount();
        }

        /// <summary>
        /// Generates an English statement of the action this operator performs.  For instance if this is a FilterOutDuplicates the
        /// return value would something like "Filtered out duplicates, leaving 21,041 of 25,342 cases remaining"
        /// </summary>
        /// <returns></returns>
        public virtual string? OperatorToEnglish()
        {
            // Block is the abstract base class, since this function should never be called we simply return a null.
            return null;
        }

        /// <summary>
        /// Saves any additional files required for this block to be completed defined
        /// </summary>
        /// <param name="blockDir"></param>
        public virtual void SaveBlockPackage(string blockDir)
        {
            // Do nothing for anything except the calculator block to save model file
        }
    }

    /// <summary>
    /// The serialized form written by SaveToJson and read by ConvertToSettingsObject.
    /// OperatorSettings holds the block's own settings string, which for AlertBlock is itself JSON.
    /// </summary>
    public class BlockSettings
    {
        public Guid BlockId { get; set; }
        public BlockTypeEnum BlockType { get; set; }
        public string? Title { get; set; }
        public string? Description { get; set; }
        public string? OperatorTypeName { get; set; }
        public string? OperatorSettings { get; set; }
        public bool AutoTitle { get; set; }
        public bool Disabled { get; set; }
        public string? DisplaySettings { get; set; }
        public bool FeedbackRequired { get; set; }
    }
}
