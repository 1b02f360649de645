/*
 * Turns a process tree into a BPMN-style graph and into Graphviz DOT text. ToSuperBpmn recurses
 * over the tree: an activity becomes start event → node → end event, a silent step becomes start →
 * end, and operator nodes combine their children's fragments. Sequences are chained by
 * ConcatSuperBpmn, while choice, parallel and loop operators place children between a pair of
 * gates. Every join of two fragments goes through ConnectSuperBpmn, which gives the merged result
 * its own fresh start and end events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace valdetor.Engine.Discovery.InductiveMiner;

public static class ProcessTreeExtensions
{
    /// <summary>
    /// Dispatches on node type. An unknown operator or node subclass throws, and a null activity
    /// name becomes Unnamed Activity.
    /// </summary>
    public static SuperBpmn ToSuperBpmn(this ProcessTreeBaseNode processTree)
    {
        switch (processTree)
        {
            case ActivityNode current:
                return GetSingleNodeSuperBpmn(new SuperBpmn.Activity { Name = current.Activity?.ToString() ?? "Unnamed Activity" });
            case SilentActivityNode _:
                return GetEmptySuperBpmn();
            case OperatorNode current:
                return current.Operator switch
                {
                    ProcessOperatorEnum.Seq => SequenceToSuperBpmn(current.Operands),
                    ProcessOperatorEnum.XOr => ExclusiveChoiceToSuperBpmn(current.Operands),
                    ProcessOperatorEnum.Loop => LoopToSuperBpmn(current.Operands),
                    ProcessOperatorEnum.And => ParallelToSuperBpmn(current.Operands),
                    _ => throw new NotImplementedException()
                };
        }

        throw new NotImplementedException();
    }

    /// <summary>
    /// Left fold: [a, b, c] becomes Connect(Connect(a, b), c). No fragments yield the silent
    /// fragment, and one fragment is returned unchanged.
    /// </summary>
    private static SuperBpmn ConcatSuperBpmn(params SuperBpmn[] superBpmns)
    {
        if (superBpmns.Length == 0)
        {
            return GetEmptySuperBpmn();
        }
        var superBpmn = superBpmns.First();

        for (var i = 1; i < superBpmns.Length; i++)
        {
            superBpmn = ConnectSuperBpmn(superBpmn, superBpmns[i]);
        }

        return superBpmn;
    }

    /// <summary>
    /// Builds the first fragment in series between two new gates of the given type, then adds each
    /// further fragment as a branch from the from gate into the to gate. It needs at least one
    /// fragment, since First throws on an empty array. For XOR over a and b: start → g1 → a → g2 →
    /// end, then b gets edges g1 → b and b → g2.
    /// </summary>
    private static SuperBpmn CombineSuperBpmn(SuperBpmn.Gate.GateTypeEnum gateType, params SuperBpmn[] superBpmns)
    {
        var fromGate = new SuperBpmn.Gate { GateType = gateType };
        var toGate = new SuperBpmn.Gate { GateType = gateType };
        var fromGateBpmn = GetSingleNodeSuperBpmn(fromGate);
        var toGateBpmn = GetSingleNodeSuperBpmn(toGate);
        var calculatedBpmn = superBpmns.First();

        var combinedBpmn = ConcatSuperBpmn(fromGateBpmn, calculatedBpmn, toGateBpmn);

        for (var i = 1; i < superBpmns.Length; i++)
        {
            combinedBpmn = ConnectSuperBpmn(combinedBpmn, superBpmns[i], fromGate, new[] { toGate });
        }

        return combinedBpmn;
    }

    /// <summary>
    /// Merges two fragments. Without fromNode and toNodes it puts them in series, linking every end
    /// node of the first to every start node of the second. Given both, the second becomes a branch
    /// from fromNode to the toNodes, while the first keeps its own ends. The silent shortcuts below
    /// return an input itself, and the branch case adds edges to the first input in place, so an
    /// argument may be changed or returned as the result.
    /// </summary>
    private static SuperBpmn ConnectSuperBpmn(
        SuperBpmn superBpmn1,
        SuperBpmn superBpmn2,
        SuperBpmn.Node? fromNode = null,
        IEnumerable<SuperBpmn.Node>? toNodes = null
    )
    {
        // A silent fragment adds nothing in series, so the other fragment is returned unchanged.
        // A silent second branch between gates becomes a direct edge from the source to the targets.
        if (superBpmn1.IsSilentActivity() && !superBpmn2.IsSilentActivity())
        {
            return superBpmn2;
        }

        if (!superBpmn1.IsSilentActivity() && superBpmn2.IsSilentActivity())
        {
            if (fromNode != null && toNodes != null)
            {
                superBpmn1.Edges.UnionWith(toNodes.Select(n => new SuperBpmn.Edge { From = fromNode, To = n }));
            }
            return superBpmn1;
        }

        if (superBpmn1.IsSilentActivity() && superBpmn2.IsSilentActivity())
        {
            return GetEmptySuperBpmn();
        }

        var frankenBpmn = new SuperBpmn();

        // Start and end events of both inputs are dropped, together with the edges touching them,
        // so the merged graph holds exactly one start event and one end event, added below.
        frankenBpmn.Nodes.UnionWith(superBpmn1.Nodes.Where(n => n is not SuperBpmn.StartEvent && n is not SuperBpmn.EndEvent));
        frankenBpmn.Nodes.UnionWith(superBpmn2.Nodes.Where(n => n is not SuperBpmn.StartEvent && n is not SuperBpmn.EndEvent));

        frankenBpmn.Edges.UnionWith(superBpmn1.Edges.Where(e =>
            e.From is not SuperBpmn.StartEvent &&
            e.To is not SuperBpmn.EndEvent));
        frankenBpmn.Edges.UnionWith(superBpmn2.Edges.Where(e =>
            e.From is not SuperBpmn.StartEvent &&
            e.To is not SuperBpmn.EndEvent));

        var startEvent = new SuperBpmn.StartEvent();
        var endEvent = new SuperBpmn.EndEvent();

        frankenBpmn.Nodes.Add(startEvent);
        frankenBpmn.Nodes.Add(endEvent);

        // Entry points are read from the original first fragment, whose start-event edges still
        // exist there.
        var superBpmn1StartNodes = superBpmn1.GetStartNodes();
        frankenBpmn.Edges.UnionWith(superBpmn1StartNodes.Select(n => new SuperBpmn.Edge { From = startEvent, To = n }));

        if (fromNode == null)
        {

            var superBpmn1EndNodes = superBpmn1.GetEndNodes();
            var superBpmn2StartNodes = superBpmn2.GetStartNodes();

            // Series join: for end nodes x, y and start nodes p, q this adds four edges, x→p, x→q,
            // y→p and y→q.
            frankenBpmn.Edges.UnionWith(
                superBpmn1EndNodes.SelectMany(
                    n1 => superBpmn2StartNodes.Select(n2 => new SuperBpmn.Edge { From = n1, To = n2 })
                )
            );

        }
        else
        {
            var superBpmn2StartNodes = superBpmn2.GetStartNodes();
            // Branch join: the entry points of the second fragment hang off fromNode instead of
            // the first fragment's ends.
            frankenBpmn.Edges.UnionWith(superBpmn2StartNodes.Select(n => new SuperBpmn.Edge { From = fromNode, To = n }));
        }


        if (toNodes == null)
        {
            var superBpmn2EndNodes = superBpmn2.GetEndNodes();
            frankenBpmn.Edges.UnionWith(superBpmn2EndNodes.Select(n => new SuperBpmn.Edge { From = n, To = endEvent }));
        }
        else
        {
            var superBpmn2EndNodes = superBpmn2.GetEndNodes();
            // The exits of the second fragment lead to the toNodes, while the first fragment's own
            // end nodes reach the new end event.
            frankenBpmn.Edges.UnionWith(superBpmn2EndNodes.SelectMany(n2 => toNodes.Select(n => new SuperBpmn.Edge { From = n2, To = n })));

            var superBpmn1EndNodes = superBpmn1.GetEndNodes();
            frankenBpmn.Edges.UnionWith(
                superBpmn1EndNodes.Select(n => new SuperBpmn.Edge
                {
                    From = n,
                    To = endEvent
                })
            );
        }


        return frankenBpmn;
    }

    /// <summary>
    /// Every operand becomes one AND branch: the first is built in series between the gates and the
    /// rest are added as parallel branches.
    /// </summary>
    private static SuperBpmn ParallelToSuperBpmn(IEnumerable<ProcessTreeBaseNode> operands) =>
        CombineSuperBpmn(SuperBpmn.Gate.GateTypeEnum.AND,
            operands.Select(o => o.ToSuperBpmn()).ToArray()
        );

    /// <summary>
    /// The body runs between an opening and a closing XOR gate. Each redo part becomes a path from
    /// the closing gate back to the opening one, so after the body the flow either leaves or goes
    /// round again.
    /// </summary>
    private static SuperBpmn LoopToSuperBpmn(IEnumerable<ProcessTreeBaseNode> operands)
    {
        var body = operands.First().ToSuperBpmn();
        var redo = operands.Skip(1).Select(o => o.ToSuperBpmn());
        body.GetStartNodes();

        var fromGate = new SuperBpmn.Gate { GateType = SuperBpmn.Gate.GateTypeEnum.XOR };
        var toGate = new SuperBpmn.Gate { GateType = SuperBpmn.Gate.GateTypeEnum.XOR };
        var fromGateBpmn = GetSingleNodeSuperBpmn(fromGate);
        var toGateBpmn = GetSingleNodeSuperBpmn(toGate);

        var loopGate = ConcatSuperBpmn(fromGateBpmn, body, toGateBpmn);

        // With no redo part, a bare back edge still lets the body repeat. A silent redo part also
        // becomes such an edge through ConnectSuperBpmn.
        if (redo.Any())
        {
            foreach (var redoBpmn in redo)
            {
                loopGate = ConnectSuperBpmn(loopGate, redoBpmn, fromNode: toGate, toNodes: new[] { fromGate });
            }
        }
        else
        {
            loopGate.Edges.Add(new SuperBpmn.Edge { From = toGate, To = fromGate });
        }

        return loopGate;
    }

    private static SuperBpmn ExclusiveChoiceToSuperBpmn(IEnumerable<ProcessTreeBaseNode> operands)
    {
        var silent = new List<SuperBpmn>();
        var nonSilent = new List<SuperBpmn>();
        foreach (var o in operands)
        {
            var op = o.ToSuperBpmn();
            if (op.IsSilentActivity())
                silent.Add(op);
            else
                nonSilent.Add(op);
        }

        // Keeps at most one silent branch, since several would all become the same direct
        // gate-to-gate edge.
        if (silent.Count > 1)
            silent = silent.Take(1).ToList();

        // Putting the silent branch first makes it the series part in CombineSuperBpmn. Joining
        // the from gate with a silent fragment returns the gate alone, and adding the to gate then
        // gives a direct edge between the two gates.
        var combined = silent.Concat(nonSilent).ToArray();

        return CombineSuperBpmn(SuperBpmn.Gate.GateTypeEnum.XOR, combined);
    }

    /// <summary>
    /// Chains operands in order; a sequence with no operands yields the silent fragment.
    /// </summary>
    private static SuperBpmn SequenceToSuperBpmn(IEnumerable<ProcessTreeBaseNode> operands) =>
        ConcatSuperBpmn(operands.Select(o => o.ToSuperBpmn()).ToArray());

    /// <summary>
    /// Smallest real fragment: start → node → end, with fresh events on each call so no two
    /// fragments share them.
    /// </summary>
    private static SuperBpmn GetSingleNodeSuperBpmn(SuperBpmn.Node node)
    {
        var singleNodeBpmn = new SuperBpmn();
        var startEvent = new SuperBpmn.StartEvent();
        var endEvent = new SuperBpmn.EndEvent();
        singleNodeBpmn.Nodes.Add(startEvent);
        singleNodeBpmn.Nodes.Add(endEvent);
        singleNodeBpmn.Nodes.Add(node);
        singleNodeBpmn.Edges.Add(new SuperBpmn.Edge { From = startEvent, To = node });
        singleNodeBpmn.Edges.Add(new SuperBpmn.Edge { From = node, To = endEvent });
        return singleNodeBpmn;
    }

    /// <summary>
    /// Silent fragment: start wired straight to end with no inner node.
    /// </summary>
    private static SuperBpmn GetEmptySuperBpmn()
    {
        var simpleSilentActivityBpmn = new SuperBpmn();
        var startEvent = new SuperBpmn.StartEvent();
        var endEvent = new SuperBpmn.EndEvent();
        simpleSilentActivityBpmn.Nodes.Add(startEvent);
        simpleSilentActivityBpmn.Nodes.Add(endEvent);
        simpleSilentActivityBpmn.Edges.Add(new SuperBpmn.Edge { From = startEvent, To = endEvent });
        return simpleSilentActivityBpmn;
    }


    /// <summary>
    /// Writes the tree as a Graphviz digraph. Operator nodes are labelled with their operator and
    /// linked to each operand, leaves are labelled with their ToString text, and node ids come from
    /// GetHashCode.
    /// </summary>
    public static string ToDot(this ProcessTreeBaseNode processTree)
    {
        var sb = new StringBuilder();

        void appendProcessTree(ProcessTreeBaseNode p)
        {
            if (p is OperatorNode o)
            {
                sb.AppendLine($"  {p.GetHashCode()} [label=\"{o.Operator}\"];");
                foreach (var operand in o.Operands)
                {
                    sb.AppendLine($"  {p.GetHashCode()} -> {operand.GetHashCode()};");
                    appendProcessTree(operand);
                }
            }
            else
            {
                sb.AppendLine($"  {p.GetHashCode()} [label=\"{p}\"];");
            }
        }

        sb.AppendLine("digraph G {");
        appendProcessTree(processTree);
        sb.AppendLine("}");

        return sb.ToString();
    }
}
