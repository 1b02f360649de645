using valdetor.SuperLogging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.Engine.Discovery.Bpmn
{
	/// <summary>
	/// Generates BPMN XML from a transition map.
	/// Converts transition collections into a SuperBpmn visual graph.
	/// </summary>
	public static class BpmnModelGenerator
	{
		/// <summary>
		/// Sentinel names marking the entry and exit of a trace; a transition with one of these on
		/// its side connects to the start or end event instead of an activity node.
		/// </summary>
		private const string START_NODE = "~Start";
		private const string END_NODE = "~End";

		/// <summary>
		/// Main entry point: build a SuperBpmn graph from transitions and serialize to BPMN 2.0 XML.
		/// </summary>
		/// <param name="transitions">HashSet of transition strings in format "fromActivity|toActivity"</param>
		/// <param name="processName">Name of the process in the BPMN diagram</param>
		/// <param name="diagramOrientation">Horizontal (left-to-right) or Vertical (top-to-bottom) layout</param>
		/// <returns>Serialized BPMN XML string</returns>
		public static string GenerateBpmnXml(
			HashSet<string> transitions,
			string processName = "Discovered Process",
			BPMNDiagramOrientation diagramOrientation = BPMNDiagramOrientation.Horizontal)
		{
			if (transitions == null || transitions.Count == 0)
			{
				Log.Warning("BpmnModelGenerator: No transitions provided");
				return null;
			}

			// Any exception from building or serializing is logged and turned into a null result,
			// the same value returned for empty input.
			try
			{
				var superBpmn = BuildSuperBpmnFromTransitions(transitions);

				if (superBpmn == null)
				{
					Log.Warning("BpmnModelGenerator: Failed to build SuperBpmn from transitions");
					return null;
				}

				// Activities are collected in a HashSet, so node order, and with it the diagram
				// layout, is not guaranteed to match the input order.
				var bpmnXml = superBpmn.ToBpmn20(processName, diagramOrientation).ToXmlString();
				Log.Information($"BpmnModelGenerator: Generated BPMN with {superBpmn.Nodes.Count((n) => n is SuperBpmn.Activity)} activities from {transitions.Count} transitions");
				return bpmnXml;
			}
			catch (Exception error)
			{
				Log.Error(error, "BpmnModelGenerator: Error generating BPMN XML");
				return null;
			}
		}

		/// <summary>
		/// <para>
		/// Construct a SuperBpmn graph from transitions.
		/// Creates Start event, Activity nodes for all unique activities found in transitions,
		/// and End event, with Edges connecting them.
		/// </para>
		/// </summary>
		/// <param name="transitions">HashSet of transition strings in format "fromActivity|toActivity"</param>
		/// <returns>SuperBpmn object</returns>
		private static SuperBpmn BuildSuperBpmnFromTransitions(HashSet<string> transitions)
		{
			if (transitions == null || transitions.Count == 0)
				return null;

			var superBpmn = new SuperBpmn();

			// Create start and end nodes
			var startEvent = new SuperBpmn.StartEvent();
			var endEvent = new SuperBpmn.EndEvent();

			superBpmn.Nodes.Add(startEvent);
			superBpmn.Nodes.Add(endEvent);

			// Collect all unique activities from transitions
			var activityMap = new Dictionary<string, SuperBpmn.Activity>();
			var allActivities = new HashSet<string>();

			// Every parsed name except the matching sentinel is registered before any edge is
			// built, so an edge lookup fails only for a transition that failed to parse.
			foreach (var transition in transitions)
			{
				var parsed = ParseTransition(transition);
				if (parsed.HasValue)
				{
					var (from, to) = parsed.Value;

					// A "~Start" on the target side or "~End" on the source side is still
					// collected as an ordinary activity, since only the matching side is excluded.
					if (from != START_NODE && !string.IsNullOrEmpty(from))
						allActivities.Add(from);
					if (to != END_NODE && !string.IsNullOrEmpty(to))
						allActivities.Add(to);
				}
			}

			// Create Activity nodes for all activities
			foreach (var activityName in allActivities)
			{
				var activity = new SuperBpmn.Activity
				{
					Name = activityName
				};
				activityMap[activityName] = activity;
				superBpmn.Nodes.Add(activity);
			}

			// Create edges from transitions
			foreach (var transition in transitions)
			{
				// Each transition is parsed a second time here, so a malformed entry logs its
				// warning twice.
				var parsed = ParseTransition(transition);
				if (parsed.HasValue)
				{
					var (from, to) = parsed.Value;

					SuperBpmn.Node fromNode = null;
					SuperBpmn.Node toNode = null;

					// Determine source node
					if (from == START_NODE)
					{
						fromNode = startEvent;
					}
					else if (!activityMap.TryGetValue(from, out var activity))
					{
						continue;
					}
					else
					{
						fromNode = activity;
					}

					// Determine target node
					if (to == END_NODE)
					{
						toNode = endEvent;
					}
					else if (!activityMap.TryGetValue(to, out var activity))
					{
						continue;
					}
					else
					{
						toNode = activity;
					}

					// Create edge
					superBpmn.Edges.Add(new SuperBpmn.Edge
					{
						From = fromNode,
						To = toNode
					});
				}
			}

			// Validate that the graph has start and end nodes
			if (!HasPathFromStartToEnd(superBpmn))
			{
				Log.Warning("BpmnModelGenerator: Generated graph has no complete path from start to end");
				// Continue anyway - the graph might still be partially useful for analysis
			}

			return superBpmn;
		}

		/// <summary>
		/// Parse a transition string into (from, to) tuple.
		/// </summary>
		/// <param name="transition">String in format "from|to"</param>
		/// <returns>(from, to) tuple or null if invalid</returns>
		private static (string from, string to)? ParseTransition(string transition)
		{
			if (string.IsNullOrEmpty(transition))
				return null;

			// Exactly one separator is required: "A|B" parses, while "A|B|C" and "A" are rejected,
			// so an activity name cannot itself contain '|'.
			var parts = transition.Split('|');
			if (parts.Length != 2)
			{
				Log.Warning($"BpmnModelGenerator: Invalid transition format: {transition}");
				return null;
			}

			// Trimming means "A | B" and "A|B" produce the same node names, though both strings
			// remain separate set entries and so can yield duplicate edges.
			var from = parts[0].Trim();
			var to = parts[1].Trim();

			// A side that is only whitespace is empty after trimming and is rejected here.
			if (string.IsNullOrEmpty(from) || string.IsNullOrEmpty(to))
			{
				Log.Warning($"BpmnModelGenerator: Transition has empty from or to: {transition}");
				return null;
			}

			return (from, to);
		}

		/// <summary>
		/// Check that the graph has at least one start node and one end node.
		/// </summary>
		private static bool HasPathFromStartToEnd(SuperBpmn superBpmn)
		{
			// Only the presence of start and end nodes is checked, not that edges connect them.
			var startNodes = superBpmn.GetStartNodes().ToList();
			var endNodes = superBpmn.GetEndNodes().ToList();

			// Simple validation: at least start and one end exist
			return startNodes.Count > 0 && endNodes.Count > 0;
		}
	}
}
