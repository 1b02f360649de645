using valdetor.Engine.Discovery.AlphaMiner;
using valdetor.Engine.Discovery.Bpmn;
using valdetor.Engine.Discovery.HeuristicsMiner;
using valdetor.Engine.Discovery.InductiveMiner;
using valdetor.Engine.Discovery.InductiveMinerV2;
using valdetor.Engine.FilterAndCalculator.Calculator.BPMN;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Dfg;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using Newtonsoft.Json;
using Serilog;
using System.ComponentModel.DataAnnotations;
using System.Data;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Discovery;

/// <summary>
/// Discovers a process model from event log data using various process mining algorithms.
/// </summary>
/// <remarks>
/// <para>
/// This calculator supports multiple discovery algorithms and output formats.
/// It builds a Directly-Follows Graph (DFG) from the event log and applies the selected discovery algorithm.
/// </para>
/// <para>
/// Supported algorithms:
/// </para>
/// <list type="bullet">
///   <item><description>SplitMiner - BPMN model discovery</description></item>
///   <item><description>InductiveMiner - Process tree discovery with optional BPMN conversion</description></item>
///   <item><description>InductiveMinerV2 - Process tree discovery with optional BPMN conversion</description></item>
///   <item><description>AlphaMiner - Petri net discovery</description></item>
///   <item><description>HeuristicsMiner - Causal net discovery</description></item>
/// </list>
/// </remarks>
public class CalculatorProcessDiscovery : CalculatorBase, ICalculator<DiscoveryOutput>
{
    /// <summary>
    /// Gets or sets the discovery algorithm to use.
    /// </summary>
    public DiscoveryAlgorithmEnum Algorithm { get; set; } = DiscoveryAlgorithmEnum.InductiveMinerV2;

    /// <summary>
    /// Gets or sets the output format for discovery results.
    /// </summary>
    public DiscoveryOutputFormat OutputFormat { get; set; }

    /// <summary>
    /// Gets or sets the epsilon parameter for Split Miner algorithm.
    /// </summary>
    public double Epsilon { get; set; } = 0.1;

    /// <summary>
    /// Gets or sets the eta parameter for Split Miner algorithm.
    /// </summary>
    public double Eta { get; set; } = 0.4;

    /// <summary>
    /// Gets or sets whether the path uses horizontal layout in the BPMN diagram.
    /// </summary>
    public bool IsDiagramHorizontal { get; set; } = true;

    /// <summary>
    /// Gets or sets the border label for the BPMN visualization.
    /// </summary>
    public string BorderLabel { get; set; } = "";

    /// <summary>
    /// Gets or sets the dependency threshold for Heuristics Miner.
    /// </summary>
    public double DependencyThreshold { get; set; } = 0.5;

    /// <summary>
    /// Occurs when the calculation progress changes.
    /// </summary>
    public event CalculateProgressChangedEventHandler? ProgressEvent;

