using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using valdetor.SuperLogging;

namespace valdetor.Engine.Discovery.Bpmn
{
    /// <summary>
    /// Extracts linear transition pairs from BPMN 2.0 process model XML.
    /// Parses sequence flows and returns English transition pairs for DD2 activities.
    /// </summary>
    public static class BpmnTransitionExtractor
    {
        // BPMN 2.0 namespace (standard for most BPMN tools)
        private static readonly XNamespace BpmnNs = "http://www.omg.org/spec/BPMN/20100524/MODEL";

        // Special canonical activity codes for BPMN
        private const string START_NODE = "~Start";
        private const string END_NODE = "~End";

        // Security: Maximum XML document size (10MB)
        private const int MAX_XML_SIZE_BYTES = 10_485_760;

        // Upper bound on graph traversal steps per starting activity
        private const int MAX_GRAPH_TRAVERSAL_ITERATIONS = 10000;

        /// <summary>
        /// Extract transition pairs from BPMN 2.0 XML.
        /// Returns set of "FromActivity|ToActivity" pairs (English, pre-normalization).
        /// </summary>
        /// <param name="bpmnXml">BPMN XML content</param>
        /// <returns>HashSet of transition pairs</returns>
        public static HashSet<string> ExtractTransitions(string bpmnXml)
        {
            // Every failure path returns this set, empty or partly filled, instead of throwing, so
            // callers cannot tell invalid input from a model with no transitions.
            var transitions = new HashSet<string>();

            // Validation
            if (bpmnXml == null)
            {
                Log.Warning("BPMN XML is null");
                return transitions;
            }

            if (string.IsNullOrWhiteSpace(bpmnXml))
            {
                Log.Warning("BPMN XML is empty or whitespace");
                return transitions;
            }

            // Length counts UTF-16 characters, not bytes, so the limit is 10,485,760 characters.
            // The same number is reused as the reader's MaxCharactersInDocument.
            if (bpmnXml.Length > MAX_XML_SIZE_BYTES)
            {
                // Integer division gives 10,485,760 / 1024 / 1024 = 10, so the message reads
                // "10MB".
                Log.Error($"BPMN XML exceeds maximum size of {MAX_XML_SIZE_BYTES / 1024 / 1024}MB");
                return transitions;
            }

            try
            {
                // Parse XML document
                XDocument doc = ParseXmlSecurely(bpmnXml);

                if (doc == null)
                {
                    Log.Warning("Failed to parse BPMN XML document");
                    return transitions;
                }

                // Find BPMN namespace (might vary by tool)
                XNamespace ns = FindBpmnNamespace(doc);

                if (ns == null)
                {
                    Log.Warning("Could not determine BPMN namespace from document");
                    return transitions;
                }

                // Build ID-to-activity-name mapping (including tasks, events, gateways)
                var elementNames = BuildElementNameMap(doc, ns);

                if (elementNames.Count == 0)
                {
                    Log.Warning("No BPMN elements found in document");
                    return transitions;
                }

                // Extract sequence flows and build source→target activity pairs
                // Gateways are transparent - we traverse them to find actual activities
                ExtractSequenceFlowTransitions(doc, ns, elementNames, transitions);

                Log.Information($"Extracted {transitions.Count} transitions from BPMN XML");
            }
            catch (XmlException xmlEx)
            {
                Log.Error(xmlEx, $"Invalid XML format in BPMN document: {xmlEx.Message}");
            }
            catch (Exception ex)
            {
                // If an error occurs partway through extraction, the set may already hold some
                // pairs, and those are still returned.
                Log.Error(ex, $"Error parsing BPMN XML: {ex.Message}");
            }

            return transitions;
        }

        /// <summary>
        /// Parse XML securely with XXE protection
        /// </summary>
        private static XDocument ParseXmlSecurely(string xml)
        {
            try
            {
                var settings = new XmlReaderSettings
                {
                    // XXE protection: disable DTD processing and external entity resolution
                    DtdProcessing = DtdProcessing.Prohibit,
                    XmlResolver = null,

                    // Additional safety: limit document size and entity expansion
                    MaxCharactersInDocument = MAX_XML_SIZE_BYTES,
                    MaxCharactersFromEntities = 0
                };

                using (var reader = new StringReader(xml))
                using (var xmlReader = XmlReader.Create(reader, settings))
                {
                    // Load reads the whole input, so malformed content anywhere in the document
                    // rejects it all rather than returning a partial tree.
                    return XDocument.Load(xmlReader);
                }
            }
            catch (XmlException xmlEx)
            {
                Log.Error(xmlEx, $"XML parsing failed: {xmlEx.Message}");
                // Parse failures are logged here and reported a second time by the caller as a
                // generic parse failure.
                return null;
            }
        }

