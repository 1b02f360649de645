using Newtonsoft.Json;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using valdetor.Llm.Base;

namespace valdetor.Engine.Enrichment.Operators.Misc
{
    /// <summary>
    /// Enrichment operator that sets the process metadata (name, display name, industry)
    /// on the SuperLog.
    /// </summary>
    public class OperatorSetProcessMetadata : IEnrichmentOperator
    {
        /// <summary>
        /// Gets the name of this operator.
        /// </summary>
        public string OperatorName => GetType().Name;

        /// <summary>
        /// The unique identifier/name of the process (e.g., "TellMeProcessL21", "LoanApplication").
        /// </summary>
        public string ProcessName { get; set; }

        /// <summary>
        /// The human-readable display name shown in the UI.
        /// </summary>
        public string ProcessDisplayName { get; set; }

        /// <summary>
        /// The industry or category (e.g., "Finance", "Healthcare", "Manufacturing").
        /// </summary>
        public string Industry { get; set; }

        /// <summary>
        /// The description of the process.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Notes about this process for documentation purposes.
        /// Up to ~600 characters recommended.
        /// </summary>
        public string Notes { get; set; }

        /// <summary>
        /// Notes about the ETL (Extract, Transform, Load) process for this data.
        /// Explains how the data was converted/transformed into the event log format.
        /// Up to ~600 characters recommended.
        /// </summary>
        public string EtlNotes { get; set; }

        /// <summary>
        /// Plain text instructions for LLM interactions with this process.
        /// </summary>
        public string LlmInstructionsText { get; set; }

        /// <summary>
        /// Executes this operator against a log.
        /// </summary>
        /// <param name="log">The log that the operator will execute against.</param>
        /// <param name="enrichmentBlockId">The id of the block that is being executed.</param>
        /// <param name="executionSettings">The execution settings for the enrichment.</param>
        /// <returns>The transformed event log with updated metadata.</returns>
        public SuperLog Execute(SuperLog log, System.Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            // Set ProcessName (unique identifier/name)
            if (ProcessName != null)
            {
                // Each property is copied only when it is non-null, so leaving a setting null
                // keeps the log's current value. An empty string still overwrites it.
                log.ProcessName = ProcessName;
            }

            // Set ProcessDisplayName (human-readable name)
            if (ProcessDisplayName != null)
            {
                log.ProcessDisplayName = ProcessDisplayName;
            }

            // Set Industry
            if (Industry != null)
            {
                log.Industry = Industry;
            }

            // Set Description
            if (Description != null)
            {
                log.Description = Description;
            }

            // Set Notes
            if (Notes != null)
            {
                log.Notes = Notes;
            }

            // Set ETL Notes
            if (EtlNotes != null)
            {
                log.EtlNotes = EtlNotes;
            }

            // Set LLM Instructions
            if (LlmInstructionsText != null)
            {
                // A new wrapper is built on each run, so every instruction name on the log returns
                // this same text.
                log.LlmInstructions = new SimpleLlmInstructions(LlmInstructionsText);
            }

            return log;
        }

        /// <summary>
        /// Provides the ability to check if an operator is already calculated and
        /// has the resulting data stored in the SuperLog.
        /// This is the default which tells the enrichment to always run this operator.
        /// </summary>
        /// <param name="log">The log that the operator will execute against.</param>
        /// <returns>True if the operator is already calculated and the resulting data is already part of the log.</returns>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            return false;
        }

        /// <summary>
        /// Saves the current settings for this enrichment to text for Json
        /// </summary>
        /// <returns>A string with the Json parameterized settings for this enrichment.</returns>
        public string SaveSettingsToString()
        {
            var settings = JsonSuperConverter.SerializeObject(this);
            return settings;
        }

        /// <summary>
        /// Loads the enrichment settings
        /// </summary>
        /// <param name="text">The Json text as a string with the settings for this enrichment.</param>
        public void LoadSettingsFromText(string text)
        {
            // All seven fields are replaced together, so a field absent from the JSON becomes null
            // and then leaves the log untouched on Execute.
            var operatorSettings = JsonConvert.DeserializeObject<OperatorSetProcessMetadata>(text);
            if (operatorSettings != null)
            {
                ProcessName = operatorSettings.ProcessName;
                ProcessDisplayName = operatorSettings.ProcessDisplayName;
                Industry = operatorSettings.Industry;
                Description = operatorSettings.Description;
                Notes = operatorSettings.Notes;
                EtlNotes = operatorSettings.EtlNotes;
                LlmInstructionsText = operatorSettings.LlmInstructionsText;
            }
        }
    }

    /// <summary>
    /// Simple implementation of ILlmInstructions that returns the same instructions for all names.
    /// New instance created for each log from serialized data.
    /// </summary>
    public class SimpleLlmInstructions : ILlmInstructions
    {
        /// <summary>
        /// The same text is returned for every name; it may be null if null is passed in.
        /// </summary>
        private readonly string _instructions;

        public SimpleLlmInstructions(string instructions)
        {
            _instructions = instructions;
        }

        public string GetInstructions(string instructionName) => _instructions;
    }
}