    /// <summary>
    /// Calculates the process discovery on the given case view.
    /// </summary>
    /// <param name="caseView">The case view containing the event log data.</param>
    /// <returns>The discovery output containing the discovered process model.</returns>
    public DiscoveryOutput Calculate(SuperCaseView caseView)
    {
        var speedlogger = new SpeedLogger("CalculatorProcessDiscovery");
        // Result starts as Success, and each discovery path replaces it only on failure. Success
        // at the end therefore means no step reported an error.
        var result = new DiscoveryOutput
        {
            OperatorName = "CalculatorProcessDiscovery",
            Result = new CalculatorResult(BlockResultTypeEnum.Success),
            Algorithm = Algorithm,
            OutputFormat = OutputFormat
        };

        // Validate input
        if (caseView == null)
        {
            // Checked before Rows is read. This path returns without a DFG, a table or a progress
            // event.
            result.Result = new CalculatorResult(BlockResultTypeEnum.Error)
                .AddErrorMessage("No data provided for discovery");
            return result;
        }

        // An empty log is an error rather than an empty model. OutputCaseView stays unset on this
        // path and on the null path.
        if (caseView.Rows.Count == 0)
        {
            result.Result = new CalculatorResult(BlockResultTypeEnum.Error)
                .AddErrorMessage("Dataset is empty - no cases to analyze");
            return result;
        }

        // Store the output case view for downstream blocks
        result.OutputCaseView = caseView;

        // Build the Directly-Follows Graph
        SuperDfg dfg;
        // The DFG is built before any algorithm runs. If it fails, OutputCaseView is already set,
        // but no algorithm runs, Tables stays unset and no progress event is raised.
        try
        {
            dfg = caseView.GetDfg(true);
            result.DirectlyFollowsGraph = dfg;
            // Nodes and Edges are arrays, hence Length.
            Log.Debug("CalculatorProcessDiscovery: Created DFG - Nodes: {NodeCount}, Edges: {EdgeCount}",
                dfg.Nodes.Length, dfg.Edges.Length);
        }
        catch (Exception ex)
        {
            result.Result = new CalculatorResult(BlockResultTypeEnum.Error)
                .AddErrorMessage($"Failed to build process graph: {ex.Message}");
            Log.Error(ex, "CalculatorProcessDiscovery: Failed to build DFG");
            return result;
        }

        // Create the discovery display table
        var discoveryTable = new DataTable();
        // Every run that gets past the DFG returns exactly one table with From, To and Count
        // columns. Count is typed string, so consumers read text, not numbers.
        discoveryTable.Columns.Add(new DataColumn("From", typeof(string)));
        discoveryTable.Columns.Add(new DataColumn("To", typeof(string)));
        discoveryTable.Columns.Add(new DataColumn("Count", typeof(string)));
        result.Tables = new DataTable[] { discoveryTable };

        // Apply the selected discovery algorithm
        switch (Algorithm)
        {
            // Each Discover method catches its own exceptions and writes into result. The switch
            // therefore never throws and always reaches the progress event.
            case DiscoveryAlgorithmEnum.SplitMiner:
                DiscoverWithSplitMiner(caseView, result);
                break;

            case DiscoveryAlgorithmEnum.InductiveMiner:
                DiscoverWithInductiveMiner(caseView, result);
                break;

            case DiscoveryAlgorithmEnum.InductiveMinerV2:
                DiscoverWithInductiveMinerV2(caseView, result);
                break;

            case DiscoveryAlgorithmEnum.AlphaMiner:
                DiscoverWithAlphaMiner(caseView, result);
                break;

            case DiscoveryAlgorithmEnum.HeuristicsMiner:
                DiscoverWithHeuristicsMiner(caseView, result);
                break;

            // Reached for enum values with no case, for example a number loaded from settings
            // JSON. The DFG and the table are still returned alongside the error.
            default:
                result.Result = new CalculatorResult(BlockResultTypeEnum.Error)
                    .AddErrorMessage($"Unknown algorithm: {Algorithm}");
                break;
        }

        if (result.Result.ResultType == BlockResultTypeEnum.Success)
        {
            Log.Debug("CalculatorProcessDiscovery: Discovery complete with {Algorithm}", Algorithm);
        }

        // Raised only on this path, so the early returns above never report 100.
        ProgressEvent?.Invoke(100);
        return result;
    }

    /// <summary>
    /// Only Split Miner uses Epsilon, Eta and IsDiagramHorizontal. The Inductive Miner conversions
    /// always lay out horizontally.
    /// </summary>
    private void DiscoverWithSplitMiner(SuperCaseView caseView, DiscoveryOutput output)
    {
        try
        {
            var splitMiner = new SplitMiner();
            output.BpmnXml = splitMiner.Run(
                BorderLabel,
                caseView,
                Epsilon,
                Eta,
                IsDiagramHorizontal);

            // Messages are copied before the output check, so they survive an empty result. If Run
            // throws, they are not copied.
            output.WarningMessages = splitMiner.WarningMessages;
            output.InfoMessages = splitMiner.InfoMessages;

            // Whitespace-only XML counts as no output.
            if (string.IsNullOrWhiteSpace(output.BpmnXml))
            {
                output.Result = new CalculatorResult(BlockResultTypeEnum.Error)
                    .AddErrorMessage("Split Miner produced no BPMN output");
            }
        }
        catch (Exception ex)
        {
            output.Result = new CalculatorResult(BlockResultTypeEnum.Error)
                .AddErrorMessage($"Split Miner failed: {ex.Message}");
            Log.Error(ex, "CalculatorProcessDiscovery: Split Miner discovery failed");
        }
    }

