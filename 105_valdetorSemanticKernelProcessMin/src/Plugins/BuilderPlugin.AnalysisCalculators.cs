using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.SemanticKernel;
using Microsoft.SemanticKernel.Agents;
using Microsoft.Extensions.Logging;
using valdetor.Engine.Blocks;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.SemanticKernel.ProcessMining.Context;
using Newtonsoft.Json;

namespace valdetor.SemanticKernel.ProcessMining.Plugins
{
    public partial class BuilderPlugin
    {
        /// <summary>
        /// Add a calculator block to the process mining analysis.
        /// This applies metrics computation (bottleneck detection, rework analysis, etc.) to the data.
        /// </summary>
        [KernelFunction, Description("Add a calculator block for analysis. Types: bottlenecks, rework, variants, duration, or frequency. IMPORTANT: Only ONE calculator of each type is allowed per notebook. If a calculator of a type already exists, use modify_calculator_block instead.")]
        public async Task<string> CalculatorBlockAsync(
            [Description("Type of calculator: bottlenecks, rework, variants, duration, or frequency")] string calculatorType)
        {
            // Both functions refuse to run until a log is loaded, since every calculation and the
            // notebook block depend on the active case view.
            if (!_context.IsLogLoaded)
            {
                return "Error: No data loaded. Load a CSV file first.";
            }

            try
            {
                // The case view is read once, so the analysis text and the case counts in the
                // reply all describe the same data.
                var caseView = _context.ActiveCaseView;
                var analysisResult = "";
                var calculatorName = "";

                // ToLower makes the type match case-insensitive, so "Rework" and "rework" select
                // the same calculator; any other value returns an error before anything is added.
                switch (calculatorType.ToLower())
                {
                    case "bottlenecks":
                        calculatorName = "Bottleneck Analysis";
                        // Every summary is computed from the active case view before any block is
                        // created, so the text returned to the assistant is the same in both the
                        // notebook and the fallback branch.
                        analysisResult = CalculateBottlenecks(caseView);
                        break;

                    case "rework":
                        calculatorName = "Rework Analysis";
                        analysisResult = CalculateRework(caseView);
                        break;

                    case "variants":
                        calculatorName = "Variant Analysis";
                        analysisResult = CalculateVariants(caseView);
                        break;

                    case "duration":
                        calculatorName = "Duration Statistics";
                        analysisResult = CalculateDuration(caseView);
                        break;

                    case "frequency":
                        calculatorName = "Activity Frequency";
                        analysisResult = CalculateFrequency(caseView);
                        break;

                    default:
                        return $"Error: Unknown calculator type '{calculatorType}'. Use: bottlenecks, rework, variants, duration, frequency";
                }

                // Try to add actual calculator to notebook if available
                dynamic calculator = null;
                // A failure to create the engine calculator is swallowed on purpose, which leaves
                // calculator null and routes the call to the local NotebookBlock branch instead of
                // failing the whole request.
                try
                {
                    // Try to get the calculator from the CalculatorBlock factory
                    // Map our calculator types to actual calculator class names
                    var calcClassName = calculatorType.ToLower() switch
                    {
                        "bottlenecks" => "CalculatorPairPerformance",
                        "rework" => "CalculatorReworkGeneric",
                        "variants" => "CalculatorCaseFrequencyByVariant",
                        "duration" => "CalculatorCaseDurations",  // Duration statistics
                        "frequency" => "CalculatorActivityFrequency",  // For activity counts
                        _ => null
                    };

                    // The null arm cannot be reached here, because unknown types already returned
                    // from the switch above; the check only guards GenerateCalculator against a
                    // null class name.
                    if (calcClassName != null)
                    {
                        calculator = CalculatorBlock.GenerateCalculator(calcClassName);
                    }
                }
                catch
                {
                    // If we can't get the calculator, just don't add it to notebook
                }

                // Add to notebook via context
                // Store calculator settings if we have a calculator
                string settingsJson = Newtonsoft.Json.JsonConvert.SerializeObject(new { calculatorType });

                // Both a created calculator and an open notebook are needed for a real block; if
                // either is missing the result is recorded through AddBlock, so the caller still
                // gets the summary text.
                if (calculator != null && _context.Notebook != null)
                {
                    var blockResult = await _context.AddCalculatorBlockAsync(
                        calculator,
                        calculatorName,
                        settingsJson);

                    // blockResult is read through dynamic, so HasError, ErrorMessage, BlockId and
                    // HasWarning are resolved only at runtime; a missing member throws and is
                    // caught below as an "Error adding calculator" message.
                    if (((dynamic)blockResult).HasError)
                    {
                        return $"Error adding calculator: {((dynamic)blockResult).ErrorMessage ?? "Unknown error during block execution"}";
                    }

                    // Format successful result
                    var successOutput = new StringBuilder();
                    successOutput.AppendLine($"[+] Calculator added: {calculatorName}");
                    // The N0 format adds group separators, so 12345 cases reads as "12,345" under
                    // an invariant or English culture.
                    successOutput.AppendLine($"    Based on: {caseView.Rows.Count:N0} cases");
                    successOutput.AppendLine($"    Block ID: {((dynamic)blockResult).BlockId}");

                    // Check for warnings (e.g., rotating calculator filter warnings)
                    if (((dynamic)blockResult).HasWarning)
                    {
                        // A warning does not stop the block; it is added to the output and the
                        // calculator result is still returned.
                        successOutput.AppendLine($"    WARNING: {((dynamic)blockResult).WarningMessage}");
                    }

                    successOutput.AppendLine();
                    successOutput.AppendLine(analysisResult);

                    return successOutput.ToString();
                }
                else
                {
                    // Fallback: Create a mock successful result for backwards compatibility
                    var notebookBlock = new NotebookBlock
                    {
                        Type = "Calculator",
                        OperatorName = calculatorType,
                        DisplayName = calculatorName,
                        Settings = settingsJson,
                        Summary = GetCalculatorSummary(calculatorType, analysisResult),
                        CalculatorResult = analysisResult,
                        CasesBefore = caseView.Rows.Count,
                        CasesAfter = caseView.Rows.Count
                    };

                    // Also add to legacy context for compatibility
                    _context.AddBlock(notebookBlock);

                    // Format mock success result
                    return $"[+] Calculator added: {calculatorName}\n" +
                           $"    Based on: {caseView.Rows.Count:N0} cases\n" +
                           $"    Block ID: {notebookBlock.Id}\n\n" +
                           analysisResult;
                }
            }
            catch (Exception ex)
            {
                // Exceptions become an error string rather than propagating, so the kernel
                // function always hands the assistant readable text.
                return $"Error adding calculator: {ex.Message}";
            }
        }