        /// <summary>
        /// Find the BPMN namespace from the document
        /// </summary>
        private static XNamespace FindBpmnNamespace(XDocument doc)
        {
            if (doc?.Root == null)
            {
                Log.Warning("Document or root element is null");
                return null;
            }

            try
            {
                // Try to get default namespace
                XNamespace defaultNs = doc.Root.GetDefaultNamespace();
                // A document whose root declares a non-BPMN default namespace returns that
                // namespace here even when BPMN elements use a prefix, and then no elements are
                // found.
                if (defaultNs != null && !string.IsNullOrEmpty(defaultNs.NamespaceName))
                {
                    Log.Debug($"Using default namespace: {defaultNs.NamespaceName}");
                    return defaultNs;
                }

                // Try prefixed namespaces
                XNamespace bpmnNs = doc.Root.GetNamespaceOfPrefix("bpmn") ??
                                   doc.Root.GetNamespaceOfPrefix("bpmn2") ??
                                   doc.Root.GetNamespaceOfPrefix("semantic");

                if (bpmnNs != null)
                {
                    Log.Debug($"Using prefixed namespace: {bpmnNs.NamespaceName}");
                    return bpmnNs;
                }

                // Fall back to standard BPMN 2.0 namespace
                Log.Debug("Using fallback BPMN 2.0 namespace");
                return BpmnNs;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error finding BPMN namespace");
                return null;
            }
        }

        /// <summary>
        /// Build mapping from BPMN element IDs to names
        /// </summary>
        private static Dictionary<string, string> BuildElementNameMap(XDocument doc, XNamespace ns)
        {
            var elementNames = new Dictionary<string, string>();

            if (doc?.Root == null || ns == null)
            {
                Log.Warning("Document or namespace is null in BuildElementNameMap");
                return elementNames;
            }

            try
            {
                // Find tasks
                string[] taskTags = new[]
                {
                    "task", "userTask", "serviceTask", "manualTask",
                    "scriptTask", "businessRuleTask", "sendTask", "receiveTask",
                    "callActivity", "subProcess"
                };

                // Later loops overwrite earlier entries for the same ID, so for a duplicate ID the
                // last kind processed wins: gateways beat intermediate events, which beat end and
                // start events, which beat tasks.
                foreach (string tag in taskTags)
                {
                    // Descendants searches the whole document, so elements nested in subprocesses
                    // and in every process of a collaboration all share one ID map.
                    foreach (XElement elem in doc.Descendants(ns + tag))
                    {
                        string id = elem.Attribute("id")?.Value;
                        string name = elem.Attribute("name")?.Value;

                        if (!string.IsNullOrEmpty(id))
                        {
                            // If name is missing, use ID as fallback
                            elementNames[id] = !string.IsNullOrEmpty(name) ? name.Trim() : id;
                        }
                    }
                }

                // Map start/end events to the canonical start/end nodes
                foreach (XElement elem in doc.Descendants(ns + "startEvent"))
                {
                    string id = elem.Attribute("id")?.Value;
                    if (!string.IsNullOrEmpty(id))
                    {
                        elementNames[id] = START_NODE;
                    }
                }

                foreach (XElement elem in doc.Descendants(ns + "endEvent"))
                {
                    string id = elem.Attribute("id")?.Value;
                    if (!string.IsNullOrEmpty(id))
                    {
                        elementNames[id] = END_NODE;
                    }
                }

                // Include intermediate events as named nodes
                string[] intermediateEventTags = new[]
                {
                    "intermediateCatchEvent", "intermediateThrowEvent",
                    "boundaryEvent"
                };

                foreach (string tag in intermediateEventTags)
                {
                    foreach (XElement elem in doc.Descendants(ns + tag))
                    {
                        string id = elem.Attribute("id")?.Value;
                        string name = elem.Attribute("name")?.Value;

                        if (!string.IsNullOrEmpty(id))
                        {
                            elementNames[id] = !string.IsNullOrEmpty(name) ? name.Trim() : id;
                        }
                    }
                }

                // Find gateways (we'll need to traverse through them)
                string[] gatewayTags = new[]
                {
                    "exclusiveGateway", "parallelGateway", "inclusiveGateway",
                    "complexGateway", "eventBasedGateway"
                };

                foreach (string tag in gatewayTags)
                {
                    foreach (XElement elem in doc.Descendants(ns + tag))
                    {
                        string id = elem.Attribute("id")?.Value;
                        if (!string.IsNullOrEmpty(id))
                        {
                            // Mark gateways for traversal
                            elementNames[id] = "__GATEWAY__" + id;
                        }
                    }
                }

                Log.Debug($"Built element name map with {elementNames.Count} elements");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error building element name map");
            }

            return elementNames;
        }