    private void DiscoverWithInductiveMiner(SuperCaseView caseView, DiscoveryOutput output)
    {
        try
        {
            var processTree = InductiveMinerAlgorithm.CalculateFromCaseView(caseView, 0d);

            if (processTree == null)
            {
                output.Result = new CalculatorResult(BlockResultTypeEnum.Error)
                    .AddErrorMessage("Inductive Miner produced no result");
                return;
            }

            output.ProcessTree = processTree;

            // Optionally convert to BPMN if requested
            if (OutputFormat == DiscoveryOutputFormat.BPMN || OutputFormat == DiscoveryOutputFormat.Both)
            {
                // A failed BPMN conversion is only a warning. Result stays Success, ProcessTree is
                // kept and BpmnXml stays null.
                try
                {
                    var bpmnDefinition = processTree.ToSuperBpmn().ToBpmn20(
                        borderLabel: BorderLabel,
                        diagramOrientation: BPMNDiagramOrientation.Horizontal);
                    output.BpmnXml = bpmnDefinition.ToXmlString();
                }
                catch (Exception bpmnEx)
                {
                    // Replaces any earlier warnings with this single message.
                    output.WarningMessages = new[] { $"BPMN conversion failed: {bpmnEx.Message}" };
                    Log.Warning(bpmnEx, "CalculatorProcessDiscovery: BPMN conversion failed for Inductive Miner");
                }
            }
        }
        catch (Exception ex)
        {
            output.Result = new CalculatorResult(BlockResultTypeEnum.Error)
                .AddErrorMessage($"Inductive Miner failed: {ex.Message}");
            Log.Error(ex, "CalculatorProcessDiscovery: Inductive Miner discovery failed");
        }
    }

    /// <summary>
    /// Conversion here runs for the BPMN and Both formats. Otherwise only the process tree is produced.
    /// </summary>
    private void DiscoverWithInductiveMinerV2(SuperCaseView caseView, DiscoveryOutput output)
    {
        try
        {
            var processTree = InductiveMinerV2Algorithm.CalculateFromCaseView(caseView);

            if (processTree == null)
            {
                output.Result = new CalculatorResult(BlockResultTypeEnum.Error)
                    .AddErrorMessage("Inductive Miner V2 produced no result");
                return;
            }

            output.ProcessTree = processTree;

            // Convert to BPMN if requested
            if (OutputFormat == DiscoveryOutputFormat.BPMN || OutputFormat == DiscoveryOutputFormat.Both)
            {
                try
                {
                    var bpmnDefinition = processTree.ToSuperBpmn().ToBpmn20(
                        borderLabel: BorderLabel,
                        diagramOrientation: BPMNDiagramOrientation.Horizontal);
                    output.BpmnXml = bpmnDefinition.ToXmlString();
                }
                catch (Exception bpmnEx)
                {
                    output.WarningMessages = new[] { $"BPMN conversion failed: {bpmnEx.Message}" };
                    Log.Warning(bpmnEx, "CalculatorProcessDiscovery: BPMN conversion failed for Inductive Miner V2");
                }
            }
        }
        catch (Exception ex)
        {
            output.Result = new CalculatorResult(BlockResultTypeEnum.Error)
                .AddErrorMessage($"Inductive Miner V2 failed: {ex.Message}");
            Log.Error(ex, "CalculatorProcessDiscovery: Inductive Miner V2 discovery failed");
        }
    }

    private void DiscoverWithAlphaMiner(SuperCaseView caseView, DiscoveryOutput output)
    {
        try
        {
            var alphaResult = AlphaMinerAlgorithm.Discover(caseView);

            if (alphaResult == null)
            {
                output.Result = new CalculatorResult(BlockResultTypeEnum.Error)
                    .AddErrorMessage("Alpha Miner produced no result");
                return;
            }

            output.AlphaResult = alphaResult;

            // Record discovery results
            if (alphaResult.Places.Count > 0)
            {
                // Info messages are set only when places were found. With none, a warning is set
                // instead and Result stays Success. An empty start or end set joins to empty text.
                output.InfoMessages = new[]
                {
                    $"Discovered {alphaResult.Places.Count} places",
                    $"Activities: {alphaResult.Activities.Count}",
                    $"Start activities: {string.Join(", ", alphaResult.StartActivities)}",
                    $"End activities: {string.Join(", ", alphaResult.EndActivities)}"
                };
            }
            else
            {
                output.WarningMessages = new[]
                {
                    "Alpha Miner discovered no places - the process may be too simple or data insufficient"
                };
            }
        }
        catch (Exception ex)
        {
            output.Result = new CalculatorResult(BlockResultTypeEnum.Error)
                .AddErrorMessage($"Alpha Miner failed: {ex.Message}");
            Log.Error(ex, "CalculatorProcessDiscovery: Alpha Miner discovery failed");
        }
    }

