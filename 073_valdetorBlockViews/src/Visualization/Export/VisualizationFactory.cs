/*
 * Builds exportable SVG components from discovery results without rendering them in a UI. Each
 * Create method returns null for a null or empty input. Otherwise it sets the data property and,
 * except for the process map, calls the component's OnParametersSet by reflection, a lifecycle
 * step that would otherwise only run during UI rendering. CreateFromDiscoveryOutput picks a
 * builder first by the requested output format and then by the algorithm that produced the output.
 */
using System.Collections.Generic;
using valdetor.BlockViews.Visualization.Bpmn;
using valdetor.BlockViews.Visualization.HeuristicsNet;
using valdetor.BlockViews.Visualization.PetriNet;
using valdetor.BlockViews.Visualization.ProcessTree;
using valdetor.Engine.Discovery.AlphaMiner;
using valdetor.Engine.Discovery.HeuristicsMiner;
using valdetor.Engine.Discovery.InductiveMiner;
using valdetor.Engine.FilterAndCalculator.Calculator.BPMN;
using valdetor.Engine.FilterAndCalculator.Calculator.Discovery;
using valdetor.Engine.ProcessMap;

namespace valdetor.BlockViews.Visualization.Export
{
    /// <summary>
    /// Factory for creating visualization components from data objects.
    /// </summary>
    public static class VisualizationFactory
    {
        /// <summary>
        /// Creates a ProcessMapSvg from layout data.
        /// </summary>
        public static ISvgExportable CreateProcessMap(ProcessMapLayout layout, Dictionary<string, System.Drawing.Color> activityColors = null)
        {
            // An empty node array also yields null, so callers must treat null as nothing to draw.
            // Nodes is only read after layout passes the null check.
            if (layout == null || layout.Nodes.Length == 0)
                return null;

            // Unlike the other builders, this one returns the component without calling
            // ForceParametersSet. Node labels are on and edge labels are off.
            return new ProcessMapSvg
            {
                Layout = layout,
                ActivityColors = activityColors,
                ShowNodeLabels = true,
                ShowEdgeLabels = false
            };
        }

        /// <summary>
        /// Creates a ValdetorBpmn from a process tree.
        /// </summary>
        public static ISvgExportable CreateBpmn(ProcessTreeBaseNode treeNode)
        {
            if (treeNode == null)
                return null;

            var bpmn = new ValdetorBpmn
            {
                TreeNode = treeNode
            };

            // The order matters here: TreeNode must be assigned before the lifecycle step runs,
            // because that step sees only the parameters set at that moment.
            ForceParametersSet(bpmn);
            return bpmn;
        }

        /// <summary>
        /// Creates a PetriNetSvg from an Alpha result.
        /// </summary>
        public static ISvgExportable CreatePetriNet(AlphaResult alphaResult)
        {
            // A result with zero places counts as empty and gives null instead of a component.
            if (alphaResult == null || alphaResult.Places.Count == 0)
                return null;

            var petriNet = new PetriNetSvg
            {
                AlphaResult = alphaResult
            };

            ForceParametersSet(petriNet);
            return petriNet;
        }

        /// <summary>
        /// Creates a HeuristicsNetSvg from a heuristics net.
        /// </summary>
        public static ISvgExportable CreateHeuristicsNet(valdetor.Engine.Discovery.HeuristicsMiner.HeuristicsNet net)
        {
            // A net with zero activities counts as empty and gives null.
            if (net == null || net.Activities.Count == 0)
                return null;

            var heuristicsNet = new HeuristicsNetSvg
            {
                Net = net
            };

            ForceParametersSet(heuristicsNet);
            return heuristicsNet;
        }

        /// <summary>
        /// Creates a ProcessTreeSvg from a process tree.
        /// </summary>
        public static ISvgExportable CreateProcessTree(ProcessTreeBaseNode treeNode)
        {
            if (treeNode == null)
                return null;

            var processTree = new ProcessTreeSvg
            {
                TreeNode = treeNode
            };

            ForceParametersSet(processTree);
            return processTree;
        }

        /// <summary>
        /// Creates a visualization from a DiscoveryOutput.
        /// </summary>
        public static ISvgExportable CreateFromDiscoveryOutput(DiscoveryOutput output)
        {
            if (output == null)
                return null;

            // The requested format is tried first. A case whose data is missing breaks out to the
            // algorithm switch, but a case whose data is present returns the builder's result
            // directly, even when that result is null. For example, PetriNet format with an
            // AlphaResult that has zero places returns null and never reaches the algorithm
            // fallback.
            switch (output.OutputFormat)
            {
                case DiscoveryOutputFormat.BPMN:
                    if (output.ProcessTree != null)
                        return CreateBpmn(output.ProcessTree);
                    break;

                case DiscoveryOutputFormat.PetriNet:
                    if (output.AlphaResult != null)
                        return CreatePetriNet(output.AlphaResult);
                    break;

                case DiscoveryOutputFormat.HeuristicsNet:
                    if (output.HeuristicsNet != null)
                        return CreateHeuristicsNet(output.HeuristicsNet);
                    break;
            }

            // Fallback based on algorithm
            switch (output.Algorithm)
            {
                // Both inductive variants produce a process tree, which is shown as BPMN.
                case DiscoveryAlgorithmEnum.InductiveMiner:
                case DiscoveryAlgorithmEnum.InductiveMinerV2:
                    if (output.ProcessTree != null)
                        return CreateBpmn(output.ProcessTree);
                    break;

                case DiscoveryAlgorithmEnum.AlphaMiner:
                    if (output.AlphaResult != null)
                        return CreatePetriNet(output.AlphaResult);
                    break;

                case DiscoveryAlgorithmEnum.HeuristicsMiner:
                    if (output.HeuristicsNet != null)
                        return CreateHeuristicsNet(output.HeuristicsNet);
                    break;
            }

            // Reached when neither switch matched, or when every matching case lacked its data.
            // One example is BPMN format from AlphaMiner with both ProcessTree and AlphaResult
            // null.
            return null;
        }

        /// <summary>
        /// Forces the OnParametersSet lifecycle method on a component.
        /// This is needed for server-side rendering when no UI rendering has occurred.
        /// </summary>
        private static void ForceParametersSet(Microsoft.AspNetCore.Components.ComponentBase component)
        {
            // Looks up a non-public instance method on the runtime type, which is how the
            // protected OnParametersSet override is reached from outside the component.
            var method = component.GetType().GetMethod("OnParametersSet",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            // If no such method is found, the null-conditional skips the call. The call passes no
            // arguments, and any exception it throws arrives wrapped in a
            // TargetInvocationException.
            method?.Invoke(component, null);
        }
    }
}
