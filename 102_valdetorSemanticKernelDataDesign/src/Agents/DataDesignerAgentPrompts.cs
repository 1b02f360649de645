using valdetor.SemanticKernel.DataDesigner.Prompts;

namespace valdetor.SemanticKernel.DataDesigner.Agents
{
    /// <summary>
    /// Provides system prompts for the Data Designer agent.
    /// </summary>
    public static class DataDesignerAgentPrompts
    {
        /// <summary>
        /// The ETL methodology documentation the agent follows.
        /// </summary>
        public static string GetEtlMethodology()
        {
            return PromptLoader.EtlMethodology;
        }

        /// <summary>
        /// Gets the planning phase prompt for creating ETL plans.
        /// Combines the ETL methodology document with the planning instructions.
        /// </summary>
        /// <param name="contextSummary">Optional project context summary.</param>
        /// <param name="useErpKnowledge">When false, appends override to use only data model.</param>
        public static string GetPlanningPhasePrompt(string? contextSummary = null, bool useErpKnowledge = true)
        {
            // Section order is context, methodology, then planning instructions, each block closed
            // by a horizontal rule so the sections stay distinct.
            var sb = new System.Text.StringBuilder();

            // Null and empty summaries both skip the whole context section, so no empty heading or
            // separator is emitted; the context, when present, always comes first.
            if (!string.IsNullOrEmpty(contextSummary))
            {
                sb.Append("## Current Context\n\n");
                sb.Append(contextSummary);
                sb.Append("\n\n---\n\n");
            }

            // Inject ETL methodology document
            sb.Append("## ETL Methodology Reference\n\n");
            sb.Append(GetEtlMethodology());
            sb.Append("\n\n---\n\n");

            // Add planning-specific instructions
            sb.Append(PromptLoader.PlanningPhase);

            // Append ERP knowledge override if disabled
            if (!useErpKnowledge)
            {
                // The override is always appended last, after the phase instructions, so it comes
                // after anything in them that relies on ERP knowledge.
                sb.Append("\n\n");
                sb.Append(PromptLoader.NoErpKnowledgeOverride);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Gets the execution phase prompt for implementing approved plans.
        /// Combines the ETL methodology document with execution instructions.
        /// </summary>
        /// <param name="planContent">The approved plan content to execute.</param>
        /// <param name="contextSummary">Optional project context summary.</param>
        /// <param name="useErpKnowledge">When false, appends override to use only data model.</param>
        public static string GetExecutionPhasePrompt(string planContent, string? contextSummary = null, bool useErpKnowledge = true)
        {
            var sb = new System.Text.StringBuilder();

            if (!string.IsNullOrEmpty(contextSummary))
            {
                sb.Append("## Current Context\n\n");
                sb.Append(contextSummary);
                sb.Append("\n\n---\n\n");
            }

            // Replace placeholder with actual plan content
            var executionPrompt = PromptLoader.ExecutionPhase.Replace(
                "{{PLAN_CONTENT}}",
                planContent ?? "[No plan content available]");

            // Inject ETL methodology document
            sb.Append("## ETL Methodology Reference\n\n");
            sb.Append(GetEtlMethodology());
            sb.Append("\n\n---\n\n");

            // The plan text is placed after the methodology reference, so the execution
            // instructions and the approved plan sit nearest the end of the prompt.
            sb.Append(executionPrompt);

            // Append ERP knowledge override if disabled
            if (!useErpKnowledge)
            {
                sb.Append("\n\n");
                sb.Append(PromptLoader.NoErpKnowledgeOverride);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Gets the database assistant prompt for answering questions about existing databases.
        /// </summary>
        public static string GetDatabaseAssistantPrompt(string? contextSummary = null)
        {
            // This prompt never includes the methodology reference or the ERP override; only
            // optional context and the assistant instructions.
            var sb = new System.Text.StringBuilder();

            if (!string.IsNullOrEmpty(contextSummary))
            {
                sb.Append("## Current Context\n\n");
                sb.Append(contextSummary);
                sb.Append("\n\n---\n\n");
            }

            sb.Append(PromptLoader.DatabaseAssistant);

            return sb.ToString();
        }

        // ====================================================================
        // Deprecated prompts kept for backward compatibility.
        // ====================================================================

        /// <summary>
        /// Routing agent system prompt - DEPRECATED.
        /// Use unified agent with plan/execute modes instead.
        /// </summary>
        public static string Triage => "Use unified agent. This prompt is deprecated.";

        /// <summary>
        /// Gets the system prompt for the EventLogBuilder agent - DEPRECATED.
        /// Returns planning phase prompt for compatibility.
        /// </summary>
        public static string EventLogBuilder(string? contextSummary = null)
        {
            // Always uses ERP knowledge, since the default for useErpKnowledge is taken.
            return GetPlanningPhasePrompt(contextSummary);
        }

        /// <summary>
        /// Gets the system prompt for the Configuration agent - DEPRECATED.
        /// Returns planning phase prompt for compatibility.
        /// </summary>
        public static string Configuration(string? contextSummary = null)
        {
            return GetPlanningPhasePrompt(contextSummary);
        }

        /// <summary>
        /// Gets the system prompt for the active agent - uses planning phase by default.
        /// </summary>
        public static string GetSystemPrompt(string? contextSummary = null)
        {
            // Always returns the planning prompt with ERP knowledge enabled; callers needing
            // execution or the database assistant must call those methods directly.
            return GetPlanningPhasePrompt(contextSummary);
        }
    }
}