    private void DiscoverWithHeuristicsMiner(SuperCaseView caseView, DiscoveryOutput output)
    {
        try
        {
            // Only the dependency threshold is passed; every other HeuristicsMinerSettings value
            // keeps its default.
            var settings = new HeuristicsMinerSettings
            {
                DependencyThreshold = DependencyThreshold
            };

            var heuristicsNet = HeuristicsMinerAlgorithm.Discover(caseView, settings);

            if (heuristicsNet == null)
            {
                output.Result = new CalculatorResult(BlockResultTypeEnum.Error)
                    .AddErrorMessage("Heuristics Miner produced no result");
                return;
            }

            // Info messages are always set on this path and replace any earlier ones.
            output.HeuristicsNet = heuristicsNet;

            // Record discovery results
            output.InfoMessages = new[]
            {
                $"Discovered {heuristicsNet.Activities.Count} activities",
                $"Edges: {heuristicsNet.DependencyEdges.Count}",
                $"Start activities: {string.Join(", ", heuristicsNet.StartActivities)}",
                $"End activities: {string.Join(", ", heuristicsNet.EndActivities)}",
                $"Length-1 loops: {heuristicsNet.Length1Loops.Count}",
                $"Length-2 loops: {heuristicsNet.Length2Loops.Count}"
            };
        }
        catch (Exception ex)
        {
            output.Result = new CalculatorResult(BlockResultTypeEnum.Error)
                .AddErrorMessage($"Heuristics Miner failed: {ex.Message}");
            Log.Error(ex, "CalculatorProcessDiscovery: Heuristics Miner discovery failed");
        }
    }

    /// <summary>
    /// Determines if the case view is valid for process discovery.
    /// </summary>
    /// <param name="caseView">The case view to validate.</param>
    /// <returns>A <see cref="CalculatorResult"/> indicating whether the input is valid.</returns>
    public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
    {
        // Mirrors the early checks in Calculate, but reports both cases with one message and a
        // bool result rather than a result type.
        if (caseView == null || caseView.Rows.Count == 0)
        {
            return new CalculatorResult(false)
                .AddErrorMessage("Event log is empty");
        }

        return new CalculatorResult(true);
    }

    /// <summary>
    /// Loads calculator settings from a JSON text string.
    /// </summary>
    /// <param name="text">The JSON text containing the settings.</param>
    public void LoadSettingsFromText(string text)
    {
        // Deserializing into a fresh instance means keys missing from the JSON take the property
        // defaults (Epsilon 0.1, Eta 0.4, DependencyThreshold 0.5), not the current values. A JSON
        // null leaves all settings unchanged, and malformed JSON throws.
        var settings = JsonConvert.DeserializeObject<CalculatorProcessDiscovery>(text);
        if (settings != null)
        {
            // Copied one by one, so this instance and any handlers attached to ProgressEvent stay
            // in place.
            Algorithm = settings.Algorithm;
            OutputFormat = settings.OutputFormat;
            Epsilon = settings.Epsilon;
            Eta = settings.Eta;
            IsDiagramHorizontal = settings.IsDiagramHorizontal;
            BorderLabel = settings.BorderLabel;
            DependencyThreshold = settings.DependencyThreshold;
        }
    }

    /// <summary>
    /// Saves the calculator settings to a JSON string.
    /// </summary>
    /// <returns>A JSON string containing the calculator settings.</returns>
    public String SaveSettingsToString()
    {
        // LoadSettingsFromText reads back only the seven settings properties from this text.
        return ValdetorJson.SerializeObject(this);
    }

    /// <summary>
    /// Gets a human-readable description of the discovery operation.
    /// </summary>
    /// <param name="caseView">The case view used for discovery.</param>
    /// <returns>A human-readable description string.</returns>
    public String ToEnglish(SuperCaseView caseView)
    {
        // caseView is not used; the text names only the enum value.
        return $"Discover process model using {Algorithm}";
    }

    /// <summary>
    /// Validates the calculator configuration and provides suggestions for improvements.
    /// </summary>
    /// <param name="caseView">The case view context for validation.</param>
    /// <returns>A <see cref="ValidationAndSuggestionReturn"/> containing validation results.</returns>
    public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
    {
        return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
    }
}
