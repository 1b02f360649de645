/*
 * Turns a BPMN 2.0 XML string into a Petri net, with an initial marking of one token on a "source"
 * place and a final marking of one token on a "sink" place. Convert rejects empty or oversized
 * input, parses the XML with DTDs and external resolution turned off, and picks the BPMN
 * namespace. ConvertBpmnToNet then reads flow nodes and sequence flows through the two Parse
 * methods and builds the net. Each flow node becomes a transition between its own entry and exit
 * places, each sequence flow becomes a place, and glue transitions join the two. Convert logs and
 * returns null on any failure rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using valdetor.Engine.Discovery.PetriNet;

namespace valdetor.Engine.Discovery.Bpmn
{
/// <summary>
/// Holds no instance fields, only the static namespace and size limit, so one instance can serve
/// any number of calls.
/// </summary>
public class BpmnToPetriNetConverter
{
    /// <summary>
    /// Node kinds the net builder tells apart; all BPMN activities and intermediate events collapse
    /// to Task, and complex and event-based gateways collapse to ExclusiveGateway.
    /// </summary>
    private enum BpmnElementType
    {
        Task,
        StartEvent,
        EndEvent,
        ExclusiveGateway,
        ParallelGateway,
        /// <summary>
        /// Wired exactly like ParallelGateway in ConvertBpmnToNet, so a split puts a token on every
        /// outgoing branch.
        /// </summary>
        InclusiveGateway
    }

    /// <summary>
    /// One parsed flow node, keyed by Id; Name becomes a transition label only for Task and falls
    /// back to the id when the XML has no name.
    /// </summary>
    private class BpmnElement
    {
        public string Id { get; set; } = "";
        public string Name { get; set; } = "";
        public BpmnElementType Type { get; set; }
    }

    /// <summary>
    /// Kept only when the id, sourceRef and targetRef are all non-empty.
    /// </summary>
    private class SequenceFlow
    {
        public string Id { get; set; } = "";
        public string SourceRef { get; set; } = "";
        public string TargetRef { get; set; } = "";
    }

    /// <summary>
    /// Fallback used by FindBpmnNamespace when the root has neither a default namespace nor one of
    /// the known prefixes.
    /// </summary>
    private static readonly XNamespace BpmnNs = "http://www.omg.org/spec/BPMN/20100524/MODEL";
    /// <summary>
    /// Convert compares this against string.Length, so it counts UTF-16 characters rather than
    /// bytes; ParseXmlSecurely reuses it as MaxCharactersInDocument.
    /// </summary>
    private const int MAX_XML_SIZE_BYTES = 10 * 1024 * 1024; // 10 MB

    public (PetriNet.PetriNet net, Marking initialMarking, Marking finalMarking)? Convert(string bpmnXml)
    {
        if (string.IsNullOrWhiteSpace(bpmnXml))
        {
            SuperLogging.Log.Warning("BPMN XML is null or empty");
            return null;
        }

        // SECURITY: Limit input size to prevent XML bombs (billion laughs attack)
        if (bpmnXml.Length > MAX_XML_SIZE_BYTES)
        {
            SuperLogging.Log.Error($"BPMN XML exceeds maximum size of {MAX_XML_SIZE_BYTES / (1024 * 1024)}MB");
            return null;
        }

        // XmlException is handled inside ParseXmlSecurely, but any other exception from parsing or
        // net building ends here and becomes a null result.
        try
        {
            // SECURITY: Use secure XML parsing settings to prevent XXE attacks
            var doc = ParseXmlSecurely(bpmnXml);
            if (doc == null)
            {
                SuperLogging.Log.Warning("Failed to parse BPMN XML document");
                return null;
            }

            var ns = FindBpmnNamespace(doc);
            if (ns == null)
            {
                SuperLogging.Log.Warning("Could not determine BPMN namespace from document");
                return null;
            }

            return ConvertBpmnToNet(doc, ns);
        }
        catch (Exception ex)
        {
            SuperLogging.Log.Error(ex, "Error converting BPMN to Petri Net: " + ex.Message);
            return null;
        }
    }

    /// <summary>
    /// Returns null when no flow nodes or no sequence flows are found; otherwise returns the built
    /// net and the two markings created here.
    /// </summary>
    private (PetriNet.PetriNet net, Marking initialMarking, Marking finalMarking)? ConvertBpmnToNet(XDocument doc, XNamespace ns)
    {
        var pn = new PetriNet.PetriNet { Name = "BPMN_Model" };

        // Only start_ transitions consume from source and only end_ transitions feed sink, so a
        // model with no start event leaves the initial token unable to move.
        var source = pn.AddPlace("source");
        var sink = pn.AddPlace("sink");

        var initialMarking = new Marking { [source] = 1 };
        var finalMarking = new Marking { [sink] = 1 };

        var bpmnElements = ParseBpmnElements(doc, ns);

        if (bpmnElements.Count == 0)
        {
            SuperLogging.Log.Warning("No BPMN elements found");
            return null;
        }

        var sequenceFlows = ParseSequenceFlows(doc, ns);

        if (sequenceFlows.Count == 0)
        {
            SuperLogging.Log.Warning("No sequence flows found");
            return null;
        }

        // Per-node counts of outgoing and incoming flows. A node missing from a map has zero
        // flows, which is why GetValueOrDefault is used. Gateway split and join wiring depends on
        // these counts.
        var outgoingCount = new Dictionary<string, int>();
        var incomingCount = new Dictionary<string, int>();

        foreach (var flow in sequenceFlows)
        {
            if (!outgoingCount.ContainsKey(flow.SourceRef))
                outgoingCount[flow.SourceRef] = 0;
            outgoingCount[flow.SourceRef]++;

            if (!incomingCount.ContainsKey(flow.TargetRef))
                incomingCount[flow.TargetRef] = 0;
            incomingCount[flow.TargetRef]++;
        }

        var splitPlaces = new HashSet<string>();
        var joinPlaces = new HashSet<string>();
        var flowPlaces = new Dictionary<string, Place>();

        // A place is created for every flow, even when an endpoint is not a parsed element. Such a
        // place keeps no arcs, because the wiring loop skips that flow.
        foreach (var flow in sequenceFlows)
        {
            var flowPlace = pn.AddPlace("flow_" + flow.Id);
            flowPlaces[flow.Id] = flowPlace;

            if (bpmnElements.TryGetValue(flow.SourceRef, out var srcElem) &&
                srcElem.Type == BpmnElementType.InclusiveGateway &&
                outgoingCount.GetValueOrDefault(flow.SourceRef, 0) > 1)
            {
                splitPlaces.Add(flowPlace.Name);
            }

            if (bpmnElements.TryGetValue(flow.TargetRef, out var tgtElem) &&
                tgtElem.Type == BpmnElementType.InclusiveGateway &&
                incomingCount.GetValueOrDefault(flow.TargetRef, 0) > 1)
            {
                joinPlaces.Add(flowPlace.Name);
            }
        }

        var bothSplitAndJoin = joinPlaces.Intersect(splitPlaces).ToHashSet();
        joinPlaces.ExceptWith(bothSplitAndJoin);
        splitPlaces.ExceptWith(bothSplitAndJoin);

        var entryPlaces = new Dictionary<string, INode>();
        var exitPlaces = new Dictionary<string, INode>();
        var bpmnMapping = new Dictionary<string, List<PetriNet.Transition>>();

        foreach (var elem in bpmnElements.Values)
        {
            var inCount = incomingCount.GetValueOrDefault(elem.Id, 0);
            var outCount = outgoingCount.GetValueOrDefault(elem.Id, 0);

            var entry = pn.AddPlace("ent_" + elem.Id);
            var exit = pn.AddPlace("exi_" + elem.Id);

            // Only tasks pass their name as the label; gateways and events pass null.
            var label = elem.Type == BpmnElementType.Task ? elem.Name : null;
            var op = pn.AddTransition(elem.Id, label);
            bpmnMapping[elem.Id] = new List<PetriNet.Transition> { op };

            pn.AddArc(entry, op, 1);
            pn.AddArc(op, exit, 1);

            // For example, a parallel gateway with one incoming and two outgoing flows gets an
            // entry place, its own transition, an exit place and a split_ transition. The incoming
            // flow reaches the entry place through a tfl_ transition, and split_ puts a token on
            // both outgoing flow places at once.
            if (elem.Type == BpmnElementType.ParallelGateway || elem.Type == BpmnElementType.InclusiveGateway)
            {
                INode opEntry;
                INode opExit;

                if (outCount > 1)
                {
                    var split = pn.AddTransition("split_" + elem.Id);
                    pn.AddArc(exit, split, 1);
                    bpmnMapping[elem.Id].Add(split);
                    opEntry = split;
                }
                else
                {
                    opEntry = exit;
                }

                // The join consumes from every incoming flow place, so it fires only once all of
                // them hold a token, and then it feeds the entry place.
                if (inCount > 1)
                {
                    var join = pn.AddTransition("join_" + elem.Id);
                    pn.AddArc(join, entry, 1);
                    bpmnMapping[elem.Id].Add(join);
                    opExit = join;
                }
                else
                {
                    opExit = entry;
                }

                // entryPlaces receives opExit (the join or the entry place), where incoming flows
                // attach. exitPlaces receives opEntry (the split or the exit place), where
                // outgoing flows leave.
                entryPlaces[elem.Id] = opExit;
                exitPlaces[elem.Id] = opEntry;
            }
            else
            {
                // Both attach points are places here, so the wiring loop adds a glue transition on
                // each side. An exclusive gateway with two outgoing flows therefore gets two sfl_
                // transitions competing for the one token in its exit place, which models the
                // choice.
                entryPlaces[elem.Id] = entry;
                exitPlaces[elem.Id] = exit;
            }

            // Several start events all consume from source, so they compete for the single initial
            // token.
            if (elem.Type == BpmnElementType.StartEvent)
            {
                var start = pn.AddTransition("start_" + elem.Id);
                pn.AddArc(source, start, 1);
                pn.AddArc(start, entry, 1);
                bpmnMapping[elem.Id].Add(start);
            }

            if (elem.Type == BpmnElementType.EndEvent)
            {
                var end = pn.AddTransition("end_" + elem.Id);
                pn.AddArc(exit, end, 1);
                pn.AddArc(end, sink, 1);
                bpmnMapping[elem.Id].Add(end);
            }
        }

        // Worked example: for task A, flow f1 and task B, this loop adds exi_A → sfl_f1 → flow_f1
        // → tfl_f1 → ent_B. Flows whose source or target has no attach point are skipped.
        foreach (var flow in sequenceFlows)
        {
            if (exitPlaces.TryGetValue(flow.SourceRef, out var src) &&
                entryPlaces.TryGetValue(flow.TargetRef, out var tgt))
            {
                var flowPlace = flowPlaces[flow.Id];

                // A Petri net arc cannot join two places, so a place endpoint is replaced by a new
                // glue transition before the flow place is linked.
                if (src is Place srcPlace)
                {
                    var exitTrans = pn.AddTransition("sfl_" + flow.Id);
                    pn.AddArc(srcPlace, exitTrans, 1);
                    src = exitTrans;

                    if (bpmnMapping.ContainsKey(flow.SourceRef))
                    {
                        bpmnMapping[flow.SourceRef].Add(exitTrans);
                    }
                }

                if (tgt is Place tgtPlace)
                {
                    var entryTrans = pn.AddTransition("tfl_" + flow.Id);
                    pn.AddArc(entryTrans, tgtPlace, 1);
                    tgt = entryTrans;

                    if (bpmnMapping.ContainsKey(flow.TargetRef))
                    {
                        bpmnMapping[flow.TargetRef].Add(entryTrans);
                    }
                }

                // After the checks above, any place endpoint has been swapped for its glue
                // transition, so these two arcs put the flow place between transitions.
                if (src is PetriNet.Transition srcTrans)
                {
                    pn.AddArc(srcTrans, flowPlace, 1);
                }

                if (tgt is PetriNet.Transition tgtTrans)
                {
                    pn.AddArc(flowPlace, tgtTrans, 1);
                }
            }
        }

        SuperLogging.Log.Information($"Converted BPMN to Petri Net: {pn.Places.Count} places, {pn.Transitions.Count} transitions");

        return (pn, initialMarking, finalMarking);
    }

    /// <summary>
    /// The passes run in the order tasks, start events, end events, gateways, intermediate events.
    /// A later pass overwrites an earlier entry with the same id. Descendants searches the whole
    /// tree, so activities inside a sub-process are collected as well as the subProcess itself.
    /// </summary>
    private Dictionary<string, BpmnElement> ParseBpmnElements(XDocument doc, XNamespace ns)
    {
        var elements = new Dictionary<string, BpmnElement>();

        // Parse task elements with flexible namespace matching
        var taskTypes = new[] { "task", "userTask", "serviceTask", "manualTask", "scriptTask",
                                "businessRuleTask", "sendTask", "receiveTask", "callActivity", "subProcess" };
        foreach (var taskType in taskTypes)
        {
            foreach (var elem in doc.Descendants(ns + taskType))
            {
                var id = elem.Attribute("id")?.Value;
                var name = elem.Attribute("name")?.Value;

                // Elements without an id are dropped, so flows that reference them are later
                // skipped during wiring.
                if (!string.IsNullOrEmpty(id))
                {
                    elements[id] = new BpmnElement
                    {
                        Id = id,
                        Name = !string.IsNullOrEmpty(name) ? name.Trim() : id,
                        Type = BpmnElementType.Task
                    };
                }
            }
        }

        // Parse start/end events with flexible namespace
        foreach (var elem in doc.Descendants(ns + "startEvent"))
        {
            // Start events inside an embedded sub-process do not start a run of the process.
            if (elem.Ancestors(ns + "subProcess").Any())
                continue;

            var id = elem.Attribute("id")?.Value;
            if (!string.IsNullOrEmpty(id))
            {
                elements[id] = new BpmnElement
                {
                    Id = id,
                    Name = id,
                    Type = BpmnElementType.StartEvent
                };
            }
        }

        // End events are collected at every depth, including those inside sub-processes.
        foreach (var elem in doc.Descendants(ns + "endEvent"))
        {
            var id = elem.Attribute("id")?.Value;
            if (!string.IsNullOrEmpty(id))
            {
                elements[id] = new BpmnElement
                {
                    Id = id,
                    Name = id,
                    Type = BpmnElementType.EndEvent
                };
            }
        }

        // Parse gateways with flexible namespace and subtypes
        var gatewayMappings = new Dictionary<string, BpmnElementType>
        {
            ["exclusiveGateway"] = BpmnElementType.ExclusiveGateway,
            ["parallelGateway"] = BpmnElementType.ParallelGateway,
            ["inclusiveGateway"] = BpmnElementType.InclusiveGateway,
            ["complexGateway"] = BpmnElementType.ExclusiveGateway,
            ["eventBasedGateway"] = BpmnElementType.ExclusiveGateway
        };

        // Complex and event-based gateways are mapped to ExclusiveGateway, so they are wired as a
        // choice between their outgoing flows.
        foreach (var (gatewayType, bpmnType) in gatewayMappings)
        {
            foreach (var gateway in doc.Descendants(ns + gatewayType))
            {
                var id = gateway.Attribute("id")?.Value;
                if (!string.IsNullOrEmpty(id))
                {
                    elements[id] = new BpmnElement
                    {
                        Id = id,
                        Name = id,
                        Type = bpmnType
                    };
                }
            }
        }

        // Parse intermediate events
        var intermediateEventTypes = new[] { "intermediateCatchEvent", "intermediateThrowEvent", "boundaryEvent" };
        // These events become Task elements, so they show up as labelled transitions carrying
        // their name, or their id when they have none.
        foreach (var eventType in intermediateEventTypes)
        {
            foreach (var elem in doc.Descendants(ns + eventType))
            {
                var id = elem.Attribute("id")?.Value;
                var name = elem.Attribute("name")?.Value;

                if (!string.IsNullOrEmpty(id))
                {
                    elements[id] = new BpmnElement
                    {
                        Id = id,
                        Name = !string.IsNullOrEmpty(name) ? name.Trim() : id,
                        Type = BpmnElementType.Task // Treat intermediate events as tasks for routing
                    };
                }
            }
        }

        return elements;
    }

    /// <summary>
    /// Collects flows in document order without checking that the refs name parsed elements;
    /// ConvertBpmnToNet does that check through TryGetValue.
    /// </summary>
    private List<SequenceFlow> ParseSequenceFlows(XDocument doc, XNamespace ns)
    {
        var flows = new List<SequenceFlow>();

        foreach (var flow in doc.Descendants(ns + "sequenceFlow"))
        {
            var id = flow.Attribute("id")?.Value;
            var sourceRef = flow.Attribute("sourceRef")?.Value;
            var targetRef = flow.Attribute("targetRef")?.Value;

            // A flow missing any of the three attributes is dropped without a log entry.
            if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(sourceRef) && !string.IsNullOrEmpty(targetRef))
            {
                flows.Add(new SequenceFlow
                {
                    Id = id,
                    SourceRef = sourceRef,
                    TargetRef = targetRef
                });
            }
        }

        return flows;
    }

    /// <summary>
    /// With DtdProcessing.Prohibit, a DOCTYPE makes the reader throw XmlException, which is logged
    /// and turned into null. Any other exception type reaches the catch in Convert.
    /// </summary>
    private static XDocument? ParseXmlSecurely(string xml)
    {
        try
        {
            var settings = new XmlReaderSettings
            {
                DtdProcessing = DtdProcessing.Prohibit,
                XmlResolver = null,
                MaxCharactersInDocument = MAX_XML_SIZE_BYTES,
                MaxCharactersFromEntities = 0
            };

            using var stringReader = new System.IO.StringReader(xml);
            using var xmlReader = XmlReader.Create(stringReader, settings);
            return XDocument.Load(xmlReader);
        }
        catch (XmlException ex)
        {
            SuperLogging.Log.Error(ex, $"XML parsing failed: {ex.Message}");
            return null;
        }
    }

    /// <summary>
    /// Discovers the BPMN namespace from the document root, falling back to the standard BPMN 2.0 namespace.
    /// Supports different BPMN versions and custom namespaces.
    /// </summary>
    private static XNamespace? FindBpmnNamespace(XDocument doc)
    {
        // The null-conditional also covers a null document.
        if (doc?.Root == null)
            return null;

        // First try the default namespace of the root element
        var defaultNs = doc.Root.GetDefaultNamespace();
        // GetDefaultNamespace returns XNamespace.None when no xmlns is declared, and its empty
        // NamespaceName lets the search fall through. Any non-empty default is accepted, even one
        // that is not BPMN. In that case the element lookups find nothing and Convert returns null
        // after the "No BPMN elements" warning.
        if (defaultNs != null && !string.IsNullOrEmpty(defaultNs.NamespaceName))
            return defaultNs;

        // Try common BPMN namespace prefixes
        var commonPrefixes = new[] { "bpmn", "bpmn2", "semantic" };
        foreach (var prefix in commonPrefixes)
        {
            // GetNamespaceOfPrefix checks declarations on the root element and returns null when
            // the prefix is not declared, so the loop moves on to the next prefix.
            var ns = doc.Root.GetNamespaceOfPrefix(prefix);
            if (ns != null)
                return ns;
        }

        // Fall back to the standard BPMN 2.0 namespace
        return BpmnNs;
    }
}
}
