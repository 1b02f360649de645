using valdetor.Engine.Discovery.AlphaMiner;
using valdetor.Engine.Discovery.HeuristicsMiner;
using valdetor.Engine.FilterAndCalculator.Calculator.BPMN;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Model.Dfg;
using valdetor.Engine.Discovery.InductiveMiner;
using System.Collections.Generic;
using System.IO;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Discovery;

/// <summary>
/// Contains the output of a process discovery operation from event log data.
/// </summary>
/// <remarks>
/// The output can contain different types of process models depending on the
/// discovery algorithm used:
/// <list type="bullet">
///   <item><description>Split Miner - BPMN model</description></item>
///   <item><description>Inductive Miner - Process tree (with optional BPMN conversion)</description></item>
///   <item><description>Alpha Miner - Petri net</description></item>
///   <item><description>Heuristics Miner - Causal net</description></item>
/// </list>
/// </remarks>
public class DiscoveryOutput : CalculatorOutputBase
{
    /// <summary>
    /// Gets or sets the discovery algorithm used.
    /// </summary>
    public DiscoveryAlgorithmEnum Algorithm { get; set; }

    /// <summary>
    /// Gets or sets the output format requested.
    /// </summary>
    public DiscoveryOutputFormat OutputFormat { get; set; }

    /// <summary>
    /// Gets or sets the Directly-Follows Graph built from the event log.
    /// </summary>
    public SuperDfg? DirectlyFollowsGraph { get; set; }

    /// <summary>
    /// Gets or sets the discovered process tree (from Inductive Miner).
    /// </summary>
    public ProcessTreeBaseNode? ProcessTree { get; set; }

    /// <summary>
    /// Gets or sets the discovered BPMN model as XML string.
    /// </summary>
    public string? BpmnXml { get; set; }

    /// <summary>
    /// Gets or sets the discovered Petri net (from Alpha Miner).
    /// </summary>
    public AlphaResult? AlphaResult { get; set; }

    /// <summary>
    /// Gets or sets the discovered causal net (from Heuristics Miner).
    /// </summary>
    public HeuristicsNet? HeuristicsNet { get; set; }

    /// <summary>
    /// Gets or sets warning messages generated during discovery.
    /// </summary>
    public IEnumerable<string>? WarningMessages { get; set; }

    /// <summary>
    /// Gets or sets informational messages about the discovery process.
    /// </summary>
    public IEnumerable<string>? InfoMessages { get; set; }

    /// <summary>
    /// Saves the calculator package to the specified directory.
    /// </summary>
    /// <param name="directory">The target directory path.</param>
    /// <returns>An array of generated file paths.</returns>
    public override string[] SaveCalculatorPackage(string directory)
    {
        // Runs the base save first. The paths the base returns are not included in the array
        // returned here.
        base.SaveCalculatorPackage(directory);

        var outputList = new List<string>();

        // Save BPMN if available
        if (!string.IsNullOrEmpty(BpmnXml))
        {
            // The fixed file names overwrite files from an earlier save into the same directory.
            // The directory must already exist or WriteAllText throws.
            var bpmnFile = System.IO.Path.Combine(directory, "bpmn.xml");
            System.IO.File.WriteAllText(bpmnFile, BpmnXml);
            outputList.Add(bpmnFile);
        }

        // Save process tree visualization if available
        if (ProcessTree != null)
        {
            var treeFile = System.IO.Path.Combine(directory, "process_tree.txt");
            // The text is whatever the tree's ToString returns, and the ?? keeps a null from being
            // passed to WriteAllText.
            System.IO.File.WriteAllText(treeFile, ProcessTree.ToString() ?? "");
            outputList.Add(treeFile);
        }

        // Save causal net if available
        if (HeuristicsNet != null)
        {
            var netFile = System.IO.Path.Combine(directory, "heuristics_net.txt");
            System.IO.File.WriteAllText(netFile, HeuristicsNet.ToString() ?? "");
            outputList.Add(netFile);
        }

        // Holds only the files written here, in the order BPMN, tree, net. AlphaResult and the DFG
        // are not saved, so an Alpha Miner run from this calculator yields an empty array.
        return outputList.ToArray();
    }
}