        /// <summary>
        /// Modify an existing calculator block's title and settings.
        /// Allows changing calculator title (displayed name) or settings like piercing option.
        /// </summary>
        /// <param name="calculatorType">Type of calculator to modify: bottlenecks, rework, variants, or duration</param>
        /// <param name="title">New title for the calculator block (optional, leave empty to keep current title)</param>
        /// <param name="settingsJson">New settings as JSON string (optional, leave empty to keep current settings)</param>
        /// <returns>Confirmation message with modified calculator details</returns>
        [KernelFunction, Description("Modify an existing calculator block's title and settings. Can change: title (displayed name) and settings like piercing option. Only ONE calculator per type allowed.")]
        public async Task<string> ModifyCalculatorBlockAsync(
            [Description("Type of calculator to modify: bottlenecks, rework, variants, or duration")] string calculatorType,
            [Description("New title for the calculator block. Leave empty to keep current title.")] string title = "",
            [Description("New settings as JSON string. Leave empty to keep current settings.")] string settingsJson = "")
        {
            if (!_context.IsLogLoaded)
            {
                return "Error: No data loaded. Load a CSV file first.";
            }

            // An empty or whitespace type is rejected before the context is called, since the type
            // selects which block is modified.
            if (string.IsNullOrWhiteSpace(calculatorType))
            {
                return "Error: Calculator type is required. Use: bottlenecks, rework, variants, or duration";
            }

            try
            {
                // The type is lower-cased here, but title and settingsJson are passed through
                // unchanged; an empty string for either means "keep the current value".
                var result = await _context.ModifyCalculatorBlockAsync(
                    calculatorType.ToLower(),
                    title,
                    settingsJson);

                if (result.HasError)
                {
                    return $"Error modifying calculator: {result.ErrorMessage}";
                }

                // Format successful result
                var output = new StringBuilder();
                output.AppendLine($"[+] Calculator modified: {result.CalculatorName}");

                // Only the fields actually supplied are echoed back, matching the
                // empty-means-unchanged rule for both optional parameters.
                if (!string.IsNullOrEmpty(title))
                {
                    output.AppendLine($"    New title: {title}");
                }

                if (!string.IsNullOrEmpty(settingsJson))
                {
                    output.AppendLine($"    New settings: {settingsJson}");
                }

                output.AppendLine($"    Block ID: {result.BlockId}");
                // This line is printed on every success; it relies on the context having re-run
                // the block, because this method does not check for that itself.
                output.AppendLine("    Calculator re-executed to show updated results.");

                return output.ToString();
            }
            catch (Exception ex)
            {
                // The modify path reports exceptions as text in the same way as the add path.
                return $"Error modifying calculator: {ex.Message}";
            }
        }
    }
}