        /// <summary>
        /// Extract sequence flows and build transition pairs
        /// </summary>
        private static void ExtractSequenceFlowTransitions(
            XDocument doc,
            XNamespace ns,
            Dictionary<string, string> elementNames,
            HashSet<string> transitions)
        {
            if (doc?.Root == null || ns == null || elementNames == null || transitions == null)
            {
                Log.Warning("Null parameter in ExtractSequenceFlowTransitions");
                return;
            }

            try
            {
                // Build outgoing connections map (source → [targets])
                var outgoing = new Dictionary<string, List<string>>();

                foreach (XElement flow in doc.Descendants(ns + "sequenceFlow"))
                {
                    string source = flow.Attribute("sourceRef")?.Value;
                    string target = flow.Attribute("targetRef")?.Value;

                    // Flows missing either end are ignored. Duplicate flows add duplicate targets,
                    // which the visited set later absorbs.
                    if (!string.IsNullOrEmpty(source) && !string.IsNullOrEmpty(target))
                    {
                        if (!outgoing.ContainsKey(source))
                        {
                            outgoing[source] = new List<string>();
                        }
                        outgoing[source].Add(target);
                    }
                }

                // A model with elements but no flows produces no transitions, not even
                // start-to-end ones.
                if (outgoing.Count == 0)
                {
                    Log.Warning("No sequence flows found in BPMN document");
                    return;
                }

                // Get activity IDs (exclude gateways for now, we'll traverse through them)
                var activities = elementNames
                    .Where(kvp => !string.IsNullOrEmpty(kvp.Value) && !kvp.Value.StartsWith("__GATEWAY__"))
                    .Select(kvp => kvp.Key)
                    .ToHashSet();

                if (activities.Count == 0)
                {
                    Log.Warning("No activity nodes found in BPMN document");
                    return;
                }

                // For each activity, find all reachable activities (possibly through gateways)
                foreach (string activityId in activities)
                {
                    if (!elementNames.TryGetValue(activityId, out string fromActivity) ||
                        string.IsNullOrEmpty(fromActivity))
                    {
                        continue;
                    }

                    // Find all target activities through recursive traversal
                    var targetActivities = FindReachableActivities(activityId, outgoing, elementNames);

                    foreach (string toActivity in targetActivities)
                    {
                        // Self-loops are dropped, and so is any pair whose two ends resolve to the
                        // same display name, because names rather than IDs are compared. Two
                        // distinct tasks both named "Review" therefore never produce
                        // "Review|Review".
                        if (!string.IsNullOrEmpty(toActivity) && fromActivity != toActivity)
                        {
                            // Add transition pair (already without normalization)
                            string pair = $"{fromActivity}|{toActivity}";
                            transitions.Add(pair);
                        }
                    }
                }

                Log.Debug($"Extracted {transitions.Count} transitions from {activities.Count} activities");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error extracting sequence flow transitions");
            }
        }

        /// <summary>
        /// Find all reachable activities from a starting activity node
        /// Traverses through gateways to find all paths to activities
        /// </summary>
        private static HashSet<string> FindReachableActivities(
            string startId,
            Dictionary<string, List<string>> outgoing,
            Dictionary<string, string> elementNames)
        {
            var result = new HashSet<string>();

            if (string.IsNullOrEmpty(startId) || outgoing == null || elementNames == null)
            {
                return result;
            }

            var visited = new HashSet<string>();
            var queue = new Queue<string>();

            // Start from outgoing connections
            if (outgoing.TryGetValue(startId, out var targets))
            {
                foreach (string target in targets)
                {
                    if (!string.IsNullOrEmpty(target))
                    {
                        queue.Enqueue(target);
                    }
                }
            }

            // BFS through the graph with iteration limit to prevent infinite loops
            int iterations = 0;
            // Each queue entry, including ones skipped as already visited, costs one iteration, so
            // a graph with many gateway fan-outs can hit the 10000 cap even without a cycle.
            // Activities still queued at that point are silently dropped from the result.
            while (queue.Count > 0 && iterations < MAX_GRAPH_TRAVERSAL_ITERATIONS)
            {
                iterations++;
                string currentId = queue.Dequeue();

                if (string.IsNullOrEmpty(currentId) || visited.Contains(currentId))
                {
                    continue;
                }

                visited.Add(currentId);

                // Sequence-flow targets with no entry in the map, such as unlisted element types,
                // are dead ends and are not traversed further.
                if (!elementNames.TryGetValue(currentId, out string name) || string.IsNullOrEmpty(name))
                {
                    continue;
                }

                // Check if this is a gateway - if so, traverse through it
                if (name.StartsWith("__GATEWAY__"))
                {
                    // This is a gateway, continue through it
                    if (outgoing.TryGetValue(currentId, out var gatewayTargets))
                    {
                        foreach (string target in gatewayTargets)
                        {
                            if (!string.IsNullOrEmpty(target) && !visited.Contains(target))
                            {
                                queue.Enqueue(target);
                            }
                        }
                    }
                }
                else
                {
                    // This is an actual activity, add it to results
                    result.Add(name);
                }
            }

            // This test is also true when the queue emptied on exactly the 10000th dequeue, so the
            // warning can appear for a traversal that did finish.
            if (iterations >= MAX_GRAPH_TRAVERSAL_ITERATIONS)
            {
                Log.Warning($"Reached maximum iterations ({MAX_GRAPH_TRAVERSAL_ITERATIONS}) in FindReachableActivities - possible cycle in BPMN");
            }

            return result;
        }
    }
}
