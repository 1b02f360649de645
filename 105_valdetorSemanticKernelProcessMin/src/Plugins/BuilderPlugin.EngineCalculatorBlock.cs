/*
 * Adds an aggregate calculator block to the shared notebook context and returns a text report for
 * the calling kernel function. The requested type name is resolved through CalculatorTypeMap to an
 * engine class, a calculator is generated from that class, and any JSON settings are loaded into
 * it. When both a calculator and a notebook exist, the context's AddCalculatorBlockAsync creates
 * the block. Otherwise a descriptive NotebookBlock is added directly, holding the active view's
 * case count. A loaded log is required first, and exceptions are returned as error strings rather
 * than thrown.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.SemanticKernel;
using valdetor.Engine.Blocks;
using valdetor.SemanticKernel.ProcessMining.Context;

namespace valdetor.SemanticKernel.ProcessMining.Plugins
{
    /// <summary>
    /// Plugin functions for building notebooks block-by-block.
    /// Each function adds a block, executes it, and captures output for chain-of-thought.
    /// </summary>
    public partial class BuilderPlugin
    {
        /// <summary>
        /// Adds a calculator block (aggregate metric) to the notebook by type name.
        /// Use GetAvailableCalculatorTypes first to see valid types.
        /// </summary>
        /// <param name="calculatorType">The calculator type name (e.g., "Case Count", "Event Count", "Cases per Day")</param>
        /// <param name="settingsJson">JSON settings for the calculator (e.g., {"IntervalType": "days"} for Cases per Time)</param>
        /// <param name="title">Display title for the calculator card</param>
        /// <returns>Result including the block output</returns>
        [KernelFunction("add_calculator_block")]
        public async Task<string> AddCalculatorBlockAsync(
            string calculatorType,
            string settingsJson = "{}",
            string title = null)
        {
            // Checked before anything else, because later steps read ActiveCaseView and the
            // notebook, which depend on loaded data.
            if (!_context.IsLogLoaded)
                return "Error: No data loaded. Load a CSV file first.";

            try
            {
                // Look up calculator type
                if (!CalculatorTypeMap.TryGetValue(calculatorType, out var calcInfo))
                {
                    // Sorted so the list of valid names is stable from call to call, which helps
                    // the caller pick a correct name on retry.
                    var available = string.Join(", ", CalculatorTypeMap.Keys.OrderBy(k => k));
                    return $"Error: Unknown calculator type '{calculatorType}'.\nAvailable types: {available}";
                }

                // An explicit title wins; a null title falls back to the catalogue display name.
                var displayTitle = title ?? calcInfo.DisplayName;
                var caseView = _context.ActiveCaseView;
                // A null settings argument is stored as an empty JSON object, so blocks never
                // carry null settings.
                var settings = settingsJson ?? "{}";

                // Create calculator block
                string settingsError = null;
                dynamic calculator = null;
                // Generation failures are caught here instead of by the outer handler, leaving
                // calculator null so the fallback branch below still adds a block.
                try
                {
                    calculator = CalculatorBlock.GenerateCalculator(calcInfo.EngineClass);

                    // Apply settings
                    if (calculator != null && !string.IsNullOrEmpty(settingsJson) && settingsJson != "{}")
                    {
                        // Because calculator is dynamic, the method is bound at run time; a
                        // missing method also lands in this catch and is recorded as a settings
                        // error.
                        try
                        {
                            calculator.LoadSettingsFromText(settingsJson);
                        }
                        catch (Exception sex)
                        {
                            settingsError = $"Settings parsing error: {sex.Message}";
                        }
                    }
                }
                catch (Exception ex)
                {
                    settingsError = $"Calculator generation error: {ex.Message}";
                }

                // Fallback path: the block keeps only descriptive text in CalculatorResult rather
                // than a computed metric.
                if (calculator == null || _context.Notebook == null)
                {
                    var details = new StringBuilder();
                    details.AppendLine($"Calculator: {calcInfo.DisplayName}");
                    details.AppendLine($"Description: {calcInfo.Description}");
                    details.AppendLine($"Engine Class: {calcInfo.EngineClass}");
                    // A null argument adds no Settings line, but the default "{}" is still
                    // printed.
                    if (!string.IsNullOrEmpty(settingsJson))
                        details.AppendLine($"Settings: {settingsJson}");
                    details.AppendLine($"Cases in view: {caseView.Rows.Count:N0}");

                    var block = new NotebookBlock
                    {
                        Type = "Calculator",
                        OperatorName = calcInfo.EngineClass,
                        DisplayName = displayTitle,
                        Settings = settings,
                        Summary = calcInfo.Description,
                        CalculatorResult = details.ToString(),
                        CasesBefore = caseView.Rows.Count,
                        CasesAfter = caseView.Rows.Count
                    };
                    _context.AddBlock(block);

                    return $"[+] Calculator block added: {displayTitle}\n" +
                           $"    Type: {calculatorType} ({calcInfo.EngineClass})\n" +
                           $"    Description: {calcInfo.Description}\n" +
                           $"    Based on: {caseView.Rows.Count:N0} cases\n" +
                           $"    Block ID: {block.Id}";
                }

                // Create notebook block wrapper
                var result = await _context.AddCalculatorBlockAsync(
                    calculator,
                    displayTitle,
                    settings);

                // Any settings error from above is passed along with the engine error, so the
                // caller sees both causes.
                if (result.HasError)
                {
                    return FormatCalculatorError(
                        calculatorType,
                        result.ErrorMessage,
                        settingsError);
                }

                var response = new StringBuilder();
                response.AppendLine($"[+] Calculator block added: {displayTitle}");
                response.AppendLine($"    Type: {calculatorType} ({calcInfo.EngineClass})");
                response.AppendLine($"    Description: {calcInfo.Description}");
                response.AppendLine($"    Based on: {caseView.Rows.Count:N0} cases");
                response.AppendLine($"    Block ID: {result.BlockId}");

                // A warning still counts as success; it is appended to the report rather than
                // turned into an error.
                if (result.HasWarning)
                    response.AppendLine($"    WARNING: {result.WarningMessage}");

                return response.ToString();
            }
            catch (Exception ex)
            {
                // Catches anything thrown by the context call or the formatting, so the kernel
                // always receives a string.
                return $"Error adding calculator block: {ex.Message}";
            }
        }
    }
}
