/*
 * Exposes a gated, multi-step workflow to a Semantic Kernel agent as kernel functions that all
 * report back in plain text the model can read. AdvanceGate parses a JSON object, writes each
 * value into both the current gate and the workflow-wide data, checks the gate's required fields,
 * then increments CurrentGateIndex and describes either the next gate or a final summary.
 * StoreWorkflowData writes one field the same way without advancing. GetWorkflowStatus and
 * GetCollectedData only read the shared WorkflowConfig. Optional callbacks given to the
 * constructor let the host observe stored data and gate advances, and perform file saves; most
 * failures come back as "ERROR:" strings rather than exceptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Text.Json;
using Microsoft.SemanticKernel;
using valdetor.SemanticKernel.DataDesigner.Workflows;

namespace valdetor.SemanticKernel.DataDesigner.Plugins
{
    /// <summary>
    /// Semantic Kernel plugin for managing guided workflow gates.
    /// Exposes workflow operations as Kernel Functions that the AI agent can call.
    /// </summary>
    public class WorkflowPlugin
    {
        /// <summary>
        /// The one workflow state that every kernel function reads and mutates; the constructor
        /// rejects null, so no member re-checks it.
        /// </summary>
        private readonly WorkflowConfig _workflow;
        /// <summary>
        /// Receives the finished GateAdvanceResult once per successful advance, after its Message
        /// is filled in; null means nobody is notified.
        /// </summary>
        private readonly Action<GateAdvanceResult> _onGateAdvanced;
        /// <summary>
        /// Gets each stored field's key and value, called only after both the gate and the workflow
        /// have been updated.
        /// </summary>
        private readonly Action<string, object> _onDataCollected;
        /// <summary>
        /// Takes a filename and content and yields the text returned to the agent; when null,
        /// SaveDocumentationFile answers with an error instead of saving.
        /// </summary>
        private readonly Func<string, string, System.Threading.Tasks.Task<string>> _saveDocumentationFile;

        /// <summary>
        /// Creates a new WorkflowPlugin instance.
        /// </summary>
        /// <param name="workflow">The workflow configuration to manage</param>
        /// <param name="onGateAdvanced">Optional callback when gate advances</param>
        /// <param name="onDataCollected">Optional callback when data is collected</param>
        /// <param name="saveDocumentationFile">Optional callback to save documentation files</param>
        public WorkflowPlugin(
            WorkflowConfig workflow,
            Action<GateAdvanceResult> onGateAdvanced = null,
            Action<string, object> onDataCollected = null,
            Func<string, string, System.Threading.Tasks.Task<string>> saveDocumentationFile = null)
        {
            // A null workflow fails here at construction, the only input in this class that throws
            // rather than returning an error string.
            _workflow = workflow ?? throw new ArgumentNullException(nameof(workflow));
            _onGateAdvanced = onGateAdvanced;
            _onDataCollected = onDataCollected;
            _saveDocumentationFile = saveDocumentationFile;
        }

        /// <summary>
        /// Advances to the next gate in the workflow.
        /// Call this when the current gate's requirements are met.
        /// </summary>
        [KernelFunction("advance_gate")]
        [Description("Call this when the current gate's requirements are met. For Type A (AI-Lead) and Type C (User-Lead) gates: Only call after user explicitly confirms. For Type B (Autonomous) gates: Call when your task is complete - no user confirmation needed.")]
        public string AdvanceGate(
            [Description("JSON object containing the data collected for this gate. Keys should match the required fields for the current gate. Example: {\"system_name\": \"NetSuite\", \"confidence\": \"HIGH\"}")] string collectedDataJson)
        {
            // Checked before reading CurrentGate, so calls after the last gate get a plain notice
            // instead of reaching the null-gate error below.
            if (_workflow.IsComplete)
            {
                return "Workflow is already complete. No more gates to advance.";
            }

            var currentGate = _workflow.CurrentGate;
            if (currentGate == null)
            {
                return "ERROR: No current gate. Workflow may be in an invalid state.";
            }

            // Parse and store collected data
            Dictionary<string, object> parsedData = null;
            // Empty or whitespace input leaves parsedData null, so the advance then depends only
            // on fields already stored, for example through store_workflow_data.
            try
            {
                if (!string.IsNullOrWhiteSpace(collectedDataJson))
                {
                    using var doc = JsonDocument.Parse(collectedDataJson);
                    parsedData = new Dictionary<string, object>();

                    foreach (var property in doc.RootElement.EnumerateObject())
                    {
                        // JSON nulls yield null here and are skipped, so {"x": null} neither
                        // stores nor clears field x.
                        var value = ExtractJsonValue(property.Value);
                        if (value != null)
                        {
                            parsedData[property.Name] = value;
                        }
                    }
                }
            }
            catch (JsonException ex)
            {
                return $"ERROR: Invalid JSON in collectedDataJson: {ex.Message}. Please provide a valid JSON object.";
            }

            // Store data in current gate
            if (parsedData != null)
            {
                // Values are stored before the required-field check, so they persist even when
                // this call refuses to advance; a retry only has to supply the fields still
                // missing.
                foreach (var kvp in parsedData)
                {
                    currentGate.SetField(kvp.Key, kvp.Value);
                    _workflow.SetData(kvp.Key, kvp.Value);
                    _onDataCollected?.Invoke(kvp.Key, kvp.Value);
                }
            }

            // Check if required fields are present
            var missingFields = currentGate.RequiredFields
                .Where(f => !currentGate.CollectedFields.ContainsKey(f))
                .ToList();

            // Example: required fields [system_name, confidence] and input {"system_name":
            // "NetSuite"} leave confidence missing, so the gate stays current and the message
            // names it.
            if (missingFields.Count > 0)
            {
                return $"Cannot advance gate '{currentGate.Name}'. " +
                       $"Missing required fields: {string.Join(", ", missingFields)}. " +
                       "Please collect these fields from the user before calling advance_gate.";
            }

            // Mark current gate as complete
            currentGate.IsComplete = true;

            // Capture before advancing
            var completedGateName = currentGate.Name;
            // Name, type and action are read before the index increment, because afterwards
            // CurrentGate refers to the next gate.
            var completedGateType = currentGate.Type;

            // Capture the onComplete action metadata
            var onCompleteAction = currentGate.OnCompleteAction;

            // Advance to next gate
            _workflow.CurrentGateIndex++;

            var result = new GateAdvanceResult
            {
                Success = true,
                CompletedGateName = completedGateName,
                CompletedGateType = completedGateType,
                ActionToExecute = onCompleteAction
            };

            var message = new StringBuilder();
            message.AppendLine($"Gate '{completedGateName}' ({GetGateTypeLabel(completedGateType)}) completed successfully.");
            message.AppendLine();

            // Re-read after the increment; with three gates, moving the index from 2 to 3 finishes
            // the workflow and takes this branch.
            if (_workflow.IsComplete)
            {
                result.WorkflowComplete = true;
                message.AppendLine("WORKFLOW COMPLETE! All gates have been passed.");
                message.AppendLine();
                message.AppendLine("Collected data summary:");
                // The summary lists the workflow-wide store, which holds data from every gate, not
                // just the one just finished.
                foreach (var kvp in _workflow.CollectedData)
                {
                    message.AppendLine($"  - {kvp.Key}: {kvp.Value}");
                }

                if (!string.IsNullOrEmpty(onCompleteAction))
                {
                    message.AppendLine();
                    message.AppendLine($"Action to execute: {onCompleteAction}");
                }
            }
            else
            {
                // Every read of nextGate is null-conditional, so a missing next gate produces null
                // names and hints instead of throwing.
                var nextGate = _workflow.CurrentGate;
                result.NextGateName = nextGate?.Name;
                result.NextGateType = nextGate?.Type;
                result.NextGateInstructions = nextGate?.PromptHint;
                // Defaults to false when there is no next gate, because the property is a
                // non-nullable bool.
                result.NextGateAutoAdvance = nextGate?.AutoAdvance ?? false;

                message.AppendLine($"Now on gate: {nextGate?.Name} ({_workflow.ProgressDisplay})");
                // Falls back to the AI-Lead label when nextGate is null.
                message.AppendLine($"Gate Type: {GetGateTypeLabel(nextGate?.Type ?? GateType.AILead)}");
                message.AppendLine();

                // Add gate-type-specific guidance
                if (nextGate != null)
                {
                    // The autoAdvance flag changes the guidance only for Autonomous gates.
                    message.AppendLine(GetGateTypeGuidance(nextGate.Type, nextGate.AutoAdvance));
                    message.AppendLine();
                }

                message.AppendLine($"Instructions: {nextGate?.PromptHint}");

                // The lifted comparison on a null nextGate evaluates to false, so this section is
                // skipped rather than throwing.
                if (nextGate?.RequiredFields.Count > 0)
                {
                    message.AppendLine();
                    message.AppendLine("Required fields for this gate:");
                    foreach (var field in nextGate.RequiredFields)
                    {
                        message.AppendLine($"  - {field}");
                    }
                }

                if (nextGate?.SuggestedQuestions.Count > 0)
                {
                    message.AppendLine();
                    message.AppendLine("Suggested questions:");
                    foreach (var question in nextGate.SuggestedQuestions)
                    {
                        message.AppendLine($"  - {question}");
                    }
                }
            }

            // Message is set before the callback, so observers see exactly the text the agent
            // receives.
            result.Message = message.ToString();
            _onGateAdvanced?.Invoke(result);

            return result.Message;
        }

        /// <summary>
        /// Gets the human-readable label for a gate type.
        /// </summary>
        private static string GetGateTypeLabel(GateType type)
        {
            // Unrecognised enum values map to "Unknown" instead of throwing.
            return type switch
            {
                GateType.AILead => "Type A: AI-Lead",
                GateType.Autonomous => "Type B: Autonomous",
                GateType.UserLead => "Type C: User-Lead",
                _ => "Unknown"
            };
        }

        /// <summary>
        /// Gets gate-type-specific guidance for LLM agents.
        /// </summary>
        private static string GetGateTypeGuidance(GateType type, bool autoAdvance)
        {
            // Only the Autonomous case depends on autoAdvance; an unknown type yields an empty
            // string, which callers then append as a blank line.
            return type switch
            {
                GateType.AILead =>
                    "GUIDANCE: You lead with analysis and recommendations. " +
                    "Wait for user confirmation before calling advance_gate.",

                GateType.Autonomous =>
                    autoAdvance
                        ? "GUIDANCE: Complete your task independently. The gate will auto-advance when all required fields are collected."
                        : "GUIDANCE: Complete your task independently. Call advance_gate when done - no user confirmation needed.",

                GateType.UserLead =>
                    "GUIDANCE: Wait for user to provide input. Validate their input, then call advance_gate.",

                _ => ""
            };
        }

        /// <summary>
        /// Gets the current workflow status for context.
        /// </summary>
        [KernelFunction("get_workflow_status")]
        [Description("Get the current status of the guided workflow, including current gate, gate types, and collected data.")]
        public string GetWorkflowStatus()
        {
            var sb = new StringBuilder();
            sb.AppendLine($"Workflow: {_workflow.Name}");
            sb.AppendLine($"Progress: {_workflow.ProgressDisplay} ({_workflow.ProgressPercentage}%)");
            sb.AppendLine($"Complete: {(_workflow.IsComplete ? "Yes" : "No")}");
            sb.AppendLine();

            sb.AppendLine("Gates (Gated Agent Protocol):");
            // A completed gate shows COMPLETE even at the current index; otherwise only the gate
            // at CurrentGateIndex is CURRENT and the rest are PENDING.
            for (int i = 0; i < _workflow.Gates.Count; i++)
            {
                var gate = _workflow.Gates[i];
                var status = gate.IsComplete ? "[COMPLETE]" : i == _workflow.CurrentGateIndex ? "[CURRENT]" : "[PENDING]";
                var typeLabel = GetGateTypeLabel(gate.Type);
                sb.AppendLine($"  {i + 1}. {gate.Name} - {typeLabel} {status}");

                // Lists every field stored on the gate, including ones that are not required.
                if (gate.CollectedFields.Count > 0)
                {
                    foreach (var field in gate.CollectedFields)
                    {
                        sb.AppendLine($"      - {field.Key}: {field.Value}");
                    }
                }
            }

            // Detailed current-gate guidance appears only while the workflow is still running.
            if (_workflow.CurrentGate != null && !_workflow.IsComplete)
            {
                var gate = _workflow.CurrentGate;
                sb.AppendLine();
                sb.AppendLine($"Current Gate: {gate.Name}");
                sb.AppendLine($"Gate Type: {GetGateTypeLabel(gate.Type)}");
                sb.AppendLine($"Auto-Advance: {(gate.AutoAdvance ? "Yes" : "No")}");
                sb.AppendLine();
                sb.AppendLine(GetGateTypeGuidance(gate.Type, gate.AutoAdvance));
                sb.AppendLine();
                sb.AppendLine($"Instructions: {gate.PromptHint}");

                if (gate.RequiredFields.Count > 0)
                {
                    sb.AppendLine();
                    sb.AppendLine("Required fields:");
                    foreach (var field in gate.RequiredFields)
                    {
                        // Marks each required field by its presence in CollectedFields, using the
                        // same test that AdvanceGate uses to find missing fields.
                        var collected = gate.CollectedFields.ContainsKey(field);
                        sb.AppendLine($"  - {field}: {(collected ? "[COLLECTED]" : "[NEEDED]")}");
                    }
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Stores a single piece of data for the current gate.
        /// </summary>
        [KernelFunction("store_workflow_data")]
        [Description("Store data for the current gate without advancing. Use this to save partial progress or data that needs user confirmation before gate completion.")]
        public string StoreWorkflowData(
            [Description("The field name to store")] string fieldName,
            [Description("The value to store")] string value)
        {
            // Validation happens before any state is touched, so a rejected call stores nothing.
            if (string.IsNullOrWhiteSpace(fieldName))
            {
                return "ERROR: fieldName cannot be empty.";
            }

            var currentGate = _workflow.CurrentGate;
            if (currentGate == null)
            {
                return "ERROR: No current gate. Cannot store data.";
            }

            // Uses the same three-way write as AdvanceGate, but never marks the gate complete or
            // moves the index.
            currentGate.SetField(fieldName, value);
            _workflow.SetData(fieldName, value);
            _onDataCollected?.Invoke(fieldName, value);

            // Optional fields are accepted too; they are stored but do not count toward the
            // required total.
            var isRequired = currentGate.RequiredFields.Contains(fieldName);
            // Counts only required fields already present, so optional keys cannot inflate the
            // tally.
            var collectedCount = currentGate.RequiredFields.Count(f => currentGate.CollectedFields.ContainsKey(f));
            var totalRequired = currentGate.RequiredFields.Count;

            // Example: required [a, b] with only a stored gives "Required fields collected: 1/2"
            // and "Still need: b".
            return $"Stored '{fieldName}' = '{value}' for gate '{currentGate.Name}'.\n" +
                   $"This field is {(isRequired ? "REQUIRED" : "optional")}.\n" +
                   $"Required fields collected: {collectedCount}/{totalRequired}.\n" +
                   $"{(currentGate.HasAllRequiredFields ? "All required fields collected - ready to advance_gate when user confirms." : "Still need: " + string.Join(", ", currentGate.RequiredFields.Where(f => !currentGate.CollectedFields.ContainsKey(f))))}";
        }

        /// <summary>
        /// Gets all collected data across all gates.
        /// </summary>
        [KernelFunction("get_collected_data")]
        [Description("Get all data collected so far across all gates.")]
        public string GetCollectedData()
        {
            // An empty store gives a fixed notice instead of a bare header.
            if (_workflow.CollectedData.Count == 0)
            {
                return "No data has been collected yet.";
            }

            var sb = new StringBuilder();
            sb.AppendLine("Collected data:");
            foreach (var kvp in _workflow.CollectedData)
            {
                sb.AppendLine($"  - {kvp.Key}: {kvp.Value}");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Saves a documentation file to the project's Documentation folder.
        /// Used for saving system_research.md (Gate 3) and implementation_plan.md (Gate 6).
        /// </summary>
        [KernelFunction("save_documentation_file")]
        [Description("Save a documentation file to the project's Documentation folder. Use this for saving system_research.md (Gate 3) and implementation_plan.md (Gate 6).")]
        public async System.Threading.Tasks.Task<string> SaveDocumentationFile(
            [Description("The filename to save (e.g., 'system_research.md' or 'implementation_plan.md')")] string filename,
            [Description("The markdown content to save to the file")] string content)
        {
            // Checks run in order of filename, content and then callback availability, and each
            // failure returns its own error text.
            if (string.IsNullOrWhiteSpace(filename))
            {
                return "ERROR: filename cannot be empty.";
            }

            if (string.IsNullOrWhiteSpace(content))
            {
                return "ERROR: content cannot be empty.";
            }

            if (_saveDocumentationFile == null)
            {
                return "ERROR: Documentation file saving is not available in this context. The workflow must be configured with a saveDocumentationFile callback.";
            }

            // The callback's string is returned to the agent unchanged, and any exception it
            // throws is turned into an error message.
            try
            {
                return await _saveDocumentationFile(filename, content);
            }
            catch (Exception ex)
            {
                return $"ERROR: Failed to save documentation file: {ex.Message}";
            }
        }

        /// <summary>
        /// Extracts a .NET value from a JsonElement.
        /// </summary>
        private static object ExtractJsonValue(JsonElement element)
        {
            // Numbers become int when they fit Int32 and double otherwise, e.g. 42 gives int and
            // 3.5 or 5000000000 gives double. Arrays and objects are converted recursively,
            // keeping nested nulls as null entries, and any other kind falls back to raw JSON
            // text.
            return element.ValueKind switch
            {
                JsonValueKind.String => element.GetString(),
                JsonValueKind.Number => element.TryGetInt32(out var intVal) ? intVal : element.GetDouble(),
                JsonValueKind.True => true,
                JsonValueKind.False => false,
                JsonValueKind.Null => null,
                JsonValueKind.Array => element.EnumerateArray().Select(ExtractJsonValue).ToList(),
                JsonValueKind.Object => element.EnumerateObject()
                    .ToDictionary(p => p.Name, p => ExtractJsonValue(p.Value)),
                _ => element.GetRawText()
            };
        }
    }
}
