/*
 * Exposes plan management to the agent as kernel functions working on ImplementationPlan.md in the
 * project's Documentation folder. Each function first checks that a project is open, resolves the
 * path with GetPlanPath, and reads or rewrites the whole file. After each successful write it
 * calls NotifyFileChanged. Problems come back as text starting with "ERROR" or "WARNING" rather
 * than as exceptions, so the model sees them as ordinary results. create_implementation_plan must
 * run before the update, approve and checklist functions, which refuse to act when the file is
 * missing.
 */
using Microsoft.SemanticKernel;
using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace valdetor.SemanticKernel.DataDesigner.Plugins
{
    public partial class PlanPlugin
    {
        /// <summary>
        /// Read the current implementation plan.
        /// </summary>
        [KernelFunction("read_implementation_plan")]
        [Description("Read the current implementation plan. Returns the full content of the ImplementationPlan.md file, or a message if no plan exists yet.")]
        public string ReadPlan()
        {
            // GetPlanPath returns null without a project, so this check gives a more specific
            // message first.
            if (_context.ProjectHelper == null)
            {
                return "ERROR: No project is open. Cannot read implementation plan.";
            }

            string? planPath = GetPlanPath();
            if (string.IsNullOrEmpty(planPath))
            {
                return "ERROR: Could not determine plan path.";
            }

            if (!File.Exists(planPath))
            {
                // Not phrased as an error, and it points the model at the function that creates
                // the plan.
                return "No implementation plan exists yet. Use create_implementation_plan to create one.";
            }

            try
            {
                return File.ReadAllText(planPath);
            }
            catch (Exception ex)
            {
                // Exceptions from reading, such as access or I/O failures, are returned as text.
                return $"ERROR reading plan: {ex.Message}";
            }
        }

        /// <summary>
        /// Create a new implementation plan with initial structure.
        /// </summary>
        [KernelFunction("create_implementation_plan")]
        [Description("Create a new implementation plan with initial structure. Use this at the start of the planning phase.")]
        public string CreatePlan(
            [Description("The type of business process (e.g., 'Order-to-Cash', 'Purchase-to-Pay', 'Support Tickets')")] string processType,
            [Description("The source system if known (e.g., 'NetSuite', 'SAP', 'Unknown')")] string sourceSystem = "Unknown")
        {
            // Only processType is validated; sourceSystem is inserted into the template as given.
            if (string.IsNullOrWhiteSpace(processType))
            {
                return "ERROR: processType cannot be empty. Please specify a business process type.";
            }

            if (_context.ProjectHelper == null)
            {
                return "ERROR: No project is open. Cannot create implementation plan.";
            }

            string? planPath = GetPlanPath();
            if (string.IsNullOrEmpty(planPath))
            {
                return "ERROR: Could not determine plan path.";
            }

            // Ensure directory exists
            string? directory = Path.GetDirectoryName(planPath);
            // A new project may not have a Documentation folder yet. CreateDirectory also creates
            // any missing parent folders.
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            string plan = GenerateInitialPlan(processType, sourceSystem);

            try
            {
                // WriteAllText replaces any existing file, so calling this again discards earlier
                // section edits and checklist progress.
                File.WriteAllText(planPath, plan);
                _context.NotifyFileChanged(planPath);
                // The next steps follow the template's sections and end with approval, which
                // approve_plan records.
                return $"Implementation plan created at {PlanFileName}.\n\nStatus: DRAFT\n\nNext steps:\n1. Interview user about Case ID strategy\n2. Explore database to validate findings\n3. Document activity mappings\n4. Get user approval to transition to execution phase";
            }
            catch (Exception ex)
            {
                return $"ERROR creating plan: {ex.Message}";
            }
        }

        /// <summary>
        /// Update a specific section of the plan.
        /// </summary>
        [KernelFunction("update_plan_section")]
        [Description("Update a specific section of the implementation plan. Sections: 'source_system', 'business_process', 'case_id', 'case_attributes', 'activities', 'filters', 'checklist'")]
        public string UpdatePlanSection(
            [Description("The section to update: 'source_system', 'business_process', 'case_id', 'case_attributes', 'activities', 'filters', or 'checklist'")] string section,
            [Description("The new content for that section (markdown formatted)")] string content)
        {
            if (_context.ProjectHelper == null)
            {
                return "ERROR: No project is open.";
            }

            string? planPath = GetPlanPath();
            // A missing path and a missing file produce the same message.
            if (string.IsNullOrEmpty(planPath) || !File.Exists(planPath))
            {
                return "ERROR: No implementation plan exists. Use create_implementation_plan first.";
            }

            try
            {
                string existingPlan = File.ReadAllText(planPath);
                // UpdateSection returns its input unchanged for an unknown section name or a
                // header absent from the file.
                string updatedPlan = UpdateSection(existingPlan, section, content);

                // String == compares content, so replacing a section with its current text also
                // lands here. The file is then neither written nor announced.
                if (updatedPlan == existingPlan)
                {
                    return $"WARNING: Section '{section}' not found or no changes made. Valid sections: source_system, business_process, case_id, case_attributes, activities, filters, checklist";
                }

                File.WriteAllText(planPath, updatedPlan);
                _context.NotifyFileChanged(planPath);
                return $"Updated section '{section}' in implementation plan.";
            }
            catch (Exception ex)
            {
                return $"ERROR updating plan: {ex.Message}";
            }
        }

        /// <summary>
        /// Mark the plan as APPROVED to signal completion of planning phase.
        /// </summary>
        [KernelFunction("approve_plan")]
        [Description("Mark the implementation plan as APPROVED. This signals that the planning phase is complete and execution can begin. Only call this when the user has approved all sections.")]
        public string ApprovePlan()
        {
            if (_context.ProjectHelper == null)
            {
                return "ERROR: No project is open.";
            }

            string? planPath = GetPlanPath();
            if (string.IsNullOrEmpty(planPath) || !File.Exists(planPath))
            {
                return "ERROR: No implementation plan exists. Cannot approve.";
            }

            try
            {
                string existingPlan = File.ReadAllText(planPath);

                // Check current status
                if (existingPlan.Contains("Status: APPROVED") || existingPlan.Contains("Status: IN_PROGRESS"))
                {
                    return "Plan is already approved.";
                }

                // Update status to APPROVED
                string updatedPlan = existingPlan.Replace("Status: DRAFT", "Status: APPROVED");

                // If no status found, add it after the first heading
                if (updatedPlan == existingPlan)
                {
                    // Used when no DRAFT marker exists. Multiline makes ^ match at each line, so
                    // an APPROVED line is added under every line starting with "# ". "## " headers
                    // do not match, because their second character is "#". If no such line ends in
                    // a newline, the file is written back unchanged.
                    updatedPlan = Regex.Replace(existingPlan, @"^(# .*\n)", "$1\n**Status: APPROVED**\n\n", RegexOptions.Multiline);
                }

                File.WriteAllText(planPath, updatedPlan);
                _context.NotifyFileChanged(planPath);

                // Reports success whether or not the fallback insertion matched any heading.
                return $"SUCCESS: Implementation Plan is now APPROVED.\n\nThe agent will now transition to EXECUTION PHASE.\n\nThe agent will work autonomously to build your event log based on this plan.";
            }
            catch (Exception ex)
            {
                return $"ERROR approving plan: {ex.Message}";
            }
        }

        /// <summary>
        /// Mark a checklist item as complete.
        /// </summary>
        [KernelFunction("mark_checklist_item")]
        [Description("Mark a checklist item as complete in the implementation plan.")]
        public string MarkChecklistItem(
            [Description("The checklist item text to mark as complete (partial match is OK)")] string itemText)
        {
            if (_context.ProjectHelper == null)
            {
                return "ERROR: No project is open.";
            }

            string? planPath = GetPlanPath();
            if (string.IsNullOrEmpty(planPath) || !File.Exists(planPath))
            {
                return "ERROR: No implementation plan exists.";
            }

            try
            {
                string content = File.ReadAllText(planPath);

                // Find unchecked items containing the text
                Regex uncheckedItemPattern = new Regex(@"- \[ \] .*" + Regex.Escape(itemText) + @".*", RegexOptions.IgnoreCase);
                if (!uncheckedItemPattern.IsMatch(content))
                {
                    return $"Checklist item containing '{itemText}' not found (or already complete).";
                }

                // Takes the first unchecked match in file order, even if several items contain the
                // text.
                Match match = uncheckedItemPattern.Match(content);
                string matchedItem = match.Value;
                string checkedItem = matchedItem.Replace("- [ ]", "- [x]");
                // Splicing by index changes only the matched line and leaves identical text
                // elsewhere untouched.
                string updatedContent = content.Substring(0, match.Index) + checkedItem + content.Substring(match.Index + match.Length);

                File.WriteAllText(planPath, updatedContent);
                _context.NotifyFileChanged(planPath);
                // Trim removes any trailing carriage return that ".*" captured on CRLF files.
                return $"Marked complete: {checkedItem.Trim()}";
            }
            catch (Exception ex)
            {
                return $"ERROR updating checklist: {ex.Message}";
            }
        }

        /// <summary>
        /// Get the current plan status (number of checklist items complete, etc.)
        /// </summary>
        [KernelFunction("get_plan_status")]
        [Description("Get the current status of the implementation plan and how many checklist items are complete.")]
        public string GetPlanStatus()
        {
            if (_context.ProjectHelper == null)
            {
                return "ERROR: No project is open.";
            }

            string? planPath = GetPlanPath();
            if (string.IsNullOrEmpty(planPath) || !File.Exists(planPath))
            {
                return "Status: NO PLAN EXISTS\n\nUse create_implementation_plan to start the planning process.";
            }

            try
            {
                string content = File.ReadAllText(planPath);

                // Extract plan status
                string planStatus = "UNKNOWN";
                // The checks run in a fixed order, so a file containing both "Status: APPROVED"
                // and "Status: DRAFT" reports APPROVED.
                if (content.Contains("Status: APPROVED")) planStatus = "APPROVED";
                else if (content.Contains("Status: IN_PROGRESS")) planStatus = "IN_PROGRESS";
                else if (content.Contains("Status: COMPLETE")) planStatus = "COMPLETE";
                else if (content.Contains("Status: DRAFT")) planStatus = "DRAFT";

                // Count checklist items using pre-computed static regex
                int uncheckedCount = UncheckedItemRegex.Matches(content).Count;

                // These counts cover checkbox markers anywhere in the file, not only in the
                // Execution Checklist section.
                int checkedCount = CheckedItemRegex.Matches(content).Count;

                // For example, 3 checked and 5 unchecked markers give "Checklist Progress: 3/8
                // items complete".
                int totalChecklist = uncheckedCount + checkedCount;

                StringBuilder result = new StringBuilder();
                result.AppendLine($"Status: {planStatus}");
                result.AppendLine();
                result.AppendLine($"Checklist Progress: {checkedCount}/{totalChecklist} items complete");

                if (uncheckedCount > 0)
                {
                    result.AppendLine();
                    result.AppendLine("Remaining items:");
                    // Unchecked markers with no text after them are counted above but not listed
                    // here.
                    MatchCollection uncheckedWithItems = UncheckedItemWithTextRegex.Matches(content);
                    foreach (Match item in uncheckedWithItems)
                    {
                        result.AppendLine($"  - {item.Groups[1].Value}");
                    }
                }

                return result.ToString();
            }
            catch (Exception ex)
            {
                return $"ERROR reading plan status: {ex.Message}";
            }
        }
    }
}
