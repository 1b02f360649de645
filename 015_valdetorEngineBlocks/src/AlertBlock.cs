namespace valdetor.Engine.Blocks
{
    using valdetor.Blocks.Attributes;
    using valdetor.Engine.Blocks.AlertOperators;
    using valdetor.Engine.Blocks.Factory;
    using valdetor.Engine.FilterAndCalculator;
    using valdetor.Engine.FilterAndCalculator.Calculators;
    using valdetor.Engine.Helpers;
    using valdetor.Engine.Model.Super;
    using valdetor.SuperLogging;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Reflection;

    /// <summary>
    /// Persisted as the first element of the array written by SaveOperatorSettingsToString.
    /// </summary>
    public class AlertBlockSettings
    {
        public Guid[]? EmailGroupIds { get; set; }
        public AlertBlockSettings()
        {
        }
    }

    /// <summary>
    /// The AlertBlock is used to create custom alerts that can be triggered based on the results of other blocks in your notebook.
    /// Use this block when you need to monitor specific metrics or conditions and send notifications when thresholds are exceeded.
    /// The block takes input from other blocks in the notebook and evaluates them against defined conditions. When a condition is met, the alert block
    /// produces an output with importance score, facts, and recommendations that can be sent to process managers via email.
    /// Examples of AlertBlock usage in return: "Alert when case count exceeds 10,000", "Trigger alert if compliance rate drops below 95%",
    /// "Send notification when SLA violations increase by 20%", "Monitor and alert on unusual transaction patterns".
    /// This block is essential for creating operational intelligence dashboards and automated monitoring in valdetor.
    /// </summary>
    public class AlertBlock : BaseBlock
    {
        /// <summary>
        /// The alert Block holds the alert we wish to execute
        /// </summary>
        [JsonConverter(typeof(AlertOperatorConverter))]
        public AlertOperatorBase? AlertOperator { get; set; }
        public AlertBlockSettings Settings { get; set; }
        /// <summary>
        /// For an alert block, we always generate an output peace
        /// </summary>
        public AlertOutput? Output { get; set; }

        /// <summary>
        /// Sets Settings and both importance scores to 50. The title/operator constructor chains to
        /// base() only and sets none of these.
        /// </summary>
        public AlertBlock() : base ()
        {
            Settings = new AlertBlockSettings();
            ImportanceScore = 50;
            ImportanceScoreDefault = 50;
        }

        public AlertBlock(string title, AlertOperatorBase alertOperator) : base()
        {
            this.Title = title;
            this.AlertOperator = alertOperator;
        }

        /// <summary>
        /// Clears earlier results, then either passes the parent's case view through (when
        /// disabled) or runs the operator against the parent block. Failures are recorded in
        /// HasError, ErrorMessage and ErrorException rather than rethrown.
        /// </summary>
        public override void Execute(Guid executionId)
        {
            try
            {
                ClearExecute();

                // A disabled alert still hands on its parent's case view so downstream blocks keep
                // their input, and it reports no alert triggered. It returns before the action log
                // starts, so disabled runs are not logged.
                if (Disabled)
                {
                    if (this.ParentBlock == null)
                        throw new Exception("Parent block is null");

                    OutputCaseView = this.ParentBlock.OutputCaseView;
                    this.HasExecuted = true;
                    this.IsExecuting = false;
                    this.Output = new AlertOutput()
                    {
                        AlertTriggered = false
                    };
                    return;
                }
            }
            catch (Exception ex)
            {
                // A failure while clearing is recorded, but execution carries on to the logging
                // and operator steps below.
                HasError = true;
                ErrorException = ex;
                ErrorMessage = "AlertBlock clearing error: " + ex.Message;
            }
            // Case and event counts come from the parent's view and are 0 when there is no parent
            // or view.
            var actionLogItems = ActionLog.StartLogAction("Execute",
                "Execute",
                "Engine",
                "AlertBlock",
                BlockId,
                AlertOperator?.GetType().Name,
                Notebook?.NotebookId,
                Notebook?.Name,
                executionId,
                CaseCount(this.ParentBlock?.OutputCaseView),
                EventCount(this.ParentBlock?.OutputCaseView));

            var watch = Stopwatch.StartNew();

            try
            {
                if (this.AlertOperator != null)
                {
                    // The parent's case view is passed on unchanged; an alert never changes the
                    // cases.
                    if (this.ParentBlock == null)
                        OutputCaseView = null;
                    else
                    {
                        this.OutputCaseView = this.ParentBlock.OutputCaseView;
                        this.HasExecuted = true;
                    }

                    // Checked after the pass-through, so a missing parent leaves OutputCaseView
                    // null before the exception reaches the catch below.
                    ArgumentNullException.ThrowIfNull(Notebook, nameof(Notebook));
                    ArgumentNullException.ThrowIfNull(this.ParentBlock, nameof(this.ParentBlock));

                    Output = AlertOperator.Execute(this.ParentBlock, Notebook);
                    // Exceptions here are only logged. RaiseExecutedEvent already catches handler
                    // failures and records them on the block.
                    try
                    {
                        ExecutionDuration = watch.Elapsed;
                        this.RaiseExecutedEvent();
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, $"Alert block event error: {ex.Message}");
                    }
                }
                else
                {
                    // Without an operator the block still counts as executed, and the error is
                    // carried on both the output and the block.
                    Output = new AlertOutput()
                    {
                        HasError = true,
                        ErrorMessage = "No available Alert Operator",
                        AlertOperatorType = AlertOperatorTypeEnum.Unknown,
                        AlertTriggered = false,
                    };
                    HasError = true;
                    ErrorMessage = Output.ErrorMessage;
                    HasExecuted = true;
                }
                // Also reached when no operator was set, so the action log records that case as a
                // success.
                actionLogItems.OutcomeSuccess();
            }
            catch (Exception ex)
            {
                HasError = true;
                HasExecuted = true;

                string operatorName = "";
                // Guarded so that building the error message can't throw from inside the catch.
                try
                {
                    operatorName = $"{this.AlertOperator?.GetType()}";
                }
                catch {}

                Log.Error(ex, "Alert block error: " + operatorName);
                ErrorMessage = "Alert block error: " + operatorName + " - " + ex.Message;
                ErrorException = ex;
                actionLogItems.OutcomeError(ex);
            }
        }

        /// <summary>
        /// The block type for this block
        /// </summary>
        /// <returns></returns>
        public override BlockTypeEnum GetBlockType()
        {
            return BlockTypeEnum.AlertBlock;
        }
        /// <summary>
        /// Returns an empty string, not null, when no operator is set.
        /// </summary>
        public override string GetOperatorTypeName()
        {
            if (this.AlertOperator != null)
                return this.AlertOperator.GetType().Name;
            return "";
        }

        /// <summary>
        /// Saves the operator settings in a string
        /// </summary>
        /// <returns></returns>
        public override string SaveOperatorSettingsToString()
        {
            // Element 0 is the block settings JSON. Element 1 is the operator's own settings
            // string, left null when there is no operator.
            string[] saveText = new string[2];
            saveText[0] = ValdetorJson.SerializeObject(Settings);
            if (AlertOperator != null)
                saveText[1] = AlertOperator.SaveSettingsToString();
            return ValdetorJson.SerializeObject(saveText);
        }

        /// <summary>
        /// Loads the operator settings from a text string
        /// </summary>
        /// <param name="text"></param>
        public override void LoadOperatorSettingsFromString(string text)
        {
            try
            {
                // Reads the array written by SaveOperatorSettingsToString. Operator settings are
                // applied only to an operator already assigned; this method never creates one. If
                // element 0 fails to parse, element 1 is not applied and the block is flagged with
                // an error.
                var data = JsonConvert.DeserializeObject<string[]>(text);
                if (data != null && data.Length > 0)
                {
                    Settings = JsonConvert.DeserializeObject<AlertBlockSettings>(data[0]);

                    if (this.AlertOperator != null && data.Length > 1)
                    {

                        this.AlertOperator.LoadSettingsFromText(data[1]);
                    }
                }
            }
            catch (Exception ex)
            {
                string type = "";
                if (this.AlertOperator != null)
                    type = this.AlertOperator.GetType().Name;
                Log.Error(ex, "Couldn't load settings for filter: " + type);
                HasError = true;
                ErrorMessage = "Couldn't load settings";
                ErrorException = ex;

            }
        }
        /// <summary>
        /// Generates an alert operator based on it's string name
        /// </summary>
        /// <param name="blockOperatorName"></param>
        /// <returns></returns>
        [SuppressMessage("SonarQube", "S3011:Reflection should not be used to increase accessibility of classes, methods, or fields", Justification = "This is a critical function, and this is the method that works", Scope = "member")]
        public static AlertOperatorBase? GenerateAlertOperator(string? blockOperatorName)
        {
            // Scans every type in every loaded assembly and stops at the first whose short name
            // matches exactly. If that type isn't an AlertOperatorBase, the result is null even if
            // a later type would fit. Activator needs a public parameterless constructor on the
            // matched type.
            if (blockOperatorName == null)
                return null;

            CalculatorActivityFrequency dummy = new CalculatorActivityFrequency();

            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (Type t in assembly.GetTypes())
                {
                    if (t.Name == blockOperatorName)
                        return Activator.CreateInstance(t) as AlertOperatorBase;
                }
            }

            return null;
        }
    }
}
